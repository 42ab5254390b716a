/*
 * Groups a basket with its product and basket configs and the site; IsEmpty only checks that
 * Basket is null, not whether it holds items.
 */
using Elvavex.Shop.Configs;
using Elvavex.Sites;
using Elvavex.Web.Models;

namespace Elvavex.Shop.Models
{
    public class BasketModel : IComponentModel
    {
        public Basket Basket { get; set; }
        public ProductConfig ProductConfig { get; set; }
        public BasketConfig Config { get; set; }
        public Site Site { get; set; }
        public bool IsEmpty { get => this.Basket == null; }

        public BasketModel()
        {
        }
    }
}
