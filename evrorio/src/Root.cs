/*
 * Controls the application's lifetime around a system-wide named mutex: the first process to
 * create it runs normally, and any later launch shuts itself down after bringing the running
 * instance's window forward. Startup then parses command-line options into fields, registers the
 * services, loads the configuration, applies cache capacities from those fields and shows the main
 * window, loading it from the data store when one is stored there. On exit the configuration is
 * saved and each service is shut down, with the logger last, unless the bootstrap itself ended the
 * process. The same object serves plugins as host by forwarding lookups to the plugin service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using evrorio.baselib.abstracts;
using evrorio.annotations;
using evrorio.configuration;
using evrorio.configuration.settings;
using evrorio.corelib.abstracts;
using evrorio.corelib.service;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.plugin.abstracts;
using evrorio.corelib.service.logging.abstracts;
using evrorio.corelib.service.caching.abstracts;
using evrorio.pluginlib.abstracts;
using evrorio.platform.win32;
using evrorio.servicelib.datastore;
using evrorio.servicelib.logging;
using evrorio.servicelib.plugin;
using evrorio.servicelib.caching;
using evrorio.workspace.viewer.picture;
using evrorio.workspace.explorer;

namespace evrorio
{
    /// <summary>
    /// アプリケーションの根幹を司る.
    /// </summary>
    public sealed class Root : IRoot, IPluginHost, IDisposable
    {
        /// <summary>
        /// ブートストラップ(起動・終了制御)
        /// </summary>
        private sealed class Bootstrap : IDisposable
        {
            /// <summary>
            /// User32 entry points used only to restore and focus the already running instance's
            /// main window.
            /// </summary>
            private static class NativeMethods
            {
                internal const int SW_SHOWNORMAL = 1;

                [DllImport("User32.dll")] internal static extern int ShowWindow(IntPtr hWnd, int nCmdShow);
                [DllImport("User32.dll")] internal static extern bool SetForegroundWindow(IntPtr hWnd);
            }

            [Flags]
            public enum ShutdownOptions
            {
                /// <summary>
                /// The flags can be combined: ShowDialog is bit 1 (value 2), SetForeground is bit 0
                /// (value 1), so both together give 3 and 0 selects neither.
                /// </summary>
                ShowDialog = 1 << 1,
                SetForeground = 1 << 0,
            }

            /// <summary>
            /// Named after the nested type's full name, so every process of this program opens the
            /// same mutex; the out argument reports whether this process created it.
            /// </summary>
            private readonly Mutex _mutex;
            private readonly bool _isFirstInstance;
            private bool _disposed;

            /// <summary>
            /// Set only when ShutdownIfAlreadyLaunched ends the application, so OnExit can skip
            /// saving and service shutdown for a process that never initialized them.
            /// </summary>
            public bool IsShutdownedByBootstrap { get; private set; }

            public Bootstrap()
            {
                _mutex = new Mutex(false, GetType().FullName, out _isFirstInstance);
            }

            public bool ShutdownIfAlreadyLaunched(ShutdownOptions shutdownOptions)
            {
                // The process that created the mutex continues starting up and the caller gets
                // false.
                if (_isFirstInstance)
                {
                    return false;
                }

                // With no option set no other process is looked up and the app just shuts down
                // without a message.
                if (shutdownOptions != 0)
                {
                    // Process lookup and window calls may throw; any failure is swallowed so the
                    // duplicate launch still shuts down below.
                    try
                    {
                        var self = Process.GetCurrentProcess();
                        // Picks any process with the same name other than this one; if several
                        // exist, the first one listed is used.
                        var other = Process.GetProcessesByName(self.ProcessName)
                                         .FirstOrDefault(x => x.Id != self.Id);
                        if (other != null)
                        {
                            if ((shutdownOptions & ShutdownOptions.ShowDialog) == ShutdownOptions.ShowDialog)
                            {
                                MessageBox.Show("Sorry, Not allow multiple launch.", "[EVRORIO - BOOT REPORT]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            if ((shutdownOptions & ShutdownOptions.SetForeground) != 0)
                            {
                                // Restores a minimized or hidden window before SetForegroundWindow
                                // brings it to the front.
                                NativeMethods.ShowWindow(other.MainWindowHandle, NativeMethods.SW_SHOWNORMAL);
                                NativeMethods.SetForegroundWindow(other.MainWindowHandle);
                            }
                        }
                    }
                    catch
                    {
                        // do nothing.
                    }
                }

                // Only requests the shutdown; the caller must still return at once, which
                // OnStartup does on the true result.
                Application.Current.Shutdown();

                // The assignment records the shutdown and yields true in one expression.
                return IsShutdownedByBootstrap = true;
            }

            ~Bootstrap() => Dispose(false);
            private void Dispose(bool disposing)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        GC.SuppressFinalize(this);
                    }

                    if (_isFirstInstance)
                    {
                        _mutex.WaitOne();
                        _mutex.ReleaseMutex();
                    }

                    // Closes this process's handle; the named mutex exists only while some process
                    // holds a handle, so once the first instance has closed it, a later launch
                    // becomes a first instance again.
                    _mutex.Dispose();

                    // The flag keeps a second call, from Root.Dispose or from the finalizer, from
                    // touching the already closed mutex.
                    _disposed = true;
                }
            }
            public void Dispose() => Dispose(true);
        }

        // fields -------------------------------------------

        private readonly Bootstrap _bootstrap = new Bootstrap();

        /// <summary>
        /// Both flags start false and can only be turned on by the command line.
        /// </summary>
        private bool _isLoggingEnabled;
        private bool _isLayoutRestore;
        /// <summary>
        /// Defaults that SetProperty may only raise: "-memory_cache 32" is ignored while
        /// "-memory_cache 128" sets 128; the values are applied once the cache services exist.
        /// </summary>
        private int _memoryCache = 64;
        private int _bitmapCache = 256;

        private bool _disposed;

        // private methods --------------------------------------

        private void ParseCommandLine(string[] args)
        {
            // A token starting with '-' opens an option, the following tokens until the next
            // option are its values, and tokens before the first option are dropped. For "stray
            // -logging enable -memory_cache 128", "stray" is skipped, then SetProperty gets
            // ("logging", [enable]) and ("memory_cache", [128]).
            var property = string.Empty;
            var values = new List<string>();
            foreach (var arg in args)
            {
                if (string.IsNullOrWhiteSpace(arg))
                {
                    continue;
                }

                if (arg[0] == '-')
                {
                    if (!string.IsNullOrWhiteSpace(property))
                    {
                        // The pending option is flushed before the shared values list is cleared
                        // for the next one; SetProperty reads the list without keeping it, so
                        // reusing it is fine.
                        SetProperty(property, values);
                    }

                    values.Clear();
                    // A lone "-" yields an empty name, which counts as no option, so the tokens
                    // after it are dropped until the next option.
                    property = arg.Substring(1);
                    continue;
                }

                if (string.IsNullOrWhiteSpace(property))
                {
                    continue;
                }

                values.Add(arg);
            }

            // The last option has no following '-' token to flush it, so it is handled after the
            // loop.
            if (!string.IsNullOrWhiteSpace(property))
            {
                SetProperty(property, values);
            }
        }

        private void SetProperty([NotNull] string property, [NotNull] List<string> values)
        {
            // Names are matched exactly and case-sensitively, unknown names are ignored, and only
            // the first value of each option is read.
            switch (property)
            {
                case "logging":
                    if (values.Count > 0 && values[0] == "enable")
                    {
                        _isLoggingEnabled = true;
                    }
                    break;

                case "layout":
                    if (values.Count > 0 && values[0] == "restore")
                    {
                        _isLayoutRestore = true;
                    }
                    break;

                case "memory_cache":
                    if (values.Count > 0)
                    {
                        int memoryCache;
                        // Non-numeric text, or a number not above the current value, leaves the
                        // setting unchanged.
                        if (int.TryParse(values[0], out memoryCache) && memoryCache > _memoryCache)
                        {
                            _memoryCache = memoryCache;
                        }
                    }
                    break;

                case "bitmap_cache":
                    if (values.Count > 0)
                    {
                        int bitmapCache;
                        if (int.TryParse(values[0], out bitmapCache) && bitmapCache > _bitmapCache)
                        {
                            _bitmapCache = bitmapCache;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Services are created and registered one after another; the logger comes first and the
        /// plugin service receives this object as its host.
        /// </summary>
        private async Task ServiceInitialize()
        {
            var dataStoreSettings = new DataStoreSettings(@"data\");

            if (_isLoggingEnabled)
            {
                // With the logging option the logger is created with explicit settings naming a
                // log file; otherwise it is created with no arguments.
                ServiceManager.Register(await LoggerService.CreateAsync(new LogSettings(true, @"evrorio.log", true, true)));
            }
            else
            {
                ServiceManager.Register(await LoggerService.CreateAsync());
            }

            ServiceManager.Register(await PluginService.CreateAsync(this));
            ServiceManager.Register(await SqliteService.CreateAsync(dataStoreSettings));

            ServiceManager.Register(await MemoryCacheService.CreateAsync(1));
            ServiceManager.Register(await BitmapCacheService.CreateAsync(1));

            ServiceManager.Register(await SatoriPictureService.CreateAsync());
            ServiceManager.Register(await FileService.CreateAsync());
        }

        // event listeners ----------------------------------

        async void IRoot.OnStartup(StartupEventArgs e)
        {
            // 多重起動抑制.
            if (_bootstrap.ShutdownIfAlreadyLaunched(Bootstrap.ShutdownOptions.SetForeground))
            {
                // A duplicate launch returns before the locator, services or window are set up.
                return;
            }

            // DI登録
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // 起動時のオプション抽出.
            ParseCommandLine(e.Args);

            // 各種サービスの起動.
            await ServiceInitialize();

            // 設定情報の読み込み.
            AppConfig.Current = await AppConfig.LoadAsync();

            // キャッシュサイズ設定.
            ServiceManager.GetInstance<MemoryCacheService>()?.SetCapacity(_memoryCache);
            // The memory cache is looked up by its concrete type and the bitmap cache by its
            // interface; a missing service is skipped by the null-conditional call.
            ServiceManager.GetInstance<ICacheService<System.Windows.Media.Imaging.BitmapSource>>()?.SetCapacity(_bitmapCache);

            // レイアウト処理.
            var mainWindow = ServiceManager.GetInstance<IDataStoreService>()?.Load<MainWindow>(MainWindow.Signature);
            // Null when nothing is stored under the window's signature or the data store service
            // is missing, so a fresh window is built.
            if (mainWindow == null)
            {
                mainWindow = new MainWindow();
            }
            var vm = new MainWindowViewModel();
            mainWindow.DataContext = vm;
            mainWindow.Title = vm.Title;
            // The layout is restored once the window has loaded, when either "-layout restore" was
            // given or the configuration asks for automatic restore.
            mainWindow.Loaded += (sender, args) =>
            {
                // 前回終了時の状態を復元
                if (mainWindow.DataContext != null && (_isLayoutRestore || AppConfig.Current.System.IsRestoreLastLayoutAutomatically))
                {
                    vm.LoadAutoLayout();
                }
            };
            // メインウィンドウが閉じられたら終了させる
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            // With ShutdownMode set just before, closing this window ends the application, which
            // leads to OnExit.
            Application.Current.MainWindow = mainWindow;
            Application.Current.MainWindow.Show();
        }

        void IRoot.OnExit(ExitEventArgs e)
        {
            if (_bootstrap.IsShutdownedByBootstrap)
            {
                return;
            }
            Trace.TraceInformation("Shutdown Start...");
            // A failure is traced and ends the loop of shutdowns, so services listed after the
            // failing call are not shut down.
            try
            {
                // 設定情報の保存.
                AppConfig.Save();

                // Every service receives the application exit code.
                ServiceManager.GetInstance<FileService>()?.Shutdown(e.ApplicationExitCode);
                ServiceManager.GetInstance<SatoriPictureService>()?.Shutdown(e.ApplicationExitCode);
                ServiceManager.GetInstance<MemoryCacheService>()?.Shutdown(e.ApplicationExitCode);
                ServiceManager.GetInstance<ICacheService<System.Windows.Media.Imaging.BitmapSource>>()?.Shutdown(e.ApplicationExitCode);
                ServiceManager.GetInstance<IDataStoreService>()?.Shutdown(e.ApplicationExitCode);
                ServiceManager.GetInstance<IPluginService>()?.Shutdown(e.ApplicationExitCode);
                // The logger is shut down after every other service.
                ServiceManager.GetInstance<ILoggerService>()?.Shutdown(e.ApplicationExitCode);
            }
            catch(Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            Trace.TraceInformation("Shutdown Complete.");
        }

        void IRoot.OnUnhandledException(object sender, Exception exception)
        {
            try
            {
                // The dialog is shown before logging, so the log entry is written only after the
                // user dismisses it.
                MessageBox.Show($"###Critical Error###\n{exception}", System.Reflection.Assembly.GetEntryAssembly().FullName, MessageBoxButton.OK, MessageBoxImage.Hand);
                ServiceManager.GetInstance<ILoggerService>()?.LogCritical(exception.ToString());
            }
            finally
            {
                // Runs even if the dialog or logging throws, ending the application with exit code
                // -1.
                Application.Current?.Shutdown(-1);
            }
        }

        // public access-methods ---------------------------

        IArchiveExtractPlugin IPluginHost.FindArchiveExtractPlugin(string suffix) => ServiceManager.GetInstance<IPluginService>()?.FindArchiveExtractPlugin(suffix, true);
        /// <summary>
        /// Both plugin lookups return null when no plugin service is registered.
        /// </summary>
        IPictureDecodePlugin IPluginHost.FindPictureDecodePlugin(string suffix) => ServiceManager.GetInstance<IPluginService>()?.FindPictureDecodePlugin(suffix, true);

        /// <summary>
        /// 設定情報に応じたロード上限サイズ.
        /// </summary>
        public Size GetPictureDecodeLimitSize()
        {
            // Any DecodeLimit value other than the two below returns a size of 0 by 0.
            var w = 0.0;
            var h = 0.0;
            switch (AppConfig.Current.Picture.DecodeLimit)
            {
                case PictureDecodeLimit.DesktopFullscreen:
                    // The virtual screen spans all monitors, while the workspace case below uses
                    // only the primary display.
                    w = SystemParameters.VirtualScreenWidth;
                    h = SystemParameters.VirtualScreenHeight;
                    break;
                case PictureDecodeLimit.DesktopWorkspace:
                    w = SystemParameters.FullPrimaryScreenWidth;
                    h = SystemParameters.FullPrimaryScreenHeight;
                    break;
            }
            return new Size(w, h);
        }

        /// <summary>
        /// Null while no logger service is registered.
        /// </summary>
        public ILogger Logger => ServiceManager.GetInstance<ILoggerService>();

        // foundation

        ~Root() => Dispose(false);

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    GC.SuppressFinalize(this);
                }
                
                // Runs in both the explicit and the finalizer path, so the mutex handle is closed
                // either way.
                _bootstrap.Dispose();

                _disposed = true;
            }
        }

        /// <summary>
        /// Also suppresses finalization through the disposing branch.
        /// </summary>
        public void Dispose() => Dispose(true);
    }
}
