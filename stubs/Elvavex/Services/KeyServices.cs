// Stand-in for the CMS framework (Elvavex): services chosen by key and priority.
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Common;

public interface IKeyService<TKey>
{
    int Priority { get; }
    /// <summary>0 when the service answers to the key.</summary>
    int CompareKey(TKey compareTo);
}

public class KeyDependencyFactory<TService, TKey> where TService : class
{
    private readonly IServiceProvider serviceProvider;

    public KeyDependencyFactory(IServiceProvider provider) => serviceProvider = provider;

    /// <summary>The registered service answering to the key with the highest priority, or null.</summary>
    public TService? GetKeyService(TKey key)
        => serviceProvider.GetServices<TService>().OfType<IKeyService<TKey>>()
            .Where(s => s.CompareKey(key) == 0).OrderByDescending(s => s.Priority).FirstOrDefault() as TService;
}
