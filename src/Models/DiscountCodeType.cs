
/*
 * Enumerates two discount code kinds, Percentual and Nominal, valued 10 and 20.
 */
namespace Elvavex.Shop.Models;

public enum DiscountCodeType
{
    Percentual = 10,
    Nominal = 20
}
