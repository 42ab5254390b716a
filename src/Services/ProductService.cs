/*
 * Recomputes a product's summary fields from its variants and saves it. A context is opened for
 * the given repository and disposed afterwards, and an unknown UUID saves nothing.
 */
using System.Linq;
using Elvavex.Contents;
using Elvavex.Shop.Models;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Shop.Services
{
    public class ProductService
    {
        public virtual void UpdateProductOnVariants(string productUUID, string repository = "base")
        {
            using (RepositoryDbContext context = RepositoryDbContext.Create(repository))
            {       
                Product product = context.Set<Product>().Include(it => it.Variants).FirstOrDefault(it => it.UUID == productUUID);
                if (product != null)
                {
                    // With variants priced 100 and 80 and amounts 2 and 3, the product gets price
                    // 80 and amount 5. With no variants, only HasVariants is set to false, and
                    // price and amount keep their values.
                    product.HasVariants = product.Variants.Any();
                    if(product.HasVariants == true)
                    {
                        product.PriceWithVat = product.Variants.Min(it => it.PriceWithVat);
                        product.Amount = product.Variants.Sum(it => it.Amount);
                    }
                    context.Save(product);
                }                
            }
        }

    }
}
