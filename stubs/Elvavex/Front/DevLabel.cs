// Stand-in for the CMS framework (Elvavex): a label shown with its default text and {name} placeholders filled.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.Web.Components;

public class DevLabel : ComponentBase
{
    [Parameter] public string Name { get; set; } = "";
    [Parameter] public string Category { get; set; } = "";
    /// <summary>Default text (markup), e.g. <c>Za {seconds}s</c>.</summary>
    [Parameter] public string Value { get; set; } = "";
    /// <summary>Object whose properties fill the placeholders.</summary>
    [Parameter] public object? FormatingParameters { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
        => b.AddContent(0, new MarkupString(LabelFormat.Format(Value, FormatingParameters == null ? null : [FormatingParameters])));
}
