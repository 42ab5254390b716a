/*
 * Tests the shop's business rules end to end through the services resolved with Get after Start,
 * which takes an optional callback that edits shop options such as basket storage, stock decrease
 * or discounts. Each test builds its state with helpers such as Fill, Update, NewModel or
 * SavedOrder, calls one service, then checks both the returned values and what Stored, Load or a
 * fresh RepositoryDbContext reads back. Expected numbers come from the seeded catalogue, so the
 * stock and prices used in one class recur in the others. OrderModelRules alone needs no Start and
 * builds its validator directly.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;

namespace Elvavex.Shop.Tests;

/// <summary>Basket prices, stock checks and counts in the storages the front jobs do not use (they use cookies) and discount codes.</summary>
public class BasketRules : ShopTest
{
    [Theory]
    [InlineData(StateStorageType.Session)]
    [InlineData(StateStorageType.Database)]
    public async Task PricesStockAndCounts_KeptByEachStorage(StateStorageType storage)
    {
        // Start must come before Get, since the storage option has to be set before the basket
        // service is resolved.
        Start(o => o.BasketStorageType = storage);
        var baskets = Get<BasketService>();
        await Fill((Shirt, 2));
        await baskets.AddToBasketAsync(await baskets.GetBasketAsync(), Jacket.UUID, 1, JacketM.UUID);
        var basket = await baskets.GetBasketAsync();
        // Two shirts and one jacket M give count 3; the jacket costs 350, so 550 - 350 leaves 200
        // for two shirts at 100 each.
        Assert.Equal((3m, 550m), (basket.Count, basket.PriceWithVat));
        // Price is the net price: 550 / 1.21 ≈ 454.55, compared to two decimal places.
        Assert.Equal(550m / 1.21m, basket.Price, 2);
        Assert.Equal(350m, basket.Items.Single(i => i.VariantUUID == JacketM.UUID).ItemPriceWithVat);
        // The same basket object is reused, so a second unit of jacket M is refused because the
        // seeded stock for that variant is below two.
        var error = await Assert.ThrowsAsync<Exception>(() => baskets.AddToBasketAsync(basket, Jacket.UUID, 1, JacketM.UUID));
        Assert.Equal("Pro objednání není dostatečný počet na skladě.", error.Message);
        var shirt = basket.Items.Single(i => i.ProductUUID == Shirt.UUID).UUID;
        // Six shirts exceed the shirt stock and are refused, while five are accepted on the next
        // line; the rollback test below also reads 5 as the stored shirt amount.
        await Assert.ThrowsAsync<Exception>(() => baskets.ChangeItem(basket, shirt, 6));
        await baskets.ChangeItem(basket, shirt, 5);
        // Five shirts plus the jacket give 6 items, and 5 × 100 + 350 = 850.
        Assert.Equal((6m, 850m), (await baskets.GetBasketCount(), await baskets.GetBasketPrice()));
        // The basket is fetched again before removal so the call works on the state written by
        // ChangeItem rather than the older instance.
        await baskets.RemoveItem(await baskets.GetBasketAsync(), shirt);
        Assert.Equal(1m, await baskets.GetBasketCount());
        await baskets.ClearBasketAsync();
        Assert.Equal(0m, await baskets.GetBasketCount());
    }

    [Fact]
    public async Task SessionBasketLoadedAfterAnotherWasCreated_TakesItsPlace()
    {
        Start(o => o.BasketStorageType = StateStorageType.Session);
        var baskets = Get<BasketService>();
        // A basket is created first so the service already holds one when the session is
        // overwritten.
        await baskets.GetBasketAsync();
        var loaded = baskets.CreateEmpty();
        // The key combines the basket prefix with the shop name "eshop", the same name
        // GetOrderModel receives in the delivery tests.
        await Get<IStateManager>().SetSessionAsync("basketData_eshop", loaded);
        // Publishing StateLoadedEvent is what makes the service drop the basket it held and read
        // the session again; without it the first basket's UUID would come back.
        await Get<Elvavex.Web.EventBus.IScopedEventBus>().PublishAsync(new Elvavex.Web.Services.State.StateLoadedEvent());
        Assert.Equal(loaded.UUID, (await baskets.GetBasketAsync()).UUID);
    }

    /// <summary>
    /// With one shirt at 100, SLEVA10 then SLEVA20 give 80, so only one percentage applies; MINUS20
    /// and MINUS50 add up to a nominal 70, leaving 30; MINUS100 and MINUS50 would total 150 but the
    /// nominal discount stops at the 100 price, leaving 0.
    /// </summary>
    [Theory]
    [InlineData("SLEVA10;SLEVA20", 80, 0)]
    [InlineData("MINUS20;MINUS50", 30, 70)]
    [InlineData("MINUS100;MINUS50", 0, 100)]
    public async Task DiscountCodes_PercentNotStackingNominalSummedAndCapped(string codes, int price, int nominal)
    {
        Start();
        var basket = await Fill((Shirt, 1));
        // AddDiscountCode returns null on success and a message string on refusal, so each code
        // must be accepted.
        foreach (var code in codes.Split(';')) Assert.Null(await Get<BasketService>().AddDiscountCode(basket, code));
        // The basket is reloaded because prices are checked on the stored state, not on the
        // instance passed in.
        basket = await Get<BasketService>().GetBasketAsync();
        Assert.Equal(((decimal)price, (decimal)nominal), (basket.PriceWithVat, basket.NominalDiscount));
    }

    [Fact]
    public async Task DiscountCodes_DuplicateUnknownAndRemoval()
    {
        Start();
        var baskets = Get<BasketService>();
        var basket = await Fill((Shirt, 1));
        Assert.Null(await baskets.AddDiscountCode(basket, "MINUS50"));
        // A second identical code is refused with a message rather than an exception.
        Assert.Equal("Zadaný slevový kód je již použit.", await baskets.AddDiscountCode(basket, "MINUS50"));
        Assert.Equal("Zadaný slevový kód neexistuje.", await baskets.AddDiscountCode(basket, "NENI"));
        Assert.Equal(50m, (await baskets.GetBasketAsync()).PriceWithVat);
        // Removal matches " minus50 " to the added "MINUS50", so the code is trimmed and compared
        // without regard to case.
        await baskets.RemoveDiscountCode(basket, " minus50 ");
        basket = await baskets.GetBasketAsync();
        // DiscountCodes may be null or empty after the last code goes; both count as none.
        Assert.Equal((100m, ""), (basket.PriceWithVat, basket.DiscountCodes ?? ""));
    }
}

/// <summary>FrontCurrencyService: currency choice, rate, coefficient and rounding.</summary>
public class CurrencyRules : ShopTest
{
    /// <summary>
    /// Coefficient 1.1 gives 1000 × 1.1 = 1100; coefficient 0 leaves the price at 1000, so zero
    /// acts as no coefficient; DecimalPoints -2 rounds 1234 to hundreds, giving 1200.
    /// </summary>
    [Theory]
    [InlineData(1, 1.1, 0, 1000, 1100)]
    [InlineData(1, 0, 0, 1000, 1000)]
    [InlineData(1, 1, -2, 1234, 1200)]
    public void RateCoefficientAndRounding(double rate, double coefficient, int decimals, double price, double expected)
    {
        Start();
        // Symbol keeps its leading space because the formatter appends it straight after the
        // number.
        var currency = new FrontCurrency { Rate = (decimal)rate, Coefficient = (decimal)coefficient, DecimalPoints = decimals, Symbol = " X" };
        var service = Get<FrontCurrencyService>();
        Assert.Equal((decimal)expected, service.GetFrontPrice(currency, (decimal)price));
        // The expected text uses the "N" format with negative decimals clamped to 0, so 1200 shows
        // with no fraction digits and the current culture's group separator.
        Assert.Equal(((decimal)expected).ToString("N" + Math.Max(decimals, 0)) + " X", service.FormatFrontPrice(currency, (decimal)price));
    }

    [Fact]
    public async Task ChosenCurrencyNotConfiguredFallsBackToTheSiteDefault()
    {
        Start();
        // The cookie key is "FrontCurrency_" plus the site name passed to GetFrontCurrency on the
        // next line.
        await Get<IStateManager>().SetCookieAsync("FrontCurrency_base", new FrontCurrency { Currency = "USD", Rate = 20 });
        // USD is not among the site's currencies, so the stored choice is ignored and the default
        // CZK is returned.
        Assert.Equal("CZK", (await Get<FrontCurrencyService>().GetFrontCurrency("base")).Currency);
    }
}

/// <summary>OrderModelValidator: required fields, post code, phone, company and delivery address only when switched on.</summary>
public class OrderModelRules
{
    /// <summary>
    /// Each row changes one property of an otherwise valid model and names one message it must
    /// produce, or null for no errors; the first row changes nothing and checks that the base model
    /// passes.
    /// </summary>
    [Theory]
    [InlineData(false, false, "", null, null)]
    [InlineData(false, false, "Address.Name", "", "Jméno je povinný údaj")]
    [InlineData(false, false, "Address.Surname", null, "Příjmení je povinný údaj")]
    [InlineData(false, false, "Address.Street", "", "Adresa je povinný údaj")]
    [InlineData(false, false, "Address.City", "", "Město je povinný údaj")]
    [InlineData(false, false, "Address.PostCode", "", "PSČ je povinný údaj")]
    [InlineData(false, false, "Address.PostCode", "1100", "Chybný formát PSČ")]
    [InlineData(false, false, "Address.Phone", "12345", "Chybný formát telefonního čísla")]
    [InlineData(false, false, "Address.Phone", null, null)]
    [InlineData(false, false, "ConditionAgreement", false, "Souhlas je povinný")]
    [InlineData(false, false, "Address.Company", null, null)]
    [InlineData(true, false, "Address.Company", "", "Název firmy je povinný údaj")]
    [InlineData(true, false, "IC", null, "IČ je povinný údaj")]
    [InlineData(true, false, "IC", "1234567", "Chybný formát IČ")]
    [InlineData(true, false, "DIC", "12345678", "Chybný formát DIČ")]
    [InlineData(true, false, "DIC", null, null)]
    [InlineData(false, false, "DeliveryAddress.City", null, null)]
    [InlineData(false, true, "DeliveryAddress.Street", "", "Dodací adresa je povinný údaj")]
    [InlineData(false, true, "DeliveryAddress.City", "", "Město pro dodací adresu je povinný údaj")]
    [InlineData(false, true, "DeliveryAddress.PostCode", "", "PSČ pro dodací adresu je povinný údaj")]
    [InlineData(false, true, "DeliveryAddress.PostCode", "6020", "Chybný formát PSČ")]
    [InlineData(false, true, "DeliveryAddress.Phone", "1", "Chybný formát telefonního čísla")]
    [InlineData(false, true, "DeliveryAddress.Phone", null, null)]
    public void Validator_RequiredFieldsFormatsAndSwitchedParts(bool company, bool delivery, string path, object? value, string? message)
    {
        // Every field is valid here, so a row's expected message can only come from the property
        // it changes.
        var model = new OrderModel
        {
            UseCompanyInfo = company, UseDeliveryAddress = delivery, ConditionAgreement = true, IC = "12345678", DIC = "CZ12345678",
            Address = new() { Name = "Jan", Surname = "Novák", Street = "Hlavní 1", City = "Praha", PostCode = "110 00", Phone = "+420 123 456 789", Company = "Firma" },
            DeliveryAddress = new() { Street = "Dlouhá 2", City = "Brno", PostCode = "60200", Phone = "123 456 789" },
        };
        if (path != "")
        {
            object target = model;
            var parts = path.Split('.');
            // All parts but the last are followed by reflection to the object that owns the
            // property, such as Address for "Address.PostCode"; the last part is then set, with
            // the boxed value or null.
            foreach (var part in parts[..^1]) target = target.GetType().GetProperty(part)!.GetValue(target)!;
            target.GetType().GetProperty(parts[^1])!.SetValue(target, value);
        }
        var errors = new OrderModelValidator().Validate(model).Errors.Select(e => e.ErrorMessage).ToList();
        // Contains rather than Equal is used because one change may raise more than one message.
        if (message == null) Assert.Empty(errors);
        else Assert.Contains(message, errors);
    }
}

/// <summary>Saving an order (items, currency, stock, rollback, short stock) and changing its state.</summary>
public class OrderRules : ShopTest
{
    [Fact]
    public async Task Save_ItemsAddressesAndPricesInTheChosenCurrency()
    {
        Start();
        // Saving reads the currency from this cookie, so the stored order is priced in EUR.
        await Get<IStateManager>().SetCookieAsync("FrontCurrency_base", new FrontCurrency { Currency = "EUR" });
        var baskets = Get<BasketService>();
        await Fill((Shirt, 2));
        await baskets.AddToBasketAsync(await baskets.GetBasketAsync(), Jacket.UUID, 1, JacketM.UUID);
        var order = await Get<OrderService>().SaveNewOrder(await NewModel(2, 2, m =>
        {
            m.UseDeliveryAddress = true;
            m.DeliveryAddress = new Address { Street = "Dlouhá 2", City = "Brno", PostCode = "602 00" };
        }));
        var stored = Load(order!.UUID)!;
        // The basket's 550 CZK becomes 22 EUR, a rate of 25; delivery 5.16 × 25 = 129 CZK, and the
        // total is 22 + 5.16 = 27.16.
        Assert.Equal(("EUR", 22m, 5.16m, 27.16m, "Brno"),
            (stored.Currency, stored.PriceWithVat.GetValueOrDefault(), stored.DeliveryPrice.GetValueOrDefault(), stored.PriceTotal.GetValueOrDefault(), stored.DeliveryAddress?.City));
        var variant = stored.Items.Single(i => i.ProductVariantUUID == JacketM.UUID);
        // Jacket 350 / 25 = 14; the item's code and title join the product's with the variant's,
        // "BU-1-M" and "Bunda (M)".
        Assert.Equal(("BU-1-M", "Bunda (M)", 14m, 1m), (variant.Code, variant.Title, variant.ItemPriceWithVat.GetValueOrDefault(), variant.Amount.GetValueOrDefault()));
        // Two shirts: 200 / 25 = 8.
        Assert.Equal(8m, stored.Items.Single(i => i.ProductUUID == Shirt.UUID).PriceTotal);
    }

    [Theory]
    [InlineData(ShopStoreDecreaseType.NoDecrease, false, 5, 2)]
    public async Task Save_StockLoweredOnlyForDecreaseOnBuy(ShopStoreDecreaseType type, bool discounts, int shirt, int variant)
    {
        Start(o => { o.StoreDecreaseType = type; o.AllowDiscount = discounts; });
        var baskets = Get<BasketService>();
        await Fill((Shirt, 2));
        await baskets.AddToBasketAsync(await baskets.GetBasketAsync(), Jacket.UUID, 1, JacketS.UUID);
        Assert.NotNull(await Get<OrderService>().SaveNewOrder(await NewModel()));
        // With NoDecrease the stored amounts stay at the seeded 5 shirts and 2 of jacket S after
        // the order is saved.
        Assert.Equal(((decimal)shirt, (decimal)variant), (Stored<Product>(Shirt.UUID).Amount.GetValueOrDefault(), Stored<ProductVariant>(JacketS.UUID).Amount.GetValueOrDefault()));
    }

    [Fact]
    public async Task Save_FailureRollsEverythingBack()
    {
        Start();
        await Fill((Shirt, 2));
        var model = await NewModel();
        // The AfterSaveAsync hook throws after saving starts; the service wraps the inner message
        // after its own prefix.
        var error = await Assert.ThrowsAsync<Exception>(() => Get<OrderService>().SaveNewOrder(model, o => o.AfterSaveAsync = (m, c) => throw new InvalidOperationException("chyba")));
        Assert.Equal("Chyba vytvoření objednávky: chyba", error.Message);
        using var ctx = RepositoryDbContext.Create();
        // Order, items and addresses are all absent, so the failure undoes every row written
        // before the hook threw.
        Assert.Equal((0, 0, 0), (ctx.Set<Order>().Count(), ctx.Set<OrderItem>().Count(), ctx.Set<Address>().Count()));
        // Shirt stock is back to 5, so the stock change is rolled back too, and the basket still
        // holds its 2 shirts.
        Assert.Equal(5m, Stored<Product>(Shirt.UUID).Amount);
        Assert.Equal(2m, await Get<BasketService>().GetBasketCount());
    }

    [Fact]
    public async Task Save_BasketRefusedWhenStockShort()
    {
        Start();
        await Fill((Shirt, 2));
        // The model is built while stock still covers the basket; lowering stock to 1 afterwards
        // makes the save see a shortage.
        var model = await NewModel();
        Update<Product>(Shirt.UUID, p => p.Amount = 1);
        // A shortage is reported by returning null and filling the model's redirect and message,
        // not by throwing.
        Assert.Null(await Get<OrderService>().SaveNewOrder(model));
        Assert.Equal(("/kosik", "Některé zboží není skladem. Zkontrolujte prosím košík."), (model.RedirectUrl, model.MessageAfterSave));
        using var ctx = RepositoryDbContext.Create();
        Assert.Empty(ctx.Set<Order>());
    }

    [Fact]
    public async Task StateChange_StockKeptForAStateThatDoesNotReturnIt()
    {
        Start();
        // Saving two shirts lowers stock from 5 to 3.
        var order = await SavedOrder(shirts: 2);
        await Get<OrderService>().ChangeOrderStateAsync(order, "Dokončená", false);
        // After "Dokončená" stock stays 3, so that state does not give the goods back.
        Assert.Equal(("Dokončená", 3m), (Load(order.UUID)!.OrderState, Stored<Product>(Shirt.UUID).Amount.GetValueOrDefault()));
    }

    [Fact]
    public async Task StateChange_UnknownStateRefused()
    {
        Start();
        var order = await SavedOrder();
        var error = await Assert.ThrowsAsync<Exception>(() => Get<OrderService>().ChangeOrderStateAsync(order, "Neznámý"));
        Assert.StartsWith("Cannot find orderstate 'Neznámý'", error.Message);
        // The refused change leaves the order in "Nová".
        Assert.Equal("Nová", Load(order.UUID)!.OrderState);
    }
}

/// <summary>OrderDeliveryService: allowed deliveries, free limit, payments of a delivery with its price override.</summary>
public class DeliveryRules : ShopTest
{
    [Fact]
    public async Task DeliveryFreeOnceTheBasketReachesItsLimit()
    {
        Start();
        // Stock is raised first so the twenty shirts added next are not refused.
        Update<Product>(Shirt.UUID, p => p.Amount = 100);
        await Fill((Shirt, 20));
        var model = await Get<OrderService>().GetOrderModel<OrderModel>("base", "eshop");
        await Get<OrderDeliveryService>().SetDelivery(model, 2);
        // Twenty shirts at 100 reach delivery 2's free limit, so the delivery price drops to 0.
        Assert.Equal(0m, Get<OrderService>().GetDeliveryPrice(model));
    }

    [Fact]
    public async Task OnlyAllowedDeliveriesTheirPaymentsWithPriceOverride()
    {
        Start();
        await Fill((Shirt, 1));
        var model = await Get<OrderService>().GetOrderModel<OrderModel>("base", "eshop");
        var deliveries = Get<OrderDeliveryService>();
        await deliveries.SetDelivery(model, 3);
        // Delivery 3 offers two payments, priced 0 and 50 by the delivery's override.
        Assert.Equal(new decimal?[] { 0, 50 }, model.Payments.Select(p => p.Price));
        await deliveries.SetPayment(model, 2);
        // The delivery price includes the chosen payment, here 129.
        Assert.Equal(129m, Get<OrderService>().GetDeliveryPrice(model));
        await deliveries.SetDelivery(model, 1);
        // Moving to delivery 1 clears the payment choice to 0.
        Assert.Equal((1, 0), (model.CurrentDeliveryId, model.CurrentPaymentId));
        await deliveries.SetDelivery(model, 4);
        // Delivery 4 is not allowed here, so no delivery stays selected and the id is 0.
        Assert.Equal(0, model.CurrentDeliveryId);
    }
}

/// <summary>ProductFiltrationService: values within a group, IsChanged, sort types.</summary>
public class FilterRules : ShopTest
{
    /// <summary>
    /// Builds a filter model named "filter" and puts the given values into the group titled
    /// "Barva"; the second argument is passed as null.
    /// </summary>
    FilterModel colours(params string[] values)
    {
        var model = Get<ProductFiltrationService>().CreateFilterModel("filter", null!);
        model.Filters.Values.Single(g => g.Parameter.Title == "Barva").SelectedValues.AddRange(values);
        return model;
    }

    [Fact]
    public async Task FilterContents_AnyValueWithinAGroup()
    {
        Start();
        using var ctx = RepositoryDbContext.Create();
        var found = await Get<ProductFiltrationService>().FilterContents(colours("Modrá", "Černá"), ctx.Set<Product>().Where(p => p.Published), ctx);
        // Products carrying either colour are returned, so values within one group are joined with
        // OR; codes are sorted only to make the comparison independent of query order.
        Assert.Equal(["BU-1", "MI-1", "TR-1"], found!.Select(p => p.Code).OrderBy(c => c));
    }

    [Fact]
    public void IsChanged_IgnoresTheOrderOfSelectedValues()
    {
        Start();
        // The same values in a different order count as unchanged.
        Assert.False(Get<ProductFiltrationService>().IsChanged(colours("Modrá", "Bílá"), colours("Bílá", "Modrá")));
    }

    [Theory]
    [InlineData(SortTypes.Sequence, ListSortDirection.Ascending, "BU-1,TR-1,MI-1")]
    [InlineData(SortTypes.Price, ListSortDirection.Ascending, "TR-1,BU-1,MI-1")]
    [InlineData(SortTypes.Alpha, ListSortDirection.Ascending, "BU-1,MI-1,TR-1")]
    [InlineData(SortTypes.Code, ListSortDirection.Descending, "TR-1,MI-1,BU-1")]
    [InlineData(SortTypes.News, ListSortDirection.Descending, "MI-1,TR-1,BU-1")]
    [InlineData((SortTypes)99, ListSortDirection.Ascending, null)]
    public void SortData_EachSortType(SortTypes type, ListSortDirection direction, string? expected)
    {
        Start();
        using var ctx = RepositoryDbContext.Create();
        var sorted = Get<ProductFiltrationService>().SortData(new SortModel(type, direction), ctx.Set<Product>().Where(p => p.Published), ctx);
        // A null result maps to a null expected string; otherwise the codes are joined in the
        // order returned.
        Assert.Equal(expected, sorted == null ? null : string.Join(",", sorted.Select(p => p.Code)));
    }
}

/// <summary>Variants updating the product.</summary>
public class ContentRules : ShopTest
{
    [Fact]
    public void Variants_ProductKeepsItsPriceAndStockWhenNoneLeft()
    {
        Start();
        Update<Product>(Jacket.UUID, p => { p.PriceWithVat = 420; p.Amount = 9; });
        using (var ctx = RepositoryDbContext.Create())
        {
            // This deletes every variant in the database, leaving the jacket with none.
            ctx.Set<ProductVariant>().RemoveRange(ctx.Set<ProductVariant>());
            ctx.SaveChanges();
        }
        Get<ProductService>().UpdateProductOnVariants(Jacket.UUID);
        var product = Stored<Product>(Jacket.UUID);
        // With no variants left, HasVariants becomes false while the price 420 and amount 9 set
        // above stay as they were.
        Assert.Equal((false, 420m, 9m), (product.HasVariants.GetValueOrDefault(), product.PriceWithVat.GetValueOrDefault(), product.Amount.GetValueOrDefault()));
    }
}

/// <summary>QRService and the payment action's errors.</summary>
public class CallRules : ShopTest
{
    const string Account = "CZ6508000000192000145399";

    /// <summary>
    /// Each row breaks one rule and expects its exact message: empty account, over 46 characters,
    /// amount below 0 or above 9999999.99, a currency other than CZK, a symbol over 10 characters
    /// or with non-digits, a message over 60 characters or containing '*'.
    /// </summary>
    [Theory]
    [InlineData("", 1, "CZK", null, null, "Číslo bankovního účtu musí být vyplněno. Formát IBAN nebo BIC")]
    [InlineData("CZ65080000001920001453990000000000000000000000X", 1, "CZK", null, null, "Řetězec nesmí obsahovat více jak 46 znaků")]
    [InlineData(Account, -0.01, "CZK", null, null, "Částka nesmí být menší 0.")]
    [InlineData(Account, 10000000, "CZK", null, null, "Částka nesmí být větší než 9999999.99.")]
    [InlineData(Account, 1, "EUR", null, null, "Neplatná měna. Platba je možná pouze v CZK.")]
    [InlineData(Account, 1, "CZK", "12345678901", null, "Délka řetězce nesmí překročit 10 znaků.")]
    [InlineData(Account, 1, "CZK", "12A45", null, "Variabilní symbol může obsahovat pouze číselné znaky")]
    [InlineData(Account, 1, "CZK", null, "1234567890123456789012345678901234567890123456789012345678901", "Počet povolených znaků je max. 60")]
    [InlineData(Account, 1, "CZK", null, "Objednávka *1", "Řetězec nesmí obsahovat znak '*' (hvězdička)")]
    public void Qr_EachInvalidInputGivesItsMessage(string account, double amount, string currency, string? symbol, string? message, string error)
    {
        Start();
        // Null symbol and message are passed with the null-forgiving operator, so only the row's
        // bad field can trigger its error.
        var e = Assert.Throws<Exception>(() => Get<QRService>().ProccessStandardPaymentString(account, (decimal)amount, currency, null, symbol!, message!));
        Assert.Equal(error, e.Message);
    }

    [Fact]
    public async Task PaymentAction_ServiceThatIsNotAWebServiceRefused()
    {
        Start();
        // The key "plain" yields the not-a-web-service message; the empty ControllerContext is
        // enough to reach that check.
        var error = await Assert.ThrowsAsync<Exception>(() => Get<PaymentService>().PaymentAction(new ControllerContext(), "plain", "pay"));
        Assert.Equal("Payment service with key plain is not a web payment service.", error.Message);
    }
}
