/*
 * Drives the shop front through its Razor components rendered with bunit, and through the services
 * they share, checking what a customer sees and what gets stored. Each test calls Start, renders
 * one or more components on the same container, then clicks or changes elements. It asserts on
 * markup, on the stored basket or order model, or on rows read back with Load and Stored. Because
 * the components share one container, a change made in one shows up in another. Changes that reach
 * a component through navigation or shared state are checked with WaitForAssertion, which retries
 * the assert until it passes or times out. The expected titles, prices and counts come from the
 * ShopTest seed.
 */
using System.Text.Json.Nodes;
using Elvavex.Shop.Components.Delivery;
using Elvavex.Shop.Controllers;
using Elvavex.Payments;
using Elvavex.Shop.EventBus;
using Elvavex.Web.EventBus;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Elvavex.Shop.Tests;

/// <summary>Jobs F1–F15 of shared/JOBS.md: the shop front, through the module's components and services.</summary>
public class FrontJobTests : ShopTest
{
    /// <summary>
    /// Renders T with only ModuleKey set, using the "eshop" key the seed configures.
    /// </summary>
    IRenderedComponent<T> render<T>() where T : IComponent => Ctx.Render<T>(b =>
    {
        b.OpenComponent<T>(0);
        b.AddAttribute(1, "ModuleKey", "eshop");
        b.CloseComponent();
    });

    static AngleSharp.Dom.IElement value(IRenderedComponent<DevProductsFilter> filter, string text)
        => filter.FindAll(".filter-item").First(e => e.QuerySelector(".checker-txt span")!.TextContent == text);

    /// <summary>
    /// Product titles in display order, read from the title links.
    /// </summary>
    static string[] titles(IRenderedComponent<DevProducts> list) => list.FindAll(".product-item-nazev a").Select(a => a.TextContent).ToArray();

    [Fact]
    public void F1_ProductList_ShowsPublishedProductsPaged()
    {
        Start();
        var list = render<DevProducts>();
        // With PageSize 2, the first page holds sequences 1 and 2. The unpublished product is not
        // listed.
        Assert.Equal(["Bunda", "Tričko"], titles(list));
        Assert.Contains($"href=\"/produkt/{Jacket.UserKey}\"", list.Markup);
        // Exactly one item shows a from-price; the jacket is the only product with variants.
        Assert.Single(list.FindAll(".cena-od"));
        var pages = list.FindAll(".paging a");
        Assert.Equal(2, pages.Count);
        // Navigating to the second page's link re-renders the list asynchronously, which is why
        // WaitForAssertion is used.
        Get<NavigationManager>().NavigateTo(pages[1].GetAttribute("href")!);
        list.WaitForAssertion(() => Assert.Equal(["Mikina"], titles(list)));
    }

    [Fact]
    public async Task F2_SortAndFilter_ReorderNarrowCountAndRemove()
    {
        Start();
        var filter = render<DevProductsFilter>();
        var list = render<DevProducts>();
        await filter.Find("button.sort-price-dir-descending").ClickAsync(new());
        // Sorting by price descending with PageSize 2 shows Mikina (900), then Bunda (300); Tričko
        // (100) falls to page 2.
        list.WaitForAssertion(() => Assert.Equal(["Mikina", "Bunda"], titles(list)));
        await filter.Find("button.show-filters").ClickAsync(new());
        // Spaces are stripped so the label and count compare as one string. The 2 counts the shirt
        // and the hoodie, not the unpublished product.
        Assert.Contains("Modrá(2)", filter.Find(".filter-groups").TextContent.Replace(" ", ""));
        await value(filter, "Modrá").ClickAsync(new());
        await value(filter, "M").ClickAsync(new());
        // "Modrá" and size "M" together leave only the shirt.
        list.WaitForAssertion(() => Assert.Equal(["Tričko"], titles(list)));
        Assert.Equal("Nalezeno výsledků: 1", filter.Find(".calculation-counts").TextContent.Trim());
        // Removing the size chip leaves only the colour filter, so both blue products show again,
        // still by descending price.
        await filter.FindAll(".filtered-item").First(e => e.TextContent.Contains("Velikost: M")).QuerySelector(".remove")!.ClickAsync(new());
        list.WaitForAssertion(() => Assert.Equal(["Mikina", "Tričko"], titles(list)));
        await filter.Find(".clear-all-items").ClickAsync(new());
        // Clearing all filters returns to the first page of the price-sorted list, with no chips
        // left.
        list.WaitForAssertion(() => Assert.Equal(["Mikina", "Bunda"], titles(list)));
        Assert.Empty(filter.FindAll(".filtered-item"));
    }

