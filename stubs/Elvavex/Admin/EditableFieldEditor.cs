// Stand-in for the CMS framework (Elvavex): the editor of one field of an edit form (by the field's kind).
using System.Globalization;
using Elvavex.Web.Models;
using Elvavex.WebModules.Editables.Options;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.Web.Components.Admin;

public class EditableFieldEditor : ComponentBase
{
    [Parameter] public EditableFieldInfo Field { get; set; } = null!;
    [Parameter] public EditableContext Context { get; set; } = null!;
    /// <summary>Called after the value changed.</summary>
    [Parameter] public Func<Task>? OnChanged { get; set; }

    private LookupOptionsBase? lookup;
    private List<FieldSelectItem> items = new();
    private string? error;

    object? value => Field.GetValue(Context.Target);

    protected override void OnParametersSet()
    {
        lookup = Field.Lookup?.Invoke();
        items = lookup != null ? lookup.GetItems(Context).ToList()
            : Field.SelectItems != null ? Field.SelectItems(Context.Target, Field, Context).ToList()
            : Field.ValueType is Type vt && (Nullable.GetUnderlyingType(vt) ?? vt) is { IsEnum: true } e
                ? Enum.GetNames(e).Select(n => new FieldSelectItem { Value = n, Title = n }).ToList()
            : new();
    }

    async Task set(object? input)
    {
        try
        {
            Field.SetValue(Context.Target, input is string or null ? EditableFieldInfo.Convert((string?)input, Field.ValueType) : input);
            error = null;
        }
        catch (Exception) { error = "Neplatná hodnota."; return; }
        if (OnChanged != null) await OnChanged();
    }

    string? text(object? v) => v switch
    {
        null => null,
        DateTime d => d.ToString(Field.EditorKind == EditFieldType.Date || d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss"),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString(),
    };

    bool same(object? item)
    {
        var v = value;
        if (v == null || item == null) return v == null && item == null;
        try { return Equals(EditableFieldInfo.Convert(text(item), Field.ValueType), v); } catch { return false; }
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "form-group field-" + (Field.Name ?? Field.CustomEditor?.Name)?.Replace('.', '-'));
        b.AddAttribute(2, "style", "margin:.4em 0");
        if (Field.ShowLabel && !string.IsNullOrEmpty(Field.Title))
        {
            b.OpenElement(3, "label");
            b.AddAttribute(4, "style", "display:block;font-weight:bold");
            b.AddContent(5, Field.Title);
            b.CloseElement();
        }
        if (!string.IsNullOrEmpty(Field.Description)) { b.OpenElement(6, "small"); b.AddContent(7, Field.Description); b.CloseElement(); }
        editor(b);
        if (error != null) { b.OpenElement(8, "div"); b.AddAttribute(9, "style", "color:#b00"); b.AddContent(10, error); b.CloseElement(); }
        b.CloseElement();
    }

    void editor(RenderTreeBuilder b)
    {
        if (Field.CustomEditor != null)
        {
            b.OpenComponent<DynamicComponent>(20);
            b.AddComponentParameter(21, "Type", Field.CustomEditor);
            b.AddComponentParameter(22, "Parameters", new Dictionary<string, object?>
            {
                ["EditableContext"] = Context, ["Field"] = Field, ["Param"] = Field.CustomParam, ["OnChanged"] = OnChanged,
            });
            b.CloseComponent();
            return;
        }
        if (Field.MultiObject != null) { b.AddContent(23, Field.MultiObject.Render(Context, Field)); return; }
        if (lookup?.LookupType == LookupType.CheckBox) { checkboxes(b); return; }
        if (lookup != null || Field.SelectItems != null || Field.EditorKind == EditFieldType.Select) { select(b, lookup?.AllowNull ?? true); return; }
        var v = value;
        var kind = Field.EditorKind == EditFieldType.Text && v is string s && s.Contains('\n') ? EditFieldType.TextArea : Field.EditorKind;
        switch (kind)
        {
            case EditFieldType.Display:
                b.OpenElement(30, "div");
                b.AddContent(31, Context.Target == null ? "" : Field.DisplayText(Context.Target, false));
                b.CloseElement();
                break;
            case EditFieldType.Boolean:
                b.OpenElement(32, "input");
                b.AddAttribute(33, "type", "checkbox");
                b.AddAttribute(34, "checked", v is true);
                b.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(e.Value is true)));
                b.CloseElement();
                break;
            case EditFieldType.Memo or EditFieldType.TextArea or EditFieldType.Html:
                b.OpenElement(36, "textarea");
                b.AddAttribute(37, "rows", kind == EditFieldType.Html ? 10 : 4);
                b.AddAttribute(38, "style", "width:100%");
                b.AddAttribute(39, "value", text(v));
                b.AddAttribute(40, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(e.Value?.ToString())));
                b.CloseElement();
                break;
            default:
                b.OpenElement(41, "input");
                b.AddAttribute(42, "type", Field.EditorKind switch { EditFieldType.Number => "number", EditFieldType.Date => "date", _ => "text" });
                if (Field.EditorKind == EditFieldType.Number) b.AddAttribute(43, "step", "any");
                b.AddAttribute(44, "style", "width:100%;max-width:40em");
                b.AddAttribute(45, "value", text(v));
                b.AddAttribute(46, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(e.Value?.ToString())));
                b.CloseElement();
                if (Field.EditorKind == EditFieldType.Image && v is string src && src != "")
                {
                    b.OpenElement(47, "img");
                    b.AddAttribute(48, "src", src);
                    b.AddAttribute(49, "style", "display:block;max-width:120px;max-height:90px;margin-top:4px");
                    b.CloseElement();
                }
                break;
        }
    }

    void select(RenderTreeBuilder b, bool allowNull)
    {
        b.OpenElement(50, "select");
        b.AddAttribute(51, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(e.Value?.ToString())));
        if (allowNull || value == null) { b.OpenElement(52, "option"); b.AddAttribute(53, "value", ""); b.AddContent(54, "—"); b.CloseElement(); }
        var known = items.Any(i => same(i.Value));
        if (!known && value != null) { b.OpenElement(55, "option"); b.AddAttribute(56, "value", text(value)); b.AddAttribute(57, "selected", true); b.AddContent(58, text(value)); b.CloseElement(); }
        foreach (var item in items)
        {
            b.OpenElement(59, "option");
            b.AddAttribute(60, "value", text(item.Value));
            b.AddAttribute(61, "selected", same(item.Value));
            b.AddContent(62, item.Title);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>Check boxes; the checked values are stored as "|A|B".</summary>
    void checkboxes(RenderTreeBuilder b)
    {
        var current = (value?.ToString() ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries).ToHashSet();
        foreach (var item in items)
        {
            var v = text(item.Value) ?? "";
            b.OpenElement(70, "label");
            b.AddAttribute(71, "style", "margin-right:1em");
            b.OpenElement(72, "input");
            b.AddAttribute(73, "type", "checkbox");
            b.AddAttribute(74, "checked", current.Contains(v));
            b.AddAttribute(75, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                if (e.Value is true) current.Add(v); else current.Remove(v);
                var chosen = items.Select(i => text(i.Value) ?? "").Where(current.Contains).ToList();
                return set(chosen.Count == 0 ? null : "|" + string.Join("|", chosen));
            }));
            b.CloseElement();
            b.AddContent(76, " " + item.Title);
            b.CloseElement();
        }
    }
}
