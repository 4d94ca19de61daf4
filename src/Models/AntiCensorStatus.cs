/*
 * Immutable status snapshot whose instances compare equal when all fields match.
 */
namespace EvroVan.Models;

/// <summary>
/// ExpiresAt is kept as unparsed text.
/// </summary>
public sealed record AntiCensorStatus(
    bool IsActive,
    string? ExpiresAt,
    int RemainingDays,
    string? CurrentPlanName,
    string? CurrentNodeName,
    string? CurrentNodeRegion,
    int ConfigVersion);
