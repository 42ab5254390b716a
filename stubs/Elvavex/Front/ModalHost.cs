// Stand-in for the CMS framework (Elvavex): the layout's host of the modal dialogs of ModalService.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.Web.Components;

public class ModalHost : ComponentBase, IDisposable
{
    [Inject] private ModalService modalService { get; set; } = null!;

    private const string overlayStyle = "position:fixed;inset:0;background:rgba(0,0,0,.4);display:flex;align-items:center;justify-content:center;z-index:1000";
    private const string boxStyle = "background:#fff;padding:1em 1.5em;min-width:18em;max-width:90vw;border-radius:4px";

    protected override void OnInitialized() => modalService.Changed += changed;

    private void changed() => InvokeAsync(StateHasChanged);

    private static string text(ModalButtonType button) => button switch
    {
        ModalButtonType.Yes => "Ano",
        ModalButtonType.No => "Ne",
        _ => "Zavřít",
    };

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (modalService.SystemLoading)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "modal-system-loading");
            b.AddAttribute(2, "style", overlayStyle);
            b.AddMarkupContent(3, "<div class=\"loading\">Načítám…</div>");
            b.CloseElement();
        }
        foreach (var item in modalService.Items)
        {
            b.OpenElement(4, "div");
            b.SetKey(item);
            b.AddAttribute(5, "class", "modal-overlay");
            b.AddAttribute(6, "style", overlayStyle);
            b.OpenElement(7, "div");
            b.AddAttribute(8, "class", "modal-box modal-" + item.Level.ToString().ToLowerInvariant());
            b.AddAttribute(9, "role", "dialog");
            b.AddAttribute(10, "style", boxStyle);
            b.OpenElement(11, "div");
            b.AddAttribute(12, "class", "modal-title");
            b.AddContent(13, item.Title);
            b.CloseElement();
            if (!string.IsNullOrEmpty(item.Message))
            {
                b.OpenElement(14, "div");
                b.AddAttribute(15, "class", "modal-message");
                if (item.IsMarkup) b.AddContent(16, new MarkupString(item.Message));
                else b.AddContent(17, item.Message);
                b.CloseElement();
            }
            if (item.IsProgress)
            {
                b.OpenElement(18, "progress");
                b.AddAttribute(19, "class", "modal-progress");
                if (item.ProgressTotal > 0)
                {
                    b.AddAttribute(20, "max", item.ProgressTotal);
                    b.AddAttribute(21, "value", item.ProgressCurrent);
                }
                b.CloseElement();
            }
            if (item.Buttons.Length > 0)
            {
                b.OpenElement(22, "div");
                b.AddAttribute(23, "class", "modal-buttons");
                foreach (var button in item.Buttons)
                {
                    b.OpenElement(24, "button");
                    b.AddAttribute(25, "type", "button");
                    b.AddAttribute(26, "class", "modal-btn modal-btn-" + button.ToString().ToLowerInvariant());
                    b.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => modalService.PressAsync(item, button)));
                    b.AddContent(28, text(button));
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }
    }

    public void Dispose() => modalService.Changed -= changed;
}
