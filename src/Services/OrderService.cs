/*
 * Manages a shop order's session-held checkout model and turns it into persisted orders.
 * GetOrderModel loads or creates the model under a lock on its session key, attaches basket and
 * product data the first time, refreshes logged-in user data, and stores it back through
 * StoreOrderModel, which also publishes an OrderUpdateEvent. SaveNewOrder checks stock, applies
 * discounts, and writes addresses, the order and its items in one database transaction, lowering
 * stock when configured; it then resets the basket and model and sends the mails of the order's
 * state. ChangeOrderStateAsync reloads an order in its own context, sets the state, can return
 * stock, and sends the new state's mails. GetConfig imports a legacy XML file into a new order
 * config when none exists.
 */
using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Payments;
using Elvavex.Shop.Configs;
using Elvavex.Shop.EventBus;
using Elvavex.Shop.Models;
using Elvavex.Sites;
using Elvavex.Web.EventBus;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Membership;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using EventAggregator.Blazor;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Xml;

namespace Elvavex.Shop.Services;

/// <summary>
/// Servisa pro spravu objednavky
/// </summary>
public partial class OrderService : IStateService, IKeyService<string>, IPayOrderService
{
    /// <summary>
    /// Priorita pluginu
    /// </summary>
    public virtual int Priority { get; } = 1;

    #region Properties
    /// <summary>
    /// Manazer pro spravu stavu
    /// </summary>
    protected IStateManager stateManager = null;
    /// <summary>
    /// Servisa pro praci s kosikem
    /// </summary>
    protected BasketService basketService = null;
    /// <summary>
    /// Konfigurace eshopu
    /// </summary>
    protected ShopOptions shopOptions = null;
    /// <summary>
    /// Sluzba pro spravu mnoziny a mien
    /// </summary>
    protected FrontCurrencyService frontCurrencyService;
    /// <summary>
    /// Sluzba pro odesilani zprav
    /// </summary>
    protected MessageService messageService = null;
    /// <summary>
    /// Agregator udalosti
    /// </summary>
    protected IScopedEventBus eventAggregator = null;
    /// <summary>
    /// Optional dependency defaulting to null; when it is absent, GetOrderModel leaves User and
    /// MemberUUID null and skips the user-based email and address prefill.
    /// </summary>
    protected IMembershipService membershipService = null;
    /// <summary>
    /// Sluzba pro procesor objednavek
    /// </summary>
    public ShopService ShopService { get; private set; }
    /// <summary>
    /// Pro vypocet slev kosiku
    /// </summary>
    protected DiscountService discountService = null;
    #endregion Properties

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="stateManager">Manazer pro spravu stavu</param>
    /// <param name="basketService">Servisa pro praci s kosikem</param>
    /// <param name="opts">Konfigurace eshopu</param>
    /// <param name="frontCurrencyService">Sluzba pro spravu mnoziny a mien</param>
    /// <param name="messageService">Sluzba pro odesilani e-mailu</param>
    /// <param name="shopService">Sluzba pro procesor objednavek</param>
    /// <param name="eventAggregator">Agregator udalosti</param>
    /// <param name="discountService">Pro vypocet slev kosiku</param>
    /// <param name="membershipService">Pro odhlasovani apod.</param>
    public OrderService(IStateManager stateManager,
        BasketService basketService,
        IOptions<ShopOptions> opts,
        FrontCurrencyService frontCurrencyService,
        MessageService messageService,
        ShopService shopService,
        IScopedEventBus eventAggregator,
        DiscountService discountService,
        IMembershipService membershipService = null)
    {
        this.stateManager = stateManager;
        this.basketService = basketService;
        // The options value is read once here, so later configuration changes are not seen by this
        // instance.
        shopOptions = opts.Value;
        this.frontCurrencyService = frontCurrencyService;
        this.messageService = messageService;
        this.ShopService = shopService;
        this.eventAggregator = eventAggregator;
        // Registers this instance as a subscriber on the scoped event bus as soon as it is
        // constructed.
        this.eventAggregator.Subscribe(this);
        this.membershipService = membershipService;
        this.discountService = discountService;
    }

    /// <summary>
    /// The same key is used to lock, read and write the model, so GetOrderModel and StoreOrderModel
    /// must build it from identical site and module values. It has the form "order_" + site + "_" +
    /// formatted module key. moduleKey is dereferenced without a null check; GetOrderModel
    /// validates it beforehand.
    /// </summary>
    protected virtual string getSessionKey(string siteName, string moduleKey)
    {
        return "order_" + siteName + "_" + moduleKey.FormatAsClassname();
    }

