/*
 * Builds the admin edit form for a Product. GetFields yields fields lazily in display order: base
 * fields, then a category tree lookup and an optional multi-category editor when the module has a
 * tree config, then prices, texts, and the variant, parameter and related-product editors that
 * ShopOptions switches on. The edited product, read once at the start, is captured by later
 * closures that link new variants and related products to it. RefreshTarget reloads an existing
 * product with its variants and parameter values before editing. CreateNew gives new products an
 * amount of 1 and a 21% VAT rate.
 */
using System.Collections.Generic;
using Elvavex.Shop.Models;
using Elvavex.Web.Models;
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Services;
using Elvavex.Contents;
using Microsoft.EntityFrameworkCore;
using Elvavex.WebModules.Editables.Options;
using Microsoft.Extensions.Options;
using Elvavex.WebModules.Components.Editors;
using Elvavex.WebModules.Models;
using System.Linq;

namespace Elvavex.Shop.Models
{
    public class ProductEditable : ContentEditable<Product>
    {
        protected ShopService shopService;
        private ShopOptions shopOptions;

        public ProductEditable(ShopService shopService, IOptions<ShopOptions> shopOptions)
        {
            this.shopService = shopService;
            this.shopOptions = shopOptions.Value;
        }

        /// <summary>
        /// Offered as check boxes for ProductAction. The array is static and public, so every
        /// instance shares it.
        /// </summary>
        public static string[] ProductActions = new string[]
        {
            "Akce",
            "Sleva",
            "Výprodej",
        };

        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            // Read once per enumeration. HasVariants and IsDummy decide which fields appear, and
            // the OnNewItem and OnGetData closures below keep using this same object.
            var target = context.GetTarget<Product>();


            yield return this.ContentField(it => it.Title).WithNotNull("Název produktu je povinný");
            yield return this.ContentField(it => it.Code);
            yield return this.ContentField(it => it.CodeEan);

            yield return this.ContentField(it => it.Sequence).WithEditor(EditFieldType.Number);

            yield return this.ContentField(it => it.Published);
            yield return this.ContentField(it => it.Image).WithImageEditor();

            yield return this.ContentField(it => it.ProductAction).WithTitle("Štítky").WithLookupEditor(() => new StringLookupOptions(ProductActions)
            { 
                LookupType = LookupType.CheckBox,
                AllowNull = true,
            });

            // Category fields need a module key. The ProductConfig is built from the site name and
            // module key, and any null along the way simply leaves out the tree lookups.
            if (!string.IsNullOrEmpty(context.ModuleKey))
            {
                var productConfig = new ProductConfig()
                {
                    SiteName = context.SiteName,
                    ModuleKey = context.ModuleKey,
                }.AsActual();

                var treeConfig = productConfig?.GetTreeConfig();
                if (treeConfig != null)
                {
                    yield return this.ContentField(it => it.TreeUUID).WithTreeLookupEditor(context, o =>
                    {
                        o.AllowNull = false;
                        o.FolderName = treeConfig.FolderName;
                    });

                    // Extra categories need both the shop option and a real target, not a dummy.
                    if (shopOptions.AllowMultiCategory && target.IsDummy == false)
                    {
                        var opts = new MultiCategoryOptions(treeConfig, productConfig);
                        yield return new EditableFieldInfo()
                            .WithoutGrid()
                            .WithTitle("Další kategorie")
                            .WithCustomEditor<MultiCategoryEditor>(new ControlParam<MultiCategoryOptions>(opts));
                    }
                }
            }

            // The select list for Availability is always empty here.
            yield return this.ContentField(it => it.Availability).WithSelectItems((t, f, s) =>
            {
                return Enumerable.Empty<FieldSelectItem>();
            });



            // When the shop uses variants and this product has some, PriceWithVat gets a plain
            // text editor. Otherwise it keeps its default editor. Amount below follows the same
            // rule.
            if(shopOptions.VariantType != ShopVariantType.None && target.HasVariants == true)
            yield return this.ContentField(it => it.PriceWithVat)
                .WithEditor(EditFieldType.Text)
                .WithGroup("Ceny");
            else yield return this.ContentField(it => it.PriceWithVat)
                .WithGroup("Ceny");

            // Rates are stored as fractions, e.g. 21% is 0.21m, the same value CreateNew sets.
            yield return this.ContentField(it => it.VatRate)
                .WithGroup("Ceny")
                .WithEditor(EditFieldType.Select)
                .WithSelectItems((t, f, s) => new List<FieldSelectItem>()
                { 
                    new FieldSelectItem() { Value = 0.21m, Title = "Sazba 21%" }, 
                    new FieldSelectItem() { Value = 0.12m, Title = "Sazba 12%" }, 
                    new FieldSelectItem() { Value = 0m, Title = "Sazba 0%" }
                });

            if (shopOptions.VariantType != ShopVariantType.None && target.HasVariants == true)
                yield return this.ContentField(it => it.Amount).WithEditor(EditFieldType.Text)
                    .WithGroup("Ceny");
            else yield return this.ContentField(it => it.Amount).WithGroup("Ceny");


            yield return this.ContentField(it => it.ShortText).WithGroup("Texty").WithHtmlEditor();
            yield return this.ContentField(it => it.Text).WithGroup("Texty").WithHtmlEditor();

