// Stand-in for the CMS framework (Elvavex): cookie/session state, kept on the server per visitor cookie.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Microsoft.AspNetCore.Http;

namespace Elvavex.Web.Services;

public enum StateStorageType
{
    Cookies,
    Session,
    Database
}

public interface IStateManager
{
    bool StateLoaded { get; }
    Task<T> GetCookieAsync<T>(string key, T defaultValue, bool fromBrowser = true);
    Task SetCookieAsync<T>(string key, T value);
    Task DeleteCookieAsync(string key);
    Task<T> GetSessionAsync<T>(string key, T defaultValue = default!);
    Task SetSessionAsync<T>(string key, T value);
    Task LockKeyAsync(string key, CancellationToken cancellationToken = default);
    void UnlockKey(string key);
}

/// <summary>Process-wide store: values as JSON with their runtime type, plus per-key locks.</summary>
public class StateStore
{
    internal readonly ConcurrentDictionary<string, (Type Type, string Json)> Values = new();
    internal readonly ConcurrentDictionary<string, SemaphoreSlim> Locks = new();
}

public class StateManager(StateStore store, IHttpContextAccessor httpContextAccessor) : IStateManager
{
    // Getter-only properties of classes with a parameterless constructor are left out: they are never read back
    // (and computed ones may throw on half-built models).
    private static readonly JsonSerializerOptions json = new()
    {
        ReferenceHandler = ReferenceHandler.IgnoreCycles,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            Modifiers =
            {
                ti =>
                {
                    if (ti.Kind != JsonTypeInfoKind.Object || ti.Type.GetConstructor(Type.EmptyTypes) == null) return;
                    foreach (var p in ti.Properties.Where(p => p.Set == null).ToList()) ti.Properties.Remove(p);
                }
            }
        }
    };
    private string? visitor;

    public bool StateLoaded => true;

    // The visitor is read once per scope; without a request (tests) the scope is its own visitor.
    private string key(string storage, string key)
    {
        visitor ??= httpContextAccessor.HttpContext?.Request.Cookies[ElvavexHost.VisitorCookie]
            ?? "scope-" + Guid.NewGuid().ToString("N");
        return $"{visitor}|{storage}|{key}";
    }

    private Task<T> get<T>(string fullKey, T defaultValue)
    {
        if (!store.Values.TryGetValue(fullKey, out var v)) return Task.FromResult(defaultValue);
        var type = typeof(T).IsAssignableFrom(v.Type) ? v.Type : typeof(T);
        return Task.FromResult((T)JsonSerializer.Deserialize(v.Json, type, json)!);
    }

    private Task set<T>(string fullKey, T value)
    {
        if (value == null) store.Values.TryRemove(fullKey, out _);
        else store.Values[fullKey] = (value.GetType(), JsonSerializer.Serialize(value, value.GetType(), json));
        return Task.CompletedTask;
    }

    public Task<T> GetCookieAsync<T>(string key, T defaultValue, bool fromBrowser = true) => get(this.key("cookie", key), defaultValue);
    public Task SetCookieAsync<T>(string key, T value) => set(this.key("cookie", key), value);
    public Task DeleteCookieAsync(string key) => set<object>(this.key("cookie", key), null!);
    public Task<T> GetSessionAsync<T>(string key, T defaultValue = default!) => get(this.key("session", key), defaultValue);
    public Task SetSessionAsync<T>(string key, T value) => set(this.key("session", key), value);

    public Task LockKeyAsync(string key, CancellationToken cancellationToken = default)
        => store.Locks.GetOrAdd(this.key("lock", key), _ => new SemaphoreSlim(1, 1)).WaitAsync(cancellationToken);

    public void UnlockKey(string key)
    {
        if (store.Locks.TryGetValue(this.key("lock", key), out var s)) s.Release();
    }
}
