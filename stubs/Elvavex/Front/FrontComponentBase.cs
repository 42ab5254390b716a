// Stand-in for the CMS framework (Elvavex): base of the front (site) components.
using System.Globalization;
using System.Text.RegularExpressions;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components;

public class FrontComponentBase : ComponentBase, IDisposable
{
    [Inject] protected FrontRequestInfoService frontRequestInfoService { get; set; } = null!;

    private Site? currentSite;
    private int renderBlocks;

    /// <summary>The site of the current request.</summary>
    protected Site site => currentSite ??= frontRequestInfoService.GetSite();

    /// <summary>False while a <see cref="withoutRender"/> block is open.</summary>
    protected bool allowRender => renderBlocks == 0;

    /// <summary>Holds renders back until the returned object is disposed.</summary>
    protected IDisposable withoutRender()
    {
        Interlocked.Increment(ref renderBlocks);
        return new RenderBlock(this);
    }

    protected override bool ShouldRender() => allowRender;

    protected RenderFragment ContentLoading(string key) => b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "loading loading-" + key);
        b.CloseElement();
    };

    // Labels: no translations are kept, so each gives its default text (markup allowed).
    protected MarkupString Label(string key, string defaultText, string group = "front") => new(defaultText ?? "");
    protected MarkupString RawLabel(string key, string defaultText, string group = "front", bool raw = true) => new(defaultText ?? "");
    protected MarkupString RawLabelWithFormat(string key, string defaultText, string group, bool raw, params object[] args) => new(LabelFormat.Format(defaultText, args));
    protected MarkupString RawLabelString(string text, string group = "front", bool raw = true) => new(text ?? "");
    protected MarkupString LabelWithFormat(string key, string defaultText, string group, params object[] args) => new(LabelFormat.Format(defaultText, args));
    protected MarkupString RawLabelKeyStringWithFormat(string key, string defaultText, string group, bool raw, params object[] args) => new(LabelFormat.Format(defaultText, args));
    protected string rawLabelString(string text) => text ?? "";
    protected string rawLabelString(string key, string defaultText) => defaultText ?? "";

    public virtual void Dispose() { }

    private sealed class RenderBlock(FrontComponentBase owner) : IDisposable
    {
        private int disposed;
        public void Dispose()
        {
            if (Interlocked.Exchange(ref disposed, 1) == 0) Interlocked.Decrement(ref owner.renderBlocks);
        }
    }
}

/// <summary>Fills <c>{0}</c> placeholders from the arguments and <c>{Name}</c> ones from the first argument's properties.</summary>
internal static class LabelFormat
{
    private static readonly Regex placeholder = new(@"\{(\w+)(?::([^}]*))?\}");

    public static string Format(string? text, object?[]? args)
    {
        if (string.IsNullOrEmpty(text) || args == null || args.Length == 0) return text ?? "";
        return placeholder.Replace(text, m =>
        {
            if (!int.TryParse(m.Groups[1].Value, out var i)) return args[0] == null ? m.Value : m.Value.FillPlaceholders(args[0]);
            if (i >= args.Length) return m.Value;
            return m.Groups[2].Success && args[i] is IFormattable f
                ? f.ToString(m.Groups[2].Value, CultureInfo.CurrentCulture)
                : Convert.ToString(args[i], CultureInfo.CurrentCulture) ?? "";
        });
    }
}
