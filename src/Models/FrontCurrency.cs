namespace Elvavex.Shop.Models
{
    /// <summary>
    /// Currency used for showing prices. Rate and Coefficient are kept separately, and Coefficient
    /// defaults to 1.
    /// </summary>
    public class FrontCurrency
    {
        /// <summary>
        /// Zkratka měny
        /// </summary>
        public string Currency { get; set; }

        public decimal Rate { get; set; }

        /// <summary>
        /// Symbol
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Number of decimal places used when showing amounts in this currency.
        /// </summary>
        public int DecimalPoints { get; set; }

        /// <summary>
        /// Defaultne 1
        /// </summary>
        public decimal Coefficient { get; set; } = 1m;

        /// <summary>
        /// Automaticka aktualizace zda sem tahat kurzovny listek z banky
        /// </summary>
        public bool AutomaticUpdate { get; set; } = true;
    }
}