    /// <summary>
    /// Returns the stored OrderConfig for the site and module. If none exists, it creates one with
    /// empty delivery and payment lists. Only when the legacy order.xml file is present does it
    /// fill those lists and call Save. Otherwise the new config is returned without Save being
    /// called here.
    /// </summary>
    public virtual OrderConfig GetConfig(string siteName, string moduleKey)
    {
        OrderConfig cfg = new OrderConfig { SiteName = siteName, ModuleKey = moduleKey };
        OrderConfig cfgActual = cfg.AsActual(false);

        if (cfgActual == null)
        {
            cfgActual = cfg.AsActualOrCreate();
            cfgActual.Deliveries = new List<OrderDelivery>();
            cfgActual.Payments = new List<OrderPayment>();
            string cfgFileName = Environment.Current.MapDataPath("/Cms_Data/config/order.xml");

            if (System.IO.File.Exists(cfgFileName))
            {
                // import starej konfigurace
                XmlDocument doc = new XmlDocument();
                doc.Load(cfgFileName);

                // Each Payment element needs a numeric Id, and int.Parse throws when Id is missing
                // or malformed. A missing or unparsable BasePrice becomes a null price. A missing
                // Allowed defaults to true, but a present non-boolean value throws.
                foreach (XmlNode item in doc.SelectNodes("descendant::Payment"))
                {
                    cfgActual.Payments.Add(new OrderPayment
                    {
                        Id = int.Parse(item.Attributes["Id"].Value),
                        Title = item.Attributes["Title"]?.Value,
                        Description = item.Attributes["Description"]?.Value,
                        Price = decimal.TryParse(item.Attributes["BasePrice"]?.Value, out decimal priceVal) ? priceVal : null,
                        Allowed = bool.Parse(item.Attributes["Allowed"]?.Value ?? "true")
                    });
                }

                // Delivery elements follow the same rules as payments, with an extra optional
                // ZeroPriceLimit parsed the same way. Their direct DeliveryPayment children become
                // per-delivery payment entries.
                foreach (XmlNode item in doc.SelectNodes("descendant::Delivery"))
                {
                    OrderDelivery delivery = new OrderDelivery
                    {
                        Id = int.Parse(item.Attributes["Id"].Value),
                        Title = item.Attributes["Title"]?.Value,
                        Description = item.Attributes["Description"]?.Value,
                        Price = decimal.TryParse(item.Attributes["BasePrice"]?.Value, out decimal priceVal) ? priceVal : null,
                        ZeroPriceLimit = decimal.TryParse(item.Attributes["ZeroPriceLimit"]?.Value, out priceVal) ? priceVal : null,
                        Allowed = bool.Parse(item.Attributes["Allowed"]?.Value ?? "true"),
                        Payments = new List<OrderDeliveryPayment>()
                    };

                    // The delivery is added before its Payments list is filled; the list is the
                    // same object, so entries added below still end up in the config.
                    cfgActual.Deliveries.Add(delivery);

                    // Payment is required and must be an integer; Price may be missing or invalid
                    // and then becomes null.
                    foreach (XmlNode include in item.SelectNodes("DeliveryPayment"))
                    {
                        delivery.Payments.Add(new OrderDeliveryPayment
                        {
                            PaymentId = int.Parse(include.Attributes["Payment"].Value),
                            Price = decimal.TryParse(include.Attributes["Price"]?.Value, out priceVal) ? priceVal : null
                        });
                    }
                }

                // Persists the imported config, so the next call finds it through AsActual and
                // skips the import.
                cfgActual.Save();
            }
        }

        return cfgActual;
    }

    /// <summary>
    /// Resolves the model from the service container, so a registered IOrderModel subtype is used.
    /// A null moduleKey falls back to the default module key. GetOrderModel passes page 1 and the
    /// post-save reset passes page 0.
    /// </summary>
    public IOrderModel CreateOrderModel(string siteName, string moduleKey, int currentPage)
    {
        IOrderModel model = Environment.GetService<IOrderModel>();
        model.SiteName = siteName;
        model.ModuleKey = moduleKey ?? ElvavexShopHelpers.DefaultModuleKey;
        model.CurrentPage = currentPage;

        return model;
    }

