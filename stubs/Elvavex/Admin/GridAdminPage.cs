// Stand-in for the CMS framework (Elvavex): admin grid page, column helper and editable lookup.
using System.ComponentModel;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Web.Components.Admin;

public class AdminUserSettings
{
    public int PageSize { get; set; } = 50;
}

/// <summary>Admin page with a grid of <typeparamref name="T"/>: filter box (with Options.FilterFunc), check column and the editable's grid columns.</summary>
public class GridAdminPage<T> : ComponentBase where T : class
{
    [Parameter] public AdminPageContext PageContext { get; set; } = new();
    [Parameter] public PageAdminOptions<T> Options { get; set; } = new();
    [Parameter] public IAdminPageService? PageService { get; set; }

    [Inject] protected IServiceProvider services { get; set; } = null!;
    [Inject] protected WebRazorHelper webRazorHelper { get; set; } = null!;

    private DevContentGrid<T>? gridInstance;
    protected DevContentGrid<T> grid
    {
        get => gridInstance!;
        set { gridInstance = value; if (value != null) value.Page = this; }
    }
    protected string? searchString { get; set; }
    protected AdminUserSettings userSettings { get; } = new();
    protected EditableOptions gridOptions = new();
    protected EditableContext editableContext = new();

    public IEditable Editable { get; private set; } = null!;
    public EditableContext EditableContext => editableContext;
    public EditableOptions GridOptions => gridOptions;

    protected override void OnInitialized()
    {
        Editable = AdminEditables.Resolve(services, typeof(T));
        editableContext = new EditableContext
        {
            AdminContext = PageContext, ModuleKey = Options.ModuleKey, SiteName = Options.SiteName, RepositoryName = Options.RepositoryName,
            FolderName = AdminEditables.ContentConfig(services, typeof(T), Options.SiteName, Options.ModuleKey)?.FolderName,
        };
        gridOptions = Editable.GetOptions(editableContext) ?? new();
        PageContext.Title ??= Options.Title ?? gridOptions.GridTitle;
        PageContext.Refresh = () => gridInstance?.RefreshAsync() ?? Task.CompletedTask;
        PageContext.NotifyChanged();
    }

    protected Task changePageSize(int size)
    {
        userSettings.PageSize = size;
        StateHasChanged();
        return Task.CompletedTask;
    }

    protected RenderFragment CheckColumn() => GridColumnMarker.For(new CheckGridColumn<T>(PageContext));

    IQueryable<T> filter(IQueryable<T> q, DbContext ctx)
        => Options.FilterFunc != null && !string.IsNullOrWhiteSpace(searchString) ? Options.FilterFunc(searchString.Trim())(q, ctx) : q;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Options.AllowFilter)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "search-box");
            b.OpenElement(2, "input");
            b.AddAttribute(3, "type", "text");
            b.AddAttribute(4, "placeholder", "Hledat");
            b.AddAttribute(5, "value", searchString);
            b.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, v => searchString = v, searchString!));
            b.AddAttribute(7, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => e.Key == "Enter" ? grid.RefreshAsync() : Task.CompletedTask));
            b.CloseElement();
            b.OpenElement(8, "button");
            b.AddAttribute(9, "type", "button");
            b.AddAttribute(10, "onclick", EventCallback.Factory.Create(this, () => grid.RefreshAsync()));
            b.AddContent(11, "Hledat");
            b.CloseElement();
            b.CloseElement();
        }
        b.OpenComponent<DevContentGrid<T>>(12);
        b.AddComponentParameter(13, "CustomFilter", new Func<IQueryable<T>, DbContext, IQueryable<T>>(filter));
        b.AddComponentParameter(14, "PageSize", userSettings.PageSize);
        b.AddComponentParameter(15, "RepositoryName", Options.RepositoryName);
        b.AddComponentParameter(16, "Columns", (RenderFragment)(c =>
        {
            c.AddContent(0, CheckColumn());
            var allowEdit = gridOptions.AllowPopupEdit;
            foreach (var field in Editable.ListFields(editableContext))
            {
                c.AddContent(1, webRazorHelper.GridColumn<T>(field, allowEdit, null));
                allowEdit = false;
            }
        }));
        b.AddComponentReferenceCapture(17, g => grid = (DevContentGrid<T>)g);
        b.CloseComponent();
    }
}

public class WebRazorHelper
{
    /// <summary>A grid column of the field (a click on its cell opens the edit popup when <paramref name="allowEdit"/>).</summary>
    public RenderFragment GridColumn<T>(EditableFieldInfo field, bool allowEdit, Func<IQueryable<T>, DbContext, ListSortDirection, IQueryable<T>>? customSort) where T : class
        => GridColumnMarker.For(new FieldGridColumn<T>(field, allowEdit, customSort));
}

/// <summary>Finds editables and the config types the host knows.</summary>
public static class AdminEditables
{
    /// <summary>The registered IEditable&lt;T&gt;, else the editable registered with the content type, else a default one.</summary>
    public static IEditable Resolve(IServiceProvider services, Type type)
    {
        if (services.GetService(typeof(IEditable<>).MakeGenericType(type)) is IEditable e) return e;
        if (CoreWebHelper.ContentTypes.TryGetValue(type, out var editableType) && editableType != null)
            return (IEditable)ActivatorUtilities.CreateInstance(services, editableType);
        var generic = typeof(Elvavex.Contents.ContentBase).IsAssignableFrom(type) ? typeof(ContentEditable<>) : typeof(EditableBase<>);
        return (IEditable)Activator.CreateInstance(generic.MakeGenericType(type))!;
    }

    /// <summary>Config types with a registered editable.</summary>
    public static IEnumerable<Type> ConfigTypes(IServiceProvider services)
        => services.GetRequiredService<AdminRegistry>().Services
            .Select(d => d.ServiceType)
            .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEditable<>) && typeof(ModuleConfigBase).IsAssignableFrom(t.GetGenericArguments()[0]))
            .Select(t => t.GetGenericArguments()[0]).Distinct().OrderBy(t => t.Name);

    /// <summary>The stored content config (ContentConfigBase of the type) of the site and module key.</summary>
    public static IModuleContentConfig? ContentConfig(IServiceProvider services, Type contentType, string siteName, string? moduleKey)
    {
        if (string.IsNullOrEmpty(moduleKey) || !typeof(Elvavex.Contents.ContentBase).IsAssignableFrom(contentType)) return null;
        foreach (var t in ConfigTypes(services).Where(t => typeof(ContentConfigBase<>).MakeGenericType(contentType).IsAssignableFrom(t)))
            if (ModuleConfigBase.List(t, siteName).FirstOrDefault(c => c.ModuleKey == moduleKey) is IModuleContentConfig c) return c;
        return null;
    }
}

/// <summary>The service registrations, kept to find what the host knows (e.g. config editables).</summary>
public class AdminRegistry(IServiceCollection services)
{
    public IServiceCollection Services { get; } = services;
}
