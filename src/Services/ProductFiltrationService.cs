/*
 * Keeps per-key sort and filter models for the current request and in cookies, publishes update
 * events for them, and turns them into product queries. setModel writes a model to the cookie
 * store and to the request cache, while getModel reads the request cache first, then the cookie.
 * Filter models read back get their Parameter reattached from the repository, and entries still
 * lacking one are dropped. RefreshFilterModel computes per-value product counts for each
 * published, non-priority filter, then stores the model without touching cookies and publishes it.
 */
using EventAggregator.Blazor;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Shop.Models;
using Elvavex.Web.EventBus;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Elvavex.Shop.Services;

public partial class ProductFiltrationService
{
    private IScopedEventBus eventAggregator;
    private IStateManager stateManager;
    private FrontRequestInfoService frontRequestInfoService;
    private ConfigModuleDataService dataService;

    public ProductFiltrationService(
        IScopedEventBus eventAggregator
        , IStateManager stateManager
        , FrontRequestInfoService frontRequestInfoService
        , ConfigModuleDataService dataService)
 {
        this.eventAggregator = eventAggregator;
        this.stateManager = stateManager;
        this.frontRequestInfoService = frontRequestInfoService;
        this.dataService = dataService;
    }
    public Task SetSort(SortModel sort, string key, bool publish = true) => setModel(sort, key, publish);
    public Task SetFilter(FilterModel filter, string key,  bool publish = true) => setModel(filter, key, publish);
    /// <summary>
    /// Stamps the key, optionally persists to a cookie, always caches in the request info, then
    /// publishes the event matching the runtime type; other IKeyModel types are stored but never
    /// published.
    /// </summary>
    protected virtual async Task setModel<T>(T model, string key, bool publish = true, bool useCookies = true) where T : class, IKeyModel
    {
        model.Key = key;
        // RefreshFilterModel passes useCookies false, so computed counts and the Refreshed flag
        // reach only the request cache, not the cookie.
        if (useCookies) await stateManager.SetCookieAsync(key, model);
        frontRequestInfoService.SetValue(key, model);
        if (publish) 
        { 
            switch(model)
            {
                case SortModel sortModel: await eventAggregator.PublishAsync(new SortUpdateEvent(sortModel)); break;
                case FilterModel filterModel: await eventAggregator.PublishAsync(new FilterUpdateEvent(filterModel)); break;
            } 
        } 
    }
    public Task<SortModel?> GetSortModel(string key) => getModel<SortModel>(key);
    public virtual async Task<FilterModel?> GetFilterModel(string key, string repositoryName = "base") 
    {
        var model = await getModel<FilterModel>(key);
        // Runs even when getModel returned null; UpdateModel tolerates a null model and then does
        // nothing.
        UpdateModel(model, key, repositoryName);
        return model;
    }
    /// <summary>
    /// Each filter without a Parameter gets the first Parameter whose UserKey matches, looked up in
    /// one short-lived context for the named repository.
    /// </summary>
    public void UpdateModel(FilterModel? model, string? key = null, string repositoryName = "base")
    {
        if (model?.Filters != null ) 
        {
            using (var ctx = RepositoryDbContext.Create(repositoryName))
            {
                foreach (var item in model.Filters.Values)
                {
                    if(item.Parameter == null) item.Parameter = ctx.Set<Parameter>().Where(p => p.UserKey == item.UserKey).FirstOrDefault();
                }
            }
            
            //Necessary to delete filters with no parameter (cookies can hold outdated filter models) else error on GetFilterModelAsync
            foreach (var it in model.Filters.Where(it => it.Value.Parameter == null)) model.Filters.Remove(it.Key);
        }
        // The key is overwritten only when it differs, so a model loaded under another key is
        // relabelled to the requested one.
        if(key != null && model != null && model.Key != key ) model.Key = key;
    }
    /// <summary>
    /// A model found in the cookie is copied into the request cache, so later reads in the same
    /// request skip the cookie; the value returned passes through ReflectionHelper.Clone.
    /// </summary>
    protected virtual async Task<T?> getModel<T>(string key, bool useCookies = true) where T : class, IKeyModel
    {
        try
        {
            var model = frontRequestInfoService.GetValue<T?>(key);
            if (model == null && useCookies)
            {
                model = await stateManager.GetCookieAsync<T?>(key, null, false);
                if (model != null) frontRequestInfoService.SetValue(key, model);
            }
            if (model != null) model.Key = key;
            return ReflectionHelper.Clone(model);
        }
        catch(System.Text.Json.JsonException) 
        {
            await stateManager.DeleteCookieAsync(key);
            return null;
        }
        catch (Exception ex)
        {
            LogHelper.LogException<ProductFiltrationService>(ex);
            return null;
        }
    }
    /// <summary>
    /// Maps a sort type to a key selector; any unmapped type yields null.
    /// </summary>
    protected virtual Expression<Func<T, object?>>? getSortProperty<T>(SortTypes type) where T : Product
          => type switch
          { 
              SortTypes.Sequence => it => it.Sequence
              , SortTypes.Price => it => it.PriceWithVat
              , SortTypes.Alpha => it => it.Title
              , SortTypes.Code => it => it.Code
              , SortTypes.News => it => it.UtcCreationDate
              , _ => null
          }; 
  
