/*
 * Shows the shopping basket as a Blazor component and lets the user change it. The basket is
 * loaded from BasketService during initialization, and the component then subscribes to the scoped
 * event bus for basket updates and state-loaded events. RenderComponent draws the whole basket and
 * hands each line to an item renderer built from RenderItem. The count, remove, discount-code and
 * order actions call the service and then redraw. All of these paths share Model, whose Basket can
 * be null until a load, an event or checkEmptyBasket fills it. Dispose undoes the event-bus
 * subscription.
 */
using System;
using System.Threading.Tasks;
using EventAggregator.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Services;
using Elvavex.Shop.EventBus;
using Elvavex.Shop.Models;
using Elvavex.Web.Components;
using Elvavex.WebModules.Components;

namespace Elvavex.Shop.Components;

public class DevBasket : FrontComponentConfigBase<BasketConfig>, IHandle<BasketUpdateEvent>, IHandle<Elvavex.Web.Services.State.StateLoadedEvent>, IDevComponentContent<BasketModel>, IDevComponentContent
{
    /// <summary>
    /// Event bus for BasketUpdateEvent and StateLoadedEvent. The component subscribes at the end of
    /// OnInitializedAsync and unsubscribes in Dispose, so each subscription has a matching removal.
    /// </summary>
    [Inject]
    private Elvavex.Web.EventBus.IScopedEventBus eventBus { get; set; } = null;

    /// <summary>
    /// Every basket read and write goes through this service. Its Options.AllowDiscount flag also
    /// decides whether the discount parts of the markup are drawn at all.
    /// </summary>
    [Inject]
    /// <summary>
    /// instance nákupního košíku
    /// </summary>
    private BasketService basketService { get; set; } = null;

    /// <summary>
    /// Model, dle kterého jsou vykreslovány položky košíku
    /// </summary>
    public BasketModel Model { get; set; } = null!;


