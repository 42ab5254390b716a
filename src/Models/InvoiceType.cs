namespace Elvavex.Shop.Models;

/// <summary>
/// Kind of an invoice, stored by name in Invoice.Type; `system` is the default.
/// </summary>
public enum InvoiceType
{
    system,
    Invoice
}
