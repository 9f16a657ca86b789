/*
 * Toggles a window between its own layout and a borderless, topmost window covering the whole
 * virtual screen. F11 in the attached element flips IsFullscreen, and the property-changed
 * callback does the work. Entering full screen snapshots the window's state and bounds into a
 * WindowInfo, and leaving restores that snapshot. The window is either the attached element itself
 * or the Window containing it; if neither is found, the change does nothing.
 */
using System.Windows;
using System.Windows.Input;

namespace evrorio.corelib.behaviors
{
    public sealed class FullscreenBehavior : System.Windows.Interactivity.Behavior<UIElement>
    {
        #region Public Properties

        public bool IsFullscreen
        {
            get
            {
                return (bool)GetValue(IsFullscreenProperty);
            }
            set
            {
                SetValue(IsFullscreenProperty, value);
            }
        }


        public static readonly DependencyProperty IsFullscreenProperty =
            DependencyProperty.Register("IsFullscreen", typeof(bool), typeof(FullscreenBehavior),
                                        new PropertyMetadata(false, IsFullscreen_OnPropertyChanged));


        /// <summary>
        /// Dependency property callbacks are static, so this forwards to the instance, which reads
        /// the new value from IsFullscreen.
        /// </summary>
        private static void IsFullscreen_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FullscreenBehavior)?.IsFullscreen_OnPropertyChanged(e);
        }

        private void IsFullscreen_OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var w = AssociatedObject as Window;
            if (w == null && AssociatedObject != null)
            {
                // Lets the behavior sit on any element inside a window; an element not yet in a
                // window yields null.
                w = Window.GetWindow(AssociatedObject);
            }

            if (w == null)
            {
                return;
            }

            if (IsFullscreen)
            {
                // Taken on each entry, so leaving returns to the layout in place just before the
                // latest entry.
                _lastWindowInfo = new WindowInfo
                {
                    IsTopmost = w.Topmost,
                    State = w.WindowState,
                    Style = w.WindowStyle,
                    ResizeMode = w.ResizeMode,
                    Top = w.Top,
                    Left = w.Left,
                    Width = w.Width,
                    Height = w.Height
                };

                w.Topmost = true;
                // Forced to Normal before the bounds are written, so a maximized or minimized
                // window takes the explicit size set below.
                w.WindowState = WindowState.Normal;
                w.WindowStyle = WindowStyle.None;
                w.ResizeMode = ResizeMode.NoResize;
                // The virtual screen spans all monitors; for example, two 1920x1080 monitors side
                // by side give a width of 3840.
                w.Top = SystemParameters.VirtualScreenTop;
                w.Left = SystemParameters.VirtualScreenLeft;
                w.Width = SystemParameters.VirtualScreenWidth;
                w.Height = SystemParameters.VirtualScreenHeight;

            }
            else if (_lastWindowInfo != null)
            {
                // Restoring relies on a snapshot taken when full screen was entered; without one
                // there is nothing to restore.
                w.Topmost = _lastWindowInfo.IsTopmost;
                w.WindowState = _lastWindowInfo.State;
                w.WindowStyle = _lastWindowInfo.Style;
                w.ResizeMode = _lastWindowInfo.ResizeMode;
                w.Top = _lastWindowInfo.Top;
                w.Left = _lastWindowInfo.Left;
                w.Width = _lastWindowInfo.Width;
                w.Height = _lastWindowInfo.Height;
            }
        }

        #endregion

        #region Invoke Dispatching

        private void ToggleFullscreen()
        {
            // Goes through the dependency property so the change callback runs and a two-way
            // binding to IsFullscreen sees the change.
            IsFullscreen = !IsFullscreen;
        }

        /// <summary>
        /// Snapshot of the window properties that full screen overrides, kept until the next entry.
        /// </summary>
        private sealed class WindowInfo
        {
            public WindowStyle Style
            {
                get;
                set;
            }

            public WindowState State
            {
                get;
                set;
            }

            public ResizeMode ResizeMode
            {
                get;
                set;
            }

            public bool IsTopmost
            {
                get;
                set;
            }

            public double Top
            {
                get;
                set;
            }

            public double Left
            {
                get;
                set;
            }

            public double Width
            {
                get;
                set;
            }

            public double Height
            {
                get;
                set;
            }

        }
        
        #endregion

        private void AssociatedObject_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Preview events tunnel, so the attached element sees F11 before the focused element
            // inside it does.
            if (e.Key == Key.F11)
            {
                ToggleFullscreen();
            }
        }

        #region Lifecycle

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.PreviewKeyDown += AssociatedObject_OnPreviewKeyDown;
        }


        protected override void OnDetaching()
        {
            // Unsubscribed before base detaching, while AssociatedObject is still set.
            AssociatedObject.PreviewKeyDown -= AssociatedObject_OnPreviewKeyDown;
            base.OnDetaching();
        }

        #endregion

        #region Local members

        private WindowInfo _lastWindowInfo;

        #endregion

    }
}
