/*
 * An order state that adds a flag, off by default, for returning stock amounts.
 */
namespace Elvavex.Shop.Configs;

using System.ComponentModel.DataAnnotations;
using Elvavex.WebModules.Models;

public class OrderState : State
{
    public OrderState():base()
    {
        this.ReturnStoreAmount=false;
    }

    [Display(Name="Vrátit na sklad")]
    [UIHint("String")]
    public bool ReturnStoreAmount { get ;set ;}
}
