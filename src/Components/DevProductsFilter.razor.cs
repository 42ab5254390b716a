/*
 * Renders the sort buttons and the parameter filter for one product category, and keeps the chosen
 * sort and filter in sync with ProductFiltrationService. On initialization it first tries the
 * prerender state; otherwise it loads the stored sort and filter by keys derived from ModuleKey,
 * and creates a fresh filter model when none is stored or the stored one belongs to another
 * category. It subscribes to the scoped event bus for sort and filter update events with matching
 * keys, re-renders when they carry a different model, and unsubscribes in Dispose. Clicks change
 * selectedFilter in place and then go through filterChanged, which pushes the model to the
 * service, recalculates counts or refreshes the model, optionally forces the filter, and
 * re-renders. The markup is built by hand in BuildRenderTree and a set of RenderFragment helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Models;
using Elvavex.Shop.Services;
using Elvavex.Web.EventBus;
using EventAggregator.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Elvavex.WebModules.Components;
using Elvavex.WebModules.Models;

namespace Elvavex.Shop.Components {
    /// <summary>
    /// Handles both SortUpdateEvent and FilterUpdateEvent through the scoped event bus, and is
    /// IDisposable so that the subscription made in OnInitializedAsync is released in Dispose.
    /// </summary>
    public class DevProductsFilter: FrontComponentConfigBase<ProductConfig>, IHandle<SortUpdateEvent>, IHandle<FilterUpdateEvent>, IDisposable {
        /// <summary>
        /// The same bus instance is used for Subscribe during initialization and Unsubscribe in
        /// Dispose.
        /// </summary>
        [Inject] private IScopedEventBus eventBus { get; set;} = null;
        [Inject] private ProductFiltrationService productFiltrationService { get; set; } = null;

        /// <summary>
        /// Je umožněno řadit produkty
        /// </summary>
        [Parameter] public bool AllowSort { get; set; } = true;

        /// <summary>
        /// Nedostuppné (skryté) řazení produktů
        /// </summary>
        [Parameter] public SortWithDirection[] DisabledSorts { get; set; } = [];

        /// <summary>
        /// Kategorie produktů, pro kterou se provádí řazení/filtrace
        /// </summary>
        [Parameter] public string CategoryKey { get; set; }

        /// <summary>
        /// Je umožněno filtrovat produkty
        /// </summary>
        [Parameter] public bool AllowFilter { get; set; } = true;

        /// <summary>
        /// Jakým způsobem se mají provádět výpočty z filtru
        /// </summary>
        [Parameter] public FilterCalculationMode CalculationMode { get; set; } = FilterCalculationMode.CalculateCounts;

        /// <summary>
        /// Má se zobrazovat výsledek filtrace okamžitě?
        /// </summary>
        [Parameter] public bool LiveDisplayResults { get; set; } = true;

        /// <summary>
        /// Má být při načtení stránky rovnou vidět komponenta s možnostmi filtrování
        /// </summary>
        [Parameter] public bool DefaultExpanded { get; set; } = false;

        /// <summary>
        /// Defaultní nastavení řazení
        /// </summary>
        [Parameter] public SortModel DefaultSort { get; set; }

        /// <summary>
        /// Current sort; it can stay null when no sort is stored and DefaultSort is not set, so
        /// readers use null-conditional access.
        /// </summary>
        protected SortModel selectedSort;
        /// <summary>
        /// Current filter model, mutated in place by the click handlers; it stays null when
        /// AllowFilter is false and nothing came from prerender, which is why rendering checks
        /// AllowFilter before touching it.
        /// </summary>
        protected FilterModel selectedFilter;

        /// <summary>
        /// The whole initialization, including the first filterChanged call, runs inside the scope
        /// returned by withoutRender, which is disposed only at the end.
        /// </summary>
        protected override async Task OnInitializedAsync() {
            using(this.withoutRender()) {
                // nacteme prerender
                if(this.PrerenderState.TryTakeFromJson<ProductsStoredState>(this.getPrerenderCacheKey(), out var st)) {
                    // The state was written by saveDataInPrerender under a key that includes
                    // CategoryKey, so state saved for another category is not picked up here.
                    this.selectedSort = st.Sort;
                    this.selectedFilter = st.Filter;

                    // aktualizujeme nalezene filtry - user hlidani zmen  
                    this.productFiltrationService.UpdateModel(this.selectedFilter, null, "base");
                }
                else {
                    // spusti se z katalogProdukty
                    // nacteme sort
                    var sort = await this.productFiltrationService.GetSortModel(this.getSortKey());
                    // With no stored sort and no DefaultSort, selectedSort stays null and no sort
                    // button is marked as selected.
                    this.selectedSort = sort ?? this.DefaultSort;

                    // nacteme filtr z prediy
                    if(this.AllowFilter) {
                        // The filter key depends only on ModuleKey, so the stored model may come
                        // from a different category; the next check handles that case.
                        this.selectedFilter = await this.productFiltrationService.GetFilterModel(this.getFilterKey(), "base");
                        // Pokud je modifikovano, nebo NULL pouzijeme novy model
                        if(this.selectedFilter == null || this.selectedFilter.CategoryKey != this.CategoryKey) {
                            // Example: a model stored while on category "shoes" and now loaded for
                            // "bags" fails the CategoryKey comparison and is replaced by a new
                            // empty model for "bags".
                            this.selectedFilter = this.productFiltrationService.CreateFilterModel(getFilterKey(), this.CategoryKey, "base");
                            // DefaultExpanded applies only to a newly created model; a stored
                            // model keeps its own Expanded state.
                            this.selectedFilter.Expanded = this.DefaultExpanded;

                            // zjistime, jestli mame zaroven i povoleny vypocet poctu filtrovanych produktu
                            switch(this.CalculationMode) {
                                case FilterCalculationMode.CalculateCounts:
                                    // Only in CalculateCounts mode is the new model marked as
                                    // refreshed; in other modes the flag is left as
                                    // CreateFilterModel set it.
                                    this.selectedFilter.Refreshed = true; // skryjeme nedostupne hodnoty
                                    break;
                            }
                        }
                    }
                }

                // Revent na updaty
                this.eventBus.Subscribe(this);

                // Subscription happens before the base initialization and before the first filter
                // pass, so update events raised during that pass can already reach this component.
                await base.OnInitializedAsync();

                // First pass without forcing the filter: it stores the model, computes counts or
                // refreshes the model, and re-renders.
                if(this.AllowFilter)
                    await this.filterChanged();
            }
        }

        /// <summary>
        /// Unlike the filter and sort keys, this key also includes CategoryKey, e.g. ModuleKey "m1"
        /// and CategoryKey "shoes" give "Catalog.ProductsFilter_m1_shoes".
        /// </summary>
        protected override string getPrerenderCacheKey() => "Catalog.ProductsFilter_" + this.ModuleKey + "_" + this.CategoryKey;

        /// <summary>
        /// Used both for storage in the service and to match incoming FilterUpdateEvent keys;
        /// subclasses that override it change both together.
        /// </summary>
        protected virtual string getFilterKey() => "Catalog.ProductsFilter_" + this.ModuleKey;

        /// <summary>
        /// Used both for storage and to match incoming SortUpdateEvent keys, in the same way as the
        /// filter key.
        /// </summary>
        protected virtual string getSortKey() => "Catalog.ProductsSort_" + this.ModuleKey;

        /// <summary>
        /// The key argument is ignored; the state is always persisted under getPrerenderCacheKey so
        /// that OnInitializedAsync finds it again.
        /// </summary>
        protected override Task saveDataInPrerender(string key) {
            this.PrerenderState.PersistAsJson(this.getPrerenderCacheKey(), new ProductsStoredState() {
                Sort = this.selectedSort,
                Filter = this.selectedFilter, });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the CSS class for a sort button from the lowercased enum names, e.g. Price with
        /// Descending gives "sort-price-dir-descending selected" when it matches selectedSort, or
        /// the same text with a trailing space and no "selected" otherwise.
        /// </summary>
        private string getSelectedSort(SortTypes sort, ListSortDirection dir = ListSortDirection.Ascending) {
            return $"sort-{sort.ToString().ToLower()}-dir-{dir.ToString().ToLower()} " + (sort == this.selectedSort?.Type && dir == this.selectedSort?.Direction ? "selected" : "");
        }

        /// <summary>
        /// Jestli je dane razeni zakazane
        /// </summary>
        protected bool IsSortDisabled(SortTypes sort, ListSortDirection dir = ListSortDirection.Ascending) => this.DisabledSorts.Any(it => it.Type == sort && it.Direction == dir);

        /// <summary>
        /// Nastavi dane razeni
        /// </summary>
        protected virtual async Task setSort(SortTypes sort, ListSortDirection dir = ListSortDirection.Ascending) {
            // The local sort is replaced before the service call, so the selected button class
            // follows this choice even if no update event comes back.
            this.selectedSort = new SortModel(sort, dir);
            await this.productFiltrationService.SetSort(this.selectedSort, this.getSortKey(), true);
        }

        /// <summary>
        /// Values can be disabled only in CalculateCounts mode; in any other mode every value stays
        /// clickable, whatever its Disabled flag says.
        /// </summary>
        private bool getDisabled(FilterItemValue val) {
            switch(this.CalculationMode) {
                case FilterCalculationMode.CalculateCounts:
                    return val.Disabled;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Ignores events that carry no model or belong to another sort key, and re-renders only
        /// when the type or direction actually changed.
        /// </summary>
        public async Task HandleAsync(SortUpdateEvent message) {
            var md = message.GetModel();
            bool isChanged = false;
            if(md != null && message.Key == this.getSortKey()) {
                // When selectedSort is null, both comparisons with a non-null model are true, so
                // the first incoming sort is treated as a change.
                isChanged = this.selectedSort?.Type != md.Type || this.selectedSort?.Direction != md.Direction;
                // The model is adopted even when it equals the current sort; only the re-render
                // depends on isChanged.
                this.selectedSort = md;
            }

            // InvokeAsync runs StateHasChanged on the renderer's dispatcher, since the bus may
            // call this handler outside the component's render context.
            if(isChanged)
                await this.InvokeAsync(this.StateHasChanged);
        }

        /// <summary>
        /// Unlike the sort handler, the incoming model replaces selectedFilter only when the
        /// service reports a difference.
        /// </summary>
        public async Task HandleAsync(FilterUpdateEvent message) {
            var md = message.GetModel();
            bool isChanged = false;
            if(md != null && message.Key == this.getFilterKey()) {
                // The comparison is delegated to the service, so what counts as a change is
                // defined there.
                isChanged = this.productFiltrationService.IsChanged(this.selectedFilter, md);
                if(isChanged)
                    this.selectedFilter = md;
            }

            if(isChanged)
                await this.InvokeAsync(this.StateHasChanged);
        }

        /// <summary>
        /// Shared recalculation path: store the model, then recalculate counts or refresh the model
        /// depending on CalculationMode, then optionally force the filter, then re-render.
        /// </summary>
        private async Task filterChanged(bool forceFilter = false) {
            // ponechame jen vybrane hodnoty
            await this.productFiltrationService.SetFilter(this.selectedFilter, this.getFilterKey());

            // zjistime, jestli mame zaroven i povoleny vypocet poctu filtrovanych produktu
            switch(this.CalculationMode) {
                case FilterCalculationMode.CalculateCounts:
                    // In counts mode the service computes product counts for the current selection
                    // using this component's product config.
                    await this.productFiltrationService.SetFilterCount<Product, ProductConfig>(this.selectedFilter, this.Config);
                    break;
                default:
                    // In any other mode the model is only refreshed, without counts.
                    await this.productFiltrationService.RefreshFilterModel<Product, ProductConfig>(this.selectedFilter, this.Config);
                    break;
            }

            // Nastavi do filtru novy filter (pro pripad, kdy je nastaveno spousteni filtru az po filterOk)
            if(forceFilter) await this.forceFilter();

            // Re-renders through InvokeAsync so the updated counts and selections show even when
            // called outside an event callback.
            await this.InvokeAsync(this.StateHasChanged);
        }

        private async Task forceFilter() {
            // Same call as the first step of filterChanged but with the extra true argument; used
            // by the results button when LiveDisplayResults is off and when all values are
            // removed.
            await this.productFiltrationService.SetFilter(this.selectedFilter, this.getFilterKey(), true);
        }

        /// <summary>
        /// Kliknuti na hodnotu filtru
        /// </summary>
        protected virtual async Task filterItemClick(FilterGroup item, FilterItemValue value) {
            // Clicks on disabled values (only possible in CalculateCounts mode) do nothing and
            // trigger no recalculation.
            if(this.getDisabled(value))
                return;

            // get/put do pole s filtrovanymi parametry
            if(value.Selected && item.SelectedValues.Contains(value.Value)) item.SelectedValues.Remove(value.Value);
            // value.Selected holds the state from before the click: a selected value is removed
            // and an unselected one is added, and the Contains checks prevent double removal or
            // duplicate entries; the value's own Selected flag is not changed here.
            if(!value.Selected && !item.SelectedValues.Contains(value.Value)) item.SelectedValues.Add(value.Value);

            // hodnoty se prepocitaji
            await this.filterChanged(this.LiveDisplayResults);
        }

        /// <summary>
        /// Odstrani danou hodnotu
        /// </summary>
        protected virtual async Task removeValue(FilterGroup group, string value) {
            // Removes the value from the group's selection in place; the recalculation below
            // forces the filter only when LiveDisplayResults is on.
            group.SelectedValues.Remove(value);

            // hodnoty se prepocitaji
            await this.filterChanged(this.LiveDisplayResults);
        }

        /// <summary>
        /// Odstrani vsechny hodnoty ze vsech filtru
        /// </summary>
        protected virtual async Task removeAllValues() {
            // Clears the selection in every group, then forces the filter regardless of
            // LiveDisplayResults, so the listing follows immediately.
            foreach(var group in this.selectedFilter.Filters.Values)
                group.SelectedValues.Clear();

            // hodnoty se prepocitaji
            await this.filterChanged(forceFilter: true);
        }

        /// <summary>
        /// Zobrazi filtraci
        /// </summary>
        protected virtual async Task showFilters(MouseEventArgs e) {
            // Expanded lives in the filter model, so the recalculation below also stores the new
            // state in the service.
            this.selectedFilter.Expanded = true;

            // hodnoty se prepocitaji
            await this.filterChanged();
        }

        /// <summary>
        /// Skryje filtraci
        /// </summary>
        protected virtual async Task hideFilters(MouseEventArgs e) {
            // Collapsing goes through the same recalculation, without forcing the filter.
            this.selectedFilter.Expanded = false;

            // hodnoty se prepocitaji
            await this.filterChanged();
        }

        /// <summary>
        /// Unsubscribes before the base disposal so no update events reach the component after it
        /// is disposed.
        /// </summary>
        public override void Dispose() {
            this.eventBus.Unsubscribe(this);
            base.Dispose();
        }

        /// <summary>
        /// Hand-written render tree: with filtering allowed the sort is rendered inside
        /// renderButtons; otherwise only the sort block or its placeholder is rendered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder) {
            if(this.AllowFilter) {
                // With a null or empty filter collection only an empty no-filters div is emitted,
                // and in that case no sort buttons are rendered either.
                if(this.selectedFilter?.Filters != null && this.selectedFilter.Filters.Any()) {
                    __builder.OpenElement(0, "div");
                    __builder.AddAttribute(1, "class", "filtr-form");
                    __builder.AddContent(2, this.renderButtons());
                    // The groups and the list of selected values are rendered only while the
                    // filter is expanded; the buttons row is always shown.
                    if(this.selectedFilter.Expanded) {
                        __builder.OpenElement(3, "div");
                        __builder.AddAttribute(4, "class", "filter-groups");
                        __builder.AddContent(5, this.renderFilters());
                        __builder.AddMarkupContent(6, "\r\n\r\n                    <div class=\"cl\"></div>");
                        __builder.CloseElement();
                        __builder.AddContent(7, this.renderSelections());
                    }
                    __builder.CloseElement();
                }
                else {
                    __builder.AddMarkupContent(8, "<div class=\"filtr-form no-filters\"></div>");
                }
            }
            else {
                // Without filtering, the sort stands alone, or becomes a no-sorting placeholder
                // when sorting is also off.
                if(this.AllowSort) {
                    __builder.AddContent(9, this.renderSort());
                }
                else {
                    __builder.AddMarkupContent(10, "<div class=\"sort no-sorting\"></div>");
                }
            }

        }

        /// <summary>
        /// Vyrenderuje vybrane hodnoty filtru
        /// </summary>
        protected virtual RenderFragment renderSelections() {
            // The selected values are read when the fragment is created, during the same render
            // pass that runs it.
            var selectedValues = this.selectedFilter.GetSelectedValues();
            return (__builder2) => {
                if(selectedValues.Any()) {
                    __builder2.OpenElement(11, "div");
                    __builder2.AddAttribute(12, "class", "filtered-items");
                    foreach(var v in selectedValues) {
                        __builder2.OpenElement(13, "span");
                        __builder2.AddAttribute(14, "class", "filtered-item");
                        __builder2.OpenElement(15, "span");
                        __builder2.AddAttribute(16, "class", "remove");
                        // Each iteration's v is captured separately, so each remove link removes
                        // its own group and value.
                        __builder2.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await this.removeValue(v.Group, v.Value)));
                        __builder2.AddContent(18, "x");
                        __builder2.CloseElement();
                        // Each chip reads "Title: Value" from the parameter title of the group and
                        // the selected value.
                        __builder2.AddContent(19, $"{v.Group.Parameter.Title}: {v.Value}");
                        __builder2.CloseElement();
                    }
                    __builder2.OpenElement(20, "span");
                    __builder2.AddAttribute(21, "class", "clear-all-items");
                    __builder2.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await this.removeAllValues()));
                    __builder2.AddMarkupContent(23, "Odebrat vše");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    // The result count, and when results are not shown live the button that
                    // applies the filter, appear only in CalculateCounts mode.
                    if(this.CalculationMode == FilterCalculationMode.CalculateCounts) {
                        __builder2.OpenElement(24, "div");
                        __builder2.AddAttribute(25, "class", "calculation-counts");
                        __builder2.OpenElement(26, "span");
                        __builder2.AddMarkupContent(27, "Nalezeno výsledků: ");
                        __builder2.AddContent(28, this.selectedFilter.TotalCount);
                        __builder2.CloseElement();
                        if(!this.LiveDisplayResults) {
                            __builder2.OpenElement(29, "button");
                            __builder2.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await this.forceFilter()));
                            __builder2.AddContent(31, this.RawLabel("btnShowFilterResults", "Zobrazit", "front"));
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                    }
                }
            };
        }

        /// <summary>
        /// Vyrenderuje sort
        /// </summary>
        protected virtual RenderFragment renderSort() {
            // Each sort button uses four sequence numbers (seq to seq+3), so the calls step by 4
            // from 36 to 64 and the closing markup continues at 68.
            return __builder2 => {
                __builder2.OpenElement(32, "div");
                __builder2.AddAttribute(33, "class", "sort");
                __builder2.OpenElement(34, "div");
                __builder2.AddAttribute(35, "class", "sort-box");

                // The buttons always appear in this fixed order; any pair listed in DisabledSorts
                // is skipped.
                this.renderSortButton(__builder2, 36, SortTypes.Sequence, ListSortDirection.Descending, "Doporučené");
                this.renderSortButton(__builder2, 40, SortTypes.Price, ListSortDirection.Ascending, "Nejlevnější");
                this.renderSortButton(__builder2, 44, SortTypes.Price, ListSortDirection.Descending, "Nejdražší");
                this.renderSortButton(__builder2, 48, SortTypes.Alpha, ListSortDirection.Ascending, "A až Z");
                this.renderSortButton(__builder2, 52, SortTypes.Alpha, ListSortDirection.Descending, "Z až A");
                this.renderSortButton(__builder2, 56, SortTypes.Code, ListSortDirection.Ascending, "Kód A až Z");
                this.renderSortButton(__builder2, 60, SortTypes.Code, ListSortDirection.Descending, "Kód Z až A");
                this.renderSortButton(__builder2, 64, SortTypes.News, ListSortDirection.Descending, "Novinky");

                __builder2.CloseElement();
                __builder2.AddMarkupContent(68, "\r\n    <div class=\"cl\"></div>");
                __builder2.CloseElement();
            };
        }

        /// <summary>
        /// Vyrenderuje tlacitko pro dane razeni, pokud neni zakazane
        /// </summary>
        private void renderSortButton(RenderTreeBuilder __builder2, int seq, SortTypes sort, ListSortDirection dir, string label) {
            // A disabled sort emits nothing, so its sequence numbers simply go unused.
            if(this.IsSortDisabled(sort, dir))
                return;

            __builder2.OpenElement(seq, "button");
            __builder2.AddAttribute(seq + 1, "class", this.getSelectedSort(sort, dir));
            // The handler returns setSort's task, so the event callback waits for the service
            // update.
            __builder2.AddAttribute(seq + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.setSort(sort, dir)));
            __builder2.AddContent(seq + 3, this.RawLabelString(label, "front", true));
            __builder2.CloseElement();
        }

        /// <summary>
        /// Vyrenderuje filtry
        /// </summary>
        protected virtual RenderFragment renderFilters() {
            return (__builder2) => {
                // Groups are ordered by parameter Sequence, and groups without a parameter sort
                // last through int.MaxValue.
                foreach(var g in this.selectedFilter.Filters.Values.OrderBy(it => it.Parameter?.Sequence ?? int.MaxValue)) {
                    // Only groups with at least one positive count are rendered; the other groups
                    // are left out.
                    if(g.Counts.Any(it => it.Value > 0)) {
                        __builder2.OpenElement(69, "div");
                        __builder2.AddAttribute(70, "class", "filter-group filter-group-type-" + g.Parameter.TypeEnumValue.ToString().ToLower() + " filter-group-" + g.UserKey.ToLower());
                        __builder2.OpenElement(71, "div");
                        __builder2.AddAttribute(72, "class", "filter-size");
                        __builder2.OpenElement(73, "div");
                        __builder2.AddAttribute(74, "class", "filter-title");
                        __builder2.OpenElement(75, "h2");
                        __builder2.AddContent(76, g.Parameter.Title);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(77, "\r\n                    ");
                        __builder2.OpenElement(78, "div");
                        __builder2.AddAttribute(79, "class", "filter-scroll");
                        // Only the two JSON value filtration types produce clickable items; for
                        // any other type the scroll container stays empty.
                        switch(g.Parameter.FiltrationTypeEnumValue) {
                            case ParameterFiltrationType.JsonValuesCheckboxes:
                            case ParameterFiltrationType.JsonValuesRadiobox:
                                foreach(var it in g.GetValues()) {
                                    __builder2.OpenElement(80, "div");
                                    // E.g. a selected, enabled value with UserKey "red" gets
                                    // "filter-item checked filter-item-red " as its class.
                                    __builder2.AddAttribute(81, "class", "filter-item " + (it.Selected ? "checked" : "") + " filter-item-" + it.UserKey + " " + (this.getDisabled(it) ? "filter-item-disabled" : ""));
                                    __builder2.AddAttribute(82, "data-checked", it.Selected);
                                    __builder2.AddAttribute(83, "data-value", it.UserKey);
                                    __builder2.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await this.filterItemClick(g, it)));
                                    __builder2.AddMarkupContent(85, "<div class=\"checker\"></div>\r\n                                        ");
                                    __builder2.OpenElement(86, "div");
                                    __builder2.AddAttribute(87, "class", "checker-txt");
                                    __builder2.OpenElement(88, "span");
                                    __builder2.AddContent(89, it.Value);
                                    __builder2.CloseElement();
                                    // The count in parentheses is shown only when the value
                                    // carries one.
                                    if(it.Count.HasValue) {
                                        __builder2.OpenElement(90, "span");
                                        __builder2.AddAttribute(91, "class", "counts");
                                        __builder2.AddContent(92, "(");
                                        __builder2.AddContent(93, it.Count);
                                        __builder2.AddContent(94, ")");
                                        __builder2.CloseElement();
                                    }
                                    __builder2.CloseElement();
                                    __builder2.AddMarkupContent(95, "\r\n                                        <div class=\"cl\"></div>");
                                    __builder2.CloseElement();
                                }

                                break;
                        }
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                }
            };
        }

        /// <summary>
        /// Vyrenderuje tlacitka
        /// </summary>
        protected virtual RenderFragment renderButtons(bool renderSortButtons = true) {
            // renderButtons assumes selectedFilter is set; BuildRenderTree calls it only after
            // checking that filters exist.
            var selectedValues = this.selectedFilter.GetSelectedValues();
            return (__builder2) => {
                __builder2.OpenElement(96, "div");
                __builder2.AddAttribute(97, "class", "buttons-and-sort");
                // The show/hide button appears when something is selected or any group has a
                // positive count; the null checks make a missing model, group or count collection
                // count as nothing to show.
                if(selectedValues.Any() || this.selectedFilter?.Filters?.Values.Any(it => it?.Counts?.Any(c => c.Value > 0) == true) == true) {
                    // A collapsed filter gets the show button, an expanded one the hide button.
                    if(!this.selectedFilter.Expanded) {
                        __builder2.OpenElement(98, "button");
                        __builder2.AddAttribute(99, "class", "show-filters " + (selectedValues.Any() ? "filteres-selected" : ""));
                        __builder2.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.showFilters));
                        __builder2.AddContent(101, this.RawLabel("btnShowFilters", "Filtrovat podle parametrů", "front"));
                        __builder2.AddContent(102, " ");
                        __builder2.OpenElement(103, "span");
                        // E.g. three selected values give "(3x)" after the label; with none the
                        // span stays empty.
                        __builder2.AddContent(104, selectedValues.Any() ? $"({selectedValues.Count()}x)" : "");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    else {
                        __builder2.OpenElement(105, "button");
                        __builder2.AddAttribute(106, "class", "hide-filters");
                        __builder2.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.hideFilters));
                        __builder2.AddContent(108, this.RawLabel("btnHideFilters", "Skrýt filtraci", "front"));
                        __builder2.CloseElement();
                    }
                }

                // Sort buttons are added here only when the caller asks for them and AllowSort is
                // set.
                if(renderSortButtons && this.AllowSort) {
                    __builder2.AddContent(109, this.renderSort());
                }
                __builder2.AddMarkupContent(110, "<div class=\"cl\"></div>");
                __builder2.CloseElement();
            };
        }
    }
}
