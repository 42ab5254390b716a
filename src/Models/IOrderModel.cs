/*
 * A settable-property contract for one checkout order: contact and validation state, billing and
 * delivery addresses, company and note fields, chosen delivery and payment with their option
 * lists, basket, currency, user and the resulting Order. It declares no methods, so it puts no
 * call order or checks on its implementers.
 */
using System.Collections.Generic;

using Elvavex.Shop.Configs;
using Elvavex.Web.Models;

namespace Elvavex.Shop.Models
{
    public interface IOrderModel
    {
        string ModuleKey { get; set; }
        string SiteName { get; set; }
        string RepositoryName { get; set; }
        int CurrentPage { get; set; }

        string Email { get; set; }
        bool EmailValidated { get; set; }

        Address Address { get; set; }
        /// <summary>
        /// Held apart from Address; the separate UseDeliveryAddress flag tells which one applies.
        /// </summary>
        Address DeliveryAddress { get; set; }

        bool UseDeliveryAddress { get; set; }

        string IC { get; set; }
        string DIC { get; set; }
        string Note { get; set; }

        string RedirectUrl { get; set; }

        bool RegisterUser { get; set; }

        int CurrentDeliveryId { get; set; }
        int CurrentPaymentId { get; set; }

        string DeliveryPlace { get; set; }
        string DeliveryPlaceData { get; set; }

        string Password { get; set; }

        string MemberUUID { get; set; }

        bool UseCompanyInfo { get; set; }

        bool ConditionAgreement { get; set; }

        bool NewsletterAgreement { get; set; }

        /// <summary>
        /// Payments and AllPayments share one type and are set independently; nothing here relates
        /// them.
        /// </summary>
        IEnumerable<OrderPayment> Payments { get; set; }
        IEnumerable<OrderPayment> AllPayments { get; set; }

        IEnumerable<OrderDelivery> AllDeliveries { get; set; }
        IEnumerable<OrderDelivery> Deliveries { get; set; }

        /// <summary>
        /// CurrentDeliveryId and CurrentDelivery can each be set alone, so this contract does not
        /// keep them in step.
        /// </summary>
        OrderDelivery CurrentDelivery { get; set; }
        OrderPayment CurrentPayment { get; set; }

        Order Order { get; set; }

        BasketModel BasketModel { get; set; }

        FrontCurrency FrontCurrency { get; set; }

        bool Initialized { get; set; }

        IUser User { get; set; }

        string MessageAfterSave { get; set; }
    }
}