    /// <summary>
    /// Both keys must be non-empty. The session key is locked for the whole read-modify-store
    /// sequence, so concurrent calls for the same site and module run one at a time. initNewModel
    /// runs only for a freshly created model.
    /// </summary>
    public virtual async Task<T> GetOrderModel<T>(string siteName, string moduleKey, bool createNewIfNotExist = true, Func<T, Task<T>> initNewModel = null) where T : class, IOrderModel
    {
        if (string.IsNullOrEmpty(moduleKey))
            throw new ArgumentNullException(nameof(moduleKey));
        if (string.IsNullOrEmpty(siteName))
            throw new ArgumentNullException(nameof(siteName));

        var sessionKey = getSessionKey(siteName, moduleKey);
        // Locks with no cancellation token. The finally block below releases the lock on every
        // path, including exceptions.
        await stateManager.LockKeyAsync(sessionKey, default);

        try
        {
            T order = await stateManager.GetSessionAsync<T>(sessionKey);
            bool storeModel = false;
            if (order == null && createNewIfNotExist)
            {
                // The cast throws InvalidCastException when the container's IOrderModel is not a
                // T.
                order = (T)CreateOrderModel(siteName, moduleKey, 1);
                if (initNewModel != null) order = await initNewModel(order);
                storeModel = true;
            }

            // Basket data is attached only while Initialized is false, so this block runs once per
            // stored model until the flag is reset.
            if (order != null && !order.Initialized)
            {
                var basketConfig = new BasketConfig { SiteName = siteName, ModuleKey = moduleKey }.AsActual(false);
                // If the module has no basket config of its own, the default module's basket
                // config is used.
                if (basketConfig == null) basketConfig = new BasketConfig { SiteName = siteName, ModuleKey = ElvavexShopHelpers.DefaultModuleKey }.AsActual(false);

                // Product config is looked up under the basket config's ProductsModuleKey, which
                // is null when both basket lookups failed.
                var productConfig = new ProductConfig { SiteName = siteName, ModuleKey = basketConfig?.ProductsModuleKey }.AsActual(false);
                // The basket is fetched by the basket config's module key, or by the requested key
                // when no basket config was found.
                var basket = await basketService.GetBasketAsync(basketConfig?.ModuleKey ?? moduleKey);
                order.BasketModel = new BasketModel
                {
                    Config = basketConfig,
                    Basket = basket,
                    ProductConfig = productConfig,
                    Site = new Site(siteName).AsActual()
                };

                order.Initialized = true;
                storeModel = true;
            }

            if (order != null)
            {
                order.SiteName = siteName; // diky full-cacheovani, je nutne aktualizovat vzdy pri load
                // User data is refreshed on every load, so logging in or out between requests
                // changes User and MemberUUID on the next read.
                order.User = membershipService?.GetLoggedUser(siteName ?? "base");
                order.MemberUUID = order.User?.UserName;

                // For a logged-in user, the account email replaces any typed email and counts as
                // validated. The address full name is also overwritten from the account.
                if (order.User != null)
                {
                    order.Email = order.User.Email;
                    order.EmailValidated = true;
                    InitAddress(order);
                }
            }
            // The model is stored and an update event is published only when it was created or
            // initialized in this call. StoreOrderModel does not take the lock, so calling it
            // inside the locked section does not wait on itself.
            if (order != null && storeModel) await StoreOrderModel(order);

            return order;
        }
        finally
        {
            stateManager.UnlockKey(sessionKey);
        }
    }

    /// <summary>
    /// Inicialize adresy z useru
    /// </summary>
    public virtual void InitAddress<T>(T model) where T : class, IOrderModel
    {
        // Creates an empty Address when none exists and copies only the user's full name. Other
        // address fields keep their current values.
        if (model.User != null)
        {
            model.Address ??= new Address();
            model.Address.FullName = model.User.FullName;
        }
    }

    /// <summary>
    /// Zmeni stav objednavek najednou
    /// </summary>
    /// <param name="orders">Seznam objednavek</param>
    /// <param name="orderState">Stav objednavek</param>
    /// <param name="sendMails">Odesilat mail</param>
    public async Task ChangeOrderStatesAsync(IEnumerable<Order> orders, string orderState, bool sendMails = true)
    {
        // States are changed one order at a time. An exception stops the loop, and orders already
        // processed keep their new state.
        foreach (Order order in orders) await ChangeOrderStateAsync(order, orderState, sendMails);
    }

