/*
 * Dims an attached element once the mouse has stayed away for a delay, and brings it back to full
 * opacity when the mouse enters. The behavior's own Opacity property is what gets animated. Its
 * change callback copies each value onto the element. A DispatcherTimer adds its interval to a
 * counter that mouse leave resets, and it starts the fade once the counter reaches AwayDelay.
 * Attaching starts the element faded with no animation; detaching stops the timer and unhooks the
 * mouse handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Interactivity;

namespace evrorio.ui.controls.behaviors
{
    public sealed class FadeAwayBehavior : Behavior<UIElement>
    {
        private const Double DEFAULT_FADE_AWAY_OPACITY = 0.25;
        private const Double DEFAULT_FADE_AWAY_DURATION = 2000; // milliseconds
        private const Double DEFAULT_FADE_AWAY_DELAY = 3000; // milliseconds
        private const Double DEFAULT_FADE_IN_DURATION = 450; // milliseconds

        /// <summary>
        /// Starts true so the SetControlVisualActive(false, false) call in OnAttached passes the
        /// change check and applies AwayOpacity.
        /// </summary>
        private Boolean _isVisualActive = true;
        private Boolean _isMouseOver;
        /// <summary>
        /// Approximate milliseconds since the last reset. It grows by TIMER_INTERVAL per tick even
        /// while the mouse is over the element; mouse leave sets it back to zero.
        /// </summary>
        private Double _timeSinceMouseLeave;

        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register(
            "Opacity", typeof (Double), typeof (FadeAwayBehavior),
            new FrameworkPropertyMetadata(1.0d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, Opacity_OnPropertyChanged));

        /// <summary>
        /// Setting true fades over AwayDuration, and false restores over InDuration. The counter
        /// reset means a restored element stays bright for at least AwayDelay before the timer can
        /// dim it again.
        /// </summary>
        public Boolean FadeAway
        {
            get { return !_isVisualActive; }
            set
            {
                _timeSinceMouseLeave = 0;
                SetControlVisualActive(!value, true);
            }
        }

        public Double Opacity
        {
            get { return (Double) GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        /// <summary>
        /// AssociatedObject is null before attachment, so a value set then is only stored.
        /// </summary>
        private static void Opacity_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (FadeAwayBehavior) d;
            if (behavior.AssociatedObject != null)
            {
                behavior.AssociatedObject.Opacity = behavior.Opacity;
            }
        }

        public static readonly DependencyProperty AwayOpacityProperty = DependencyProperty.Register(
            "AwayOpacity", typeof (Double), typeof (FadeAwayBehavior),
            new FrameworkPropertyMetadata(DEFAULT_FADE_AWAY_OPACITY));

        public Double AwayOpacity
        {
            get { return (Double) GetValue(AwayOpacityProperty); }
            set { SetValue(AwayOpacityProperty, value); }
        }

        public static readonly DependencyProperty AwayDurationProperty = DependencyProperty.Register(
            "AwayDuration", typeof (Double), typeof (FadeAwayBehavior),
            new FrameworkPropertyMetadata(DEFAULT_FADE_AWAY_DURATION));

        public Double AwayDuration
        {
            get { return (Double) GetValue(AwayDurationProperty); }
            set { SetValue(AwayDurationProperty, value); }
        }

        public static readonly DependencyProperty AwayDelayProperty = DependencyProperty.Register(
            "AwayDelay", typeof (Double), typeof (FadeAwayBehavior),
            new FrameworkPropertyMetadata(DEFAULT_FADE_AWAY_DELAY));

        public Double AwayDelay
        {
            get { return (Double) GetValue(AwayDelayProperty); }
            set { SetValue(AwayDelayProperty, value); }
        }

        public static readonly DependencyProperty InDurationProperty = DependencyProperty.Register(
            "InDuration", typeof (Double), typeof (FadeAwayBehavior),
            new FrameworkPropertyMetadata(DEFAULT_FADE_IN_DURATION));

        public Double InDuration
        {
            get { return (Double) GetValue(InDurationProperty); }
            set { SetValue(InDurationProperty, value); }
        }

        /// <summary>
        /// Does nothing when the state is unchanged, so repeated calls, such as from every tick, do
        /// not restart a running animation.
        /// </summary>
        private void SetControlVisualActive(Boolean isOn, Boolean animate)
        {
            if (_isVisualActive != isOn)
            {
                _isVisualActive = isOn;
                if (!animate)
                {
                    Opacity = _isVisualActive ? 1.0 : AwayOpacity;
                    return;
                }
                // With no From value, the animation starts from the current opacity. With the
                // defaults, it fades to 0.25 over 2000 ms and returns to 1.0 over 450 ms.
                var animation = new DoubleAnimation(_isVisualActive ? 1.0 : AwayOpacity,
                    _isVisualActive
                        ? TimeSpan.FromMilliseconds(InDuration)
                        : TimeSpan.FromMilliseconds(AwayDuration));
                // SnapshotAndReplace continues from the value of any running animation, so
                // reversing mid-fade does not jump.
                BeginAnimation(OpacityProperty, animation, HandoffBehavior.SnapshotAndReplace);
            }
        }

        private void AssociatedObject_OnMouseEnter(Object sender, MouseEventArgs e)
        {
            _isMouseOver = true;
            SetControlVisualActive(true, true);
        }

        /// <summary>
        /// Leaving only restarts the delay count; the fade itself waits for the timer.
        /// </summary>
        private void AssociatedObject_OnMouseLeave(Object sender, MouseEventArgs e)
        {
            _isMouseOver = false;
            _timeSinceMouseLeave = 0;
        }

        #region Timer

        private void SetupTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Tick += Timer_OnTick;
            _timer.Interval = TimeSpan.FromMilliseconds(TIMER_INTERVAL);
            _timer.Start();
        }

        private void CleanupTimer()
        {
            _timer.Tick -= Timer_OnTick;
            _timer.Stop();
        }

        /// <summary>
        /// The same constant sets the tick interval and the counter step, so the counter tracks
        /// elapsed milliseconds.
        /// </summary>
        private const Int32 TIMER_INTERVAL = 500; // milliseconds

        private DispatcherTimer _timer;

        /// <summary>
        /// With AwayDelay 3000, the fade starts on the sixth tick after leave. Because the first
        /// tick can come anywhere in the first interval, that is between 2500 and 3000 ms of real
        /// time.
        /// </summary>
        private void Timer_OnTick(Object sender, EventArgs e)
        {
            _timeSinceMouseLeave += TIMER_INTERVAL;

            if (!_isMouseOver && _isVisualActive && _timeSinceMouseLeave >= AwayDelay)
            {
                SetControlVisualActive(false, true);
            }
        }

        #endregion

        #region Overriden Methods

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseEnter += AssociatedObject_OnMouseEnter;
            AssociatedObject.MouseLeave += AssociatedObject_OnMouseLeave;

            // Starts faded at once, before the timer exists; without animate the value is written
            // directly.
            SetControlVisualActive(false, false);
            SetupTimer();
        }

        protected override void OnDetaching()
        {
            // Stops ticks before unhooking, so no fade runs against an element that is being
            // detached.
            CleanupTimer();

            AssociatedObject.MouseEnter -= AssociatedObject_OnMouseEnter;
            AssociatedObject.MouseLeave -= AssociatedObject_OnMouseLeave;

            base.OnDetaching();
        }

        #endregion
    }
}
