// Stand-in for the CMS framework (Elvavex): payment service answering web callbacks.
using System.Linq.Expressions;
using Elvavex.Payments;
using Microsoft.AspNetCore.Mvc;

namespace Elvavex.Web.Services.Payments;

public interface IWebPaymentService : IPaymentService
{
    string? RepositoryName { get; }
    Task<IActionResult> CallAction<TOrder>(ControllerContext context, string action, Func<Expression<Func<TOrder, bool>>, Task<TOrder>> findOrder) where TOrder : class, IPayOrder;
}
