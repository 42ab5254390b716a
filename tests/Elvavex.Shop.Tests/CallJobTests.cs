/*
 * Tests the shop calls that have no page of their own: the QR payment descriptor and image,
 * importing a legacy order XML into the order config, the order preview model, and what module
 * start registers and creates. Every test first calls Start from ShopTest, which builds the
 * container and seeds the data the asserts depend on. S2 also writes the legacy file into the data
 * folder before asking for a config of a site the seed never saved.
 */
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Models.SideBar;

namespace Elvavex.Shop.Tests;

/// <summary>Jobs S1–S4 of shared/JOBS.md: calls with no page of their own.</summary>
public class CallJobTests : ShopTest
{
    /// <summary>
    /// Payment 1 has no Allowed attribute and comes back allowed in S2, while payment 2 says false.
    /// The first DeliveryPayment has no Price and imports as null; the second gives 20.
    /// </summary>
    internal const string LegacyXml = """
        <Order>
          <Payments>
            <Payment Id="1" Title="Převodem" Description="Na účet" BasePrice="0" />
            <Payment Id="2" Title="Dobírka" Description="Při převzetí" BasePrice="30" Allowed="false" />
          </Payments>
          <Deliveries>
            <Delivery Id="5" Title="PPL" Description="Kurýr" BasePrice="99" ZeroPriceLimit="2000">
              <DeliveryPayment Payment="1" />
              <DeliveryPayment Payment="2" Price="20" />
            </Delivery>
          </Deliveries>
        </Order>
        """;

    internal static void WriteLegacyXml()
    {
        // The path is resolved under the current environment's data folder, which Start points at
        // the per-test temporary folder.
        var file = Elvavex.Environment.Current.MapDataPath("/Cms_Data/config/order.xml");
        // WriteAllText does not create missing folders, so the config directory is created first;
        // CreateDirectory does nothing if it already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, LegacyXml);
    }

    [Fact]
    public void S1_QrPayment_DescriptorAndPng()
    {
        Start();
        var qr = Get<QRService>();
        // The expected descriptor shows the message upper-cased in the MSG field and the amount
        // 1250.5 written with a dot.
        Assert.Equal("SPD*1.1*ACC:CZ6508000000192000145399*AM:1250.5*CC:CZK*DT:20260131*X-VS:2600001*MSG:OBJEDNAVKA 2600001",
            qr.ProccessStandardPaymentString("CZ6508000000192000145399", 1250.5m, "CZK", new DateTime(2026, 1, 31), "2600001", "Objednavka 2600001"));
        var image = qr.GenerateBasicQRPayment(new QRParams("CZ6508000000192000145399", 100m, "CZK"));
        Assert.StartsWith("data:image/png;base64,", image);
        // After the data-URI prefix is sliced off, the decoded bytes must begin with the four-byte
        // PNG signature.
        Assert.Equal([0x89, 0x50, 0x4E, 0x47], Convert.FromBase64String(image["data:image/png;base64,".Length..])[..4]);
    }

    [Fact]
    public void S2_LegacyOrderXml_DeliveriesAndPaymentsImportedAndSaved()
    {
        Start();
        WriteLegacyXml();
        // The seed saves configs only for site "base", so the titles and prices asserted below can
        // only come from the XML written just before.
        var config = Get<OrderService>().GetConfig("legacy", "eshop");
        Assert.Equal(["Převodem", "Dobírka"], config.Payments.Select(p => p.Title));
        // GetValueOrDefault turns a missing price into 0. Payment 1 expects (0, true) even though
        // the XML gives it no Allowed attribute.
        Assert.Equal(new[] { (0m, true), (30m, false) }, config.Payments.Select(p => (p.Price.GetValueOrDefault(), p.Allowed)));
        var delivery = Assert.Single(config.Deliveries);
        Assert.Equal((5, "PPL", 99m, 2000m), (delivery.Id, delivery.Title, delivery.Price.GetValueOrDefault(), delivery.ZeroPriceLimit.GetValueOrDefault()));
        Assert.Equal(new decimal?[] { null, 20 }, delivery.Payments.Select(p => p.Price));
        // A fresh OrderConfig with only the keys is passed to AsActual to read back what was
        // stored. Payment ids 1 and 2 under the delivery show the import was saved, not just
        // returned.
        var saved = new OrderConfig { SiteName = "legacy", ModuleKey = "eshop" }.AsActual(false);
        Assert.Equal([1, 2], saved!.Deliveries.Single().Payments.Select(p => p.PaymentId));
    }

    [Fact]
    public async Task S3_OrderPreview_FirstOrderWithAddressesAndItems()
    {
        Start();
        await Fill((Shirt, 1));
        var order = await Get<OrderService>().SaveNewOrder(await NewModel(change: m =>
        {
            m.UseDeliveryAddress = true;
            m.DeliveryAddress = new Address { Name = "Eva", Surname = "Nová", Street = "Dlouhá 2", City = "Brno", PostCode = "602 00" };
        }));
        // GetPreviewModel is given null and must still return an Order. With one order saved it is
        // that one, so its UUID, the billing surname set by NewModel and the delivery city set
        // above are compared.
        var preview = Assert.IsType<Order>(Get<IPreviewModelService<Order>>().GetPreviewModel(null!));
        Assert.Equal((order!.UUID, "Novák", "Brno"), (preview.UUID, preview.Address.Surname, preview.DeliveryAddress.City));
        Assert.Equal("Tričko", Assert.Single(preview.Items).Title);
    }

    [Fact]
    public void S4_ModuleStart_ServicesResolveTablesAdminPagesAndSidebar()
    {
        Start();
        // Only descriptors added after the host, as counted in HostServiceCount, are checked. Open
        // generic types are skipped because they cannot be resolved without type arguments. The
        // service type name is the failure message.
        foreach (var d in Ctx.Services.Skip(HostServiceCount).Where(d => !d.ServiceType.IsGenericTypeDefinition).ToList())
            Assert.True(Ctx.Services.GetService(d.ServiceType) != null, d.ServiceType.FullName);
        using var ctx = RepositoryDbContext.Create();
        var connection = ctx.Database.GetDbConnection();
        connection.Open();
        using var command = connection.CreateCommand();
        // Reads the table names straight from the SQLite catalog; each expected table must appear
        // with the "base." prefix.
        command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
        var tables = new List<string>();
        using (var reader = command.ExecuteReader()) while (reader.Read()) tables.Add(reader.GetString(0));
        foreach (var table in new[] { "Product", "ProductVariant", "RelatedProduct", "Basket", "BasketItem", "Address", "Order", "OrderItem", "Invoice", "Parameter", "ParameterValue", "Tree" })
            Assert.Contains("base." + table, tables);
        // Order sorts the keys, so the check does not depend on registration order.
        Assert.Equal(["eshop-objednavky", "eshop-parametry"], Ctx.Services.GetServices<IAdminPageService>().Select(p => p.Key).Order());
        // The shop's sidebar provider is the last one registered, and it yields one top item with
        // two sub-items.
        var eshop = SidebarService.ItemServices.Last().GetSidebarItems().Single();
        Assert.Equal("E-shop", eshop.Text);
        Assert.Equal(["Objednávky", "Parametry"], eshop.SubItems.Select(i => i.Text));
    }
}
