/*
 * Shows orders in a paged admin grid with a text search, a date range, an order-state filter and a
 * page-size selector. The inputs only store values in fields. Nothing is queried until a button,
 * the Enter key or clearing the filter calls grid.RefreshAsync. The grid then calls customFilter,
 * which reads those fields to narrow its query. The grid reference is captured while rendering, so
 * the handlers depend on a completed first render, and only the "FullName" column gets a custom
 * sort, by surname and then name.
 */
using Blazorise;
using Elvavex.Helpers;
using Elvavex.Shop.Services;
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Elvavex.Shop.Configs;
using Elvavex.Shop.Models;

namespace Elvavex.Shop.Components.Admin
{
    /// <summary>
    /// Inherits grid, searchString, userSettings, gridOptions, editableContext, Options and
    /// changePageSize from GridAdminPage&lt;Order&gt;, since none of them is declared here.
    /// </summary>
    public class DevAdminOrders : GridAdminPage<Order>
    {
        [Inject] WebRazorHelper razorHelper { get; set; } = null!;
        [Inject] ShopService shopService { get; set; } = null!;
        [Inject] IEditable<Order> editable { get; set; } = null!;

        /// <summary>
        /// Set in OnInitializedAsync; customFilter dereferences it without a null check, so
        /// filtering relies on initialization having finished first.
        /// </summary>
        protected ShopOptions? shopOptions;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Runs after base initialization and resolves ShopOptions through the inherited
            // Environment's GetService.
            shopOptions = Environment.GetService<IOptions<ShopOptions>>()!.Value;
        }



        /// <summary>
        /// Bound from the date pickers and read only by customFilter; dateTo is treated as a whole
        /// day, not an instant.
        /// </summary>
        protected DateTime? dateFrom = null;
        protected DateTime? dateTo = null;
        /// <summary>
        /// Holds an order-state name from the select; null or blank means every state is shown.
        /// </summary>
        protected string? filterState = null;

        /// <summary>
        /// The filter fields are already written by their bindings, so a refresh is all that is
        /// needed to apply them.
        /// </summary>
        private Task doFilter()
        {
            return grid.RefreshAsync();
        }

        /// <summary>
        /// Resets the search text along with the three filters before refreshing, so the grid
        /// reloads unfiltered.
        /// </summary>
        private async Task clearFilter()
        {
            searchString = null;
            dateFrom = null;
            dateTo = null;
            filterState = null;

            await grid.RefreshAsync();
        }

