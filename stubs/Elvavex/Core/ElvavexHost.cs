// Stand-in for the CMS framework (Elvavex): the host start (service registration, schema, tables, visitor cookie).
using Elvavex.Contents;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Elvavex;

public static partial class ElvavexHost
{
    public const string VisitorCookie = "elvavex_visitor";

    /// <summary>Absolute path of the data folder (data.db, configs, sites, mails).</summary>
    public static string DataFolder { get; private set; } = Path.GetFullPath("App_Data");

    /// <summary>Registers every host service; call before AddElvavexShop.</summary>
    public static IServiceCollection AddElvavexHost(this IServiceCollection services, string dataFolder)
    {
        DataFolder = Path.GetFullPath(dataFolder);
        Directory.CreateDirectory(DataFolder);
        services.AddHttpContextAccessor();
        // One instance, so what the module registers through a temporary provider is kept.
        services.TryAddSingleton<IDatabaseHelper>(new DatabaseHelper());
        addServices(services);
        addFront(services);
        addAdmin(services);
        return services;
    }

    /// <summary>Start(app.ApplicationServices), then a middleware giving each visitor the cookie elvavex_visitor.</summary>
    public static IApplicationBuilder UseElvavexHost(this IApplicationBuilder app)
    {
        Start(app.ApplicationServices);
        app.Use(async (context, next) =>
        {
            if (!context.Request.Cookies.ContainsKey(VisitorCookie))
            {
                var id = Guid.NewGuid().ToString("N");
                context.Response.Cookies.Append(VisitorCookie, id, new CookieOptions { HttpOnly = true, IsEssential = true, Expires = DateTimeOffset.UtcNow.AddYears(1) });
                // The current request sees the cookie too.
                context.Request.Headers.Cookie = string.Join("; ", context.Request.Headers.Cookie.Append($"{VisitorCookie}={id}").Where(c => !string.IsNullOrEmpty(c)));
            }
            await next();
        });
        return app;
    }

    /// <summary>Sets Environment's provider, runs every ISchemaConfigureService and creates the missing tables.</summary>
    public static void Start(IServiceProvider provider)
    {
        Environment.Provider = provider;
        foreach (var schema in provider.GetServices<ISchemaConfigureService>())
            schema.Configure("base");
        RepositoryDbContext.Create("base").Dispose();
    }

    static partial void addServices(IServiceCollection services);
    static partial void addFront(IServiceCollection services);
    static partial void addAdmin(IServiceCollection services);
}