    [Theory]
    [InlineData("Akce", null, "Tričko")]
    [InlineData(null, "mik", "Mikina")]
    public void F3_SearchAndActionFilter_OnlyMatching(string? action, string? term, string expected)
    {
        Start();
        var list = Ctx.Render<DevProducts>(p =>
        {
            // On the search row ActionFilter receives null. SearchConfigKey and SearchTerm are set
            // only on that row, so each row tests a single filter.
            p.Add(x => x.ModuleKey, "eshop").Add(x => x.ActionFilter, action!);
            if (term != null) p.Add(x => x.SearchConfigKey, "hledani").Add(x => x.SearchTerm, term);
        });
        Assert.Equal([expected], titles(list));
    }

    [Fact]
    public void F4_ProductDetail_ProductVariantsRelatedSeoAndNotFound()
    {
        Start();
        var request = Get<FrontRequestInfoService>();
        // The detail reads the product from the route value. The fragment #m picks variant M,
        // whose 350 is the price shown below, while the product and variant S cost 300.
        Get<NavigationManager>().NavigateTo("/produkt/" + Jacket.UserKey + "#m");
        request.SetRouteValue("ProductUserKey", Jacket.UserKey);
        var detail = render<DevProductDetail>();
        Assert.Equal("Bunda", detail.Find(".product-name").TextContent.Trim());
        Assert.Contains("Bunda popis", detail.Find(".product-text").TextContent);
        Assert.Equal("BU-1", detail.Find(".kod").TextContent.Trim());
        Assert.Equal("Sleva", detail.Find(".detail-sticks").TextContent.Trim());
        Assert.StartsWith("350,- Kč", detail.Find(".product-price").TextContent.Trim());
        // Order() makes the check ignore the order of the options.
        Assert.Equal(["M", "S"], detail.FindAll(".detail-varianta option").Select(o => o.TextContent).Order());
        Assert.Contains("Tričko", detail.Find(".related-products").TextContent);
        // Rendering the detail also sets the page title and adds a navigation entry for the
        // product.
        Assert.Equal("Bunda", Get<FrontHtmlService>().Title);
        Assert.Contains(Get<NavigationService>().Items, it => it.Title == "Bunda");
        // Both route keys are set to an unknown value, so the detail can find no product through
        // either.
        request.SetRouteValue("ProductUserKey", "neni");
        request.SetRouteValue("UserKey", "neni");
        Assert.Equal("Produkt 'neni' nebyl nalezen.", render<DevProductDetail>().Find(".not-found").TextContent);
    }

    [Fact]
    public async Task F5_AddToBasket_VariantInBasketPopupCountAndStockRefused()
    {
        Start();
        Get<FrontRequestInfoService>().SetRouteValue("ProductUserKey", Jacket.UserKey);
        // Fragment #s selects variant S, which has 2 in stock.
        Get<NavigationManager>().NavigateTo("/produkt/" + Jacket.UserKey + "#s");
        var info = render<DevBasketInfo>();
        var detail = render<DevProductDetail>();
        await detail.Find(".plus").ClickAsync(new());
        await detail.Find(".plus").ClickAsync(new());
        await detail.Find(".tobasket-btn").ClickAsync(new());
        // Two clicks on plus make 3, above S's stock of 2, so adding is refused with a modal
        // message. The Single check below shows nothing was added.
        Assert.Equal("Pro objednání není dostatečný počet na skladě.", LastMessage?.Message);
        await detail.Find(".minus").ClickAsync(new());
        // One minus brings the count to 2, which the stock allows.
        await detail.Find(".tobasket-btn").ClickAsync(new());
        var item = Assert.Single((await Get<BasketService>().GetBasketAsync()).Items);
        Assert.Equal((JacketS.UUID, 2m), (item.VariantUUID, item.Count));
        // DevBasketInfo was rendered before the add and shows the added notice through the shared
        // state.
        info.WaitForAssertion(() => Assert.Contains("Přidáno do košíku", info.Markup));
        Assert.Contains("2 ks zboží", info.Find(".basket-info").TextContent);
    }

