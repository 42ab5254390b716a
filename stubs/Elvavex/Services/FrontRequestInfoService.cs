// Stand-in for the CMS framework (Elvavex): per-scope request values, route values and current site.
using Elvavex.Helpers;
using Elvavex.Sites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;

namespace Elvavex.Web.Services;

public class FrontRequestInfoService(IServiceProvider provider)
{
    private readonly Dictionary<string, object?> values = new();
    private readonly Dictionary<string, object?> routeValues = new(StringComparer.OrdinalIgnoreCase);

    private HttpContext? httpContext => httpContextOf(provider);
    private static HttpContext? httpContextOf(IServiceProvider provider) => ((IHttpContextAccessor?)provider.GetService(typeof(IHttpContextAccessor)))?.HttpContext;

    public T GetValue<T>(string key, T defaultValue = default!)
        => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

    public void SetValue(string key, object? value) => values[key] = value;

    /// <summary>A page sets the values of its route (e.g. <c>/produkt/{ProductUserKey}</c>) for the components on it.</summary>
    public void SetRouteValue(string key, object? value) => routeValues[key] = value;

    /// <summary>A value set by the page, else the request's route value, else default.</summary>
    public T GetRouteValue<T>(string key)
    {
        if (!routeValues.TryGetValue(key, out var v)) v = httpContext?.Request.RouteValues[key];
        if (v == null) return default!;
        if (v is T t) return t;
        return (T)Convert.ChangeType(v.ToString()!, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
    }

    /// <summary>The site named by the first path segment when it is stored, else site "base".</summary>
    public Site GetSite()
    {
        var first = CurrentPath(provider).Trim('/').Split('/')[0];
        return (first.Length > 0 ? new Site(first).AsActual(false) : null) ?? new Site("base").AsActual(false) ?? new Site("base");
    }

    /// <summary>Path of the current page (from the navigation manager, else the request; "" without either).</summary>
    internal static string CurrentPath(IServiceProvider provider)
    {
        var nav = (NavigationManager?)provider.GetService(typeof(NavigationManager));
        try
        {
            if (nav != null) return new Uri(nav.Uri).AbsolutePath;
        }
        catch (InvalidOperationException) { } // navigation manager not initialized outside components
        return httpContextOf(provider)?.Request.Path.Value ?? "";
    }
}
