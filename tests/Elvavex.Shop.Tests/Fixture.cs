/*
 * Builds the shared base for the shop tests: global usings, the ShopTest class with its container,
 * seed data and helpers, plus discount and payment classes registered in place of real ones. A
 * test calls Start, which registers the host on a per-test temporary data folder, then the shop
 * module with every optional feature on, then the payment services and discount codes. It then
 * starts the host and seeds one site with configs, parameters, products, variants and a related
 * product. Helpers read and change that data through RepositoryDbContext and the basket and order
 * services, and Dispose deletes the folder. Parallel tests are turned off for the assembly because
 * the constructor and Start write static state such as the culture and InvoiceService.InvoiceMail.
 */
global using Bunit;
global using Xunit;
global using Elvavex.Contents;
global using Elvavex.Helpers;
global using Elvavex.Shop.Components;
global using Elvavex.Shop.Configs;
global using Elvavex.Shop.Models;
global using Elvavex.Shop.Services;
global using Elvavex.Web.Components;
global using Elvavex.Web.Services;
global using Elvavex.WebModules.Configs;
global using Elvavex.WebModules.Models;
global using Microsoft.AspNetCore.Components;
global using Microsoft.EntityFrameworkCore;
global using Microsoft.Extensions.DependencyInjection;
global using ParameterValue = Elvavex.WebModules.Models.ParameterValue;
using System.Globalization;
using Elvavex;
using Elvavex.Payments;
using Elvavex.Shop.Services.DeliveryServices;
using Elvavex.Sites;
using Gateway;
using Microsoft.Data.Sqlite;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elvavex.Shop.Tests;

/// <summary>Each test: the services as the example builds them (host stand-in on a new data folder, then AddElvavexShop), a small seed, bunit on that container.</summary>
public abstract class ShopTest : IDisposable
{
    /// <summary>
    /// The bunit context whose Services is the container each test builds; components render
    /// against it and Get resolves from it.
    /// </summary>
    protected readonly BunitContext Ctx = new();
    /// <summary>
    /// A new folder per instance, so tests do not share stored data; Dispose deletes it.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "elvavex-tests", Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Number of registrations made by AddElvavexHost alone, recorded in Start. S4 skips this many
    /// so it checks only what the shop and the later calls add.
    /// </summary>
    protected int HostServiceCount;
    /// <summary>
    /// Assigned by seed, so these stay null until Start has run.
    /// </summary>
    protected Product Jacket = null!, Shirt = null!, Hoodie = null!;
    protected ProductVariant JacketS = null!, JacketM = null!;

    /// <summary>
    /// Sets invariant culture for the current thread, the UI and new threads, so the :N0 and :N2
    /// formats in expected strings such as {500:N0} give the same separators on every machine.
    /// </summary>
    protected ShopTest()
        => CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

    /// <summary>
    /// Registration order matters. configure runs after the shop defaults, so a test can override
    /// them. TestDiscounts comes after the shop, so its DiscountService registration is the one
    /// resolved. The services callback comes last, so a test's extra IPaymentService joins the
    /// others before the host starts.
    /// </summary>
    protected void Start(Action<ShopOptions>? configure = null, Action<IServiceCollection>? services = null)
    {
        // Loose mode lets components call JavaScript without setting up each call; calls that are
        // not set up return default values.
        Ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        Ctx.Services.AddElvavexHost(folder);
        HostServiceCount = Ctx.Services.Count;
        Ctx.Services.AddElvavexShop(o =>
        {
            // Turns on every optional feature and the variants model, so the front tests can reach
            // discounts, parameters, related products, invoices and variants.
            o.AllowDiscount = o.AllowParameters = o.AllowRelatedProducts = o.AllowInvoices = o.AllowMultiCategory = true;
            o.VariantType = ShopVariantType.Variants;
            // The delivery service for seed delivery 3; F10 gets it back by that id.
            o.DeliveryServices["zasilkovna"] = new ZasilkovnaDelivery("zasilkovna", "api-key", 3);
            configure?.Invoke(o);
        });
        // Ties the gateway payment to payment 3 of the seed, which F13 and F14 choose to reach it.
        Ctx.Services.AddGatewayPayment("gateway", 3);
        Ctx.Services.AddSingleton<IPaymentService, PlainPayment>();
        // Added after AddElvavexShop, so resolving DiscountService gives the fixed codes of
        // TestDiscounts.
        Ctx.Services.AddTransient<DiscountService, TestDiscounts>();
        services?.Invoke(Ctx.Services);
        // A static field, so the value outlives the test. It names the invoice MailConfig saved in
        // seed.
        InvoiceService.InvoiceMail = "mail-invoice";
        ElvavexHost.Start(Ctx.Services);
        // seed runs only after ElvavexHost.Start, and every fixed title, price, stock count and id
        // the tests assert comes from it.
        seed();
    }

