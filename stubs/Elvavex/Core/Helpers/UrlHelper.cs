// Stand-in for the CMS framework (Elvavex): URL helpers.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;

namespace Elvavex.Web.Helpers;

public static class UrlHelper
{
    /// <summary>Query parameter of the URL converted to T, or the default when missing or not convertible.</summary>
    public static T GetParam<T>(string? url, string name, T defaultValue)
    {
        var q = url?.IndexOf('?') ?? -1;
        if (q < 0 || !QueryHelpers.ParseQuery(url![q..].Split('#')[0]).TryGetValue(name, out var v)) return defaultValue;
        try { return (T)Convert.ChangeType(v.ToString(), Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)); }
        catch (FormatException) { return defaultValue; }
    }

    /// <summary>Fragment of the current URL without '#' ("" when none).</summary>
    public static string GetHash(NavigationManager navigationManager)
    {
        var i = navigationManager.Uri.IndexOf('#');
        return i < 0 ? "" : Uri.UnescapeDataString(navigationManager.Uri[(i + 1)..]);
    }
}
