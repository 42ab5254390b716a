/*
 * Configures how orders appear and are edited in the admin grid and detail popup. GetFields builds
 * a shop config from the order's site, or "base" when there is no order, and uses it to pick the
 * state editor. It then yields fields, and some of them appear only when the current order or the
 * shop options call for them. OnEvent saves both address records after an update, and
 * RefreshTarget reloads the order with its related data before editing. GetOptions also registers
 * a bulk order-state change button on the admin page when one is available.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Shop.Components.Admin;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Services;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.WebModules.Components.Editors;
using Elvavex.WebModules.Configs;
using Microsoft.AspNetCore.Html;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using QRCoder;
using static QRCoder.QRCodeGenerator;

namespace Elvavex.Shop.Models.Editables;

public class OrderEditable : ContentEditable<Order>
{
    /// <summary>
    /// Supplies the list of order states and the bulk state change used in GetOptions.
    /// </summary>
    private OrderService orderService;
    /// <summary>
    /// Resolves delivery and payment titles inside the grid display templates.
    /// </summary>
    private OrderDeliveryService orderDeliveryService;
    /// <summary>
    /// Its AllowDiscount and AllowInvoices flags decide whether the discount and invoicing fields
    /// are yielded.
    /// </summary>
    private ShopOptions shopOptions;

    public OrderEditable(OrderService orderService, OrderDeliveryService orderDeliveryService, IOptions<ShopOptions> shopOptions)
    {
        this.orderService = orderService;
        this.orderDeliveryService = orderDeliveryService;
        // The options value is read once here, and every later GetFields call checks its flags on
        // this stored object.
        this.shopOptions = shopOptions.Value;
    }

    /// <summary>
    /// This is an iterator, so each condition below is evaluated only when the caller enumerates
    /// it, against the target at that moment. The order can be null, for example when creating a
    /// record, which is why every access to it goes through ?. and yields no conditional field.
    /// </summary>
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        Order order = context.GetTarget<Order>();
        // The same module key feeds the shop config and the delivery and payment lookups.
        string module = ElvavexShopHelpers.DefaultModuleKey;

        // The result is checked for null below, and a null result makes the state field fall back
        // to a plain text editor.
        var config = new ShopConfig
        {
            SiteName = order?.OrderSite ?? "base",
            ModuleKey = module
        }.AsActual();

        // The field is built once, and each branch of the conditional below finishes it with a
        // different editor.
        var field = Field(it => it.OrderState)
            .WithTitle("Stav objednávky")
            .WithGrid(width: 1000, sort: true, named: true);

        yield return config != null
            ? field.WithCustomEditor<StateFieldEditor>(new ControlParam<IStateConfig>(config))
            : field.WithEditor(EditFieldType.Text);

        yield return Field(it => it.Number)
            .WithTitle("Číslo")
            .WithGrid(width: 1, sort: true, named: true)
            .WithEditor(EditFieldType.Text);

        // The grid shows the date with a two-digit day and month and a four-digit year, separated
        // by dots, or "-" when there is none. The column is given a descending sort direction.
        yield return Field(it => it.Date)
            .WithTitle("Datum")
            .WithGrid(width: 1, sort: true, descending: ListSortDirection.Descending, named: true, display: (Func<Order, string>)(it => it.Date?.ToString("dd.MM.yyyy") ?? "-"))
            .WithEditor(EditFieldType.Text);

        yield return Field(it => it.FullName)
            .WithTitle("Jméno")
            .WithGrid(width: 1, sort: true, named: true)
            .WithGroup("Fakturační adresa")
            .WithEditor(EditFieldType.Display);

        yield return Field(it => it.Email)
            .WithTitle("E-mail")
            .WithGrid(width: 1, sort: true, named: true)
            .WithGroup("Fakturační adresa")
            .WithEditor(EditFieldType.Display);

        yield return Field(it => it.Address.Phone)
            .WithTitle("Telefon")
            .WithGrid(width: 1, sort: true, named: true)
            .WithGroup("Fakturační adresa")
            .WithEditor(EditFieldType.Display);

        // Looks up the delivery only when an id is present, scoped to the order's site and the
        // module key. A missing id, an unknown delivery and a null title all fall through ?? to
        // the fallback text.
        yield return Field(it => it.DeliveryId)
            .WithTitle("Vybraná doprava")
            .WithGrid(width: 1, sort: false, named: true)
            .WithDisplayTemplate(o => (o?.DeliveryId != null ? orderDeliveryService.GetDelivery(o.DeliveryId.Value, o.OrderSite, module)?.Title : null) ?? "neznámá doprava")
            .WithEditor(EditFieldType.Text);
            
        // Works like the delivery column: a missing id, an unknown payment or a null title each
        // end in the fallback text.
        yield return Field(it => it.PaymentId)
            .WithTitle("Vybraná platba")
            .WithGrid(width: 1, sort: false, named: true)
            .WithDisplayTemplate(o => (o?.PaymentId != null ? orderDeliveryService.GetPayment(o.PaymentId.Value, o.OrderSite, module)?.Title : null) ?? "neznámá platba")
            .WithEditor(EditFieldType.Text);
        
        // The pickup place is listed only for an order whose DeliveryPlace is neither null nor
        // empty.
        if (!string.IsNullOrEmpty(order?.DeliveryPlace))
            yield return Field(it => it.DeliveryPlace)
                .WithTitle("Výdejní místo")
                .WithGrid(width: 1, sort: true, named: true)
                .WithEditor(EditFieldType.Text);

        yield return Field(it => it.PriceTotal)
            .WithTitle("Cena celkem")
            .WithGrid(width: 1, sort: true, named: true)
            .WithEditor(EditFieldType.Text);

        yield return Field(it => it.DeliveryPrice)
            .WithTitle("Cena za dopravu a platbu")
            .WithEditor(EditFieldType.Text);

        yield return Field(it => it.Address.Street)
            .WithTitle("Ulice a č.p.")
            .WithGroup("Fakturační adresa")
            .WithEditor(EditFieldType.Display);

        yield return Field(it => it.Address.City)
            .WithTitle("Město")
            .WithGroup("Fakturační adresa")
            .WithEditor(EditFieldType.Display);

        yield return Field(it => it.Address.PostCode)
            .WithTitle("PSČ")
            .WithGroup("Fakturační adresa")
            .WithEditor(EditFieldType.Display);

        yield return Field(it => it.Address.Company)
            .WithTitle("Firma")
            .WithGroup("Fakturační adresa")
            .WithEditor(EditFieldType.Display);

        yield return Field(it => it.IC)
            .WithTitle("IČ")
            .WithGroup("Fakturační adresa")
            .WithEditor(EditFieldType.Display);

        yield return Field(it => it.DIC)
            .WithTitle("DIČ")
            .WithGroup("Fakturační adresa")
            .WithEditor(EditFieldType.Display);

        // The ! operator binds to the nullable bool before ?? is applied. A null order or address
        // gives null, which becomes false. IsEmpty true gives false. Only IsEmpty false shows the
        // delivery address group.
        if (!order?.DeliveryAddress?.IsEmpty ?? false)
        {
            yield return Field(it => it.DeliveryAddress.FullName)
                .WithTitle("Jméno")
                .WithGroup("Jiná dodací adresa")
                .WithEditor(EditFieldType.Display);

            yield return Field(it => it.DeliveryAddress.Company)
                .WithTitle("Firma")
                .WithGroup("Jiná dodací adresa")
                .WithEditor(EditFieldType.Display);

            yield return Field(it => it.DeliveryAddress.Street)
                .WithTitle("Ulice a č.p.")
                .WithGroup("Jiná dodací adresa")
                .WithEditor(EditFieldType.Display);

            yield return Field(it => it.DeliveryAddress.City)
                .WithTitle("Město")
                .WithGroup("Jiná dodací adresa")
                .WithEditor(EditFieldType.Display);

            yield return Field(it => it.DeliveryAddress.PostCode)
                .WithTitle("PSČ")
                .WithGroup("Jiná dodací adresa")
                .WithEditor(EditFieldType.Display);

            yield return Field(it => it.DeliveryAddress.Phone)
                .WithTitle("Telefon")
                .WithGroup("Jiná dodací adresa")
                .WithEditor(EditFieldType.Display);
        }

        // Discount codes are yielded only when the shop options allow discounts.
        if (shopOptions.AllowDiscount)
            yield return Field(it => it.DiscountCodes)
                .WithTitle("Slevové kódy")
                .WithGrid(width: 1, sort: true, named: true)
                .WithEditor(EditFieldType.Text);

        // A null order makes the whole expression null and then false. Otherwise the group is
        // shown only when the IsNullOrEmpty(true) extension reports the description as non-empty.
        if (!order?.Description.IsNullOrEmpty(true) ?? false)
            yield return Field(it => it.Description)
                .WithoutLabel()
                .WithGroup("Poznámky zákazníka")
                .WithEditor(EditFieldType.Memo);

        // Order lines get no title or editor type here; all of their display is left to the custom
        // items editor.
        yield return Field(it => it.Items)
            .WithCustomEditor<OrderItemsEditor>();

        // A null order or null notes make the check ?? true, so the group title stays "Interní
        // poznámky " with a trailing space. Non-empty notes append "!!!" to flag that internal
        // notes exist.
        yield return Field(it => it.Notes)
            .WithoutLabel()
            .WithGroup("Interní poznámky " + (order?.Notes?.IsNullOrEmpty(true) ?? true ? "" : "!!!"))
            .WithEditor(EditFieldType.Html);


        // When invoices are allowed, the invoice numbers appear only as a grid column (the editor
        // is None). Invoice handling in the detail view is done by the separate custom editor.
        if (shopOptions.AllowInvoices)
        {
            yield return Field(it => it.InvoiceNumbers)
                .WithTitle("Doklady")
                .WithEditor(EditFieldType.None)
                .WithGrid(1000, sort: false, named: true);
                
            // This field binds no order property. It only places OrderInvoiceEditor in the
            // "Fakturace" group.
            yield return new EditableFieldInfo()
                .WithGroup("Fakturace")
                .WithoutLabel()
                .WithCustomEditor<OrderInvoiceEditor>();
        }
    }

    /// <summary>
    /// After a record update, the billing address and the delivery address are each saved through
    /// their own Save call, and a null one is skipped. Every event type, this one included, still
    /// goes to base.OnEvent.
    /// </summary>
    public override Task OnEvent(EditableEventArgs e)
    {
        Order target = e.Context.GetTarget<Order>();

        switch (e.EventType)
        {
            case EditableEventType.AfterRecordUpdated:
                target?.Address?.Save();
                target?.DeliveryAddress?.Save();
                break;
        }

        return base.OnEvent(e);
    }

    /// <summary>
    /// The base actions are materialized into a list, and no action is added.
    /// </summary>
    public override IEnumerable<IEditableAction> GetCustomActions(EditableContext context)
    {
        return base.GetCustomActions(context).ToList();
    }

    /// <summary>
    /// Reloads the order by UUID from its own repository, eager-loading both addresses, the items
    /// and each item's product, so the fields and custom editors read loaded navigation data. A
    /// null target is left alone. If no row matches, FirstOrDefault returns null and the target
    /// becomes null.
    /// </summary>
    public override void RefreshTarget(EditableContext context)
    {
        if (context.Target != null)
        {
            Order order = (Order)context.Target;
            // The includes run inside this using block, so the related data is loaded before the
            // context is disposed.
            using (RepositoryDbContext db = RepositoryDbContext.Create(order.Repository))
            {
                order = db.Set<Order>().Where(it => it.UUID == order.UUID)
                    .Include(it => it.Address)
                    .Include(it => it.DeliveryAddress)
                    .Include(it => it.Items)
                    .ThenInclude(it => it.Product)
                    .FirstOrDefault();
                context.Target = order;
            }
        }
    }

    public override EditableOptions GetOptions(EditableContext context)
    {
        // The as-cast yields null for any other admin context type, and then no button is added.
        AdminPageContext ctx = context.GetAdminContext() as AdminPageContext;
        if (ctx != null)
        {
            // Each order state becomes a choice showing its Title, with its Name as the value. The
            // button is visible only while grid rows are selected. The action casts the selected
            // items to orders and passes the chosen value as a string to ChangeOrderStatesAsync.
            ctx.Buttons.Add("change-order-state", new AdminPageSelectButton()
            {
                Order = 20,
                Title = "Změna stavu objednávek",
                SelectValues = orderService.ShopService.GetOrderStates().Select(it=>new Tuple<string,object>(it.Title, it.Name)).ToList(),
                Visible = ctx => ctx.SelectedItems.Any(),
                Action = (ctx, s) => orderService.ChangeOrderStatesAsync(ctx.SelectedItems.Cast<Order>(), (string)s)
            });
        }

        // Orders can be edited in a popup and deleted, but not created from a popup. The delete
        // prompt shows the order number, which is empty when there is no target.
        return new EditableOptions
        {
            GridTitle = "Objednávky",
            AllowPopupCreate = false,
            AllowPopupEdit = true,
            AllowDelete = true,
            EditTitle = context.ForCreate ? "Nová objednávka" : "Detail objednávky",
            DeleteConfirm = $"Opravdu chcete smazat objednávku č.: '{context.GetTarget<Order>()?.Number}'",
            EditDescription = null
        };
    }
}
