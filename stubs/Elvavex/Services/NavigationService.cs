// Stand-in for the CMS framework (Elvavex): breadcrumb navigation of the current page.
namespace Elvavex.Web.Services;

public record NavigationItem(string Uuid, string Title, string Url, int Level, string Type);

/// <summary>Scoped list of breadcrumbs; items belong to the page (path) on which they were added.</summary>
public class NavigationService(IServiceProvider provider)
{
    private readonly List<(string Path, NavigationItem Item)> items = new();

    public event Action? Changed;

    public IReadOnlyList<NavigationItem> Items
    {
        get
        {
            var path = currentPath();
            lock (items) return items.Where(it => it.Path == path).Select(it => it.Item).OrderBy(it => it.Level).ToList();
        }
    }

    public Task AddNavigation(string uuid, string title, string url, int level, string type)
    {
        var path = currentPath();
        lock (items)
        {
            items.RemoveAll(it => it.Path != path || it.Item.Uuid == uuid);
            items.Add((path, new NavigationItem(uuid, title, url, level, type)));
        }
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    private string currentPath() => FrontRequestInfoService.CurrentPath(provider);
}