    void seed()
    {
        new Site("base").Save();
        // To, Subject and Body are templates filled from the order. F12 looks for the Subject,
        // with the order number, in the written mail file.
        new MailConfig { SiteName = "base", UUID = "mail-new", To = "{Email}", Subject = "Objednávka č. {Number}", Body = "Celkem {PriceTotal:N2} {Currency}" }.Save();
        new MailConfig { SiteName = "base", UUID = "mail-invoice", To = "{Order.Email}", Subject = "Faktura {Number}", Body = "Faktura" }.Save();
        new ShopConfig
        {
            // The initial state "Nová" sends mail-new, so F12 expects one new mail file per
            // finished order. CZK has rate 1 and no decimals; EUR has rate 25 and 2 decimals, as
            // F15 checks.
            SiteName = "base", ModuleKey = "eshop", RepositoryName = "base", InitialState = "Nová",
            Currencies = [new() { Currency = "CZK", Rate = 1, Symbol = ",- Kč" }, new() { Currency = "EUR", Rate = 25, Symbol = " €", DecimalPoints = 2 }],
            OrderStates = [new() { Name = "Nová", Title = "Nová", MailConfigsUUIDs = ["mail-new"] }, new() { Name = "Dokončená", Title = "Dokončená" },
                new() { Name = "Zrušená", Title = "Zrušená", ReturnStoreAmount = true, MailConfigsUUIDs = ["mail-new"] }],
        }.Save();
        new OrderConfig
        {
            // Delivery 4 is not allowed, so F9 lists three deliveries. Delivery 3 overrides
            // payment 2's price with 50. Delivery 2 with payment 2 adds 99 + 30 to the goods: two
            // shirts give 200 + 129 = 329 in F12, below the 2000 ZeroPriceLimit.
            SiteName = "base", ModuleKey = "eshop",
            Payments = [new() { Id = 1, Title = "Převodem", Price = 0, Allowed = true }, new() { Id = 2, Title = "Dobírka", Price = 30, Allowed = true },
                new() { Id = 3, Title = "Kartou", Price = 0, Allowed = true }],
            Deliveries =
            [
                new() { Id = 1, Title = "Osobní odběr", Price = 0, Allowed = true, Payments = [new() { PaymentId = 1 }, new() { PaymentId = 3 }] },
                new() { Id = 2, Title = "PPL", Price = 99, ZeroPriceLimit = 2000, Allowed = true, Payments = [new() { PaymentId = 1 }, new() { PaymentId = 2 }, new() { PaymentId = 3 }] },
                new() { Id = 3, Title = "Zásilkovna", Price = 79, Allowed = true, Payments = [new() { PaymentId = 1 }, new() { PaymentId = 2, Price = 50 }] },
                new() { Id = 4, Title = "Zakázaná", Price = 10, Allowed = false, Payments = [new() { PaymentId = 1 }] },
            ],
        }.Save();
        // OrderUrl is where the basket's order button leads in F8.
        new BasketConfig { SiteName = "base", ModuleKey = "eshop", OrderUrl = "/objednavka" }.Save();
        // PageSize 2 splits the three published products over two pages in F1 and F2.
        new ProductConfig { SiteName = "base", ModuleKey = "eshop", MenuTitle = "Produkty", PageSize = 2 }.Save();

        using var ctx = RepositoryDbContext.Create();
        // Values are line-separated, with \n in the colour parameter and \r\n in the size
        // parameter.
        Parameter colour = new() { Title = "Barva", Values = "Bílá\nČerná\nModrá", Published = true, Sequence = 1, FolderName = "Parameters~eshop" },
            size = new() { Title = "Velikost", Values = "M\r\nL", Published = true, Sequence = 2, FolderName = "Parameters~eshop" };
        ctx.Save(colour);
        ctx.Save(size);
        // Price is the net price: the given price divided by 1.21 and rounded to 2 places, so 100
        // gives 82.64 and 300 gives 247.93.
        Product add(string code, string title, int seq, decimal price, decimal amount, string colours, string sizes, string? action = null, bool published = true)
        {
            var p = new Product
            {
                Code = code, Title = title, Sequence = seq, PriceWithVat = price, Price = Math.Round(price / 1.21m, 2), VatRate = 0.21m, Amount = amount,
                Published = published, ProductAction = action, FolderName = "Products~default", ShortText = title + " krátce", Text = "<p>" + title + " popis</p>",
            };
            // The product is saved before its parameter values, which point back to it through
            // p.UUID.
            ctx.Save(p);
            foreach (var (parameter, values) in new[] { (colour, colours), (size, sizes) })
                foreach (var v in values.Split(',', StringSplitOptions.RemoveEmptyEntries))
                    ctx.Save(new ParameterValue { ParameterUUID = parameter.UUID, ParentUUID = p.UUID, Value = v, Published = true, FolderName = "Products~default" });
            return p;
        }
        // Action strings start with '|'. The jacket's "Sleva" shows on its detail in F4, and F3
        // filters by "Akce", which only the shirt carries.
        Jacket = add("BU-1", "Bunda", 1, 300, 3, "Černá", "M,L", "|Sleva");
        Shirt = add("TR-1", "Tričko", 2, 100, 5, "Bílá,Modrá", "M", "|Akce");
        Hoodie = add("MI-1", "Mikina", 3, 900, 10, "Modrá", "L");
        // Unpublished, so its "Modrá" value is not counted in F2's "Modrá(2)".
        add("XX-1", "Skrytý", 0, 50, 9, "Modrá", "", published: false);
        // Jacket variants: S at 300 with 2 in stock and M at 350 with 1. F5 is refused when asking
        // for 3 of S.
        ProductVariant variant(string title, int seq, decimal price, decimal amount) => new()
        {
            ProductUUID = Jacket.UUID, Title = title, Code = "BU-1-" + title, PriceWithVat = price, Price = Math.Round(price / 1.21m, 2), Amount = amount,
            Published = true, Sequence = seq, FolderName = "Products~default",
        };
        ctx.Save(JacketS = variant("S", 1, 300, 2));
        ctx.Save(JacketM = variant("M", 2, 350, 1));
        // Set only after both variants exist, then saved again so the stored jacket carries the
        // flag.
        Jacket.HasVariants = true;
        ctx.Save(Jacket);
        // Makes the shirt a related product of the jacket; it shows on the jacket's detail in F4.
        ctx.Save(new RelatedProduct { ProductUUID = Jacket.UUID, RelatedProductUUID = Shirt.UUID, Published = true, FolderName = "Products~default" });
    }