    /// <summary>
    /// Nastavuje novy stav objednavky
    /// </summary>
    /// <param name="order">Objednavka</param>
    /// <param name="orderState">Novy stav</param> 
    /// <param name="sendMails">Odesilat mail</param>
    public virtual async Task ChangeOrderStateAsync(Order order, string orderState, bool sendMails = true, Func<Order, Task<bool>> onBeforeSave = null)
    {
        if (order == null)
            throw new ArgumentNullException(nameof(order));

        // The config comes from the order's site, with an empty site treated as "base", and its
        // module key. The target state must be one of that config's OrderStates by exact name,
        // otherwise this throws before anything is saved.
        ShopConfig cfg = GetShopConfig(order);
        var oldState = order.OrderState;
        var newOrderState = cfg.OrderStates.FirstOrDefault(it => it.Name == orderState);
        if (newOrderState == null) throw new Exception($"Cannot find orderstate '{orderState}' in config '{cfg.UUID}', site '{cfg.SiteName}'");
        bool save = true;

        using (var ctx = RepositoryDbContext.Create(order.Repository))
        {           
            // Reloads the order by UUID with addresses and items, so the tracked entity is saved
            // and its Items are available for returning stock. The caller's object is replaced
            // from here on, including for the mails.
            order = ctx.Set<Order>()
                .Include(it=>it.Address)
                .Include(it=>it.DeliveryAddress)
                .Include(it=>it.Items)
                .FirstOrDefault(it => it.UUID == order.UUID);
            if (order == null) throw new Exception("Order not found.");

            order.OrderState = orderState;            
            // onBeforeSave can veto the change. When it returns false, nothing is saved, stock is
            // untouched and no mail is sent, although the reloaded entity already carries the new
            // state in memory.
            save = onBeforeSave == null || await onBeforeSave(order);

            if (save)
            {               
                ctx.Save(order);
                LogHelper.LogMessage<OrderService>(
                    this, 
                    LogLevel.Information, 
                    $"Changed order '{order.Number}' state from {oldState} to {orderState} with mail: {sendMails}"
                );

                // Stock is returned only when the target state asks for it and the shop lowers
                // stock at all. revert: true adds each item's Amount back onto its variant or
                // product.
                if (newOrderState.ReturnStoreAmount && shopOptions.StoreDecreaseType != ShopStoreDecreaseType.NoDecrease)
                {
                    foreach (OrderItem item in order.Items) updateStore(cfg, item, ctx, revert: true);
                }
            }
        }

        // Mail errors are logged and swallowed, so the state change already saved stays in place.
        try
        {
            // Mails are sent after the context is disposed, using the reloaded order and the
            // configured target state.
            if (save & sendMails) await sendOrderMailsAsync(order, newOrderState);
        }
        catch (Exception ex)
        {
            LogHelper.LogException<OrderService>(ex, $"Error sending mail for order '{order.Number}': {ex.Message}");
        }
    }

    /// <summary>
    /// Writes the model under the key built from its SiteName and ModuleKey, then publishes an
    /// OrderUpdateEvent unless publishEvents is false.
    /// </summary>
    public virtual async Task StoreOrderModel<T>(T model, bool publishEvents = true) where T : IOrderModel
    {
        var sessionKey = getSessionKey(model.SiteName, model.ModuleKey);
        await stateManager.SetSessionAsync(sessionKey, model);
        if (publishEvents) await eventAggregator.PublishAsync(new OrderUpdateEvent(model));
    }

    /// <summary>
    /// Publishes an update event for the model without writing it to session state.
    /// </summary>
    public virtual async Task PublishModel<T>(T model) where T : IOrderModel
    {
        await eventAggregator.PublishAsync(new OrderUpdateEvent(model));
    }

    /// <summary>
    /// Delivery price plus payment price, with a missing price counted as 0. Example: delivery 99
    /// and payment 30 give 129, and delivery 99 with no payment gives 99. With no delivery chosen,
    /// the result is 0 even when a payment is set.
    /// </summary>
    public virtual decimal GetDeliveryPrice(IOrderModel model)
    {
        return (model.CurrentDelivery == null) ? 0 :
            (model.CurrentPayment == null) ? model.CurrentDelivery.Price ?? 0 : (model.CurrentDelivery.Price ?? 0) + (model.CurrentPayment.Price ?? 0);
    }

    /// <summary>
    /// Example: delivery and payment totalling 129 plus a basket PriceWithVat of 1000 give 1129. A
    /// missing basket counts as 0.
    /// </summary>
    public virtual decimal GetTotalPrice(IOrderModel model) => GetDeliveryPrice(model) + (model.BasketModel?.Basket?.PriceWithVat ?? 0);

    /// <summary>
    /// Vraci nazev koncoveho adresare pro objednavky
    /// </summary>
    /// <param name="cfg">Konfigurace pro eshop objednavek.</param>
    /// <param name="subfolder">Podadresar za orderstates</param>
    /// <returns>Nazev koncoveho adresare</returns>
    public virtual string GetFolderName(ShopConfig cfg, string subfolder = "")
    {
        // Example: with ModuleKey "shop", subfolder "Items" gives "Orders~shop~Items" and "~Items"
        // gives the same. An empty subfolder gives "Orders~shop".
        string folder = $"Orders~{cfg.ModuleKey}";

        if (!string.IsNullOrEmpty(subfolder))
        {
            if (subfolder.StartsWith("~")) folder += subfolder; else
                folder += $"~{subfolder}";
        }

        return folder;
    }

