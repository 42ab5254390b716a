// Stand-in for the CMS framework (Elvavex): field of an edit form / grid column and its fluent setup.
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Elvavex.Contents;
using Elvavex.WebModules.Editables.Options;

namespace Elvavex.Web.Models;

public class EditableFieldInfo
{
    /// <summary>Property path, e.g. <c>Address.Phone</c>; null for a field with no property.</summary>
    public string? Name { get; set; }
    public LambdaExpression? Property { get; set; }
    public PropertyInfo[] Path { get; set; } = [];
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? Group { get; set; }
    public EditFieldType? Editor { get; set; }
    public bool ShowLabel { get; set; } = true;
    /// <summary>True: a grid column; false: never; null: not stated.</summary>
    public bool? InGrid { get; set; }
    public bool GridSort { get; set; } = true;
    public ListSortDirection? GridDirection { get; set; }
    public Delegate? GridDisplay { get; set; }
    public Func<object, string>? GridTemplate { get; set; }
    public Func<object, string>? DisplayTemplate { get; set; }
    public Type? CustomEditor { get; set; }
    public object? CustomParam { get; set; }
    public Func<LookupOptionsBase>? Lookup { get; set; }
    public MultiObjectOptionsBase? MultiObject { get; set; }
    public Func<object?, EditableFieldInfo, EditableContext?, IEnumerable<FieldSelectItem>>? SelectItems { get; set; }
    public string? NotNullMessage { get; set; }

    public EditableFieldInfo() { }

    protected EditableFieldInfo(LambdaExpression property)
    {
        Property = property;
        var path = new List<PropertyInfo>();
        Expression? e = property.Body;
        while (e is UnaryExpression u) e = u.Operand;
        while (e is MemberExpression m && m.Member is PropertyInfo p) { path.Insert(0, p); e = m.Expression; }
        Path = path.ToArray();
        Name = string.Join(".", Path.Select(p => p.Name));
        var last = Path.LastOrDefault();
        Title = last?.GetCustomAttribute<DisplayAttribute>()?.Name ?? last?.Name;
    }

    public Type? ValueType => Path.Length == 0 ? null : Path[^1].PropertyType;

    public Expression<Func<T, object>> GetProperty<T>()
    {
        if (Property is Expression<Func<T, object>> p) return p;
        var par = Expression.Parameter(typeof(T), "it");
        Expression body = par;
        foreach (var part in Name!.Split('.')) body = Expression.Property(body, part);
        return Expression.Lambda<Func<T, object>>(Expression.Convert(body, typeof(object)), par);
    }

    public object? GetValue(object? target)
    {
        foreach (var p in Path) { if (target == null) return null; target = p.GetValue(target); }
        return target;
    }

    public void SetValue(object? target, object? value)
    {
        for (int i = 0; i < Path.Length - 1 && target != null; i++) target = Path[i].GetValue(target);
        if (target != null && Path.Length > 0) Path[^1].SetValue(target, value);
    }

    public EditFieldType EditorKind
    {
        get
        {
            if (Editor != null) return Editor.Value;
            var t = Nullable.GetUnderlyingType(ValueType ?? typeof(string)) ?? ValueType ?? typeof(string);
            if (t == typeof(bool)) return EditFieldType.Boolean;
            if (t == typeof(DateTime)) return EditFieldType.Date;
            if (t.IsEnum) return EditFieldType.Select;
            if (t == typeof(string)) return EditFieldType.Text;
            if (t.IsPrimitive || t == typeof(decimal)) return EditFieldType.Number;
            return EditFieldType.None;
        }
    }

    /// <summary>Text of the value for a grid cell or a read-only field.</summary>
    public string DisplayText(object item, bool forGrid)
    {
        if (forGrid && GridDisplay != null) return GridDisplay.DynamicInvoke(item)?.ToString() ?? "";
        if (forGrid && GridTemplate != null) return GridTemplate(item);
        if (DisplayTemplate != null) return DisplayTemplate(item);
        return Format(GetValue(item));
    }

    public static string Format(object? v) => v switch
    {
        null => "",
        DateTime d => d.TimeOfDay == TimeSpan.Zero ? d.ToString("d.M.yyyy") : d.ToString("d.M.yyyy H:mm"),
        decimal m => m.ToString("#,0.##", CultureInfo.CurrentCulture),
        bool b => b ? "ano" : "ne",
        string s => s,
        IEnumerable e => string.Join(", ", e.Cast<object>()),
        _ => v.ToString() ?? "",
    };

    /// <summary>The value written in an input, converted to the property's type (empty gives null).</summary>
    public static object? Convert(string? text, Type? type)
    {
        type ??= typeof(string);
        var t = Nullable.GetUnderlyingType(type) ?? type;
        if (t == typeof(string)) return text;
        if (string.IsNullOrWhiteSpace(text)) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        text = text.Trim();
        if (t.IsEnum) return Enum.Parse(t, text);
        if (t == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture);
        if (t == typeof(bool)) return bool.Parse(text);
        var num = text.Replace(" ", "").Replace(',', '.');
        return System.Convert.ChangeType(num, t, CultureInfo.InvariantCulture);
    }

