/*
 * Picks the display currency for a site and converts and formats prices from the shop's base
 * currency into it. The currency is chosen in this order: a currency code stored in a per-site
 * cookie (only if that site's `ShopConfig` or its default currency knows the code), then a value
 * from request info under the same key, then the site's default. Conversion divides by the
 * currency's rate, can apply a coefficient, and rounds to the currency's decimal places. A
 * negative count rounds to tens or hundreds. Formatting converts first and then appends the
 * currency symbol.
 */
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Models;
using Elvavex.Web.Services;

namespace Elvavex.Shop.Services
{
    public class FrontCurrencyService
    {
        /// <summary>
        /// Static, so it is shared by every instance. A site entry here overrides the site's
        /// configured default currency.
        /// </summary>
        public static Dictionary<string, FrontCurrency> DefaultCurrencies = new Dictionary<string, FrontCurrency>();
        public static FrontCurrency DefaultCurrency = new FrontCurrency { Currency = "CZK", Rate = 1, DecimalPoints = 0, Symbol = ",- Kč" };

        public FrontCurrencyService(IStateManager stateManager, FrontRequestInfoService frontRequestInfoService)
        {
            this.stateManager = stateManager;
            this.frontRequestInfoService = frontRequestInfoService;
        }

        private IStateManager stateManager;
        private FrontRequestInfoService frontRequestInfoService;

        public virtual async Task<FrontCurrency> GetFrontCurrency(string siteName)
        {
            // An empty site name throws, unlike in `GetDefaultCurrency`, which falls back to
            // `DefaultCurrency`.
            if (string.IsNullOrEmpty(siteName)) throw new ArgumentNullException(nameof(siteName));
                        
            var key = "FrontCurrency_" + siteName;

            // Use currency chosen in cookies (resolved against the site configuration), then the one from request info, otherwise the default one
            var cookieCurrency = await stateManager.GetCookieAsync<FrontCurrency>(key, null, false);
            // Only the cookie's currency code is used; rate, symbol and decimals are taken from
            // configuration.
            var currency = FindConfiguredCurrency(siteName, cookieCurrency?.Currency);
            if (currency == null)
                currency = frontRequestInfoService.GetValue<FrontCurrency>(key, null);
            if (currency == null)
                currency = GetDefaultCurrency(siteName);

            return currency;
        }

        public virtual async Task<string> FormatFrontPrice(decimal price, bool addCurrency = true, string siteName = "base", bool recalcByRate = true)
        {
            var currency = await GetFrontCurrency(siteName);
            return FormatFrontPrice(currency, price, addCurrency, recalcByRate, null);
        }

        public virtual string FormatFrontPrice(decimal price, string currencyKey, string siteName = "base", bool addCurrency = true, bool recalcByRate = true)
        {
            // An unknown `currencyKey` does not fail; it silently formats in the site's default
            // currency.
            var currency = PersistableHelper.AsActual<ShopConfig>(new ShopConfig { SiteName = siteName, ModuleKey = ElvavexShopHelpers.DefaultModuleKey }, false)
                            ?.Currencies
                            ?.FirstOrDefault(it => it.Currency == currencyKey)
                            ?? GetDefaultCurrency(siteName);
            return FormatFrontPrice(currency, price, addCurrency, recalcByRate, null);
        }

        public virtual decimal GetFrontPrice(FrontCurrency currency, decimal price, bool useCoefficient = true, bool roundResult = true)
        {
            // The rate is base units per currency unit; for example, 250 in base currency at rate
            // 25 gives 10.
            price /= currency.Rate; // Recalc by rate to base currency - prices are input in base currency
            // A coefficient of 0 or 1 is treated as unset.
            if ((currency.Coefficient != 0 && currency.Coefficient != 1) && useCoefficient) price *= currency.Coefficient;

            if (roundResult)
            {
                var decPoints = currency.DecimalPoints;
                if (decPoints < 0)
                {
                    // A negative `DecimalPoints` rounds to a power of ten. With -2, f is 100, and
                    // 1234 becomes Math.Round(12.34) * 100 = 1200. Decimal `Math.Round` rounds
                    // midpoints to even, so 1250 also gives 1200.
                    var f = (decimal)Math.Pow(10, -decPoints);
                    price = Math.Round(price / f) * f;
                }
                else
                    price = Math.Round(price, decPoints);
            }
            return price;
        }

        public virtual string FormatFrontPrice(FrontCurrency? currency, decimal price, bool addCurrency = true, bool recalcByRate = true, int? _decimalPoints = null)
        {
            if (currency == null) return string.Empty;
            else
            {
                if (recalcByRate) price = GetFrontPrice(currency, price);
                int decimalPoints = _decimalPoints ?? currency.DecimalPoints;
                // Negative decimal places have already been handled by rounding, so the display
                // format shows no decimals.
                if (decimalPoints < 0)
                    decimalPoints = 0;
                // Group separators follow the current culture. The symbol is appended with no
                // added space, so any spacing must be part of `Symbol`.
                return string.Format("{0:N" + decimalPoints + "}{1}", price, addCurrency ? currency.Symbol : "");
            }
        }

        /// <summary>
        /// Returns null for a missing code or one unknown to both the site configuration and the
        /// site's default currency, which makes the caller fall through to the next source.
        /// </summary>
        private FrontCurrency? FindConfiguredCurrency(string siteName, string? currencyKey)
        {
            if (string.IsNullOrEmpty(currencyKey)) return null;

            var configured = PersistableHelper.AsActual<ShopConfig>(new ShopConfig { SiteName = siteName, ModuleKey = ElvavexShopHelpers.DefaultModuleKey }, false)
                ?.Currencies
                ?.FirstOrDefault(it => it.Currency == currencyKey);
            if (configured != null) return configured;

            var defaultCurrency = GetDefaultCurrency(siteName);
            return defaultCurrency.Currency == currencyKey ? defaultCurrency : null;
        }

        /// <summary>
        /// Lookup order: an empty site name gives the static CZK currency, then a
        /// `DefaultCurrencies` entry, then the first configured currency, then the static CZK
        /// currency again.
        /// </summary>
        public virtual FrontCurrency GetDefaultCurrency(string siteName)
        {
            if (string.IsNullOrEmpty(siteName))
                return DefaultCurrency;

            if (DefaultCurrencies.ContainsKey(siteName))
                return DefaultCurrencies[siteName];

            var currency = PersistableHelper.AsActual<ShopConfig>(new ShopConfig { SiteName = siteName, ModuleKey = ElvavexShopHelpers.DefaultModuleKey }, false)
                ?.Currencies
                ?.FirstOrDefault();

            return currency ?? DefaultCurrency;
        }
    }
}
