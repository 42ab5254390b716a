/*
 * Registers the e-shop module with dependency injection: shop options, config and content types
 * with their editors, database schema upgrades, services, schema checks, admin pages, sidebar
 * entries, JavaScript module paths and module styles. The options and sidebar item are also kept
 * in static fields, which this method fills and other code in the assembly can read. Because it
 * builds a temporary provider to resolve IDatabaseHelper, that service must already be registered
 * before AddElvavexShop is called.
 */
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using BlazorJavascriptIsolationExtensions;
using Elvavex.Contents;
using Elvavex.Persistency;
using Elvavex.Shop;
using Elvavex.Shop.Components.Admin;
using Elvavex.Shop.Components.Delivery;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Models;
using Elvavex.Shop.Models.Editables;
using Elvavex.Shop.Services;
using Elvavex.Web.Models.SideBar;
using Elvavex.Web.Services;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;

namespace Elvavex.Helpers;

public static class ElvavexShopHelpers
{
    public static string DefaultModuleKey = "eshop";
    /// <summary>
    /// VAT rates stored as fractions, so 0.21m means 21 percent; both are internal statics shared
    /// across the assembly.
    /// </summary>
    internal static decimal lowVatCurrentRate = 0.15m, highVatCurrentRate = 0.21m;
    /// <summary>
    /// Assigned by AddElvavexShop; each call replaces the previous value.
    /// </summary>
    internal static SideBarItemService? sidebarService;
    internal static ShopOptions? shopOptions;

