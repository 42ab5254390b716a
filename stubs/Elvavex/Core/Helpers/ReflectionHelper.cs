// Stand-in for the CMS framework (Elvavex): reflection helpers (deep copy, property paths, setting values).
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Elvavex.Helpers;

public static class ReflectionHelper
{
    private static readonly JsonSerializerOptions cloneOptions = new() { ReferenceHandler = ReferenceHandler.IgnoreCycles };

    /// <summary>Deep copy through JSON (null gives null).</summary>
    public static T Clone<T>(T obj)
        => obj == null ? obj : (T)JsonSerializer.Deserialize(JsonSerializer.Serialize(obj, obj.GetType(), cloneOptions), obj.GetType(), cloneOptions)!;

    /// <summary>Property path of the expression, e.g. "Address.Name" for m => m.Address.Name.</summary>
    public static string GetPropertyName<T>(Expression<Func<T, object>> property) => string.Join(".", members(property));

    public static void SetPropertyValue(object obj, string propertyName, object? value)
    {
        var p = obj.GetType().GetProperty(propertyName) ?? throw new ArgumentException($"{obj.GetType().Name} has no property {propertyName}");
        p.SetValue(obj, convert(value, p.PropertyType));
    }

    /// <summary>Sets the value at the path (m => m.Address.Name), creating missing objects on the way.</summary>
    public static void SetPropertyValue<T>(Expression<Func<T, object>> property, T obj, object? value)
    {
        object target = obj!;
        var path = members(property);
        for (int i = 0; i < path.Count - 1; i++)
        {
            var p = target.GetType().GetProperty(path[i])!;
            var next = p.GetValue(target);
            if (next == null) p.SetValue(target, next = Activator.CreateInstance(p.PropertyType)!);
            target = next;
        }
        SetPropertyValue(target, path[^1], value);
    }

    private static List<string> members(LambdaExpression e)
    {
        var list = new List<string>();
        var body = e.Body is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } u ? u.Operand : e.Body;
        for (var m = body as MemberExpression; m != null; m = m.Expression as MemberExpression) list.Insert(0, m.Member.Name);
        return list;
    }

    private static object? convert(object? value, Type type)
    {
        var t = Nullable.GetUnderlyingType(type) ?? type;
        if (value is JsonElement je) value = JsonHelper.GetValue(je);
        if (value == null || type.IsInstanceOfType(value)) return value;
        if (value is string s && s == "" && t != typeof(string)) return null;
        if (t.IsEnum) return value is string es ? Enum.Parse(t, es, true) : Enum.ToObject(t, value);
        if (t == typeof(Guid)) return Guid.Parse(value.ToString()!);
        return Convert.ChangeType(value, t, System.Globalization.CultureInfo.CurrentCulture);
    }
}
