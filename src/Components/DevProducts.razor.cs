/*
 * A Blazor product list that loads paged products and renders each one with its image, action
 * badges, title, short text and price. Data comes from the search service when SearchConfigKey is
 * set, and otherwise from the base content loader, where dataSort applies the filter, the action
 * filter and then the sort. Initialization takes the sort and filter models from prerendered
 * state, or fetches them from ProductFiltrationService under keys tied to ModuleKey. Sort and
 * filter events from the scoped event bus replace those models and call Reload when they differ.
 * Subscribing in OnInitializedAsync is paired with unsubscribing in Dispose.
 */
using Elvavex.Contents;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Services;
using Elvavex.Helpers;
using Elvavex.Shop.Models;
using Elvavex.Web.Components;
using Elvavex.Web.EventBus;
using Elvavex.Web.Helpers;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using EventAggregator.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using Elvavex.WebModules.Components;

namespace Elvavex.Shop.Components
{
    public class DevProducts : FrontComponentContentBase<ProductConfig, Product>, IHandle<SortUpdateEvent>, IHandle<FilterUpdateEvent>
    {
        #region Injected
        /// <summary>
        /// Resolves the product page to load and runs searches when SearchConfigKey is set.
        /// </summary>
        [Inject] private SearchService searchService { get; set; } = null!;
        /// <summary>
        /// Turns sort and filter models into query operations and compares filter models for
        /// changes.
        /// </summary>
        [Inject] private ProductFiltrationService productFiltrationService { get; set; } = null!;
        /// <summary>
        /// Delivers SortUpdateEvent and FilterUpdateEvent to HandleAsync once this component
        /// subscribes.
        /// </summary>
        [Inject] private IScopedEventBus eventBus { get; set; } = null!;

        #endregion

        #region Parameters
        [Parameter] public ProductModel Model { get; set; } = null!;
        [Parameter] public string ActionFilter { get; set; } = null!;
        [Parameter] public string SearchConfigKey { get; set; } = null!;
        [Parameter] public string SearchTerm { get; set; } = null!;

        #endregion
        #region Data
        /* Data used in component */
        protected SortModel selectedSort = null!;
        protected FilterModel selectedFilter = null!;
        protected bool lightboxInitialized = false;
        /// <summary>
        /// Maps the base class's data onto Model.Items, so base loading and prerender restore both
        /// fill the Model parameter; the setter creates an empty ProductModel first when Model is
        /// null.
        /// </summary>
        protected override PagedList<Product> Data
        {
            get => Model?.Items!;
            set
            {
                Model ??= new ProductModel();
                Model!.Items = value;
            }
        }
        #endregion