    [Fact]
    public async Task F6_Basket_PricesCountsRemoveTotalsAndEmpty()
    {
        Start();
        await Fill((Shirt, 2));
        await Get<BasketService>().AddToBasketAsync(await Get<BasketService>().GetBasketAsync(), Jacket.UUID, 1, JacketS.UUID);
        var basket = render<DevBasket>();
        Assert.Equal(2, basket.FindAll(".basketItem").Count);
        // Two shirts at 100 plus one jacket S at 300 give 500.
        Assert.Contains($"{500:N0},- Kč", basket.Find(".basket-overall").TextContent);
        // Item 0 (the shirts) goes up to 3. Item 1 (jacket S) is set to 2 and then spun down to 1.
        await basket.FindAll(".spin-up")[0].ClickAsync(new());
        await basket.FindAll(".pocet-ks")[1].ChangeAsync(new ChangeEventArgs { Value = "2" });
        await basket.FindAll(".spin-down")[1].ClickAsync(new());
        // Nine shirts exceed their stock of 5. The change is refused and the line stays at 3, so
        // the total is 3 × 100 + 300 = 600.
        await basket.FindAll(".pocet-ks")[0].ChangeAsync(new ChangeEventArgs { Value = "9" });
        Assert.Equal("Pro objednání není dostatečný počet na skladě.", LastMessage?.Message);
        // The shirt line has no variant, stored as an empty string.
        Assert.Equal([(3m, ""), (1m, JacketS.UUID)], (await Get<BasketService>().GetBasketAsync()).Items.Select(i => (i.Count, i.VariantUUID)));
        Assert.Contains($"{600:N0},- Kč", basket.Find(".basket-overall").TextContent);
        var baskets = Get<BasketService>();
        var jacket = (await baskets.GetBasketAsync()).Items[1].UUID;
        await baskets.ChangeItem(await baskets.GetBasketAsync(), jacket, 1, JacketM.UUID);
        // Calling ChangeItem with no variant keeps the line on variant M, now priced at 350.
        await baskets.ChangeItem(await baskets.GetBasketAsync(), jacket, 1);
        var changed = (await baskets.GetBasketAsync()).Items[1];
        Assert.Equal((JacketM.UUID, 350m), (changed.VariantUUID, changed.ItemPriceWithVat));
        foreach (var _ in new[] { 1, 2 })
        {
            // Each remove asks for confirmation in a modal. Index 0 is used both times because the
            // first removal moves the other line up.
            await basket.FindAll(".remove button")[0].ClickAsync(new());
            // Closing with Yes runs on the renderer's dispatcher and deletes the line.
            await basket.InvokeAsync(() => Get<ModalService>().CloseAsync(ModalButtonType.Yes));
        }
        basket.WaitForAssertion(() => Assert.Contains("Nákupní košík je prázdný...", basket.Markup));
        // The stored basket count drops to 0 along with the empty-basket text.
        Assert.Equal(0m, await Get<BasketService>().GetBasketCount());
    }

