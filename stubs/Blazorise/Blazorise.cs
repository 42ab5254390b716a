// Stand-in for Blazorise (licence forbids use): the icon names used, Icon and DateEdit as plain elements.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

public enum IconName { ShoppingCart, Receipt, FormatListBulletedSquare, Search }

/// <summary>Renders <c>&lt;i class="icon icon-{name}"&gt;</c> with a small glyph.</summary>
public class Icon : ComponentBase
{
    [Parameter] public object? Name { get; set; }
    [Parameter] public string? Class { get; set; }

    static readonly Dictionary<IconName, string> glyphs = new()
    {
        [IconName.ShoppingCart] = "🛒", [IconName.Receipt] = "🧾", [IconName.FormatListBulletedSquare] = "☰", [IconName.Search] = "🔍",
    };

    /// <summary>
    /// Unlike Blazorise, which resolves the name through its registered icon provider, this stub
    /// kebab-cases the name into the class (ShoppingCart gives icon icon-shopping-cart) and writes
    /// an emoji glyph, or nothing for unlisted names.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var name = Name?.ToString() ?? "";
        b.OpenElement(0, "i");
        b.AddAttribute(1, "class", $"icon icon-{string.Concat(name.Select((c, i) => char.IsUpper(c) && i > 0 ? "-" + char.ToLower(c) : char.ToLower(c).ToString()))} {Class}".Trim());
        b.AddAttribute(2, "aria-hidden", "true");
        b.AddContent(3, Name is IconName n && glyphs.TryGetValue(n, out var g) ? g : "");
        b.CloseElement();
    }
}

/// <summary>A date input (<c>&lt;input type="date"&gt;</c>) bound through Date / DateChanged.</summary>
public class DateEdit<TValue> : ComponentBase
{
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public TValue? Date { get; set; }
    [Parameter] public EventCallback<TValue> DateChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? DateExpression { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "input");
        b.AddAttribute(1, "type", "date");
        b.AddAttribute(2, "placeholder", Placeholder);
        b.AddAttribute(3, "value", Date is DateTime d ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null);
        b.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, changed));
        b.CloseElement();
    }

    Task changed(ChangeEventArgs e)
    {
        var s = e.Value?.ToString();
        TValue? v = default;
        if (!string.IsNullOrEmpty(s)) BindConverter.TryConvertTo(s, CultureInfo.InvariantCulture, out v);
        Date = v;
        return DateChanged.InvokeAsync(v!);
    }
}
