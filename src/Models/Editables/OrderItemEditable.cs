/*
 * Defines the editable fields of a single order line, in this order: code, product title, amount,
 * price with VAT and total. Each one uses a plain text editor. The class derives from EditableBase
 * rather than ContentEditable and overrides only GetFields.
 */
using System.Collections.Generic;
using Elvavex.Shop.Components.Admin;
using Elvavex.Web.Models;


namespace Elvavex.Shop.Models.Editables;

public class OrderItemEditable : EditableBase<OrderItem>
{
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        yield return Field(it => it.Code)
            .WithTitle("Kód")
            .WithEditor(EditFieldType.Text);

        yield return Field(it => it.Title)
            .WithTitle("Produkt")
            .WithEditor(EditFieldType.Text);

        yield return Field(it => it.Amount)
            .WithTitle("Množství")
            .WithEditor(EditFieldType.Text);

        yield return Field(it => it.ItemPriceWithVat)
            .WithTitle("Cena položky")
            .WithEditor(EditFieldType.Text);

        yield return Field(it => it.PriceTotal)
            .WithTitle("Celkem")
            .WithEditor(EditFieldType.Text);
    }
}
