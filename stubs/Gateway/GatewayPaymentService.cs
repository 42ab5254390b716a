// Stand-in for a payment gateway: creates a payment code and shows a plain payment page (nothing is charged).
using System.Linq.Expressions;
using System.Net;
using Elvavex.Contents;
using Elvavex.Payments;
using Elvavex.Web.Services.Payments;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Gateway;

public class GatewayPaymentService(string key, int cardPaymentId) : IWebPaymentService
{
    public string ServiceKey => key;
    public string? RepositoryName => "base";
    public int Priority => 1;

    public int CompareKey(string compareTo) => string.Compare(key, compareTo, StringComparison.OrdinalIgnoreCase);

    public bool AllowedForOrder(IPayOrder order) => order.PaymentId == cardPaymentId;

    public Task NewOrder(IPayOrder order, bool saveOrder = true)
    {
        order.PaySystemCode = Guid.NewGuid().ToString("N");
        order.PayState = PayState.Pending;
        if (saveOrder)
        {
            using var ctx = RepositoryDbContext.Create(RepositoryName!);
            ctx.Save(order);
        }
        return Task.CompletedTask;
    }

    public Task<string> GetPayUrl(IPayOrder order)
        => Task.FromResult($"/payment/{Uri.EscapeDataString(key)}/pay?code={Uri.EscapeDataString(order.PaySystemCode ?? "")}");

    public async Task<IActionResult> CallAction<TOrder>(ControllerContext context, string action, Func<Expression<Func<TOrder, bool>>, Task<TOrder>> findOrder) where TOrder : class, IPayOrder
    {
        if (action != "pay") return new NotFoundResult();
        string code = context.HttpContext.Request.Query["code"].ToString();
        // o => o.PaySystemCode == code, on the order type's own property so that EF can translate it
        var o = Expression.Parameter(typeof(TOrder), "o");
        var filter = Expression.Lambda<Func<TOrder, bool>>(Expression.Equal(Expression.Property(o, nameof(IPayOrder.PaySystemCode)), Expression.Constant(code)), o);
        var order = string.IsNullOrEmpty(code) ? null : await findOrder(filter);
        if (order == null) return new ContentResult { StatusCode = 404, ContentType = "text/html; charset=utf-8", Content = page("<p>Platba nebyla nalezena.</p>") };
        return new ContentResult
        {
            ContentType = "text/html; charset=utf-8",
            Content = page($"<p>Objednávka: <strong>{WebUtility.HtmlEncode(order.Number)}</strong></p>"
                + $"<p>Částka k úhradě: <strong>{order.PriceTotal:N2}</strong></p>"
                + "<p>Toto je zkušební brána: platba nebyla provedena, objednávka zůstává nezaplacená.</p><p><a href=\"/\">Zpět do obchodu</a></p>")
        };
    }

    private static string page(string body)
        => $"<!DOCTYPE html><html lang=\"cs\"><head><meta charset=\"utf-8\"><title>Platební brána</title></head><body><h1>Platební brána</h1>{body}</body></html>";
}

public static class GatewayServiceCollectionExtensions
{
    /// <summary>Registers the gateway under the key; it serves orders paid with the given payment id.</summary>
    public static IServiceCollection AddGatewayPayment(this IServiceCollection services, string key, int cardPaymentId)
        => services.AddSingleton<IPaymentService>(new GatewayPaymentService(key, cardPaymentId));
}
