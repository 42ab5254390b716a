// Stand-in for the CMS framework (Elvavex): renders stored view templates with the model's placeholders.
using System.Net;
using System.Text.RegularExpressions;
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
    private static readonly Regex placeholder = new(@"\{([A-Za-z_][\w\.]*)(?::([^{}]*))?\}");

    /// <summary>The view's markup with {Property} placeholders filled (HTML-encoded); nothing for a missing view.</summary>
    public Task<RenderFragment> RenderAsFragmentAsync<T>(TemplateView? view, T model)
    {
        var markup = view == null ? "" : placeholder.Replace(view.Text ?? "", m => WebUtility.HtmlEncode(m.Value.FillPlaceholders(model)));
        return Task.FromResult<RenderFragment>(b => b.AddMarkupContent(0, markup));
    }
}

public interface IPreviewModelService<T>
{
    object GetPreviewModel(ViewContext viewContext);
}