    /// <summary>
    /// Připraví data pro úpravy a zobrazení košíku.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The setup below runs inside the disposable scope returned by withoutRender. The single
        // explicit redraw comes only after that scope is closed.
        using (this.withoutRender())
        {
            // Model is created before the base initialization so it is never null in later
            // lifecycle methods. Config is copied into it only after the base call has run.
            Model = new BasketModel() { Site = site };
            await base.OnInitializedAsync();

            Model.Config = this.Config;
            // The service can return null here, and basketLoaded mirrors that. A null basket is
            // later replaced by an empty one in OnAfterRenderAsync or on StateLoadedEvent.
            Model.Basket = await this.basketService.GetBasketAsync(ModuleKey, false);
            basketLoaded = Model.Basket != null;
            // RenderItem uses this config to build product links. RenderComponent shows a "not
            // configured" message instead of the basket while it is null.
            Model.ProductConfig = PersistableHelper.AsActual(new ProductConfig() { SiteName = site.FullName, ModuleKey = Config.ProductsModuleKey }, false);

            // The subscription is made last, so update events can only be handled once Model,
            // Config and the first basket are in place.
            eventBus.Subscribe(this);
        }
        await this.InvokeAsync(StateHasChanged); //jen překreslit
    }

    ///<inheritdoc/>
    public override void Dispose()
    {
        // Unsubscribing first keeps the bus from calling HandleAsync on a component that is being
        // torn down.
        eventBus.Unsubscribe(this);
        base.Dispose();
    }

    /// <summary>
    /// Přídá slevový kód do košíku
    /// </summary>
    protected virtual async Task addCode()
    {
        try
        {
            // An empty input does nothing: no service call, no message and no redraw.
            if (!string.IsNullOrEmpty(discountCode))
            {
                string returnMessage = await basketService.AddDiscountCode(Model.Basket, discountCode);
                // An empty return message counts as success, and the standard acceptance text is
                // shown. Any other text from the service is shown as it is.
                if (string.IsNullOrEmpty(returnMessage)) returnMessage = "Slevový kód byl přijat a sleva byla aplikována.";
                await modalService.ShowMessageAsync(rawLabelString("Slevový kód"), rawLabelString(returnMessage), () => Task.FromResult(true));

                // The input is cleared only after the message call completes. If an exception
                // occurs, this line is skipped and the typed code stays in the box.
                discountCode = string.Empty;
                await this.InvokeAsync(StateHasChanged); //přenačtě se košík
            }
        }
        catch (Exception ex)
        {
            // Failures from the service or the message dialog are both caught here and shown as an
            // exception dialog.
            await modalService.ShowExceptionAsync(ex);
        }
    }

    /// <summary>
    /// Odebere slevový kód z košíku
    /// </summary>
    /// <param name="code"></param>
    public async Task RemoveDiscountCode(DiscountCode code)
    {
        // The code is removed by its Code string. Exceptions are not caught in this method.
        await basketService.RemoveDiscountCode(Model.Basket, code.Code);
        await modalService.ShowMessageAsync(rawLabelString("Slevový kód"), rawLabelString("Slevový kód byl odebrán."), () => Task.FromResult(true));
        await this.InvokeAsync(StateHasChanged); //changeItems
    }

    /// <summary>
    /// Změní počet kusů zadané košíkové položky.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="change">množství, o které se bude měnit počet kusů, může to být kladná i záporná hodnota</param>
    /// <param name="e">text pro změnu počtu kusů pokud je '', tak je není uvažováno -> pracuje se s <c>count+change</c></param>
    public virtual async Task ChangeCount(BasketItem item, int change, ChangeEventArgs e = null)
    {

        // There are two modes. The minus and plus buttons pass a change of -1 or +1 with no event
        // args. The count input passes 0 with the typed text, which is read as the new absolute
        // count and turned into a change. For example, with Count 3, typing "5" gives change 2 and
        // a new count of 5. Typing "0" gives change -3 and leads to removal. Typing "-2" gives
        // change -5 and returns without doing anything. Text that does not parse also returns
        // early, with no redraw.
        if (change == 0 && e != null)
        {
            string text = e.Value as string;
            if (!string.IsNullOrEmpty(text) && int.TryParse(text, out change))
            {
                // Count is cast to int before it is subtracted, so the change becomes relative to
                // the whole-number count.
                change -= (int)item.Count;
                if ((item.Count + change) < 0) return;
            }
            else return;
        }

        // A resulting count of zero or less goes through RemoveItem, which asks for confirmation.
        // Pressing minus at a count of 1 therefore opens a dialog instead of setting the count to
        // 0.
        if (item.Count + change <= 0) await RemoveItem(item);
        else
        {
            try
            {
                // The new count is sent as an absolute value, together with the item UUID and its
                // variant UUID.
                await basketService.ChangeItem(Model.Basket, item.UUID, item.Count + change, item.VariantUUID);
            }
            catch (Exception ex)
            {
                // A failed change shows the exception message in a dialog. The redraw below still
                // runs.
                await modalService.ShowMessageAsync("Chyba změny košíku.", ex.Message, () => Task.FromResult(true));
            }
        }
        await this.InvokeAsync(StateHasChanged); //changeItems
    }

    /// <summary>
    /// Odebere položku z košíku
    /// </summary>
    /// <param name="item"></param>
    public virtual async Task RemoveItem(BasketItem item)
    {
        // The dialog text includes the product title. A missing product gives an empty title
        // rather than an exception.
        await modalService.ShowConfirmAsync("Odebrání položky", "Opravdu chcete odebrat položku '" + item.Product?.Title + "' z košíku?", async (b) =>
        {
            // Only the Yes button removes the item. The callback returns true in every case.
            if (b == ModalButtonType.Yes)
            {
                // The service returns the updated basket, and it replaces Model.Basket before the
                // redraw.
                Model.Basket = await basketService.RemoveItem(Model.Basket, item.UUID);
                await this.InvokeAsync(StateHasChanged); //changeItems
            }
            return true;
        });
    }

    /// <summary>
    /// Vykreslí obsah komponenty
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The base RenderContent receives the current Model and the fragment from RenderComponent,
        // with null as its third argument.
        __builder.AddContent(0, this.RenderContent(Model, RenderComponent(), null));
    }

    /// <summary>
    /// Vykreslí jednu položku košíku
    /// </summary>
    public virtual RenderFragment<BasketItemModel> RenderItem()
    {
        // All values are taken from the BasketItemModel passed in, not from the component's Model.
        // The fragment therefore draws whatever basket model the caller wraps around the item.
        return (model) => (__builder2) =>
        {
            // This local site shadows the component's site member, so links use the site carried
            // by the passed model.
            var site = model.BasketModel.Site;
            var product = model.BasketItem.Product;
            var item = model.BasketItem;
            var productConfig = model.BasketModel.ProductConfig;

            // The numeric first arguments are render-tree sequence numbers. Blazor's diff uses
            // them to match frames between renders, so each call site keeps one fixed number, and
            // any added element needs a number not yet used in this fragment.
            __builder2.OpenElement(1, "div");
            __builder2.AddAttribute(2, "class", "basketItem ");
            // A line without a product renders only the empty basketItem wrapper.
            if (product != null)
            {
                __builder2.OpenElement(3, "div");
                __builder2.AddAttribute(4, "class", "kosik-produkt");

                // obrázek produktu
                __builder2.OpenElement(5, "div");
                __builder2.AddAttribute(6, "class", "kosik-item-left");
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "kosik-produkt-img");
                __builder2.OpenElement(9, "a");
                // The same product URL is used for the image link here and for the title link
                // below.
                __builder2.AddAttribute(10, "href", productConfig.GetUrl(product, site));
                // The image is requested at 400 by 400, and the product title is passed as its
                // text and title.
                __builder2.AddContent(11, ImageTagHelper.Create(product.Image, 400, 400, product.Title, product.Title, true).SetTitle(product.Title).Render());
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();

                // název, kód, ceny a sklad
                __builder2.OpenElement(12, "div");
                __builder2.AddAttribute(13, "class", "kosik-item-right");

                __builder2.OpenElement(14, "div");
                __builder2.AddAttribute(15, "class", "kosik-produkt-nazev");
                __builder2.OpenElement(16, "a");
                __builder2.AddAttribute(17, "href", productConfig.GetUrl(product, site));
                // The visible name comes from the service's GetItemFullTitle for the basket item,
                // not from product.Title.
                __builder2.AddContent(18, basketService.GetItemFullTitle(item));
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.OpenElement(19, "div");
                __builder2.AddAttribute(20, "class", "kosik-produkt-kod");
                if (!string.IsNullOrEmpty(product.Code))
                {
                    __builder2.OpenElement(21, "span");
                    __builder2.AddAttribute(22, "class", "kosik-kod");
                    __builder2.AddMarkupContent(23, "Kód produktu: ");
                    __builder2.AddContent(24, product.Code);
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();

                __builder2.OpenElement(25, "div");
                __builder2.AddAttribute(26, "class", "kosik-produkt-ceny");
                __builder2.OpenElement(27, "div");
                __builder2.AddAttribute(28, "class", "kosik-produkt-cena");
                __builder2.OpenElement(29, "span");
                __builder2.AddContent(30, item.FormatedItemPriceWithVat);
                __builder2.CloseElement();
                __builder2.AddContent(31, " / ks");
                __builder2.CloseElement();
                // The original price appears only when discounts are allowed and the price before
                // discount is higher than the current one. A null pre-discount price counts as 0
                // and never shows. For example, 500 before and 400 now shows the line.
                if (basketService.Options.AllowDiscount && (item.ItemPriceWithVatBeforeDiscount ?? 0) > item.ItemPriceWithVat)
                {
                    __builder2.OpenElement(32, "div");
                    __builder2.AddAttribute(33, "class", "kosik-produkt-cena-pred-slevou");
                    __builder2.OpenElement(34, "span");
                    __builder2.AddContent(35, LabelWithFormat("basket-ItemPriceWithVatBeforeDisckount", "Původní cena: {0} / ks", "front", item.FormatedItemPriceWithVatBeforeDiscount));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.AddMarkupContent(36, "<div class=\"cl\"></div>");
                __builder2.CloseElement();

                // Any StoreAmount of 0 or less counts as out of stock. It sets both the CSS class
                // and the label.
                bool inStock = item.StoreAmount > 0;
                __builder2.OpenElement(37, "div");
                __builder2.AddAttribute(38, "class", "kosik-produkt-sklad " + (inStock ? "in-stock" : "not-in-stock"));
                // The N0 format prints the amount without decimals and with the culture's group
                // separator.
                if (inStock) __builder2.AddContent(39, RawLabelWithFormat("basket-in-stock", "Skladem {0}ks", "front", true, item.StoreAmount.ToString("N0")));
                else __builder2.AddContent(40, Label("basket-not-in-stock", "NENÍ SKLADEM"));
                __builder2.CloseElement();

                __builder2.CloseElement();
                __builder2.AddMarkupContent(41, "<div class=\"cl\"></div>");

                // počet kusů, cena položky a odebrání
                __builder2.OpenElement(42, "div");
                __builder2.AddAttribute(43, "class", "kosik-item-bottom");

                __builder2.OpenElement(44, "div");
                __builder2.AddAttribute(45, "class", "basket-count kosik-pocet");
                __builder2.OpenElement(46, "div");
                __builder2.AddAttribute(47, "class", "input-group spinner");

                __builder2.OpenElement(48, "div");
                __builder2.AddAttribute(49, "class", "count-btn count-minus");
                __builder2.OpenElement(50, "a");
                __builder2.AddAttribute(51, "href", "javascript:void(0);");
                __builder2.AddAttribute(52, "class", "spin-down");
                __builder2.AddAttribute(53, "data-spin", "down");
                // Minus passes -1 with no event args, so at a count of 1 it leads to the removal
                // confirmation.
                __builder2.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => ChangeCount(item, -1, null)));
                __builder2.AddContent(55, "-");
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.OpenElement(56, "div");
                __builder2.AddAttribute(57, "class", "count-numb");
                __builder2.OpenElement(58, "input");
                __builder2.AddAttribute(59, "type", "text");
                __builder2.AddAttribute(60, "class", "pocet-ks form-control");
                __builder2.AddAttribute(61, "data-rule", "quantity");
                // The value is rewritten from item.Count on every render and is not two-way bound.
                // The typed text only reaches the code through the onchange handler.
                __builder2.AddAttribute(62, "value", (int)item.Count);
                // A change of 0 plus the change event args switches ChangeCount into
                // absolute-count mode.
                __builder2.AddAttribute(63, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => ChangeCount(item, 0, e)));
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.OpenElement(64, "div");
                __builder2.AddAttribute(65, "class", "count-btn count-plus");
                __builder2.OpenElement(66, "a");
                __builder2.AddAttribute(67, "href", "javascript:void(0);");
                __builder2.AddAttribute(68, "class", "spin-up");
                __builder2.AddAttribute(69, "data-spin", "up");
                __builder2.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => ChangeCount(item, 1, null)));
                __builder2.AddContent(71, "+");
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.AddMarkupContent(72, "<div class=\"cl\"></div>");
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.OpenElement(73, "div");
                __builder2.AddAttribute(74, "class", "basket-item-price");
                __builder2.OpenElement(75, "span");
                __builder2.AddContent(76, item.FormatedPriceWithVat);
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.OpenElement(77, "div");
                __builder2.AddAttribute(78, "class", "remove");
                __builder2.OpenElement(79, "button");
                // This button opens the same confirmation as lowering the count to zero.
                __builder2.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItem(item)));
                __builder2.AddContent(81, Label("basket-remove-product", "Odebrat produkt"));
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.AddMarkupContent(82, "<div class=\"cl\"></div>");
                __builder2.CloseElement();

                __builder2.AddMarkupContent(83, "<div class=\"cl\"></div>");
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
        };
    }

    /// <summary>
    /// Vykreslí košík
    /// </summary>
    public virtual RenderFragment<BasketModel> RenderComponent()
    {
        // The item renderer is built once for each RenderComponent call. It is given a delegate
        // that calls TemplateItemRender on an IDevComponentTemplateItem template, and it also
        // receives RenderItem().
        RenderFragment<BasketItemModel> itemRenderer = customRender<BasketItemModel, IDevComponentTemplateItem<BasketItemModel>>(
           (c, t) => t.TemplateItemRender(c),
           RenderItem());

        return (model) => (__builder2) =>
        {
            __builder2.OpenElement(100, "div");
            __builder2.AddAttribute(101, "class", "kosik-base");
            // The states are checked in order. A null basket shows the loading content, a missing
            // ProductConfig shows the "not configured" text, zero items shows the empty-basket
            // view, and anything else shows the full basket. ProductConfig is read from the
            // component's Model, not from the model parameter.
            if (model?.Basket == null)
            {
                __builder2.AddContent(102, base.ContentLoading("basket-loading"));
            }
            else if (Model.ProductConfig == null)
            {
                __builder2.AddMarkupContent(103, "<div class=\"kosik kosik-prazdny\">\r\n                        Nákupní košík není nakonfigurován\r\n                    </div>");
            }
            else if ((model.Basket?.Count ?? 0) == 0)
            {
                __builder2.OpenElement(104, "div");
                __builder2.AddAttribute(105, "class", "kosik kosik-prazdny");
                __builder2.OpenElement(106, "div");
                __builder2.AddAttribute(107, "class", "kosik-nadpis");
                __builder2.OpenElement(108, "h1");
                __builder2.AddContent(109, Label("basket-h1", "Nákupní košík"));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.OpenElement(110, "div");
                __builder2.AddAttribute(111, "class", "prazdny-txt");
                __builder2.AddContent(112, Label("basket-empty", "Nákupní košík je prázdný..."));
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.OpenElement(113, "div");
                __builder2.AddAttribute(114, "class", "tlacitka prazdny-kos");
                __builder2.OpenElement(115, "button");
                __builder2.AddAttribute(116, "type", "button");
                __builder2.AddAttribute(117, "class", "calc");
                // "Continue shopping" navigates to the site root through inline JavaScript, not
                // through NavigationManager.
                __builder2.AddAttribute(118, "onclick", "location.href='/'");
                __builder2.AddMarkupContent(119, "<span class=\"small-arrow-left\"></span>\r\n                            ");
                __builder2.AddContent(120, Label("basket-empty-continue", "Pokračovat v nákupu"));
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            else
            {
                __builder2.OpenElement(121, "div");
                __builder2.AddAttribute(122, "class", "kosik");
                __builder2.OpenElement(123, "div");
                __builder2.AddAttribute(124, "class", "kosik-nadpis");
                __builder2.OpenElement(125, "h1");
                __builder2.AddContent(126, Label("basket-h1", "Nákupní košík"));
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.OpenElement(127, "div");
                __builder2.AddAttribute(128, "class", "kosik-polozky");
                // Each line is wrapped with its parent model, so the item renderer or template can
                // reach Site and ProductConfig.
                foreach (var item in model.Basket.Items)
                {
                    __builder2.AddContent(129, itemRenderer(new BasketItemModel(model, item)));
                }
                __builder2.CloseElement();

                // The whole discount section, both the list of applied codes and the input, is
                // skipped when the service options disallow discounts.
                if (basketService.Options.AllowDiscount)
                {
                    __builder2.OpenElement(130, "div");
                    __builder2.AddAttribute(131, "class", "kosik-slevy");
                    __builder2.OpenElement(132, "h2");
                    __builder2.AddContent(133, Label("basket-kuponu-h2", "Zadání kuponu na slevu"));
                    __builder2.CloseElement();

                    __builder2.OpenElement(134, "div");
                    __builder2.AddAttribute(135, "class", "kody");
                    // Each applied code shows its text, an info line and its own remove button
                    // bound to that code.
                    foreach (var code in Model.Basket.DiscountCodeList)
                    {
                        __builder2.OpenElement(136, "div");
                        __builder2.AddAttribute(137, "class", "kod-slevy-box");
                        __builder2.OpenElement(138, "span");
                        __builder2.AddAttribute(139, "class", "sleva-kod-txt");
                        __builder2.AddMarkupContent(140, "\r\n                                          Zadaný kód: ");
                        __builder2.OpenElement(141, "span");
                        __builder2.AddAttribute(142, "class", "sleva-code");
                        __builder2.AddContent(143, code.Code);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(144, " / \r\n                                          ");
                        __builder2.OpenElement(145, "span");
                        __builder2.AddAttribute(146, "class", "sleva-info");
                        // The info string from DiscountService serves as the format, and the code
                        // object is its argument. The null label key is passed as it stands.
                        __builder2.AddContent(147, LabelWithFormat(null, basketService.DiscountService.GetInfoString(code), "front", code));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(148, "\r\n                                        ");
                        __builder2.OpenElement(149, "button");
                        __builder2.AddAttribute(150, "class", "rem-btn");
                        __builder2.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveDiscountCode(code)));
                        __builder2.AddContent(152, Label("basket-remove-discount", "Odebrat"));
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(153, "<div class=\"cl\"></div>");
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();

                    __builder2.OpenElement(154, "div");
                    __builder2.AddAttribute(155, "class", "add-code");
                    __builder2.OpenElement(156, "input");
                    __builder2.AddAttribute(157, "type", "text");
                    __builder2.AddAttribute(158, "placeholder", rawLabelString("basket-DiscountInputPlaceholder", "Kód"));
                    // These three calls together give two-way binding. The value is formatted from
                    // discountCode, the change binder writes the typed text back into it, and
                    // SetUpdatesAttributeName marks value as the attribute that this event
                    // updates.
                    __builder2.AddAttribute(159, "value", BindConverter.FormatValue(discountCode));
                    __builder2.AddAttribute(160, "onchange", EventCallback.Factory.CreateBinder(this, (string __value) => discountCode = __value, discountCode));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.OpenElement(161, "button");
                    __builder2.AddAttribute(162, "class", "fx");
                    // addCode reads discountCode, which the change binder fills when the input
                    // loses focus. In a browser that happens before the button's click.
                    __builder2.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => addCode()));
                    __builder2.AddContent(164, Label("basket-add-discount", "Použít kód"));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(165, "<div class=\"cl\"></div>");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }

                __builder2.OpenElement(166, "div");
                __builder2.AddAttribute(167, "id", "kosikRight");
                __builder2.OpenElement(168, "div");
                __builder2.AddAttribute(169, "class", "basket-overall");
                // The nominal discount row appears only for a positive amount.
                if (Model.Basket.NominalDiscount > 0)
                {
                    __builder2.OpenElement(170, "div");
                    __builder2.AddAttribute(171, "class", "nominal-diskount");
                    __builder2.OpenElement(172, "span");
                    __builder2.AddAttribute(173, "class", "nominal-diskount-title");
                    __builder2.AddContent(174, Label("basket-nominaldiscount", "Aplikována nominální sleva"));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(175, " \r\n                                            ");
                    __builder2.OpenElement(176, "span");
                    __builder2.AddAttribute(177, "class", "nominal-diskount-value");
                    __builder2.AddContent(178, Model.Basket.FormatedNominalDiscount);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.OpenElement(179, "table");
                __builder2.OpenElement(180, "tr");
                __builder2.OpenElement(181, "td");
                __builder2.AddContent(182, Label("basket-total-price", "Celková cena košíku:"));
                __builder2.CloseElement();
                __builder2.OpenElement(183, "td");
                __builder2.OpenElement(184, "span");
                __builder2.AddContent(185, model.Basket.FormatedPriceWithVat);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(186, "<div class=\"cl\"></div>");
                __builder2.CloseElement();

                __builder2.OpenElement(187, "button");
                __builder2.AddAttribute(188, "type", "button");
                __builder2.AddAttribute(189, "class", "btn btn-back");
                // "Back" uses browser history, so it returns to whatever page came before the
                // basket.
                __builder2.AddAttribute(190, "onclick", "history.go(-1);");
                __builder2.AddContent(191, Label("basket-continue-shopping", "Zpět k nákupu"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(192, "\r\n                                ");
                __builder2.OpenElement(193, "button");
                __builder2.AddAttribute(194, "type", "button");
                __builder2.AddAttribute(195, "class", "btn btn-ord");
                // Ordering goes through NavigateToOrder, which checks stock first.
                __builder2.AddAttribute(196, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => NavigateToOrder()));
                __builder2.AddContent(197, Label("basket-order", "Objednat"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(198, "<div class=\"cl\"></div>");
                __builder2.CloseElement();

                __builder2.AddMarkupContent(199, "<div class=\"cl\"></div>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(200, "<div class=\"cl\"></div>");
            }
            __builder2.CloseElement();
        };
    }

    /// <summary>
    /// Jestli již byl košík načten
    /// </summary>
    protected bool basketLoaded = false;

    /// <summary>
    /// Naviguje na adresu objednávky
    /// </summary>
    public virtual async Task NavigateToOrder()
    {
        // If the stock check fails, only a message is shown. Otherwise the browser does a forced
        // full page load of Config.OrderUrl.
        if (!basketService.CheckStore(Model.Basket)) await modalService.ShowMessageAsync("Chyba košíku", "Některé zboží není skladem. Zkontrolujte prosím košík.", () => Task.FromResult(true));
        else navigationManager.NavigateTo(Config.OrderUrl, true);
    }

    /// <summary>
    /// Reaguje na přidání položky do košíku
    /// </summary>
    public virtual async Task HandleAsync(BasketUpdateEvent e)
    {
        // The basket from the event replaces the current one as a whole, and then the component
        // redraws.
        Model.Basket = e.Basket;
        basketLoaded = true;
        await this.InvokeAsync(StateHasChanged);
    }

    protected BasketAddEvent addEvent = null;

    /// <summary>
    /// obsah zadávaného slevového kódu do input boxu
    /// </summary>
    private string discountCode = string.Empty;

    /// <summary>
    /// pokud jsou stavy načteny
    /// </summary>
    public virtual Task HandleAsync(Elvavex.Web.Services.State.StateLoadedEvent e) => checkEmptyBasket();

    /// <summary>
    /// Na konci zpracování znova kontroluji košík, pokud není načten, modelu bych měl založit nový košík.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs after every render. When Basket is still null and the base allowRender flag is
        // set, an empty basket is created. The redraw that follows finds a non-null basket, so the
        // check does not repeat.
        await base.OnAfterRenderAsync(firstRender);
        if (Model.Basket == null && allowRender) await checkEmptyBasket();
    }

    /// <summary>
    /// Kontroluje, jestli nemám vytvořit prázdný košík, jestli je to možné
    /// </summary>
    protected virtual async Task checkEmptyBasket()
    {
        // An existing basket is kept. A new one is created only from null. The flag and the redraw
        // are applied in both cases.
        if (Model.Basket == null) Model.Basket = basketService.CreateEmpty(null);
        basketLoaded = true;
        await this.InvokeAsync(StateHasChanged); //jen překreslit
    }
}
