/*
 * Links a product, identified by ProductUUID, to another product identified by RelatedProductUUID,
 * which loads as Related. Product.RelatedProducts collects these links by ProductUUID.
 */
using Elvavex.Contents;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elvavex.Shop.Models
{
    public class RelatedProduct : ContentBase 
    {
        [Elvavex.Contents.ForeignKey("RelatedProductUUID")]
        public Product Related { get; set; }

        public virtual string ProductUUID { get; set; }

        public virtual string RelatedProductUUID { get; set; }
        public override int Priority => 2;

        public RelatedProduct() : base("RelatedProduct")
        {
            Repository = "base";
        }
    }
}