    [Fact]
    public async Task F7_DiscountCodes_PercentNominalUnknownAndRemove()
    {
        Start();
        await Fill((Shirt, 2));
        var basket = render<DevBasket>();
        async Task add(string code)
        {
            // Types the code into the input, then clicks its button.
            await basket.Find(".add-code input").ChangeAsync(new ChangeEventArgs { Value = code });
            await basket.Find(".add-code .fx").ClickAsync(new());
        }
        await add("NENI");
        Assert.Equal("Zadaný slevový kód neexistuje.", LastMessage?.Message);
        await add("SLEVA10");
        // Two shirts cost 200, and 10 % off gives 180.
        Assert.Contains("180,- Kč", basket.Find(".basket-overall").TextContent);
        await add("MINUS50");
        // MINUS50 then takes 50 more off, giving 130.
        Assert.Contains("130,- Kč", basket.Find(".basket-overall").TextContent);
        Assert.Equal(["sleva 10%", "nominální sleva 50"], basket.FindAll(".sleva-info").Select(s => s.TextContent.Trim()));
        Assert.Equal(2, basket.FindAll(".rem-btn").Count);
        await basket.FindAll(".rem-btn")[0].ClickAsync(new());
        // Removing the first code, the percent one, leaves 200 − 50 = 150, both in the stored
        // basket and on screen.
        Assert.Equal(150m, (await Get<BasketService>().GetBasketAsync()).PriceWithVat);
        Assert.Contains("150,- Kč", basket.Find(".basket-overall").TextContent);
    }

    [Fact]
    public async Task F8_GoToOrder_NavigatesOrRefusesShortStock()
    {
        Start();
        await Fill((Shirt, 2));
        var basket = render<DevBasket>();
        var navigation = Get<NavigationManager>();
        await basket.Find(".btn-ord").ClickAsync(new());
        // The order button leads to the OrderUrl from BasketConfig.
        Assert.Equal("/objednavka", new Uri(navigation.Uri).AbsolutePath);
        navigation.NavigateTo("/kosik");
        // Cuts the shirt stock to 1 directly in the database while the basket still holds 2.
        Update<Product>(Shirt.UUID, p => p.Amount = 1);
        await basket.Find(".btn-ord").ClickAsync(new());
        Assert.Equal("Některé zboží není skladem. Zkontrolujte prosím košík.", LastMessage?.Message);
        // The refused click does not navigate, so the URL stays on the basket page set just
        // before.
        Assert.Equal("/kosik", new Uri(navigation.Uri).AbsolutePath);
    }

    [Fact]
    public async Task F9_DeliveryAndPayment_AllowedWithPricesChosenAndChanged()
    {
        Start();
        await Fill((Shirt, 1));
        var deliveries = render<DevOrderDeliveries<OrderModel>>();
        var payments = render<DevOrderPayments<OrderModel>>();
        // Delivery 4 is not allowed, so three rows show. The first span of each label holds the
        // title.
        deliveries.WaitForAssertion(() => Assert.Equal(["Osobní odběr", "PPL", "Zásilkovna"], deliveries.FindAll(".delivery-row label > span:first-child").Select(s => s.TextContent)));
        Assert.Equal("99,- Kč", deliveries.Find(".delivery-2 .price").TextContent);
        // Payments are not offered until a delivery is chosen.
        Assert.Contains("Nejprve zvolte dopravu.", payments.Markup);
        await deliveries.Find("#del_2").ClickAsync(new());
        // Delivery 2 allows payments 1, 2 and 3.
        payments.WaitForAssertion(() => Assert.Equal(["Převodem", "Dobírka", "Kartou"], payments.FindAll(".delivery-row label > span:first-child").Select(s => s.TextContent)));
        await payments.Find("#pay_2").ClickAsync(new());
        // After a payment is chosen, only that row stays, showing its price of 30.
        Assert.Single(payments.FindAll(".delivery-row"));
        Assert.Equal("30,- Kč", payments.Find(".price").TextContent);
        await deliveries.Find(".reset-delivery").ClickAsync(new());
        // Reset shows all three deliveries again and clears the payment choice.
        deliveries.WaitForAssertion(() => Assert.Equal(3, deliveries.FindAll(".delivery-row").Count));
        Assert.Contains("Nejprve zvolte dopravu.", payments.Markup);
        await deliveries.Find("#del_1").ClickAsync(new());
        await payments.Find("#pay_3").ClickAsync(new());
        var stored = await Get<OrderService>().GetOrderModel<OrderModel>("base", "eshop");
        // Both choices are stored in the order model, read again here through OrderService.
        Assert.Equal((1, 3), (stored.CurrentDeliveryId, stored.CurrentPaymentId));
    }