    /// <summary>
    /// Throws if T is not registered in the test container.
    /// </summary>
    protected T Get<T>() where T : notnull => Ctx.Services.GetRequiredService<T>();

    protected async Task<Basket> Fill(params (Product Product, decimal Count)[] items)
    {
        var baskets = Get<BasketService>();
        // The basket is fetched again before each add, so every add works on the current basket.
        foreach (var (product, count) in items) await baskets.AddToBasketAsync(await baskets.GetBasketAsync(), product.UUID, count);
        // Reads the basket once more after the last add, so the result holds every item.
        return await baskets.GetBasketAsync();
    }

    /// <summary>The stored order model of the scope with e-mail, address, terms and the delivery and payment chosen through OrderDeliveryService.</summary>
    protected async Task<OrderModel> NewModel(int delivery = 1, int payment = 1, Action<OrderModel>? change = null)
    {
        // Loads the stored order model for site "base" and module "eshop", which the page
        // components also use.
        var model = await Get<OrderService>().GetOrderModel<OrderModel>("base", "eshop");
        model.Email = "jan@example.com";
        model.EmailValidated = model.ConditionAgreement = true;
        model.Address = new Address { Name = "Jan", Surname = "Novák", Street = "Hlavní 1", City = "Praha", PostCode = "110 00", Phone = "123 456 789" };
        // change runs before SetDelivery and SetPayment, so those calls see the final e-mail and
        // addresses. The defaults, delivery 1 with payment 1, are a pairing the seed allows.
        change?.Invoke(model);
        var deliveries = Get<OrderDeliveryService>();
        await deliveries.SetDelivery(model, delivery);
        await deliveries.SetPayment(model, payment);
        return model;
    }

    protected async Task<Order> SavedOrder(string name = "Jan", string surname = "Novák", string email = "jan@example.com", decimal shirts = 1, int payment = 1)
    {
        // Adds the shirts, then saves an order with delivery 1. Payment 3 sends the order to the
        // gateway service, and payment 1 to FailingPayment when a test registers it.
        await Fill((Shirt, shirts));
        return (await Get<OrderService>().SaveNewOrder(await NewModel(1, payment, m => { m.Email = email; m.Address.Name = name; m.Address.Surname = surname; })))!;
    }