    /// <summary>
    /// Matches on a pipe-prefixed token, e.g. action "sale" matches ProductAction "|new|sale";
    /// empty or null ProductAction never matches.
    /// </summary>
    public virtual IQueryable<T> ActionFilter<T>(string action, IQueryable<T> query, RepositoryDbContext ctx) where T : Product
    {
        return query.Where(it => !string.IsNullOrEmpty(it.ProductAction) && it.ProductAction.Contains(string.Format("|{0}",action)));
    }
    /// <summary>
    /// A null result from FilterContents means no filtering applies, so the input query is returned
    /// unchanged.
    /// </summary>
    public virtual async Task<IQueryable<T>> FilterData<T>(FilterModel filterModel, IQueryable<T> query, RepositoryDbContext ctx) where T : Product
    {
        IQueryable<T>? filteredResults = await FilterContents<T>(filterModel, query, ctx);

        if (filteredResults != null)
        {
            query = filteredResults;
        }
        
        return query;
    }
    /// <summary>
    /// Returns null, not the input query, when sort is null or its type has no selector, so callers
    /// must fall back to their unsorted query.
    /// </summary>
    public virtual IQueryable<T>? SortData<T>(SortModel? sort, IQueryable<T> query, RepositoryDbContext ctx) where T : Product
    {
        if (sort == null) return null;
       
        var property = getSortProperty<T>(sort.Type);
        if (property == null) return null;
        query = sort.Direction == System.ComponentModel.ListSortDirection.Ascending ? query.OrderBy(property) : query.OrderByDescending(property);

        return query;
    }
    /// <summary>
    /// A null old filter set counts as changed only if the new one has filters; a null new set
    /// never counts as changed.
    /// </summary>
    public virtual bool IsChanged(FilterModel? oldModel, FilterModel? newModel)
    {
        if (oldModel?.Filters == null) return newModel?.Filters != null;
        if (newModel?.Filters == null) return false;
        if (newModel.Refreshed != oldModel.Refreshed) return true; //This should not happen because filter refresh bounces back
        //Select common elements between both lists as {UUID, SelectedValues<Old>, SelectedValues<New>} and compare them if any is different return TRUE
        var differentFilters = newModel.Filters.Select(it => new { UUID = it.Key, SelectedValues1 = it.Value.SelectedValues, SelectedValues2 = oldModel.Filters.Values.FirstOrDefault(o => o.UserKey == it.Key)?.SelectedValues }).Where(it => !sequenceEqual(it.SelectedValues1, it.SelectedValues2));
        if (differentFilters.Any()) return true;

        //Select common elements between both lists as {UUID, SelectedValues<Old>, SelectedValues<New>} and compare them if any is different return TRUE
        differentFilters = oldModel.Filters.Select(it => new { UUID = it.Key, SelectedValues1 = it.Value.SelectedValues, SelectedValues2 = newModel.Filters.Values.FirstOrDefault(o => o.UserKey == it.Key)?.SelectedValues }).Where(it => !sequenceEqual(it.SelectedValues1, it.SelectedValues2));
        if (differentFilters.Any()) return true;

        return false;
    }
    /// <summary>
    /// Order-insensitive comparison: ["b","a"] equals ["a","b"], but duplicates count, so ["a","a"]
    /// differs from ["a"]; two nulls are equal.
    /// </summary>
    static bool sequenceEqual(List<string>? selectedValues1, List<string>? selectedValues2)
    {
        if (selectedValues1 == null) return selectedValues2 == null;
        if (selectedValues2 == null) return false;
        return selectedValues1.OrderBy(it => it).SequenceEqual(selectedValues2.OrderBy(it => it));
    }
    
   
    public virtual async Task RefreshFilterModel<T>(FilterModel model, IQueryable<T> products, RepositoryDbContext ctx) where T : Product
    {
        if (model?.Filters != null)
        {
            foreach (var grp in model.Filters.Values.Where(it => it.Parameter.FiltrationType != FiltrationTypes.Priority && it.Parameter.Published))
            {
                // FilterContents receives this parameter's UUID; a null result falls back to the
                // unfiltered products.
                var filteredProducts = await FilterContents(model, products, ctx, grp.Parameter.UUID) ?? products;

                //Count elements
                IQueryable<ParameterValue> query;
                if (filteredProducts == null) query = ctx.Set<ParameterValue>().Where(it => it.ParameterUUID == grp.Parameter.UUID && !string.IsNullOrEmpty(it.Value));
                else query = ctx.Set<ParameterValue>().Where(it => it.ParameterUUID == grp.Parameter.UUID && !string.IsNullOrEmpty(it.Value)).Where(it => filteredProducts.Any(p => p.UUID == it.ParentUUID));
                // Materializes the rows so grouping and distinct counting run in memory.
                var data = query.Select(it => new { it.ParameterUUID, it.Value, it.ParentUUID }).ToList();
                // Counts distinct products per value: rows "red" for product A twice and for
                // product B once give red → 2.
                grp.Counts = data.Where(it => it.ParameterUUID == grp.Parameter.UUID).GroupBy(it => it.Value).ToDictionary(it => it.Key, it => it.Select(g => g.ParentUUID).Distinct().Count());
            }

            // Marks the model as refreshed before storing and publishing it as a
            // FilterUpdateEvent.
            model.Refreshed = true;
            await setModel(model, model.Key, true, false);
        }      
    }
    /// <summary>
    /// Loads the config's content query, applies the filters, and stores the resulting row count as
    /// TotalCount.
    /// </summary>
    public virtual async Task SetFilterCount<TContent, TConfig>(FilterModel model, TConfig config) where TConfig : IModuleContentConfig where TContent : ContentBase
    {
        using (var ctx = RepositoryDbContext.Create())
        {
            var q = await dataService.GetData<TContent, TConfig>(config, ctx, null, null);
            q = await FilterContents(model, q, ctx) ?? q;
            model.TotalCount = q.Count();
        }
    }
    /// <summary>
    /// Opens a context, loads the config's products and refreshes counts within it; the context is
    /// disposed once refresh finishes.
    /// </summary>
    public virtual async Task RefreshFilterModel<TContent, TConfig>(FilterModel model, TConfig config) where TContent: Product where TConfig : IModuleContentConfig
    {
        using (var ctx = RepositoryDbContext.Create())
        {
            var q = await dataService.GetData<TContent, TConfig>(config, ctx, null, null);
            await RefreshFilterModel(model, q, ctx);
        }
    }
}
