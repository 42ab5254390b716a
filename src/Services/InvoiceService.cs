/*
 * Looks up, creates, prints and mails order invoices. CreateInvoiceFromOrder numbers and saves a
 * new invoice of type Invoice. PrintInvoice loads the order with its addresses and items, splits
 * the items into pages and VAT groups, has the report service render them and stores the returned
 * file in ReportFile. SendInvoiceMail reloads the invoice with its order and attaches the
 * ReportFile document when asked, so PrintInvoice must run first for an attachment. Each method
 * opens its own repository context.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Shop.Services;

/// <summary>
/// Servisa pro faktury objednavek
/// </summary>
public class InvoiceService(ShopService shopService, ReportService reportService, MessageService messageService)
{
    /// <summary>
    /// UUID mail konfigurace faktury; prazdna hodnota skryje odeslani mailem
    /// </summary>
    public static string InvoiceMail { get; set; } = string.Empty;

    /// <summary>
    /// Pocet polozek na strane dokladu
    /// </summary>
    protected const int ItemsPerPage = 20;

    public virtual Invoice? GetInvoiceForOrder(Order order, InvoiceType type)
    {
        using var ctx = RepositoryDbContext.Create(order.Repository);
        // The order filter runs in the query; the type is compared in memory after AsEnumerable.
        return ctx.Set<Invoice>().AsNoTracking().Where(it => it.OrderUUID == order.UUID).AsEnumerable()
            .FirstOrDefault(it => it.InvoiceType == type);
    }

    /// <summary>
    /// Zalozi a ulozi fakturu objednavky; cislo z ShopConfig.InvoiceNumberFormat ("F{0:yy}|5|" → F2600001)
    /// </summary>
    public virtual Invoice CreateInvoiceFromOrder(Order order)
    {
        ShopConfig cfg = shopService.GetConfig(order.OrderSite.NullOrEmpty("base"), order.ModuleKey);
        // Part 0 is the prefix and part 2 the suffix, both formatted with the current time; part 1
        // is the number's length, 5 when absent. For "F{0:yy}|5|", the suffix is empty; a
        // non-numeric part 1 makes int.Parse throw.
        string[] format = cfg.InvoiceNumberFormat.Split('|');
        // One timestamp feeds the dates and the number, so they agree.
        DateTime now = DateTime.Now;
        // PurgeDate lies InvoicePurgeDays after the issue date; the prices are copied from the
        // order.
        Invoice invoice = new Invoice
        {
            Repository = order.Repository,
            FolderName = order.FolderName,
            OrderUUID = order.UUID,
            InvoiceType = InvoiceType.Invoice,
            Date = now.Date,
            VatDate = now.Date,
            PurgeDate = now.Date.AddDays(cfg.InvoicePurgeDays),
            Price = order.Price,
            PriceWithVat = order.PriceWithVat,
        };
        using var ctx = RepositoryDbContext.Create(order.Repository);
        invoice.Number = ctx.GetNextSequence<Invoice>(string.Format(format[0], now),
            format.Length > 2 ? string.Format(format[2], now) : string.Empty,
            format.Length > 1 ? int.Parse(format[1]) : 5, it => it.Number);
        ctx.Save(invoice);
        return invoice;
    }

    /// <summary>
    /// Vygeneruje doklad faktury (polozky po stranach a tabulka DPH) a ulozi jeho URL do ReportFile
    /// </summary>
    public virtual async Task PrintInvoice(Invoice invoice, string repository)
    {
        using var ctx = RepositoryDbContext.Create(repository);
        // First throws when the invoice's order is not in the repository.
        Order order = ctx.Set<Order>().AsNoTracking().Include(it => it.Address).Include(it => it.DeliveryAddress)
            .First(it => it.UUID == invoice.OrderUUID);
        List<OrderItem> items = ctx.Set<OrderItem>().AsNoTracking().Where(it => it.OrderUUID == order.UUID)
            .OrderBy(it => it.Sequence).ThenBy(it => it.UtcCreationDate).ToList();
        // Pages are keyed from 1: 45 items give pages 1 and 2 with 20 items each and page 3 with
        // 5. VAT rows group items by rate, with a missing rate and a missing PriceTotal counted as
        // 0.
        InvoicePaging paging = new InvoicePaging
        {
            Items = items.Chunk(ItemsPerPage).Select((page, i) => (i + 1, page.ToList())).ToDictionary(),
            VatTable = items.GroupBy(it => it.VatRate ?? 0).Select(g =>
            {
                VatTableItem vat = new VatTableItem(g.Key);
                foreach (OrderItem item in g) vat.AddPriceWithVat(item.PriceTotal ?? 0);
                return vat;
            }).ToList()
        };
        // The report is created before the invoice is saved, so the saved record carries its
        // ReportFile.
        invoice.ReportFile = await reportService.CreateReportAsync("Faktura " + invoice.Number, new { Invoice = invoice, Order = order, Paging = paging });
        ctx.Save(invoice, true);
    }

    /// <summary>
    /// Odesle mail faktury (model je faktura s objednavkou, napr. {Number}, {Order.Email}), pripadne s dokladem v priloze
    /// </summary>
    public virtual async Task SendInvoiceMail(Invoice invoice, string mailConfig, bool attach)
    {
        Invoice model;
        // The context is disposed before sending; the untracked invoice, order and address stay
        // loaded.
        using (var ctx = RepositoryDbContext.Create(invoice.Repository))
            model = ctx.Set<Invoice>().AsNoTracking().Include(it => it.Order).ThenInclude(it => it.Address)
                .First(it => it.UUID == invoice.UUID);
        // Throws when no mail config with this UUID exists for the order's site.
        MailConfig cfg = new MailConfig { SiteName = model.Order.OrderSite.NullOrEmpty("base"), UUID = mailConfig }.AsActual()
            ?? throw new Exception($"Mail faktury '{mailConfig}' není nastaven");
        // With attach set, the invoice document is located through ReportFile.
        await messageService.SendMessage(cfg, model, model, attach ? [reportService.GetFilePath(model.ReportFile)] : []);
    }
}
