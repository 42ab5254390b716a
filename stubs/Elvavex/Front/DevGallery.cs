// Stand-in for the CMS framework (Elvavex): picture gallery (image files of a folder under wwwroot).
using Elvavex.Helpers;
using Elvavex.WebModules.Configs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.WebModules.Components;

public class DevGallery : FrontComponentConfigBase<GalleryConfig>
{
    [Inject] private ImageService imageService { get; set; } = null!;
    [Inject] private ModuleManager moduleManager { get; set; } = null!;

    /// <summary>Folder under wwwroot when the config names none.</summary>
    [Parameter] public string? FolderName { get; set; }
    /// <summary>UUID of the config of the module showing the content this gallery belongs to: its images are in the content's subfolder.</summary>
    [Parameter] public string? ParentConfig { get; set; }
    [Parameter] public bool HideOnEmpty { get; set; }
    [Parameter] public RenderFragment<Tuple<FrontComponentConfigBase<GalleryConfig>, object?>>? PreComponent { get; set; }

    private IReadOnlyList<string> images = [];

    protected override void OnParametersSet()
    {
        var folder = string.IsNullOrEmpty(Config.FolderName) ? FolderName : Config.FolderName;
        var parent = string.IsNullOrEmpty(ParentConfig) ? null : moduleManager.GetParentContentUUID(ParentConfig);
        if (!string.IsNullOrEmpty(parent)) folder += "/" + parent;
        images = string.IsNullOrEmpty(folder) ? [] : imageService.GetImages(folder);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (images.Count == 0 && HideOnEmpty) return;
        if (PreComponent != null) b.AddContent(0, PreComponent(Tuple.Create<FrontComponentConfigBase<GalleryConfig>, object?>(this, null)));
        b.OpenElement(1, "div");
        b.AddAttribute(2, "class", "gallery");
        foreach (var src in images)
        {
            b.OpenElement(3, "a");
            b.AddAttribute(4, "href", src);
            b.AddAttribute(5, "data-lightbox", Config.UUID);
            b.AddContent(6, ImageTagHelper.Create(src, Config.PreviewWidth, Config.PreviewHeight, "", "", true).Render());
            b.CloseElement();
        }
        b.CloseElement();
    }
}