            yield return this.ContentField(it => it.Notes).WithGroup("Poznámky").WithEditor(EditFieldType.TextArea);

            // Only ShopVariantType.Variants adds a variant editor. Every other value adds nothing
            // here.
            switch (shopOptions.VariantType)
            {
                case ShopVariantType.Variants:
                    yield return this.Field(it => it.Variants).WithGroup("Varianty produktu").WithMultiObjectEditor<ProductVariant>(opts => 
                    {
                        opts.OnGetFields = getVariantFields;
                        // A new variant is linked to the edited product and added to its
                        // collection at once; as for RelatedProducts below, the list is created
                        // on first add.
                        opts.OnNewItem = (ed, v) =>
                        {
                            v.ProductUUID = target?.UUID;
                            target.Variants ??= new List<ProductVariant>();
                            target.Variants.Add(v);
                            return v;
                        };
                    });
                    break; 
            }

            if(shopOptions.AllowParameters == true)
            {
                yield return this.Field(it => it.ParameterValues)
                    .WithGroup("Parametry produktu")
                    .WithCustomEditor<ParametersEditor>();
            }

            if(shopOptions.AllowRelatedProducts == true)
            {
                yield return this.Field(it => it.RelatedProducts)
                    .WithGroup("Související produkty")
                    .WithMultiObjectEditor<RelatedProduct>(opts =>
                    {
                        opts.OnGetFields = getRelatedFields;
                        // Same pattern as for variants. A new related item gets the product's UUID
                        // and is appended to its list, which is created on first use.
                        opts.OnNewItem = (ed, v) =>
                        {
                            v.ProductUUID = target?.UUID;
                            target.RelatedProducts ??= new List<RelatedProduct>();
                            target.RelatedProducts.Add(v);
                            return v;
                        };
                        // Lists only the published related items for this product, always from the
                        // "base" repository. Related is included so the grid template in
                        // getRelatedFields can show its title.
                        opts.OnGetData = async (dataCtx) =>
                        {
                            var productUUID = target?.UUID;
                            using (var ctx = RepositoryDbContext.Create("base"))
                            {
                                return ctx.Set<RelatedProduct>().Include(v => v.Related).Where(it => it.ProductUUID == productUUID && it.Published == true).ToList();
                            }
                        };
                    });
            }
        }

        IEnumerable<EditableFieldInfo> getRelatedFields(IEditable<RelatedProduct> ed)
        {
            // The grid shows the linked product's title, or an empty string when Related is not
            // loaded.
            yield return ed.ContentField<RelatedProduct>(it => it.RelatedProductUUID)
                    .WithGridTemplate<RelatedProduct>(it => (it.Related?.Title ?? ""));
        }

        IEnumerable<EditableFieldInfo> getVariantFields(IEditable<ProductVariant> ed)
        {
            yield return ed.ContentField<ProductVariant>(it => it.Title);
            yield return ed.ContentField<ProductVariant>(it => it.Code);
            yield return ed.ContentField<ProductVariant>(it => it.Amount);
            yield return ed.ContentField<ProductVariant>(it => it.PriceWithVat);
        }

        IEnumerable<EditableFieldInfo> getParametersFields(IEditable<ParameterValue> ed)
        {
            yield return
                ed.ContentField<ParameterValue>(it => it.ParameterUUID)
                .WithLookupEditor<Parameter>(o => 
                {
                    o.AllowNull = false;
                    o.LookupType = LookupType.LookupEditor;
                    o.LookupKey = nameof(Parameter.UUID);
                    o.LookupFields = new[] { nameof(Parameter.Title) };
                    return o;
                });

            yield return
                ed.ContentField<ParameterValue>(it => it.Value);
        }

        /// <summary>
        /// The title depends on ForCreate. The delete prompt quotes the product's title.
        /// </summary>
        public override EditableOptions GetOptions(EditableContext context)
        {
            return new EditableOptions()
            {
                EditTitle = context.ForCreate ? "Nový produkt" : "Upravit produkt",
                EditDescription = "",
                OnGetDeleteConfirm = (m) =>
                {
                    var it = m.GetTarget<Product>();
                    return "Opravdu chcete odstranit produkt: '" + it.Title + "'?";
                }
            };
        }

        public override void RefreshTarget(EditableContext context)
        {
            // Only existing products are reloaded, by UUID from their own repository, with
            // Variants and ParameterValues included. If no row matches, FirstOrDefault leaves
            // Target null.
            if (context.Target != null && context.ForCreate == false)
            {
                var product = context.Target as Product;
                using (var ctx = RepositoryDbContext.Create(product.Repository))
                {
                    product = ctx.Set<Product>().Where(it => it.UUID == product.UUID).Include(it => it.Variants).Include(it => it.ParameterValues).FirstOrDefault();
                    context.Target = product;
                }
            }
        }

        /// <summary>
        /// 21m/100 gives 0.21, which matches the "Sazba 21%" select item.
        /// </summary>
        public override object CreateNew(EditableContext context)
        {
            var ret = (Product)base.CreateNew(context);
            ret.Amount = 1m;
            ret.VatRate = 21m/100;
            return ret;
        }
    }
}
