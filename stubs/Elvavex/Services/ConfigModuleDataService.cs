// Stand-in for the CMS framework (Elvavex): content of a module's configured folder.
using Elvavex.Contents;
using Elvavex.WebModules.Configs;

namespace Elvavex.WebModules.Services;

public class ConfigModuleDataService
{
    /// <summary>Contents of the config's folder (published only unless filterVisibility is false), filtered further by filter.</summary>
    public Task<IQueryable<TContent>> GetData<TContent, TConfig>(TConfig config, RepositoryDbContext ctx, Func<RepositoryDbContext, IQueryable<TContent>, IQueryable<TContent>>? filter = null, bool? filterVisibility = null)
        where TContent : ContentBase where TConfig : IModuleContentConfig
    {
        IQueryable<TContent> q = ctx.Set<TContent>();
        var folder = config.FolderName;
        if (!string.IsNullOrEmpty(folder)) q = q.Where(it => it.FolderName == folder);
        if (filterVisibility != false) q = q.Where(it => it.Published);
        return Task.FromResult(filter == null ? q : filter(ctx, q));
    }
}