    [Fact]
    public async Task F10_Zasilkovna_WidgetPointShownStoredAndRequired()
    {
        Start();
        await Fill((Shirt, 1));
        // Sets up the widget's JavaScript module so the afterOpen call can be verified; other
        // calls stay loose.
        var module = Ctx.JSInterop.SetupModule("./_content/Elvavex.Shop/Components/Delivery/Zasilkovna.razor.js");
        var deliveries = render<DevOrderDeliveries<OrderModel>>();
        // Delivery 3 is served by the delivery service registered in Start with that id.
        await deliveries.Find("#del_3").ClickAsync(new());
        var widget = deliveries.FindComponent<Zasilkovna>();
        Assert.Contains("Vyberte pobočku Zásilkovny", widget.Markup);
        async Task<bool> valid() => await Get<DeliveryServiceManager>().GetDeliveryServices(3).Single().ValidateAsync(deliveries.Instance.Model);
        // Validation fails while no branch is chosen.
        Assert.False(await valid());
        // Rendering the service for a fresh model on delivery 3 must not show the missing-branch
        // message.
        Assert.DoesNotContain("Není vybrána pobočka", Ctx.Render(Get<DeliveryServiceManager>().GetDeliveryServices(3).Single().RenderService(new OrderModel { CurrentDeliveryId = 3 })).Markup);
        await widget.Find(".open-packeta-widget").ClickAsync(new());
        module.VerifyInvoke("afterOpen");
        var point = JsonNode.Parse("""{"id":"101","place":"Praha","name":"Pobočka Florenc","zip":"11000"}""")!.AsObject();
        // SetBranch takes the widget's JSON point and shows it as "id - place - name, zip".
        await widget.InvokeAsync(() => widget.Instance.SetBranch(point));
        Assert.Equal("101 - Praha - Pobočka Florenc, 11000", widget.Find(".delivery-place").TextContent);
        Assert.True(await valid());
        // The place text is also stored in the order model.
        Assert.Equal("101 - Praha - Pobočka Florenc, 11000", (await Get<OrderService>().GetOrderModel<OrderModel>("base", "eshop")).DeliveryPlace);
    }

    [Fact]
    public async Task F11_PersonalData_EmailAddressCompanyDeliveryAddressAndRuleMessages()
    {
        Start();
        await Fill((Shirt, 1));
        var deliveries = render<DevOrderDeliveries<OrderModel>>();
        var payments = render<DevOrderPayments<OrderModel>>();
        var form = render<DevOrderPersonalData<OrderModel>>();
        await deliveries.Find("#del_1").ClickAsync(new());
        await payments.Find("#pay_1").ClickAsync(new());
        await form.Find("input[name=email]").ChangeAsync(new ChangeEventArgs { Value = "jan@" });
        await form.Find(".btn-email-cont").ClickAsync(new());
        // An invalid e-mail is reported, and the address fields stay hidden until a valid address
        // is confirmed.
        Assert.Equal("Zadaný e-mail není platný", form.Find(".error-box").TextContent);
        Assert.Empty(form.FindAll("#address-name"));
        await form.Find("input[name=email]").ChangeAsync(new ChangeEventArgs { Value = "jan@example.com" });
        await form.Find(".btn-email-cont").ClickAsync(new());
        await form.Find("#address-name").ChangeAsync(new ChangeEventArgs { Value = "Jan" });
        // A four-digit value fails the postcode format rule.
        await form.Find("#address-postcode").ChangeAsync(new ChangeEventArgs { Value = "1100" });
        await form.Find("#useCompanyInfo").ChangeAsync(new ChangeEventArgs { Value = true });
        // Turning on company info and the delivery address makes their empty fields required.
        await form.Find("#useDelivery").ChangeAsync(new ChangeEventArgs { Value = true });
        await form.Find("#note").ChangeAsync(new ChangeEventArgs { Value = "Zazvonit" });
        // Validation is triggered by publishing OrderValidateEvent on the scoped event bus inside
        // the renderer's dispatcher. The form then shows its validation messages.
        await form.InvokeAsync(() => Get<IScopedEventBus>().PublishAsync(new OrderValidateEvent(form.Instance.Model)));
        var messages = form.FindAll(".validation-message").Select(m => m.TextContent).ToList();
        Assert.Contains("Příjmení je povinný údaj", messages);
        Assert.Contains("Chybný formát PSČ", messages);
        Assert.Contains("IČ je povinný údaj", messages);
        Assert.Contains("Dodací adresa je povinný údaj", messages);
        // The name was entered, so there is no name message.
        Assert.DoesNotContain("Jméno je povinný údaj", messages);
        var stored = await Get<OrderService>().GetOrderModel<OrderModel>("base", "eshop");
        // The entered values are stored in the order model even though the form fails validation.
        Assert.Equal(("jan@example.com", "Jan", "Zazvonit", true, true), (stored.Email, stored.Address.Name, stored.Note, stored.UseCompanyInfo, stored.UseDeliveryAddress));
    }

