// Stand-in for the CMS framework (Elvavex): editable of a module config (saved to its JSON file).
using Elvavex.Web.Models;
using Elvavex.WebModules.Configs;

namespace Elvavex.WebModules.Editables;

public class ModuleConfigEditable<T> : EditableBase<T> where T : ModuleConfigBase
{
    /// <summary>The fields every module has.</summary>
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        yield return Field(it => it.MenuTitle!).WithTitle("Název modulu");
    }

    public override object CreateNew(EditableContext context)
    {
        var config = (T)Activator.CreateInstance(typeof(T))!;
        config.SiteName = context.SiteName;
        config.ModuleKey = context.ModuleKey;
        return config;
    }

    public override Task Save(EditableContext context)
    {
        context.GetTarget<T>()?.Save();
        return Task.CompletedTask;
    }
}
