/*
 * Loads, prices, saves and clears per-module shopping baskets, kept in session, cookies or a
 * database as ShopOptions.BasketStorageType chooses. A per-module cookie holds the basket UUID,
 * and an in-memory cache keyed by UUID holds baskets this instance has already loaded or saved.
 * Most mutating methods end in UpdateBasketAsync, which recomputes item prices, applies discounts
 * when enabled, formats prices in the front currency, saves through StoreBasket and publishes a
 * BasketUpdateEvent. The service subscribes itself to the scoped event bus when constructed and
 * unsubscribes in Dispose. It forwards basket state changes as update events and, in session mode,
 * reloads cached baskets once state is loaded.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Shop.EventBus;
using Elvavex.Shop.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.State;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Elvavex.Shop.Services
{
    public class BasketService : IDisposable,
        EventAggregator.Blazor.IHandle<Elvavex.Web.EventBus.StateChangeEvent<Basket>>,
        EventAggregator.Blazor.IHandle<StateLoadedEvent>
    {
        public BasketService(
            Elvavex.Web.EventBus.IScopedEventBus eventAggregator,
            IStateManager stateManager,
            FrontCurrencyService frontCurrencyService,
            IOptions<ShopOptions> options,
            DiscountService discountService
            )
        {
            this.eventAggregator = eventAggregator;
            // Registers this instance for the StateChangeEvent and StateLoadedEvent handlers
            // below; Dispose undoes the registration.
            eventAggregator.Subscribe(this);
            this.stateManager = stateManager;
            this.frontCurrencyService = frontCurrencyService;
            Options = options.Value;
            DiscountService = discountService;
        }

        private Elvavex.Web.EventBus.IScopedEventBus eventAggregator;
        private IStateManager stateManager;
        private FrontCurrencyService frontCurrencyService;
        public DiscountService DiscountService { get; private set; }
        public ShopOptions Options { get; private set; }

        public static int BasketCookieDays = 30;

        /// <summary>
        /// Baskets keyed by basket UUID; in database mode a hit skips the database read, and in
        /// session mode the StateLoadedEvent handler replaces each entry with the session copy.
        /// </summary>
        protected Dictionary<string, Basket> cache = new Dictionary<string, Basket>();

        public virtual bool StateLoaded => stateManager.StateLoaded;

        /// <summary>
        /// When true, catalogue prices and SpecialItemPrice are taken as VAT-inclusive and getPrice
        /// derives the net amount from them; overriding it to false reverses the direction.
        /// </summary>
        protected virtual bool usePriceWithVat => true;

        /// <summary>
        /// Cookie holding only the basket UUID for a module; every storage mode writes it, and a
        /// null key falls back to the default module key.
        /// </summary>
        protected virtual string getCookieKey(string moduleKey) => "basket_" + (moduleKey ?? ElvavexShopHelpers.DefaultModuleKey);

        /// <summary>
        /// Key of the stored basket data itself in session or cookie mode, separate from the UUID
        /// cookie.
        /// </summary>
        protected virtual string getStorageKey(string moduleKey) => "basketData_" + (moduleKey ?? ElvavexShopHelpers.DefaultModuleKey);

        /// <summary>
        /// Reads the UUID cookie, loads the stored basket for the configured storage type, drops
        /// items whose product or variant no longer resolves, creates a new basket when asked, and
        /// passes any basket through UpdateBasketAsync, which also saves it. With
        /// createNewIfNotExist false the result can be null.
        /// </summary>
        public virtual async Task<Basket> GetBasketAsync(string moduleKey = null, bool createNewIfNotExist = true)
        {
            // An empty string is treated like null, so the "" defaults of GetBasketCount and the
            // other helpers reach the default module.
            if (string.IsNullOrEmpty(moduleKey)) moduleKey = ElvavexShopHelpers.DefaultModuleKey;
            // Only the database branch uses this UUID; session and cookie modes read the basket
            // data directly.
            var basketUUID = await stateManager.GetCookieAsync(getCookieKey(moduleKey), "");
            Basket basket = null;
            switch (Options.BasketStorageType)
            {
                case StateStorageType.Session:
                    basket = await stateManager.GetSessionAsync(getStorageKey(moduleKey), default(Basket));
                    break;
                case StateStorageType.Cookies:
                    basket = await stateManager.GetCookieAsync(getStorageKey(moduleKey), default(Basket));
                    break;
                case StateStorageType.Database:
                    if (!string.IsNullOrEmpty(basketUUID))
                    {
                        // A cache hit avoids the database; a miss reads the basket with its items,
                        // products and variants.
                        basket = cache.GetValue<Basket>(basketUUID, null);
                        if (basket == null)
                        {
                            using (var ctx = RepositoryDbContext.Create(string.IsNullOrEmpty(basket?.Repository) ? "base" : basket.Repository))
                            {
                                basket = getBasketFromDb(basketUUID, ctx);
                            }
                        }
                    }
                    break;
                default: throw new NotImplementedException("Basket storage type '" + Options.BasketStorageType + "' is not implemented");
            }

            if (basket != null)
            {
                // Iterates a copy because items are removed from basket.Items inside the loop.
                foreach (var item in basket.Items.ToArray())
                {
                    if (item.Product != null)
                    {
                        // AsActual re-reads the product; a null result means it is gone, so the
                        // line is dropped from the basket.
                        item.Product = item.Product.AsActual(false);
                        if (item.Product == null) basket.Items.Remove(item);
                    }
                    if (item.ProductVariant != null)
                    {
                        item.ProductVariant = item.ProductVariant.AsActual(false);
                        if (item.ProductVariant == null) basket.Items.Remove(item);
                    }
                }
                // Baskets read from session or cookies are cached too, not only database ones.
                cache.SetValue(basket.UUID, basket);
            }

            if (basket == null && createNewIfNotExist)
            {
                basket = createBasket(moduleKey);
                cache.SetValue(basket.UUID, basket);
            }
            if (basket != null)
            {
                // Recomputes prices and saves, so even a plain read stores the basket and rewrites
                // the UUID cookie.
                basket = await UpdateBasketAsync(basket);
            }
            return basket;
        }

        /// <summary>
        /// Reads one basket by UUID without change tracking, including each item's product and
        /// variant, and applies NotDummy to the result with the Items selector.
        /// </summary>
        private Basket getBasketFromDb(string basketUUID, RepositoryDbContext ctx) =>
            ctx.Set<Basket>().Include(it => it.Items).ThenInclude(it => it.Product).Include(it => it.Items).ThenInclude(it => it.ProductVariant).Where(it => it.UUID == basketUUID).AsNoTracking().FirstOrDefault().NotDummy(x => x.Items);

        private static Basket createBasket(string moduleKey)
        {
            // The new basket is resolved from the service environment; Items is initialised only
            // if the resolved instance left it null.
            var b = Environment.GetService<Basket>(null, false);
            b.BasketKey = moduleKey;
            if (b.Items == null) b.Items = [];
            return b;
        }

        public Basket CreateEmpty(string modulekey = null) => createBasket(modulekey ?? ElvavexShopHelpers.DefaultModuleKey);

        /// <summary>
        /// Saves the basket for the configured storage type and always points the module's UUID
        /// cookie at it. In database mode it returns a fresh copy reloaded from the database,
        /// otherwise the same instance; beforeStore runs only in database mode, on the context
        /// before saving.
        /// </summary>
        public virtual async Task<Basket> StoreBasket(Basket basket, Action<RepositoryDbContext> beforeStore = null)
        {
            await stateManager.SetCookieAsync(getCookieKey(basket.BasketKey), basket.UUID);
            switch (Options.BasketStorageType)
            {
                case StateStorageType.Session:
                    await stateManager.SetSessionAsync(getStorageKey(basket.BasketKey), basket);
                    break;
                case StateStorageType.Cookies:
                    await stateManager.SetCookieAsync(getStorageKey(basket.BasketKey), basket);
                    break;
                case StateStorageType.Database:
                    using (var ctx = RepositoryDbContext.Create(string.IsNullOrEmpty(basket.Repository) ? "base" : basket.Repository))
                    {
                        foreach (var item in basket.Items)
                        {
                            // Product and variant references are cleared so the context does not
                            // take those entities into the save; the reload below brings them
                            // back.
                            item.Product = null;
                            item.ProductVariant = null;
                            // Items flagged IsDummy are marked Added so they are inserted rather
                            // than updated when the basket graph is saved.
                            if (item.IsDummy) ctx.Entry(item).State = EntityState.Added;
                        }

                        beforeStore?.Invoke(ctx);
                        // A basket flagged IsDummy is inserted; any other is updated together with
                        // its items.
                        if (basket.IsDummy) ctx.Add(basket); else ctx.Update(basket);
                        ctx.SaveChanges();
                        // The reload yields a new untracked instance with products and variants
                        // included, and that instance replaces the cached one below.
                        basket = getBasketFromDb(basket.UUID, ctx);
                    }
                    break;
                default: throw new NotImplementedException("Basket storage type '" + Options.BasketStorageType + "' is not implemented");
            }
            cache.SetValue(basket.UUID, basket);
            return basket;
        }

        /// <summary>
        /// Never creates a basket; returns 0 when none exists for the module.
        /// </summary>
        public virtual async Task<decimal> GetBasketCount(string moduleKey = "")
        {
            var basket = await GetBasketAsync(moduleKey, false);
            return basket?.Count ?? 0;
        }

        public virtual async Task<decimal> GetBasketPrice(string moduleKey = "")
        {
            // VAT-inclusive total of the existing basket, or 0 when there is none.
            var basket = await GetBasketAsync(moduleKey, false);
            return basket?.PriceWithVat ?? 0;
        }

        /// <summary>
        /// Empties the module's basket, drops it from the cache, blanks the UUID cookie and deletes
        /// the stored copy; does nothing when no basket exists.
        /// </summary>
        public virtual async Task ClearBasketAsync(string moduleKey = "")
        {
            var basket = await GetBasketAsync(moduleKey, false);
            if (basket != null)
            {
                basket.Items.Clear();
                cache.Remove(basket.UUID);
                await stateManager.SetCookieAsync(getCookieKey(basket.BasketKey), "");
                switch (Options.BasketStorageType)
                {
                    case StateStorageType.Session:
                        await stateManager.SetSessionAsync(getStorageKey(basket.BasketKey), (Basket)null);
                        break;
                    case StateStorageType.Cookies:
                        await stateManager.SetCookieAsync(getStorageKey(basket.BasketKey), (Basket)null);
                        break;
                    case StateStorageType.Database:
                        using (var ctx = RepositoryDbContext.Create(string.IsNullOrEmpty(basket.Repository) ? "base" : basket.Repository))
                        {
                            // A tracked copy with its items is loaded so the item rows can be
                            // deleted along with the basket row.
                            var b = ctx.Set<Basket>().Include(it => it.Items).FirstOrDefault(it => it.UUID == basket.UUID);
                            if (b != null)
                            {
                                ctx.Set<BasketItem>().RemoveRange(b.Items);
                                ctx.Set<Basket>().Remove(b);
                                ctx.SaveChanges();
                            }
                        }
                        break;
                    default: throw new NotImplementedException("Basket storage type '" + Options.BasketStorageType + "' is not implemented");
                }
            }

        }

        /// <summary>
        /// Adds count units of a product, merging into the first line that matches the product and,
        /// when given, the variant UUID and variant text. The product is re-read by UUID and an
        /// unknown one throws; in BuyOnlyInStock mode the combined quantity is checked against the
        /// variant's Amount, else the product's. E.g. an existing line of 2 plus count 3 needs an
        /// amount of at least 5. The basket is then updated and saved and a BasketAddEvent
        /// published.
        /// </summary>
        public virtual async Task<BasketItem> AddToBasketAsync(Basket basket, string productUUID, decimal count, string variantUUID = "", string variant = "")
        {
            // An empty variantUUID or variant adds no filter, so the first line of that product
            // matches whatever its variant.
            var items = basket.Items.Where(it => it.ProductUUID == productUUID);
            if (!string.IsNullOrEmpty(variantUUID)) items = items.Where(it => it.VariantUUID == variantUUID);
            if (!string.IsNullOrEmpty(variant)) items = items.Where(it => it.Variant == variant);
            var product = new Product { Repository = basket.Repository, UUID = productUUID }.AsActual(false);
            if (product == null) throw new Exception("Produkt nebyl nalezen.");
            var productVariant = string.IsNullOrEmpty(variantUUID) ? null : new ProductVariant { Repository = basket.Repository, UUID = variantUUID }.AsActual(false);
            var item = items.FirstOrDefault();
            switch (Options.StoreBuyType)
            {
                case ShopStoreBuyType.BuyOnlyInStock:
                    var allCount = (item?.Count ?? 0) + count;
                    if (allCount > (productVariant?.Amount ?? product.Amount ?? -1)) throw new Exception("Pro objednání není dostatečný počet na skladě.");
                    break;
            }
            if (item == null)
            {
                item = Environment.GetService<BasketItem>(null, false);
                item.Basket = basket;
                item.ProductUUID = productUUID;
                item.VariantUUID = variantUUID;
                item.Count = count;
                item.Variant = variant;
                item.Product = product;
                item.ProductVariant = productVariant;
                basket.Items.Add(item);
            }
            else
            {
                item.Count += count;
            }
            basket = await UpdateBasketAsync(basket);
            await eventAggregator.PublishAsync(new BasketAddEvent(basket, product, productVariant, count));
            // StoreBasket may return a reloaded basket in database mode, so the line is looked up
            // there by UUID, falling back to the local item.
            return basket.Items.FirstOrDefault(it => it.UUID == item.UUID) ?? item;
        }

        public static bool VariantTitleIsFullTitle = false;

        /// <summary>
        /// A stored Title wins; otherwise the variant title and variant text are joined with ", "
        /// and appended in brackets. E.g. product "Shirt", variant title "Red", Variant "XL" gives
        /// "Shirt (Red, XL)", or just "Red, XL" when VariantTitleIsFullTitle is set.
        /// </summary>
        public virtual string GetItemFullTitle(BasketItem item)
        {
            if (!string.IsNullOrEmpty(item.Title)) return item.Title;
            string vt = "";
            if (item.ProductVariant != null) vt += item.ProductVariant.Title;
            if (!string.IsNullOrEmpty(item.Variant)) vt += (string.IsNullOrEmpty(vt) ? "" : ", ") + item.Variant;
            string t = item.Product?.Title;
            if (VariantTitleIsFullTitle && !string.IsNullOrEmpty(vt))
                t = vt;
            else
                t = string.IsNullOrEmpty(vt) ? t : $"{t} ({vt})";
            // The built title is written back, so later calls return it without rebuilding.
            item.Title = t;
            return t;
        }

        /// <summary>
        /// Removes the line with the given UUID, then saves with a callback that marks that item
        /// deleted in the context, because saving the detached basket without it would not delete
        /// its row; UpdateBasketAsync then recomputes and saves again.
        /// </summary>
        public virtual async Task<Basket> RemoveItem(Basket basket, string uuid)
        {
            var item = basket.Items.FirstOrDefault(it => it.UUID == uuid);
            basket.Items.Remove(item);
            basket = await StoreBasket(basket, ctx => ctx.Remove(item));
            return await UpdateBasketAsync(basket);
        }

        /// <summary>
        /// In BuyOnlyInStock mode the new quantity is checked against the line's StoreAmount before
        /// anything changes; then the count and optionally the variant are set and the basket is
        /// recomputed and saved.
        /// </summary>
        public virtual Task<Basket> ChangeItem(Basket basket, string uuid, decimal count, string variantUUID = "")
        {
            var item = basket.Items.FirstOrDefault(it => it.UUID == uuid);
            switch (Options.StoreBuyType)
            {
                case ShopStoreBuyType.BuyOnlyInStock:
                    if (count > item.StoreAmount) throw new Exception("Pro objednání není dostatečný počet na skladě.");
                    break;
            }
            item.Count = count;
            // The variant changes only for a non-empty UUID that differs from the current one, and
            // the new variant is re-read from the basket's repository.
            if (!string.IsNullOrEmpty(variantUUID) && variantUUID != item.VariantUUID)
            {
                item.VariantUUID = variantUUID;
                item.ProductVariant = new ProductVariant { Repository = basket.Repository, UUID = variantUUID }.AsActual(false);
                // The price kept for discounts was the old variant's.
                item.ItemPriceBeforeDiscount = item.ItemPriceWithVatBeforeDiscount = null;
            }
            return UpdateBasketAsync(basket);
        }

        /// <summary>
        /// Converts between gross and net with vatRate as a fraction. E.g. with usePriceWithVat
        /// true, price 121 and vatRate 0.21: withVat returns 121, otherwise 121 / 1.21 = 100.
        /// </summary>
        protected virtual decimal getPrice(decimal price, bool withVat, decimal vatRate) =>
            withVat ? (usePriceWithVat ? price : price * (1 + vatRate))
            : (usePriceWithVat ? price / (1 + vatRate) : price);

        /// <summary>
        /// SpecialItemPrice wins when set; otherwise the variant's price, else the product's, else
        /// 0, converted with the item's VatRate.
        /// </summary>
        public virtual decimal GetItemPrice(BasketItem item, bool withVat = false)
        {
            if (item.SpecialItemPrice.HasValue)
            {
                return getPrice(item.SpecialItemPrice.GetValueOrDefault(), withVat, item.VatRate);
            }
            else
            {
                decimal price = 0;
                if (item.ProductVariant != null)
                {
                    price = usePriceWithVat ? (item.ProductVariant.PriceWithVat ?? 0) : (item.ProductVariant.Price ?? 0);
                }
                else
                {
                    if (item.Product != null)
                    {
                        price = usePriceWithVat ? (item.Product.PriceWithVat ?? 0) : (item.Product.Price ?? 0);
                    }
                }
                return getPrice(price, withVat, item.VatRate);
            }
        }

        /// <summary>
        /// Central recalculation used by most mutating methods: fills a missing currency, refreshes
        /// unit prices and back-references, applies discounts when enabled, formats prices, saves
        /// and publishes BasketUpdateEvent. Callers must keep the returned basket, which in
        /// database mode is a reloaded copy.
        /// </summary>
        public virtual async Task<Basket> UpdateBasketAsync(Basket basket)
        {
            // ??= only fills a missing currency, so a basket keeps the currency it was first
            // priced in.
            basket.Currency ??= await frontCurrencyService.GetFrontCurrency(basket.SiteName ?? "base");
            foreach (var item in basket.Items)
            {
                if (item.Basket == null) item.Basket = basket;
                item.ItemPrice = GetItemPrice(item);
                item.ItemPriceWithVat = GetItemPrice(item, true);
            }
            // Runs after unit prices are set, so discounts work on the current prices.
            if (Options.AllowDiscount) DiscountService.UpdateBasket(basket);
            await FormatBasketPrices(basket);
            basket = await StoreBasket(basket);
            await eventAggregator.PublishAsync(new BasketUpdateEvent(basket));
            return basket;
        }

        /// <summary>
        /// A missing before-discount price is formatted as 0.
        /// </summary>
        private async Task FormatBasketPrices(Basket basket)
        {
            var currency = basket.Currency ?? (await frontCurrencyService.GetFrontCurrency(basket.SiteName ?? "base"));
            foreach (var item in basket.Items)
            {
                item.FormatedItemPrice = frontCurrencyService.FormatFrontPrice(currency, item.ItemPrice);
                item.FormatedItemPriceWithVat = frontCurrencyService.FormatFrontPrice(currency, item.ItemPriceWithVat);
                item.FormatedPrice = frontCurrencyService.FormatFrontPrice(currency, item.Price);
                item.FormatedPriceWithVat = frontCurrencyService.FormatFrontPrice(currency, item.PriceWithVat);
                item.FormatedItemPriceWithVatBeforeDiscount = frontCurrencyService.FormatFrontPrice(currency, item.ItemPriceWithVatBeforeDiscount.GetValueOrDefault());
            }
            basket.FormatedPrice = frontCurrencyService.FormatFrontPrice(currency, basket.Price);
            basket.FormatedPriceWithVat = frontCurrencyService.FormatFrontPrice(currency, basket.PriceWithVat);
            basket.FormatedNominalDiscount = frontCurrencyService.FormatFrontPrice(currency, basket.NominalDiscount);
        }

        public void Dispose()
        {
            eventAggregator.Unsubscribe(this);
        }

        /// <summary>
        /// Forwards a basket state change as BasketUpdateEvent without recalculating or saving it.
        /// </summary>
        public async Task HandleAsync(Elvavex.Web.EventBus.StateChangeEvent<Basket> message) => await eventAggregator.PublishAsync(new BasketUpdateEvent(message.Value));

        /// <summary>
        /// Only session storage reacts once state is loaded: each cached basket is replaced with
        /// the session copy for its module key and recalculated. Cookie and database modes do
        /// nothing here.
        /// </summary>
        public async Task HandleAsync(StateLoadedEvent message)
        {
            switch (Options.BasketStorageType)
            {
                case StateStorageType.Session:
                    // Iterates a snapshot because SetValue and UpdateBasketAsync write to the
                    // cache during the loop.
                    foreach (var kvp in cache.ToList())
                    {
                        var basket = await stateManager.GetSessionAsync(getStorageKey(kvp.Value.BasketKey), default(Basket));
                        if (basket != null)
                        {
                            cache.SetValue(kvp.Key, basket);
                            await UpdateBasketAsync(basket);
                            await eventAggregator.PublishAsync(new BasketUpdateEvent(basket));
                        }
                    }
                    break;
                case StateStorageType.Cookies:
                    break;
                case StateStorageType.Database: break;
                default: throw new NotImplementedException("Basket storage type '" + Options.BasketStorageType + "' is not implemented");
            }
        }

        /// <summary>
        /// In BuyOnlyInStock mode it re-reads products and variants, then requires every line's
        /// Count to be at most its StoreAmount; in any other mode it returns true without checking.
        /// </summary>
        public bool CheckStore(Basket basket)
        {
            switch (Options.StoreBuyType)
            {
                case ShopStoreBuyType.BuyOnlyInStock:
                    foreach (var item in basket.Items)
                    {
                        item.Product = item.Product.AsActual(false);
                        if (item.ProductVariant != null) item.ProductVariant = item.ProductVariant.AsActual(false);
                    }
                    return basket.Items.All(it => it.Count <= it.StoreAmount);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns DISCOUNT_NOT_ENABLED without touching the basket when discounts are off;
        /// otherwise returns the message from DiscountService.AddCode after recalculating and
        /// saving.
        /// </summary>
        public async Task<string> AddDiscountCode(Basket basket, string code)
        {
            if (!Options.AllowDiscount) return DiscountService.DISCOUNT_NOT_ENABLED;
            var msg = DiscountService.AddCode(basket, code);
            await UpdateBasketAsync(basket);
            return msg;
        }

        /// <summary>
        /// Unlike AddDiscountCode, this does not check AllowDiscount before removing the code and
        /// recalculating.
        /// </summary>
        public async Task RemoveDiscountCode(Basket basket, string code)
        {
            DiscountService.RemoveDiscountCode(basket, code, false);
            await UpdateBasketAsync(basket);
        }
    }
}