    [Fact]
    public async Task F12_FinishOrder_SavedWithNumberItemsStockMailBasketEmptiedAndRedirect()
    {
        Start();
        await Fill((Shirt, 2));
        var deliveries = render<DevOrderDeliveries<OrderModel>>();
        var payments = render<DevOrderPayments<OrderModel>>();
        var form = render<DevOrderPersonalData<OrderModel>>();
        var summary = render<DevOrderRecapilutation<OrderModel>>();
        await deliveries.Find("#del_2").ClickAsync(new());
        // Delivery 2 with payment 2 adds 99 + 30.
        await payments.Find("#pay_2").ClickAsync(new());
        await form.Find("input[name=email]").ChangeAsync(new ChangeEventArgs { Value = "jan@example.com" });
        await form.Find(".btn-email-cont").ClickAsync(new());
        foreach (var (field, value) in new[] { ("name", "Jan"), ("surname", "Novák"), ("street", "Hlavní 1"), ("city", "Praha"), ("postcode", "110 00") })
            await form.Find("#address-" + field).ChangeAsync(new ChangeEventArgs { Value = value });
        // 200 for two shirts plus 129 gives 329, below the 2000 ZeroPriceLimit, so delivery is
        // charged.
        Assert.Contains($"{329:N0},- Kč", summary.Find(".order-basket-summary").TextContent);
        await summary.Find("#conditionagreement").ChangeAsync(new ChangeEventArgs { Value = true });
        // The mail count is taken before finishing, because the initial state's mail adds one
        // file.
        var mails = Mails().Length;
        await summary.Find(".nextOrderStep").ClickAsync(new());
        var url = new Uri(Get<NavigationManager>().Uri).AbsolutePath;
        Assert.StartsWith("/objednavka-dokoncena/", url);
        // Finishing navigates to the confirmation URL, whose last segment is the order UUID.
        var order = Load(url.Split('/').Last())!;
        // The number is the two-digit year followed by 00001 for the first order in the new data
        // folder. The state is the config's InitialState.
        Assert.Equal((DateTime.Now.ToString("yy") + "00001", "Nová", "Novák", 329m), (order.Number, order.OrderState, order.Address.Surname, order.PriceTotal.GetValueOrDefault()));
        var item = Assert.Single(order.Items);
        Assert.Equal(("TR-1", 2m, 200m), (item.Code, item.Amount.GetValueOrDefault(), item.PriceTotal.GetValueOrDefault()));
        // The shirt stock drops from 5 to 3.
        Assert.Equal(3m, Stored<Product>(Shirt.UUID).Amount);
        Assert.Equal(mails + 1, Mails().Length);
        // The mail file with the greatest name must contain the filled subject with the order
        // number.
        Assert.Contains("Objednávka č. " + order.Number, File.ReadAllText(Mails().Max()!));
        Assert.Equal(0m, await Get<BasketService>().GetBasketCount());
    }

