// Stand-in for the CMS framework (Elvavex): full-text search over content (title or text contains the term).
using Elvavex.Contents;

namespace Elvavex.Web.Services;

public class SearchService
{
    public static int PageSize { get; set; } = 12;

    /// <summary>Contents of type T whose Title or Text contains the term (ignoring case), page by page (0-based).</summary>
    public Task<PagedList<T>> SearchAsync<T>(string? term, string searchConfigKey, int page, Func<RepositoryDbContext, IQueryable<T>, IQueryable<T>>? filter, string repositoryName, bool filterVisibility) where T : ContentBase
    {
        using var ctx = RepositoryDbContext.Create(string.IsNullOrEmpty(repositoryName) ? "base" : repositoryName);
        IQueryable<T> q = ctx.Set<T>();
        if (filterVisibility) q = q.Where(it => it.Published);
        if (filter != null) q = filter(ctx, q);
        // compared in memory: SQLite's lower() knows only ASCII letters
        var texts = new[] { "Title", "Text" }.Select(n => typeof(T).GetProperty(n)).Where(p => p?.PropertyType == typeof(string)).ToList();
        var needle = term?.Trim();
        var found = q.OrderBy(it => it.Sequence).AsEnumerable()
            .Where(it => string.IsNullOrEmpty(needle) || texts.Any(p => (p!.GetValue(it) as string)?.Contains(needle, StringComparison.CurrentCultureIgnoreCase) == true))
            .ToList();
        return Task.FromResult(new PagedList<T>(found.Skip(Math.Max(page, 0) * PageSize).Take(PageSize), page, PageSize, found.Count));
    }
}
