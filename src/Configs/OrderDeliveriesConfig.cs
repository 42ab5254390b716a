/*
 * Data shapes for delivery and payment choices. Each delivery has its own price, flags and a list
 * of per-payment entries, and each entry carries a PaymentId with its own optional price and
 * default flag.
 */
namespace Elvavex.Shop.Configs;

using System.Collections.Generic;
using Elvavex.WebModules.Configs;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Holds the same two lists as OrderConfig, stored under the same path pattern.
/// </summary>
[ConfigPath("{0}/Modules/{1}.json")]
public class xOrderDeliveriesConfig:ModuleConfigBase
{
    public List<OrderDelivery> Deliveries { get; set; }
    public List<OrderPayment> Payments { get; set; }
}


public class OrderDelivery
{
    public int Id { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public decimal? Price { get; set; }
    public decimal? ZeroPriceLimit { get; set; }
    public bool Allowed { get; set; }

    public bool? Default { get; set; }

    /// <summary>
    /// Null unless assigned, because this class creates no list.
    /// </summary>
    public List<OrderDeliveryPayment> Payments { get; set; }
}

public class OrderPayment
{
    public int Id { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public decimal? Price { get; set; }
    public bool Allowed { get; set; }
}

public class OrderDeliveryPayment
{
    public int PaymentId { get; set; }
    public decimal? Price { get; set; }
    public bool? Default { get; set; }
}
