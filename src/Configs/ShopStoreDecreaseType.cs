/*
 * Enumerates two stock settings, NoDecrease and DecreaseOnBuy, with explicit values 0 and 1.
 */
using Elvavex.Shop.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Diagnostics.CodeAnalysis;

namespace Elvavex.Shop.Configs;


public enum ShopStoreDecreaseType
{
    NoDecrease = 0,
    DecreaseOnBuy = 1
}
