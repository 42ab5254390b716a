// Stand-in for the CMS framework (Elvavex): custom field editors for states, extra categories and parameters.
using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Editables.Options;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ParameterValue = Elvavex.WebModules.Models.ParameterValue;

namespace Elvavex.WebModules.Models
{
    /// <summary>An extra category (tree node) of content, kept under the content config's multi-category key.</summary>
    public class ContentCategory : ContentBase
    {
        public ContentCategory() : base("ContentCategory") { }
        public virtual string? ParentUUID { get; set; }
        public virtual string? TreeUUID { get; set; }
        public virtual string? CategoryKey { get; set; }
    }
}

namespace Elvavex.WebModules.Components.Editors
{
    /// <summary>Changes the state through the IStateService answering to the content's type; lists the IStateConfig's states.</summary>
    public class StateFieldEditor : EditableContentComponentBase
    {
        [Inject] IEnumerable<IStateService> stateServices { get; set; } = null!;
        private bool sendMails = true;
        private string? message, error;

        async Task change(string? name)
        {
            message = error = null;
            var state = controlParam<IStateConfig>()?.States.FirstOrDefault(s => s.Name == name);
            if (state == null) return;
            try
            {
                if (EditableContext.Target is ContentBase { IsDummy: false } content && !EditableContext.ForCreate)
                {
                    var service = stateServices.FirstOrDefault(s => s is IKeyService<string> k && k.CompareKey(content.GetType().Name) == 0)
                        ?? throw new InvalidOperationException("Pro " + content.GetType().Name + " není služba stavů.");
                    await service.ChangeState(content, state, EditableContext.SiteName, sendMails, true);
                    message = "Stav změněn: " + state.Title;
                }
                await setValue(state.Name);
            }
            catch (Exception ex) { error = ex.Message; }
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            var states = controlParam<IStateConfig>()?.States ?? new();
            var current = getValue<string>();
            b.OpenElement(0, "select");
            b.AddAttribute(1, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => change(e.Value?.ToString())));
            if (states.All(s => s.Name != current)) { b.OpenElement(2, "option"); b.AddAttribute(3, "value", ""); b.AddContent(4, current ?? "—"); b.CloseElement(); }
            foreach (var s in states)
            {
                b.OpenElement(5, "option");
                b.AddAttribute(6, "value", s.Name);
                b.AddAttribute(7, "selected", s.Name == current);
                b.AddContent(8, s.Title);
                b.CloseElement();
            }
            b.CloseElement();
            b.OpenElement(9, "label");
            b.AddAttribute(10, "style", "margin-left:1em");
            b.OpenElement(11, "input");
            b.AddAttribute(12, "type", "checkbox");
            b.AddAttribute(13, "checked", sendMails);
            b.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => sendMails = e.Value is true));
            b.CloseElement();
            b.AddContent(15, " odeslat e-maily");
            b.CloseElement();
            if (message != null) { b.OpenElement(16, "div"); b.AddAttribute(17, "style", "color:#080"); b.AddContent(18, message); b.CloseElement(); }
            if (error != null) { b.OpenElement(19, "div"); b.AddAttribute(20, "style", "color:#b00"); b.AddContent(21, error); b.CloseElement(); }
        }
    }

    /// <summary>Check boxes of the tree's categories; each checked one is a stored ContentCategory of the content.</summary>
    public class MultiCategoryEditor : EditableContentComponentBase
    {
        private List<FieldSelectItem> nodes = new();
        private HashSet<string> chosen = new();

        MultiCategoryOptions? options => controlParam<MultiCategoryOptions>();
        ContentBase? content => EditableContext.Target as ContentBase;

        protected override void OnParametersSet()
        {
            if (options is not { } o || content == null) return;
            nodes = TreeLookupOptions.TreeItems(o.TreeConfig.RepositoryName, o.TreeConfig.FolderName).ToList();
            using var ctx = RepositoryDbContext.Create(content.Repository);
            chosen = ctx.Set<ContentCategory>().Where(c => c.ParentUUID == content.UUID && c.CategoryKey == o.CategoryKey).Select(c => c.TreeUUID!).ToHashSet();
        }

        void toggle(string treeUUID, bool on)
        {
            using var ctx = RepositoryDbContext.Create(content!.Repository);
            var stored = ctx.Set<ContentCategory>().Where(c => c.ParentUUID == content.UUID && c.CategoryKey == options!.CategoryKey && c.TreeUUID == treeUUID).ToList();
            if (on && stored.Count == 0) ctx.Save(new ContentCategory { ParentUUID = content.UUID, TreeUUID = treeUUID, CategoryKey = options!.CategoryKey, Published = true, Repository = content.Repository });
            if (!on) { ctx.RemoveRange(stored); ctx.SaveChanges(); }
            if (on) chosen.Add(treeUUID); else chosen.Remove(treeUUID);
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            if (string.IsNullOrEmpty(options?.CategoryKey)) { b.AddMarkupContent(0, "<em>Klíč multikategorie není v nastavení produktů vyplněn.</em>"); return; }
            foreach (var n in nodes)
            {
                var uuid = (string)n.Value!;
                b.OpenElement(1, "label");
                b.AddAttribute(2, "style", "display:block;white-space:pre");
                b.OpenElement(3, "input");
                b.AddAttribute(4, "type", "checkbox");
                b.AddAttribute(5, "checked", chosen.Contains(uuid));
                b.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => toggle(uuid, e.Value is true)));
                b.CloseElement();
                b.AddContent(7, " " + n.Title);
                b.CloseElement();
            }
        }
    }

    /// <summary>The content's ParameterValues: parameter and value per row, each change stored at once.</summary>
    public class ParametersEditor : EditableContentComponentBase
    {
        private List<Parameter> parameters = new();

        ContentBase? content => EditableContext.Target as ContentBase;

        List<ParameterValue> values
        {
            get
            {
                var list = getValue<List<ParameterValue>>();
                if (list == null) { list = new(); Field.SetValue(EditableContext.Target, list); }
                return list;
            }
        }

        protected override void OnParametersSet()
        {
            using var ctx = RepositoryDbContext.Create(EditableContext.RepositoryName);
            parameters = ctx.Set<Parameter>().OrderBy(p => p.Sequence).ThenBy(p => p.Title).ToList();
        }

        void store(ParameterValue value)
        {
            using var ctx = RepositoryDbContext.Create(content!.Repository);
            ctx.Save(value);
        }

        void add()
        {
            var value = new ParameterValue { ParentUUID = content!.UUID, ParameterUUID = parameters.FirstOrDefault()?.UUID, Published = true, Repository = content.Repository, FolderName = content.FolderName };
            store(value);
            values.Add(value);
        }

        void remove(ParameterValue value)
        {
            using (var ctx = RepositoryDbContext.Create(content!.Repository))
            {
                ctx.RemoveRange(ctx.Set<ParameterValue>().Where(v => v.UUID == value.UUID).ToList());
                ctx.SaveChanges();
            }
            values.Remove(value);
        }

        void change(ParameterValue value, string? parameterUUID, string? text)
        {
            if (parameterUUID != null) { value.ParameterUUID = parameterUUID; value.Parameter = null; }
            if (text != null) value.Value = text;
            store(value);
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            if (content == null || content.IsDummy) { b.AddMarkupContent(0, "<em>Parametry lze zadat po uložení produktu.</em>"); return; }
            if (parameters.Count == 0) { b.AddMarkupContent(1, "<em>Nejsou zadané žádné parametry.</em>"); return; }
            b.OpenElement(2, "table");
            foreach (var v in values.OrderBy(v => parameters.FindIndex(p => p.UUID == v.ParameterUUID)).ToList())
            {
                var param = parameters.FirstOrDefault(p => p.UUID == v.ParameterUUID);
                b.OpenElement(3, "tr");
                b.OpenElement(4, "td");
                b.OpenElement(5, "select");
                b.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => change(v, e.Value?.ToString(), null)));
                foreach (var p in parameters)
                {
                    b.OpenElement(7, "option"); b.AddAttribute(8, "value", p.UUID); b.AddAttribute(9, "selected", p.UUID == v.ParameterUUID); b.AddContent(10, p.Title); b.CloseElement();
                }
                b.CloseElement();
                b.CloseElement();
                b.OpenElement(11, "td");
                var choices = (param?.Values ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (choices.Length > 0)
                {
                    b.OpenElement(12, "select");
                    b.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => change(v, null, e.Value?.ToString() ?? "")));
                    b.OpenElement(14, "option"); b.AddAttribute(15, "value", ""); b.AddContent(16, "—"); b.CloseElement();
                    foreach (var c in choices.Union(string.IsNullOrEmpty(v.Value) ? [] : [v.Value]))
                    {
                        b.OpenElement(17, "option"); b.AddAttribute(18, "value", c); b.AddAttribute(19, "selected", c == v.Value); b.AddContent(20, c); b.CloseElement();
                    }
                    b.CloseElement();
                }
                else
                {
                    b.OpenElement(21, "input");
                    b.AddAttribute(22, "value", v.Value);
                    b.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => change(v, null, e.Value?.ToString() ?? "")));
                    b.CloseElement();
                }
                b.CloseElement();
                b.OpenElement(24, "td");
                b.OpenElement(25, "button"); b.AddAttribute(26, "type", "button"); b.AddAttribute(27, "onclick", EventCallback.Factory.Create(this, () => remove(v))); b.AddContent(28, "Odebrat"); b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
            b.OpenElement(29, "button"); b.AddAttribute(30, "type", "button"); b.AddAttribute(31, "onclick", EventCallback.Factory.Create(this, add)); b.AddContent(32, "Přidat parametr"); b.CloseElement();
        }
    }
}
