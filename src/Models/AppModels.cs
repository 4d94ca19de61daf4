using System.Collections.Generic;

namespace EvroVan.Models;

/// <summary>
/// 节点摘要模型。
/// </summary>
public sealed record NodeSummary(
    string Id,
    string Name,
    string Region,
    string EntryDomain,
    int Port,
    string HealthStatus,
    int? LatencyMs,
    string? LastHeartbeatAt,
    bool? Online)
{
    /// <summary>
    /// 终端显示地址。
    /// </summary>
    public string Endpoint => $"{EntryDomain}:{Port}";

    /// <summary>
    /// 在线状态文案。
    /// </summary>
    public string OnlineLabel => Online switch
    {
        true => "在线",
        false => "离线",
        _ => "未知",
    };

    /// <summary>
    /// 延迟文案。
    /// </summary>
    public string LatencyLabel => LatencyMs.HasValue ? $"{LatencyMs} ms" : "-";

    /// <summary>
    /// 健康状态文案。
    /// </summary>
    public string HealthLabel => HealthStatus switch
    {
        "healthy" => "健康",
        "degraded" => "波动",
        "offline" => "离线",
        "" => "未知",
        _ => HealthStatus,
    };
}

/// <summary>
/// 诊断快照模型。
/// </summary>
public sealed record DiagnosticsSnapshot(
    string? LastError = null,
    string LastAction = "尚未执行连接动作",
    string? LastConfigCacheAt = null,
    bool UsedQuickLogin = true,
    string? LastCallbackUri = null,
    string CoreOutput = "尚未启动 sing-box");

/// <summary>
/// 已生成的运行时配置描述。
/// </summary>
public sealed record PreparedRuntimeProfile(
    string ShareLink,
    string CoreConfigPath,
    string PreparedAt);

/// <summary>
/// 路由配置快照。
/// </summary>
public sealed record RouteConfigSnapshot(
    ProxyMode Mode,
    IReadOnlyList<string> RouteNodeIds,
    int ConfigVersion);

/// <summary>
/// 版本更新信息。
/// </summary>
public sealed record AppUpdateInfo(
    string Version,
    int VersionCode,
    string DownloadUrl,
    IReadOnlyList<string> Changelog,
    bool ForceUpdate,
    int MinSupportedVersionCode,
    string FileName);
