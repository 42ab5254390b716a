/*
 * Renders the payment step of an order as one box whose content depends on the order's state. A
 * null model shows the base loading placeholder. A model with no delivery shows a prompt to pick
 * delivery first. A model with a delivery lists payments whose checkboxes call SetPayment on
 * click. Once a payment is set, only that row is shown, with a disabled checkbox and a button that
 * calls ResetPayment to bring the list back.
 */
using Elvavex.Shop.Components;
namespace Elvavex.Shop.Components
{
    public class DevOrderPayments<TModel> : OrderComponentBase<TModel>, Elvavex.Web.Components.IDevComponentContent<TModel>, Elvavex.Web.Components.IDevComponentContent where TModel : class, Models.IOrderModel, Elvavex.Web.Models.IComponentModel
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The template from RenderComponent is applied to the current Model through
            // RenderContent instead of being written here directly.
            __builder.AddContent(0, this.RenderContent<TModel>(Model, RenderComponent(), null));
        }
        /// <summary>
        /// Returns a template over a model rather than finished markup, so the same layout can be
        /// rendered for any TModel instance passed in.
        /// </summary>
        public virtual Microsoft.AspNetCore.Components.RenderFragment<TModel> RenderComponent()
        {
            return (model) => __builder2 =>
            {
            __builder2.OpenElement(1, "div");
            // A null model also gets the hidden class, because model?.CurrentDelivery evaluates to
            // null in that case.
            __builder2.AddAttribute(2, "class", "payment-box " + (model?.CurrentDelivery==null?"payment-box-hidden":""));
            __builder2.OpenElement(3, "div");
            __builder2.AddAttribute(4, "class", "del-nadpis");
__builder2.AddContent(5, Label("order-payment", "Platba", "front"));
            __builder2.CloseElement();

            // Three states in order: no model means loading, no delivery means the prompt, and a
            // delivery means the payment list or the chosen payment.
            if(model!=null){
            if(model?.CurrentDelivery!=null){
            __builder2.OpenElement(6, "div");
            __builder2.AddAttribute(7, "class", "payment");

            // With a payment chosen, the other options are not rendered, and allowCheck is false
            // so this row's checkbox cannot be clicked again.
            if(model.CurrentPayment!=null){
    __builder2.AddContent(8, RenderItem(model, model.CurrentPayment, false));
            __builder2.OpenElement(9, "button");
            __builder2.AddAttribute(10, "class", "reset-payment");
            __builder2.AddAttribute(11, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async ()=>{
            await orderDeliveryService.ResetPayment(model);
            }));
__builder2.AddContent(12, Label("order-change-payment", "Změnit vybranou platbu", "front"));
            __builder2.CloseElement();
}else{
                // Every payment row is clickable here; which one appears checked comes only from
                // CurrentPaymentId.
                foreach(var d in model.Payments){__builder2.AddContent(13, RenderItem(model, d, true));
                }
            }
            __builder2.CloseElement();
            __builder2.AddMarkupContent(14, "<div class=\"cl\"></div>");
}else{
            __builder2.OpenElement(15, "div");
            __builder2.AddAttribute(16, "class", "payment-no-delivery");
__builder2.AddContent(17, Label("order-choose-delivery-first", "Nejprve zvolte dopravu.", "front"));
            __builder2.CloseElement();
}
}else{
__builder2.AddContent(18, base.ContentLoading("order-deliveries"));
}
            __builder2.CloseElement();
            __builder2.AddMarkupContent(19, "\r\n");
        };

        }

        /// <summary>
        /// The checkbox id pay_{Id} matches the label's for attribute, so clicking the title or
        /// description acts on the same checkbox.
        /// </summary>
        public virtual Microsoft.AspNetCore.Components.RenderFragment RenderItem(TModel model, Configs.OrderPayment d, bool allowCheck)
        {
            return __builder2 =>
            {
                __builder2.OpenElement(20, "div");
                __builder2.AddAttribute(21, "class", "delivery-row");
                if(allowCheck){
            __builder2.OpenElement(22, "input");
            __builder2.AddAttribute(23, "type", "checkbox");
            __builder2.AddAttribute(24, "class", "del-check");
            __builder2.AddAttribute(25, "id", "pay_" + d.Id);
            // Checked only when the ids match; with CurrentPaymentId 3, only the row with id pay_3
            // is checked.
            __builder2.AddAttribute(26, "checked", model.CurrentPaymentId==d.Id);
            // The click stores this row's Id through SetPayment; the checked state shown comes
            // from CurrentPaymentId when the box is rendered.
            __builder2.AddAttribute(27, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async e=>{
            await orderDeliveryService.SetPayment(model, d.Id);
            }));
            __builder2.CloseElement();
            	}else{
            		__builder2.OpenElement(28, "input");
            __builder2.AddAttribute(29, "type", "checkbox");
            __builder2.AddAttribute(30, "class", "del-check");
            __builder2.AddAttribute(31, "id", "pay_" + d.Id);
            __builder2.AddAttribute(32, "checked", model.CurrentPaymentId==d.Id);
            // The read-only variant keeps the checked state visible but has no click handler.
            __builder2.AddAttribute(33, "disabled");
            __builder2.CloseElement();
            	}
            __builder2.OpenElement(34, "span");
            __builder2.AddAttribute(35, "class", "payment-icon-"+d.Id);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(36, "\r\n        ");
            __builder2.OpenElement(37, "label");
            __builder2.AddAttribute(38, "for", "pay_" + d.Id);
            __builder2.OpenElement(39, "span");
__builder2.AddContent(40, TranslateTitle(d.Title));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(41, "<br>");

// Rows whose description fails this check get no del-desc span.
if(!Elvavex.Helpers.StringHelper.IsNullOrEmpty(d.Description, true)){
            __builder2.OpenElement(42, "span");
            __builder2.AddAttribute(43, "class", "del-desc");
__builder2.AddContent(44, TranslateTitle(d.Description));
            __builder2.CloseElement();
}
            __builder2.CloseElement();
            __builder2.AddMarkupContent(45, "\r\n        ");
            __builder2.OpenElement(46, "div");
            __builder2.AddAttribute(47, "class", "price");
// A missing price becomes zero through GetValueOrDefault and is formatted in FrontCurrency.
__builder2.AddContent(48, frontCurrencyService.FormatFrontPrice(FrontCurrency, d.Price.GetValueOrDefault()));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(49, "\r\n        <div class=\"cl\"></div>");
            __builder2.CloseElement();
            };
        }
    }
}