    protected static Order? Load(string uuid)
    {
        using var ctx = RepositoryDbContext.Create();
        // A new context without tracking returns what the database holds, including both addresses
        // and the items. It returns null for an unknown uuid.
        return ctx.Set<Order>().AsNoTracking().Include(o => o.Address).Include(o => o.DeliveryAddress).Include(o => o.Items).FirstOrDefault(o => o.UUID == uuid);
    }

    protected static T Stored<T>(string uuid) where T : ContentBase
    {
        using var ctx = RepositoryDbContext.Create();
        // Unlike Load, First throws when the uuid is not found.
        return ctx.Set<T>().AsNoTracking().First(it => it.UUID == uuid);
    }

    protected static void Update<T>(string uuid, Action<T> change) where T : ContentBase
    {
        using var ctx = RepositoryDbContext.Create();
        // Loads the entity with tracking, lets change edit it and saves it, going past the shop
        // services. F8 uses this to cut stock under a filled basket.
        change(ctx.Set<T>().First(it => it.UUID == uuid));
        ctx.SaveChanges();
    }

    /// <summary>
    /// Returns an empty array until the mail folder exists, so a count taken before the first mail
    /// is 0.
    /// </summary>
    protected static string[] Mails() => Directory.Exists(MessageService.MailFolder) ? Directory.GetFiles(MessageService.MailFolder) : [];

    /// <summary>
    /// Null when no modal has been shown yet.
    /// </summary>
    protected ModalItem? LastMessage => Get<ModalService>().Items.LastOrDefault();

    public void Dispose()
    {
        Ctx.Dispose();
        // Clears the SQLite connection pools so the pooled connections release the database file
        // before the folder is deleted.
        SqliteConnection.ClearAllPools();
        // An IOException from a file still in use is ignored, leaving the folder behind.
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }
}

/// <summary>The site's discount codes, as the example's SiteDiscountService gives them.</summary>
public class TestDiscounts : DiscountService
{
    /// <summary>
    /// Percent and nominal codes; F7 uses SLEVA10 and MINUS50.
    /// </summary>
    static readonly DiscountCode[] codes =
    [
        new() { Code = "SLEVA10", PercentDiscount = 10 }, new() { Code = "SLEVA20", PercentDiscount = 20 },
        new() { Code = "MINUS20", Type = DiscountCodeType.Nominal, NominalDiscount = 20 }, new() { Code = "MINUS50", Type = DiscountCodeType.Nominal, NominalDiscount = 50 },
        new() { Code = "MINUS100", Type = DiscountCodeType.Nominal, NominalDiscount = 100 },
    ];

    protected override DiscountCode? checkCode(Basket basket, string code, out string message)
    {
        // Matching is exact and case-sensitive.
        var found = codes.FirstOrDefault(it => it.Code == code);
        // An unknown code returns null with the message F7 expects; a known code returns an empty
        // message.
        message = found == null ? "Zadaný slevový kód neexistuje." : "";
        return found;
    }
}

/// <summary>A payment service that answers no web callbacks.</summary>
public class PlainPayment : IPaymentService
{
    public string ServiceKey => "plain";
    public int Priority => 1;
    /// <summary>
    /// Ordinal, case-insensitive comparison of the key against compareTo.
    /// </summary>
    public int CompareKey(string compareTo) => string.Compare("plain", compareTo, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Returns false for every order, so this service is registered but never offered for an order.
    /// </summary>
    public bool AllowedForOrder(IPayOrder order) => false;
    public Task NewOrder(IPayOrder order, bool saveOrder = true) => Task.CompletedTask;
    public Task<string> GetPayUrl(IPayOrder order) => Task.FromResult("");
}

/// <summary>A gateway that is down: it serves orders paid by transfer (payment 1) and its call throws.</summary>
public class FailingPayment : IPaymentService
{
    public string ServiceKey => "down";
    public int Priority => 1;
    public int CompareKey(string compareTo) => string.Compare("down", compareTo, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Claims only orders with payment 1.
    /// </summary>
    public bool AllowedForOrder(IPayOrder order) => order.PaymentId == 1;
    /// <summary>
    /// Throws instead of starting payment; F13 expects this message inside the page's gateway
    /// error.
    /// </summary>
    public Task NewOrder(IPayOrder order, bool saveOrder = true) => throw new InvalidOperationException("brána nedostupná");
    public Task<string> GetPayUrl(IPayOrder order) => Task.FromResult("");
}
