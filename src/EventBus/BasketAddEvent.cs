/*
 * Event data for adding a product to a basket, with an optional variant and an amount.
 */
namespace Elvavex.Shop.EventBus;

public class BasketAddEvent
{
	public BasketAddEvent(Models.Basket basket, Models.Product product, Models.ProductVariant? productVariant, decimal amount)
	{
		this.Basket = basket;
		this.Product = product;
		this.Amount = amount;
		this.ProductVariant = productVariant;
	}

	public Models.Basket Basket { get; set; }
	public Models.Product Product { get; set; }
	/// <summary>
	/// Null when the product was added without a variant.
	/// </summary>
	public Models.ProductVariant? ProductVariant { get; set; }
	public decimal Amount { get; set; }
}
