/*
 * Renders the order recapitulation step of checkout as a Blazor component whose render tree is
 * built by hand with RenderTreeBuilder. BuildRenderTree hands the fragment from RenderComponent to
 * the inherited RenderContent helper. RenderComponent lists basket items through RenderItem, then
 * shows delivery, payment, any discount codes and the total, and ends with an EditForm holding a
 * FluentValidation validator, the terms checkbox and a finish button that calls FinishOrder. A
 * null model shows a loading placeholder, and missing basket configs show a red error with the
 * module key. EditContext, Processing, FrontCurrency and ModelValidator are inherited members this
 * file only reads or assigns.
 */
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Models;
using Elvavex.Shop.Services;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.Shop.Components
{
    /// <summary>
    /// TModel must be a class that implements both IOrderModel and IComponentModel, so one model
    /// carries the basket, delivery, payment and module key used below.
    /// </summary>
    public class DevOrderRecapilutation<TModel> : OrderComponentBase<TModel>, IDevComponentContent<TModel>, IDevComponentContent where TModel : class, IOrderModel, IComponentModel
    {
        /// <summary>
        /// When false, only the per-item list is hidden; delivery, payment, discounts, total and
        /// the form still render.
        /// </summary>
        [Parameter]
        public bool ShowBasket { get; set; } = true;

        /// <summary>
        /// Supplies the discount options, the discount info strings and each item's full title.
        /// </summary>
        [Inject]
        private BasketService basketService { get; set; } = null;

        /// <summary>
        /// The whole output sits at sequence 0 and comes from RenderComponent, so subclasses change
        /// the markup by overriding RenderComponent or RenderItem.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddContent(0, RenderContent<TModel>(Model, RenderComponent()));
        }

        public virtual RenderFragment<TModel> RenderComponent()
        {
            // Sequence numbers are fixed literals, and Blazor's diffing relies on each one staying
            // constant for its source position; RenderItem uses 69 to 99 so the two methods never
            // overlap, and new markup needs fresh numbers.
            return (model) => __builder => {
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "order-racapitulation-box");
                // A null model is treated as still loading rather than as an error.
                if (model is not null)
                {
                    // kosik
                    if (model.BasketModel?.Config is not null && model.BasketModel?.ProductConfig is not null)
                    {
                        // Basket itself may still be null here; the item loop and the discount
                        // check both guard it with null-conditional access.
                        var basket = model.BasketModel.Basket;

                        __builder.OpenElement(3, "div");
                        __builder.AddAttribute(4, "class", "order-basket");
                        if (ShowBasket)
                        {
                            // A null basket or null item list becomes an empty list, so the loop
                            // runs zero times instead of throwing.
                            foreach (var item in basket?.Items ?? new List<BasketItem>())
                            {
                                var p = item.Product;

                                // Items without a Product are skipped silently, since RenderItem
                                // needs it for the URL, image and title.
                                if (p is not null)
                                {
                                    // RenderItem returns a fragment factory; it is invoked with
                                    // the model at once, and reusing sequence 5 on each pass is
                                    // the normal pattern for content added inside a loop.
                                    __builder.AddContent(5, RenderItem(item, p)(model));
                                }
                            }
                        }
                        if (model.CurrentDelivery is not null)
                        {
                            OrderDelivery delivery = model.CurrentDelivery;
                            __builder.OpenElement(6, "div");
                            __builder.AddAttribute(7, "class", "order-basket-item order-basket-item-delivery");
                            __builder.OpenElement(8, "span");
                            // The title is cast to MarkupString, so it is inserted as raw HTML
                            // rather than encoded text.
                            __builder.AddContent(9, (MarkupString)delivery.Title);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(10, "\r\n");
                            __builder.OpenElement(11, "div");
                            __builder.AddAttribute(12, "class", "price");
                            // A null delivery price is shown as a formatted zero instead of being
                            // left out.
                            __builder.AddContent(13, frontCurrencyService.FormatFrontPrice(FrontCurrency, delivery.Price ?? 0, true, true));
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        if (model.CurrentPayment is not null)
                        {
                            OrderPayment payment = model.CurrentPayment;
                            __builder.OpenElement(14, "div");
                            __builder.AddAttribute(15, "class", "order-basket-item order-basket-item-payment");
                            __builder.OpenElement(16, "span");
                            __builder.AddContent(17, (MarkupString)payment.Title);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(18, "\r\n");
                            __builder.OpenElement(19, "div");
                            __builder.AddAttribute(20, "class", "price");
                            __builder.AddContent(21, frontCurrencyService.FormatFrontPrice(FrontCurrency, payment.Price ?? 0, true, true));
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        // Comparing with true turns a null DiscountCodeList into false, so the
                        // block needs the option enabled and at least one code.
                        if (basketService.Options.AllowDiscount && basket?.DiscountCodeList?.Any() == true)
                        {
                            __builder.OpenElement(22, "div");
                            __builder.AddAttribute(23, "class", "order-slevy");
                            foreach (var discount in basket.DiscountCodeList)
                            {
                                __builder.OpenElement(24, "div");
                                __builder.AddAttribute(25, "class", "order-kod-slevy");
                                __builder.OpenElement(26, "span");
                                __builder.AddAttribute(27, "class", "order-sleva-kod-txt");
                                __builder.AddMarkupContent(28, "\r\n Zadaný kód: ");
                                __builder.OpenElement(29, "span");
                                __builder.AddAttribute(30, "class", "sleva-code");
                                __builder.AddContent(31, discount.Code);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(32, " / \r\n ");
                                __builder.OpenElement(33, "span");
                                __builder.AddAttribute(34, "class", "order-sleva-info");
                                // The label key is built from the discount type's name in lower
                                // case, so a type that prints as "Fixed" looks up
                                // basket-diskount-info-fixed; the DiscountService info string is
                                // the fallback and the discount is passed as the format argument.
                                __builder.AddContent(35, RawLabelKeyStringWithFormat($"basket-diskount-info-{discount.Type.ToString().ToLower()}", basketService.DiscountService.GetInfoString(discount), "front", true, new object[] { discount }));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                        }
                        __builder.OpenElement(36, "div");
                        __builder.AddAttribute(37, "class", "order-basket-summary");
                        __builder.AddMarkupContent(38, "\r\n Celkem: ");
                        // The total comes from orderService.GetTotalPrice rather than being summed
                        // here from the rows above.
                        __builder.AddContent(39, frontCurrencyService.FormatFrontPrice(FrontCurrency, orderService.GetTotalPrice(model), true, true));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(40, "\r\n");

                        // Kept as a plain RenderFragment and wrapped later, so the EditContext
                        // argument EditForm passes to its child content is ignored.
                        RenderFragment formContent = __builder3 => {
                            // Assembly scanning is off and the validator is passed in explicitly;
                            // the reference capture stores the instance in
                            // FluentValidationValidator for other code to call.
                            __builder3.OpenComponent<Blazored.FluentValidation.FluentValidationValidator>(44);
                            __builder3.AddComponentParameter(45, "DisableAssemblyScanning", true);
                            __builder3.AddComponentParameter(46, "Validator", ModelValidator);
                            __builder3.AddComponentReferenceCapture(47, value => FluentValidationValidator = (Blazored.FluentValidation.FluentValidationValidator)value);
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(48, "\r\n");
                            __builder3.OpenComponent<ValidationSummary>(49);
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(50, "\r\n");
                            // Binds the checkbox to ConditionAgreement, the field the validator
                            // can require before the order is finished.
                            __builder3.AddContent(51, RenderField(m => m.ConditionAgreement, "Souhlasím s obchodními podmínkami", "", "", FieldEditorType.Checkbox, false));
                            __builder3.AddMarkupContent(52, "\r\n");
                            __builder3.OpenElement(53, "a");
                            __builder3.AddAttribute(54, "href", "/nakupni-kosik");
                            __builder3.AddAttribute(55, "class", "btn btn-back");
                            __builder3.AddContent(56, RawLabel("order-back-to-basket", "Zpět do košíku:", "front", false));
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(57, "\r\n");
                            __builder3.OpenElement(58, "button");
                            __builder3.AddAttribute(59, "class", "btn-go nextOrderStep");
                            // The button is disabled while Processing, or when delivery or payment
                            // is missing: not processing with a delivery but no payment gives
                            // !(true) || true = true, and with both set it gives false || false =
                            // false.
                            __builder3.AddAttribute(60, "disabled", !(!Processing && model.CurrentDelivery is not null) || model.CurrentPayment is null);
                            __builder3.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FinishOrder()));
                            __builder3.AddContent(62, Label("order-finish", "Dokončit nákup", "front"));
                            __builder3.CloseElement();
                        };

                        // The form's sequences 41 to 43 follow the summary; 44 to 62 belong to the
                        // nested formContent fragment.
                        __builder.OpenComponent<EditForm>(41);
                        __builder.AddComponentParameter(42, "EditContext", EditContext);
                        __builder.AddAttribute(43, "ChildContent", (RenderFragment<EditContext>)(context => formContent));
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    else
                    {
                        // Shown when BasketModel or either of its configs is missing, naming the
                        // module key to help locate the basket.
                        __builder.OpenElement(63, "div");
                        __builder.AddAttribute(64, "style", "color: red");
                        __builder.AddMarkupContent(65, "Nebyl nalezen košík s modulekey: ");
                        __builder.AddContent(66, model.ModuleKey);
                        __builder.CloseElement();
                    }
                }
                else
                {
                    // Placeholder keyed "order-deliveries" shown until a model arrives.
                    __builder.AddContent(67, ContentLoading("order-deliveries"));
                }
                // Closes the outer recapitulation div opened before the null check, so it ends on
                // every branch.
                __builder.CloseElement();
                __builder.AddMarkupContent(68, "\r\n");
            };
        }

        public virtual RenderFragment<TModel> RenderItem(BasketItem item, Product p)
        {
            // Reads model.BasketModel.ProductConfig without null checks, which RenderComponent
            // already ensured before calling this.
            return (model) => __builder2 => {
                __builder2.OpenElement(69, "div");
                __builder2.AddAttribute(70, "class", "order-basket-item");
                __builder2.OpenElement(71, "div");
                __builder2.AddAttribute(72, "class", "kosik-produkt-img");
                __builder2.OpenElement(73, "a");
                // The product URL comes from the basket's ProductConfig for the current site.
                __builder2.AddAttribute(74, "href", model.BasketModel.ProductConfig.GetUrl(p, site).ToString() + " ");
                // A 100 by 100 image, with the product title used for both its alt text and title
                // attribute.
                __builder2.AddContent(75, ImageTagHelper
                    .Create(p.Image, 100, 100, p.Title, p.Title, true)
                    .SetTitle(p.Title)
                    .Render());
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(76, "\r\n");

                __builder2.OpenElement(77, "div");
                __builder2.AddAttribute(78, "class", "kosik-item-right");
                __builder2.OpenElement(79, "div");
                __builder2.AddAttribute(80, "class", "kosik-produkt-nazev");
                __builder2.OpenElement(81, "a");
                __builder2.AddAttribute(82, "href", model.BasketModel.ProductConfig.GetUrl(p, site));
                // The displayed name comes from basketService, which can add item details beyond
                // the bare product title.
                __builder2.AddContent(83, basketService.GetItemFullTitle(item));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(84, "\r\n");

                __builder2.OpenElement(85, "div");
                __builder2.AddAttribute(86, "class", "kosik-produkt-pocet");
                __builder2.OpenElement(87, "strong");
                __builder2.AddContent(88, Label("order-item-count", "Počet kusů:", "front"));
                __builder2.CloseElement();
                __builder2.AddContent(89, " ");
                __builder2.OpenElement(90, "span");
                // N0 groups digits with no decimals using the current culture, so a count of 1234
                // shows as 1,234 under en-US.
                __builder2.AddContent(91, item.Count.ToString("N0"));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(92, "\r\n");

                __builder2.OpenElement(93, "div");
                __builder2.AddAttribute(94, "class", "kosik-produkt-ceny");
                __builder2.OpenElement(95, "div");
                __builder2.AddAttribute(96, "class", "kosik-produkt-cena");
                __builder2.OpenElement(97, "span");
                // The price is shown already formatted by the basket item, not through
                // frontCurrencyService as delivery and payment are.
                __builder2.AddContent(98, item.FormatedPriceWithVat);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                // The trailing div with class cl sits last inside the item wrapper before it
                // closes.
                __builder2.AddMarkupContent(99, "\r\n<div class=\"cl\"></div>");
                __builder2.CloseElement();
            };
        }
    }
}
