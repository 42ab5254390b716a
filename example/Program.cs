/*
 * Configures and starts the example web shop. It sets Czech culture and registers Razor components
 * with interactive server rendering, controllers (including the shop module's assembly), the host
 * on the data folder, the shop module with its options and a Zásilkovna delivery, a gateway card
 * payment and the site's discount service. After building, it adds static files, the host
 * middleware and antiforgery, maps controllers and components, seeds the data folder and runs.
 */
using System.Globalization;
using Elvavex;
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Services;
using Elvavex.Shop.Services.DeliveryServices;
using Example;
using Example.Components;
using Gateway;

// Czech formatting of prices, numbers and dates.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("cs-CZ");

var builder = WebApplication.CreateBuilder(args);
// Serves the _content/ assets of the module and the stand-ins in every environment when run from the build output.
builder.WebHost.UseStaticWebAssets();

// Without a DataFolder setting, the data lives in App_Data under the content root.
var dataFolder = builder.Configuration["DataFolder"] ?? Path.Combine(builder.Environment.ContentRootPath, "App_Data");

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
// The payment controller's assembly is added as an application part so that MapControllers also
// maps the controllers it holds.
builder.Services.AddControllers().AddApplicationPart(typeof(Elvavex.Shop.Controllers.PaymentController).Assembly);

builder.Services.AddElvavexHost(dataFolder);
builder.Services.AddElvavexShop(o =>
{
    o.AllowDiscount = true;
    o.AllowParameters = true;
    o.AllowRelatedProducts = true;
    o.AllowInvoices = true;
    o.AllowMultiCategory = true;
    o.VariantType = ShopVariantType.Variants;
    o.StoreBuyType = ShopStoreBuyType.BuyOnlyInStock;
    o.StoreDecreaseType = ShopStoreDecreaseType.DecreaseOnBuy;
    // Zásilkovna for delivery 3, with the stand-in widget instead of widget.packeta.com
    o.DeliveryServices["zasilkovna"] = new ZasilkovnaDelivery("zasilkovna", "demo-api-key", Seed.ZasilkovnaDeliveryId)
    {
        ApiLibraryUrl = "/_content/Elvavex.Stubs/packeta/library.js"
    };
});
InvoiceService.InvoiceMail = Seed.InvoiceMailUUID;
builder.Services.AddGatewayPayment("gateway", Seed.CardPaymentId);
builder.Services.AddTransient<DiscountService, SiteDiscountService>();

var app = builder.Build();

app.UseStaticFiles();
app.MapStaticAssets();
app.UseElvavexHost();
app.UseAntiforgery();

app.MapControllers();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(ElvavexHost).Assembly);

// Runs after Build and before Run, and writes nothing when the base site already exists.
Seed.Run();

app.Run();
