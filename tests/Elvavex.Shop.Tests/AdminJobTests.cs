/*
 * Tests drive the admin Blazor components through bUnit. Each test calls Start() first, builds
 * orders or products with the ShopTest helpers, renders an admin component, and then changes
 * inputs and clicks buttons. It asserts both on the rendered markup and on what was stored. The
 * adminPage and orderDetail helpers share the render-and-wait step, so a test queries the grid
 * only after rows exist.
 */
using Elvavex.Web.Components.Admin;
using AngleSharp.Dom;
using Elvavex.Web.Models;
using Elvavex.WebModules.Editables.Options;

namespace Elvavex.Shop.Tests;

/// <summary>Jobs A1–A8 of shared/JOBS.md: the admin pages of the host stand-in with the module's editables.</summary>
public class AdminJobTests : ShopTest
{
    /// <summary>
    /// Blocks until the grid has at least one body row, so callers can query it at once; a key
    /// whose list stays empty makes WaitForAssertion time out.
    /// </summary>
    IRenderedComponent<AdminRoutes> adminPage(string key)
    {
        var page = Ctx.Render<AdminRoutes>(p => p.Add(x => x.Key, key));
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr")));
        return page;
    }

    /// <summary>
    /// Matches the whole trimmed text, so a button whose label only contains text is skipped; First
    /// throws when nothing matches, which fails the test.
    /// </summary>
    static IElement button(IRenderedComponent<IComponent> page, string scope, string text)
        => page.FindAll(scope + " button").First(b => b.TextContent.Trim() == text);

    /// <summary>
    /// With several orders this opens whichever order's link comes first in the grid.
    /// </summary>
    async Task<IRenderedComponent<AdminRoutes>> orderDetail()
    {
        var page = adminPage("eshop-objednavky");
        await page.Find("tbody td a").ClickAsync(new());
        return page;
    }

