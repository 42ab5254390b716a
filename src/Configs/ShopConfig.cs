/*
 * Shop-wide settings: order states, currencies, formats for order and invoice numbers, and the
 * basket and order URLs. ShopOptions adds feature switches, stock handling and delivery services
 * keyed by name.
 */
namespace Elvavex.Shop.Configs;

using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Elvavex.Shop.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using FluentValidation;

[ConfigPath("{0}/Modules/{1}.json")]
public class ShopConfig:ModuleConfigBase,Elvavex.WebModules.Configs.IStateConfig
{
    public string RepositoryName { get ;set ;}
    public string InitialState { get ;set ;}

    /// <summary>
    /// States is a view of OrderStates for IStateConfig. Each read builds a new list and the setter
    /// discards its input. JsonIgnore keeps States out of the stored JSON, so states are saved only
    /// once, as OrderStates.
    /// </summary>
    [JsonIgnore]
    public List<Elvavex.WebModules.Models.State> States{get=>this.OrderStates.Cast<Elvavex.WebModules.Models.State>().ToList();set{}}

    public List<FrontCurrency> Currencies { get; set; } = new List<FrontCurrency>();

    public List<OrderState> OrderStates { get; set; } = new List<OrderState>();

    public string AfterSaveOrderUrl { get;set;} = "/objednavka-dokoncena/{UUID}";

    public string BasketUrl { get;set;} = "/kosik";

    public int OrderNumberLength {get;set;}=5;

    public string OrderNumberPrefix {get;set;}="{0:yy}";

    public string OrderNumberSuffix {get;set;}=string.Empty;

    public int InvoicePurgeDays {get;set;} = 15;

    public string InvoiceNumberFormat {get;set;}="F{0:yy}|5|";
}

public class ShopOptions
{
    public StateStorageType BasketStorageType { get; set; } = StateStorageType.Cookies;
    public bool AllowRelatedProducts { get; set; } = false;
    public bool AllowParameters { get; set; } = false;
    public bool AllowInvoices{ get;set; } = false;

    /// <summary>
    /// These enums are read and written by name, not by number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ShopStoreBuyType StoreBuyType { get; set; } = ShopStoreBuyType.BuyOnlyInStock;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ShopStoreDecreaseType StoreDecreaseType { get; set; } = ShopStoreDecreaseType.DecreaseOnBuy;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ShopVariantType VariantType { get; set; } = ShopVariantType.None;

    public bool AllowMultiCategory { get; set; } = false;
    public bool AllowDiscount { get; set; } = false;

    /// <summary>
    /// A public field rather than a property, and excluded from JSON, so services enter this
    /// dictionary only through code.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string,Shop.Services.IDeliveryService> DeliveryServices = new Dictionary<string,Shop.Services.IDeliveryService>();
}
