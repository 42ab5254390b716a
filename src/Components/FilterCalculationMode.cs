/*
 * Enumerates two filter calculation modes, ShowCounts and CalculateCounts, valued 0 and 1.
 */
using Elvavex.Shop.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Diagnostics.CodeAnalysis;

namespace Elvavex.Shop.Components;


public enum FilterCalculationMode
{
    ShowCounts = 0,
    CalculateCounts = 1
}