        #region Render
        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // RenderContent receives both the model and the list fragment built by
            // RenderComponent.
            __builder.AddContent(0, RenderContent(Model, RenderComponent()));
        }
        /// <summary>
        /// Renders item title
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected RenderFragment title(Product obj) =>
            __builder2 =>
            {
                // The title links to the detail page only when the config has detail pages;
                // otherwise it is plain text.
                __builder2.OpenElement(1, "div");
                __builder2.AddAttribute(2, "class", "title");
                if (Config.HasDetail)
                {
                    __builder2.OpenElement(3, "a");
                    __builder2.AddAttribute(4, "href", GetDetailUrl(obj, site));
                    __builder2.AddContent(5, obj.Title);
                    __builder2.CloseElement();
                }
                else
                {
                    __builder2.AddContent(6, obj.Title);
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(7, "\r\n");
            };
        /// <summary>
        /// Render list
        /// </summary>
        /// <returns></returns>
        public virtual RenderFragment<ProductModel?> RenderComponent()
        {
            // Gives customRender a callback that renders through a template's TemplateItemRender,
            // with RenderItem as the fallback renderer.
            var itemRenderer = customRender<Product, IDevComponentTemplateItem<Product>>((c, t) => t.TemplateItemRender(c), RenderItem);

            return model =>
             builder =>
             {
                 // A null Items collection means data has not loaded yet, so a loading placeholder
                 // is shown instead of the list.
                 if (model?.Items is not null)
                 {
                     // An empty list shows the empty message, then still reaches the loop, which
                     // renders nothing, and the paging call.
                     if (!model.Items!.Any())
                     {

                         builder.OpenElement(8, "div");
                         builder.AddAttribute(9, "class", "empty-list");
                         builder.AddContent(10, Label("Products_empty", "Bohužel nebyl žádný produkt nalezen."));
                         builder.CloseElement();
                     }

                     foreach (var item in model.Items!)
                     {
                         builder.AddContent(11, itemRenderer(item));
                     }
                     builder.AddContent(12, Paging(model.Items!, "pages-products"));

                     // The inline lightbox script is only emitted for visitors in lightbox mode
                     // without detail pages, and targets elements whose data-lightbox attribute
                     // equals the config UUID.
                     if (!Config.HasDetail && Config.ImageType == ImageType.Lightbox && !isAdmin)
                     {
                         builder.AddContent(13, (MarkupString)(@"<script >app.load('product-lightbox', function(event) { window.lightbox('[data-lightbox=""" + Config!.UUID + @"""]'); }); </script>"));
                     }
                 }
                 else
                 {
                     builder.AddMarkupContent(14, "<div class=\"loading\"></div>");
                 }
             };
        }
        /// <summary>
        /// Renders collection item
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public virtual RenderFragment RenderItem(Product obj)
        {
            // Checked once per item before the fragment runs, so the CSS class can flag items
            // without an image.
            var imageExists = imageService.ImageExist(obj.Image);
            return
            __builder2 =>
            {
                __builder2.OpenElement(15, "div");
                __builder2.AddAttribute(16, "class", $"{GetItemClass(obj, -1, "product-")} edit-hover {(imageExists ? "" : "image-empty")}");
                // Keying by UUID lets Blazor's diffing match each item's elements across
                // re-renders when the list order changes.
                __builder2.SetKey(obj.UUID);
                __builder2.AddContent(17, EditItemMenu(obj));
                if (Config.HasDetail)
                {
                    __builder2.OpenElement(18, "a");
                    __builder2.AddAttribute(19, "href", GetDetailUrl(obj, site));
                    __builder2.AddAttribute(20, "class", "hover-detail-link");
                    __builder2.CloseElement();
                }
                __builder2.OpenElement(21, "div");
                __builder2.AddAttribute(22, "class", "product-item-img");
                __builder2.AddContent(23, Image(obj));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(24, "\r\n            ");
                __builder2.OpenElement(25, "div");
                __builder2.AddAttribute(26, "class", "product-item-info");
                __builder2.OpenElement(27, "div");
                __builder2.AddAttribute(28, "class", "product-sticks");
                // Each configured product action becomes a badge when the product's ProductAction
                // string contains that action after a pipe, e.g. "|A|B" shows badges for A and B.
                foreach (var action in ProductEditable.ProductActions)
                {

                    if ((obj.ProductAction ?? "").Contains("|" + action))
                    {
                        __builder2.OpenElement(29, "div");
                        __builder2.AddAttribute(30, "class", action.FormatAsClassname());
                        __builder2.AddContent(31, action);
                        __builder2.CloseElement();
                    }
                }
                __builder2.AddMarkupContent(32, "<div class=\"cl\"></div>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(33, "\r\n                ");
                __builder2.OpenElement(34, "div");
                __builder2.AddAttribute(35, "class", "product-item-nazev");
                if (Config.HasDetail)
                {
                    __builder2.OpenElement(36, "a");
                    __builder2.AddAttribute(37, "href", GetDetailUrl(obj, site));
                    __builder2.AddContent(38, obj.Title);
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(39, "\r\n                ");
                __builder2.OpenElement(40, "div");
                __builder2.AddAttribute(41, "class", "product-item-txt");
                __builder2.AddContent(42, (MarkupString)(obj.ShortText ?? ""));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(43, "\r\n                ");
                __builder2.OpenElement(44, "div");
                __builder2.AddAttribute(45, "class", "product-item-price");
                if (obj.HasVariants.GetValueOrDefault())
                {
                    __builder2.AddMarkupContent(46, "<span class=\"cena-od\">od</span>");
                }
                // A null price renders as 0; N0 rounds to a whole number with the current
                // culture's group separator, so 1234.6 becomes 1,235 or 1 235.
                __builder2.AddContent(47, obj.PriceWithVat.GetValueOrDefault().ToString("N0"));
                __builder2.AddMarkupContent(48, ",- Kč\r\n                ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(49, "\r\n                \r\n                ");
                __builder2.AddMarkupContent(50, "<div class=\"item-stock\">TODO: Skladem</div>\r\n                <div class=\"cl\"></div>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(51, "\r\n            <div class=\"cl\"></div>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(52, "\r\n");
            };
        }
        #endregion

        #region Overrides
        /// <inheritdoc />
        protected override string getContentImage(Product content) => content.Image;
        /// <inheritdoc />
        protected override string getContentTitle(Product content) => content.Title;
        /// <inheritdoc />

        public override string GetEditClasses()
        {
            // Adds the "produkty" class in front of the classes from the base implementation.
            return "produkty " + base.GetEditClasses();
        }
        /// <inheritdoc />

        protected override ItemEditButtons getItemEditButtons(Product item)
        {
            // Every product gets the same edit, delete and export buttons, whatever its state.
            return ItemEditButtons.Edit | ItemEditButtons.Delete | ItemEditButtons.Export;
        }
        /// <inheritdoc />

        public override Task SetParametersAsync(ParameterView parameters)
        {
            // AllowList is reset to false on every parameter update, before the base
            // implementation processes the parameters.
            AllowList = false;
            return base.SetParametersAsync(parameters);
        }
        /// <inheritdoc />

        protected override async Task OnInitializedAsync()
        {
            // Block rendering until initialized
            using (withoutRender())
            {
                EditTitle = "Produkt";
                // Name in menu
                menuTitle = "Produkty";

                // Sort and filter models are fetched only when no prerendered state was restored,
                // because a successful restore already assigns them.
                if (!restoreDataFromPrerender())
                {
                    selectedSort = await productFiltrationService.GetSortModel(getSortKey());
                    selectedFilter = await productFiltrationService.GetFilterModel(getFilterKey());
                }
                // Event pools
                eventBus.Subscribe(this);

                // Runs after the sort and filter models are assigned, so dataSort can use them if
                // the base loads data during initialization.
                await base.OnInitializedAsync();
            }

            // flush render
            await InvokeAsync(StateHasChanged);
        }
        /// <inheritdoc />

        protected override async Task<IQueryable<Product>> dataSort(RepositoryDbContext ctx, IQueryable<Product> q)
        {
            // The filter is applied first, then the optional action filter, then the sort, so the
            // sort works on the already narrowed query.
            q = await productFiltrationService.FilterData(selectedFilter, q, ctx);

            if (!string.IsNullOrEmpty(ActionFilter))
                q = productFiltrationService.ActionFilter(ActionFilter, q, ctx);

            // SortData returning null means the selected sort gave no ordering, and the base sort
            // is used instead.
            q = productFiltrationService.SortData(selectedSort, q, ctx) ?? await base.dataSort(ctx, q);

            return q;
        }
        /// <inheritdoc />
        protected override async Task<PagedList<Product>> getData(Func<RepositoryDbContext, IQueryable<Product>, IQueryable<Product>> filter = null, bool? filterVisibility = null, int? pageIndex = null)
        {
            // Makes sure a model exists, because both branches store their result in Model.Items.
            Model ??= new ProductModel();

            if (!string.IsNullOrEmpty(SearchConfigKey))
            {
                // An explicit pageIndex wins; otherwise paging is off when PageSize is 0 or less,
                // giving page 0, e.g. PageSize 12 with ?page=3 in the URL gives page 3.
                var page = pageIndex ?? (Config.PageSize <= 0 ? 0 : UrlHelper.GetParam(rawUrl, Config.PageParamName ?? "page", 0));
                // Without an explicit flag, visibility filtering is on for non-admins and off for
                // admins; the result is stored in Model.Items so Data returns it.
                return Model.Items = (PagedList<Product>?)await searchService.SearchAsync<Product>(SearchTerm, SearchConfigKey, page, filter, Config.RepositoryName.NullOrEmpty("base", true), filterVisibility ?? !isAdmin);
            }
            return Model.Items = await base.getData(filter, filterVisibility, pageIndex);
        }
        /// <inheritdoc />
        protected override Task<Product> initNewItem(Product dummy, Func<Product, Product> init = null)
        {
            // New items get their TreeUUID from the parent content of the configured tree, when a
            // tree config exists.
            var tree = Config.GetTreeConfig();
            if (tree is not null)
                dummy.TreeUUID = moduleManager.GetParentContentUUID(tree.UUID);

            return base.initNewItem(dummy, init);
        }

        #endregion

        #region JS Actions
        /// <inheritdoc />
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Initializes the lightbox once per component instance, after the first render where
            // the config is loaded and has no detail pages.
            if (!lightboxInitialized && Config is not null && !Config.HasDetail)
            {
                lightboxInitialized = true;
                await jsRuntime.InvokeVoidIfExistAsync("lightbox", false, "[data-lightbox=\"" + Config.UUID + "\"]");
            }
        }
        #endregion

        #region Prerender
        /// <inheritdoc />
        protected override string getPrerenderCacheKey()
            => "Catalog.Products_" + ModuleKey;
        /// <inheritdoc />
        protected override bool restoreDataFromPrerender(string key)
        {
            // TryTakeFromJson removes the entry it reads, and a missing or null entry means
            // nothing is restored.
            if (!PrerenderState.TryTakeFromJson<ProductsStoredState>(key, out var t) || t == null)
                return false;

            selectedSort = t.Sort;
            selectedFilter = t.Filter;
            // Passes the restored filter to the filtration service so its model matches what was
            // persisted.
            productFiltrationService.UpdateModel(selectedFilter);

            // An existing Model is kept and only gets the restored items through the Data setter;
            // a null Model takes the persisted one.
            Model ??= t.Data;
            Data = t.Data?.Items;

            return true;
        }
        /// <inheritdoc />
        protected override Task saveDataInPrerender(string key)
        {
            // Sort, filter and the whole model are stored under getPrerenderCacheKey(), the same
            // key shape restore is expected to read.
            PrerenderState.PersistAsJson(getPrerenderCacheKey(), new ProductsStoredState
            {
                Sort = selectedSort,
                Filter = selectedFilter,
                Data = Model
            });

            return Task.CompletedTask;
        }


        #endregion
        #region Prerender state

        /// <summary>
        /// Module-specific keys, so several product lists on one page each react only to their own
        /// sort and filter events.
        /// </summary>
        protected virtual string getSortKey() => "Catalog.ProductsSort_" + ModuleKey;
        protected virtual string getFilterKey() => "Catalog.ProductsFilter_" + ModuleKey;

        /// <inheritdoc />
        public async Task HandleAsync(SortUpdateEvent message)
        {
            bool update = false;

            // Events with another model type or another key are ignored and never trigger a
            // reload.
            if (message.GetModel() is SortModel model)
            {
                if (message.Key == getSortKey())
                {
                    // A reload is needed only when sort type or direction differ, e.g. the same
                    // type with a new direction reloads; the model is replaced even when nothing
                    // changed.
                    update = selectedSort?.Type != model.Type || selectedSort?.Direction != model.Direction;
                    selectedSort = model;
                }
            }

            if (update)
                await Reload();
        }

        /// <inheritdoc />
        public async Task HandleAsync(FilterUpdateEvent message)
        {
            bool update = false;

            if (message.GetModel() is FilterModel model)
            {
                if (message.Key == getFilterKey())
                {
                    // The comparison has to run before the assignment below, which overwrites the
                    // old filter.
                    update = productFiltrationService.IsChanged(selectedFilter, model);

                    selectedFilter = model;
                }
            }

            if (update)
                await Reload();
        
        }
        /// <inheritdoc />
        public override void Dispose()
        {
            // Unsubscribing before base disposal stops event handlers from calling Reload on a
            // disposed component.
            eventBus.Unsubscribe(this);
            base.Dispose();
        }
        #endregion

    }
}
