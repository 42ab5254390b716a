// Stand-in for the CMS framework (Elvavex): the edit form of an editable (fields by group, save, events).
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.Web.Components.Admin;

public class EditableForm : ComponentBase
{
    [Parameter] public IEditable Editable { get; set; } = null!;
    [Parameter] public EditableContext Context { get; set; } = null!;
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnSaved { get; set; }
    [Parameter] public bool CloseOnSave { get; set; }

    private EditableContext? shown;
    private List<EditableFieldInfo> fields = new();
    private List<IEditableAction> actions = new();
    private EditableOptions options = new();
    private string? message, error;

    protected override void OnParametersSet()
    {
        if (shown == Context) return;
        shown = Context;
        Context.OnRefresh = refresh;
        message = error = null;
        if (!Context.ForCreate) Editable.RefreshTarget(Context);
        load();
    }

    void load()
    {
        if (Context.Target == null) { fields = new(); return; }
        fields = Editable.GetFields(Context).ToList();
        options = Editable.GetOptions(Context) ?? new();
        actions = Editable.GetCustomActions(Context).ToList();
    }

    async Task refresh()
    {
        Editable.RefreshTarget(Context);
        load();
        await InvokeAsync(StateHasChanged);
    }

    async Task save()
    {
        message = error = null;
        bool empty(EditableFieldInfo f) => string.IsNullOrWhiteSpace(f.GetValue(Context.Target)?.ToString());
        var missing = fields.Where(f => f.NotNullMessage != null && empty(f)).Select(f => f.NotNullMessage)
            .Concat(fields.Where(f => f.Lookup?.Invoke().AllowNull == false && empty(f)).Select(f => $"Pole '{f.Title}' je povinné.")).ToList();
        if (missing.Count > 0) { error = string.Join(" ", missing); return; }
        try
        {
            var existed = !Context.ForCreate;
            await Editable.Save(Context);
            Context.ForCreate = false;
            await Editable.OnEvent(new EditableEventArgs(Context, EditableEventType.Post));
            if (existed) await Editable.OnEvent(new EditableEventArgs(Context, EditableEventType.AfterRecordUpdated));
            message = "Uloženo.";
            await OnSaved.InvokeAsync();
            if (CloseOnSave) { await OnClose.InvokeAsync(); return; }
            Editable.RefreshTarget(Context);
            load();
        }
        catch (Exception ex)
        {
            error = "Uložení se nezdařilo: " + (ex.InnerException ?? ex).Message;
        }
    }

    async Task runAction(IEditableAction action)
    {
        try { await action.Execute(Context); await refresh(); }
        catch (Exception ex) { error = ex.Message; }
    }

    static bool shownInForm(EditableFieldInfo f) => f.CustomEditor != null || f.MultiObject != null || f.Lookup != null || f.SelectItems != null || f.EditorKind != EditFieldType.None;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "editable-form");
        if (!string.IsNullOrEmpty(options.EditTitle)) { b.OpenElement(2, "h3"); b.AddContent(3, options.EditTitle); b.CloseElement(); }
        if (!string.IsNullOrEmpty(options.EditDescription)) { b.OpenElement(4, "p"); b.AddContent(5, options.EditDescription); b.CloseElement(); }
        if (Context.Target == null) b.AddMarkupContent(6, "<p>Záznam nebyl nalezen.</p>");
        int i = 0;
        foreach (var group in fields.Where(shownInForm).GroupBy(f => f.Group ?? ""))
        {
            b.OpenElement(7, group.Key == "" ? "div" : "fieldset");
            b.AddAttribute(8, "style", "margin:.5em 0;border:1px solid #ddd;padding:.5em 1em");
            if (group.Key != "") { b.OpenElement(9, "legend"); b.AddContent(10, group.Key); b.CloseElement(); }
            foreach (var f in group)
            {
                b.OpenComponent<EditableFieldEditor>(11);
                b.SetKey($"{i++}:{f.Name ?? f.CustomEditor?.Name}");
                b.AddComponentParameter(12, "Field", f);
                b.AddComponentParameter(13, "Context", Context);
                b.CloseComponent();
            }
            b.CloseElement();
        }
        if (error != null) { b.OpenElement(14, "div"); b.AddAttribute(15, "style", "color:#b00"); b.AddContent(16, error); b.CloseElement(); }
        if (message != null) { b.OpenElement(17, "div"); b.AddAttribute(18, "style", "color:#080"); b.AddContent(19, message); b.CloseElement(); }
        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "form-buttons");
        b.AddAttribute(22, "style", "margin-top:.5em;display:flex;gap:.5em");
        if (Context.Target != null) b.AddContent(23, button("Uložit", save));
        foreach (var a in actions) b.AddContent(24, button(a.Title, () => runAction(a)));
        b.AddContent(25, button("Zavřít", () => OnClose.InvokeAsync()));
        b.CloseElement();
        b.CloseElement();
    }

    RenderFragment button(string text, Func<Task> click) => b =>
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "onclick", EventCallback.Factory.Create(this, click));
        b.AddContent(3, text);
        b.CloseElement();
    };
}
