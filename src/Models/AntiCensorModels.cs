/*
 * Immutable records with value equality that hold plans, purchase limits and a connection
 * configuration; they carry data only, with no methods or checks.
 */
namespace EvroVan.Models;

public sealed record AntiCensorPlan(
    string Id,
    string Name,
    int DurationDays,
    int PointsPrice,
    double PriceAmount,
    string Currency,
    string Description,
    bool IsActive);

public sealed record AntiCensorPurchaseSettings(
    int PointsPerDay,
    int MinDays,
    int MaxDays);

/// <summary>
/// Parameters from SessionId on have defaults, so callers may omit them: strings become empty and
/// RenewAfterSeconds becomes 3600, one hour.
/// </summary>
public sealed record AntiCensorConfig(
    string Server,
    int Port,
    string Uuid,
    string Flow,
    string Security,
    string Sni,
    string PublicKey,
    string ShortId,
    string Fingerprint,
    string Remark,
    int ConfigVersion,
    string SessionId = "",
    string ExpiresAt = "",
    int RenewAfterSeconds = 3600,
    string ConnectionToken = "",
    string NodeAuthorizeUrl = "",
    string NodeRevokeUrl = "");
