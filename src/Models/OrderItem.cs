/*
 * Holds one line of an order. It is linked to its Order by OrderUUID and to a Product by
 * ProductUUID, and stores code, EAN, prices, VAT rate and quantities on the line itself. It
 * implements IPayOrderItem so payment code can read it through Order's item list.
 */
using Elvavex.Contents;
using Elvavex.Payments;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elvavex.Shop.Models
{
    public class OrderItem : ContentBase, IPayOrderItem
    {
        /// <summary>
        /// Only the product can be navigated. ProductVariantUUID has no matching navigation
        /// property.
        /// </summary>
        [Elvavex.Contents.ForeignKey("ProductUUID")]
        public Product Product { get; set; }

        public override int Priority => 2;

        public OrderItem() : base("OrderItem")
        {
            Repository = "base";
        }
        public virtual string Title { get; set; }
        public virtual string OrderUUID { get; set; }
        public virtual string ProductUUID { get; set; }
        public virtual string ProductVariantUUID { get; set; }
        public virtual string Code { get; set; }
        public virtual string CodeEan { get; set; }
        public virtual decimal? Amount { get; set; }
        public virtual decimal? ItemPrice { get; set; }
        public virtual decimal? ItemPriceWithVat { get; set; }
        public virtual decimal? PriceTotal { get; set; }
        public virtual decimal? StoreAmount { get; set; }
        public virtual decimal? VatRate { get; set; }
        public virtual decimal? BlockedAmount { get; set; }
    }
}
