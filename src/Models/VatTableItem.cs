/*
 * Totals one VAT rate's row, where the rate is a fraction. Each added gross price is split into
 * net and VAT.
 */
namespace Elvavex.Shop.Models
{
    public class VatTableItem
    {
        public VatTableItem(decimal vatRate)
        {
            this.VatRate = vatRate;
        }

        public decimal VatRate { get; set; }
        public decimal PriceWithoutVat { get; set; }
        public decimal PriceWithVat { get; set; }
        public decimal Vat { get; set; }

        public void AddPriceWithVat(decimal priceTotal)
        {
            // E.g. rate 0.21 and 121 gives net 100 and VAT 21.
            var priceWithoutVat = priceTotal / (1 + this.VatRate);

            this.PriceWithVat += priceTotal;
            this.PriceWithoutVat += priceWithoutVat;
            this.Vat += (priceTotal - priceWithoutVat);
        }
    }
}
