/*
 * Renders the personal and delivery-data step of an order form for any model that is an
 * `IOrderModel` and an `IComponentModel`. `BuildRenderTree` passes `Model` and the fragment from
 * `RenderComponent` to the base class's `RenderContent`. The fragment always draws a heading and
 * then picks one of three states. With no model it shows a loading placeholder. With a model but
 * no delivery or payment chosen it shows a prompt. Otherwise it shows an `EditForm` on the shared
 * `EditContext`, checked by `ModelValidator`, where an anonymous buyer must confirm an e-mail
 * before the billing, company, delivery-address and note fields appear.
 */
using Blazored.FluentValidation;
using Elvavex.Helpers;
using Elvavex.Shop.Models;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Options;
using System.Linq.Expressions;

namespace Elvavex.Shop.Components;

/// <summary>
/// Dev-prefixed order component for the personal-data section. The class constraint lets the render
/// code test `model` against null, and the two interfaces supply the members the markup reads, such
/// as `CurrentDelivery`, `CurrentPayment`, `Email`, `Address` and `DeliveryAddress`.
/// </summary>
public class DevOrderPersonalData<TModel> : OrderComponentBase<TModel>, IDevComponentContent<TModel>, IDevComponentContent
    where TModel : class, IOrderModel, IComponentModel
{
    #region ==== RENDER TREE ====

    /// <summary>
    /// Does not build markup directly. It wraps the fragment in whatever `RenderContent` adds, so a
    /// subclass that overrides `RenderComponent` keeps that wrapping.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // `RenderComponent()` returns a `RenderFragment<TModel>`. `RenderContent` receives it
        // together with the current `Model` and decides how it is applied.
        __builder.AddContent(0, RenderContent<TModel>(Model, RenderComponent()));
    }

    #endregion

    #region ==== RENDERERS ====

    /// <summary>
    /// Virtual so that a derived component can replace the whole markup while reusing the same
    /// state members, such as `Error`, `Processing`, `EditContext` and `ModelValidator`.
    /// </summary>
    public virtual RenderFragment<TModel> RenderComponent()
    {
        // The lambda takes the model as its argument rather than reading `Model` directly, so
        // every branch below tests and binds against the instance that `RenderContent` passes in.
        return model => __builder2 => {
            // The integer passed to each builder call is a fixed sequence number that Blazor's
            // diffing uses to match frames between renders. New markup needs new unique numbers,
            // and existing ones must not be renumbered or reused.
            __builder2.OpenElement(1, "div");
            // Hides the whole box unless both delivery and payment are chosen. With both set, the
            // class is "order-personal-data-box " (with a trailing space). With either missing, or
            // a null model, it becomes "order-personal-data-box personal-data-box-hidden".
            __builder2.AddAttribute(2, "class", "order-personal-data-box " + ((model?.CurrentDelivery != null && model?.CurrentPayment != null) ? "" : "personal-data-box-hidden"));
            __builder2.OpenElement(3, "div");
            __builder2.AddAttribute(4, "class", "data-nadpis");
            // The heading is emitted before the null check, so it appears in every state,
            // including loading.
            __builder2.AddContent(5, Label("order-personaldata", "Osobní a dodací údaje"));
            __builder2.CloseElement();
            if (model != null)
            {
                // Same condition as the CSS class above. The form is only built when the box is
                // visible, and the prompt branch further down renders inside the hidden box.
                if (model?.CurrentDelivery != null && model?.CurrentPayment != null)
                {
                    // `EditForm` gets `EditContext` rather than `Model`, because it accepts only
                    // one of the two. Validation state therefore lives in the context this
                    // component holds and survives re-renders.
                    __builder2.OpenComponent<EditForm>(6);
                    __builder2.AddComponentParameter(7, "EditContext", RuntimeHelpers.TypeCheck(EditContext));
                    // `ChildContent` is a `RenderFragment<EditContext>`. Its `context` argument is
                    // not used here, and all bindings go through the outer `model`.
                    __builder2.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)((context) => __builder3 => {
                                __builder3.OpenComponent<FluentValidationValidator>(9);
                                // With assembly scanning disabled, Blazored.FluentValidation does
                                // not search loaded assemblies for validators. The only rules
                                // applied are those of the explicitly supplied `ModelValidator`.
                                __builder3.AddComponentParameter(10, "DisableAssemblyScanning", RuntimeHelpers.TypeCheck(true));
                                __builder3.AddComponentParameter(11, "Validator", RuntimeHelpers.TypeCheck<FluentValidation.IValidator>(ModelValidator));
                                // Each render stores the rendered validator instance in the
                                // `FluentValidationValidator` member, so code outside the markup
                                // can reach the live component.
                                __builder3.AddComponentReferenceCapture(12, __value => FluentValidationValidator = (FluentValidationValidator)__value);
                                __builder3.CloseComponent();
                                // The error box appears only when `Error.Value` is not null or
                                // empty according to the `IsNullOrEmpty` helper. `Error` itself,
                                // not `.Value`, is what gets rendered as content.
                                if (!Error.Value.IsNullOrEmpty())
                                {
                                    __builder3.OpenElement(13, "div");
                                    __builder3.AddAttribute(14, "class", "error-box");
                                    __builder3.AddContent(15, Error);
                                    __builder3.CloseElement();
                                }
                                // While `Processing` is true, a loader overlay is added inside the
                                // form ahead of the fields. The fields stay rendered underneath
                                // it.
                                if (Processing)
                                {
                                    __builder3.AddMarkupContent(16, "<div class=\"procession-box\"><div class=\"processing-loader\"></div></div>");
                                }
                                __builder3.OpenElement(17, "div");
                                __builder3.AddAttribute(18, "class", "personal-data");
                                __builder3.OpenElement(19, "div");
                                __builder3.AddAttribute(20, "class", "mail-box");
                                __builder3.OpenElement(21, "div");
                                __builder3.AddAttribute(22, "class", "order-row");
                                // A null `User` means nobody is logged in, so the buyer must type
                                // and confirm an e-mail. A logged-in user instead sees their name
                                // and e-mail in the else branch.
                                if (model.User == null)
                                {
                                    __builder3.OpenElement(23, "div");
                                    __builder3.AddAttribute(24, "class", "order-name");
                                    __builder3.AddContent(25, Label("order-put-emil", "Zadejte Váš e-mail:"));
                                    __builder3.CloseElement();
                                    // Before confirmation the e-mail is an editable, bound input
                                    // with a Continue button. After confirmation it becomes
                                    // read-only with a Change button.
                                    if (!(model.EmailValidated))
                                    {
                                        __builder3.OpenElement(26, "input");
                                        __builder3.AddAttribute(27, "type", "email");
                                        __builder3.AddAttribute(28, "class", "order-input order-input-mail");
                                        __builder3.AddAttribute(29, "name", "email");
                                        __builder3.AddAttribute(30, "value", BindConverter.FormatValue(model.Email));
                                        // Two-way binding on "onchange": the typed text reaches
                                        // `model.Email` only when the input fires change, not on
                                        // each keystroke. The `model.Email` argument is the
                                        // current value the binder starts from.
                                        __builder3.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, __value => model.Email = __value, model.Email));
                                        // Marks "value" as the attribute that the change event
                                        // updates, so the renderer keeps the DOM value in step
                                        // with `model.Email` after binding.
                                        __builder3.SetUpdatesAttributeName("value");
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(32, "\r\n                                            ");
                                        __builder3.OpenElement(33, "button");
                                        __builder3.AddAttribute(34, "class", "row-btn btn-email-cont");
                                        // Created with `this` as the receiver, so the component
                                        // re-renders once `SetEmail` finishes. The result of
                                        // confirming the e-mail is picked up on that next render.
                                        __builder3.AddAttribute(35, "onclick", EventCallback.Factory.Create(this, async () => await SetEmail(model)));
                                        __builder3.AddContent(36, Label("order-email-continue", "Pokračovat"));
                                        __builder3.CloseElement();
                                    }
                                    else
                                    {
                                        __builder3.OpenElement(37, "input");
                                        __builder3.AddAttribute(38, "type", "email");
                                        __builder3.AddAttribute(39, "class", "order-input order-input-mail");
                                        __builder3.AddAttribute(40, "name", "email");
                                        // Plain value with no binder and a `disabled` attribute,
                                        // so the confirmed e-mail cannot change here. The only way
                                        // back to the editable input is `ResetEmail`.
                                        __builder3.AddAttribute(41, "value", model.Email);
                                        __builder3.AddAttribute(42, "disabled");
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(43, "\r\n                                            ");
                                        __builder3.OpenElement(44, "button");
                                        __builder3.AddAttribute(45, "class", "row-btn btn-email-change");
                                        __builder3.AddAttribute(46, "onclick", EventCallback.Factory.Create(this, async () => await ResetEmail(model)));
                                        __builder3.AddContent(47, Label("order-change-email", "Změnit e-mail"));
                                        __builder3.CloseElement();
                                    }
                                    __builder3.AddMarkupContent(48, "<div class=\"cl\"></div>");
                                    // Shown only to anonymous buyers, under the e-mail row,
                                    // whenever `IsMemberForEmail` is true. The label text carries
                                    // a login link back to the order page.
                                    if (IsMemberForEmail)
                                    {
                                        __builder3.OpenElement(49, "div");
                                        __builder3.AddAttribute(50, "class", "must-login");
                                        __builder3.AddContent(51, Label("order-email-registered", "Pro tento e-mail již evidujeme registrovaného uživatele, <a href=\"/Member/Login?returnUrl=/objednavka?page=1\">přihlaste se...</a>"));
                                        __builder3.CloseElement();
                                    }
                                }
                                else
                                {
                                    __builder3.OpenElement(52, "div");
                                    __builder3.AddAttribute(53, "class", "registered-info");
                                    __builder3.AddContent(54, Label("order-logged-as", "Jste přihlášen jako:"));
                                    __builder3.AddContent(55, " ");
                                    // Name and e-mail are read from `model.User`, not from
                                    // `model.Email`, so a logged-in buyer never sees the e-mail
                                    // input.
                                    __builder3.AddContent(56, model.User.FullName);
                                    __builder3.AddContent(57, " (e-mail: ");
                                    __builder3.AddContent(58, model.User.Email);
                                    __builder3.AddMarkupContent(59, ")\r\n                                        ");
                                    __builder3.CloseElement();
                                }
                                // These two closes end the "order-row" and "mail-box" divs, in
                                // that order, for both the anonymous and the logged-in branch.
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                                // The whole address, company, delivery and note block is gated on
                                // `EmailValidated` for every buyer, logged in or not. If it is
                                // false, only the e-mail row shows.
                                if (model.EmailValidated)
                                {
                                    __builder3.OpenElement(60, "div");
                                    __builder3.AddAttribute(61, "class", "order-box");
                                    __builder3.AddMarkupContent(62, "<div class=\"order-box-over\"></div>\r\n\r\n                                    ");
                                    __builder3.OpenElement(63, "div");
                                    __builder3.AddAttribute(64, "class", "order-left");
                                    __builder3.OpenElement(65, "div");
                                    __builder3.AddAttribute(66, "class", "order-box-top");
                                    // Each `RenderField` call gets a model property expression, a
                                    // visible label, a field name and a prefix. Billing fields all
                                    // share the "address-" prefix.
                                    __builder3.AddContent(67, RenderField((m) => m.Address.Name, "Jméno:", "name", "address-"));
                                    __builder3.AddMarkupContent(68, "\r\n                                            ");
                                    __builder3.AddContent(69, RenderField((m) => m.Address.Surname, "Příjmení:", "surname", "address-"));
                                    __builder3.AddMarkupContent(70, "\r\n                                            ");
                                    __builder3.AddContent(71, RenderField((m) => m.Address.Phone, "Telefon:", "phone", "address-"));
                                    __builder3.AddMarkupContent(72, "\r\n                                            ");
                                    __builder3.AddContent(73, RenderField((m) => m.Address.Street, "Ulice a číslo popisné:", "street", "address-"));
                                    __builder3.AddMarkupContent(74, "\r\n                                            ");
                                    __builder3.AddContent(75, RenderField((m) => m.Address.City, "Město:", "city", "address-"));
                                    __builder3.AddMarkupContent(76, "\r\n                                            ");
                                    __builder3.AddContent(77, RenderField((m) => m.Address.PostCode, "PSČ:", "postcode", "address-"));
                                    __builder3.CloseElement();
                                    // The validator decides whether the company option exists at
                                    // all.
                                    if (ModelValidator.RenderField<TModel>((m) => m.UseCompanyInfo))
                                    {
                                        // The checkbox and its label render only when the
                                        // validator allows the company option. When it does not,
                                        // the company fields below are skipped too, even if
                                        // `UseCompanyInfo` is already true.
                                        __builder3.OpenElement(78, "div");
                                        __builder3.AddAttribute(79, "class", "order-box-selection order-box-selection-company");
                                        __builder3.OpenElement(80, "input");
                                        __builder3.AddAttribute(81, "class", "order-company-info");
                                        __builder3.AddAttribute(82, "id", "useCompanyInfo");
                                        __builder3.AddAttribute(83, "type", "checkbox");
                                        __builder3.AddAttribute(84, "checked", model.UseCompanyInfo);
                                        // The change goes through `StoreModel` with a setter
                                        // lambda instead of being assigned directly.
                                        // `ChangeEventArgs.Value` is an object, and for a checkbox
                                        // it carries a bool, hence the cast.
                                        __builder3.AddAttribute(85, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async (e) => await StoreModel(model, (m) => m.UseCompanyInfo = (bool)e.Value)));
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(86, "\r\n                                                ");
                                        __builder3.OpenElement(87, "label");
                                        __builder3.AddAttribute(88, "for", "useCompanyInfo");
                                        __builder3.AddAttribute(89, "class", "order-company-info");
                                        __builder3.AddContent(90, Label("order-as-company", "Nakupuji na firmu"));
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(91, "\r\n                                                <div class=\"cl\"></div>");
                                        __builder3.CloseElement();
                                        // Company fields appear only while the checkbox is ticked.
                                        // Unticking hides them on the next render; nothing here
                                        // clears their values.
                                        if (model.UseCompanyInfo)
                                        {
                                            __builder3.OpenElement(92, "div");
                                            __builder3.AddAttribute(93, "class", "order-box-company");
                                            // Company name is read from `Address.Company`, the
                                            // billing address, but uses the "company-" prefix so
                                            // it is grouped with `IC` and `DIC`.
                                            __builder3.AddContent(94, RenderField((m) => m.Address.Company, "Firma", "company", "company-"));
                                            __builder3.AddMarkupContent(95, "\r\n                                                    ");
                                            __builder3.AddContent(96, RenderField((m) => m.IC, "IČ", "ic", "company-"));
                                            __builder3.AddMarkupContent(97, "\r\n                                                    ");
                                            __builder3.AddContent(98, RenderField((m) => m.DIC, "DIČ", "dic", "company-"));
                                            __builder3.CloseElement();
                                        }
                                    }
                                    // Works the same way as the company option: the validator
                                    // decides whether the alternate delivery address can be
                                    // offered.
                                    if (ModelValidator.RenderField<TModel>((m) => m.UseDeliveryAddress))
                                    {
                                        __builder3.OpenElement(99, "div");
                                        __builder3.AddAttribute(100, "class", "order-box-selection order-box-selection-delivery");
                                        __builder3.OpenElement(101, "input");
                                        __builder3.AddAttribute(102, "class", "order-company-info");
                                        __builder3.AddAttribute(103, "id", "useDelivery");
                                        __builder3.AddAttribute(104, "type", "checkbox");
                                        __builder3.AddAttribute(105, "checked", model.UseDeliveryAddress);
                                        // Stored through `StoreModel` like the company flag, so
                                        // both checkboxes follow the same update route.
                                        __builder3.AddAttribute(106, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async (e) => await StoreModel(model, (m) => m.UseDeliveryAddress = (bool)e.Value)));
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(107, "\r\n                                                ");
                                        __builder3.OpenElement(108, "label");
                                        __builder3.AddAttribute(109, "for", "useDelivery");
                                        __builder3.AddAttribute(110, "class", "order-company-info");
                                        __builder3.AddContent(111, Label("order-delivery-address", "Dodat zboží na jinou adresu"));
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(112, "\r\n                                                <div class=\"cl\"></div>");
                                        __builder3.CloseElement();
                                        if (model.UseDeliveryAddress)
                                        {
                                            __builder3.OpenElement(113, "div");
                                            __builder3.AddAttribute(114, "class", "order-box-delivery");
                                            // Mirrors the billing fields, plus a `Company` field,
                                            // on `DeliveryAddress` with the "delivery-address-"
                                            // prefix, so its names stay apart from the billing
                                            // ones that share names such as "name" and "city".
                                            __builder3.AddContent(115, RenderField((m) => m.DeliveryAddress.Name, "Jméno", "name", "delivery-address-"));
                                            __builder3.AddMarkupContent(116, "\r\n                                                    ");
                                            __builder3.AddContent(117, RenderField((m) => m.DeliveryAddress.Surname, "Příjmení", "surname", "delivery-address-"));
                                            __builder3.AddMarkupContent(118, "\r\n                                                    ");
                                            __builder3.AddContent(119, RenderField((m) => m.DeliveryAddress.Company, "Firma", "company", "delivery-address-"));
                                            __builder3.AddMarkupContent(120, "\r\n                                                    ");
                                            __builder3.AddContent(121, RenderField((m) => m.DeliveryAddress.Phone, "Telefon", "phone", "delivery-address-"));
                                            __builder3.AddMarkupContent(122, "\r\n                                                    ");
                                            __builder3.AddContent(123, RenderField((m) => m.DeliveryAddress.Street, "Ulice a číslo popisné", "street", "delivery-address-"));
                                            __builder3.AddMarkupContent(124, "\r\n                                                    ");
                                            __builder3.AddContent(125, RenderField((m) => m.DeliveryAddress.City, "Město", "city", "delivery-address-"));
                                            __builder3.AddMarkupContent(126, "\r\n                                                    ");
                                            __builder3.AddContent(127, RenderField((m) => m.DeliveryAddress.PostCode, "PSČ", "postcode", "delivery-address-"));
                                            __builder3.CloseElement();
                                        }
                                    }
                                    // Closes "order-left". The note box that follows sits beside
                                    // it inside "order-box" rather than within the left column.
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(128, "\r\n\r\n                                    ");
                                    __builder3.OpenElement(129, "div");
                                    __builder3.AddAttribute(130, "class", "order-box-note");
                                    // Note is the only field using the text-area editor. It passes
                                    // an empty name and an empty prefix, unlike every other
                                    // `RenderField` call.
                                    __builder3.AddContent(131, RenderField((m) => m.Note, "Poznámka", "", "", FieldEditorType.TextArea));
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(132, "\r\n                                    <div class=\"cl\"></div>");
                                    __builder3.CloseElement();
                                }
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(133, "\r\n                        <div class=\"cl\"></div>");
                    }));
                    __builder2.CloseComponent();
                }
                else
                {
                    // Reached when a model exists but delivery or payment is missing. The outer
                    // div already carries "personal-data-box-hidden" from the class logic above.
                    __builder2.OpenElement(134, "div");
                    __builder2.AddAttribute(135, "class", "payment-no-delivery");
                    __builder2.AddContent(136, Label("order-select-delivery-and-payment", "Nejprve zvolte dopravu a platbu."));
                    __builder2.CloseElement();
                }
            }
            else
            {
                // A null model, for example before the order data has loaded, gets the loading
                // placeholder under the "order-deliveries" key instead of a form.
                __builder2.AddContent(137, ContentLoading("order-deliveries"));
            }
            // Closes the outer box div. All three branches end here, so the heading and state
            // content are always wrapped together.
            __builder2.CloseElement();
            __builder2.AddMarkupContent(138, "\r\n");
        };
    }

    #endregion
}
