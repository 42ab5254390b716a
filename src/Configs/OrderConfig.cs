/*
 * Order module settings holding lists of delivery and payment options, with an editable form that
 * shows only the inherited fields.
 */
namespace Elvavex.Shop.Configs;

using System.Collections.Generic;
using System.Linq;
using Elvavex.Web.Models;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Editables;

[ConfigPath("{0}/Modules/{1}.json")]
public class OrderConfig:ModuleConfigBase
{
    public List<OrderDelivery> Deliveries { get; set; }
    public List<OrderPayment> Payments { get; set; }

    /// <summary>
    /// Deliveries and Payments are not created here, so they stay null until something assigns
    /// them.
    /// </summary>
    public OrderConfig()
    {
        this.MenuTitle="Order";
    }    
}


public class OrderConfigEditable:ModuleConfigEditable<OrderConfig>
{
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        return base.GetFields(context).ToList();
    }
}
