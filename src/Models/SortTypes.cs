namespace Elvavex.Shop.Models;

/// <summary>
/// Druh řazení produktů
/// </summary>
public enum SortTypes
{
    Sequence = 0,
    Price = 1,
    Alpha = 2,
    Code = 3,
    News = 4
}
