/*
 * Delivery service that renders a pickup-place component for an order. It checks that a place was
 * chosen when the order uses one of the configured delivery ids. ZasilkovnaOptions and Vendor hold
 * the settings carried by the service. ValidateAsync stores a result per order model, and
 * RenderService hands it to the component as IsValid, so a model that was never validated renders
 * as valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Elvavex.Shop.Components.Delivery;
using Elvavex.Shop.Models;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Shop.Services.DeliveryServices
{
    public class ZasilkovnaOptions
    {
        public string language { get; set; }
        public List<Vendor> vendors { get; set; } = new List<Vendor>();

        public string valueFormat { get; set; }
        public string view { get; set; }
    }

    public class Vendor
    {
        public Vendor(string country, string group = null)
        {
            this.country = country;
            this.group = group;
        }

        public string country { get; set; }
        public string group { get; set; }
    }

    public class ZasilkovnaDelivery : IDeliveryService
    {
        public string Key { get; set; }
        public string ApiKey { get; set; }
        public int[] DeliveryIds { get; set; }
        public ZasilkovnaOptions Options { get; set; }

        public string ApiLibraryUrl { get; set; } = "https://widget.packeta.com/v6/www/js/library.js";

        // The last result per order model: one instance of this service serves every customer.
        readonly ConditionalWeakTable<IOrderModel, StrongBox<bool>> isValid = new();

        public ZasilkovnaDelivery(string key) 
        {
            Key = key;
        }
        /// <summary>
        /// Fills in default options: modal view, language "cs", a single vendor for country "cz"
        /// and a fixed value format.
        /// </summary>
        public ZasilkovnaDelivery(string key, string apiKey, params int[] deliveryIds)
            : this(key)
        {
            this.ApiKey = apiKey;
            this.DeliveryIds = deliveryIds;
            this.Options = new ZasilkovnaOptions()
            { language = "cs", view="modal",
                valueFormat= "\"Packeta\",id,carrierId,carrierPickupPointId,name,city,street",
                vendors = { new Vendor("cz") } };

        }
        /// <summary>
        /// The three-argument constructor runs first, so its default options are built and then
        /// replaced by the given ones.
        /// </summary>
        public ZasilkovnaDelivery(string key, string apiKey, ZasilkovnaOptions options, params int[] deliveryIds)
            : this(key, apiKey, deliveryIds)
        {
            Options= options;
        }

        public RenderFragment RenderService<TModel>(TModel model) where TModel : IOrderModel
        {
            // A registered Zasilkovna instance, if any, only supplies its runtime type, so a
            // subclass can replace the component; the instance itself is not rendered.
            Zasilkovna comp = Environment.GetService<Zasilkovna>();
            // The IsValid lookup runs each time the fragment renders, not when RenderService is
            // called. It therefore reflects the latest ValidateAsync result for the same model
            // instance.
            return builder =>
            {
                builder.OpenComponent(0, comp?.GetType() ?? typeof(Zasilkovna));
                builder.AddAttribute(1, "Service", this);
                builder.AddAttribute(2, "Model", model);
                // Passes the model's last result from ValidateAsync, which stays true until a
                // validation fails.
                builder.AddAttribute(3, "IsValid", !isValid.TryGetValue(model, out var valid) || valid.Value);
                builder.CloseComponent();
            };
        }

        public Task<bool> ValidateAsync<TModel>(TModel model) where TModel : IOrderModel
        {
            // Only the configured delivery ids require a chosen pickup place. For other ids the
            // model's previous result is returned unchanged, so a failure persists. DeliveryIds
            // must not be null here.
            var valid = isValid.GetValue(model, m => new StrongBox<bool>(true));
            // For example, with DeliveryIds {3, 7} and CurrentDeliveryId 7, a blank or whitespace
            // DeliveryPlace stores false. With CurrentDeliveryId 5, the stored value is returned
            // as it is.
            if (DeliveryIds.Contains(model.CurrentDeliveryId))
                valid.Value = !string.IsNullOrWhiteSpace(model.DeliveryPlace);
            return Task.FromResult(valid.Value);
        }
    }
}
