// Stand-in for the CMS framework (Elvavex): view templates, stored as <DataFolder>/{site}/Views/{name}.html.
using Elvavex.Helpers;
using Elvavex.Sites;

namespace Elvavex.Web.Models;

/// <summary>A stored view template; Text holds HTML with {Property} placeholders of the model.</summary>
public class TemplateView(Site site, string name) : IPersistable
{
    public string SiteName { get; } = site?.Name ?? "base";
    public string Name { get; } = name;
    public string? Text { get; set; }

    public string FilePath => Path.Combine(ElvavexHost.DataFolder, SiteName, "Views", Name + ".html");

    public bool Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, Text ?? "");
        return true;
    }

    object? IPersistable.LoadActual()
        => File.Exists(FilePath) ? new TemplateView(new Site(SiteName), Name) { Text = File.ReadAllText(FilePath) } : null;
}
