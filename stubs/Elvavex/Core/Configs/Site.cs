// Stand-in for the CMS framework (Elvavex): sites, stored as JSON under <DataFolder>/sites/{name}.json.
using System.Text.Json;
using System.Text.Json.Serialization;
using Elvavex.Helpers;
using Elvavex.WebModules.Configs;

namespace Elvavex.Sites;

public class Site : IPersistable
{
    public Site() { }
    public Site(string name) => Name = name;

    public string Name { get; set; } = "base";
    /// <summary>Name of the parent site; none for a root site.</summary>
    public string? Parent { get; set; }
    public string? Language { get; set; } = "cs";
    [JsonIgnore] public string FullName => Name;

    public static string FilePath(string name) => Path.Combine(ElvavexHost.DataFolder, "sites", name + ".json");

    public bool Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath(Name))!);
        File.WriteAllText(FilePath(Name), JsonSerializer.Serialize(this, ModuleConfigBase.JsonOptions));
        return true;
    }

    public Site GetRootSite()
    {
        var site = this;
        for (int i = 0; i < 20 && !string.IsNullOrEmpty(site.Parent); i++)
            site = new Site(site.Parent).AsActual() ?? site;
        return site;
    }

    object? IPersistable.LoadActual()
        => File.Exists(FilePath(Name)) ? JsonSerializer.Deserialize<Site>(File.ReadAllText(FilePath(Name)), ModuleConfigBase.JsonOptions) : null;
}
