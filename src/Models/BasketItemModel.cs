/*
 * Pairs one BasketItem with its surrounding BasketModel, so item-level code reaches the basket,
 * its configs and the site through one object.
 */
using Elvavex.Shop.Configs;
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Elvavex.Shop.Models
{
    public class BasketItemModel
    {
        public BasketModel BasketModel { get; set; }
        public BasketItem BasketItem { get; set; }

        public BasketItemModel(BasketModel basketModel, BasketItem basketItem)
        {
            this.BasketModel = basketModel;
            this.BasketItem = basketItem;
        }
    }
}
