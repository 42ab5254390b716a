using Elvavex.Contents;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elvavex.Shop.Models
{
    /// <summary>
    /// ProductVariant Content
    /// </summary>
    public class ProductVariant : ContentBase
	{
		/// <summary>
		/// Název produktu ve variantě.
		/// </summary>
		public virtual string Title { get; set; } 
		/// <summary>
		/// Kód produktu varianty
		/// </summary>
		public virtual string Code { get; set; } 
		/// <summary>
		/// Kód EAN pro variantu
		/// </summary>
		public virtual string CodeEan { get; set; } 
		/// <summary>
		/// Hlavní image varianty. Výchozí je image produktu.
		/// </summary>
		public virtual string Image { get; set; } 
		/// <summary>
		/// Cena pokud je definována
		/// </summary>
		public virtual decimal? PriceWithVat { get; set; } 
		/// <summary>
		/// Cena bez DPH
		/// </summary>
		public virtual decimal? Price { get; set; } 
		/// <summary>
		/// Naskladněné množství varianty
		/// </summary>
		public virtual decimal? Amount { get; set; } 
		/// <summary>
		/// Dostupnost par. vise viz <see cref="Product.Availability"/>
		/// </summary>
		public virtual int? Availability { get; set; } 
		/// <summary>
		/// Hlavní produkt
		/// </summary>
		public virtual string ProductUUID { get; set; } 
		/// <summary>
		/// Profilový produkt
		/// </summary>
		public virtual string VariantProductUUID { get; set; } 
		public override int Priority => 2;

		/// <summary>
		/// BasketItem.StoreAmount reads Amount from a variant when one is attached, so here a null
		/// Amount counts as 0 in stock.
		/// </summary>
		public ProductVariant() : base("ProductVariant")
		{
			Repository = "base";
		}
	}
}
