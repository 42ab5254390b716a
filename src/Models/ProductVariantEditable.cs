/*
 * Edits a single ProductVariant through five fields: title, code, EAN, price with VAT and amount.
 * It also sets the form titles and the delete prompt. After a variant is posted, OnEvent asks
 * ProductService to update the parent product from its variants, then refreshes the parent
 * editor's data so it shows the change. Base event handling always runs last.
 */
using Elvavex.Shop.Configs;
using Elvavex.Shop.Services;
using Elvavex.Web.Models;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvavex.Shop.Models
{
    public class ProductVariantEditable : ContentEditable<ProductVariant>
    {
        ProductService productService;

        public ProductVariantEditable(
            ProductService productService)
        {
            this.productService = productService;
        }

        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.ContentField(it => it.Title);
            yield return this.ContentField(it => it.Code);
            yield return this.ContentField(it => it.CodeEan);
            yield return this.ContentField(it => it.PriceWithVat);
            yield return this.ContentField(it => it.Amount);
        }

        public override EditableOptions GetOptions(EditableContext context)
        {
            return new EditableOptions()
            {
                EditTitle = context.ForCreate ? "Nová varianta produktu" : "Upravit variantu produktu",
                EditDescription = "",
                OnGetDeleteConfirm = (m) =>
                {
                    var it = m.GetTarget<ProductVariant>();
                    return "Opravdu chcete odstranit variantu produktu: '" + it.Title + "'?";
                }
            };
        }

        public override async Task OnEvent(EditableEventArgs e)
        {
            var target = e.Context.GetTarget<ProductVariant>();
            switch (e.EventType)
            {
                case EditableEventType.Post:
                    // Runs before the parent refresh, so the refreshed parent data reflects the
                    // updated product.
                    productService.UpdateProductOnVariants(target.ProductUUID, target.Repository);
                    if(e.Context?.ParentContext != null)
                    {
                        // Only when this editor is nested inside a parent context.
                        await e.Context.ParentContext.RefreshDataAsync();
                    }
                    break;
            }

            // Reached for every event type, including Post.
            await base.OnEvent(e);
        }
    }
}
