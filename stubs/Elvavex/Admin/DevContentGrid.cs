// Stand-in for the CMS framework (Elvavex): admin grid of stored content (query, filter, sort, pages, check column, edit popup).
using System.ComponentModel;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Web.Components.Admin;

public enum GridPaging { Pages }

/// <summary>A grid column; the Columns fragment of the grid holds them as attributes of <see cref="GridColumnMarker"/>.</summary>
public abstract class GridColumn<T> where T : class
{
    public abstract RenderFragment Header(DevContentGrid<T> grid);
    public abstract RenderFragment Cell(DevContentGrid<T> grid, T item);
}

/// <summary>Carries a column in the grid's Columns fragment; never rendered.</summary>
public sealed class GridColumnMarker : ComponentBase
{
    [Parameter] public object? Column { get; set; }

    /// <summary>The fragment putting <paramref name="column"/> among the grid's columns.</summary>
    internal static RenderFragment For(object column) => b =>
    {
        b.OpenComponent<GridColumnMarker>(0);
        b.AddComponentParameter(1, nameof(Column), column);
        b.CloseComponent();
    };
}

public class FieldGridColumn<T>(EditableFieldInfo field, bool allowEdit, Func<IQueryable<T>, DbContext, ListSortDirection, IQueryable<T>>? customSort) : GridColumn<T> where T : class
{
    public EditableFieldInfo Field { get; } = field;
    public Func<IQueryable<T>, DbContext, ListSortDirection, IQueryable<T>>? CustomSort { get; } = customSort;
    public bool Sortable => Field.GridSort && (CustomSort != null || Field.Name != null);

    public override RenderFragment Header(DevContentGrid<T> grid) => b =>
    {
        var title = Field.Title ?? Field.Name;
        if (!Sortable) { b.AddContent(0, title); return; }
        b.OpenElement(1, "a");
        b.AddAttribute(2, "style", "cursor:pointer");
        b.AddAttribute(3, "onclick", EventCallback.Factory.Create(grid, () => grid.SortBy(this)));
        b.AddContent(4, title + (grid.SortKey == Field.Name ? (grid.SortDirection == ListSortDirection.Ascending ? " ▲" : " ▼") : ""));
        b.CloseElement();
    };

    private Dictionary<string, string>? lookupTitles;

    /// <summary>The cell's text; a lookup value shows the title of the looked-up item.</summary>
    string cellText(DevContentGrid<T> grid, T item)
    {
        if (Field.Lookup == null || Field.GridDisplay != null || Field.GridTemplate != null || Field.DisplayTemplate != null) return Field.DisplayText(item, true);
        lookupTitles ??= Field.Lookup().GetItems(grid.Context).Where(i => i.Value != null).GroupBy(i => i.Value!.ToString()!).ToDictionary(g => g.Key, g => g.First().Title?.Trim() ?? "");
        var value = Field.GetValue(item)?.ToString();
        return value != null && lookupTitles.TryGetValue(value, out var title) ? title : Field.DisplayText(item, true);
    }

    public override RenderFragment Cell(DevContentGrid<T> grid, T item) => b =>
    {
        var text = cellText(grid, item);
        if (!allowEdit) { b.AddContent(0, text); return; }
        b.OpenElement(1, "a");
        b.AddAttribute(2, "style", "cursor:pointer;text-decoration:underline");
        b.AddAttribute(3, "onclick", EventCallback.Factory.Create(grid, () => grid.OpenEdit(item, false)));
        b.AddContent(4, string.IsNullOrWhiteSpace(text) ? "(upravit)" : text);
        b.CloseElement();
    };
}

/// <summary>Check boxes; the checked rows are the page context's SelectedItems.</summary>
public class CheckGridColumn<T>(Elvavex.Web.Models.Admin.AdminPageContext pageContext) : GridColumn<T> where T : class
{
    public override RenderFragment Header(DevContentGrid<T> grid) => b =>
    {
        b.OpenElement(0, "input");
        b.AddAttribute(1, "type", "checkbox");
        b.AddAttribute(2, "checked", grid.Items.Count > 0 && grid.Items.All(i => pageContext.SelectedItems.Contains(i)));
        b.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(grid, e => select(grid.Items, e.Value is true)));
        b.CloseElement();
    };

    public override RenderFragment Cell(DevContentGrid<T> grid, T item) => b =>
    {
        b.OpenElement(0, "input");
        b.AddAttribute(1, "type", "checkbox");
        b.AddAttribute(2, "checked", pageContext.SelectedItems.Contains(item));
        b.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(grid, e => select([item], e.Value is true)));
        b.CloseElement();
    };

    void select(IEnumerable<T> items, bool on)
    {
        var list = pageContext.SelectedItems.Where(i => !items.Contains(i)).ToList();
        if (on) list.AddRange(items);
        pageContext.SelectedItems = list;
        pageContext.NotifyChanged();
    }
}

