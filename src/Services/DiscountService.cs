/*
 * Applies discount codes to a basket. A code is added only after `checkCode` accepts it. Every
 * recalculation checks all stored codes again and rebuilds the basket's code list, item prices and
 * nominal discount from the ones that pass. The basket carries the shared state in two forms: a
 * semicolon-separated `DiscountCodes` string and the parsed `DiscountCodeList`. `UpdateBasket`
 * derives the list from the string. In this base class `checkCode` rejects every code, so real
 * discount rules come from overriding it.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Shop.Models;

namespace Elvavex.Shop.Services
{
    public class DiscountService
    {
        public static string DISCOUNT_NOT_ENABLED = "Slevové kódy nejsou nastaveny";
        
        /// <summary>
        /// Returns null on success or a user-facing message on failure. The duplicate check
        /// compares the code exactly, so it is case-sensitive.
        /// </summary>
        public virtual string? AddCode(Basket basket, string code)
        {
            var discountCode = checkCode(basket, code, out var message);
            if (discountCode == null)
                return message;

            if (basket.DiscountCodeList.Any(it => it.Code == code))
                return "Zadaný slevový kód je již použit.";

            // When `DiscountCodes` is null or empty the result would start with a separator; for
            // example null + ";" + "A" gives ";A", which is trimmed to "A".
            basket.DiscountCodes = (basket.DiscountCodes + ";" + code).TrimStart(';');
            UpdateBasket(basket);

            return null;
        }
        
        /// <summary>
        /// Base rule: every code is rejected with `DISCOUNT_NOT_ENABLED`. With this, `AddCode`
        /// always returns that message, and `UpdateBasket` drops every stored code.
        /// </summary>
        protected virtual DiscountCode? checkCode(Basket basket, string code, out string message)
        {
            message = DISCOUNT_NOT_ENABLED;
            return null;
        }

        public virtual void UpdateBasket(Basket basket)
        {
            string message;

            // Each stored code is checked again and invalid ones are dropped. The string is then
            // rewritten from the surviving codes' own `Code` values.
            var discountCodeList = (basket.DiscountCodes ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(it => checkCode(basket, it, out message))
                .Where(it => it != null)
                .ToList();

            basket.DiscountCodeList = discountCodeList;
            basket.DiscountCodes = String.Join(";", discountCodeList.Select(it => it.Code).ToArray());

            // Percentual codes do not stack; only the largest applies. With 10% and 15% codes, an
            // item priced 200 becomes 200 * 85 / 100 = 170.
            var maxDiscount = discountCodeList
                .Where(it =>
                    it.Type == DiscountCodeType.Percentual
                    && it.PercentDiscount > 0)
                .Select(it => it.PercentDiscount);

            var maxPercentDiscount = maxDiscount.Any()
                ? maxDiscount.Max()
                : 0;

            foreach (var item in basket.Items)
            {
                // The pre-discount prices are captured only once, so repeated `UpdateBasket` calls
                // recompute from the original price and do not compound.
                if (item.ItemPriceBeforeDiscount == null)
                    item.ItemPriceBeforeDiscount = item.ItemPrice;
                if (item.ItemPriceWithVatBeforeDiscount == null)
                    item.ItemPriceWithVatBeforeDiscount = item.ItemPriceWithVat;

                item.Discount = maxPercentDiscount;
                item.ItemPrice = item.ItemPriceBeforeDiscount.Value * (100 - maxPercentDiscount) / 100;
                item.ItemPriceWithVat = item.ItemPriceWithVatBeforeDiscount.Value * (100 - maxPercentDiscount) / 100;
            }

            var maxNominalDiscount = discountCodeList
                .Where(it =>
                    it.Type == DiscountCodeType.Nominal
                    && it.NominalDiscount > 0)
                .Select(it => it.NominalDiscount);

            // Nominal codes, unlike percentual ones, are summed.
            var nominalDiscount = maxNominalDiscount.Any()
                ? maxNominalDiscount.Sum()
                : 0;

            // The cap adds back the currently stored `NominalDiscount`. With `PriceWithVat` 300, a
            // stored discount of 100 and codes summing to 500, the discount becomes 400.
            if (basket.PriceWithVat + basket.NominalDiscount < nominalDiscount)
                nominalDiscount = basket.PriceWithVat + basket.NominalDiscount;

            basket.NominalDiscount = nominalDiscount;
        }

        public virtual string GetInfoString(DiscountCode code)
        {
            // A code's own `Info` text takes precedence; otherwise a description is generated from
            // its type, and an unknown type gives an empty string.
            if (!string.IsNullOrEmpty(code.Info!)) return code.Info!;

            return code.Type switch
            {
                DiscountCodeType.Percentual => $"sleva {code.PercentDiscount:N0}%",
                DiscountCodeType.Nominal => $"nominální sleva {code.NominalDiscount:N0}",
                _ => "",
            };
        }

        public virtual void RemoveDiscountCode(Basket basket, string code, bool updateBasket = true)
        {
            // Ignore case - it can be discount code

            if (basket.DiscountCodeList == null)
                UpdateBasket(basket);

            // Matching ignores case and trims the input, unlike the exact match used in `AddCode`.
            var discountCode = basket.DiscountCodeList!.FirstOrDefault(it => it.Code.ToLower() == code.ToLower().Trim());
            if (discountCode != null)
            {
                basket.DiscountCodeList!.Remove(discountCode);
                basket.DiscountCodes = basket.DiscountCodeList.Select(it => it.Code).Join(";", true);
                // Passing false lets a caller remove several codes and recalculate once
                // afterwards.
                if (updateBasket)
                    UpdateBasket(basket);
            }
        }
        
        /// <summary>
        /// Empty hook in the base class, called with the database context, order and basket.
        /// </summary>
        public virtual void AcceptOrder(RepositoryDbContext ctx, Order order, Basket basket) { }
    }
}
