using Elvavex.Contents;
using Elvavex.Shop.Models;
using Elvavex.WebModules.Models;

namespace Elvavex.Shop.Services;

public partial class ProductFiltrationService
{
    /// <summary>
    /// New filter model with a group per published filterable parameter, keyed by its user key.
    /// Counts hold the number of published products per value.
    /// </summary>
    public virtual FilterModel CreateFilterModel(string key, string categoryKey, string repositoryName = "base")
    {
        using (var ctx = RepositoryDbContext.Create(repositoryName))
        {
            var parameters = ctx.Set<Parameter>().Where(it => it.Published && it.FiltrationTypeEnumValue != ParameterFiltrationType.None).ToList();
            var products = ctx.Set<Product>().Where(it => it.Published).Select(it => it.UUID);
            var values = ctx.Set<ParameterValue>().Where(it => !string.IsNullOrEmpty(it.Value) && products.Contains(it.ParentUUID))
                .Select(it => new { it.ParameterUUID, it.Value, it.ParentUUID }).ToList();

            return new FilterModel
            {
                Key = key,
                CategoryKey = categoryKey,
                Filters = parameters.ToDictionary(p => p.UserKey, p => new FilterGroup
                {
                    UserKey = p.UserKey,
                    Parameter = p,
                    Counts = values.Where(it => it.ParameterUUID == p.UUID).GroupBy(it => it.Value).ToDictionary(it => it.Key, it => it.Select(g => g.ParentUUID).Distinct().Count())
                })
            };
        }
    }

    /// <summary>
    /// Contents having, for every group with a selection (except the excepted parameter), a value
    /// of that parameter among the selected ones; null when nothing is selected.
    /// </summary>
    public virtual Task<IQueryable<T>?> FilterContents<T>(FilterModel model, IQueryable<T> query, RepositoryDbContext ctx, string? exceptParameterUUID = null) where T : ContentBase
    {
        var groups = model?.Filters?.Values.Where(it => it.Parameter != null && it.Parameter.UUID != exceptParameterUUID && it.SelectedValues.Any()).ToList();
        if (groups == null || groups.Count == 0) return Task.FromResult<IQueryable<T>?>(null);

        foreach (var grp in groups)
        {
            string parameterUUID = grp.Parameter.UUID;
            List<string> selected = grp.SelectedValues;
            var parents = ctx.Set<ParameterValue>().Where(it => it.ParameterUUID == parameterUUID && selected.Contains(it.Value)).Select(it => it.ParentUUID);
            query = query.Where(it => parents.Contains(it.UUID));
        }
        return Task.FromResult<IQueryable<T>?>(query);
    }
}
