// Stand-in for the CMS framework (Elvavex): admin pages, their buttons and the sidebar.
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Models.SideBar;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Models.Admin
{
    /// <summary>State of one admin page: its buttons and the rows checked in its grid.</summary>
    public class AdminPageContext
    {
        public string? Title { get; set; }
        public ButtonCollection Buttons { get; } = new();
        public IEnumerable<object> SelectedItems { get; set; } = [];
        /// <summary>Raised when buttons or the selection change.</summary>
        public event Action? Changed;
        /// <summary>Reloads the page's grid (set by the grid page).</summary>
        public Func<Task>? Refresh { get; set; }

        public void NotifyChanged() => Changed?.Invoke();

        /// <summary>Buttons by key; adding a key again replaces the button (editables add theirs on every GetOptions).</summary>
        public class ButtonCollection : Dictionary<string, AdminPageSelectButton>
        {
            public new void Add(string key, AdminPageSelectButton button) => this[key] = button;
        }
    }

    /// <summary>A page button: a select of values and an action run with the chosen one, shown while Visible holds.</summary>
    public class AdminPageSelectButton
    {
        public int Order { get; set; }
        public string? Title { get; set; }
        public List<Tuple<string, object>> SelectValues { get; set; } = new();
        public Func<AdminPageContext, bool>? Visible { get; set; }
        public Func<AdminPageContext, object, Task>? Action { get; set; }
    }
}

namespace Elvavex.Web.Models.SideBar
{
    public class SidebarItem
    {
        public string? Text { get; set; }
        public string? To { get; set; }
        public object? Icon { get; set; }
        public List<SidebarItem> SubItems { get; set; } = new();
    }

    /// <summary>A group of sidebar items placed at Index.</summary>
    public class SideBarItemService(int index, SidebarItem item)
    {
        public int Index { get; } = index;
        public IEnumerable<SidebarItem> GetSidebarItems() => [item];
    }
}

namespace Elvavex.Web.Services
{
    public static class SidebarService
    {
        public static List<SideBarItemService> ItemServices { get; } = new();
    }

    /// <summary>A page under /admin/page/{Key} rendering Body.</summary>
    public interface IAdminPageService
    {
        string Key { get; }
        string? Title { get; }
        AdminPageContext PageContext { get; }
        RenderFragment Body { get; }
    }

    public class PageAdminOptions<T>
    {
        public string? Title { get; set; }
        public bool AllowFilter { get; set; }
        /// <summary>Search text → filter of the grid's query.</summary>
        public Func<string, Func<IQueryable<T>, Microsoft.EntityFrameworkCore.DbContext, IQueryable<T>>>? FilterFunc { get; set; }
        public string RepositoryName { get; set; } = "base";
        public string? ModuleKey { get; set; }
        public string SiteName { get; set; } = "base";
    }

    /// <summary>Admin page with a grid of <typeparamref name="T"/> (GridAdminPage&lt;T&gt; unless Body is replaced).</summary>
    public class ContentGridAdminPageService<T> : IAdminPageService where T : class
    {
        protected IServiceProvider provider;
        protected PageAdminOptions<T> options;
        protected GridAdminPage<T>? gridAdminPage;

        public ContentGridAdminPageService(IServiceProvider p, string dependencyKey, string? moduleKey = null)
            : this(p, dependencyKey, new PageAdminOptions<T> { ModuleKey = moduleKey }) { }

        public ContentGridAdminPageService(IServiceProvider p, string dependencyKey, PageAdminOptions<T> options)
        {
            provider = p;
            Key = dependencyKey;
            this.options = options;
            Body = b =>
            {
                b.OpenComponent<GridAdminPage<T>>(0);
                b.AddComponentParameter(1, "PageContext", PageContext);
                b.AddComponentParameter(2, "Options", this.options);
                b.AddComponentParameter(3, "PageService", this);
                b.AddComponentReferenceCapture(4, c => gridAdminPage = (GridAdminPage<T>)c);
                b.CloseComponent();
            };
        }

        public string Key { get; }
        public string? Title => options.Title;
        public AdminPageContext PageContext { get; } = new();
        public RenderFragment Body { get; set; }
    }
}
