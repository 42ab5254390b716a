// Stand-in for the CMS framework (Elvavex): registration of the admin services.
using Elvavex.Contents;
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Services;
using Elvavex.WebModules.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Elvavex;

public static partial class ElvavexHost
{
    static partial void addAdmin(IServiceCollection services)
    {
        services.TryAddSingleton(new AdminRegistry(services));
        services.TryAddSingleton<WebRazorHelper>();
        services.TryAddSingleton<EditableService>();
        RepositoryDbContext.RegisterContentType(typeof(ContentCategory));
    }
}
