/*
 * Checks a discount code against the DiscountCodes configuration section, returning the first
 * matching entry, or null with a not-found message.
 */
using Elvavex.Shop.Models;
using Elvavex.Shop.Services;

namespace Example;

/// <summary>The site's discount codes, read from the "DiscountCodes" section of appsettings.json.</summary>
public class SiteDiscountService(IConfiguration configuration) : DiscountService
{
    protected override DiscountCode? checkCode(Basket basket, string code, out string message)
    {
        // The section is read anew on every check, and a missing section gives an empty list.
        var found = (configuration.GetSection("DiscountCodes").Get<List<DiscountCode>>() ?? [])
            .FirstOrDefault(it => it.Code == code);
        message = found == null ? "Zadaný slevový kód neexistuje." : "";
        return found;
    }
}
