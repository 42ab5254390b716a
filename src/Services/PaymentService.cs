using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Payments;
using Elvavex.Shop.Models;
using Elvavex.Web.Services.Payments;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace Elvavex.Shop.Services;

/// <summary>
/// Service for managing payment services related to shop
/// </summary>
public class PaymentService(IServiceProvider provider) : KeyDependencyFactory<IPaymentService, string>(provider)
{
    /// <summary>
    /// Start a payment action on the payment service registered with a specific key
    /// </summary>
    /// <param name="key">payment service key</param>
    public Task<IActionResult> PaymentAction(ControllerContext controllerContext, string key, string action)
    {
        // The key must resolve to a registered service that is also an IWebPaymentService; an
        // unknown key and a non-web service each throw with their own message.
        var service = (GetKeyService(key) ?? throw new Exception($"Payment service with key {key} is not registered.")) as IWebPaymentService
            ?? throw new Exception($"Payment service with key {key} is not a web payment service.");
        return service.CallAction<Order>(controllerContext, action, async filter =>
        {
            // A fresh context is created per lookup and disposed when it returns; without a
            // repository name the "base" repository is used.
            using var ctx = RepositoryDbContext.Create(service.RepositoryName ?? "base");
            // Address, delivery address and items are loaded eagerly because the context is
            // disposed before the provider uses the order.
            return await ctx.Set<Order>()
                .Include(it => it.Address)
                .Include(it => it.DeliveryAddress)
                .Include(it => it.Items)
                .FirstOrDefaultAsync(filter);

        });
    }

    /// <summary>
    /// Process a new order with registered payment services, using the highest priority service for each key
    /// </summary>
    public async Task NewOrder(Order order, bool saveOrder)
    {
        // Services sharing a ServiceKey are grouped and only the one with the highest Priority
        // receives the order.
        foreach (var s in ((IEnumerable<IPaymentService>)provider.GetService(typeof(IEnumerable<IPaymentService>)))
            .GroupBy(it => it.ServiceKey)
            .Select(it => it.OrderByDescending(b => ((IKeyService<string>)b).Priority).FirstOrDefault()))
        {
            // A failing service is logged and skipped, so the remaining services still process the
            // order and the caller sees no exception.
            try
            {
                await s.NewOrder(order, saveOrder);
            }
            catch (Exception ex)
            {
                LogHelper.LogException<PaymentService>(ex, $"Error process payment service '{s.GetType().Name}' for order '{order.Number}' : {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Get all payment services that are allowed for the order
    /// </summary>
    public IEnumerable<IPaymentService> GetAllowedServices(Order order)
    {
        return ((IEnumerable<IPaymentService>)provider.GetService(typeof(IEnumerable<IPaymentService>)))
            .Where(it => it.AllowedForOrder(order));
    }
}
