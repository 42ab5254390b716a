// Stand-in for the CMS framework (Elvavex): one page of content, and the render model holding it.
using System.Collections;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Elvavex.Contents;

/// <summary>Items of one page (0-based index) with the total count; serialized to JSON as an object.</summary>
[JsonConverter(typeof(PagedListJsonConverter))]
public class PagedList<T> : IEnumerable<T>
{
    public PagedList(IEnumerable<T> items, int pageIndex, int pageSize, int totalCount)
    {
        Items = items.ToList();
        PageIndex = pageIndex;
        PageSize = pageSize;
        TotalCount = totalCount;
    }

    public static PagedList<T> Empty => new([], 0, 0, 0);
    public List<T> Items { get; }
    public int PageIndex { get; }
    public int PageSize { get; }
    public int TotalCount { get; }
    public int PageCount => PageSize > 0 ? (TotalCount + PageSize - 1) / PageSize : (TotalCount > 0 ? 1 : 0);

    public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

internal sealed class PagedListJsonConverter : JsonConverterFactory
{
    public override bool CanConvert(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(PagedList<>);
    public override JsonConverter CreateConverter(Type t, JsonSerializerOptions o)
        => (JsonConverter)Activator.CreateInstance(typeof(Converter<>).MakeGenericType(t.GetGenericArguments()))!;

    private sealed class Converter<T> : JsonConverter<PagedList<T>>
    {
        private record Data(List<T> Items, int PageIndex, int PageSize, int TotalCount);
        public override PagedList<T>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => JsonSerializer.Deserialize<Data>(ref reader, options) is { } d ? new PagedList<T>(d.Items ?? [], d.PageIndex, d.PageSize, d.TotalCount) : null;
        public override void Write(Utf8JsonWriter writer, PagedList<T> value, JsonSerializerOptions options)
            => JsonSerializer.Serialize(writer, new Data(value.Items, value.PageIndex, value.PageSize, value.TotalCount), options);
    }
}

/// <summary>Model of a content component: the listed page or the detail item.</summary>
public class RenderModelBase<T>
{
    public PagedList<T>? Items { get; set; }
    public T? Current { get; set; }
    public bool IsDetail { get; set; }
}

/// <summary>Content placed in a category tree.</summary>
public interface IParentTreeContent
{
    string TreeUUID { get; set; }
}
