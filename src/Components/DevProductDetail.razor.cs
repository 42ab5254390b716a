/*
 * Renders the detail page of one shop product, found by the user key in the route, with its
 * variants, price, quantity spinner, basket button, gallery and related products.
 * OnInitializedAsync loads the product, builds Model, sets SEO and navigation, and picks a variant
 * from the URL fragment. customizeSet decides which related data is loaded with the product, and
 * renderComponent reads that data. The fields product, variant, amount and lightboxInitialized are
 * shared by the render fragment, the event handlers and the lifecycle methods. selectVariant
 * writes the URL fragment in the same form that initialization reads, and it clears
 * lightboxInitialized so OnAfterRenderAsync sets up the lightbox again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Models;
using Elvavex.Shop.Services;
using Elvavex.WebModules.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Http;

namespace Elvavex.Shop.Components
{
    public class DevProductDetail : FrontComponentContentBase<Configs.ProductConfig, Models.Product>
    {
        /// <summary>
        /// Set once during initialization, or kept if it is already non-null. The variant select,
        /// inStock, AddToBasket and the related-products block read it directly.
        /// </summary>
        protected Product? product = null;
        /// <summary>
        /// Stays null when the product has no variants. Otherwise the price and inStock use it in
        /// place of the product's own values.
        /// </summary>
        protected ProductVariant? variant = null;
        protected GalleryConfig? galleryConfig;

        /// <summary>
        /// Makes the lightbox JS call run once per render cycle. selectVariant resets it so the
        /// next render calls it again.
        /// </summary>
        protected bool lightboxInitialized = false;

        [Inject] IOptions<ShopOptions>? shopOptions { get; set; } = null;
        [Inject] BasketService? basketService { get; set; } = null;

        /// <summary>
        /// Quantity sent to the basket. The minus button never takes it below 1, and a successful
        /// AddToBasket sets it back to 1.
        /// </summary>
        protected int amount { get; set; } = 1;

        [Parameter]
        public ProductModel? Model { get; set; }

        protected override string ContentUserKey => "ProductUserKey";

        protected override string? getContentImage(Product content) => content.Image;

        protected override string? getContentTitle(Product content) => content.Title;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Hands Model and the detail fragment to the base RenderContent, which produces the
            // final output.
            __builder.AddContent(0, RenderContent<ProductModel>(Model, renderComponent(), null));
        }

        public override string GetEditClasses()
        {
            // Example: with a current product whose image does not exist, the result is
            // "product-detail  image-empty " followed by the base classes. With no current
            // product, or an existing image, no image class is added.
            var imageClass = "";

            if (Model?.Current != null)
                imageClass = imageService.ImageExist(Model.Current.Image) ? "" : " image-empty ";

            return "product-detail " + imageClass + base.GetEditClasses();
        }

        protected override async Task OnInitializedAsync()
        {

            // The setup steps run inside the withoutRender scope. A single StateHasChanged is
            // requested only after the scope is disposed.
            using (withoutRender())
            {
                await base.OnInitializedAsync();

                EditTitle = "Produkt";

                menuTitle = "Produkty";

                AllowList = false;
                AllowAdd = false;

                // Keeps a product that is already set. Otherwise it resolves the product from the
                // URL user key.
                product = product ?? getFromUrlUserKey();

                // Model is built even when product is null. The render fragment then skips the
                // detail markup because Current is null.
                Model = new Models.ProductModel() { Current = product, IsDetail = true};

                // Reports a 404 that quotes the route's UserKey. Execution then continues, and the
                // product != null check below skips the product-specific setup.
                if (product == null)
                {
                    var userKey = frontRequestInfoService.GetRouteValue<string>("UserKey");
                    contextService.NotFound404("Produkt '" + userKey + "' nebyl nalezen.");
                }




                if (product != null)
                {
                    await frontHtmlService.SetSeoForModel(product, site, Config, Elvavex.Web.Models.Mvc.SeoSetType.Both);

                    // The tree's navigation is added before the product's own, which sets their
                    // order. When there is no tree config, the null chain falls back to a
                    // completed task.
                    await (Config?.GetTreeConfig()?.AddNavigation(navigationService, site, product.Tree) ?? Task.CompletedTask);
                    await Config.AddNavigation(navigationService, site, product);
                    galleryConfig = Config.GetGalleryConfig();

                    // Publishes the tree key under "TreeUserKey" as a request value that other
                    // code can read.
                    if (product.Tree != null)
                        frontRequestInfoService.SetValue("TreeUserKey", product.Tree.UserKey);

                    if (product.Variants?.Any() == true)
                    {
                        // Example: the fragment "#Cervena" becomes "cervena" after ToLower. It
                        // matches a variant whose title, after FormatAsClassname and ToLower, is
                        // "cervena". An empty hash or no match falls back to the first variant.
                        var hash = Web.Helpers.UrlHelper.GetHash(navigationManager).ToLower();

                        if(!string.IsNullOrEmpty(hash))
                            variant = product.Variants.FirstOrDefault(it => it.Title.FormatAsClassname().ToLower() == hash);

                        if (variant == null)
                            variant = product.Variants.FirstOrDefault();
                    }
                }

                // Registers this config as the parent of the product's content. The UUID passed is
                // null when no product was found.
                moduleManager.SetParentContentUUID(Config.UUID, product?.UUID);
            }

            // This is the single render after setup, marshalled through InvokeAsync.
            await InvokeAsync(StateHasChanged);
        }





        /// <summary>
        /// Builds the eager-loading shape of the product query. The tree is always included.
        /// Parameter values are included when parameters are allowed, and related products are
        /// included when they are allowed. The parameter values of related products are loaded only
        /// when both options are on. Variants are loaded unless VariantType is None.
        /// renderComponent reads these navigation properties.
        /// </summary>
        protected override IQueryable<Product> customizeSet(RepositoryDbContext ctx, IQueryable<Product> dbset, bool forDetail)
        {
            IQueryable<Product> query = dbset.Include(it => it.Tree);

            if (shopOptions.Value.AllowParameters)
                query = query.Include(it => it.ParameterValues).ThenInclude(it => it.Parameter);

            if (shopOptions.Value.AllowRelatedProducts)
            {
                if(shopOptions.Value.AllowParameters)
                    query = query.Include(it => it.RelatedProducts).ThenInclude(it => it.Related).ThenInclude(it => it.ParameterValues).ThenInclude(it => it.Parameter);
                else
                    query = query.Include(it => it.RelatedProducts).ThenInclude(it => it.Related);
            }

            if (shopOptions.Value.VariantType != ShopVariantType.None)
                query = query.Include(it => it.Variants);

            return query;
        }


        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs after the first render that has a lightbox config. It runs again only after
            // selectVariant clears the flag, and the selector matches the data-lightbox value tied
            // to Config.UUID.
            if (!lightboxInitialized && Config != null && Config.IsLightbox)
            {
                lightboxInitialized = true;
                await jsRuntime.InvokeVoidIfExistAsync("lightbox", false, "[data-lightbox=\"" + Config.UUID + "\"]");
            }
        }


        /// <summary>
        /// Does not query the database. It wraps Model.Current in a one-item PagedList, or returns
        /// PagedList.Empty when there is no current product. The filter and paging arguments are
        /// ignored.
        /// </summary>
        protected override Task<PagedList<Product>> getData(Func<RepositoryDbContext, IQueryable<Product>, IQueryable<Product>>? filter = null, bool? filterVisibility = true, int? pageIndex = null)
        {
            return Task.FromResult(Model?.Current == null ? PagedList<Product>.Empty : new PagedList<Elvavex.Shop.Models.Product>(new[] { Model.Current }, 0, 0, 1));
        }

        /// <summary>
        /// No prerender cache key is produced for this component.
        /// </summary>
        protected override string? getPrerenderCacheKey()
        {
            return null;
        }

        /// <summary>
        /// Heading fragment passed to the nested DevGallery as its PreComponent. It ignores its
        /// tuple argument.
        /// </summary>
        protected virtual RenderFragment<Tuple<FrontComponentConfigBase<GalleryConfig>, object?>> getRenderGalleryMenu()
        {
            return new(t => __builder =>
            {
                __builder.AddMarkupContent(1, "<h2>Fotogalerie</h2>\r\n");
            });
        }


        /// <summary>
        /// Handler for the variant select. The option value is a variant UUID string, which is
        /// matched against product.Variants.
        /// </summary>
        protected virtual async Task selectVariant(ChangeEventArgs e)
        {
            await selectVariant(product.Variants.FirstOrDefault(it => it.UUID == (string)e.Value));
        }


        /// <summary>
        /// Stores the chosen variant and clears lightboxInitialized. It then writes the variant's
        /// lowercased class-name title as the URL fragment, the same form that OnInitializedAsync
        /// compares, so reopening the URL restores the choice. NavigateTo is called with forceLoad
        /// and replace both false.
        /// </summary>
        protected virtual async Task selectVariant(ProductVariant _variant)
        {
            variant = _variant;
            lightboxInitialized = false;

            var uriBuilder = new UriBuilder(navigationManager.Uri);
            uriBuilder.Fragment = variant.Title.FormatAsClassname().ToLower();
            navigationManager.NavigateTo(uriBuilder.ToString(), false, false);

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Compares the variant's Amount when a variant is selected, otherwise the product's
        /// Amount. Zero or less counts as out of stock.
        /// </summary>
        protected virtual bool inStock()
        {
            if (variant != null)
                return variant.Amount > 0;
            else
                return product.Amount > 0;
        }


        /// <summary>
        /// The loading overlay is shown before the basket call, and the finally block hides it
        /// whether the call succeeds or throws. The variant UUID is null for products without a
        /// variant. Any exception's message is shown in a modal, and amount is left unchanged in
        /// that case.
        /// </summary>
        public virtual async Task AddToBasket()
        {
            try
            {
                await modalService.ShowSystemLoading();

                var basket = await basketService.GetBasketAsync();

                await basketService.AddToBasketAsync(basket, product.UUID, amount, variant?.UUID);

                amount = 1;

                await InvokeAsync(StateHasChanged);
            }
            catch (Exception err)
            {
                await modalService.ShowMessageAsync("Chyba přidání do košíku", err.Message, () => Task.FromResult(true));
            }
            finally
            {
                await modalService.HideSystemLoading();
            }
        }




        /// <summary>
        /// Builds the detail markup by hand. Sequence numbers are fixed per code position, which
        /// Blazor's diffing relies on, so each call must keep a constant, distinct number. Numbers
        /// inside loops repeat on purpose. Everything except the trailing lightbox script depends
        /// on model.Current.
        /// </summary>
        protected virtual RenderFragment<ProductModel> renderComponent()
        {
            return model => __builder =>
            {
                if (model?.Current != null)
                {
                    var current = model.Current;

                    __builder.OpenElement(2, "div");
                    __builder.AddAttribute(3, "class", "detail-produktu edit-hover");
                    __builder.AddContent(4, EditItemMenu(current));

                    __builder.OpenElement(5, "div");
                    __builder.AddAttribute(6, "class", "product-img");
                    __builder.AddContent(7, Image(current, true, galleryConfig?.UUID));
                    __builder.CloseElement();

                    __builder.OpenElement(8, "div");
                    __builder.AddAttribute(9, "class", "product-detail-head");

                    __builder.OpenElement(10, "div");
                    __builder.AddAttribute(11, "class", "product-name");
                    __builder.OpenElement(12, "h1");
                    __builder.AddContent(13, current.Title);
                    __builder.CloseElement();
                    __builder.CloseElement();

                    __builder.OpenElement(14, "div");
                    __builder.AddAttribute(15, "class", "detail-sticks ");
                    // ProductAction is a "|"-separated string. Example: with "|X|Y" and X in
                    // ProductActions, a div with X's class name and the text X is emitted. Actions
                    // absent from ProductActions are never shown.
                    foreach (var it in ProductEditable.ProductActions)
                    {
                        if ((current.ProductAction ?? "").Contains("|" + it))
                        {
                            __builder.OpenElement(16, "div");
                            __builder.AddAttribute(17, "class", it.FormatAsClassname());
                            __builder.AddContent(18, it);
                            __builder.CloseElement();
                        }
                    }
                    __builder.AddMarkupContent(19, "<div class=\"cl\"></div>");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(20, "<div class=\"cl\"></div>");

                    __builder.OpenElement(21, "div");
                    __builder.AddAttribute(22, "class", "product-perex");
                    // The cast to MarkupString makes ShortText render as HTML markup rather than
                    // escaped text.
                    __builder.AddContent(23, (MarkupString)current.ShortText);
                    __builder.CloseElement();

                    __builder.OpenElement(24, "div");
                    __builder.AddAttribute(25, "class", "kod");
                    __builder.AddContent(26, current.Code);
                    __builder.CloseElement();

                    __builder.OpenElement(27, "div");
                    __builder.AddAttribute(28, "class", "product-price");
                    __builder.OpenElement(29, "div");
                    __builder.AddAttribute(30, "class", "nase-cena");
                    __builder.OpenElement(31, "span");
                    __builder.AddAttribute(32, "class", "price");
                    // Uses the variant price when a variant exists and has a value, otherwise the
                    // product price. A missing price becomes 0. N0 drops decimals and groups
                    // digits by the current culture, so 12345.6 shows as "12,346" under an English
                    // culture.
                    __builder.AddContent(33, (variant?.PriceWithVat ?? current.PriceWithVat).GetValueOrDefault().ToString("N0"));
                    __builder.AddMarkupContent(34, ",- Kč");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(35, "<span> s DPH</span>");
                    __builder.CloseElement();
                    __builder.CloseElement();

                    __builder.AddMarkupContent(36, "<div class=\"dostupnost\">TODO: Skladem</div>");

                    if (product.Variants?.Any() == true)
                    {
                        __builder.OpenElement(37, "div");
                        __builder.AddAttribute(38, "class", "detail-varianta");
                        __builder.OpenElement(39, "select");
                        __builder.AddAttribute(40, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, selectVariant));

                        // The placeholder option appears only while no variant is selected.
                        if (variant == null)
                        {
                            __builder.OpenElement(41, "option");
                            __builder.AddContent(42, RawLabelString("- Zvolte variantu -"));
                            __builder.CloseElement();
                        }

                        foreach (var varianta in product.Variants)
                        {
                            __builder.OpenElement(43, "option");
                            __builder.AddAttribute(44, "value", varianta.UUID);
                            // Marks the option whose UUID equals the current variant's UUID.
                            __builder.AddAttribute(45, "selected", variant?.UUID == varianta.UUID);
                            __builder.AddContent(46, varianta.Title);
                            __builder.CloseElement();
                        }

                        __builder.CloseElement();
                        __builder.CloseElement();
                    }

                    __builder.OpenElement(47, "div");
                    __builder.AddAttribute(48, "class", "do-kosiku to-basket");

                    __builder.OpenElement(49, "div");
                    __builder.AddAttribute(50, "class", "count");
                    __builder.AddAttribute(51, "data-trigger", "spinner");

                    __builder.OpenElement(52, "input");
                    __builder.AddAttribute(53, "type", "text");
                    __builder.AddAttribute(54, "class", "count-nr");
                    __builder.AddAttribute(55, "data-rule", "quantity");
                    __builder.AddAttribute(56, "value", BindConverter.FormatValue(amount));
                    // The binder parses the input text to an int and assigns it to amount when the
                    // value changes.
                    __builder.AddAttribute(57, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => amount = value, amount));
                    __builder.SetUpdatesAttributeName("value");
                    __builder.CloseElement();

                    __builder.OpenElement(58, "div");
                    __builder.AddAttribute(59, "class", "plus-minus");

                    __builder.OpenElement(60, "div");
                    __builder.AddAttribute(61, "class", "plus");
                    __builder.AddAttribute(62, "data-spin", "up");
                    __builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => amount++));
                    __builder.AddContent(64, "+");
                    __builder.CloseElement();

                    __builder.OpenElement(65, "div");
                    __builder.AddAttribute(66, "class", "minus");
                    __builder.AddAttribute(67, "data-spin", "down");
                    // Subtracts 1 only while amount is above 1. From 3 it goes to 2, and from 1 it
                    // stays at 1.
                    __builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => amount -= amount > 1 ? 1 : 0));
                    __builder.AddContent(69, "-");
                    __builder.CloseElement();

                    __builder.CloseElement();
                    __builder.CloseElement();

                    __builder.OpenElement(70, "input");
                    __builder.AddAttribute(71, "type", "button");
                    __builder.AddAttribute(72, "class", "tobasket-btn");
                    __builder.AddAttribute(73, "value", "PŘIDAT DO KOŠÍKU");
                    __builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddToBasket));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(75, "<div class=\"cl\"></div>");
                    __builder.CloseElement();

                    __builder.AddMarkupContent(76, "<div class=\"cl\"></div>");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(77, "<div class=\"cl\"></div>");

                    __builder.OpenElement(78, "div");
                    __builder.AddAttribute(79, "class", "product-text");
                    __builder.AddContent(80, (MarkupString)current.Text);
                    __builder.CloseElement();

                    __builder.OpenElement(81, "a");
                    // The share link is built from rawUrl as-is.
                    __builder.AddAttribute(82, "href", "https://www.facebook.com/sharer/sharer.php?u=" + rawUrl);
                    __builder.AddAttribute(83, "target", "_blank");
                    __builder.AddAttribute(84, "class", "share");
                    __builder.AddMarkupContent(85, "Sdílet na Facebook");
                    __builder.CloseElement();

                    __builder.OpenElement(86, "div");
                    __builder.AddAttribute(87, "class", "product-galerie");
                    // The gallery's module key and folder name are derived from this component's
                    // ModuleKey and Config.FolderName, which ties the gallery's content to this
                    // module. HideOnEmpty is passed as true.
                    __builder.OpenComponent<DevGallery>(88);
                    __builder.AddComponentParameter(89, "ModuleKey", ModuleKey + "-Gallery");
                    __builder.AddComponentParameter(90, "FolderName", Config.FolderName + "~Gallery");
                    __builder.AddComponentParameter(91, "ParentConfig", Config.UUID);
                    __builder.AddComponentParameter(92, "HideOnEmpty", true);
                    __builder.AddComponentParameter(93, "PreComponent", getRenderGalleryMenu());
                    __builder.CloseComponent();
                    __builder.CloseElement();

                    if (shopOptions.Value.AllowRelatedProducts)
                    {
                        // Keeps only entries whose related product is loaded and published. With
                        // none, the list is empty and the whole section is skipped.
                        var relatedProducts = product.RelatedProducts?.Any() == true ? (product.RelatedProducts.Where(it => it.Related?.Published == true)) : new List<RelatedProduct>();

                        if (relatedProducts.Any())
                        {
                            __builder.OpenElement(94, "div");
                            __builder.AddAttribute(95, "class", "related-products");
                            __builder.AddMarkupContent(96, "<h2>Příbuzné produkty</h2>");

                            __builder.OpenElement(97, "div");
                            __builder.AddAttribute(98, "class", "related-products-o");

                            foreach (var relatedProduct in relatedProducts)
                            {
                                __builder.OpenElement(99, "div");
                                __builder.AddAttribute(100, "class", "related-item produkt");

                                __builder.OpenElement(101, "div");
                                __builder.AddAttribute(102, "class", "produkt-nazev");
                                __builder.AddContent(103, relatedProduct.Related.Title);
                                __builder.CloseElement();

                                __builder.OpenElement(104, "div");
                                __builder.AddAttribute(105, "class", "produkt-img");
                                __builder.OpenElement(106, "div");
                                __builder.AddAttribute(107, "class", "in");
                                __builder.AddContent(108, Image(relatedProduct.Related));
                                __builder.CloseElement();
                                __builder.CloseElement();

                                __builder.OpenElement(109, "div");
                                __builder.AddAttribute(110, "class", "produkt-data");

                                __builder.OpenElement(111, "div");
                                __builder.AddAttribute(112, "class", "cena");
                                __builder.AddContent(113, "CENA - ");
                                __builder.AddContent(114, relatedProduct.Related.PriceWithVat.GetValueOrDefault().ToString("N0"));
                                __builder.AddMarkupContent(115, ",- Kč");
                                __builder.CloseElement();

                                __builder.OpenElement(116, "a");
                                __builder.AddAttribute(117, "class", "produkt-more");
                                // Each related item links to its own detail URL for the current
                                // site.
                                __builder.AddAttribute(118, "href", GetDetailUrl(relatedProduct.Related, site));
                                __builder.AddMarkupContent(119, "VÍCE INFORMACÍ");
                                __builder.CloseElement();

                                __builder.CloseElement();
                                __builder.CloseElement();
                            }

                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                    }

                    __builder.CloseElement();
                }

                // For non-admin users, emits a script that registers a 'product-lightbox' load
                // handler calling window.lightbox with the same selector as OnAfterRenderAsync. It
                // is emitted even when no product was found.
                if (!isAdmin)
                {
                    __builder.AddContent(120, (MarkupString)("<script >app.load('product-lightbox', function(event) { window.lightbox('[data-lightbox=\"" + Config.UUID + "\"]'); }); </script>"));
                }
            };
        }


        protected override RenderFragment<TModel> getCustomContentRender<TModel>(RenderFragment<TModel> render)
        {
            // Uses a template implementing IDevComponentTemplateDetail, calling its
            // TemplateDetailRender, with render passed along to customRender.
            return customRender<TModel, Web.Components.IDevComponentTemplateDetail<TModel>>((c, t) => t.TemplateDetailRender(c), render);
        }
    }
}
