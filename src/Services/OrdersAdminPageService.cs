/*
 * Supplies the order admin page by rendering the DevAdminOrders component that is resolved from
 * the service provider. The Body fragment passes it the page context, the options and this
 * service, and it stores the rendered instance for later use.
 */
using Elvavex.Shop.Components.Admin;
using Elvavex.Shop.Models;
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Elvavex.Shop.Services
{
    public class OrdersAdminPageService : ContentGridAdminPageService<Order>
    {
        Components.Admin.DevAdminOrders orders;

        public OrdersAdminPageService(IServiceProvider p, string dependencyKey, string? moduleKey = null) : base(p, dependencyKey, moduleKey)
        {
            orders = p.GetService<DevAdminOrders>();
            Body = (builder) =>
            {
                builder.OpenComponent(0, orders.GetType());
                builder.AddAttribute(1, "PageContext", PageContext);
                builder.AddAttribute(2, "Options", options);
                builder.AddAttribute(3, "PageService", this);
                // The cast throws unless the rendered component is a GridAdminPage<Order>.
                builder.AddComponentReferenceCapture(4, (c) => { gridAdminPage = (GridAdminPage<Order>)c; });
                builder.CloseComponent();
            };
        }
    }
}
