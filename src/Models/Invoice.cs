/*
 * Defines the invoice record stored in the "base" repository. It is linked to one Order through
 * OrderUUID. Its kind is kept as free text in Type and exposed as an enum through InvoiceType.
 */
using Elvavex.Contents;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elvavex.Shop.Models
{
    public class Invoice : ContentBase
    {
        [Elvavex.Contents.ForeignKey("OrderUUID", IsSingle = true, BackPropertyName = "Invoices")]
        public Order Order { get; set; }

		/// <summary>
		/// Parsing ignores case and falls back to InvoiceType.system when Type is null or
		/// unrecognised. Setting writes the enum name into Type, so only Type is persisted.
		/// </summary>
		[NotMapped]
        public InvoiceType InvoiceType { get { return (Enum.TryParse<InvoiceType>(this.Type, true, out var result)) ? result : InvoiceType.system; } set { this.Type = value.ToString(); } }
        public override int Priority => 2;

        public Invoice() : base("Invoice")
        {
            Repository = "base";
        }
        public virtual string Number { get; set; }
        public virtual DateTime? Date { get; set; }
        public virtual DateTime? PurgeDate { get; set; }
        public virtual DateTime? VatDate { get; set; }
        public virtual decimal? Price { get; set; }
        public virtual decimal? PriceWithVat { get; set; }
        public virtual string OrderUUID { get; set; }
        public virtual string Description { get; set; }
        public virtual string Type { get; set; }
        public virtual string ReportFile { get; set; }
    }
}