    /// <summary>
    /// Zalozi novou objednavku
    /// </summary>
    /// <param name="model">Model objednavky.</param>
    /// <param name="optionsConfigure">Uprava nastaveni pro novou objednavku.</param>
    /// <returns>Objednavka.</returns>
    public virtual async Task<Order> SaveNewOrder(
        IOrderModel model,
        Action<NewOrderOptions> optionsConfigure = null
    )
    {
        // Requires a non-empty SiteName and an existing shop config for the model's module.
        // Returns null without writing anything when stock is insufficient. Otherwise it saves
        // everything in one transaction and returns the order.
        LogHelper.Debug<OrderService>(this, "Saving new order.");

        if (string.IsNullOrEmpty(model.SiteName))
            throw new ArgumentNullException(nameof(model.SiteName));

        ShopConfig cfg = ShopService.GetConfig(model.SiteName, model.ModuleKey);
        if (cfg == null)
            throw new Exception("Nenalezen konfig pro eshop c modulekey: '" + model.ModuleKey + "'");

        // vychozi nastaveni opts
        NewOrderOptions opts = new NewOrderOptions
        {
            Currency = await frontCurrencyService.GetFrontCurrency(model.SiteName),
            Config = cfg,
            Repo = new Repository(model.RepositoryName ?? cfg.RepositoryName ?? "base").AsActual()
        };            

        // The callback may replace Config and set the callbacks and flags. Currency and Repo have
        // internal setters, so only code in the same assembly can change them. The values are read
        // back from opts below, so any replacement takes effect.
        if (optionsConfigure != null)
            optionsConfigure(opts);

        // rozparsovani z opts
        cfg = opts.Config;
        Repository repo = opts.Repo;
        FrontCurrency currency = opts.Currency;

        // najde kosik
        Basket basket = model.BasketModel?.Basket ?? await basketService.GetBasketAsync(model.ModuleKey);

        // On a failed stock check, the model gets the basket URL and a user message, and null is
        // returned before any transaction starts.
        if (!basketService.CheckStore(basket))
        {
            model.RedirectUrl = cfg.BasketUrl;
            model.MessageAfterSave = "Některé zboží není skladem. Zkontrolujte prosím košík.";
            return null;
        }

        // Discounts are applied to the basket before its prices are copied onto the order.
        if (shopOptions.AllowDiscount)
            discountService.UpdateBasket(basket);

        Order order = Environment.GetService<Order>();
        // An order already present on the model is kept there; the entity saved below is always
        // the newly resolved one.
        model.Order ??= order;

        using (RepositoryDbContext ctx = RepositoryDbContext.Create(repo.Name))
        {
            // Everything written through ctx up to Commit belongs to this transaction, including
            // both callbacks and the discount acceptance.
            var t = ctx.Database.BeginTransaction();

            try
            {
                // ulozeni do db
                order.Repository = repo.Name;
                order.FolderName = GetFolderName(cfg);
                order.ModuleKey = cfg.ModuleKey;
                order.Date = DateTime.Now;
                order.Email = model.Email;
                order.Description = model.Note;
                order.IC = model.IC;
                order.DIC = model.DIC;
                order.DiscountCodes = basket.DiscountCodes?.Replace(";", ", ");

                order.ConfigUUID = cfg.UUID;
                order.OrderSite = model.SiteName;

                if (string.IsNullOrEmpty(order.Currency)) order.Currency = currency.Currency;

                order.RegistrationConfirm = model.RegisterUser;
                // Runs only when the customer asked to register; RegistrationConfirm records that
                // choice on the order.
                if (model.RegisterUser) registerUser(model);

                if (!string.IsNullOrEmpty(model.MemberUUID)) order.MemberUUID = model.MemberUUID;
                // The state is set only when still empty. It uses the config's InitialState when
                // non-empty, otherwise the first configured state's name.
                if (string.IsNullOrEmpty(order.OrderState))
                    order.OrderState = cfg.InitialState.NullOrEmpty(null) ?? cfg.OrderStates.FirstOrDefault()?.Name;
                order.PayState = 10;
                order.DeliveryId = model.CurrentDeliveryId;
                order.PaymentId = model.CurrentPaymentId;
                order.DeliveryPlace = model.DeliveryPlace;
                // All order prices are converted to the front currency resolved at the start of
                // the call.
                order.DeliveryPrice = frontCurrencyService.GetFrontPrice(currency, GetDeliveryPrice(model));
                order.Price = frontCurrencyService.GetFrontPrice(currency, basket.Price);
                order.PriceWithVat = frontCurrencyService.GetFrontPrice(currency, basket.PriceWithVat);
                // Because ?? binds weaker than +, this is (PriceWithVat + DeliveryPrice) ??
                // PaymentPrice ?? 0. Example: 1000 + 129 gives 1129, and PaymentPrice or 0 is used
                // only when that sum is null.
                order.PriceTotal = order.PriceWithVat + order.DeliveryPrice ?? order.PaymentPrice ?? 0;

                // A number is generated only when none is set. The prefix and suffix are format
                // strings that receive the current time as argument 0, and OrderNumberLength sets
                // the sequence length.
                if (order.Number.IsNullOrEmpty(true))
                    order.Number = ctx.GetNextSequence<Order>(string.Format(cfg.OrderNumberPrefix, DateTime.Now), string.Format(cfg.OrderNumberSuffix, DateTime.Now), cfg.OrderNumberLength, o => o.Number);

                // The billing address is always saved, so model.Address must be set. A null
                // address fails inside the try block and rolls the transaction back.
                model.Address.FolderName = GetFolderName(cfg, "Addresses");
                ctx.Save(model.Address);
                order.AddressUUID = model.Address.UUID;

                // The delivery address is saved only when the customer chose to use one and it is
                // present.
                if (model.UseDeliveryAddress && model.DeliveryAddress != null)
                {
                    model.DeliveryAddress.FolderName = GetFolderName(cfg, "Addresses");
                    ctx.Save(model.DeliveryAddress);
                    order.DeliveryAddressUUID = model.DeliveryAddress.UUID;
                }

                // Runs after the addresses are saved but before the order row, so it can still
                // change the order through the model.
                if (opts.BeforeSaveAsync != null) await opts.BeforeSaveAsync(model, ctx);
                ctx.Save(order);

                // Items are saved after the order so each one can carry order.UUID. Stock is
                // lowered per item only in the DecreaseOnBuy mode.
                foreach (BasketItem item in basket.Items)
                {
                    addBasketItemToOrder(ctx, order, item, cfg, repo, currency, shopOptions.StoreDecreaseType == ShopStoreDecreaseType.DecreaseOnBuy);
                }
                if (opts.AfterSaveAsync != null) await opts.AfterSaveAsync(model, ctx);

                if (shopOptions.AllowDiscount)
                    discountService.AcceptOrder(ctx, order, basket);

                // Only reached when every step succeeded. Any exception above rolls back, is
                // logged, and is rethrown wrapped with the original as inner exception.
                t.Commit();
                t.Dispose();
            }
            catch (Exception ex)
            {
                t.Rollback();
                LogHelper.LogException<OrderService>(ex, "Chyba vytvoření objednávky: " + ex.Message);
                throw new Exception("Chyba vytvoření objednávky: " + ex.Message, ex);
            }
        }

        LogHelper.Debug<OrderService>(this, "Order saved.");
        // The redirect URL is built by formatting the order with the config's AfterSaveOrderUrl
        // pattern.
        model.RedirectUrl = order.ToString(cfg.AfterSaveOrderUrl);
        LogHelper.Debug<OrderService>(this, $"Order saved, redirectUrl: {model.RedirectUrl} resetBasket: {opts.ResetBasket} resetModel: {opts.ResetModel} sendEmail: {opts.SendOrderMails}");

        if (opts.ResetBasket) await basketService.ClearBasketAsync();
        // The passed model only has its addresses cleared in memory. A fresh model with page 0 is
        // written under the same session key, and its update event is published only when
        // PublishAfterRest is true.
        if (opts.ResetModel)
        {
            model.Address = new Address();
            model.DeliveryAddress = null;
            IOrderModel emptyModel = CreateOrderModel(model.SiteName, model.ModuleKey, 0);

            await StoreOrderModel(emptyModel, opts.PublishAfterRest);            
        }

        // Mails belong to the state whose name matches model.Order's state. Send failures are
        // logged only, and the saved order is still returned.
        if (opts.SendOrderMails)
        {
            try
            {
                OrderState orderState = cfg.OrderStates.FirstOrDefault(it => it.Name.ToString() == model.Order.OrderState);
                await sendOrderMailsAsync(order, orderState);
            }
            catch (Exception ex)
            {
                ex.LogException("Chyba zaslání mailů objednávky č. '" + order?.Number + "'");
            }
        }

        LogHelper.Debug<OrderService>(this, "Returning order number: " + (order?.Number ?? "!order is null!"));
        return order;
    }

