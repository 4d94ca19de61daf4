namespace EvroVan.Models;

/// <summary>
/// 路由配置的代理模式。
/// </summary>
public enum ProxyMode
{
    /// <summary>
    /// 全局代理。
    /// </summary>
    Global,

    /// <summary>
    /// 按规则分流。
    /// </summary>
    Rule,
}
