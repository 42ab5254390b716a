/*
 * Render model for a Product; RenderModelBase supplies everything.
 */
using Elvavex.Contents;
using Elvavex.Shop.Configs;

namespace Elvavex.Shop.Models
{
    public class ProductModel : RenderModelBase<Product>
    {
    }
}
