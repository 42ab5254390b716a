// Stand-in for the CMS framework (Elvavex): the bound input that FrontComponentConfigBase.RenderField renders.
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.WebModules.Components;

internal sealed class FieldEditor : ComponentBase, IDisposable
{
    [CascadingParameter] public EditContext? EditContext { get; set; }
    /// <summary>Object declaring the property (null when a step of the path is null).</summary>
    [Parameter] public object? Owner { get; set; }
    [Parameter] public object? Root { get; set; }
    [Parameter] public string Path { get; set; } = "";
    [Parameter] public PropertyInfo Property { get; set; } = null!;
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string Name { get; set; } = "";
    [Parameter] public FieldEditorType EditorType { get; set; }
    [Parameter] public bool UsePlaceholder { get; set; }
    [Parameter] public bool ShowValidation { get; set; }
    [Parameter] public Func<object?, Task> SetValue { get; set; } = null!;

    private EditContext? subscribed;

    /// <summary>The object owning the last member of <paramref name="property"/>, that member, and the dotted path.</summary>
    public static (object? Owner, PropertyInfo Property, string Path) Resolve<TModel>(TModel model, Expression<Func<TModel, object>> property)
    {
        var body = strip(property.Body);
        if (body is not MemberExpression { Member: PropertyInfo prop } member)
            throw new ArgumentException("Property expression expected: " + property);
        return (eval(member.Expression, model), prop, ReflectionHelper.GetPropertyName(property));
    }

    private static object? eval(Expression? e, object? root) => strip(e) switch
    {
        ParameterExpression => root,
        ConstantExpression c => c.Value,
        MemberExpression m => eval(m.Expression, root) is { } o ? (m.Member as PropertyInfo)?.GetValue(o) ?? (m.Member as FieldInfo)?.GetValue(o) : null,
        _ => throw new ArgumentException("Unsupported property path: " + e),
    };

    private static Expression? strip(Expression? e)
    {
        while (e is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } u) e = u.Operand;
        return e;
    }

    private FieldIdentifier field => Owner != null ? new FieldIdentifier(Owner, Property.Name) : new FieldIdentifier(Root!, Path);

    protected override void OnParametersSet()
    {
        if (subscribed == EditContext) return;
        if (subscribed != null) subscribed.OnValidationStateChanged -= validationChanged;
        subscribed = EditContext;
        if (subscribed != null) subscribed.OnValidationStateChanged += validationChanged;
    }

    private void validationChanged(object? sender, ValidationStateChangedEventArgs e) => InvokeAsync(StateHasChanged);

    private async Task changed(object? raw)
    {
        await SetValue(convert(raw));
        EditContext?.NotifyFieldChanged(field);
    }

    private object? convert(object? raw)
    {
        var type = Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;
        if (type == typeof(bool)) return raw is bool b ? b : bool.TryParse(raw?.ToString(), out var p) && p;
        var text = raw?.ToString();
        if (type == typeof(string)) return text;
        if (string.IsNullOrWhiteSpace(text)) return Property.PropertyType.IsValueType && Nullable.GetUnderlyingType(Property.PropertyType) == null ? Activator.CreateInstance(type) : null;
        return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.CurrentCulture);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var value = Owner != null ? Property.GetValue(Owner) : null;
        var css = EditContext?.FieldCssClass(field) ?? "";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", $"order-row field-{Name} {css}".TrimEnd());
        if (EditorType == FieldEditorType.Checkbox)
        {
            b.OpenElement(2, "label");
            b.AddAttribute(3, "class", "order-checkbox");
            b.OpenElement(4, "input");
            b.AddAttribute(5, "type", "checkbox");
            b.AddAttribute(6, "id", Name);
            b.AddAttribute(7, "name", Name);
            b.AddAttribute(8, "checked", value is true);
            b.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => changed(e.Value)));
            b.SetUpdatesAttributeName("checked");
            b.CloseElement();
            b.OpenElement(10, "span");
            b.AddContent(11, Title);
            b.CloseElement();
            b.CloseElement();
        }
        else
        {
            if (!UsePlaceholder && !string.IsNullOrEmpty(Title))
            {
                b.OpenElement(12, "label");
                b.AddAttribute(13, "class", "order-name");
                b.AddAttribute(14, "for", Name);
                b.AddContent(15, Title);
                b.CloseElement();
            }
            b.OpenElement(16, EditorType == FieldEditorType.TextArea ? "textarea" : "input");
            if (EditorType != FieldEditorType.TextArea) b.AddAttribute(17, "type", "text");
            b.AddAttribute(18, "id", Name);
            b.AddAttribute(19, "name", Name);
            b.AddAttribute(20, "class", $"order-input {css}".TrimEnd());
            if (UsePlaceholder) b.AddAttribute(21, "placeholder", Title);
            b.AddAttribute(22, "value", Convert.ToString(value, CultureInfo.CurrentCulture));
            b.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => changed(e.Value)));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
        }
        if (ShowValidation && EditContext != null)
        {
            foreach (var message in EditContext.GetValidationMessages(field))
            {
                b.OpenElement(24, "div");
                b.AddAttribute(25, "class", "validation-message");
                b.AddContent(26, message);
                b.CloseElement();
            }
        }
        b.CloseElement();
    }

    public void Dispose()
    {
        if (subscribed != null) subscribed.OnValidationStateChanged -= validationChanged;
    }
}
