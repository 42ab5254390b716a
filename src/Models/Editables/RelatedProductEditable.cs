/*
 * Admin form for a related-product link: a single required product picker, plus dialog texts for
 * create, edit and delete.
 */
namespace Elvavex.Shop.Models.Editables;

using System.Collections.Generic;
using Elvavex.Web.Models;

public class RelatedProductEditable:ContentEditable<RelatedProduct>
{
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        yield return this.Field(it => it.RelatedProductUUID)
            .WithLookupEditor<Product>(o =>
            {
                o.AllowNull = false;
                o.LookupType = LookupType.Content;
                o.LookupKey = "UUID";
                o.LookupFields = new string[]{"Title","Code","CodeEan"};
                return o;
            });
    }

    public override EditableOptions? GetOptions(EditableContext context)
    {
        // If Related is null, the delete confirmation shows empty quotes instead of throwing.
        return new EditableOptions
        {
            EditTitle = context.ForCreate ? "Přidat související produkt" : "Upravit související produkt",
            EditDescription = "",
            OnGetDeleteConfirm = (m) => $"Opravdu chcete odstranit související produkt: '{m.GetTarget<RelatedProduct>().Related?.Title}'?"
            
        };
    }
}
