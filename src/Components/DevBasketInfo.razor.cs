/*
 * A Blazor basket badge that shows how many items are in the shopping basket, links to the basket
 * page, and shows a popup after an item is added. On initialization it subscribes to the scoped
 * event bus and loads the basket for ModuleKey. After that, update and add events replace the
 * basket, and add events also store the event that drives the popup. While the basket is null a
 * loading placeholder renders, until a state-loaded event or a later render substitutes an empty
 * basket. Clicking the overlay, the close link or the close button clears the stored add event,
 * and Dispose unsubscribes from the bus.
 */
using Microsoft.AspNetCore.Components;
using Elvavex.Shop.Services;
using Elvavex.Shop.Models;
using Elvavex.Shop.EventBus;
using Elvavex.Web.Services.State;
using EventAggregator.Blazor;

namespace Elvavex.Shop.Components;

public class DevBasketInfo : Elvavex.Web.Components.FrontComponentBase, IHandle<BasketUpdateEvent>, IHandle<BasketAddEvent>, IHandle<StateLoadedEvent>
{
    /// <summary>
    /// Obsah pro widget information v odznaku s ikonou nákupního košíku, pokud je prázdný, použije se view z knihovny
    /// </summary>
    [Parameter] public RenderFragment<Basket> InfoContent { get; set; }

    /// <summary>
    /// Obsah pro popup při přidání zboží do košíku
    /// </summary>
    [Parameter] public RenderFragment<BasketAddEvent> PopupContent { get; set; }

    /// <summary>
    /// Pokud je true zobrazí se popup při přidání zboží do košíku
    /// </summary>
    [Parameter] public bool ShowAddPopup { get; set; } = true;

    /// <summary>
    /// Selects which basket is loaded and filters incoming events by basket key; when null or
    /// empty, events for any basket are accepted.
    /// </summary>
    [Parameter] public string ModuleKey { get; set; }

    [Inject] protected Elvavex.Shop.Services.BasketService basketService { get; set; }
    [Inject] protected Elvavex.Web.EventBus.IScopedEventBus eventBus { get; set; }
    [Inject] protected FrontCurrencyService frontCurrencyService { get; set; }
    /// <summary>
    /// Stays null until a basket is known; while null, renderComponent shows the loading
    /// placeholder, and renderInfo is never reached because it reads basket.Count.
    /// </summary>
    protected Basket? basket = null;

    /// <summary>
    /// Holds the last accepted add event; a non-null value shows the popup when ShowAddPopup is
    /// true, and the popup's click handlers set it back to null.
    /// </summary>
    protected BasketAddEvent? addEvent = null;


    protected override async Task OnInitializedAsync()
    {
        // The explicit re-render through basketChanged is issued only after this scope closes.
        using (withoutRender())
        {
            await base.OnInitializedAsync();
            // Subscribing before awaiting the basket lets update and add events that arrive during
            // the load reach the handlers.
            eventBus.Subscribe(this);
            
            basket = await basketService.GetBasketAsync(ModuleKey, false);
            // When state is loaded but no basket exists, an empty one is created so the badge
            // shows zero items. Otherwise basket stays null until checkEmptyBasket runs from the
            // state-loaded handler or after a render.
            if (basketService.StateLoaded && basket is null) basket = basketService.CreateEmpty(null);
        }
        await basketChanged();
    }


    protected virtual async Task basketChanged()
    {
        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, because the bus handlers
        // may be called from outside it.
        await InvokeAsync(StateHasChanged);
    }


    public virtual async Task HandleAsync(BasketUpdateEvent e)
    {
        // For example, with ModuleKey "a" an event whose basket key is "b" is ignored; with no
        // ModuleKey every event is taken.
        if (string.IsNullOrEmpty(ModuleKey) || ModuleKey == e.Basket.BasketKey)
        {
            basket = e.Basket;
            await basketChanged();
        }
    }
    public virtual async Task HandleAsync(BasketAddEvent e)
    {
        if (string.IsNullOrEmpty(ModuleKey) || ModuleKey == e.Basket.BasketKey)
        {
            // Storing the event makes renderPopup show this product until one of the close clicks
            // clears it.
            addEvent = e;
            basket = e.Basket;
            await basketChanged();
        }
    }