    /// <summary>
    /// Prida novou polozku do objednavky
    /// </summary>
    /// <param name="ctx">Repository</param>
    /// <param name="order">Objednavka</param>
    /// <param name="item">Polozka v kosiku</param>
    /// <param name="cfg">Konfigurace pro eshop objednavek.</param>
    /// <param name="repo">Repository, do ktere se ma ulozit objednavka</param>
    /// <param name="currency">Mena.</param>
    protected virtual OrderItem addBasketItemToOrder(RepositoryDbContext ctx, Order order, BasketItem item, ShopConfig cfg, Repository repo, FrontCurrency currency, bool updateStoreAmount = true)
    {
        // Builds one order item from a basket item in the same context and transaction as the
        // order. Item prices are converted to the given currency.
        OrderItem obj = Environment.GetService<OrderItem>();
        obj.FolderName = GetFolderName(cfg, "Items");
        obj.OrderUUID = order.UUID;
        obj.ProductUUID = item.ProductUUID;
        obj.ProductVariantUUID = item.VariantUUID;
        obj.Amount = item.Count;
        obj.StoreAmount = item.StoreAmount;
        obj.BlockedAmount = 0;
        obj.Title = basketService.GetItemFullTitle(item);

        if (item.Product != null)
        {
            // The variant's code or EAN is used when the variant has a non-empty value; otherwise
            // the product's is used.
            obj.Code = item.ProductVariant != null && !string.IsNullOrEmpty(item.ProductVariant.Code) ? item.ProductVariant.Code : item.Product.Code;
            obj.CodeEan = item.ProductVariant != null && !string.IsNullOrEmpty(item.ProductVariant.CodeEan) ? item.ProductVariant.CodeEan : item.Product.CodeEan;
        }

        obj.ItemPrice = frontCurrencyService.GetFrontPrice(currency, item.ItemPrice);
        obj.ItemPriceWithVat = frontCurrencyService.GetFrontPrice(currency, item.ItemPriceWithVat);
        obj.PriceTotal = frontCurrencyService.GetFrontPrice(currency, item.PriceWithVat);
        obj.VatRate = item.VatRate;

        // Each basket attribute is copied onto the order item property with the same name. Any
        // attribute that cannot be set, for example because no such property exists, is skipped
        // silently.
        if (item.Attributes != null)
        {
            foreach (var attr in item.Attributes)
            {
                try
                {
                    ReflectionHelper.SetPropertyValue(obj, attr.Key, attr.Value);
                }
                catch { }
            }
        }

        // The item is saved before stock is adjusted, so stock changes follow the persisted
        // amount.
        ctx.Save(obj);

        if (updateStoreAmount)
            updateStore(cfg, obj, ctx);

        return obj;
    }

