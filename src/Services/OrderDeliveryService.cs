using Elvavex.Shop.Configs;
using Elvavex.Shop.Models;

namespace Elvavex.Shop.Services;

/// <summary>
/// Servisa pro vyber dopravy a platby objednavky
/// </summary>
public class OrderDeliveryService
{
    protected OrderService orderService;

    public OrderDeliveryService(OrderService orderService)
    {
        this.orderService = orderService;
    }

    public virtual OrderDelivery? GetDelivery(int id, string siteName, string moduleKey) => orderService.GetConfig(siteName, moduleKey).Deliveries?.FirstOrDefault(it => it.Id == id);

    public virtual OrderPayment? GetPayment(int id, string siteName, string moduleKey) => orderService.GetConfig(siteName, moduleKey).Payments?.FirstOrDefault(it => it.Id == id);

    /// <summary>
    /// Fills the model's delivery and payment lists and current items; a default entry is taken
    /// while nothing is chosen.
    /// </summary>
    public virtual Task UpdateModelDeliveries<TModel>(TModel model, bool publish) where TModel : IOrderModel
    {
        updateModel(model, true);
        return orderService.StoreOrderModel(model, publish);
    }

    public virtual Task SetDelivery<TModel>(TModel model, int deliveryId) where TModel : IOrderModel
    {
        model.CurrentDeliveryId = deliveryId;
        // The payment stays only while the new delivery offers it, else its default is taken.
        updateModel(model, true);
        return orderService.StoreOrderModel(model);
    }

    public virtual Task ResetDelivery<TModel>(TModel model) where TModel : IOrderModel
    {
        model.CurrentDeliveryId = 0;
        model.CurrentPaymentId = 0;
        updateModel(model, false);
        return orderService.StoreOrderModel(model);
    }

    public virtual Task SetPayment<TModel>(TModel model, int paymentId) where TModel : IOrderModel
    {
        model.CurrentPaymentId = paymentId;
        updateModel(model, false);
        return orderService.StoreOrderModel(model);
    }

    public virtual Task ResetPayment<TModel>(TModel model) where TModel : IOrderModel
    {
        model.CurrentPaymentId = 0;
        updateModel(model, false);
        return orderService.StoreOrderModel(model);
    }

    /// <summary>
    /// A delivery costs 0 once the basket price with VAT reaches its ZeroPriceLimit; a payment
    /// listed for the delivery takes the delivery's price for it where set. An id that is not
    /// offered is replaced by the default entry when takeDefault is set, else by 0.
    /// </summary>
    protected virtual void updateModel(IOrderModel model, bool takeDefault)
    {
        OrderConfig cfg = orderService.GetConfig(model.SiteName, model.ModuleKey);
        decimal basketPrice = model.BasketModel?.Basket?.PriceWithVat ?? 0;

        model.AllPayments = cfg.Payments ?? new List<OrderPayment>();
        model.AllDeliveries = (cfg.Deliveries ?? new List<OrderDelivery>())
            .Select(it => basketPrice >= it.ZeroPriceLimit ? new OrderDelivery { Id = it.Id, Title = it.Title, Description = it.Description, Price = 0, ZeroPriceLimit = it.ZeroPriceLimit, Allowed = it.Allowed, Default = it.Default, Payments = it.Payments } : it)
            .ToList();
        model.Deliveries = model.AllDeliveries.Where(it => it.Allowed).ToList();

        model.CurrentDelivery = model.Deliveries.FirstOrDefault(it => it.Id == model.CurrentDeliveryId)
            ?? model.Deliveries.FirstOrDefault(it => takeDefault && it.Default == true);
        model.CurrentDeliveryId = model.CurrentDelivery?.Id ?? 0;

        List<OrderDeliveryPayment> deliveryPayments = model.CurrentDelivery?.Payments ?? new List<OrderDeliveryPayment>();
        model.Payments = deliveryPayments
            .Select(dp => (dp, p: model.AllPayments.FirstOrDefault(it => it.Id == dp.PaymentId)))
            .Where(it => it.p != null)
            .Select(it => new OrderPayment { Id = it.p.Id, Title = it.p.Title, Description = it.p.Description, Price = it.dp.Price ?? it.p.Price, Allowed = it.p.Allowed })
            .ToList();

        int defaultPaymentId = deliveryPayments.FirstOrDefault(it => it.Default == true)?.PaymentId ?? 0;
        model.CurrentPayment = model.Payments.FirstOrDefault(it => it.Id == model.CurrentPaymentId)
            ?? model.Payments.FirstOrDefault(it => takeDefault && it.Id == defaultPaymentId);
        model.CurrentPaymentId = model.CurrentPayment?.Id ?? 0;
    }
}