    /// <summary>
    /// Only fills in a missing basket; a basket that is already set is left unchanged.
    /// </summary>
    public virtual Task HandleAsync(StateLoadedEvent e) => checkEmptyBasket();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // After any render that still had no basket, an empty basket is substituted, so the
        // loading placeholder is replaced once it has been shown.
        if (basket is null) await checkEmptyBasket();
    }

    protected virtual async Task checkEmptyBasket()
    {
        if (basket is null)
        {
            basket = basketService.CreateEmpty(null);
            await basketChanged();
        }
    }

    public override void Dispose()
    {
        eventBus.Unsubscribe(this);
        base.Dispose();
    }


    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // All output is delegated to the virtual renderComponent, so a subclass can replace the
        // whole layout.
        __builder.AddContent(0, renderComponent());
    }

    protected virtual RenderFragment renderComponent() => __builder2 => {
        if (basket is null)
        {
            __builder2.AddContent(1, ContentLoading("basket-info"));
        }
        else
        {
            if (InfoContent is not null)
            {
                __builder2.AddContent(2, InfoContent(basket));
            }
            else
            {
            __builder2.AddContent(3, renderInfo());
            }
        }
        // The popup fragment is appended whether or not the basket is loaded; it renders nothing
        // when no add event is pending.
        __builder2.AddContent(4, renderPopup());
        __builder2.AddMarkupContent(5, "\r\n    ");
    };

    protected virtual RenderFragment renderPopup()
    {
        // Either nothing was added or popups are disabled, so an empty fragment is returned.
        if (addEvent is null || !ShowAddPopup)
        {
            return __builder2 =>
            {
            };
        }
        // Custom popup content replaces the built-in markup, and the close handlers below are then
        // not attached.
        if (PopupContent is not null) return PopupContent(addEvent);

        return __builder2 =>
        {
        __builder2.OpenElement(6, "div");
        __builder2.AddAttribute(7, "class", "pop-over popped");
        // The callback's receiver is this component, so after clearing addEvent it re-renders and
        // the popup disappears. Clicks inside the box bubble up to this overlay as well.
        __builder2.AddAttribute(8, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => addEvent = null));
        __builder2.OpenElement(9, "div");
        __builder2.AddAttribute(10, "class", "pop-box pop-basket ");
        __builder2.OpenElement(11, "div");
        __builder2.AddAttribute(12, "class", "pop-container");
        __builder2.OpenElement(13, "a");
        __builder2.AddAttribute(14, "class", "close");
        __builder2.AddAttribute(15, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => addEvent = null));
        __builder2.CloseElement();
        __builder2.AddMarkupContent(16, "\r\n                ");
        __builder2.OpenElement(17, "div");
        __builder2.AddAttribute(18, "class", "pop-kosik-nadpis");
        __builder2.OpenElement(19, "span");
        __builder2.AddContent(20, Label("basketinfo-added-to-basket", "Přidáno do košíku", "front"));
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.AddMarkupContent(21, "\r\n\r\n                ");
        __builder2.OpenElement(22, "div");
        __builder2.AddAttribute(23, "class", "pop-kosik-item item");
        __builder2.OpenElement(24, "div");
        __builder2.AddAttribute(25, "class", "pop-kosik-img");
        // The product image is requested at 300 by 200, with the product title used as its
        // alternate text and title.
        __builder2.AddContent(26, Elvavex.Helpers.ImageTagHelper.Create(addEvent.Product.Image, 300, 200, addEvent.Product.Title, addEvent.Product.Title, true).SetTitle(addEvent.Product.Title).Render());
        __builder2.CloseElement();
        __builder2.AddMarkupContent(27, "\r\n                    ");
        __builder2.OpenElement(28, "div");
        __builder2.AddAttribute(29, "class", "pop-kosik-txt");
        __builder2.OpenElement(30, "div");
        __builder2.AddAttribute(31, "class", "pop-kosik-name");
        __builder2.AddContent(32, addEvent.Product.Title);
        __builder2.AddContent(33, " ");
        // The variant title is appended in parentheses only when a variant was added.
        __builder2.AddContent(34, (addEvent.ProductVariant is not null) ? " (" + addEvent.ProductVariant.Title + ")" : "");
        __builder2.CloseElement();
        __builder2.AddMarkupContent(35, "\r\n                        ");
        __builder2.OpenElement(36, "div");
        __builder2.AddAttribute(37, "class", "pop-kosik-pocet");
        // N0 formats the amount with group separators and no decimals; for example, 1200 becomes
        // "1,200" under an English culture.
        __builder2.AddContent(38, RawLabelWithFormat("basketinfo-added", "Přidáno: {0} ks", "front", true, addEvent.Amount.ToString("N0")));
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.AddMarkupContent(39, "\r\n                    <div class=\"cl\"></div>");
        __builder2.CloseElement();
        __builder2.AddMarkupContent(40, "\r\n                <div class=\"pop-kosik-cara\"></div>\r\n\r\n                ");
        __builder2.OpenElement(41, "div");
        __builder2.AddAttribute(42, "class", "total");
        __builder2.OpenElement(43, "a");
        __builder2.AddAttribute(44, "href", "/nakupni-kosik");
        __builder2.AddAttribute(45, "class", "btn-to-basket");
        __builder2.AddContent(46, RawLabel("basketinfo-goto-basket-pop", "PŘEJÍT DO KOŠÍKU", "front", true));
        __builder2.CloseElement();
        __builder2.AddMarkupContent(47, "\r\n                    ");
        __builder2.OpenElement(48, "a");
        __builder2.AddAttribute(49, "class", "pop-close");
        __builder2.AddAttribute(50, "href", "javascript:void(0);");
        __builder2.AddAttribute(51, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => addEvent = null));
        __builder2.AddContent(52, RawLabel("basketinfo-close", "ZAVŘÍT", "front", true));
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
        };
    }

    protected virtual RenderFragment renderInfo() =>
        __builder2 =>
        {
        __builder2.OpenElement(53, "div");
        __builder2.AddAttribute(54, "class", "basket-info");
        __builder2.OpenElement(55, "div");
        __builder2.AddAttribute(56, "class", "text");
        // The item count is formatted the same way; this fragment is only reached with a non-null
        // basket.
        __builder2.AddContent(57, RawLabelWithFormat("basketinfo-basket-count", "V košíku máte: <span>{0} ks zboží</span>", "front", true, basket.Count.ToString("N0")));
        __builder2.CloseElement();
        __builder2.AddMarkupContent(58, "\r\n        ");
        __builder2.OpenElement(59, "a");
        __builder2.AddAttribute(60, "href", "/nakupni-kosik");
        __builder2.AddAttribute(61, "class", "link");
        __builder2.AddContent(62, RawLabel("basketinfo-goto-basket", "DO KOŠÍKU", "front", true));
        __builder2.CloseElement();
        __builder2.CloseElement();
        };
}