    /// <summary>
    /// Vezme mail konfigy, jak na detailu konkretni objednavky tak v detailu objednavky v konkretni konfiguraci
    /// </summary>
    /// <param name="siteName"></param>
    /// <param name="orderState"></param>
    /// <returns></returns>
    public IEnumerable<MailConfig> GetMailConfigs(string siteName, OrderState orderState)
    {
        // Each configured mail UUID is resolved within the given site, and UUIDs without a config
        // are dropped. A null list yields an empty sequence. The lookup runs lazily while the
        // caller iterates.
        return orderState.MailConfigsUUIDs?.Select(it => new MailConfig() { SiteName = siteName, UUID = it }.AsActual()).Where(it => it != null) ?? new MailConfig[0];
    }

    /// <summary>
    /// A null state sends nothing. Otherwise one message goes out per resolved mail config of the
    /// order's own site, with the order passed as both message arguments.
    /// </summary>
    protected virtual async Task sendOrderMailsAsync(Order order, OrderState orderState)
    {
        if (orderState != null)
        {
            IEnumerable<MailConfig> mailConfigs = GetMailConfigs(order.OrderSite, orderState);
            foreach (var mailcfg in mailConfigs)
                await messageService.SendMessage(mailcfg, order, order);
        }
    }

    /// <summary>
    /// Aktualizuje sklad.
    /// </summary>
    /// <param name="cfg">Konfigurace pro eshop objednavek.</param>
    /// <param name="obj">Polozka do objednavky.</param>
    private void updateStore(ShopConfig cfg, OrderItem obj, RepositoryDbContext ctx, bool revert = false)
    {
        // Updates the variant when the item has one, otherwise the product, and skips missing
        // entities. Example: stock 5 and item Amount 2 give 3 on a purchase and 7 on revert. A
        // purchase of 8 from stock 5 is clamped to 0.
        var revertValue = revert ? -1 : 1;

        if (!string.IsNullOrEmpty(obj.ProductVariantUUID))
        {
            ProductVariant variant = ctx.Set<ProductVariant>().FirstOrDefault(it => it.UUID == obj.ProductVariantUUID);
            {
                if (variant != null)
                {
                    variant.Amount = Math.Max(0, (variant.Amount ?? 0) - revertValue * (obj.Amount ?? 0));
                    ctx.Save(variant);
                }
            }
        }
        else
        {
            Product prod = ctx.Set<Product>().FirstOrDefault(it => it.UUID == obj.ProductUUID);
            {
                if (prod != null)
                {
                    prod.Amount = Math.Max(0, (prod.Amount ?? 0) - revertValue * (obj.Amount ?? 0));
                    ctx.Save(prod);
                }
            }
        }
    }

    #region Complete service functions
    public virtual ShopConfig GetShopConfig(string siteName, string moduleKey) => ShopService.GetConfig(siteName, moduleKey);
    public virtual ShopConfig GetShopConfig(Order order) => ShopService.GetConfig(GetSite(order), order.ModuleKey);
    /// <summary>
    /// An empty OrderSite maps to "base". A null order gives null.
    /// </summary>
    public string GetSite(Order order) => order?.OrderSite.NullOrEmpty("base");