public class DevContentGrid<T> : ComponentBase where T : class
{
    [Parameter] public Func<IQueryable<T>, DbContext, IQueryable<T>>? CustomFilter { get; set; }
    [Parameter] public GridPaging PagingType { get; set; }
    [Parameter] public int PageSize { get; set; } = 50;
    [Parameter] public string? RepositoryName { get; set; }
    [Parameter] public RenderFragment? Columns { get; set; }

    [Inject] IServiceProvider services { get; set; } = null!;
    [Inject] ModalService modalService { get; set; } = null!;

    /// <summary>The grid page showing this grid (set when the page captures it).</summary>
    public GridAdminPage<T>? Page { get; set; }
    public List<T> Items { get; private set; } = new();
    public int Total { get; private set; }
    public int PageIndex { get; private set; }
    public string? SortKey { get; private set; }
    public ListSortDirection SortDirection { get; private set; }

    private FieldGridColumn<T>? sortColumn;
    private bool loaded;
    private int loadedPageSize;
    private string? error;
    private IEditable? editable;
    private EditableContext? editContext;

    IEditable Editable => Page?.Editable ?? (editable ??= AdminEditables.Resolve(services, typeof(T)));
    public EditableContext Context => Page?.EditableContext ?? new EditableContext { RepositoryName = Repository };
    EditableOptions Options => Page?.GridOptions ?? Editable.GetOptions(Context) ?? new();
    string Repository => string.IsNullOrEmpty(RepositoryName) ? "base" : RepositoryName;

    protected override async Task OnParametersSetAsync()
    {
        if (loaded && PageSize != loadedPageSize) { PageIndex = 0; await RefreshAsync(); }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        sortColumn = harvest().OfType<FieldGridColumn<T>>().FirstOrDefault(c => c.Field.GridDirection != null && c.Sortable);
        if (sortColumn != null) { SortKey = sortColumn.Field.Name; SortDirection = sortColumn.Field.GridDirection!.Value; }
        await RefreshAsync();
        StateHasChanged();
    }

    /// <summary>Loads the current page.</summary>
    public Task RefreshAsync()
    {
        error = null;
        loadedPageSize = PageSize;
        try
        {
            using var ctx = RepositoryDbContext.Create(Repository);
            IQueryable<T> q = ctx.Set<T>();
            if (CustomFilter != null) q = CustomFilter(q, ctx);
            if (sortColumn != null)
                q = sortColumn.CustomSort != null ? sortColumn.CustomSort(q, ctx, SortDirection) : q.OrderBy(sortColumn.Field.GetProperty<T>(), SortDirection);
            else if (typeof(ContentBase).IsAssignableFrom(typeof(T)))
                q = q.OrderByDescending(it => EF.Property<DateTime>(it, nameof(ContentBase.UtcCreationDate)));
            Total = q.Count();
            var size = Math.Max(1, PageSize);
            if (PageIndex * size >= Total) PageIndex = Math.Max(0, (Total - 1) / size);
            Items = q.Skip(PageIndex * size).Take(size).ToList();
        }
        catch (Exception ex)
        {
            error = ex.Message;
            Items = new();
        }
        loaded = true;
        if (Page != null) { Page.PageContext.SelectedItems = []; Page.PageContext.NotifyChanged(); }
        return InvokeAsync(StateHasChanged);
    }

    public Task SortBy(FieldGridColumn<T> column)
    {
        SortDirection = SortKey == column.Field.Name && SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
        SortKey = column.Field.Name;
        sortColumn = column;
        return RefreshAsync();
    }

    public Task GoToPage(int index)
    {
        PageIndex = Math.Max(0, index);
        return RefreshAsync();
    }

    public void OpenEdit(T? item, bool create)
    {
        var ctx = Context.With(item, create);
        if (create) ctx.Target = Editable.CreateNew(ctx);
        editContext = ctx;
    }

    async Task closeEdit()
    {
        editContext = null;
        await RefreshAsync();
    }

