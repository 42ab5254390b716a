// Stand-in for the CMS framework (Elvavex): JSON helpers and a dictionary reporting its changes.
using System.Collections;
using System.Text.Json;

namespace Elvavex.Helpers;

public static class JsonHelper
{
    /// <summary>Plain .NET value of a JSON element: string, long/decimal, bool, null, List&lt;object&gt; or Dictionary.</summary>
    public static object? GetValue(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.String => element.GetString(),
        JsonValueKind.Number => element.TryGetInt64(out var l) ? l : element.GetDecimal(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Array => element.EnumerateArray().Select(GetValue).ToList(),
        JsonValueKind.Object => element.EnumerateObject().ToDictionary(p => p.Name, p => GetValue(p.Value)),
        _ => null,
    };
}

/// <summary>A dictionary that calls its handler after every change.</summary>
public class DictionaryWithChange<TKey, TValue>(Dictionary<TKey, TValue> initial, EventHandler onChanged) : IDictionary<TKey, TValue> where TKey : notnull
{
    private readonly Dictionary<TKey, TValue> inner = new(initial);
    private void changed() => onChanged(this, EventArgs.Empty);

    public TValue this[TKey key] { get => inner[key]; set { inner[key] = value; changed(); } }
    public ICollection<TKey> Keys => inner.Keys;
    public ICollection<TValue> Values => inner.Values;
    public int Count => inner.Count;
    public bool IsReadOnly => false;
    public void Add(TKey key, TValue value) { inner.Add(key, value); changed(); }
    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
    public void Clear() { inner.Clear(); changed(); }
    public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)inner).Contains(item);
    public bool ContainsKey(TKey key) => inner.ContainsKey(key);
    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)inner).CopyTo(array, arrayIndex);
    public bool Remove(TKey key) { var r = inner.Remove(key); if (r) changed(); return r; }
    public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
    public bool TryGetValue(TKey key, out TValue value) => inner.TryGetValue(key, out value!);
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => inner.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public Dictionary<TKey, TValue> ToDictionary() => new(inner);
}

public interface ICloneable<T>
{
    T Clone();
}
