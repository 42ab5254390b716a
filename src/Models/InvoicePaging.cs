/*
 * Groups an invoice's order items by page number, with its VAT summary rows.
 */
using System.Collections.Generic;

namespace Elvavex.Shop.Models
{
    public class InvoicePaging
    {
        public Dictionary<int, List<OrderItem>> Items { get; internal set; }
        public IEnumerable<VatTableItem> VatTable { get; internal set; }
    }
}
