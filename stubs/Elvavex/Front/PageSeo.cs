// Stand-in for the CMS framework (Elvavex): the layout's <PageTitle> and description from FrontHtmlService.
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.Web.Components;

public class PageSeo : ComponentBase, IDisposable
{
    [Inject] private FrontHtmlService frontHtmlService { get; set; } = null!;
    [Inject] private NavigationManager navigationManager { get; set; } = null!;

    /// <summary>Title of pages for which no component set one.</summary>
    [Parameter] public string DefaultTitle { get; set; } = "";

    // the path on which the service's values were set: they belong to that page only
    private string? seoPath;

    protected override void OnInitialized()
    {
        if (frontHtmlService.Title != null) seoPath = path;
        frontHtmlService.Changed += changed;
        navigationManager.LocationChanged += locationChanged;
    }

    private string path => new Uri(navigationManager.Uri).AbsolutePath;

    private void changed()
    {
        seoPath = path;
        InvokeAsync(StateHasChanged);
    }

    private void locationChanged(object? sender, LocationChangedEventArgs e) => InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var current = seoPath == path;
        var title = current && !string.IsNullOrEmpty(frontHtmlService.Title) ? frontHtmlService.Title : DefaultTitle;
        b.OpenComponent<PageTitle>(0);
        b.AddComponentParameter(1, nameof(PageTitle.ChildContent), (RenderFragment)(t => t.AddContent(0, title)));
        b.CloseComponent();
        if (current && !string.IsNullOrEmpty(frontHtmlService.Description))
        {
            b.OpenComponent<HeadContent>(2);
            b.AddComponentParameter(3, nameof(HeadContent.ChildContent), (RenderFragment)(h =>
            {
                h.OpenElement(0, "meta");
                h.AddAttribute(1, "name", "description");
                h.AddAttribute(2, "content", frontHtmlService.Description);
                h.CloseElement();
            }));
            b.CloseComponent();
        }
    }

    public void Dispose()
    {
        frontHtmlService.Changed -= changed;
        navigationManager.LocationChanged -= locationChanged;
    }
}
