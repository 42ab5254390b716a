using System.Threading.Tasks;
using Elvavex.Shop.Models;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Shop.Services
{
    /// <summary>
    /// Doplňková služba dopravy (např. výběr pobočky), zobrazená pod vybranou dopravou s id z DeliveryIds.
    /// </summary>
    public interface IDeliveryService
    {
        string Key { get; }
        int[] DeliveryIds { get; }

        RenderFragment RenderService<TModel>(TModel model) where TModel : IOrderModel;

        Task<bool> ValidateAsync<TModel>(TModel model) where TModel : IOrderModel;
    }
}
