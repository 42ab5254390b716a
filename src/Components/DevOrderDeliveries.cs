/*
 * Renders an order's delivery-selection box from the model and delivery service calls. A null
 * model shows loading content instead of the box. With no delivery chosen, every delivery is
 * listed with a clickable checkbox that calls SetDelivery. Once CurrentDelivery is set, only that
 * delivery is shown, with a disabled checkbox and a button that calls ResetDelivery. Each delivery
 * whose Id equals the Model's CurrentDeliveryId is followed by content rendered by each delivery
 * service the manager returns for that Id.
 */
using System.Collections.Generic;
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Models;
using Elvavex.Shop.Services;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.Shop.Components
{
    /// <summary>
    /// The constraints let one component serve any model type that carries order data and component
    /// data.
    /// </summary>
    public class DevOrderDeliveries<TModel> : OrderComponentBase<TModel>, IDevComponentContent<TModel>, IDevComponentContent where TModel : class, IOrderModel, IComponentModel
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Hands the model and the fragment built by RenderComponent to the base class's
            // RenderContent, which decides how the fragment is wrapped or invoked.
            __builder.AddContent(0, this.RenderContent<TModel>(this.Model, this.RenderComponent(), null));
        }

        public virtual RenderFragment<TModel> RenderComponent()
        {
            return (TModel model) => (__builder2) =>
            {
                // Sequence numbers are fixed per source position so Blazor's diff can match frames
                // between renders. RenderItem continues the numbering from 16 so the two methods
                // never share a number.
                __builder2.OpenElement(1, "div");
                __builder2.AddAttribute(2, "class", "delivery-box");
                __builder2.OpenElement(3, "div");
                __builder2.AddAttribute(4, "class", "del-nadpis");
                __builder2.AddContent(5, this.Label("order-delivery", "Doprava", "front"));
                __builder2.CloseElement();
                // A null model means the order has not loaded yet, so only the heading and the
                // loading content render.
                if (model != null)
                {
                    __builder2.OpenElement(6, "div");
                    __builder2.AddAttribute(7, "class", "delivery");
                    // The check on CurrentDelivery picks between the two modes: the chosen
                    // delivery alone, or the full list to choose from.
                    if (model.CurrentDelivery != null)
                    {
                        __builder2.AddContent(8, RenderItem(model, model.CurrentDelivery, false));
                        __builder2.OpenElement(9, "button");
                        __builder2.AddAttribute(10, "class", "reset-delivery");
                        // The handler is created with this component as receiver, and only awaits
                        // the service. The model is passed along so the service can clear the
                        // choice on it.
                        __builder2.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async delegate ()
                        {
                            await orderDeliveryService.ResetDelivery(model);
                        }));
                        __builder2.AddContent(12, this.Label("order-change-delivery", "Změnit vybranou dopravu", "front"));
                        __builder2.CloseElement();
                    }
                    else
                    {
                        // Null Deliveries becomes an empty list, so the box renders empty rather
                        // than throwing.
                        foreach (var d in model.Deliveries ?? new List<OrderDelivery>())
                        {
                            __builder2.AddContent(13, RenderItem(model, d, true));
                        }
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(14, "\r\n                <div class=\"cl\"></div>");
                }
                else
                {
                    __builder2.AddContent(15, base.ContentLoading("order-deliveries"));
                }
                __builder2.CloseElement();
            };
        }

        public virtual RenderFragment RenderItem(TModel model, OrderDelivery d, bool allowCheck)
        {
            return (__builder2) =>
            {
                __builder2.OpenElement(16, "div");
                __builder2.AddAttribute(17, "class", "delivery-row delivery-" + d.Id);
                // Only rows in the full list pass true. The row for the chosen delivery gets the
                // disabled checkbox instead.
                if (allowCheck)
                {
                    __builder2.OpenElement(18, "input");
                    __builder2.AddAttribute(19, "type", "checkbox");
                    __builder2.AddAttribute(20, "class", "del-check");
                    __builder2.AddAttribute(21, "id", "del_" + d.Id);
                    // The checkbox is ticked only when the ids match, for example
                    // CurrentDeliveryId 3 and d.Id 3.
                    __builder2.AddAttribute(22, "checked", model.CurrentDeliveryId == d.Id);
                    __builder2.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async (MouseEventArgs e) =>
                    {
                        // Each click captures this row's d, so the id sent to SetDelivery is the
                        // one for the checkbox that was clicked.
                        await orderDeliveryService.SetDelivery(model, d.Id);
                    }));
                    __builder2.CloseElement();
                }
                else
                {
                    __builder2.OpenElement(24, "input");
                    __builder2.AddAttribute(25, "type", "checkbox");
                    __builder2.AddAttribute(26, "class", "del-check");
                    __builder2.AddAttribute(27, "id", "del_" + d.Id);
                    __builder2.AddAttribute(28, "checked", model.CurrentDeliveryId == d.Id);
                    __builder2.AddAttribute(29, "disabled");
                    __builder2.CloseElement();
                }
                __builder2.OpenElement(30, "span");
                __builder2.AddAttribute(31, "class", "delivery-icon-" + d.Id);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(32, "\r\n        ");
                __builder2.OpenElement(33, "label");
                // Pointing "for" at "del_" plus the Id links the label to this row's checkbox, so
                // clicking the title also toggles it.
                __builder2.AddAttribute(34, "for", "del_" + d.Id);
                __builder2.OpenElement(35, "span");
                __builder2.AddContent(36, this.TranslateTitle(d.Title));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(37, "<br>");
                // The description span is omitted when StringHelper reports the description as
                // empty, so no empty element is rendered.
                if (!StringHelper.IsNullOrEmpty(d.Description, true))
                {
                    __builder2.OpenElement(38, "span");
                    __builder2.AddAttribute(39, "class", "del-desc");
                    __builder2.AddContent(40, this.TranslateTitle(d.Description));
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(41, "\r\n        ");
                __builder2.OpenElement(42, "div");
                __builder2.AddAttribute(43, "class", "price");
                // A missing price is formatted as 0 in the front currency.
                __builder2.AddContent(44, frontCurrencyService.FormatFrontPrice(FrontCurrency, d.Price ?? 0));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(45, "\r\n        <div class=\"cl\"></div>");
                // Service content is added only under the row whose Id equals the Model's
                // CurrentDeliveryId.
                if (d.Id == Model.CurrentDeliveryId)
                {
                    foreach (var ds in this.deliveryServiceManager.GetDeliveryServices(d.Id))
                    {
                        __builder2.OpenElement(46, "div");
                        // The service Key is passed through FormatAsClassname before it goes into
                        // a CSS class name.
                        __builder2.AddAttribute(47, "class", "delivery-service delivery-service-" + StringHelper.FormatAsClassname(ds.Key));
                        __builder2.AddContent(48, ds.RenderService(model));
                        __builder2.CloseElement();
                    }
                }
                __builder2.CloseElement();
            };
        }
    }
}
