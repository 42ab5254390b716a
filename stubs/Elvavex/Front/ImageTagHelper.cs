// Stand-in for the CMS framework (Elvavex): fluent <img> builder.
using System.Net;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Helpers;

public class ImageTagHelper
{
    private string src = "", alt = "", title = "";
    private int width, height;
    private bool lazy;

    /// <summary>An image fitted into width × height (0: no limit).</summary>
    public static ImageTagHelper Create(string src, int width, int height, string alt, string title, bool lazy)
        => new() { src = src ?? "", width = width, height = height, alt = alt ?? "", title = title ?? "", lazy = lazy };

    public ImageTagHelper SetTitle(string title)
    {
        this.title = title ?? "";
        return this;
    }

    /// <summary>The &lt;img&gt; tag; nothing without a source.</summary>
    public MarkupString Render()
    {
        if (string.IsNullOrWhiteSpace(src)) return new("");
        var style = (width > 0 ? $"max-width:{width}px;" : "") + (height > 0 ? $"max-height:{height}px;" : "");
        return new($"<img src=\"{WebUtility.HtmlEncode(src)}\" alt=\"{WebUtility.HtmlEncode(alt)}\" title=\"{WebUtility.HtmlEncode(title)}\""
            + (style.Length > 0 ? $" style=\"{style}\"" : "") + (lazy ? " loading=\"lazy\"" : "") + " />");
    }
}
