// Stand-in for the CMS framework (Elvavex): payment contracts.
using Elvavex.Common;

namespace Elvavex.Payments;

public enum PayState
{
    None,
    Pending
}

public interface IPayOrderItem
{
}

/// <summary>An order a payment service works on; Order implements the members by its own properties.</summary>
public interface IPayOrder
{
    PayState PayState { get; set; }
    IEnumerable<IPayOrderItem> GetOrderItems();
    string Number { get; }
    decimal? PriceTotal { get; }
    int? PaymentId { get; }
    string PaySystemCode { get; set; }
}

public interface IPaymentService : IKeyService<string>
{
    string ServiceKey { get; }
    Task NewOrder(IPayOrder order, bool saveOrder = true);
    bool AllowedForOrder(IPayOrder order);
    Task<string> GetPayUrl(IPayOrder order);
}

public interface IPayOrderService
{
    Task ChangePayOrderStateAsync(IPayOrder order, string orderState, bool sendMails, Func<IPayOrder, Task<bool>> onBeforeSave);
}
