using Elvavex.Contents;
using Elvavex.WebModules;
using Elvavex.Helpers;
using Elvavex.Shop.Models;
using Elvavex.Sites;
using Microsoft.AspNetCore.Components;
using Elvavex.Web.Components;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Diagnostics.CodeAnalysis;
using Elvavex.Web.Services;

namespace Elvavex.Shop.Configs;


/// <summary>
/// Stored as integers, so the existing values must not be renumbered.
/// </summary>
public enum ShopVariantType
{
    None = 0,
    Variants = 1
}
