/*
 * Configuration for the product content module: it fixes the repository, folder, detail URL and
 * image sizes, and names a tree config and a gallery config by UUID. GetTreeConfig and
 * GetGalleryConfig turn those UUIDs into loaded config objects and cache them in private fields.
 * AddNavigation adds a product to the navigation and picks a translated title on language sites.
 * ProductConfigEditable builds the admin form, and its lookups for both linked configs are limited
 * to the target's site.
 */
namespace Elvavex.Shop.Configs;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Helpers;
using Elvavex.Shop.Models;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Editables;
using Elvavex.WebModules.Editables.Options;

public class ProductConfig:ContentConfigBase<Product>,IParentTreeConfig
{
	private bool showCascade;

    //
    // Summary:
    //     Nastavení tree config
    public string? TreeConfig { get ;set ;}

    //
    // Summary:
    //     Nastavení galerie config
    public string? GalleryConfig { get ;set ;}

    //
    // Summary:
    //     Allow root to add
    public bool AllowRoot { get; set; }

    //
    // Summary:
    //     Show products with all subtree
    public bool ShowCascade { get => this.showCascade;set { this.showCascade =value; } }

    //
    // Summary:
    //     Nastavení klíče pro multikategorii
    public string? MultiCategoryKey { get ;set ;}
	
    private Elvavex.WebModules.Configs.TreeConfig? treeConfig = null;
	private Elvavex.WebModules.Configs.GalleryConfig? galleryConfig = null;
	
    public ProductConfig():base()
    {
        this.RepositoryName="base";
        this.FolderName="Products~default";
        this.HasDetail = true;
        this.DetailUrlFormat = "/produkt/{UserKey}";
        this.ImageType = Elvavex.WebModules.Configs.ImageType.ThumbInLightbox;
        this.LightboxWidth =1280;
        this.LightboxHeight = 720;
        this.PreviewWidth = 356;
        this.PreviewHeight = 200;
        this.AllowRoot = false;
    }

    /// <summary>
    /// Returns null when TreeConfig is empty. Otherwise it resolves a TreeConfig with that UUID on
    /// this SiteName through PersistableHelper.AsActual and keeps the result in treeConfig. Once
    /// the result is non-null, later calls reuse it without another lookup.
    /// </summary>
    public Elvavex.WebModules.Configs.TreeConfig? GetTreeConfig()
    {
        return string.IsNullOrEmpty(this.TreeConfig) ? null : (this.treeConfig??=PersistableHelper.AsActual(new TreeConfig{UUID=this.TreeConfig,SiteName=this.SiteName},false));
    }
	
    /// <summary>
    /// Works like GetTreeConfig, caching the gallery config.
    /// </summary>
    public Elvavex.WebModules.Configs.GalleryConfig? GetGalleryConfig()
    {
        return string.IsNullOrEmpty(this.GalleryConfig) ? null : (this.galleryConfig??=PersistableHelper.AsActual(new GalleryConfig{UUID=this.GalleryConfig,SiteName=this.SiteName},false));
    }

    public override async Task AddNavigation(NavigationService service,Sites.Site? site,Product content)
    {
        // The site is replaced by its actual instance before its language and root are read.
        site=site?.AsActual<Sites.Site>();
        if(site!=null && content!=null)
        {
            var root=site.GetRootSite();
            // A translated title is used only when the site has a language that differs from the
            // root site's. For example, a root site "cs" with a site "en" takes the translation,
            // while an empty or matching site language uses Title.
            if(!string.IsNullOrEmpty(site.Language) && root!=null && root.Language!=site.Language)
            {
                await service?.AddNavigation(content.UUID ,content.GetTranslated(z=>z.Title,site.Language),GetUrl(content,site).ToString(),2,"product" );                
            }
            else
            {
                await service?.AddNavigation(content.UUID ,content.Title,GetUrl(content,site).ToString(),2,"product" );
            }
        }
    }
}

public class ProductConfigEditable:ModuleConfigEditable<ProductConfig>
{
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        // cfg may be null, and then both lookups fall back to the "base" site.
        var cfg=context.GetTarget<ProductConfig>();
        List<EditableFieldInfo> fields=base.GetFields(context).ToList();

        fields.Add(
            this.Field(it=>it.TreeConfig)
                .WithTitle("Konfig kategorií")
                .WithLookupEditor(()=>new ModuleConfigLookupOptions(cfg?.SiteName??"base",typeof(TreeConfig)))
        );

        fields.Add(
            this.Field(it=>it.GalleryConfig)
                .WithTitle("Konfig galerie")
                .WithLookupEditor(()=>new ModuleConfigLookupOptions(cfg?.SiteName??"base",typeof(GalleryConfig)))
        );

        fields.Add(this.Field(it=>it.AllowRoot).WithTitle("Povolit produkt bez kategorie"));
        fields.Add(this.Field(it=>it.ShowCascade).WithTitle("Zobrazit produkty z podkategorií"));
        fields.Add(this.Field(it=>it.MultiCategoryKey).WithTitle("Klíč multikategorie","Pokud není vyplněn tak se multikategorie nepoužívají"));
        return fields;
    }
}
