/*
 * Event data carrying the basket that was changed.
 */
namespace Elvavex.Shop.EventBus;

public class BasketUpdateEvent
{
	public BasketUpdateEvent(Models.Basket basket)
	{
		this.Basket = basket;
	}

	public Models.Basket Basket { get; set; }
}
