// Stand-in for the CMS framework (Elvavex): registration of content types (model, editables, admin).
using Elvavex.Contents;
using Elvavex.Web.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Web.Services;

public static class CoreWebHelper
{
    /// <summary>Registered content types with their editable type (null: none; admin uses defaults).</summary>
    public static Dictionary<Type, Type?> ContentTypes { get; } = new();

    /// <summary>Puts the content type into the model and registers its editable as IEditable&lt;TContent&gt;.</summary>
    public static void AddContentWithEditable<TContent, TEditable>(this IServiceCollection services)
        where TContent : ContentBase where TEditable : class, IEditable<TContent>
    {
        lock (ContentTypes) ContentTypes[typeof(TContent)] = typeof(TEditable);
        RepositoryDbContext.RegisterContentType(typeof(TContent));
        services.AddTransient<IEditable<TContent>, TEditable>();
    }

    /// <summary>Puts the content type into the model, without an editable.</summary>
    public static void AddContentWithDefaults<TContent>(this IServiceCollection services) where TContent : ContentBase
    {
        lock (ContentTypes) ContentTypes.TryAdd(typeof(TContent), null);
        RepositoryDbContext.RegisterContentType(typeof(TContent));
    }
}
