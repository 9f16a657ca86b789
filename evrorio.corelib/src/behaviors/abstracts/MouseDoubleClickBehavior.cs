/*
 * Detects a double click on a FrameworkElement from two left-button releases within
 * DetectionInterval milliseconds, and calls OnDetect for subclasses. The first release arms a flag
 * and starts a DispatcherTimer. A second release before the tick fires OnDetect, while the tick
 * disarms the flag.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace evrorio.corelib.behaviors.abstracts
{
    public abstract class MouseDoubleClickBehavior : System.Windows.Interactivity.Behavior<FrameworkElement>
    {
        #region Public Properties

        /// <summary>
        /// Defaults to 200 ms. The timer is created lazily, so the callback only updates a timer
        /// that already exists.
        /// </summary>
        public static readonly DependencyProperty DetectionIntervalProperty =
    DependencyProperty.Register("DetectionInterval", typeof(int), typeof(MouseDoubleClickBehavior),
                                new FrameworkPropertyMetadata(200, DetectionInterval_OnPropertyChanged));

        public int DetectionInterval
        {
            get { return (int)GetValue(DetectionIntervalProperty); }
            set { SetValue(DetectionIntervalProperty, value); }
        }

        private static void DetectionInterval_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (MouseDoubleClickBehavior)d;
            if (obj._timer != null)
            {
                obj._timer.Interval = TimeSpan.FromMilliseconds(obj.DetectionInterval);
            }
        }

        #endregion

        #region Lifecycle

        private void OnTick(object sender, EventArgs e)
        {
            _isDetectionStarted = false;
            _timer.Stop();
        }

        private void AssociatedObject_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDetectionStarted)
            {
                // Disarming here means a third release starts a new detection instead of firing
                // again; for example, releases at 0, 150 and 180 ms give one detection.
                _isDetectionStarted = false;

                _timer.Stop();

                OnDetect();
            }
            else
            {
                _isDetectionStarted = true;

                if (_timer == null)
                {
                    // Ticks on the UI thread at input priority, so the flag and timer need no
                    // locking.
                    _timer = new DispatcherTimer(DispatcherPriority.Input);
                    _timer.Interval = TimeSpan.FromMilliseconds(DetectionInterval);
                    _timer.Tick += OnTick;
                }

                // Timing runs from the first release: with the default 200 ms, a second release at
                // 250 ms finds the flag already cleared by the tick and starts over.
                _timer.Start();
            }
        }

        protected abstract void OnDetect();

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonUp += AssociatedObject_OnMouseLeftButtonUp;
        }


        protected override void OnDetaching()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= OnTick;
            }

            AssociatedObject.MouseLeftButtonUp -= AssociatedObject_OnMouseLeftButtonUp;

            base.OnDetaching();
        }

        #endregion

        #region Local members

        private DispatcherTimer _timer;
        private bool _isDetectionStarted;

        #endregion

    }
}
