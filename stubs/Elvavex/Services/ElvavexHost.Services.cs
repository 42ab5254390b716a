// Stand-in for the CMS framework (Elvavex): registration of the request, state, event, mail and other services.
using Elvavex.Web.EventBus;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Membership;
using Elvavex.WebModules.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Elvavex;

public static partial class ElvavexHost
{
    static partial void addServices(IServiceCollection services)
    {
        services.TryAddSingleton<StateStore>();
        services.TryAddScoped<IStateManager, StateManager>();
        services.TryAddScoped<FrontRequestInfoService>();
        services.TryAddScoped<IScopedEventBus, ScopedEventBus>();
        services.TryAddScoped<NavigationService>();
        services.TryAddScoped<FrontHtmlService>();
        services.TryAddScoped<IMembershipService, MembershipService>();
        services.TryAddTransient<MessageService>();
        services.TryAddTransient<SearchService>();
        services.TryAddTransient<ReportService>();
        services.TryAddTransient<IViewRenderService, ViewRenderService>();
        services.TryAddTransient<ConfigModuleDataService>();
    }
}
