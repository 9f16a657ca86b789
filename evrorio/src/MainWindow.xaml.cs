/*
 * Main application window that restores and saves its screen placement through the data store and
 * forwards horizontal mouse-wheel messages as a routed event. It also delays closing until the
 * view model's quit command has finished. Closing runs twice: the first attempt is cancelled and
 * rerouted to the Close command, which starts the quit work and a shutdown animation. When the
 * animation ends after the work is done, the window closes again, and this time it cleans up and
 * stores its placement. The docking manager is handed out on request through the messenger.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using MahApps.Metro.Controls;
using evrorio.annotations;
using evrorio.corelib;
using evrorio.corelib.service;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.datastore.attributes;
using evrorio.platform.win32;
using evrorio.workspace.abstracts;

namespace evrorio
{

    [DataStore("config", "window_placements")]
    public sealed partial class MainWindow : MetroWindow, IBlob
    {

        /// <summary>
        /// Full type name, used as the blob Id under which the placement is stored.
        /// </summary>
        public static readonly string Signature = typeof(MainWindow).FullName;

        /// <summary>
        /// Tunnelling routed event that OnMouseHWheel raises from window messages.
        /// </summary>
        public static RoutedEvent PreviewMouseHWheelEvent = EventManager.RegisterRoutedEvent("PreviewMouseHWheel", RoutingStrategy.Tunnel, typeof(MouseWheelEventHandler), typeof(MainWindow));

        [NotNull]
        private MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext;

        private HwndSource _hwndSource;
        /// <summary>
        /// Null until a memento is given or the window closes, and applied once the HWND exists.
        /// </summary>
        private WINDOWPLACEMENT? _placement;
        private readonly Size _defaultSize = new Size(1024, 576);

        public event MouseWheelEventHandler PreviewMouseHWheel
        {
            add { AddHandler(PreviewMouseHWheelEvent, value); }
            remove { RemoveHandler(PreviewMouseHWheelEvent, value); }
        }

        public MainWindow()
        {
            InitializeComponent();

            RegisterMessages();
        }

        public MainWindow([NotNull] MainWindowMemento memento)
        {
            _placement = memento.Placement;

            // 창이 위치와 크기 정보를 조정하여 복원하기 쉽게 만든다.
            var placement = _placement.Value;
            // SetWindowPlacement requires length to equal the structure size. A minimized state
            // becomes normal so the window never reopens minimized, while a saved maximized state
            // is kept.
            placement.length = Marshal.SizeOf(placement);
            placement.flags = 0;
            placement.showCmd = placement.showCmd == SW.SHOWMINIMIZED ? SW.SHOWNORMAL : placement.showCmd;
            _placement = placement;

            InitializeComponent();

            RegisterMessages();
        }

        private void RegisterMessages()
        {
            Messenger.Default.Register<NotificationMessage>(this, message =>
            {
                if (message.Notification == MainWindowViewModel.Notifications.RequestBeginQuitAnimation)
                {
                    var quitting = FindResource("ShutdownStoryboard") as Storyboard;
                    quitting.Completed += (sender, e) =>
                    {
                        // A null Execution counts as not finished.
                        if (ViewModel.QuitCommand.Execution?.IsCompleted == true)
                        {
                            // 종료 비동기 작업이 완료되었으면 창을 닫는다.
                            // Close 커맨드가 위임된 OnClosing 메서드 안에서 다시 종료 작업을 기다리지 않는다.
                            Close();
                        }
                        else
                        {
                            // 종료 작업이 마무리되지 않았으면 에니메이션을 되돌린다.
                            quitting.Seek(this, TimeSpan.Zero, TimeSeekOrigin.BeginTime);
                        }
                    };
                    // Started as controllable so that the Seek above can rewind it.
                    quitting.Begin(this, true);
                }
            });

            Messenger.Default.Register<WorkspaceMessages.GetDockingManager>(this, message =>
            {
                message.Execute(DockingManager);
            });
        }

        /// <summary>
        /// The hook is static, so one hook serves every MainWindow. The message goes to the first
        /// initialized, active window, and it is marked handled even when no window is active.
        /// </summary>
        private static IntPtr WndProcHook(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            switch (msg)
            {
                case 0x20E: // WM_MOUSEHWHEEL
                    foreach (var window in Application.Current.Windows.OfType<MainWindow>())
                    {
                        if (window.IsInitialized && window.IsActive)
                        {
                            window.OnMouseHWheel(wparam, lparam);
                            // Only one window receives each message.
                            break;
                        }
                    }
                    handled = true;
                    break;
            }

            return IntPtr.Zero;
        }

        private void OnMouseHWheel(IntPtr wparam, IntPtr lparam)
        {
            // The wheel delta is the high word of wparam.
            var delta = Win32Utility.HIWORD(wparam);
            var device = InputManager.Current.PrimaryMouseDevice;
            var timestamp = Environment.TickCount;
            var args = new MouseWheelEventArgs(device, timestamp, delta)
            {
                RoutedEvent = PreviewMouseHWheelEvent,
                Source = this
            };
            RaiseEvent(args);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            _hwndSource = PresentationSource.FromVisual(this) as HwndSource;

            if (_hwndSource != null)
            {
                // The hook and the placement both need the HWND, which exists only from this
                // point.
                _hwndSource.AddHook(WndProcHook);

                if (_placement.HasValue)
                {
                    // 저장된 윈도우 배치를 사용
                    var placement = _placement.Value;
                    Win32NativeMethods.SetWindowPlacement(_hwndSource.Handle, ref placement);
                }
                else
                {
                    // 기본값 사용
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // The primary screen size caps the default, so an 800x600 screen gives
                    // 800x576.
                    Width = Math.Min(_defaultSize.Width, SystemParameters.PrimaryScreenWidth);
                    Height = Math.Min(_defaultSize.Height, SystemParameters.PrimaryScreenHeight);
                }
            }

            base.OnSourceInitialized(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The close is cancelled whenever quitting has not finished. Only a Close that follows
            // a completed QuitCommand gets through.
            if (ViewModel.QuitCommand.Execution == null || ViewModel.QuitCommand.Execution.IsNotCompleted)
            {
                // Close 커맨드를 다시 호출하여 종료 작업을 수행한다.
                // Close 메서드가 만들어진 CloseCommandHandler에서 종료 비동기 작업의 완료 여부를 잰다.
                ApplicationCommands.Close.Execute(null, this);
                e.Cancel = true;

                base.OnClosing(e);
            }
            else
            {
                // 명시적으로 DataContext에 할당된 ViewModel을 Cleanup한다.
                (DataContext as GalaSoft.MvvmLight.ViewModelBase)?.Cleanup();
                // ViewModel returns null from here on, so nothing below reads it.
                DataContext = null;

                // 창 배치 정보를 저장
                WINDOWPLACEMENT placement;
                // Placement is saved only if the current one can be read. Store is skipped when no
                // data store service is registered.
                if (Win32NativeMethods.GetWindowPlacement(_hwndSource.Handle, out placement))
                {
                    _placement = placement;
                    (ServiceManager.GetInstance<IDataStoreService>())?.Store(this);
                }

                base.OnClosing(e);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Removes the hook added in OnSourceInitialized.
            _hwndSource?.RemoveHook(WndProcHook);
            base.OnClosed(e);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        string IBlob.Id => Signature;

        /// <summary>
        /// Without a placement, the memento carries a default-valued WINDOWPLACEMENT.
        /// </summary>
        IMemento IBlob.CreateMemento()
        {
            return new MainWindowMemento
            {
                Id = (this as IBlob).Id,
                Placement = _placement.GetValueOrDefault()
            };
        }

    }

}
