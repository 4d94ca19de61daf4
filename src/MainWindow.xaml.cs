/*
 * Builds the window's services over one per-user data folder, fills the text blocks with version,
 * device and last-link details, and resolves the backend address in the background.
 * HandleActivationUri stores each incoming link in the diagnostics snapshot and labels it a login
 * callback, a purchase callback or a plain link. The constructor creates endpointConfig before
 * starting the background resolve, because ShowBackendBaseUrlAsync reads that field.
 */
using EvroVan.Models;
using EvroVan.Services;
using Microsoft.UI.Xaml;

namespace EvroVan;

/// <summary>
/// 主窗口：创建程序的服务，显示版本、后端地址、本机设备和最近一次收到的链接。
/// </summary>
public sealed partial class MainWindow : Window
{
    /// <summary>
    /// One client is created per window and handed to the endpoint resolve rather than making one
    /// per request.
    /// </summary>
    private readonly HttpClient httpClient = NetworkHttpClientFactory.Create();
    private readonly ApiEndpointConfig endpointConfig;
    private readonly DeviceKeyStore deviceKeyStore;
    private DiagnosticsSnapshot diagnostics = new();

    public MainWindow()
    {
        InitializeComponent();

        // All services share one folder: %LOCALAPPDATA%\EvroVan.
        var appDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvroVan");
        endpointConfig = new ApiEndpointConfig(appDataDirectory);
        deviceKeyStore = new DeviceKeyStore(appDataDirectory);

        Title = $"EvroVan {AppVersionInfo.Version}";
        VersionText.Text = Title;
        // LoadDeviceId returns null when device.json is missing or corrupt, so the text falls back
        // to the unregistered label.
        DeviceText.Text = $"设备：{deviceKeyStore.DeviceName}（{deviceKeyStore.Platform}），设备 ID：{deviceKeyStore.LoadDeviceId() ?? "未注册"}";
        LinkText.Text = "最近链接：无";
        // The task is discarded on purpose, so the constructor returns before the address is
        // known. ShowBackendBaseUrlAsync catches its own exceptions, so nothing is lost by not
        // awaiting it.
        _ = ShowBackendBaseUrlAsync();
    }

    /// <summary>
    /// Shows a link that started or reactivated the app, naming the login or purchase callback.
    /// </summary>
    public void HandleActivationUri(Uri uri)
    {
        // The with expression makes a copy that replaces only LastCallbackUri. OriginalString
        // keeps the link exactly as it arrived.
        diagnostics = diagnostics with { LastCallbackUri = uri.OriginalString };
        var kind = IsCallback(uri, ApiEndpointConfig.AuthCallbackUri) ? "登录回调"
            : IsCallback(uri, ApiEndpointConfig.PurchaseCallbackUri) ? "购买回调"
            : "链接";
        LinkText.Text = $"最近链接（{kind}）：{diagnostics.LastCallbackUri}";
    }

    private async Task ShowBackendBaseUrlAsync()
    {
        BackendText.Text = "后端地址：解析中…";
        try
        {
            BackendText.Text = "后端地址：" + await endpointConfig.ResolveBackendBaseUrlAsync(httpClient);
        }
        catch (Exception ex)
        {
            BackendText.Text = "后端地址解析失败：" + ex.Message;
        }
    }

    /// <summary>
    /// Only scheme, host and path are compared, ignoring case, so a callback carrying a query or
    /// fragment still matches its configured address.
    /// </summary>
    private static bool IsCallback(Uri uri, string callbackUri)
        => Uri.Compare(uri, new Uri(callbackUri), UriComponents.Scheme | UriComponents.Host | UriComponents.Path, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
}
