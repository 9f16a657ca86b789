/*
 * Keeps a slider-style tick value and a Zoombox zoom level in step on a logarithmic scale.
 * Assigning Zoombox sets up a one-way binding from the Zoombox's Zoom into this control's Zoom.
 * Each Zoom change is mapped into ZoomTick while _disableSyncZoom is raised, so that update is not
 * sent back. A ZoomTick change that comes from elsewhere, such as the template's slider, is mapped
 * back into a zoom level and passed to Zoombox.ZoomTo. The command properties are only stored
 * here, for the template to bind to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace evrorio.ui.controls
{
    /// <summary>
    /// A Zoombox with slider.
    /// </summary>
    public sealed class ZoomboxSlider : Control
    {
        /// <summary>
        /// Raised only while Zoom_OnPropertyChanged writes ZoomTick. It stops that write from
        /// coming back through ZoomTick_OnPropertyChanged as a ZoomTo call, which would in turn
        /// change Zoom again.
        /// </summary>
        private Boolean _disableSyncZoom;

        #region Constructors

        static ZoomboxSlider()
        {
            // Makes the theme style keyed by this type supply the control's template, instead of
            // the base Control style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (ZoomboxSlider),
                new FrameworkPropertyMetadata(typeof (ZoomboxSlider)));
        }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty ZoomTickProperty = DependencyProperty.Register(
            "ZoomTick", typeof(Double), typeof(ZoomboxSlider),
            new FrameworkPropertyMetadata(50d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, ZoomTick_OnPropertyChanged));

        public Double ZoomTick
        {
            get { return (Double)GetValue(ZoomTickProperty); }
            set { SetValue(ZoomTickProperty, value); }
        }

        private static void ZoomTick_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomboxSlider) d).ZoomTick_OnPropertyChanged(e);
        }

        private void ZoomTick_OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The DependencyProperty system already skips equal values. This check also returns
            // when the boxed old and new values compare equal.
            if (e.OldValue.Equals(e.NewValue))
            {
                return;
            }

            // The tick was just derived from Zoom, so the Zoombox is already at this level.
            if (_disableSyncZoom)
            {
                return;
            }

            // The mapped value is scaled by 0.01 before ZoomTo. With tick range 0..100, MinZoom 1
            // and MaxZoom 1000, a tick of 50 maps to 10^1.5 ≈ 31.62, so ZoomTo receives about
            // 0.316.
            Zoombox.ZoomTo(ConvertTickToZoom() * 0.01);
        }

        /// <summary>
        /// Maps the tick linearly onto log10 of the Zoombox's zoom range and raises 10 to the
        /// result, so equal slider steps multiply the zoom by equal factors.
        /// </summary>
        private Double ConvertTickToZoom()
        {
            var zoombox = Zoombox;

            var minL = Math.Log10(zoombox.MinZoom);
            var maxL = Math.Log10(zoombox.MaxZoom);

            // Keeps the log range at least 0.01 wide and never inverted when MaxZoom is not above
            // MinZoom.
            if (maxL <= minL)
            {
                maxL = minL + 0.01;
            }

            // Fraction of the way along the tick range, times the log span, plus the log minimum.
            // Equal MinZoomTick and MaxZoomTick divide by zero here.
            var x = (ZoomTick - MinZoomTick) / (MaxZoomTick - MinZoomTick) * (maxL - minL) + minL;
            return Math.Pow(10, x);
        }

        public static readonly DependencyProperty MinZoomTickProperty = DependencyProperty.Register(
            "MinZoomTick", typeof(Double), typeof(ZoomboxSlider),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal));

        public Double MinZoomTick
        {
            get { return (Double) GetValue(MinZoomTickProperty); }
            set { SetValue(MinZoomTickProperty, value); }
        }

        public static readonly DependencyProperty MaxZoomTickProperty = DependencyProperty.Register(
            "MaxZoomTick", typeof(Double), typeof(ZoomboxSlider),
            new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal));

        public Double MaxZoomTick
        {
            get { return (Double) GetValue(MaxZoomTickProperty); }
            set { SetValue(MaxZoomTickProperty, value); }
        }

        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            "Zoom", typeof(Double), typeof(ZoomboxSlider),
            new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, Zoom_OnPropertyChanged));

        public Double Zoom
        {
            get { return (Double) GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        private static void Zoom_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomboxSlider) d).Zoom_OnPropertyChanged(e);
        }

        private void Zoom_OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // ConvertZoomToTick reads MinZoom and MaxZoom from the Zoombox, so it cannot run
            // without one.
            if (e.OldValue.Equals(e.NewValue) || Zoombox == null)
            {
                return;
            }
            
            // The flag must be cleared again afterwards, or later slider moves would never reach
            // the Zoombox.
            _disableSyncZoom = true;
            ZoomTick = ConvertZoomToTick();
            _disableSyncZoom = false;
        }

        /// <summary>
        /// Inverse of ConvertTickToZoom, working on the bound Zoom. With MinZoom 1, MaxZoom 1000,
        /// Zoom 100 and ticks 0..100, it gives (2 − 0) / 3 × 100 ≈ 66.67.
        /// </summary>
        private Double ConvertZoomToTick()
        {
            var zoombox = Zoombox;

            var minL = Math.Log10(zoombox.MinZoom);
            var maxL = Math.Log10(zoombox.MaxZoom);
            var zoomL = Math.Log10(Zoom);

            // Without this widening, equal MinZoom and MaxZoom would make the division below zero
            // over zero.
            if (maxL <= minL)
            {
                maxL = minL + 0.01;
            }

            return (zoomL - minL) / (maxL - minL) *  (MaxZoomTick - MinZoomTick) + MinZoomTick;
        }

        public static readonly DependencyProperty ZoomboxProperty = DependencyProperty.Register(
            "Zoombox", typeof(Zoombox), typeof(ZoomboxSlider),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, Zoombox_OnPropertyChanged));

        public Zoombox Zoombox
        {
            get { return (Zoombox) GetValue(ZoomboxProperty); }
            set { SetValue(ZoomboxProperty, value); }
        }

        private static void Zoombox_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomboxSlider) d).SetupBindingToZoombox((Zoombox) e.OldValue, (Zoombox) e.NewValue);
        }

        /// <summary>
        /// Clears the old binding first, so a replaced or removed Zoombox stops feeding Zoom.
        /// One-way mode means this control never writes Zoom back to the Zoombox; the slider
        /// reaches it only through ZoomTo.
        /// </summary>
        private void SetupBindingToZoombox(Zoombox oldZoombox, Zoombox newZoombox)
        {
            if (oldZoombox != null)
            {
                BindingOperations.ClearBinding(this, ZoomProperty);
            }

            if (newZoombox == null)
            {
                return;
            }

            BindingOperations.SetBinding(this, ZoomProperty, new Binding("Zoom")
            {
                Source = newZoombox,
                Mode = BindingMode.OneWay
            });
        }

        /// <summary>
        /// Passing null as the callback selects the callback overload, so the property defaults to
        /// null with no change handler. This class reads none of the command properties.
        /// </summary>
        public static readonly DependencyProperty ZoomInCommandProperty = DependencyProperty.Register(
            "ZoomInCommand", typeof(ICommand), typeof(ZoomboxSlider),
            new FrameworkPropertyMetadata(default(PropertyChangedCallback)));

        public ICommand ZoomInCommand
        {
            get { return (ICommand) GetValue(ZoomInCommandProperty); }
            set { SetValue(ZoomInCommandProperty, value); }
        }

        public static readonly DependencyProperty ZoomOutCommandProperty = DependencyProperty.Register(
            "ZoomOutCommand", typeof(ICommand), typeof(ZoomboxSlider),
            new FrameworkPropertyMetadata(default(PropertyChangedCallback)));

        public ICommand ZoomOutCommand
        {
            get { return (ICommand) GetValue(ZoomOutCommandProperty); }
            set { SetValue(ZoomOutCommandProperty, value); }
        }

        public static readonly DependencyProperty ActualCommandProperty = DependencyProperty.Register(
            "ActualCommand", typeof(ICommand), typeof(ZoomboxSlider),
            new FrameworkPropertyMetadata(default(PropertyChangedCallback)));

        public ICommand ActualCommand
        {
            get { return (ICommand) GetValue(ActualCommandProperty); }
            set { SetValue(ActualCommandProperty, value); }
        }

        public static readonly DependencyProperty FitToWidthCommandProperty = DependencyProperty.Register(
            "FitToWidthCommand", typeof(ICommand), typeof(ZoomboxSlider),
            new FrameworkPropertyMetadata(default(PropertyChangedCallback)));

        public ICommand FitToWidthCommand
        {
            get { return (ICommand) GetValue(FitToWidthCommandProperty); }
            set { SetValue(FitToWidthCommandProperty, value); }
        }

        public static readonly DependencyProperty FitToHeightCommandProperty = DependencyProperty.Register(
            "FitToHeightCommand", typeof(ICommand), typeof(ZoomboxSlider),
            new FrameworkPropertyMetadata(default(PropertyChangedCallback)));

        public ICommand FitToHeightCommand
        {
            get { return (ICommand) GetValue(FitToHeightCommandProperty); }
            set { SetValue(FitToHeightCommandProperty, value); }
        }

        public static readonly DependencyProperty FitCommandProperty = DependencyProperty.Register(
            "FitCommand", typeof(ICommand), typeof(ZoomboxSlider),
            new FrameworkPropertyMetadata(default(PropertyChangedCallback)));

        public ICommand FitCommand
        {
            get { return (ICommand) GetValue(FitCommandProperty); }
            set { SetValue(FitCommandProperty, value); }
        }

        #endregion
    }
}