    Task delete(T item)
    {
        var ctx = Context.With(item, false);
        var opts = Editable.GetOptions(ctx) ?? new();
        var text = opts.OnGetDeleteConfirm?.Invoke(ctx) ?? opts.DeleteConfirm ?? "Opravdu chcete záznam smazat?";
        return modalService.ShowConfirmAsync("Smazat", text, async button =>
        {
            if (button == ModalButtonType.Yes)
            {
                using (var db = RepositoryDbContext.Create(Repository)) { db.Remove(item); db.SaveChanges(); }
                await RefreshAsync();
            }
            return true;
        });
    }

    /// <summary>The columns held by the Columns fragment.</summary>
    List<GridColumn<T>> harvest()
    {
        var list = new List<GridColumn<T>>();
        if (Columns == null) return list;
#pragma warning disable BL0006
        using var rb = new RenderTreeBuilder();
        Columns(rb);
        var frames = rb.GetFrames();
        for (int i = 0; i < frames.Count; i++)
            if (frames.Array[i].FrameType == RenderTreeFrameType.Attribute && frames.Array[i].AttributeValue is GridColumn<T> c) list.Add(c);
#pragma warning restore BL0006
        return list;
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var columns = harvest();
        var options = Options;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dev-grid");
        if (options.AllowPopupCreate)
        {
            b.OpenElement(2, "button");
            b.AddAttribute(3, "type", "button");
            b.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () => OpenEdit(null, true)));
            b.AddContent(5, "Nový záznam");
            b.CloseElement();
        }
        if (error != null)
        {
            b.OpenElement(6, "div");
            b.AddAttribute(7, "style", "color:#b00");
            b.AddContent(8, error);
            b.CloseElement();
        }
        b.OpenElement(10, "table");
        b.AddAttribute(11, "class", "table");
        b.AddAttribute(12, "style", "width:100%;border-collapse:collapse");
        b.OpenElement(13, "thead");
        b.OpenElement(14, "tr");
        foreach (var c in columns)
        {
            b.OpenElement(15, "th");
            b.AddAttribute(16, "style", "text-align:left;border-bottom:2px solid #ccc;padding:4px");
            b.AddContent(17, c.Header(this));
            b.CloseElement();
        }
        if (options.AllowDelete) b.AddMarkupContent(18, "<th></th>");
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(19, "tbody");
        foreach (var item in Items)
        {
            b.OpenElement(20, "tr");
            foreach (var c in columns)
            {
                b.OpenElement(21, "td");
                b.AddAttribute(22, "style", "border-bottom:1px solid #eee;padding:4px");
                b.AddContent(23, c.Cell(this, item));
                b.CloseElement();
            }
            if (options.AllowDelete)
            {
                b.OpenElement(24, "td");
                b.OpenElement(25, "button");
                b.AddAttribute(26, "type", "button");
                b.AddAttribute(27, "onclick", EventCallback.Factory.Create(this, () => delete(item)));
                b.AddContent(28, "Smazat");
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        renderPaging(b);
        if (editContext != null)
        {
            b.OpenElement(40, "div");
            b.AddAttribute(41, "style", "position:fixed;inset:0;background:rgba(0,0,0,.4);z-index:900;overflow:auto");
            b.OpenElement(42, "div");
            b.AddAttribute(43, "style", "background:#fff;margin:2em auto;max-width:960px;padding:1em 1.5em;border-radius:4px");
            b.OpenComponent<EditableForm>(44);
            b.AddComponentParameter(45, "Editable", Editable);
            b.AddComponentParameter(46, "Context", editContext);
            b.AddComponentParameter(47, "OnClose", EventCallback.Factory.Create(this, closeEdit));
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }

    void renderPaging(RenderTreeBuilder b)
    {
        var pages = (Total + Math.Max(1, PageSize) - 1) / Math.Max(1, PageSize);
        b.OpenElement(30, "div");
        b.AddAttribute(31, "class", "grid-paging");
        b.AddContent(32, $"Záznamů: {Total}");
        if (pages > 1)
            for (int i = 0; i < pages; i++)
            {
                var index = i;
                b.OpenElement(33, "button");
                b.AddAttribute(34, "type", "button");
                b.AddAttribute(35, "disabled", i == PageIndex);
                b.AddAttribute(36, "style", "margin-left:4px");
                b.AddAttribute(37, "onclick", EventCallback.Factory.Create(this, () => GoToPage(index)));
                b.AddContent(38, i + 1);
                b.CloseElement();
            }
        b.CloseElement();
    }
}
