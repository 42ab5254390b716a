/*
 * Picks the configured delivery services that apply to an order delivery, filtering the shop
 * options' delivery-service entries to those whose DeliveryIds contain the given id; the result
 * can be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Models;
using Elvavex.Shop.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Elvavex.Shop.Services
{
    public class DeliveryServiceManager
    {
        private ShopOptions shopOptions;

        public DeliveryServiceManager(IOptions<ShopOptions>  shopOptions)
        {
            this.shopOptions = shopOptions.Value;
            
        }
        public IEnumerable<IDeliveryService> GetDeliveryServices(int orderDeliveryId) => shopOptions.DeliveryServices.Values.Where(it => it.DeliveryIds.Contains(orderDeliveryId));
    }
}
