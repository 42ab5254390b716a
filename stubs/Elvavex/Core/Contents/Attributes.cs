// Stand-in for the CMS framework (Elvavex): content attributes and schema description.
using System.Reflection;

namespace Elvavex.Contents;

[AttributeUsage(AttributeTargets.Class)]
public class SchemaAttribute(string name, int version) : Attribute
{
    public string Name { get; } = name;
}

/// <summary>Names the property whose value becomes the content's UserKey on save.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class UserKeyAttribute(string propertyName) : Attribute
{
    public string PropertyName { get; } = propertyName;
}

/// <summary>
/// Relationship: on a reference property the key column is on the declaring type; on a List&lt;T&gt; it is on T.
/// BackPropertyName names the inverse list on the referenced type.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ForeignKeyAttribute(string keyProperty) : Attribute
{
    public string KeyProperty { get; } = keyProperty;
    public bool IsSingle { get; set; } = true;
    public string? BackPropertyName { get; set; }
}

/// <summary>Schema of a content type, handed to content builders.</summary>
public class Schema
{
    public string Name { get; set; } = "";

    public static Schema For(Type type)
    {
        var a = type.GetCustomAttribute<SchemaAttribute>();
        var name = a?.Name ?? (type.GetConstructor(Type.EmptyTypes) != null && Activator.CreateInstance(type) is ContentBase c ? c.SchemaName : type.Name);
        return new Schema { Name = name };
    }
}
