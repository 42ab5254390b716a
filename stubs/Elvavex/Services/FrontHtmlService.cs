// Stand-in for the CMS framework (Elvavex): page title/description of the current page and module styles.
using System.Reflection;
using System.Text.RegularExpressions;
using Elvavex.Sites;
using Elvavex.Web.Models.Mvc;

namespace Elvavex.Web.Services;

public interface ISeoModelService<T>
{
    string? GetTitle(T model);
    string? GetDescription(T model);
    string? GetImage(T model);
}

public class SeoModelService<T>(Func<T, string> title, Func<T, string> text, Func<T, string> image) : ISeoModelService<T>
{
    public string? GetTitle(T model) => title(model);

    /// <summary>The text without markup, at most 160 characters.</summary>
    public string? GetDescription(T model)
    {
        var plain = Regex.Replace(text(model) ?? "", "<[^>]*>", " ");
        plain = Regex.Replace(System.Net.WebUtility.HtmlDecode(plain), @"\s+", " ").Trim();
        return plain.Length > 160 ? plain[..157] + "..." : plain;
    }

    public string? GetImage(T model) => image(model);
}

public class FrontHtmlService(IServiceProvider provider)
{
    private static readonly List<Assembly> moduleStyles = new();

    /// <summary>Assemblies whose scoped styles (_content/{name}/{name}.bundle.scp.css) the layout links.</summary>
    public static IReadOnlyList<Assembly> ModuleStyles => moduleStyles;

    public static void AddModuleStyle(Assembly assembly)
    {
        lock (moduleStyles) if (!moduleStyles.Contains(assembly)) moduleStyles.Add(assembly);
    }

    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? Image { get; set; }

    public event Action? Changed;

    public Task SetSeoForModel<T>(T model, Site? site, object? config, SeoSetType type)
    {
        if (provider.GetService(typeof(ISeoModelService<T>)) is ISeoModelService<T> seo)
        {
            Title = seo.GetTitle(model);
            Description = seo.GetDescription(model);
            Image = seo.GetImage(model);
        }
        else Title = model?.GetType().GetProperty("Title")?.GetValue(model) as string;
        Changed?.Invoke();
        return Task.CompletedTask;
    }
}
