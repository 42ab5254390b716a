// Stand-in for the CMS framework (Elvavex): front component listing the contents of a config's folder.
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Components;
using Elvavex.Web.Helpers;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;

namespace Elvavex.WebModules.Components;

public class FrontComponentContentBase<TConfig, TContent> : FrontComponentConfigBase<TConfig>
    where TConfig : ContentConfigBase<TContent>, new() where TContent : ContentBase
{
    [Inject] protected IJSRuntime jsRuntime { get; set; } = null!;
    [Inject] protected FrontHtmlService frontHtmlService { get; set; } = null!;
    [Inject] protected NavigationService navigationService { get; set; } = null!;
    [Inject] protected ImageService imageService { get; set; } = null!;
    [Inject] protected ModuleManager moduleManager { get; set; } = null!;
    [Inject] private IHttpContextAccessor httpContextAccessor { get; set; } = null!;

    private ContextService? context;
    private int loadedPage = -1;

    /// <summary>The page's context for this component (404 message).</summary>
    protected ContextService contextService => context ??= new ContextService(httpContextAccessor);

    protected virtual PagedList<TContent> Data { get; set; } = null!;

    /// <summary>Name of the route value holding the user key of the detail's content.</summary>
    protected virtual string ContentUserKey => "UserKey";

    public bool AllowList { get; set; } = true;
    public bool AllowAdd { get; set; } = true;
    public string EditTitle { get; set; } = "";
    protected string menuTitle { get; set; } = "";
    protected bool isAdmin => false;
    protected string rawUrl => navigationManager.Uri;

    private string repositoryName => string.IsNullOrWhiteSpace(Config.RepositoryName) ? "base" : Config.RepositoryName;
    private string pageParam => string.IsNullOrEmpty(Config.PageParamName) ? "page" : Config.PageParamName;
    private int urlPage => Config.PageSize <= 0 ? 0 : Math.Max(0, UrlHelper.GetParam(rawUrl, pageParam, 0));

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        if (Data == null && !restoreDataFromPrerender()) Data = await getData();
        loadedPage = urlPage;
        navigationManager.LocationChanged += locationChanged;
    }

    // a paging link keeps the component on the page: load the page it names
    private async void locationChanged(object? sender, LocationChangedEventArgs e)
    {
        if (urlPage == loadedPage) return;
        loadedPage = urlPage;
        await InvokeAsync(() => load(null));
    }

    /// <summary>Reloads after the module's filter or sort changed: the list starts again at its first page.</summary>
    public async Task Reload()
    {
        if (urlPage != 0) { loadedPage = 0; navigationManager.NavigateTo(navigationManager.GetUriWithQueryParameter(pageParam, (int?)null)); }
        await load(0);
    }

    private async Task load(int? pageIndex)
    {
        Data = await getData(pageIndex: pageIndex);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Published contents of the config's folder (filtered, sorted), one page of them.</summary>
    protected virtual async Task<PagedList<TContent>> getData(Func<RepositoryDbContext, IQueryable<TContent>, IQueryable<TContent>> filter = null!, bool? filterVisibility = null, int? pageIndex = null)
    {
        using var ctx = RepositoryDbContext.Create(repositoryName);
        var q = inFolder(customizeSet(ctx, ctx.Set<TContent>(), false), filterVisibility ?? !isAdmin);
        if (filter != null) q = filter(ctx, q);
        q = await dataSort(ctx, q);
        var page = pageIndex ?? urlPage;
        var size = Math.Max(Config.PageSize, 0);
        var total = await q.CountAsync();
        if (size > 0) q = q.Skip(page * size).Take(size);
        return new PagedList<TContent>(await q.ToListAsync(), page, size, total);
    }

    protected virtual Task<IQueryable<TContent>> dataSort(RepositoryDbContext ctx, IQueryable<TContent> q)
        => Task.FromResult<IQueryable<TContent>>(q.OrderBy(it => it.Sequence).ThenBy(it => it.UtcCreationDate));

    protected virtual IQueryable<TContent> customizeSet(RepositoryDbContext ctx, IQueryable<TContent> dbset, bool forDetail) => dbset;

    /// <summary>The content whose user key is the route value named by <see cref="ContentUserKey"/>.</summary>
    protected TContent getFromUrlUserKey()
    {
        var key = frontRequestInfoService.GetRouteValue<string>(ContentUserKey);
        if (string.IsNullOrEmpty(key)) return null!;
        using var ctx = RepositoryDbContext.Create(repositoryName);
        return inFolder(customizeSet(ctx, ctx.Set<TContent>(), true).Where(it => it.UserKey == key), !isAdmin).FirstOrDefault()!;
    }

    /// <summary>The contents of the config's folder (any folder when it names none), only published ones when asked.</summary>
    private IQueryable<TContent> inFolder(IQueryable<TContent> q, bool publishedOnly)
    {
        var folder = Config.FolderName;
        if (!string.IsNullOrEmpty(folder)) q = q.Where(it => it.FolderName == folder);
        return publishedOnly ? q.Where(it => it.Published) : q;
    }

    protected virtual Task<TContent> initNewItem(TContent dummy, Func<TContent, TContent> init = null!) => Task.FromResult(init?.Invoke(dummy) ?? dummy);

    protected bool restoreDataFromPrerender() => getPrerenderCacheKey() is { } key && restoreDataFromPrerender(key);

    protected virtual bool restoreDataFromPrerender(string key)
    {
        if (!PrerenderState.TryTakeFromJson<PagedList<TContent>>(key, out var data) || data == null) return false;
        Data = data;
        return true;
    }

    protected override Task saveDataInPrerender(string key)
    {
        PrerenderState.PersistAsJson(key, Data);
        return Task.CompletedTask;
    }

    protected override RenderFragment? beforeContent() => contextService.NotFoundMessage is { } message ? b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "not-found");
        b.AddContent(2, message);
        b.CloseElement();
    } : null;

    protected virtual string? getContentImage(TContent content) => content.GetType().GetProperty("Image")?.GetValue(content) as string;

    protected virtual string? getContentTitle(TContent content) => content.GetType().GetProperty("Title")?.GetValue(content) as string;

    public virtual string GetEditClasses() => isAdmin ? "edit-module" : "";

    protected virtual ItemEditButtons getItemEditButtons(TContent item) => ItemEditButtons.Edit | ItemEditButtons.Delete;

    /// <summary>Edit buttons of an item: only for administrators, so none here.</summary>
    protected RenderFragment EditItemMenu(TContent item) => _ => { };

    protected string GetItemClass(TContent item, int index, string prefix)
        => $"{prefix}item{(index >= 0 ? $" {prefix}item-{index}" : "")}{(item.Published ? "" : " unpublished")}";

    public string GetDetailUrl(TContent item, Site site) => Config.GetUrl(item, site)?.ToString() ?? "";

    /// <summary>The content's image, in a lightbox link when asked or configured; nothing when the image does not exist.</summary>
    protected RenderFragment Image(TContent item, bool lightbox = false, string galleryUUID = null!)
    {
        var src = getContentImage(item);
        if (!imageService.ImageExist(src)) return _ => { };
        var title = getContentTitle(item) ?? "";
        var inLightbox = lightbox || Config.ImageType == ImageType.Lightbox;
        return b =>
        {
            if (inLightbox)
            {
                b.OpenElement(0, "a");
                b.AddAttribute(1, "href", src);
                b.AddAttribute(2, "data-lightbox", galleryUUID ?? Config.UUID);
                b.AddAttribute(3, "title", title);
            }
            b.AddContent(4, ImageTagHelper.Create(src!, Config.PreviewWidth, Config.PreviewHeight, title, title, true).Render());
            if (inLightbox) b.CloseElement();
        };
    }

    /// <summary>Links to the pages of <paramref name="list"/> (<c>?page=N</c>, N from 0; the first page without it).</summary>
    protected RenderFragment Paging(PagedList<TContent> list, string cssClass) => b =>
    {
        if (list == null || list.PageCount <= 1) return;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "paging " + cssClass);
        for (var i = 0; i < list.PageCount; i++)
        {
            b.OpenElement(2, "a");
            b.AddAttribute(3, "href", navigationManager.GetUriWithQueryParameter(pageParam, i == 0 ? null : (int?)i));
            b.AddAttribute(4, "class", i == list.PageIndex ? "page selected" : "page");
            b.AddContent(5, i + 1);
            b.CloseElement();
        }
        b.CloseElement();
    };

    public override void Dispose()
    {
        navigationManager.LocationChanged -= locationChanged;
        base.Dispose();
    }
}