    /// <summary>
    /// Returns an empty string for a valid address and a user-facing message otherwise. An empty or
    /// whitespace email is reported as required before any format check.
    /// </summary>
    public virtual async Task<string> ValidateEmail(IOrderModel model)
    {
        if (model.Email.IsNullOrEmpty(true)) return "E-mail je povinný údaj";
        EmailValidation validator = new EmailValidation(null, null);
        if (!await validator.Validate(null, model.Email)) return "Zadaný e-mail není platný";
        return string.Empty;
    }

    /// <summary>
    /// Returns an empty string for a null order and null when the order's PaymentId is not in the
    /// config. An order without a module key uses the default module. The config lookup may run the
    /// one-time XML import.
    /// </summary>
    public virtual string GetPaymentTitle(Order order)
    {
        if (order == null) return string.Empty;

        OrderConfig cfg = GetConfig(order.OrderSite, order.ModuleKey.NullOrEmpty(ElvavexShopHelpers.DefaultModuleKey));
        var payment = cfg.Payments.FirstOrDefault(it => it.Id == order.PaymentId);
        return payment?.Title;
    }

    /// <summary>
    /// Orders cannot be created through this generic state-service entry point; this always throws.
    /// </summary>
    public Task<bool> SaveNew(ContentBase content, IStateConfig stateConfig) => throw new NotImplementedException("Order cannot be save externally");

    /// <summary>
    /// Sends the mails of the given state for the order and always returns false. content and state
    /// must be an Order and an OrderState, or the casts throw.
    /// </summary>
    public async Task<bool> SendEmails(ContentBase content, State state, string siteName)
    {
        // zaslat mail
        await sendOrderMailsAsync((Order)content, (OrderState)state);
        return false;
    }

    /// <summary>
    /// Delegates to ChangeOrderStateAsync by state name and always returns false.
    /// </summary>
    public async Task<bool> ChangeState(ContentBase content, State newState, string siteName, bool sendMails, bool saveTarget)
    {
        await ChangeOrderStateAsync((Order)content, newState.Name, sendMails);
        return false;
    }
    #endregion Complete service functions

    /// <summary>
    /// Returns 0 when compareTo equals "Order"; other keys sort relative to that literal.
    /// </summary>
    public virtual int CompareKey(string compareTo) => "Order".CompareTo(compareTo);

    /// <summary>
    /// Nastavuje novy stav objednavky pro platby
    /// <para><i>Pouze pro svaz plug</i><para/>
    /// </summary>
    /// <param name="order">Objednavka</param>
    /// <param name="orderState">Novy stav</param> 
    /// <param name="sendMails">Odesilat mail</param>
    Task IPayOrderService.ChangePayOrderStateAsync(IPayOrder order, string orderState, bool sendMails, Func<IPayOrder, Task<bool>> onBeforeSave) => ChangeOrderStateAsync((Order)order, orderState, sendMails, onBeforeSave);

    /// <summary>
    /// Nastaveni parametru pro novou objednavku
    /// </summary>
    public class NewOrderOptions
    {
        /// <summary>
        /// Konfig s hodnotami pro objednavku
        /// </summary>
        public ShopConfig Config { get; set; }

        /// <summary>
        /// Zpetne volani vykonavane pred samotnym ulozenim modelu
        /// </summary>
        public Func<IOrderModel, RepositoryDbContext, Task> BeforeSaveAsync { get; set; } = null;

        /// <summary>
        /// Zpetne volani s moznosti akce po ulozeni modelu
        /// </summary>
        public Func<IOrderModel, RepositoryDbContext, Task> AfterSaveAsync { get; set; } = null;

        /// <summary>
        /// Flag zda vymazat aktualne vkladany kosik, nastaveny implicitne
        /// </summary>
        public bool ResetBasket { get; set; } = true;

        /// <summary>
        /// Flag zda vymazat aktualne vkladany model v ordermodelu, nastaveny implicitne
        /// </summary>
        public bool ResetModel { get; set; } = true;

        /// <summary>
        /// Flag zda ma byt publikovana udalost pro znovunacteni modelu po operaci
        /// Implicitne nastaveno na FALSE
        /// </summary>
        public bool PublishAfterRest { get; set; } = false;

        /// <summary>
        /// When true, SaveNewOrder sends the mails of the order's state after the commit.
        /// </summary>
        public bool SendOrderMails { get; set; } = true;

        /// <summary>
        /// Front currency used to convert all order and item prices; it defaults to the site's
        /// front currency.
        /// </summary>
        public FrontCurrency Currency { get; internal set; }
        /// <summary>
        /// Repository whose database context and transaction receive the new order.
        /// </summary>
        public Repository Repo { get; internal set; }
    }

}
