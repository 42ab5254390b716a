using Elvavex.Shop.Models;

namespace Elvavex.Shop.Services;

public partial class OrderService
{
    /// <summary>
    /// Zaregistruje zakaznika objednavky, pokud je k dispozici sluzba clenstvi, a nastavi MemberUUID
    /// </summary>
    protected virtual void registerUser(IOrderModel model)
    {
        if (membershipService == null) return;
        // SaveNewOrder calls this synchronously, inside its transaction.
        var user = membershipService.RegisterAsync(model.SiteName, model.Email, model.Address?.FullName).GetAwaiter().GetResult();
        model.MemberUUID = user.UserName;
    }
}
