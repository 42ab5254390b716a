// Stand-in for the CMS framework (Elvavex): loading the stored version of content, configs, sites and views.
using Elvavex.Contents;
using Elvavex.WebModules.Configs;

namespace Elvavex.Helpers;

/// <summary>Something stored that can be loaded by the key values of a new instance.</summary>
internal interface IPersistable
{
    object? LoadActual();
}

public static class PersistableHelper
{
    /// <summary>
    /// The stored version of the object (content by UUID from its repository, a config by site and module key or UUID,
    /// a site or view by name), or null when nothing is stored. The stand-in always reads fresh (<paramref name="cached"/> unused).
    /// </summary>
    public static T? AsActual<T>(this T? obj, bool cached = true) where T : class => obj switch
    {
        null => null,
        ContentBase c => (T?)loadContent(c),
        IPersistable p => (T?)p.LoadActual(),
        _ => obj,
    };

    /// <summary>The stored version, else the object itself (a config gets a UUID); nothing is saved.</summary>
    public static T AsActualOrCreate<T>(this T obj) where T : class
    {
        var actual = obj.AsActual();
        if (actual != null) return actual;
        if (obj is ModuleConfigBase m) m.UUID ??= Guid.NewGuid().ToString();
        return obj;
    }

    private static object? loadContent(ContentBase c)
    {
        using var ctx = RepositoryDbContext.Create(c.Repository);
        return ctx.Find(c.GetType(), c.UUID);
    }
}
