/*
 * Settings for the basket module: the URL of the order page and the key of the products module it
 * works with. An editable form shows both after the inherited fields.
 */
namespace Elvavex.Shop.Configs;

using System.Collections.Generic;
using System.Linq;
using Elvavex.Web.Models;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Editables;
using Microsoft.EntityFrameworkCore;

public class BasketConfig:ModuleConfigBase
{
    public string OrderUrl { get;set; }="/objednavka";
    public string? ProductsModuleKey { get;set; }

    /// <summary>
    /// The constructor seeds ProductsModuleKey with "eshop", so it is null only if something later
    /// assigns null.
    /// </summary>
    public BasketConfig():base()
    {
        this.MenuTitle="Basket";
        this.ProductsModuleKey="eshop";
    }
}

public class BasketConfigEditable:ModuleConfigEditable<BasketConfig>
{
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        List<EditableFieldInfo> fields=base.GetFields(context).ToList();
        fields.Add(this.Field(it=>it.ProductsModuleKey).WithTitle("ModuleKey produktů"));
        fields.Add(this.Field(it=>it.OrderUrl).WithTitle("Url objednávky"));
        return fields;
    }
}