    public static bool IsPlain(Type type)
    {
        var t = Nullable.GetUnderlyingType(type) ?? type;
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
    }

    /// <summary>Fields marked for the grid; when none is, every plain field not excluded.</summary>
    public static IEnumerable<EditableFieldInfo> GridFields(IEnumerable<EditableFieldInfo> fields)
    {
        var list = fields.ToList();
        if (list.Any(f => f.InGrid == true)) return list.Where(f => f.InGrid == true).ToList();
        return list.Where(f => f.InGrid != false && f.Name != null && f.CustomEditor == null && f.MultiObject == null
            && (f.ValueType == null || IsPlain(f.ValueType))).ToList();
    }

    public EditableFieldInfo WithCustomEditor<TEditor>(object? param = null)
    {
        CustomEditor = typeof(TEditor);
        CustomParam = param;
        return this;
    }

    public EditableFieldInfo WithLookupEditor(Func<LookupOptionsBase> create)
    {
        Lookup = create;
        return this;
    }

    /// <summary>Lookup of stored rows of <typeparamref name="TLookup"/>.</summary>
    public EditableFieldInfo WithLookupEditor<TLookup>(Func<ContentLookupOptions, ContentLookupOptions> configure) where TLookup : class
    {
        Lookup = () => configure(new ContentLookupOptions(repo =>
        {
            using var ctx = RepositoryDbContext.Create(repo);
            return ctx.Set<TLookup>().ToList();
        }));
        return this;
    }

    public EditableFieldInfo WithGridTemplate<T>(Func<T, string> template)
    {
        GridTemplate = o => template((T)o);
        InGrid = true;
        return this;
    }

    public EditableFieldInfo WithMultiObjectEditor<TItem>(Action<MultiObjectOptions<TItem>> configure) where TItem : class
    {
        var o = new MultiObjectOptions<TItem>();
        configure(o);
        MultiObject = o;
        return this;
    }
}

/// <summary>A field of <typeparamref name="T"/>; the fluent methods keep this type.</summary>
public class EditableFieldInfo<T> : EditableFieldInfo
{
    public EditableFieldInfo(Expression<Func<T, object>> property) : base(property) { }
}

public static class EditableFieldInfoExtensions
{
    public static TField WithTitle<TField>(this TField f, string title, string? description = null) where TField : EditableFieldInfo
    {
        f.Title = title;
        if (description != null) f.Description = description;
        return f;
    }

    public static TField WithEditor<TField>(this TField f, EditFieldType editor) where TField : EditableFieldInfo { f.Editor = editor; return f; }
    public static TField WithGroup<TField>(this TField f, string group) where TField : EditableFieldInfo { f.Group = group; return f; }
    public static TField WithoutGrid<TField>(this TField f) where TField : EditableFieldInfo { f.InGrid = false; return f; }
    public static TField WithoutLabel<TField>(this TField f) where TField : EditableFieldInfo { f.ShowLabel = false; return f; }
    public static TField WithNotNull<TField>(this TField f, string message) where TField : EditableFieldInfo { f.NotNullMessage = message; return f; }
    public static TField WithImageEditor<TField>(this TField f) where TField : EditableFieldInfo { f.Editor = EditFieldType.Image; return f; }
    public static TField WithHtmlEditor<TField>(this TField f) where TField : EditableFieldInfo { f.Editor = EditFieldType.Html; return f; }

    /// <summary>A grid column (width and named are layout hints the stand-in ignores); descending sets the initial sort.</summary>
    public static TField WithGrid<TField>(this TField f, int width = 0, bool sort = true, ListSortDirection? descending = null, bool named = false, Delegate? display = null) where TField : EditableFieldInfo
    {
        f.InGrid = true;
        f.GridSort = sort;
        f.GridDirection = descending;
        f.GridDisplay = display;
        return f;
    }

    public static TField WithSelectItems<TField>(this TField f, Func<object?, EditableFieldInfo, EditableContext?, IEnumerable<FieldSelectItem>> items) where TField : EditableFieldInfo
    {
        f.SelectItems = items;
        f.Editor = EditFieldType.Select;
        return f;
    }

    public static TField WithTreeLookupEditor<TField>(this TField f, EditableContext context, Action<TreeLookupOptions> configure) where TField : EditableFieldInfo
    {
        f.Lookup = () => { var o = new TreeLookupOptions(); configure(o); return o; };
        return f;
    }

    public static EditableFieldInfo<T> WithDisplayTemplate<T>(this EditableFieldInfo<T> f, Func<T, string> template)
    {
        f.DisplayTemplate = o => template((T)o);
        return f;
    }
}
