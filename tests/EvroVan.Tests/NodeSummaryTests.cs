/*
 * Checks NodeSummary's display labels. A null online flag gives the unknown label, a null latency
 * gives "-", and 0 still prints "0 ms". An empty health string gives the unknown label, while an
 * unrecognised health such as "maintenance" is shown as it is. Endpoint joins host and port.
 */
using EvroVan.Models;
using Xunit;

namespace EvroVan.Tests;

public sealed class NodeSummaryTests
{
    [Theory]
    [InlineData(true, 35, "healthy", "在线", "35 ms", "健康")]
    [InlineData(false, null, "degraded", "离线", "-", "波动")]
    [InlineData(null, null, "offline", "未知", "-", "离线")]
    [InlineData(null, 0, "", "未知", "0 ms", "未知")]
    [InlineData(true, 1, "maintenance", "在线", "1 ms", "maintenance")]
    public void LabelsTheNode(bool? online, int? latency, string health, string onlineLabel, string latencyLabel, string healthLabel)
    {
        // Port 443 and host jp1.example must yield "jp1.example:443" in every row.
        var node = new NodeSummary("n1", "东京", "jp", "jp1.example", 443, health, latency, null, online);

        Assert.Equal("jp1.example:443", node.Endpoint);
        Assert.Equal(onlineLabel, node.OnlineLabel);
        Assert.Equal(latencyLabel, node.LatencyLabel);
        Assert.Equal(healthLabel, node.HealthLabel);
    }
}
