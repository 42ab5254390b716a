// Stand-in for the CMS framework (Elvavex): registration of the front components' services.
using Elvavex.Web.Components;
using Elvavex.WebModules.Components;
using Microsoft.AspNetCore.Components.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Elvavex;

public static partial class ElvavexHost
{
    static partial void addFront(IServiceCollection services)
    {
        services.TryAddScoped<ModalService>();
        services.TryAddScoped<ModuleManager>();
        services.TryAddSingleton<ImageService>();
        // prerender state as AddRazorComponents registers it, so components resolve it outside a web app too
        services.AddLogging();
        services.TryAddScoped<ComponentStatePersistenceManager>();
        services.TryAddScoped(sp => sp.GetRequiredService<ComponentStatePersistenceManager>().State);
    }
}
