// Stand-in for the CMS framework (Elvavex): module settings stored as JSON files in the data folder.
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Elvavex.Helpers;

namespace Elvavex.WebModules.Configs;

/// <summary>Path of the config file under the data folder: {0} site, {1} module key (or UUID).</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class ConfigPathAttribute(string pathFormat) : Attribute
{
    public string PathFormat { get; } = pathFormat;
}

/// <summary>
/// Settings of a module for a site. Stored at its [ConfigPath] (default "{0}/Modules/{1}.{TypeName}.json"), keyed by
/// ModuleKey, or by UUID when there is no ModuleKey. Save merges into the file, so config types sharing a path keep
/// each other's fields; the file lists the types saved into it ("_types").
/// </summary>
public class ModuleConfigBase : IPersistable
{
    internal static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private const string TypesKey = "_types";

    public ModuleConfigBase() { }
    public string? UUID { get; set; }
    public string? SiteName { get; set; }
    public string? ModuleKey { get; set; }
    public string? MenuTitle { get; set; }

    public static string PathFormatOf(Type type) => type.GetCustomAttribute<ConfigPathAttribute>(true)?.PathFormat ?? "{0}/Modules/{1}." + type.Name + ".json";

    /// <summary>Full path of this config's file.</summary>
    public string GetFilePath() => Path.Combine(ElvavexHost.DataFolder, string.Format(PathFormatOf(GetType()), SiteName.NullOrEmpty("base"), ModuleKey.NullOrEmpty(UUID)));

    public virtual bool Save()
    {
        UUID ??= Guid.NewGuid().ToString();
        var file = GetFilePath();
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        var stored = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) as JsonObject ?? new() : new JsonObject();
        foreach (var (key, value) in JsonSerializer.SerializeToNode(this, GetType(), JsonOptions)!.AsObject())
            stored[key] = value?.DeepClone();
        if (stored[TypesKey] is not JsonArray types) stored[TypesKey] = types = new JsonArray();
        if (!types.Any(t => t?.GetValue<string>() == GetType().Name)) types.Add(GetType().Name);
        File.WriteAllText(file, stored.ToJsonString(JsonOptions));
        return true;
    }

    /// <summary>The stored config of this type for SiteName and ModuleKey (or UUID), or null.</summary>
    object? IPersistable.LoadActual()
    {
        var found = Read(GetType(), GetFilePath());
        if (found == null && string.IsNullOrEmpty(ModuleKey) && !string.IsNullOrEmpty(UUID))
            found = List(GetType(), SiteName.NullOrEmpty("base")!).FirstOrDefault(c => c.UUID == UUID);
        if (found != null)
        {
            found.SiteName ??= SiteName.NullOrEmpty("base");
            found.ModuleKey ??= ModuleKey;
        }
        return found;
    }

    /// <summary>Every stored config of the type for the site.</summary>
    public static IEnumerable<ModuleConfigBase> List(Type configType, string siteName)
    {
        var pattern = Path.Combine(ElvavexHost.DataFolder, string.Format(PathFormatOf(configType), siteName, "*"));
        var dir = Path.GetDirectoryName(pattern)!;
        var mask = Path.GetFileName(pattern);
        if (!Directory.Exists(dir)) yield break;
        int star = mask.IndexOf('*');
        foreach (var file in Directory.GetFiles(dir, mask).OrderBy(f => f))
        {
            var name = Path.GetFileName(file);
            var key = name.Substring(star, name.Length - mask.Length + 1);
            if (key.Contains('.')) continue; // another type's file sharing the folder
            var cfg = Read(configType, file);
            if (cfg == null) continue;
            cfg.SiteName ??= siteName;
            cfg.ModuleKey ??= key == cfg.UUID ? null : key;
            yield return cfg;
        }
    }

    private static ModuleConfigBase? Read(Type type, string file)
    {
        if (!File.Exists(file)) return null;
        var node = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
        if (node == null || node[TypesKey] is JsonArray types && !types.Any(t => t?.GetValue<string>() == type.Name)) return null;
        return (ModuleConfigBase?)node.Deserialize(type, JsonOptions);
    }
}
