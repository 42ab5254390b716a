// Stand-in for the CMS framework (Elvavex): renders stored view templates with the model's placeholders.
using System.Net;
using Elvavex.Helpers;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Elvavex.Web.Services;

public interface IViewRenderService
{
    Task<RenderFragment> RenderAsFragmentAsync<T>(TemplateView? view, T model);
}

public class ViewRenderService : IViewRenderService
{
    /// <summary>The view's markup with {Property} placeholders filled (HTML-encoded); nothing for a missing view.</summary>
    public Task<RenderFragment> RenderAsFragmentAsync<T>(TemplateView? view, T model)
    {
        var markup = view == null ? "" : view.Text.FillPlaceholders(model, WebUtility.HtmlEncode);
        return Task.FromResult<RenderFragment>(b => b.AddMarkupContent(0, markup));
    }
}

public interface IPreviewModelService<T>
{
    object GetPreviewModel(ViewContext viewContext);
}
