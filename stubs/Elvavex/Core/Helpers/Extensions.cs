// Stand-in for the CMS framework (Elvavex): general extension methods.
using System.ComponentModel;
using System.Linq.Expressions;
using Elvavex.Contents;
using Microsoft.JSInterop;

namespace Elvavex.Helpers;

public static class CoreExtensions
{
    public static string Join(this IEnumerable<string?> values, string separator, bool skipEmpty)
        => string.Join(separator, skipEmpty ? values.Where(v => !string.IsNullOrEmpty(v)) : values);

    public static T GetValue<T>(this IDictionary<string, T> dictionary, string key, T defaultValue)
        => key != null && dictionary.TryGetValue(key, out var value) ? value : defaultValue;

    public static void SetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value) => dictionary[key] = value;

    /// <summary>Marks the content, and the content in the given lists or references, as stored (not dummy).</summary>
    public static T NotDummy<T>(this T entity, params Expression<Func<T, object>>[] children) where T : ContentBase?
    {
        if (entity == null) return entity;
        entity.IsDummy = false;
        foreach (var child in children)
        {
            var value = child.Compile()(entity);
            foreach (var c in value as IEnumerable<ContentBase> ?? (value is ContentBase one ? [one] : [])) c.IsDummy = false;
        }
        return entity;
    }

    public static void LogException(this Exception ex, string? message = null) => LogHelper.LogException<Exception>(ex, message);

    /// <summary>Value of a property (path "A.B" allowed), converted to T; default when missing.</summary>
    public static T GetPropertyValue<T>(this object obj, string propertyName)
    {
        object? value = obj;
        foreach (var name in propertyName.Split('.'))
            value = value?.GetType().GetProperty(name)?.GetValue(value);
        return value is T t ? t : value == null ? default! : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
    }

    /// <summary>Translation of the property into the language; the stand-in has no translations and gives the property itself.</summary>
    public static string GetTranslated<T>(this T content, Expression<Func<T, string>> property, string? language) => property.Compile()(content);

    public static IOrderedQueryable<T> OrderBy<T, TKey>(this IQueryable<T> query, Expression<Func<T, TKey>> key, ListSortDirection direction)
        => direction == ListSortDirection.Ascending ? Queryable.OrderBy(query, key) : Queryable.OrderByDescending(query, key);

    public static IOrderedQueryable<T> ThenBy<T, TKey>(this IOrderedQueryable<T> query, Expression<Func<T, TKey>> key, ListSortDirection direction)
        => direction == ListSortDirection.Ascending ? Queryable.ThenBy(query, key) : Queryable.ThenByDescending(query, key);

    /// <summary>Calls the JS function; a missing function (or no JS during prerender) is ignored unless <paramref name="throwIfMissing"/>.</summary>
    public static async Task InvokeVoidIfExistAsync(this IJSRuntime js, string identifier, bool throwIfMissing, params object?[] args)
    {
        try { await js.InvokeVoidAsync(identifier, args); }
        catch (Exception ex) when (!throwIfMissing && ex is JSException or InvalidOperationException or JSDisconnectedException) { }
    }
}