    [Fact]
    public async Task F13_Confirmation_NumberGatewayCountdownRedirectAndNotFound()
    {
        // FailingPayment joins the registered payment services and claims payment 1 orders.
        Start(services: s => s.AddSingleton<IPaymentService, FailingPayment>());
        // Payment 3 sends this order to the gateway service.
        var order = await SavedOrder(payment: 3);
        var page = Ctx.Render<OrderConversion>(p => p.Add(x => x.OrderUUID, order.UUID));
        Assert.Contains($"Objednávka byla zaevidována pod číslem: {order.Number}.", page.Find(".order-conversions-txt").TextContent);
        // The page counts down and then navigates to the gateway's pay URL, which carries the
        // order's stored PaySystemCode.
        page.WaitForAssertion(() => Assert.Contains("Probíhá přesměrování na platební bránu za 5s", page.Markup));
        var payUrl = $"/payment/gateway/pay?code={Load(order.UUID)!.PaySystemCode}";
        Assert.Contains(payUrl, page.Markup);
        // Polls every 100 ms, at most 100 times (about 10 s), for the navigation.
        for (var wait = 0; wait < 100 && !Get<NavigationManager>().Uri.EndsWith(payUrl); wait++) await Task.Delay(100);
        Assert.EndsWith(payUrl, Get<NavigationManager>().Uri);
        var missing = Ctx.Render<OrderConversion>(p => p.Add(x => x.OrderUUID, "neni"));
        // An unknown UUID shows the not-found text.
        Assert.Contains("Požadovaná objednávka nebyla nalezena.", missing.Markup);
        var unpaid = await SavedOrder();
        var failed = Ctx.Render<OrderConversion>(p => p.Add(x => x.OrderUUID, unpaid.UUID));
        // A default order with payment 1 reaches FailingPayment. Its exception text appears in the
        // gateway error, and a retry button is offered.
        failed.WaitForAssertion(() => Assert.Contains("Došlo k chybě platební brány: 'Chyba platby: brána nedostupná'", failed.Markup));
        Assert.Contains("Znovu zaplatit", failed.Find(".order-conversions-card button").TextContent);
    }

    [Fact]
    public async Task F14_PaymentCallback_GatewayAnswerUnknownKeyAndInfo()
    {
        Start();
        var order = await SavedOrder(payment: 3);
        // Starts payment for the order so a PaySystemCode is stored; Load reads it back for the
        // query string.
        await Get<PaymentService>().NewOrder(order, true);
        var http = new DefaultHttpContext { RequestServices = Ctx.Services };
        http.Request.QueryString = new QueryString("?code=" + Load(order.UUID)!.PaySystemCode);
        // The controller is built by hand, with an HttpContext whose services are the test
        // container and whose query carries the code.
        var controller = new PaymentController(Get<PaymentService>()) { ControllerContext = new ControllerContext { HttpContext = http } };
        var answer = Assert.IsType<ContentResult>(await controller.Action("gateway", "pay"));
        // The gateway key answers with content that holds the order number.
        Assert.Contains(order.Number, answer.Content);
        // An unknown service key throws a plain Exception with the message below.
        var error = await Assert.ThrowsAsync<Exception>(() => controller.Action("neni", "pay"));
        Assert.Equal("Payment service with key neni is not registered.", error.Message);
        // Info starts by naming the PaymentService type.
        Assert.StartsWith("Payment service: 'Elvavex.Shop.Services.PaymentService'", Assert.IsType<ContentResult>(controller.Info()).Content);
    }

    [Fact]
    public async Task F15_Currency_DefaultOrChosenWithRateAndRounding()
    {
        Start();
        var currencies = Get<FrontCurrencyService>();
        // CZK has rate 1 and no decimals, so 1234.6 rounds to 1235.
        Assert.Equal($"{1235:N0},- Kč", await currencies.FormatFrontPrice(1234.6m));
        // The cookie key carries the site name. After it is set, prices are given in EUR.
        await Get<IStateManager>().SetCookieAsync("FrontCurrency_base", new FrontCurrency { Currency = "EUR" });
        // EUR at rate 25 gives 1234.6 / 25 = 49.384, shown with 2 decimals as 49.38.
        Assert.Equal($"{49.38m:N2} €", await currencies.FormatFrontPrice(1234.6m));
    }
}
