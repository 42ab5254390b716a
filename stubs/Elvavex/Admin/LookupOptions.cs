// Stand-in for the CMS framework (Elvavex): options of lookup, tree, multi-object and multi-category editors.
using Elvavex.Contents;
using Elvavex.Web.Models;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;

namespace Elvavex.WebModules.Editables.Options;

/// <summary>Common base of lookups: gives the values to choose from.</summary>
public abstract class LookupOptionsBase
{
    public bool AllowNull { get; set; } = true;
    public LookupType LookupType { get; set; } = LookupType.Select;
    /// <summary>Stored value → shown text.</summary>
    public abstract IEnumerable<FieldSelectItem> GetItems(EditableContext context);
}

public class StringLookupOptions(string[] values) : LookupOptionsBase
{
    public override IEnumerable<FieldSelectItem> GetItems(EditableContext context) => values.Select(v => new FieldSelectItem { Value = v, Title = v });
}

/// <summary>Stored configs of a type in a site; the value is the config's UUID.</summary>
public class ModuleConfigLookupOptions(string siteName, Type configType) : LookupOptionsBase
{
    public override IEnumerable<FieldSelectItem> GetItems(EditableContext context)
        => ModuleConfigBase.List(configType, siteName).Where(c => c.UUID != null)
            .Select(c => new FieldSelectItem { Value = c.UUID, Title = $"{c.MenuTitle ?? c.ModuleKey ?? c.UUID} ({c.ModuleKey ?? c.UUID})" });
}

/// <summary>Stored rows of a content type: value from LookupKey, text from LookupFields.</summary>
public class ContentLookupOptions(Func<string, IEnumerable<object>> load) : LookupOptionsBase
{
    public string LookupKey { get; set; } = nameof(ContentBase.UUID);
    public string[] LookupFields { get; set; } = ["Title"];

    public override IEnumerable<FieldSelectItem> GetItems(EditableContext context)
        => load(context.RepositoryName).Select(o => new FieldSelectItem
        {
            Value = o.GetType().GetProperty(LookupKey)?.GetValue(o),
            Title = string.Join(" · ", LookupFields.Select(f => o.GetType().GetProperty(f)?.GetValue(o)?.ToString()).Where(s => !string.IsNullOrEmpty(s))),
        }).OrderBy(i => i.Title);
}

/// <summary>Nodes of the category tree in FolderName (indented by depth); the value is the node's UUID.</summary>
public class TreeLookupOptions : LookupOptionsBase
{
    public string? FolderName { get; set; }

    public override IEnumerable<FieldSelectItem> GetItems(EditableContext context) => TreeItems(context.RepositoryName, FolderName);

    public static IEnumerable<FieldSelectItem> TreeItems(string repository, string? folder)
    {
        List<Tree> nodes;
        using (var ctx = RepositoryDbContext.Create(repository))
            nodes = ctx.Set<Tree>().Where(t => t.FolderName == folder).OrderBy(t => t.Sequence).ThenBy(t => t.Title).ToList();
        var result = new List<FieldSelectItem>();
        void add(string? parent, int depth)
        {
            foreach (var n in nodes.Where(n => n.ParentUUID == parent || (depth == 0 && n.ParentUUID != null && nodes.All(p => p.UUID != n.ParentUUID))))
            {
                if (result.Any(r => (string?)r.Value == n.UUID)) continue;
                result.Add(new FieldSelectItem { Value = n.UUID, Title = new string(' ', depth * 3) + n.Title });
                add(n.UUID, depth + 1);
            }
        }
        add(null, 0);
        return result;
    }
}

/// <summary>Categories beside the main one; the editor stores them per content under the product config's MultiCategoryKey.</summary>
public class MultiCategoryOptions(TreeConfig treeConfig, IModuleContentConfig contentConfig)
{
    public TreeConfig TreeConfig { get; } = treeConfig;
    public IModuleContentConfig ContentConfig { get; } = contentConfig;
    public string? CategoryKey => ContentConfig.GetType().GetProperty("MultiCategoryKey")?.GetValue(ContentConfig) as string;
}

public abstract class MultiObjectOptionsBase
{
    /// <summary>The list editor of the field.</summary>
    public abstract RenderFragment Render(EditableContext context, EditableFieldInfo field);
}

/// <summary>A list of items edited with their own small forms.</summary>
public class MultiObjectOptions<TItem> : MultiObjectOptionsBase where TItem : class
{
    public Func<IEditable<TItem>, IEnumerable<EditableFieldInfo>>? OnGetFields { get; set; }
    public Func<IEditable<TItem>, TItem, TItem>? OnNewItem { get; set; }
    public Func<EditableContext, Task<IEnumerable<TItem>>>? OnGetData { get; set; }

    public override RenderFragment Render(EditableContext context, EditableFieldInfo field) => b =>
    {
        b.OpenComponent<Elvavex.Web.Components.Admin.MultiObjectEditor<TItem>>(0);
        b.AddComponentParameter(1, "Context", context);
        b.AddComponentParameter(2, "Field", field);
        b.AddComponentParameter(3, "Options", this);
        b.CloseComponent();
    };
}
