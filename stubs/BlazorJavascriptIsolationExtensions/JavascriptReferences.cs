// Stand-in for the package BlazorJavascriptIsolationExtensions: per-component JS modules resolved by namespace.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;

namespace BlazorJavascriptIsolationExtensions;

public class JavascriptReferencesOptions
{
    internal readonly List<(string Namespace, Func<string, string, bool, string> PathFor)> Maps = new();

    /// <summary>pathFor(assembly name, component name, component assembly is not the entry assembly).</summary>
    public JavascriptReferencesOptions MapNamespace(string namespacePrefix, Func<string, string, bool, string> pathFor)
    {
        Maps.Add((namespacePrefix, pathFor));
        return this;
    }
}

/// <summary>The JS module of component TComponent.</summary>
public interface IJSObjectReference<TComponent>
{
    ValueTask InvokeVoidAsync(string identifier, params object?[]? args);
}

public class JSObjectReference<TComponent>(IJSRuntime js, IOptions<JavascriptReferencesOptions> options) : IJSObjectReference<TComponent>
{
    private Task<IJSObjectReference>? module;

    public string Path
    {
        get
        {
            var type = typeof(TComponent);
            var map = options.Value.Maps.Where(m => (type.Namespace ?? "").StartsWith(m.Namespace)).OrderByDescending(m => m.Namespace.Length).FirstOrDefault();
            if (map.PathFor == null) throw new InvalidOperationException($"No javascript mapping for namespace of {type.FullName}.");
            return map.PathFor(type.Assembly.GetName().Name!, type.Name, type.Assembly != Assembly.GetEntryAssembly());
        }
    }

    public async ValueTask InvokeVoidAsync(string identifier, params object?[]? args)
    {
        module ??= js.InvokeAsync<IJSObjectReference>("import", Path).AsTask();
        await (await module).InvokeVoidAsync(identifier, args);
    }
}

public static class JavascriptReferencesServiceCollectionExtensions
{
    public static IServiceCollection AddJavascriptReferences(this IServiceCollection services, Action<JavascriptReferencesOptions> configure)
    {
        services.Configure(configure);
        services.TryAddScoped(typeof(IJSObjectReference<>), typeof(JSObjectReference<>));
        return services;
    }
}
