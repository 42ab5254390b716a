namespace Elvavex.Shop.Models
{
    /// <summary>
    /// A plain class with no content base or table mapping. Type defaults to Percentual, so a code
    /// created without setting it is treated as percentual.
    /// </summary>
    public class DiscountCode
    {
        /// <summary>
        /// Kód slevový kupon.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Typ slevového kuponu.
        /// </summary>
        public DiscountCodeType Type { get; set; } = DiscountCodeType.Percentual;

        /// <summary>
        /// Procentuální sleva v případě typu procentuální (zadačat 0-100%)
        /// </summary>
        public decimal PercentDiscount { get; set; }

        /// <summary>
        /// Nominální sleva v případě typu nominální
        /// </summary>
        public decimal NominalDiscount { get; set; }

        /// <summary>
        /// Dodatečný popis slevového kuponu.
        /// </summary>
        public string Info { get; set; }
    }

}
