using JewelleryManager.Domain.Enums;

namespace JewelleryManager.Domain.Calculators;

/// <summary>
/// Centralized purity lookup and conversion utilities.
/// Source of truth for all purity factor calculations.
/// </summary>
public static class PurityHelper
{
    /// <summary>
    /// All three tables must hold the same keys. A new MetalPurity needs an entry in each, or
    /// GetPurityFactor and GetMetal will throw for it. Gold factors are karat/24 to four places.
    /// </summary>
    private static readonly Dictionary<MetalPurity, decimal> PurityFactors = new()
    {
        { MetalPurity.Gold24K, 1.0000m },
        { MetalPurity.Gold22K, 0.9167m },
        { MetalPurity.Gold20K, 0.8333m },
        { MetalPurity.Gold18K, 0.7500m },
        { MetalPurity.Gold23K, 0.9583m },
        { MetalPurity.Gold21K, 0.8750m },
        { MetalPurity.Gold14K, 0.5833m },
        { MetalPurity.Gold9K, 0.3750m },
        { MetalPurity.Silver999, 0.9990m },
        { MetalPurity.Silver925, 0.9250m }
    };

    private static readonly Dictionary<MetalPurity, string> PurityDisplayNames = new()
    {
        { MetalPurity.Gold24K, "24K" },
        { MetalPurity.Gold22K, "22K" },
        { MetalPurity.Gold20K, "20K" },
        { MetalPurity.Gold18K, "18K" },
        { MetalPurity.Gold23K, "23K" },
        { MetalPurity.Gold21K, "21K" },
        { MetalPurity.Gold14K, "14K" },
        { MetalPurity.Gold9K, "9K" },
        { MetalPurity.Silver999, "999" },
        { MetalPurity.Silver925, "925" }
    };

    private static readonly Dictionary<MetalPurity, Metal> PurityMetalMap = new()
    {
        { MetalPurity.Gold24K, Metal.Gold },
        { MetalPurity.Gold22K, Metal.Gold },
        { MetalPurity.Gold20K, Metal.Gold },
        { MetalPurity.Gold18K, Metal.Gold },
        { MetalPurity.Gold23K, Metal.Gold },
        { MetalPurity.Gold21K, Metal.Gold },
        { MetalPurity.Gold14K, Metal.Gold },
        { MetalPurity.Gold9K, Metal.Gold },
        { MetalPurity.Silver999, Metal.Silver },
        { MetalPurity.Silver925, Metal.Silver }
    };

    /// <summary>
    /// Gets the purity factor for the given purity.
    /// </summary>
    /// <param name="purity">Metal purity.</param>
    /// <returns>Purity factor as decimal (e.g., 0.9167 for 22K).</returns>
    /// <exception cref="ArgumentException">Thrown when purity is unknown.</exception>
    public static decimal GetPurityFactor(MetalPurity purity)
    {
        if (!PurityFactors.TryGetValue(purity, out var factor))
        {
            throw new ArgumentException($"Unknown purity: {purity}");
        }

        return factor;
    }

    /// <summary>
    /// Gets the display name for the given purity.
    /// </summary>
    /// <param name="purity">Metal purity.</param>
    /// <returns>Display string (e.g., "22K", "999").</returns>
    public static string GetDisplayName(MetalPurity purity)
    {
        if (!PurityDisplayNames.TryGetValue(purity, out var name))
        {
            // Unlike the factor and metal lookups, a missing display name falls back to the enum
            // name instead of throwing.
            return purity.ToString();
        }

        return name;
    }

    /// <summary>
    /// Gets the metal type for the given purity.
    /// </summary>
    /// <param name="purity">Metal purity.</param>
    /// <returns>Metal enum (Gold or Silver).</returns>
    public static Metal GetMetal(MetalPurity purity)
    {
        if (!PurityMetalMap.TryGetValue(purity, out var metal))
        {
            throw new ArgumentException($"Unknown purity: {purity}");
        }

        return metal;
    }

    /// <summary>
    /// Gets all purities available for a metal type.
    /// </summary>
    /// <param name="metal">Metal type.</param>
    /// <returns>List of purities for that metal.</returns>
    public static IReadOnlyList<MetalPurity> GetPuritiesForMetal(Metal metal)
    {
        // Builds a new list on each call. A metal with no entries gives an empty list, not an
        // error.
        return PurityMetalMap
            .Where(kvp => kvp.Value == metal)
            .Select(kvp => kvp.Key)
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// Validates whether a purity value matches the expected metal type.
    /// </summary>
    public static bool IsMetalPurity(MetalPurity purity, Metal metal)
    {
        // Returns false for an unknown purity rather than throwing.
        return PurityMetalMap.TryGetValue(purity, out var actualMetal) && actualMetal == metal;
    }
}
