/*
 * Configures how invoices appear and are edited in the admin interface. GetFields yields four
 * fields in a fixed order: the invoice number as text, then three dates, each with a date editor.
 * GetOptions returns grid and dialog settings in which an invoice can only be opened and edited in
 * a popup; creating one from a popup and deleting are both switched off.
 */
using System.Collections.Generic;
using Elvavex.Shop.Configs;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Microsoft.AspNetCore.Html;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using QRCoder;
using static QRCoder.QRCodeGenerator;

namespace Elvavex.Shop.Models.Editables;

public class InvoiceEditable : ContentEditable<Invoice>
{
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        yield return Field(it => it.Number)
            .WithTitle("Číslo faktury")
            .WithEditor(EditFieldType.Text);
        
        yield return Field(it => it.Date)
            .WithTitle("Datum vytvoření")
            .WithEditor(EditFieldType.Date);
        
        yield return Field(it => it.PurgeDate)
            .WithTitle("Datum splatnosti")
            .WithEditor(EditFieldType.Date);
        
        // The second argument is the spelled-out form of the abbreviation used in the first.
        yield return Field(it => it.VatDate)
            .WithTitle("Datum UZP","Datum uskutečnění daňového plnění")
            .WithEditor(EditFieldType.Date);
    }

    public override EditableOptions GetOptions(EditableContext context)
    {
        // The edit title depends on context.ForCreate. GetTarget may return null, and then the
        // number in the delete prompt interpolates as empty quotes.
        return new EditableOptions
        {
            GridTitle = "Faktury",
            AllowPopupCreate = false,
            AllowPopupEdit = true,
            AllowDelete = false,
            EditTitle = context.ForCreate ? "Nová faktura" : "Detail faktury",
            DeleteConfirm = $"Opravdu chcete smazat fakturu č.: '{context.GetTarget<Invoice>()?.Number}'",
            EditDescription = null
        };
    }
}
