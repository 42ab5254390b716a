/*
 * Admin component that renders a read-only table of an order's items. OnInitialized reads the item
 * list from the component's value and the order from the editable context. It then resolves the
 * order's site, the basket config for that site, and the product config picked by the basket's
 * ProductsModuleKey. That product config builds the product links in the table. Until items is
 * set, a loading placeholder is rendered instead of the table.
 */
using System.Collections.Generic;
using Elvavex.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.Shop.Models;
using Elvavex.Shop.Services;
using Elvavex.Helpers;

namespace Elvavex.Shop.Components.Admin;

public class OrderItemsEditor : EditableContentComponentBase {

	/// <summary>
	/// Null stands for "not loaded" and makes the render show the loading div; it stays null if
	/// getValue returns null.
	/// </summary>
	private IEnumerable<OrderItem>? items = null;

	#region Components

	[Inject] OrderService orderService { get; set; } = null!;
	private Order order = null!;
	private Sites.Site orderSite = null!;
	/// <summary>
	/// The render checks this for null and falls back to plain titles without links.
	/// </summary>
	private Configs.ProductConfig productConfig = null!;
	#endregion

	#region Render
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "form-group order-items");

		if (items != null)
		{
			__builder.AddMarkupContent(2, """
            <div class="order-items-title">Položky objednávky</div>
        """);
			__builder.OpenElement(3, "table");
			__builder.AddMarkupContent(4, """
<tr><th class="image"></th>
                <th class="title">Název</th>
                <th class="code">Kód</th>
                <th class="amount">Množství</th>
                <th class="itemprice">Cena položky</th>
                <th class="totalprice">Cena celkem</th></tr>
""");

			// Every row reuses sequence numbers 5–32, so the diff matches rows by their position
			// in the list.
			foreach (OrderItem item in items)
			{
				__builder.OpenElement(5, "tr");
				__builder.OpenElement(6, "td");
				__builder.AddAttribute(7, "class", "image");
				// An image is drawn only when the item has a product whose image is non-null and
				// not empty.
				if (item.Product?.Image != null && !item.Product.Image.IsNullOrEmpty(true))
				{
					__builder.AddContent(8, Elvavex.Helpers.ImageTagHelper.Create(item.Product!.Image, 100, 100, item.Product.Title, item.Product.Title, true).Render());
				}
				__builder.CloseElement();


				__builder.AddMarkupContent(9, "\r\n                    ");
				__builder.OpenElement(10, "td");
				__builder.AddAttribute(11, "class", "title");
				if (productConfig != null && item.Product != null)
				{
					__builder.OpenElement(12, "a");
					__builder.AddAttribute(13, "href", productConfig.GetUrl(item.Product, orderSite));
					__builder.AddAttribute(14, "target", "product");
					__builder.AddContent(15, item.Title);
					__builder.CloseElement();
				}
				else
				{
					__builder.AddContent(16, item.Title);
				}
				__builder.CloseElement();
				__builder.AddMarkupContent(17, "\r\n                    ");
				__builder.OpenElement(18, "td");
				__builder.AddAttribute(19, "class", "code");
				__builder.AddContent(20, item.Code);
				__builder.CloseElement();
				__builder.AddMarkupContent(21, "\r\n                    ");
				__builder.OpenElement(22, "td");
				__builder.AddAttribute(23, "class", "amount");
				// A null value shows as zero. The N formats use the current culture with group
				// separators, so in en-US 1234.5 becomes "1,234.5" here and "1,234.50" in the
				// price columns.
				__builder.AddContent(24, item.Amount.GetValueOrDefault().ToString("N1"));
				__builder.CloseElement();
				__builder.AddMarkupContent(25, "\r\n                    ");
				__builder.OpenElement(26, "td");
				__builder.AddAttribute(27, "class", "itemprice");
				__builder.AddContent(28, item.ItemPriceWithVat.GetValueOrDefault().ToString("N2"));
				__builder.CloseElement();
				__builder.AddMarkupContent(29, "\r\n                    ");
				__builder.OpenElement(30, "td");
				__builder.AddAttribute(31, "class", "totalprice");
				__builder.AddContent(32, item.PriceTotal.GetValueOrDefault().ToString("N2"));
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
		}
		else
		{
			__builder.AddMarkupContent(33, """<div class="loading">loading...</div>""");
		}
		__builder.CloseElement();
	}



	protected override void OnInitialized()
	{
		base.OnInitialized();
		items = getValue<List<OrderItem>>();
		order = EditableContext.GetTarget<Models.Order>()!;
		// The site comes from orderService for this order and is then resolved through AsActual.
		orderSite = new Elvavex.Sites.Site(orderService.GetSite(order)).AsActual<Elvavex.Sites.Site>();
		// The basket config for the site's full name and the default module key supplies
		// ProductsModuleKey; bc may be null, and then the key is null.
		var bc = new Elvavex.Shop.Configs.BasketConfig { SiteName = orderSite?.FullName, ModuleKey = Elvavex.Helpers.ElvavexShopHelpers.DefaultModuleKey }.AsActual<Configs.BasketConfig>();
		productConfig = new Configs.ProductConfig { SiteName = orderSite?.FullName, ModuleKey = bc?.ProductsModuleKey }.AsActual<Configs.ProductConfig>();
	}

	#endregion
}