        /// <summary>
        /// Wired to onkeyup on the search box and compares key codes, so both the main and the
        /// numpad Enter key trigger a search.
        /// </summary>
        public async Task Enter(KeyboardEventArgs e)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                await searchButton();
            }

        }

        private Task searchButton()
        {
            return grid.RefreshAsync();
        }



        /// <summary>
        /// Passed to the grid as CustomFilter and applied to the grid's own query; each active
        /// condition is ANDed onto the previous ones.
        /// </summary>
        private IQueryable<Order> customFilter(IQueryable<Order> query, DbContext ctx)
        {

            // Address is always loaded because the search and the FullName sort read it; Invoices
            // are loaded only when invoices are enabled.
            query = query.Include(it => it.Address);
            if (shopOptions.AllowInvoices) query = query.Include(it => it.Invoices);

            if (!string.IsNullOrWhiteSpace(searchString))
            {
                // Both sides are lowercased and null fields become "", so matching ignores case;
                // for example "jan nov" matches Name "Jan" with Surname "Novák" through the joined
                // "jan novák".
                var s = searchString.ToLower();
                query = query.Where(it => (
                    (it.Number ?? "").ToLower().Contains(s) ||
                    (it.Email ?? "").ToLower().Contains(s) ||
                    ((it.Address.Name ?? "") + " " + (it.Address.Surname ?? "")).ToLower().Contains(s) ||
                    (shopOptions.AllowInvoices && it.Invoices.Any(i => i.Number.ToLower().Contains(s)))

                ));
            }
            // Exact match on the state name; the "vše" option yields an empty string, which skips
            // this filter.
            if (!string.IsNullOrWhiteSpace(filterState)) query = query.Where(it => it.OrderState == filterState);
            if (dateFrom.HasValue) query = query.Where(it => it.Date >= dateFrom.Value);
            // Adding one day and using < makes the end date inclusive: a dateTo at midnight admits
            // orders up to, but not including, midnight of the next day.
            if (dateTo.HasValue) query = query.Where(it => it.Date < dateTo.Value.AddDays(1));

            return query;
        }

        /// <summary>
        /// Orders by surname and then by name, both in the same direction; any other field is
        /// ordered by the property that field.GetProperty returns.
        /// </summary>
        private IQueryable<Order> customSort(EditableFieldInfo field, IQueryable<Order> query, DbContext ctx,
            System.ComponentModel.ListSortDirection direction)
        {
            return field.Name switch
            {
                "FullName" => query.OrderBy(it => it.Address.Surname, direction).ThenBy(it => it.Address.Name, direction),
                _ => query.OrderBy(field.GetProperty<Order>(), direction)
            };
        }

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers; 84 to 86 are continued in
        /// renderColumns and in the grid reference capture.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "search-box");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "text");
            builder.AddAttribute(4, "name", "search");
            builder.AddAttribute(5, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, Enter));
            builder.AddAttribute(6, "value", BindConverter.FormatValue(searchString));
            // Writes searchString on change only; the grid is not refreshed until a search is
            // triggered.
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => searchString = value, searchString));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n    ");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, searchButton));
            builder.OpenComponent<Icon>(12);
            builder.AddComponentParameter(13, "Class", "mr-2");
            builder.AddComponentParameter(14, "Name", IconName.Search);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n\r\n\r\n");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "admin-orders");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "datetime-pickers");

            builder.AddMarkupContent(20, "<label>Datum od:</label>\r\n        ");
            builder.OpenComponent<DateEdit<DateTime?>>(21);
            builder.AddComponentParameter(22, "Placeholder", "Datum od:");
            builder.AddComponentParameter(23, "Date", dateFrom);
            builder.AddComponentParameter(24, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => dateFrom = value));
            Expression<Func<DateTime?>> dateFromExpression = () => dateFrom;
            builder.AddComponentParameter(25, "DateExpression", dateFromExpression);
            builder.CloseComponent();
            builder.AddMarkupContent(26, "\r\n        ");

            builder.AddMarkupContent(27, "<label>Datum do:</label>\r\n        ");
            builder.OpenComponent<DateEdit<DateTime?>>(28);
            builder.AddComponentParameter(29, "Placeholder", "Datum do:");
            builder.AddComponentParameter(30, "Date", dateTo);
            builder.AddComponentParameter(31, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => dateTo = value));
            Expression<Func<DateTime?>> dateToExpression = () => dateTo;
            builder.AddComponentParameter(32, "DateExpression", dateToExpression);
            builder.CloseComponent();
            builder.AddMarkupContent(33, "\r\n        ");

            builder.AddMarkupContent(34, "<label for=\"filtr_OrderState\">Stav objednávky:</label>\r\n\r\n        ");
            builder.OpenElement(35, "select");
            builder.AddAttribute(36, "id", "filtr_OrderState");
            // Two-way bound to filterState; the first option carries an empty value.
            builder.AddAttribute(37, "value", BindConverter.FormatValue(filterState));
            builder.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => filterState = value, filterState));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(39, "option");
            builder.AddAttribute(40, "value");
            builder.AddMarkupContent(41, "vše");
            builder.CloseElement();
            // Order states are fetched again on every render, and each option reuses sequence
            // numbers 42 to 44, as loops do.
            foreach (var state in shopService.GetOrderStates(null, null))
            {
                builder.OpenElement(42, "option");
                builder.AddAttribute(43, "value", state.Name);
                builder.AddContent(44, state.Title);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n\r\n\r\n        ");

            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "type", "button");
            builder.AddAttribute(48, "class", "filtrovat");
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, doFilter));
            builder.AddContent(50, "Filtrovat");
            builder.CloseElement();
            builder.AddMarkupContent(51, "\r\n        ");
            builder.OpenElement(52, "button");
            builder.AddAttribute(53, "type", "button");
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, clearFilter));
            builder.AddMarkupContent(55, "Zrušit filtr");
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n\r\n        ");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "page-size");
            builder.AddMarkupContent(59, "\r\n            Počet na stránce:\r\n            ");
            builder.OpenElement(60, "select");
            // The options have no explicit value, so their text (50, 100, 200, 500, 1000) is what
            // pageSizeChanged receives.
            builder.AddAttribute(61, "value", userSettings.PageSize);
            builder.AddAttribute(62, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, pageSizeChanged));
            builder.OpenElement(63, "option");
            builder.AddContent(64, "50");
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n                ");
            builder.OpenElement(66, "option");
            builder.AddContent(67, "100");
            builder.CloseElement();
            builder.AddMarkupContent(68, "\r\n                ");
            builder.OpenElement(69, "option");
            builder.AddContent(70, "200");
            builder.CloseElement();
            builder.AddMarkupContent(71, "\r\n                ");
            builder.OpenElement(72, "option");
            builder.AddContent(73, "500");
            builder.CloseElement();
            builder.AddMarkupContent(74, "\r\n                ");
            builder.OpenElement(75, "option");
            builder.AddContent(76, "1000");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(77, "\r\n\r\n\r\n    ");

            builder.OpenComponent<DevContentGrid<Order>>(78);
            // Hands the grid this page's filter so that every refresh re-applies the current field
            // values.
            builder.AddComponentParameter(79, "CustomFilter", new Func<IQueryable<Order>, DbContext, IQueryable<Order>>(customFilter));
            builder.AddComponentParameter(80, "PagingType", GridPaging.Pages);
            // Page size comes from the inherited user settings and is changed through
            // pageSizeChanged.
            builder.AddComponentParameter(81, "PageSize", userSettings.PageSize);
            builder.AddComponentParameter(82, "RepositoryName", StringHelper.NullOrEmpty(base.Options.RepositoryName, "base", true));
            builder.AddAttribute(83, "Columns", (RenderFragment)renderColumns);
            // Stores the rendered grid in the inherited grid field that every refresh handler
            // calls.
            builder.AddComponentReferenceCapture(86, value => grid = (DevContentGrid<Order>)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Parses the selected option's text, for example "200" to 200, and passes it to the
        /// inherited changePageSize.
        /// </summary>
        private async Task pageSizeChanged(ChangeEventArgs e)
        {
            await changePageSize(int.Parse(e.Value.ToString()));
        }

        /// <summary>
        /// The check column always comes first, and the field columns follow in the order
        /// ListFields returns them.
        /// </summary>
        private void renderColumns(RenderTreeBuilder columns)
        {
            columns.AddContent(84, CheckColumn());
            // Only the first field column gets popup editing, and only if gridOptions allows it;
            // later columns are passed false.
            bool allowEdit = gridOptions.AllowPopupEdit;
            foreach (var field in ((IEditable)editable).ListFields(editableContext))
            {
                // Every field column reuses sequence 85 and passes the FullName sort, or null,
                // from customSortFunc.
                columns.AddContent(85, razorHelper.GridColumn<Order>(field, allowEdit, customSortFunc(field)));
                allowEdit = false;
            }
        }

        /// <summary>
        /// Returns a sort delegate only for "FullName" and null for any other field, so customSort
        /// is reached only through this wrapper.
        /// </summary>
        Func<IQueryable<Order>, DbContext, System.ComponentModel.ListSortDirection, IQueryable<Order>>? customSortFunc(EditableFieldInfo f)
        {
            if (f.Name == "FullName")
            {
                
                return (q, c, d) => customSort(f,q, c, d);
            }
            else return null;
        }
    }
}
