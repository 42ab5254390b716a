/*
 * Keeps a product listing's sort, filter and render data together.
 */
namespace Elvavex.Shop.Models
{
    public class ProductsStoredState
    {
        public SortModel Sort { get; set; }
        public FilterModel Filter { get; set; }
        public ProductModel Data { get; set; }
    }
}
