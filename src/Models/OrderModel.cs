/*
 * Holds the state of a checkout form: billing and delivery addresses, company details, agreements,
 * the note, and the chosen delivery and payment as ids. The properties marked JsonIgnore carry
 * loaded objects, such as the offered and current deliveries and payments, the created Order, the
 * basket model, currency and user, and are left out of System.Text.Json output. Only the plain
 * values and ids are kept when the model is serialized. The loaded objects have to be set again
 * after deserializing.
 */
using System.Collections.Generic;
using Elvavex.Shop.Configs;
using System.Text.Json.Serialization;
using Elvavex.Web.Models;
using Elvavex.Helpers;

namespace Elvavex.Shop.Models
{
    public class OrderModel : IOrderModel, IComponentModel
    {
        public string ModuleKey { get; set; } = ElvavexShopHelpers.DefaultModuleKey;
        public string SiteName { get; set; } = "base";

        public int CurrentPage { get; set; } = 0;
        public bool EmailValidated { get; set; } = false;

        public Address Address { get; set; } = new Address();

        public Address DeliveryAddress { get; set; } = new Address();
        /// <summary>
        /// DeliveryAddress is always created as an empty Address. This flag decides whether it is
        /// used in place of Address.
        /// </summary>
        public bool UseDeliveryAddress { get; set; } = false;

        public string RedirectUrl { get; set; } = "/";

        public string Email { get; set; }

        public bool RegisterUser { get; set; } = false;
        public bool UseCompanyInfo { get; set; } = false;
        public string IC { get; set; }
        public string DIC { get; set; }

        public bool ConditionAgreement { get; set; } = false;
        public bool NewsletterAgreement { get; set; } = false;

        public string Note { get; set; }

        /// <summary>
        /// Only the id is serialized. CurrentDelivery holds the matching loaded object and is not
        /// serialized.
        /// </summary>
        public int CurrentDeliveryId { get; set; }
        public string DeliveryPlace { get; set; }
        public string DeliveryPlaceData { get; set; }

        public int CurrentPaymentId { get; set; }

        public string Password { get; set; }



        [JsonIgnore]
        public IEnumerable<OrderPayment> Payments { get; set; }
        [JsonIgnore]
        public IEnumerable<OrderPayment> AllPayments { get; set; }
        [JsonIgnore]
        public IEnumerable<OrderDelivery> AllDeliveries { get; set; }
        [JsonIgnore]
        public IEnumerable<OrderDelivery> Deliveries { get; set; }
        [JsonIgnore]
        public OrderDelivery CurrentDelivery { get; set; }
        [JsonIgnore]
        public OrderPayment CurrentPayment { get; set; }

        [JsonIgnore]
        public Order Order { get; set; }
        /// <summary>
        /// This attribute applies to Basket after the blank line. Basket is read through
        /// BasketModel, so it throws a NullReferenceException whenever BasketModel is unset.
        /// </summary>
        [JsonIgnore]

        public Basket Basket => this.BasketModel.Basket;
        [JsonIgnore]
        public BasketModel BasketModel { get; set; }
        [JsonIgnore]
        public FrontCurrency FrontCurrency { get; set; }

        public string MemberUUID { get; set; }
        public string RepositoryName { get; set; }

        [JsonIgnore]
        public IUser User { get; set; }


        /// <summary>
        /// IsEmpty has no setter and starts as false, so it is false for every OrderModel.
        /// </summary>
        public bool IsEmpty { get; } = false;

        /// <summary>
        /// Zda objednávka již byla předaná k vytvoření.
        /// </summary>
        [JsonIgnore]
        public bool Initialized { get; set; } = false;

        /// <summary>
        /// Flag změny skladu. True-sníží sklad odebrané položky objednávky.
        /// </summary>
        public bool UpdateStoreAmount { get; set; } = false;

        [JsonIgnore]
        public string MessageAfterSave { get; set; }
    }
}
