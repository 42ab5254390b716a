/*
 * Seeds the base site once. Run checks whether the site exists. If it does not, Run saves the
 * mail, shop, order, basket, category-tree and product configs and a template. Then, in one
 * repository context, it saves the categories and passes their dictionary on for the products,
 * parameters, values, variants and related products. The public ids and the invoice mail UUID are
 * shared with Program.cs, so the registered delivery service, gateway and invoice mail match the
 * entries written here.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Models;
using Elvavex.Shop.Services;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;

namespace Example;

/// <summary>Settings and sample products written on the first start, when the data folder has no site yet.</summary>
public static class Seed
{
    public const string ModuleKey = "eshop";
    /// <summary>
    /// Must equal the Id of the Zásilkovna entry in the seeded deliveries and the id given to
    /// ZasilkovnaDelivery in Program.cs.
    /// </summary>
    public const int ZasilkovnaDeliveryId = 3;
    /// <summary>
    /// Must equal the card entry's Id in Payments and the id passed to AddGatewayPayment.
    /// </summary>
    public const int CardPaymentId = 3;
    /// <summary>
    /// TreeConfigUUID links the TreeConfig to ProductConfig.TreeConfig, and NewOrderMailUUID links
    /// the new-order mail to the "Nová" order state.
    /// </summary>
    const string BaseSite = "base", ProductsFolder = "Products~default", TreeConfigUUID = "eshop-kategorie", NewOrderMailUUID = "eshop-objednavka-nova";
    /// <summary>
    /// Public because Program.cs assigns it to InvoiceService.InvoiceMail.
    /// </summary>
    public const string InvoiceMailUUID = "eshop-faktura";

    public static void Run()
    {
        // A non-null result means the site was already saved, so seeding is skipped.
        if (new Site(BaseSite).AsActual() != null) return;
        saveShopSettings();
        // Categories are saved first because the products look up their category UUIDs in the
        // returned dictionary.
        using (var ctx = RepositoryDbContext.Create(BaseSite))
            saveProducts(ctx, saveCategories(ctx));
        // Written last: a start interrupted while seeding seeds again.
        new Site(BaseSite).Save();
    }

    static void saveShopSettings()
    {
        // Text in braces names a member of the mail's model, and a format can follow the colon, as
        // in {PriceTotal:N2}.
        new MailConfig
        {
            SiteName = BaseSite,
            UUID = NewOrderMailUUID,
            MenuTitle = "Nová objednávka",
            To = "{Email}",
            Subject = "Objednávka č. {Number}",
            Body = "Dobrý den,\n\nděkujeme za Vaši objednávku č. {Number} ze dne {Date:d. M. yyyy}.\n"
                + "Celkem k úhradě: {PriceTotal:N2} {Currency}.\n\nUkázkový e-shop",
        }.Save();
        // The invoice mail's model is the invoice with its order.
        new MailConfig
        {
            SiteName = BaseSite,
            UUID = InvoiceMailUUID,
            MenuTitle = "Faktura",
            To = "{Order.Email}",
            Subject = "Faktura č. {Number}",
            Body = "Dobrý den,\n\nv příloze zasíláme fakturu č. {Number} k objednávce č. {Order.Number}.\n\nUkázkový e-shop",
        }.Save();

        // InitialState must match the Name of one OrderStates entry, here "Nová", whose mail is
        // the new-order mail; {UUID} in AfterSaveOrderUrl is filled with the saved order's UUID.
        var shop = new ShopConfig
        {
            SiteName = BaseSite,
            ModuleKey = ModuleKey,
            RepositoryName = BaseSite,
            InitialState = "Nová",
            BasketUrl = "/kosik",
            AfterSaveOrderUrl = "/objednavka-dokoncena/{UUID}",
            Currencies =
            [
                new FrontCurrency { Currency = "CZK", Rate = 1, Symbol = ",- Kč", DecimalPoints = 0, AutomaticUpdate = false },
                new FrontCurrency { Currency = "EUR", Rate = 25, Symbol = " €", DecimalPoints = 2, AutomaticUpdate = false },
            ],
            OrderStates =
            [
                new OrderState { Name = "Nová", Title = "Nová", MailConfigsUUIDs = [NewOrderMailUUID] },
                new OrderState { Name = "Rozpracovaná", Title = "Rozpracovaná" },
                new OrderState { Name = "Dokončená", Title = "Dokončená" },
                new OrderState { Name = "Zrušená", Title = "Zrušená", ReturnStoreAmount = true },
            ],
        };
        shop.Save();

        // Payments: 1 bank transfer, 2 cash on delivery (+30), 3 card through the gateway.
        new OrderConfig
        {
            // Each delivery lists the payment ids it offers, so a payment is only selectable under
            // a delivery that names it.
            SiteName = BaseSite,
            ModuleKey = ModuleKey,
            Payments =
            [
                new OrderPayment { Id = 1, Title = "Převodem", Description = "Platba převodem na účet po potvrzení objednávky.", Price = 0, Allowed = true },
                new OrderPayment { Id = 2, Title = "Dobírka", Description = "Platba při převzetí zásilky.", Price = 30, Allowed = true },
                new OrderPayment { Id = CardPaymentId, Title = "Kartou", Description = "Online platba kartou přes platební bránu.", Price = 0, Allowed = true },
            ],
            Deliveries =
            [
                new OrderDelivery
                {
                    // Personal pickup offers bank transfer and card but not cash on delivery (2).
                    Id = 1, Title = "Osobní odběr", Description = "Vyzvednutí na prodejně.", Price = 0, Allowed = true,
                    Payments = [new() { PaymentId = 1 }, new() { PaymentId = CardPaymentId }],
                },
                new OrderDelivery
                {
                    Id = 2, Title = "PPL", Description = "Doručení na adresu, od 2 000 Kč zdarma.", Price = 99, ZeroPriceLimit = 2000, Allowed = true,
                    Payments = [new() { PaymentId = 1 }, new() { PaymentId = 2 }, new() { PaymentId = CardPaymentId }],
                },
                new OrderDelivery
                {
                    Id = ZasilkovnaDeliveryId, Title = "Zásilkovna", Description = "Doručení na výdejní místo Zásilkovny.", Price = 79, Allowed = true,
                    Payments = [new() { PaymentId = 1 }, new() { PaymentId = 2 }, new() { PaymentId = CardPaymentId }],
                },
            ],
        }.Save();

        new BasketConfig { SiteName = BaseSite, ModuleKey = ModuleKey, OrderUrl = "/objednavka", ProductsModuleKey = ModuleKey }.Save();

        // FolderName must match the FolderName that saveCategories gives each Tree.
        new TreeConfig { SiteName = BaseSite, UUID = TreeConfigUUID, MenuTitle = "Kategorie e-shopu", FolderName = "Categories~eshop", DetailUrlFormat = "/eshop" }.Save();

        // With 8 seeded products and PageSize 6, a full listing has two pages.
        new ProductConfig
        {
            SiteName = BaseSite,
            ModuleKey = ModuleKey,
            MenuTitle = "Produkty",
            FolderName = ProductsFolder,
            PageSize = 6,
            TreeConfig = TreeConfigUUID,
            MultiCategoryKey = "eshop-dalsi-kategorie",
            AllowRoot = true,
            ShowCascade = true,
        }.Save();

        new TemplateView(new Site(BaseSite), "Order.Conversions")
        {
            Text = "<p class=\"order-conversions-total\">Celkem k úhradě: {PriceTotal:N2} {Currency}</p>",
        }.Save();
    }

    /// <summary>
    /// Returns the saved trees keyed by title. A parent must be added before its children, because
    /// its UUID is read from the dictionary; an unknown parent title throws KeyNotFoundException.
    /// </summary>
    static Dictionary<string, Tree> saveCategories(RepositoryDbContext ctx)
    {
        var trees = new Dictionary<string, Tree>();
        void add(string title, string? parent)
        {
            // Sequence follows the insertion order: "Trička" is added when one tree exists, so it
            // gets 2 and the UUID of "Oblečení" as its parent.
            var tree = new Tree { Title = title, ParentUUID = parent == null ? null : trees[parent].UUID, FolderName = "Categories~eshop", Published = true, Sequence = trees.Count + 1 };
            ctx.Save(tree);
            trees[title] = tree;
        }
        add("Oblečení", null);
        add("Trička", "Oblečení");
        add("Mikiny a bundy", "Oblečení");
        add("Doplňky", null);
        return trees;
    }

    /// <summary>
    /// The two parameters are saved before any product because every ParameterValue refers to a
    /// parameter's UUID.
    /// </summary>
    static void saveProducts(RepositoryDbContext ctx, Dictionary<string, Tree> categories)
    {
        // Values holds the parameter's allowed values, one per line.
        var colour = new Parameter { Title = "Barva", Values = "Bílá\nČerná\nČervená\nModrá\nŠedá", FolderName = "Parameters~eshop", Published = true, Sequence = 1 };
        var size = new Parameter { Title = "Velikost", Values = "S\nM\nL\nXL", FolderName = "Parameters~eshop", Published = true, Sequence = 2 };
        ctx.Save(colour);
        ctx.Save(size);

        var products = new Dictionary<string, Product>();
        // Takes the price with VAT and derives the net price at 21% VAT, rounded to 2 places: 299
        // / 1.21 = 247.107… gives 247.11. ShortText is the text up to its first period plus ".",
        // so the whole text when it has no period. The category title must exist in the
        // dictionary.
        void add(string code, string title, string category, decimal price, decimal amount, string[] colours, string[] sizes, string text,
            string action = "", decimal? commonPrice = null)
        {
            var p = new Product
            {
                Code = code, Title = title, TreeUUID = categories[category].UUID, FolderName = ProductsFolder, Published = true, Sequence = products.Count + 1,
                PriceWithVat = price, Price = Math.Round(price / 1.21m, 2), VatRate = 0.21m, CommonPrice = commonPrice, Amount = amount,
                ShortText = text.Split('.')[0] + ".", Text = "<p>" + text + "</p>", ProductAction = action, HasVariants = false,
            };
            ctx.Save(p);
            products[code] = p;
            // Saves one ParameterValue per listed colour and size, with the product as parent; an
            // empty array saves none, so DO-001 and DO-003 have no size.
            foreach (var (parameter, values) in new[] { (colour, colours), (size, sizes) })
                foreach (var value in values)
                    ctx.Save(new ParameterValue { ParameterUUID = parameter.UUID, ParentUUID = p.UUID, Value = value, FolderName = ProductsFolder, Published = true });
        }

        // Passes a CommonPrice of 349 above the selling price of 299, together with the action
        // string as given.
        add("TR-001", "Tričko Basic", "Trička", 299, 50, ["Bílá", "Černá"], ["M", "L"],
            "Bavlněné tričko s krátkým rukávem. Pohodlný střih na každý den.", "|Akce", 349);
        // Saved with stock 0; its price and stock are set from the variants added below.
        add("TR-002", "Tričko s potiskem", "Trička", 349, 0, ["Modrá"], ["S", "M", "L", "XL"],
            "Tričko s potiskem ve čtyřech velikostech. Cena se liší podle velikosti.");
        add("MI-001", "Mikina s kapucí", "Mikiny a bundy", 899, 12, ["Černá", "Šedá"], ["L", "XL"],
            "Teplá mikina s kapucí a klokaní kapsou. Vnitřek je počesaný.");
        // The only product with stock 0 that gets no variants.
        add("MI-002", "Mikina na zip", "Mikiny a bundy", 1190, 0, ["Modrá"], ["M", "L"],
            "Mikina na celý zip se stojáčkem. Momentálně není skladem.");
        add("BU-001", "Softshellová bunda", "Mikiny a bundy", 2490, 6, ["Černá", "Modrá"], ["M", "L", "XL"],
            "Lehká softshellová bunda odolná proti větru. Hodí se na hory i do města.", "|Sleva", 2990);
        add("DO-001", "Zimní čepice", "Doplňky", 249, 30, ["Červená", "Černá"], [],
            "Pletená čepice s bambulí. Jedna velikost pro všechny.");
        add("DO-002", "Ponožky 3 páry", "Doplňky", 199, 100, ["Bílá", "Černá"], ["M"],
            "Balení tří párů bavlněných ponožek. Vyztužená pata a špička.");
        add("DO-003", "Plátěná taška", "Doplňky", 149, 40, ["Bílá"], [],
            "Taška z pevného plátna s dlouhými uchy. Unese i větší nákup.", "|Výprodej");

        // Variants of the printed T-shirt: the module gives the product the lowest price and the summed stock.
        var shirt = products["TR-002"];
        // Each tuple is (size, price with VAT, stock). The net price is derived as for products:
        // 379 / 1.21 = 313.22 for XL. Sequence runs from 1 to 4.
        var variants = new[] { ("S", 349m, 5m), ("M", 349m, 8m), ("L", 349m, 3m), ("XL", 379m, 2m) }.Select((v, i) => new ProductVariant
        {
            ProductUUID = shirt.UUID, Title = v.Item1, Code = "TR-002-" + v.Item1, PriceWithVat = v.Item2, Price = Math.Round(v.Item2 / 1.21m, 2),
            Amount = v.Item3, FolderName = ProductsFolder, Published = true, Sequence = i + 1,
        });
        // The foreach is the only pass over the lazy Select, so each variant is created and saved
        // once.
        foreach (var v in variants) ctx.Save(v);
        // Runs only after all four variants are saved: lowest price 349 and stock 5 + 8 + 3 + 2 =
        // 18.
        new ProductService().UpdateProductOnVariants(shirt.UUID, BaseSite);

        // Each pair links one way only, from product code to related code; both codes must be
        // among the saved products.
        foreach (var (product, related) in new[] { ("MI-001", "TR-001"), ("MI-001", "DO-001"), ("TR-002", "TR-001"), ("BU-001", "MI-001"), ("BU-001", "DO-001"), ("TR-001", "DO-002") })
            ctx.Save(new RelatedProduct { ProductUUID = products[product].UUID, RelatedProductUUID = products[related].UUID, FolderName = ProductsFolder, Published = true });
    }
}
