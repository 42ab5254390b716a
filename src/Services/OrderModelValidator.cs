/*
 * Checks an order form with FluentValidation rules that initRules registers when the validator is
 * built. Name, surname, street, city, post code, the condition agreement and the billing phone
 * format are checked on every order. Company fields are checked only when UseCompanyInfo is set,
 * and delivery-address fields only when UseDeliveryAddress is set. RenderField looks up a
 * property's name in DontRenderFields so a form can hide the fields listed there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvavex.Helpers;
using Elvavex.Shop.Models;
using FluentValidation;

namespace Elvavex.Shop.Services;

public class OrderModelValidator : AbstractValidator<IOrderModel>
{
    /// <summary>
    /// Entries are compared with the name ReflectionHelper.GetPropertyName returns for a property
    /// expression, so they must be written the same way.
    /// </summary>
    public List<string> DontRenderFields = new();

    /// <summary>
    /// Because the constructor calls a virtual method, an override runs before the derived class's
    /// own constructor body.
    /// </summary>
    public OrderModelValidator() => initRules();

    protected virtual void initRules()
    {
        RuleFor(m => m.Address.Name).NotEmpty().WithMessage("Jméno je povinný údaj");
        RuleFor(m => m.Address.Surname).NotEmpty().WithMessage("Příjmení je povinný údaj");
        // Fails unless the box is ticked; false is rejected.
        RuleFor(it => it.ConditionAgreement).Equal(true).WithMessage("Souhlas je povinný");
        RuleFor(m => m.Address.Street).NotEmpty().WithMessage("Adresa je povinný údaj");
        RuleFor(m => m.Address.City).NotEmpty().WithMessage("Město je povinný údaj");
        // "12345" and "123 45" pass; anything after the five digits (like "123456") does not.
        RuleFor(m => m.Address.PostCode).NotEmpty().WithMessage("PSČ je povinný údaj")
                                        .Matches("^\\d{3} ?\\d{2}$").WithMessage("Chybný formát PSČ");
        When(m => m.UseCompanyInfo, () =>
        {
            RuleFor(m => m.Address.Company).NotEmpty().WithMessage("Název firmy je povinný údaj");

            RuleFor(m => m.IC).NotEmpty().WithMessage("IČ je povinný údaj")
                              .Matches("^[0-9]{8}$").WithMessage("Chybný formát IČ");

            // Matches lets null through, so a missing DIC passes, while "AB12345678" (two letters,
            // 8–10 digits) is needed otherwise.
            RuleFor(m => m.DIC).Matches("^[a-zA-Z]{2}[0-9]{8,10}$").WithMessage("Chybný formát DIČ");
        });



        When(m => m.UseDeliveryAddress, () =>
        {
            RuleFor(m => m.DeliveryAddress.Street).NotEmpty().WithMessage("Dodací adresa je povinný údaj");
            RuleFor(m => m.DeliveryAddress.City).NotEmpty().WithMessage("Město pro dodací adresu je povinný údaj");
            RuleFor(m => m.DeliveryAddress.PostCode).NotEmpty().WithMessage("PSČ pro dodací adresu je povinný údaj")
                                                    .Matches("^\\d{3} ?\\d{2}$").WithMessage("Chybný formát PSČ");

            // Accepts an optional three-digit "+" prefix and then nine digits in groups of three,
            // so "+420 123 456 789" and "123456789" both pass.
            RuleFor(m => m.DeliveryAddress.Phone).Matches("^(\\+[0-9]{3})? ?[0-9]{3} ?[0-9]{3} ?[0-9]{3}$").WithMessage("Chybný formát telefonního čísla");
        });

        // Outside every When block, so the billing phone is checked on each order; a null phone
        // passes.
        RuleFor(m => m.Address.Phone).Matches("^(\\+[0-9]{3})? ?[0-9]{3} ?[0-9]{3} ?[0-9]{3}$").WithMessage("Chybný formát telefonního čísla");
    }

    /// <summary>
    /// Returns false only when the property's name is listed in DontRenderFields.
    /// </summary>
    public virtual bool RenderField<T>(System.Linq.Expressions.Expression<Func<T, object>> property)
            where T : IOrderModel
        => !DontRenderFields.Any(it => it == ReflectionHelper.GetPropertyName(property));





}
