namespace Elvavex.Shop.Services
{
    /// <summary>
    /// DIČ / IČO validation
    /// </summary>
    public record VatValidationResult(bool Valid, string Name, string Address);
}