    public static IServiceCollection AddElvavexShop(this IServiceCollection services, Action<ShopOptions>? configure = null)
    {
        // The options object is filled right away, so the flags read later in this method, such as
        // AllowParameters, reflect the caller's settings.
        shopOptions = new ShopOptions();
        configure?.Invoke(shopOptions);
        services.AddSingleton(shopOptions);
        // The same delegate runs again for IOptions<ShopOptions>, so the injected singleton and
        // the options pattern see the same settings; the delegate therefore runs at least twice.
        services.Configure<ShopOptions>(opts => configure?.Invoke(opts));

        // Register shop schema resources
        services.Configure<SchemaResourceOptions>(opts => opts.Add(typeof(ElvavexShopHelpers).Assembly, "Elvavex.Shop.Schemas."));

        services.AddTransient<Elvavex.Web.Models.IEditable<ProductConfig>, ProductConfigEditable>();
        services.AddTransient<IPersistableService<ShopConfig>, FilePersistableServiceBase<ShopConfig>>();
        services.AddTransient<Elvavex.Web.Models.IEditable<BasketConfig>, BasketConfigEditable>();
        services.AddTransient<IPersistableService<BasketConfig>, FilePersistableServiceBase<BasketConfig>>();
        services.AddTransient<IPersistableService<OrderConfig>, FilePersistableServiceBase<OrderConfig>>();
        services.AddTransient<Elvavex.Web.Models.IEditable<OrderConfig>, OrderConfigEditable>();

        services.AddTransient<IPersistableService<ProductConfig>, FilePersistableServiceBase<ProductConfig>>();
        CoreWebHelper.AddContentWithEditable<Product, ProductEditable>(services);
        CoreWebHelper.AddContentWithEditable<ProductVariant, ProductVariantEditable>(services);
        CoreWebHelper.AddContentWithEditable<RelatedProduct, RelatedProductEditable>(services);
        CoreWebHelper.AddContentWithDefaults<ProductPrice>(services);

        CoreWebHelper.AddContentWithDefaults<Address>(services);
        CoreWebHelper.AddContentWithEditable<OrderItem, OrderItemEditable>(services);
        CoreWebHelper.AddContentWithEditable<Order, OrderEditable>(services);
        CoreWebHelper.AddContentWithEditable<Invoice, InvoiceEditable>(services);
        CoreWebHelper.AddContentWithDefaults<Basket>(services);
        CoreWebHelper.AddContentWithDefaults<BasketItem>(services);

        // A temporary provider built from the registrations made so far; singletons it creates are
        // separate from the application's final provider, and it is disposed at the end of the
        // block.
        using (var sp = services.BuildServiceProvider())
        {
            // Throws if IDatabaseHelper has not been registered before this method runs.
            var databaseHelper = sp.GetRequiredService<IDatabaseHelper>();

            databaseHelper.AddSchemaUpgrade("Basket", new SystemFieldsAddVersionUpgrade(0, 1));
            databaseHelper.AddSchemaUpgrade("BasketItem", new SystemFieldsAddVersionUpgrade(0, 1));

            // Order upgrades chain from version 9 to 10 and then 10 to 11, registered in that
            // order.
            databaseHelper.AddSchemaUpgrade("Order", new SystemFieldsAddVersionUpgrade(9, 10));
            databaseHelper.AddSchemaUpgrade("Order", new SystemFieldsAddVersionUpgrade(10, 11));

            databaseHelper.AddSchemaUpgrade("Product", new SystemFieldsAddVersionUpgrade(0, 1));
        }

        services.AddTransient<ISeoModelService<Product>>(provider
            => new SeoModelService<Product>(it => it.Title, it => it.Text, it => it.Image));

        services.AddTransient<DiscountService>();
        services.AddScoped<BasketService>();
        services.AddScoped<FrontCurrencyService>();
        services.AddScoped<OrderService>();
        services.AddTransient<InvoiceService>();
        services.AddTransient<QRService>();
        services.AddTransient<IPreviewModelService<Order>, OrderModelPreviewService>();
        services.AddTransient<ShopService>();
        services.AddTransient<OrderDeliveryService>();
        // OrderService is also registered as scoped under its own type, so resolving IStateService
        // yields a separate transient instance, not the scoped one.
        services.AddTransient<IStateService, OrderService>();
        services.AddTransient<PaymentService>();
        services.AddScoped<ProductFiltrationService>();
        services.AddTransient<DeliveryServiceManager>();
        services.AddTransient<ProductService>();
        services.AddTransient<OrderModelValidator>();
        services.AddTransient<Basket>();
        services.AddTransient<BasketItem>();
        services.AddTransient<IOrderModel, OrderModel>();

        // The schema check covers each content type listed, including Tree, Parameter and
        // ParameterValue.
        services.AddTransient<ISchemaConfigureService>(p => SchemaConfigureService.Create(p, (s, r) =>
        {
            s.CheckSchema<Tree>(r);
            s.CheckSchema<Product>(r);
            s.CheckSchema<ProductVariant>(r);
            s.CheckSchema<RelatedProduct>(r);
            s.CheckSchema<BasketItem>(r);
            s.CheckSchema<Basket>(r);
            s.CheckSchema<Address>(r);
            s.CheckSchema<Order>(r);
            s.CheckSchema<OrderItem>(r);
            s.CheckSchema<Invoice>(r);
            s.CheckSchema<Parameter>(r);
            s.CheckSchema<ParameterValue>(r);
        }));

        services.AddTransient<DevAdminOrders>();

        int sidebarIndex = 100;

        sidebarService = new(sidebarIndex,
            new SidebarItem
            {
                Text = "E-shop",
                Icon = Blazorise.IconName.ShoppingCart,
                SubItems = new()
                {
                    new SidebarItem { To = "/admin/page/eshop-objednavky", Text = "Objednávky", Icon = Blazorise.IconName.Receipt },
                }
            });

        // Added to a global static list, so calling AddElvavexShop twice adds a second E-shop
        // sidebar group.
        Elvavex.Web.Services.SidebarService.ItemServices.Add(sidebarService);

        services.AddTransient<IAdminPageService>(p => new OrdersAdminPageService(p, "eshop-objednavky"));

        services.AddTransient<OrderItemsEditor>();

        // The parameter admin page and its sidebar link exist only when the configure delegate
        // enables AllowParameters.
        if (shopOptions.AllowParameters)
        {
            // Finds the group created above by its exact text; changing that text without changing
            // this lookup leaves item null.
            var item = sidebarService.GetSidebarItems().FirstOrDefault(it => it.Text == "E-shop");

            item.SubItems.Add(new SidebarItem { To = "/admin/page/eshop-parametry", Text = "Parametry", Icon = Blazorise.IconName.FormatListBulletedSquare });

            // The filter lower-cases both the search text and the fields for a case-insensitive
            // substring match, so "Red" matches a parameter titled "Dark red" or one whose Values
            // contain "red".
            services.AddTransient<IAdminPageService>(p => new Elvavex.Web.Services.ContentGridAdminPageService<Parameter>(p, "eshop-parametry", new PageAdminOptions<Parameter>
            {
                Title = "Parametry",
                AllowFilter = true,
                FilterFunc = s => (q, ctx) => q.Where(it => it.Title.ToLower().Contains(s.ToLower()) || it.Values.ToLower().Contains(s.ToLower())),
            }));
        }

        services.AddJavascriptReferences(options =>
        {
            // For component "Picker" from an external assembly "Lib", this yields
            // "./_content/Lib/Components/Delivery/Picker.razor.js"; otherwise the path is relative
            // to the app.
            options.MapNamespace("Elvavex.Shop.Components.Delivery", (assembly, component, isExternalAssembly) => isExternalAssembly ? $"./_content/{assembly}/Components/Delivery/{component}.razor.js" : $"./Components/Delivery/{component}.razor.js");
        });

        Elvavex.Web.Services.FrontHtmlService.AddModuleStyle(typeof(ElvavexShopHelpers).Assembly);

        services.AddTransient<Zasilkovna>();
        services.AddTransient<Elvavex.Contents.IContentBuilder<Elvavex.Shop.Models.Product>, Elvavex.Shop.ProductContentBuilder>();
        return services;
    }
}
