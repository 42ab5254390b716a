// Stand-in for the CMS framework (Elvavex): editor of a list of items (table of items, each edited in its own small form).
using System.Collections;
using Elvavex.Contents;
using Elvavex.Web.Models;
using Elvavex.WebModules.Editables.Options;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.Web.Components.Admin;

public class MultiObjectEditor<TItem> : ComponentBase where TItem : class
{
    [Parameter] public EditableContext Context { get; set; } = null!;
    [Parameter] public EditableFieldInfo Field { get; set; } = null!;
    [Parameter] public MultiObjectOptions<TItem> Options { get; set; } = null!;

    [Inject] IServiceProvider services { get; set; } = null!;
    [Inject] ModalService modalService { get; set; } = null!;

    private IEditable editable = null!;
    private List<TItem>? data;
    private EditableContext? editing;
    private bool editingSaved;

    IEditable<TItem> typed => (IEditable<TItem>)editable;
    IList? parentList => Field.GetValue(Context.Target) as IList;
    List<TItem> items => Options.OnGetData != null ? data ?? new() : parentList?.Cast<TItem>().ToList() ?? new();
    bool parentUnsaved => Context.Target is ContentBase { IsDummy: true };

    protected override async Task OnInitializedAsync()
    {
        editable = AdminEditables.Resolve(services, typeof(TItem));
        await reload();
    }

    async Task reload()
    {
        if (Options.OnGetData != null) data = (await Options.OnGetData(Context)).ToList();
    }

    EditableContext itemContext(TItem? item, bool create) => new()
    {
        Target = item, ForCreate = create, ParentContext = Context, RepositoryName = Context.RepositoryName, SiteName = Context.SiteName,
        ModuleKey = Context.ModuleKey, FolderName = (Context.Target as ContentBase)?.FolderName,
    };

    /// <summary>Columns of the list (OnGetFields, else the item editable's grid fields); items are edited with the editable's own form.</summary>
    IEnumerable<EditableFieldInfo> columns() => EditableFieldInfo.GridFields(Options.OnGetFields?.Invoke(typed) ?? editable.ListFields(itemContext(null, true)));

    void add()
    {
        var ctx = itemContext(null, true);
        var item = (TItem)editable.CreateNew(ctx);
        ctx.Target = Options.OnNewItem?.Invoke(typed, item) ?? item;
        editing = ctx;
        editingSaved = false;
    }

    void edit(TItem item)
    {
        editing = itemContext(item, false);
        editingSaved = false;
    }

    async Task saved()
    {
        editingSaved = true;
        if (editing?.Target is TItem item && parentList is IList list && !list.Cast<object>().Any(it => it == item || it is ContentBase c && c.UUID == (item as ContentBase)?.UUID) && Options.OnGetData == null) list.Add(item);
        await reload();
    }

    async Task close()
    {
        // A new item not saved leaves the parent's list (OnNewItem may have put it there).
        if (editing is { ForCreate: true } && !editingSaved && editing.Target != null) parentList?.Remove(editing.Target);
        editing = null;
        await reload();
    }

    Task delete(TItem item)
    {
        var ctx = itemContext(item, false);
        var opts = editable.GetOptions(ctx) ?? new();
        return modalService.ShowConfirmAsync("Odstranit", opts.OnGetDeleteConfirm?.Invoke(ctx) ?? opts.DeleteConfirm ?? "Opravdu chcete položku odstranit?", async button =>
        {
            if (button == ModalButtonType.Yes)
            {
                if (item is ContentBase c && !c.IsDummy)
                    using (var db = RepositoryDbContext.Create(c.Repository)) { db.Remove(item); db.SaveChanges(); }
                parentList?.Remove(item);
                await reload();
                await InvokeAsync(StateHasChanged);
            }
            return true;
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var columns = this.columns().ToList();
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "multi-object-editor");
        b.OpenElement(2, "table");
        b.AddAttribute(3, "style", "border-collapse:collapse");
        b.OpenElement(4, "tr");
        foreach (var c in columns) { b.OpenElement(5, "th"); b.AddAttribute(6, "style", "text-align:left;padding:2px 8px"); b.AddContent(7, c.Title); b.CloseElement(); }
        b.AddMarkupContent(8, "<th></th>");
        b.CloseElement();
        foreach (var item in items)
        {
            b.OpenElement(10, "tr");
            foreach (var c in columns) { b.OpenElement(11, "td"); b.AddAttribute(12, "style", "padding:2px 8px"); b.AddContent(13, c.DisplayText(item, true)); b.CloseElement(); }
            b.OpenElement(14, "td");
            b.OpenElement(15, "button"); b.AddAttribute(16, "type", "button"); b.AddAttribute(17, "onclick", EventCallback.Factory.Create(this, () => edit(item))); b.AddContent(18, "Upravit"); b.CloseElement();
            b.OpenElement(19, "button"); b.AddAttribute(20, "type", "button"); b.AddAttribute(21, "onclick", EventCallback.Factory.Create(this, () => delete(item))); b.AddContent(22, "Odstranit"); b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        if (parentUnsaved) b.AddMarkupContent(30, "<p><em>Položky lze přidat po uložení záznamu.</em></p>");
        else if (editing == null)
        {
            b.OpenElement(31, "button"); b.AddAttribute(32, "type", "button"); b.AddAttribute(33, "onclick", EventCallback.Factory.Create(this, add)); b.AddContent(34, "Přidat"); b.CloseElement();
        }
        if (editing != null)
        {
            b.OpenElement(40, "div");
            b.AddAttribute(41, "style", "border:1px solid #ccc;padding:.5em 1em;margin:.5em 0;background:#fafafa");
            b.OpenComponent<EditableForm>(42);
            b.AddComponentParameter(43, "Editable", editable);
            b.AddComponentParameter(44, "Context", editing);
            b.AddComponentParameter(46, "CloseOnSave", true);
            b.AddComponentParameter(47, "OnSaved", EventCallback.Factory.Create(this, saved));
            b.AddComponentParameter(48, "OnClose", EventCallback.Factory.Create(this, close));
            b.CloseComponent();
            b.CloseElement();
        }
        b.CloseElement();
    }
}
