/*
 * Event data carrying the order model that was updated.
 */
namespace Elvavex.Shop.EventBus;

public class OrderUpdateEvent
{
	public Models.IOrderModel OrderModel { get;set; }

	public OrderUpdateEvent(Models.IOrderModel orderModel)
	{
		this.OrderModel = orderModel;
	}
}
