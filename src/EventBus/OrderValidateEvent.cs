/*
 * Event data carrying the order model to be validated.
 */
namespace Elvavex.Shop.EventBus;


public class OrderValidateEvent
{
	public Models.IOrderModel OrderModel { get; set; }

	public OrderValidateEvent(Models.IOrderModel orderModel)
	{
		this.OrderModel = orderModel;
	}
}
