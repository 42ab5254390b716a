// Stand-in for the CMS framework (Elvavex): service locator and host environment.
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex;

public static class Environment
{
    /// <summary>The app's root provider, set by ElvavexHost.Start.</summary>
    public static IServiceProvider? Provider { get; set; }

    /// <summary>
    /// The registered service, else (for a concrete type) a new instance built with ActivatorUtilities.
    /// An unregistered interface gives default when <paramref name="required"/> is false.
    /// </summary>
    public static T GetService<T>(IServiceProvider? provider = null, bool required = true)
    {
        var p = provider ?? Provider;
        if (p?.GetService(typeof(T)) is T service) return service;
        if (typeof(T).IsInterface || typeof(T).IsAbstract)
            return required ? throw new InvalidOperationException($"Service {typeof(T)} is not registered.") : default!;
        return p != null ? ActivatorUtilities.CreateInstance<T>(p) : Activator.CreateInstance<T>();
    }

    public static DataEnvironment Current { get; } = new();

    public sealed class DataEnvironment
    {
        /// <summary>Maps "/Cms_Data/x/y" (or "~/x/y", "x/y") to a path in the data folder.</summary>
        public string MapDataPath(string virtualPath)
        {
            var p = virtualPath.Replace('\\', '/').TrimStart('~').TrimStart('/');
            if (p.StartsWith("Cms_Data", StringComparison.OrdinalIgnoreCase)) p = p["Cms_Data".Length..].TrimStart('/');
            return Path.GetFullPath(Path.Combine(ElvavexHost.DataFolder, p));
        }
    }
}
