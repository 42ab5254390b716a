using Elvavex.Contents;
using Elvavex.WebModules.Models;

namespace Elvavex.Shop.Models
{ 
	/// <summary>
	/// Product Content
	/// </summary>
	[Schema("Product", 1)]
	[UserKey("Title")]
	public class Product : ContentBase, IParentTreeContent
	{
		/// <summary>
		/// Název produktu
		/// </summary>
		public virtual string Title { get; set; } 
		/// <summary>
		/// Kód produktu
		/// </summary>
		public virtual string Code { get; set; } 
		/// <summary>
		/// Kód EAN produktu
		/// </summary>
		public virtual string CodeEan { get; set; } 
		/// <summary>
		/// Krátký popis produktu
		/// </summary>
		public virtual string ShortText { get; set; } 
		/// <summary>
		/// Detailní popis produktu
		/// </summary>
		public virtual string Text { get; set; } 
		/// <summary>
		/// Hlavní obrázek produktu
		/// </summary>
		public virtual string Image { get; set; } 
		/// <summary>
		/// Cena produktu včetně DPH
		/// </summary>
		public virtual decimal? PriceWithVat { get; set; } 
		/// <summary>
		/// Cena produktu bez DPH
		/// </summary>
		public virtual decimal? Price { get; set; } 
		/// <summary>
		/// Sazba DPH
		/// </summary>
		public virtual decimal? VatRate { get; set; } 
		/// <summary>
		/// Běžná cena produktu
		/// </summary>
		public virtual decimal? CommonPrice { get; set; } 
		/// <summary>
		/// Nákupní cena produktu
		/// </summary>
		public virtual decimal? BuyPrice { get; set; } 
		/// <summary>
		/// Naskladněné množství
		/// </summary>
		public virtual decimal? Amount { get; set; } 
		/// <summary>
		/// Poznámky k produktu
		/// </summary>
		public virtual string Notes { get; set; } 
		/// <summary>
		/// Strom, do kterého produkt patří
		/// </summary>
		public virtual string TreeUUID { get; set; } 
		/// <summary>
		/// Akce, která je aplikována na tento produkt
		/// </summary>
		public virtual string ProductAction { get; set; } 
		/// <summary>
		/// Stav dostupnosti
		/// </summary>
		public virtual int? Availability { get; set; } 
		/// <summary>
		/// Výrobce produktu
		/// </summary>
		public virtual string ManufacturerUUID { get; set; } 

		/// <summary>
		/// The tree the product belongs to, resolved through TreeUUID.
		/// </summary>
		[ForeignKey("TreeUUID")]
		public virtual Elvavex.WebModules.Models.Tree Tree { get; set; }

		/// <summary>
		/// Variants and related products point back to this product through their ProductUUID.
		/// </summary>
		[ForeignKey("ProductUUID", IsSingle = false)]
		public List<ProductVariant> Variants { get; set; }
		[ForeignKey("ProductUUID", IsSingle = false)]
		public List<RelatedProduct> RelatedProducts { get; set; }
		/// <summary>
		/// Parameter values are matched on ParentUUID rather than ProductUUID.
		/// </summary>
		[ForeignKey("ParentUUID", IsSingle = false)]
		public List<ParameterValue> ParameterValues { get; set; }
		/// <summary>
		/// Unlike the other columns, this one is not virtual.
		/// </summary>
		public bool? HasVariants { get; set; }
		public override int Priority => 2;

		/// <summary>
		/// The table mapping and the tree index for this type are defined in ProductContentBuilder.
		/// </summary>
		public Product() : base("Product")
		{
			Repository = "base";
		}
	}
}