    [Fact]
    public async Task A1_OrdersList_ColumnsSearchDateStatePageSizeAndSortByName()
    {
        Start();
        // The first name Šárka and the e-mail eva@ differ on purpose: the later searches "šárka"
        // and "EVA@EXAMPLE" show that name and e-mail are both matched, ignoring case.
        var eva = await SavedOrder("Šárka", "Adamová", "eva@example.com");
        await SavedOrder("Jan", "Novák", "jan@example.com");
        await Get<OrderService>().ChangeOrderStateAsync(eva, "Dokončená", false);
        var page = adminPage("eshop-objednavky");
        // Rows are reduced to "eva" or "jan" by their e-mail text, so order assertions compare
        // short labels.
        string[] rows() => page.FindAll("tbody tr").Select(r => r.TextContent.Contains("eva@") ? "eva" : "jan").ToArray();
        async Task filter(string selector, string value, string run)
        {
            await page.Find(selector).ChangeAsync(new ChangeEventArgs { Value = value });
            await page.Find(run).ClickAsync(new());
        }
        // The default order puts the later-saved order first; sorting by the Jméno header at the
        // end must reverse it.
        Assert.Equal(["jan", "eva"], rows());
        var head = page.Find("thead").TextContent;
        foreach (var column in new[] { "Stav objednávky", "Číslo", "Datum", "Jméno", "E-mail", "Telefon", "Vybraná doprava", "Vybraná platba", "Cena celkem", "Doklady" })
            Assert.Contains(column, head);
        Assert.Contains("Osobní odběr", page.Find("tbody tr").TextContent);
        await filter("input[name=search]", "šárka", ".search-box button");
        Assert.Equal(["eva"], rows());
        await filter("input[name=search]", "EVA@EXAMPLE", ".search-box button");
        Assert.Equal(["eva"], rows());
        // The search is emptied before the state filter so the two filters don't combine.
        await filter("input[name=search]", "", ".search-box button");
        await filter("#filtr_OrderState", "Dokončená", ".filtrovat");
        Assert.Equal(["eva"], rows());
        // Zrušit filtr runs between filters, so each assertion sees one filter at a time.
        await button(page, ".datetime-pickers", "Zrušit filtr").ClickAsync(new());
        // Both orders were saved during the test, so a date of tomorrow must leave no row.
        await filter("input[type=date]", DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), ".filtrovat");
        Assert.Empty(rows());
        await button(page, ".datetime-pickers", "Zrušit filtr").ClickAsync(new());
        await page.Find(".page-size select").ChangeAsync(new ChangeEventArgs { Value = "100" });
        // Two rows look the same at any page size, so the grid instance's PageSize is checked
        // instead.
        Assert.Equal(100, page.FindComponent<DevContentGrid<Order>>().Instance.PageSize);
        await page.FindAll("thead a").First(a => a.TextContent.StartsWith("Jméno")).ClickAsync(new());
        Assert.Equal(["eva", "jan"], rows());
    }

    [Fact]
    public async Task A2_OrderDetail_FieldsItemsNotesAndSavingKeepsAddresses()
    {
        Start();
        await Fill((Shirt, 1));
        // The delivery address differs from the main one, so the later check shows that saving
        // from the form keeps both addresses.
        var order = (await Get<OrderService>().SaveNewOrder(await NewModel(change: m =>
        {
            m.UseDeliveryAddress = true;
            m.DeliveryAddress = new Address { Name = "Eva", Surname = "Nová", Street = "Dlouhá 2", City = "Brno", PostCode = "602 00" };
        })))!;
        var page = await orderDetail();
        var form = page.Find(".editable-form").TextContent;
        foreach (var text in new[] { "Detail objednávky", "Novák", "Jiná dodací adresa", "Brno" }) Assert.Contains(text, form);
        Assert.Equal(order.Number, page.Find(".field-Number input").GetAttribute("value"));
        Assert.Contains("Tričko", page.Find(".order-items").TextContent);
        await page.Find(".field-Notes textarea").ChangeAsync(new ChangeEventArgs { Value = "Volat předem" });
        await button(page, ".form-buttons", "Uložit").ClickAsync(new());
        Assert.Contains("Uloženo.", page.Find(".editable-form").TextContent);
        var stored = Load(order.UUID)!;
        // The null-conditional accesses make a lost address show up as a failed comparison rather
        // than a NullReferenceException.
        Assert.Equal(("Volat předem", "Novák", "Brno"), (stored.Notes, stored.Address?.Surname, stored.DeliveryAddress?.City));
    }

    [Fact]
    public async Task A3_ChangeOrderStates_CheckedRowsChangedMailWrittenStockReturned()
    {
        Start();
        var order = await SavedOrder(shirts: 2);
        var mails = Mails().Length;
        var page = adminPage("eshop-objednavky");
        // Bulk buttons appear only once a row is checked.
        Assert.Empty(page.FindAll(".admin-buttons button"));
        await page.Find("tbody input[type=checkbox]").ChangeAsync(new ChangeEventArgs { Value = true });
        var states = page.FindAll(".admin-buttons option").Select(o => o.TextContent).ToList();
        // The option value is the option's index minus one, so the list holds one leading option
        // with no value. For example, Zrušená as the fourth option (index 3) is sent as "2".
        await page.Find(".admin-buttons select").ChangeAsync(new ChangeEventArgs { Value = (states.IndexOf("Zrušená") - 1).ToString() });
        await button(page, ".admin-buttons", "Změna stavu objednávek").ClickAsync(new());
        Assert.Equal("Zrušená", Load(order.UUID)!.OrderState);
        // The title names the stock as returned: after cancelling an order of two shirts, the
        // stored shirt amount must be 5.
        Assert.Equal(5m, Stored<Product>(Shirt.UUID).Amount);
        // The state change writes exactly one mail.
        Assert.Equal(mails + 1, Mails().Length);
        // A second module with its own state list: once the order moves to "druhy", the state
        // Odeslaná from that module must be accepted. This shows that states come from the order's
        // own module config.
        new ShopConfig { SiteName = "base", ModuleKey = "druhy", OrderStates = [new() { Name = "Odeslaná", Title = "Odeslaná" }] }.Save();
        Update<Order>(order.UUID, o => o.ModuleKey = "druhy");
        await Get<OrderService>().ChangeOrderStateAsync(Load(order.UUID)!, "Odeslaná", false);
        Assert.Equal("Odeslaná", Load(order.UUID)!.OrderState);
    }

    [Fact]
    public async Task A4_Invoice_CreateNumberedDatesDocumentMailAndDelete()
    {
        Start();
        var order = await SavedOrder();
        var page = await orderDetail();
        // Re-reads the invoice on each call, so every assertion sees the stored values after the
        // latest UI action.
        Invoice stored() => Get<InvoiceService>().GetInvoiceForOrder(order, InvoiceType.Invoice)!;
        await page.Find(".invoice-create").ClickAsync(new());
        // The expected number is F, the two-digit current year and 00001 for the first invoice.
        Assert.Equal("F" + DateTime.Now.ToString("yy") + "00001", page.Find(".invoice-info span").TextContent);
        // The purge date is expected 15 days after the issue date.
        Assert.Equal((DateTime.Today, DateTime.Today.AddDays(15)), (stored().Date.GetValueOrDefault(), stored().PurgeDate.GetValueOrDefault()));
        // Changing the field stores the new purge date without pressing a save button.
        await page.Find(".order-invoice .field-PurgeDate input").ChangeAsync(new ChangeEventArgs { Value = "2030-01-31" });
        Assert.Equal(new DateTime(2030, 1, 31), stored().PurgeDate);
        await page.Find(".invoice-print").ClickAsync(new());
        Assert.True(File.Exists(Get<ReportService>().GetFilePath(stored().ReportFile)));
        Assert.Contains("Zobrazit doklad", page.Find(".invoice-info").TextContent);
        await button(page, ".order-invoice", "Zaslat klientovi mailem").ClickAsync(new());
        // Max takes the greatest file name. MessageService names its files with a sortable
        // timestamp first, so this is the newest mail, which must list the report file as
        // attachment.
        Assert.Contains("Attachment: " + Get<ReportService>().GetFilePath(stored().ReportFile), File.ReadAllText(Mails().Max()!));
        await button(page, ".order-invoice", "Smazat faktury").ClickAsync(new());
        // Deleting asks for confirmation; the test answers Yes through ModalService inside
        // InvokeAsync so it runs on the renderer's dispatcher.
        await page.InvokeAsync(() => Get<ModalService>().CloseAsync(ModalButtonType.Yes));
        Assert.Null(Get<InvoiceService>().GetInvoiceForOrder(order, InvoiceType.Invoice));
        // Waits because the section re-renders after the modal closes, not within the click.
        page.WaitForAssertion(() => Assert.Contains("Faktura není vytvořena", page.Find(".order-invoice").TextContent));
    }

    [Fact]
    public async Task A5_Products_EditFieldsRelatedAndSavingAVariantUpdatesPriceAndStock()
    {
        Start();
        var page = Ctx.Render<AdminContent>(p => p.Add(x => x.TypeName, "Product"));
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr")));
        await page.FindAll("tbody tr").First(r => r.TextContent.Contains("Bunda")).QuerySelector("a")!.ClickAsync(new());
        IElement group(string legend) => page.FindAll("fieldset").First(f => f.QuerySelector("legend")?.TextContent == legend);
        Assert.Contains("Tričko", group("Související produkty").TextContent);
        // Opens the edit form of variant S through the button in its row.
        await group("Varianty produktu").QuerySelectorAll("tr").First(r => r.QuerySelector("td")?.TextContent == "S").QuerySelector("button")!.ClickAsync(new());
        await group("Varianty produktu").QuerySelector(".editable-form .field-PriceWithVat input")!.ChangeAsync(new ChangeEventArgs { Value = "250" });
        await group("Varianty produktu").QuerySelector(".editable-form .field-Amount input")!.ChangeAsync(new ChangeEventArgs { Value = "4" });
        await group("Varianty produktu").QuerySelectorAll(".editable-form button").First(b => b.TextContent == "Uložit").ClickAsync(new());
        await page.Find(".field-Title input").ChangeAsync(new ChangeEventArgs { Value = "Bunda zimní" });
        await page.FindAll(".editable-form > .form-buttons button").First(b => b.TextContent == "Uložit").ClickAsync(new());
        var product = Stored<Product>(Jacket.UUID);
        // The price 250 follows the edited variant. The stock of 5 is not the variant's 4, so the
        // product amount is not simply copied from that one variant.
        Assert.Equal(("Bunda zimní", 250m, 5m), (product.Title, product.PriceWithVat.GetValueOrDefault(), product.Amount.GetValueOrDefault()));
        var created = new Product();
        // Fields are resolved for a new, unsaved product, and the Variants OnNewItem callback is
        // invoked directly; the new variant must still land in the product's list.
        var variants = AdminEditables.Resolve(Ctx.Services, typeof(Product)).GetFields(new EditableContext { Target = created, ForCreate = true }).Single(f => f.Name == "Variants");
        ((MultiObjectOptions<ProductVariant>)variants.MultiObject!).OnNewItem!(null!, new ProductVariant());
        Assert.Single(created.Variants);
    }

    [Fact]
    public async Task A6_Parameters_ListFilterAndEdit()
    {
        Start();
        var page = adminPage("eshop-parametry");
        // Two parameters exist, and the search "velik" must leave exactly one of them.
        Assert.Equal(2, page.FindAll("tbody tr").Count);
        await page.Find(".search-box input").ChangeAsync(new ChangeEventArgs { Value = "velik" });
        await button(page, ".search-box", "Hledat").ClickAsync(new());
        var row = Assert.Single(page.FindAll("tbody tr"));
        await row.QuerySelector("a")!.ClickAsync(new());
        await page.Find(".field-Title input").ChangeAsync(new ChangeEventArgs { Value = "Velikost oděvu" });
        await button(page, ".form-buttons", "Uložit").ClickAsync(new());
        using var ctx = RepositoryDbContext.Create();
        Assert.Equal(["Barva", "Velikost oděvu"], ctx.Set<Parameter>().Select(p => p.Title).OrderBy(t => t));
    }

    [Theory]
    [InlineData("BasketConfig", "OrderUrl", "/nova-objednavka")]
    [InlineData("ProductConfig", "MultiCategoryKey", "dalsi-kategorie")]
    [InlineData("OrderConfig", "MenuTitle", "Objednávky")]
    public async Task A7_ModuleSettings_FieldEditedAndSaved(string type, string field, string value)
    {
        Start();
        var page = Ctx.Render<AdminConfig>(p => p.Add(x => x.TypeName, type).Add(x => x.ModuleKey, "eshop"));
        await page.Find($".field-{field} input").ChangeAsync(new ChangeEventArgs { Value = value });
        await button(page, ".form-buttons", "Uložit").ClickAsync(new());
        // A fresh config of the named type gets the site and module key, and AsActual(false) then
        // reads the stored one, so the edited field must come back with the new value.
        var config = (ModuleConfigBase)Activator.CreateInstance(typeof(ShopConfig).Assembly.GetType("Elvavex.Shop.Configs." + type)!)!;
        config.SiteName = "base";
        config.ModuleKey = "eshop";
        Assert.Equal(value, config.GetType().GetProperty(field)!.GetValue(config.AsActual(false)));
    }

    [Fact]
    public void A8_Sidebar_EshopWithOrdersAndParameters()
    {
        Start();
        // A null key renders the admin shell with its sidebar and no page.
        var admin = Ctx.Render<AdminRoutes>(p => p.Add(x => x.Key, null));
        // Last picks the innermost li containing E-shop rather than an outer item that also holds
        // that text.
        var eshop = admin.FindAll(".admin-sidebar li").Last(li => li.TextContent.Contains("E-shop"));
        // The E-shop group must hold exactly these two links, in this order.
        Assert.Equal(["/admin/page/eshop-objednavky", "/admin/page/eshop-parametry"], eshop.QuerySelectorAll("li a").Select(a => a.GetAttribute("href")));
    }
}
