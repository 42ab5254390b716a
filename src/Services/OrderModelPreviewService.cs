/*
 * Supplies view previews with one stored order, including its addresses and items.
 */
using System.Linq;
using Elvavex.Shop.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Shop.Services
{
    public class OrderModelPreviewService : IPreviewModelService<Order>
    {
        public virtual object GetPreviewModel(ViewContext viewContext)
        {
            using var db = Contents.RepositoryDbContext.Create("base");

            // Related data is loaded eagerly because the context is disposed on return; yields
            // null when no orders exist.
            return db.Set<Order>().Include(it => it.Address).Include(it => it.DeliveryAddress).Include(it => it.Items).FirstOrDefault();
        }
    }
}
