// Stand-in for the CMS framework (Elvavex): the layout's breadcrumbs (items of NavigationService for the current page).
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Elvavex.Web.Components;

public class Breadcrumbs : ComponentBase, IDisposable
{
    [Inject] private NavigationService navigationService { get; set; } = null!;
    [Inject] private NavigationManager navigationManager { get; set; } = null!;

    protected override void OnInitialized()
    {
        navigationService.Changed += changed;
        navigationManager.LocationChanged += locationChanged;
    }

    private void changed() => InvokeAsync(StateHasChanged);
    private void locationChanged(object? sender, LocationChangedEventArgs e) => changed();

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var items = navigationService.Items;
        if (items.Count == 0) return;
        b.OpenElement(0, "nav");
        b.AddAttribute(1, "class", "breadcrumbs");
        b.AddMarkupContent(2, "<a href=\"/\">Úvod</a>");
        for (var i = 0; i < items.Count; i++)
        {
            b.AddMarkupContent(5, "<span class=\"separator\"> / </span>");
            var item = items[i];
            if (i == items.Count - 1 || string.IsNullOrEmpty(item.Url))
            {
                b.OpenElement(6, "span");
                b.AddAttribute(7, "class", "current");
                b.AddContent(8, item.Title);
            }
            else
            {
                b.OpenElement(9, "a");
                b.AddAttribute(10, "href", item.Url);
                b.AddContent(11, item.Title);
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    public void Dispose()
    {
        navigationService.Changed -= changed;
        navigationManager.LocationChanged -= locationChanged;
    }
}
