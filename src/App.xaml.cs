using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Windows.AppLifecycle;
using EvroVan.Services;

namespace EvroVan
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : Application
    {
        private MainWindow? _window;

        /// <summary>
        /// 以固定键注册（或找到）的主实例，用于判定本进程是否继续运行。
        /// </summary>
        private AppInstance? mainInstance;

        /// <summary>
        /// Initializes the singleton application object.
        /// This is the first line of authored code executed, and as such is the
        /// logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Invoked when the application is launched.
        /// </summary>
        /// <param name="args">Details about the launch request and process.</param>
        /// <remarks>
        /// 单实例：
        ///  - 用 FindOrRegisterForKey 判断本进程是「主实例」还是「被重定向的副实例」；
        ///  - 副实例把激活参数经 RedirectActivationToAsync 转交给主实例后自身退出；
        ///  - 主实例订阅 Activated 事件接收外部转来的激活。
        /// 这样保证同一时刻只有唯一的 MainWindow。
        /// </remarks>
        protected override async void OnLaunched(LaunchActivatedEventArgs args)
        {
            // 启动时把自定义协议指向本程序，使协议跳转能唤起并把参数传进程序。
            try
            {
                // Runs on every launch, including one that will only redirect and exit.
                WindowsProtocolRegistration.Register("ninananticensor-pc", "Zendalin AntiCensor PC Callback");
            }
            catch
            {
                // 注册失败不阻断启动。
            }

            // —— 单实例判定 ——
            AppInstance current = AppInstance.GetCurrent();
            // Every launch registers or finds the same key, so the first process to claim it stays
            // the main instance and later launches get that process back.
            mainInstance = AppInstance.FindOrRegisterForKey("EvroVan.Main");

            if (!mainInstance.IsCurrent)
            {
                // 副实例：把本次激活参数转交给主实例，自身退出。
                await mainInstance.RedirectActivationToAsync(current.GetActivatedEventArgs());
                // Exits before any MainWindow is created, and only after the redirect has
                // completed, so the activation reaches the main instance first.
                Environment.Exit(0);
                return;
            }

            // 主实例：订阅后续激活（协议跳转 / 双击 / 重复启动转来的）。
            mainInstance.Activated += OnAppInstanceActivated;

            _window = new MainWindow();
            _window.Activate();

            // 本次冷启动自身带着的激活参数（例如协议跳转直接拉起主实例时）
            ForwardActivation(current.GetActivatedEventArgs(), isOwnLaunch: true);
        }

        /// <summary>
        /// 主实例收到后续激活（包括来自副实例重定向和系统协议）时调用。
        /// 必须切回 UI 主线程。
        /// </summary>
        private void OnAppInstanceActivated(object? sender, AppActivationArguments args)
        {
            // Activated is not raised on the UI thread, so the work is queued onto the window's
            // dispatcher. An activation arriving before _window is assigned is dropped.
            _window?.DispatcherQueue.TryEnqueue(() =>
            {
                _window.Activate();
                ForwardActivation(args);
            });
        }

        private void ForwardActivation(AppActivationArguments args, bool isOwnLaunch = false)
        {
            // Falls back to the process command line only for this process's own launch: a redirected
            // activation carries its link in its arguments, and the command line is this process's own.
            var uri = ActivationUriParser.TryParse(args) ?? (isOwnLaunch ? ActivationUriParser.TryParseCommandLine() : null);
            if (uri is not null)
            {
                _window?.HandleActivationUri(uri);
            }
        }
    }
}
