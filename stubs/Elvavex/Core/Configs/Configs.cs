// Stand-in for the CMS framework (Elvavex): content, tree, gallery, state and mail configs.
using System.Text.Json.Serialization;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Services;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Configs;

public enum ImageType { None, Thumb, Lightbox, ThumbInLightbox }

/// <summary>Config of a module that lists content of one folder.</summary>
public interface IModuleContentConfig
{
    string? UUID { get; }
    string? SiteName { get; }
    string RepositoryName { get; }
    string? FolderName { get; }
}

/// <summary>Config whose content is placed in a category tree.</summary>
public interface IParentTreeConfig
{
    TreeConfig? GetTreeConfig();
}

public class ContentConfigBase<T> : ModuleConfigBase, IModuleContentConfig where T : ContentBase
{
    public string RepositoryName { get; set; } = "base";
    public string? FolderName { get; set; }
    public bool HasDetail { get; set; }
    /// <summary>Detail URL with {Property} placeholders of the content, e.g. "/produkt/{UserKey}".</summary>
    public string? DetailUrlFormat { get; set; }
    public ImageType ImageType { get; set; } = ImageType.Thumb;
    public int LightboxWidth { get; set; }
    public int LightboxHeight { get; set; }
    public int PreviewWidth { get; set; }
    public int PreviewHeight { get; set; }
    public int PageSize { get; set; } = 10;
    public string PageParamName { get; set; } = "page";
    [JsonIgnore] public bool IsLightbox => ImageType is ImageType.Lightbox or ImageType.ThumbInLightbox;

    /// <summary>Detail URL of the content; sites other than "base" are prefixed with "/{site}".</summary>
    public virtual string GetUrl(T content, Site? site)
    {
        if (content == null || string.IsNullOrEmpty(DetailUrlFormat)) return "";
        var url = DetailUrlFormat.FillPlaceholders(content);
        return site == null || site.Name == "base" ? url : "/" + site.Name + url;
    }

    /// <summary>Adds the content's detail to the breadcrumbs (level 2).</summary>
    public virtual Task AddNavigation(NavigationService service, Site? site, T content)
        => content == null ? Task.CompletedTask : service.AddNavigation(content.UUID, content.GetPropertyValue<object>("Title")?.ToString() ?? content.UserKey ?? "", GetUrl(content, site), 2, typeof(T).Name.ToLower());
}

/// <summary>A category tree: its nodes are Tree content in FolderName.</summary>
public class TreeConfig : ModuleConfigBase
{
    public string RepositoryName { get; set; } = "base";
    public string? FolderName { get; set; }
    /// <summary>URL of a category with {Property} placeholders of the Tree node.</summary>
    public string? DetailUrlFormat { get; set; }

    /// <summary>Adds the node and its ancestors to the breadcrumbs (level 1, root first).</summary>
    public async Task AddNavigation(NavigationService service, Site? site, Tree? tree)
    {
        var path = new List<Tree>();
        using (var ctx = RepositoryDbContext.Create(RepositoryName))
            for (var t = tree; t != null && path.All(p => p.UUID != t.UUID); t = t.ParentUUID == null ? null : ctx.Set<Tree>().Find(t.ParentUUID))
                path.Insert(0, t);
        foreach (var t in path)
        {
            var url = (DetailUrlFormat ?? "").FillPlaceholders(t);
            await service.AddNavigation(t.UUID, t.Title ?? "", site == null || site.Name == "base" || url == "" ? url : "/" + site.Name + url, 1, "tree");
        }
    }
}

/// <summary>A picture gallery: images of FolderName (relative to wwwroot).</summary>
public class GalleryConfig : ModuleConfigBase
{
    public string? FolderName { get; set; }
    public int PreviewWidth { get; set; } = 200;
    public int PreviewHeight { get; set; } = 150;
    public int LightboxWidth { get; set; } = 1280;
    public int LightboxHeight { get; set; } = 720;
}

/// <summary>Config holding the workflow states of its content.</summary>
public interface IStateConfig
{
    List<State> States { get; set; }
    string InitialState { get; set; }
    string RepositoryName { get; set; }
}

/// <summary>Mail template; To, Subject and Body hold {Property} placeholders of the model.</summary>
public class MailConfig : ModuleConfigBase
{
    public string? To { get; set; }
    public string? Subject { get; set; }
    public string? Body { get; set; }
}
