// Stand-in for the CMS framework (Elvavex): front component with a module config.
using System.Linq.Expressions;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.WebModules.Configs;
using Microsoft.AspNetCore.Components;

namespace Elvavex.WebModules.Components;

public class FrontComponentConfigBase<TConfig> : FrontComponentBase where TConfig : ModuleConfigBase, new()
{
    [Parameter] public string ModuleKey { get; set; } = null!;

    [Inject] protected NavigationManager navigationManager { get; set; } = null!;
    [Inject] protected ModalService modalService { get; set; } = null!;
    [Inject] protected PersistentComponentState PrerenderState { get; set; } = null!;

    private TConfig? config;
    private string? configKey;
    private PersistingComponentStateSubscription? persisting;

    /// <summary>The config of the current site and <see cref="ModuleKey"/> (created when none is stored).</summary>
    public TConfig Config
    {
        get
        {
            if (config == null || configKey != ModuleKey)
            {
                configKey = ModuleKey;
                config = new TConfig { SiteName = site.FullName, ModuleKey = ModuleKey }.AsActualOrCreate();
            }
            return config;
        }
    }

    protected virtual bool TranslateTitlesUsingLabel => false;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        var key = getPrerenderCacheKey();
        if (key != null) persisting = PrerenderState.RegisterOnPersisting(() => saveDataInPrerender(key));
    }

    /// <summary>Key of the state kept from prerendering; null keeps nothing.</summary>
    protected virtual string? getPrerenderCacheKey() => null;

    protected virtual Task saveDataInPrerender(string key) => Task.CompletedTask;

    /// <summary>The custom template given, else <paramref name="render"/> (through <see cref="getCustomContentRender"/>).</summary>
    public RenderFragment RenderContent<TModel>(TModel model, RenderFragment<TModel> render, RenderFragment? custom = null) => b =>
    {
        b.AddContent(0, beforeContent());
        b.AddContent(1, custom ?? getCustomContentRender(render)(model));
    };

    protected virtual RenderFragment? beforeContent() => null;

    protected virtual RenderFragment<TModel> getCustomContentRender<TModel>(RenderFragment<TModel> render) => render;

    /// <summary>Renders items through this component when it implements the template, else by <paramref name="defaultRender"/>.</summary>
    protected RenderFragment<TItem> customRender<TItem, TTemplate>(Func<TItem, TTemplate, RenderFragment> render, RenderFragment<TItem> defaultRender)
        => this is TTemplate template ? item => render(item, template) : defaultRender;

    /// <summary>A labelled input bound to the property, with its validation message, inside the cascading EditContext.</summary>
    protected RenderFragment RenderField<TModel>(TModel model, Expression<Func<TModel, object>> property, string title, string name, string prefix,
        FieldEditorType editorType, bool usePlaceholder, Func<Expression<Func<TModel, object>>, object, Task> setValue, bool showValidation = true) => b =>
    {
        var (owner, prop, path) = FieldEditor.Resolve(model, property);
        b.OpenComponent<FieldEditor>(0);
        b.AddComponentParameter(1, nameof(FieldEditor.Owner), owner);
        b.AddComponentParameter(2, nameof(FieldEditor.Root), model);
        b.AddComponentParameter(3, nameof(FieldEditor.Path), path);
        b.AddComponentParameter(4, nameof(FieldEditor.Property), prop);
        b.AddComponentParameter(5, nameof(FieldEditor.Title), title);
        b.AddComponentParameter(6, nameof(FieldEditor.Name), prefix + (string.IsNullOrEmpty(name) ? prop.Name.ToLowerInvariant() : name));
        b.AddComponentParameter(7, nameof(FieldEditor.EditorType), editorType);
        b.AddComponentParameter(8, nameof(FieldEditor.UsePlaceholder), usePlaceholder);
        b.AddComponentParameter(9, nameof(FieldEditor.ShowValidation), showValidation);
        b.AddComponentParameter(10, nameof(FieldEditor.SetValue), (Func<object?, Task>)(v => setValue(property, v!)));
        b.CloseComponent();
    };

    public override void Dispose()
    {
        persisting?.Dispose();
        base.Dispose();
    }
}
