/*
 * Stores a price with and without VAT as its own content record in the "base" repository. The
 * price belongs to a product through ProductUUID and can also name one of its variants through
 * VariantUUID.
 */
using Elvavex.Contents;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elvavex.Shop.Models
{
    /// <summary>
    /// ProductPrice Content
    /// </summary>
    [Schema("ProductPrice", 1)]
    public class ProductPrice : ContentBase
    {
        /// <summary>
        /// Cena včetně DPH
        /// </summary>
        public virtual decimal? PriceWithVat { get; set; }
        /// <summary>
        /// Cena bez DPH
        /// </summary>
        public virtual decimal? Price { get; set; }
        public virtual string ProductUUID { get; set; }
        public virtual string VariantUUID { get; set; }
        public override int Priority => 2;

        public ProductPrice() : base("ProductPrice")
        {
            Repository = "base";
        }
    }
}
