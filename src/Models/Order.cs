/*
 * Represents a shop order. It links to a billing address, a delivery address, its items and its
 * invoices by UUID foreign keys, and keeps flat columns for prices, states, contact and tax data.
 * It also implements IPayOrder, so payment code can read and set its pay state and enumerate its
 * items without using the shop model directly.
 */
using Elvavex.Contents;
using Elvavex.Payments;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elvavex.Shop.Models
{
    public class Order : ContentBase, IPayOrder
    {
        [Elvavex.Contents.ForeignKey("AddressUUID", IsSingle = true)]
        public Address Address { get; set; }

        [Elvavex.Contents.ForeignKey("DeliveryAddressUUID", IsSingle = true)]
        public Address DeliveryAddress { get; set; }

        [Elvavex.Contents.ForeignKey("OrderUUID", IsSingle = false)]
        public List<OrderItem> Items { get; set; }

        /// <summary>
        /// This property has no attribute of its own. Invoice.Order names it as its
        /// BackPropertyName.
        /// </summary>
        public List<Invoice> Invoices { get; set; }

        [NotMapped]
        public string InvoiceNumbers 
        { 
            get 
            { 
                // Joins invoice numbers with a comma and a space, so invoices numbered A1 and A2
                // give "A1, A2". A null or empty list gives an empty string, and a null Number
                // gives an empty segment.
                return (this.Invoices?.Any() ?? false) ? string.Join(", ", Invoices.Select(it => it.Number)) : string.Empty; 
            } 
        }

        [NotMapped]
        public string FullName 
        { 
            get
            {
                // Reads through Address, so the result is null when no address is loaded.
                return this.Address?.FullName;
            } 
            set
            {
                // With no Address the assigned name is silently dropped, because the order has no
                // name column of its own.
                if (this.Address != null)
                    this.Address.FullName = value;
            }
        }

        #region IPayOrder
        /// <summary>
        /// The explicit interface member maps the nullable int PayState column onto the PayState
        /// enum. A null column reads as the enum's zero value, and setting stores the enum's
        /// integer value.
        /// </summary>
        [NotMapped]
        PayState IPayOrder.PayState { get { return (PayState)this.PayState.GetValueOrDefault(); } set { this.PayState = (int)value; } }
        IEnumerable<IPayOrderItem> IPayOrder.GetOrderItems()
        {
            // A null Items list yields an empty sequence. The cast succeeds because OrderItem
            // implements IPayOrderItem.
            return this.Items?.Cast<IPayOrderItem>() ?? Enumerable.Empty<IPayOrderItem>();
        }
        #endregion
        public override int Priority => 2;

        public Order() : base("Order")
        {
            Repository = "base";
        }
        public virtual string Number { get; set; }
        public virtual DateTime? Date { get; set; }
        public virtual string OrderState { get; set; }
        public virtual int? PayState { get; set; }
        public virtual int? DeliveryId { get; set; }
        public virtual int? PaymentId { get; set; }
        public virtual decimal? DeliveryPrice { get; set; }
        public virtual decimal? PaymentPrice { get; set; }
        public virtual decimal? Price { get; set; }
        public virtual decimal? PriceWithVat { get; set; }
        public virtual decimal? PriceTotal { get; set; }
        public virtual string Description { get; set; }
        public virtual string PaySystemCode { get; set; }
        public virtual string AddressUUID { get; set; }
        public virtual string DeliveryAddressUUID { get; set; }
        public virtual string IC { get; set; }
        public virtual string DIC { get; set; }
        public virtual string Email { get; set; }
        public virtual string ConfigUUID { get; set; }
        public virtual string MemberUUID { get; set; }
        public virtual string Currency { get; set; }
        public virtual string OrderSite { get; set; }
        public virtual bool? VatNumberChecked { get; set; }
        public virtual string TrackingCodes { get; set; }
        public virtual string Documents { get; set; }
        public virtual string DeliveryPlace { get; set; }
        public virtual string Notes { get; set; }
        public virtual bool? HeurekaConfirm { get; set; }
		public virtual bool? RegistrationConfirm { get; set; }
		public virtual string ModuleKey { get; set; }
        public virtual string DiscountCodes { get; set; }
	}
}
