/*
 * Zooms and pans one templated content element by putting a translate-then-scale render transform
 * on it, and reports the result to a hosting ScrollViewer through IScrollInfo. Zoom is a read-only
 * percentage property, and OffsetX and OffsetY are read-only properties in unscaled content units;
 * coercion callbacks clamp all of them. Each layout pass measures the content at unlimited size to
 * get the extent. It then calls RecalculateViewport, which applies the current ZoomMode, and
 * UpdateContentViewportSize, which converts the viewport into content units and refreshes the
 * translation. Zoom and offset change callbacks update the transform and the capability flags and
 * invalidate the scroll owner, which sets offsets back through the scaled IScrollInfo members.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace evrorio.ui.controls
{
	/// <summary>
	/// The template must supply an element with this name; OnApplyTemplate throws if it is absent.
	/// </summary>
	[TemplatePart(Name = "PART_Content", Type = typeof(FrameworkElement))]
	public sealed class Zoombox : ContentControl, IScrollInfo
	{
		/// <summary>
		/// Lowest value MinZoom can be coerced to, in the same percent units as Zoom, so ZoomFactor
		/// never reaches zero and the divisions by it stay finite.
		/// </summary>
		public const double MIN_ZOOM = 0.0000001;

		/// <summary>
		/// Set in OnApplyTemplate, so it is null before the template is applied; ZoomIn(),
		/// ZoomOut() and MakeVisible dereference it without a check.
		/// </summary>
		private FrameworkElement PART_Content;

		/// <summary>
		/// Shared by the constructor and OnApplyTemplate: the same group instance becomes the
		/// content's RenderTransform, so later edits to its children show at once.
		/// </summary>
		private readonly TransformGroup _transformGroup;
		/// <summary>
		/// Natural size of the content in its own unscaled units, taken from measuring with
		/// infinite space.
		/// </summary>
		private Size _extentSize = Size.Empty;
		/// <summary>
		/// Size of the control itself in screen units, as handed to UpdateViewportSize by measure
		/// and arrange.
		/// </summary>
		private Size _viewportSize = Size.Empty;
		private readonly ScaleTransform _scaleTransform;
		private readonly TranslateTransform _translateTransform;
		/// <summary>
		/// Viewport expressed in content units (viewport divided by ZoomFactor); at zoom 2 a
		/// 400-wide viewport covers 200 content units.
		/// </summary>
		private double _contentViewportWidth;
		private double _contentViewportHeight;
		/// <summary>
		/// Content viewport capped at the extent, so the offset coercion upper bound extent minus
		/// this value never goes negative when the content is smaller than the view.
		/// </summary>
		private double _constrainedContentViewportWidth;
		private double _constrainedContentViewportHeight;
		/// <summary>
		/// Set while the scroll owner is writing an offset, so the offset change callbacks skip
		/// InvalidateScrollInfo and SetHorizontalOffset or SetVerticalOffset ignore re-entrant
		/// calls.
		/// </summary>
		private bool _disableSyncScroll;

		private static readonly DependencyPropertyKey CanHorizontallyPanPropertyKey;
		private static readonly DependencyPropertyKey CanVerticallyPanPropertyKey;
		private static readonly DependencyPropertyKey CanPanningPropertyKey;
		private static readonly DependencyPropertyKey CanZoomInPropertyKey;
		private static readonly DependencyPropertyKey CanZoomOutPropertyKey;
		private static readonly DependencyPropertyKey CanZoomingPropertyKey;
		private static readonly DependencyPropertyKey ZoomModePropertyKey;
		private static readonly DependencyPropertyKey OffsetXPropertyKey;
		private static readonly DependencyPropertyKey OffsetYPropertyKey;

		/// <summary>
		/// Registers all dependency properties once per type; the defaults make a fresh control
		/// start at 100 percent in Actual mode with zooming allowed and panning not.
		/// </summary>
		static Zoombox()
		{
			CanHorizontallyPanPropertyKey = DependencyProperty.RegisterAttachedReadOnly("CanHorizontallyPan",
																						 typeof(bool),
																						 typeof(Zoombox),
																						 new FrameworkPropertyMetadata(false));

			CanVerticallyPanPropertyKey = DependencyProperty.RegisterAttachedReadOnly("CanVerticallyPan",
																					   typeof(bool),
																					   typeof(Zoombox),
																					   new FrameworkPropertyMetadata(
																						   false));

			CanPanningPropertyKey = DependencyProperty.RegisterAttachedReadOnly("CanPanning",
																				 typeof(bool),
																				 typeof(Zoombox),
																				 new FrameworkPropertyMetadata(false));

			CanZoomInPropertyKey = DependencyProperty.RegisterAttachedReadOnly("CanZoomIn",
																				typeof(bool),
																				typeof(Zoombox),
																				new FrameworkPropertyMetadata(true));

			CanZoomOutPropertyKey = DependencyProperty.RegisterAttachedReadOnly("CanZoomOut",
																				 typeof(bool),
																				 typeof(Zoombox),
																				 new FrameworkPropertyMetadata(true));

			CanZoomingPropertyKey = DependencyProperty.RegisterAttachedReadOnly("CanZooming",
																				 typeof(bool),
																				 typeof(Zoombox),
																				 new FrameworkPropertyMetadata(true));

			ZoomModePropertyKey = DependencyProperty.RegisterAttachedReadOnly("ZoomMode",
																			   typeof(ZoomboxZoomMode),
																			   typeof(Zoombox),
																			   new FrameworkPropertyMetadata(
																				   ZoomboxZoomMode.Actual));

			// Offsets are in unscaled content units; the change callback moves the translation and
			// the coercion clamps to the pannable range.
			OffsetXPropertyKey = DependencyProperty.RegisterReadOnly("OffsetX",
																	  typeof(double),
																	  typeof(Zoombox),
																	  new FrameworkPropertyMetadata(0.0,
																									 FrameworkPropertyMetadataOptions
																										 .AffectsRender | FrameworkPropertyMetadataOptions
																										 .Journal,
																									 OffsetX_OnPropertyChanged,
																									 OffsetX_OnCoerceValue));

			OffsetYPropertyKey = DependencyProperty.RegisterReadOnly("OffsetY",
																	  typeof(double),
																	  typeof(Zoombox),
																	  new FrameworkPropertyMetadata(0.0,
																									 FrameworkPropertyMetadataOptions
																										 .AffectsRender | FrameworkPropertyMetadataOptions
																										 .Journal,
																									 OffsetY_OnPropertyChanged,
																									 OffsetY_OnCoerceValue));

			// MinZoom and MaxZoom use the same percent units as Zoom; the validate callback makes
			// WPF reject zero or negative values with an exception before coercion runs.
			MinZoomProperty = DependencyProperty.Register("MinZoom",
														   typeof(double),
														   typeof(Zoombox),
														   new FrameworkPropertyMetadata(1.0,
																						  FrameworkPropertyMetadataOptions
																							  .AffectsRender | FrameworkPropertyMetadataOptions
																							  .Journal, null, MinZoom_OnCoerceValue),
														   ValidateValueIsPositiveNonZero);

			MaxZoomProperty = DependencyProperty.Register("MaxZoom",
														   typeof(double),
														   typeof(Zoombox),
														   new FrameworkPropertyMetadata(1000.0,
																						  FrameworkPropertyMetadataOptions
																							  .AffectsRender | FrameworkPropertyMetadataOptions
																							  .Journal, null, MaxZoom_OnCoerceValue),
														   ValidateValueIsPositiveNonZero);

			// Zoom is a percentage, so the default 100 means ZoomFactor 1.0; writes go through
			// ZoomFactor or ZoomAboutPoint and are clamped between MinZoom and MaxZoom.
			ZoomPropertyKey = DependencyProperty.RegisterReadOnly("Zoom",
																   typeof(double),
																   typeof(Zoombox),
																   new FrameworkPropertyMetadata(100.0,
																								  FrameworkPropertyMetadataOptions
																									  .AffectsRender | FrameworkPropertyMetadataOptions
																									  .Journal, Zoom_OnPropertyChanged,
																								  Zoom_OnCoerceValue));

			// Step used by ZoomIn and ZoomOut, also in percent: the default 10 adds or subtracts
			// 0.1 from ZoomFactor, so 1.0 becomes 1.1.
			ZoomAmountProperty = DependencyProperty.Register("ZoomAmount",
															  typeof(double),
															  typeof(Zoombox),
															  new FrameworkPropertyMetadata(10.0,
																							 FrameworkPropertyMetadataOptions
																								 .AffectsRender | FrameworkPropertyMetadataOptions
																								 .Journal),
															  ValidateValueIsPositiveNonZero);

			IsMouseWheelScrollingEnabledProperty = DependencyProperty.Register("IsMouseWheelScrollingEnabled",
																				typeof(bool),
																				typeof(Zoombox),
																				new FrameworkPropertyMetadata(false));

			// Lets the default style for this control be looked up by its own type rather than
			// ContentControl's.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Zoombox), new FrameworkPropertyMetadata(typeof(Zoombox)));
		}

		/// <summary>
		/// Focusable lets the control take keyboard focus.
		/// </summary>
		public Zoombox()
		{
			Focusable = true;

			// Translation comes before scale in the group, so the translate values are in content
			// units and get scaled afterwards; this is why OffsetX is negated directly and the
			// IScrollInfo members multiply by ZoomFactor.
			_transformGroup = new TransformGroup
				{
					Children = new TransformCollection
						{
							(_translateTransform = new TranslateTransform()),
							(_scaleTransform = new ScaleTransform(ZoomFactor, ZoomFactor)),
						}
				};
		}

		#region Public properties

		public FrameworkElement PartContent
		{
			get { return PART_Content; }
		}

		/// <summary>
		/// Converts between the percent-based Zoom and a plain multiplier: Zoom 250 gives 2.5, and
		/// setting 0.5 stores 50.
		/// </summary>
		public double ZoomFactor
		{
			get { return Zoom * 0.01; }
			private set { Zoom = value * 100.0; }
		}

		public double ZoomAmountFactor
		{
			get { return ZoomAmount * 0.01; }
			private set { ZoomAmount = value * 100.0; }
		}

		/// <summary>
		/// Shared validate callback: zero and negatives fail, so a ZoomAmount or MinZoom of 0 can
		/// never be stored.
		/// </summary>
		private static bool ValidateValueIsPositiveNonZero(object value)
		{
			return ((double)value) > 0.0f;
		}

		#endregion

		#region DependencyProperty CanHorizontallyPan

		public bool CanHorizontallyPan
		{
			get { return (bool)GetValue(CanHorizontallyPanPropertyKey.DependencyProperty); }
		}

		#endregion

		#region DependencyProperty CanVerticallyPan

		public bool CanVerticallyPan
		{
			get { return (bool)GetValue(CanVerticallyPanPropertyKey.DependencyProperty); }
		}

		#endregion

		#region DependencyProperty CanPanning

		public bool CanPanning
		{
			get { return (bool)GetValue(CanPanningPropertyKey.DependencyProperty); }
		}

		#endregion

		#region DependencyProperty CanZoomIn

		public bool CanZoomIn
		{
			get { return (bool)GetValue(CanZoomInPropertyKey.DependencyProperty); }
		}

		#endregion

		#region DependencyProperty CanZoomOut

		public bool CanZoomOut
		{
			get { return (bool)GetValue(CanZoomOutPropertyKey.DependencyProperty); }
		}

		#endregion

		#region DependencyProperty CanZooming

		public bool CanZooming
		{
			get { return (bool)GetValue(CanZoomingPropertyKey.DependencyProperty); }
		}

		#endregion

		#region DependencyProperty ZoomMode

		public ZoomboxZoomMode ZoomMode
		{
			get { return (ZoomboxZoomMode)GetValue(ZoomModePropertyKey.DependencyProperty); }
			private set { SetValue(ZoomModePropertyKey, value); }
		}

		#endregion

		#region DependencyProperty OffsetX

		/// <summary>
		/// Left edge of the visible area in content units; only this class can set it.
		/// </summary>
		public double OffsetX
		{
			get { return (double)GetValue(OffsetXPropertyKey.DependencyProperty); }
			private set { SetValue(OffsetXPropertyKey, value); }
		}

		private static void OffsetX_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Zoombox)d).OffsetX_OnPropertyChanged();
		}

		private static object OffsetX_OnCoerceValue(DependencyObject d, object basevalue)
		{
			return ((Zoombox)d).OffsetX_OnCoerceValue((double)basevalue);
		}

		/// <summary>
		/// Moves the content to the new offset; the scroll owner is told only when it did not
		/// itself cause the change.
		/// </summary>
		private void OffsetX_OnPropertyChanged()
		{
			UpdateTranslationX();

			if (!_disableSyncScroll)
				ScrollOwner?.InvalidateScrollInfo();
		}

		/// <summary>
		/// Clamps to [0, extent - constrained viewport]: extent 1000 and content viewport 200 allow
		/// 0 to 800, and a request of 900 becomes 800.
		/// </summary>
		private object OffsetX_OnCoerceValue(double basevalue)
		{
			const double min = 0.0;
			double max = Math.Max(0.0, _extentSize.Width - _constrainedContentViewportWidth);
			return Math.Min(Math.Max(basevalue, min), max);
		}

		#endregion

		#region DependencyProperty OffsetY

		public double OffsetY
		{
			get { return (double)GetValue(OffsetYPropertyKey.DependencyProperty); }
			private set { SetValue(OffsetYPropertyKey, value); }
		}

		private static void OffsetY_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Zoombox)d).OffsetY_OnPropertyChanged();
		}

		private static object OffsetY_OnCoerceValue(DependencyObject d, object basevalue)
		{
			return ((Zoombox)d).OffsetY_OnCoerceValue((double)basevalue);
		}

		private void OffsetY_OnPropertyChanged()
		{
			UpdateTranslationY();

			if (!_disableSyncScroll)
				ScrollOwner?.InvalidateScrollInfo();
		}

		/// <summary>
		/// Same clamp as OffsetX, along the vertical axis.
		/// </summary>
		private object OffsetY_OnCoerceValue(double basevalue)
		{
			const double min = 0.0;
			double max = Math.Max(0.0, _extentSize.Height - _constrainedContentViewportHeight);
			return Math.Min(Math.Max(basevalue, min), max);
		}

		#endregion

		#region DependencyProperty MinZoom

		public static readonly DependencyProperty MinZoomProperty;

		public double MinZoom
		{
			get { return (double)GetValue(MinZoomProperty); }
			set { SetValue(MinZoomProperty, value); }
		}

		/// <summary>
		/// Keeps MinZoom at or above MIN_ZOOM whatever the caller sets.
		/// </summary>
		private static object MinZoom_OnCoerceValue(DependencyObject d, object basevalue)
		{
			return Math.Max((double)basevalue, MIN_ZOOM);
		}

		#endregion

		#region DependencyProperty MaxZoom

		public static readonly DependencyProperty MaxZoomProperty;

		public double MaxZoom
		{
			get { return (double)GetValue(MaxZoomProperty); }
			set { SetValue(MaxZoomProperty, value); }
		}

		private static object MaxZoom_OnCoerceValue(DependencyObject d, object basevalue)
		{
			return ((Zoombox)d).MaxZoom_OnCoerceValue((double)basevalue);
		}

		/// <summary>
		/// Forces MaxZoom at least one percent above the current MinZoom, so the zoom range is
		/// never empty.
		/// </summary>
		private object MaxZoom_OnCoerceValue(double basevalue)
		{
			return Math.Max(basevalue, MinZoom + 1.0);
		}

		#endregion

		#region DependencyProperty Zoom

		private static readonly DependencyPropertyKey ZoomPropertyKey;

		public double Zoom
		{
			get { return (double)GetValue(ZoomPropertyKey.DependencyProperty); }
			private set { SetValue(ZoomPropertyKey, value); }
		}

		private static void Zoom_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Zoombox)d).Zoom_OnPropertyChanged(e);
		}

		private static object Zoom_OnCoerceValue(DependencyObject d, object basevalue)
		{
			return ((Zoombox)d).Zoom_OnCoerceValue((double)basevalue);
		}

		/// <summary>
		/// Runs after every effective Zoom change, including those made by RecalculateViewport for
		/// the fit modes; setting ZoomFactor to the same value there raises no second change, which
		/// ends the re-entry.
		/// </summary>
		private void Zoom_OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			_scaleTransform.ScaleX = ZoomFactor;
			_scaleTransform.ScaleY = ZoomFactor;

			// The zoom-in and zoom-out flags compare against the bounds in percent; at the bound
			// itself the matching flag turns false.
			bool zoomIn = Zoom < MaxZoom;
			if (zoomIn != CanZoomIn)
				SetValue(CanZoomInPropertyKey, zoomIn);

			bool zoomOut = Zoom > MinZoom;
			if (zoomOut != CanZoomOut)
				SetValue(CanZoomOutPropertyKey, zoomOut);

			bool zooming = zoomIn || zoomOut;
			if (zooming != CanZooming)
				SetValue(CanZoomingPropertyKey, zooming);

			// Pan flags must be recomputed before the content viewport and translation, because
			// UpdateTranslationX/Y choose between offset and centering from those flags.
			RecalculateViewport();
			UpdateContentViewportSize();

			ScrollOwner?.InvalidateScrollInfo();
		}

		/// <summary>
		/// Clamps into [MinZoom, MaxZoom]; with the defaults a request of 2000 percent becomes
		/// 1000.
		/// </summary>
		private object Zoom_OnCoerceValue(double basevalue)
		{
			if (basevalue < 0)
				Debugger.Break();
			return Math.Min(Math.Max(basevalue, MinZoom), MaxZoom);
		}

		#endregion

		#region DependencyProperty ZoomAmount

		public static readonly DependencyProperty ZoomAmountProperty;

		public double ZoomAmount
		{
			get { return (double)GetValue(ZoomAmountProperty); }
			set { SetValue(ZoomAmountProperty, value); }
		}

		#endregion

		#region DependencyProperty IsMouseWheelScrollingEnabled

		public static readonly DependencyProperty IsMouseWheelScrollingEnabledProperty;

		public bool IsMouseWheelScrollingEnabled
		{
			get { return (bool)GetValue(IsMouseWheelScrollingEnabledProperty); }
			set { SetValue(IsMouseWheelScrollingEnabledProperty, value); }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Moves by a delta in content units and reports whether a new offset was requested; a true
		/// result does not promise movement, since coercion may clamp the value back.
		/// </summary>
		public bool Pan(Vector delta)
		{
			if (!CanHorizontallyPan && !CanVerticallyPan)
				return false;

			// The delta is applied to both axes even when only one can pan; the offset coercion
			// holds the other axis in its range.
			double offsetx = OffsetX + delta.X;
			bool updatedx = !offsetx.Equals(OffsetX);
			if (updatedx)
				OffsetX = offsetx;

			double offsety = OffsetY + delta.Y;
			bool updatedy;
			if (updatedy = !offsety.Equals(OffsetY))
				OffsetY = offsety;

			return updatedx || updatedy;
		}

		/// <summary>
		/// Fit, FitToWidth and FitToHeight only switch the mode and invalidate measure; the zoom
		/// itself is computed by RecalculateViewport during the next layout pass.
		/// </summary>
		public void Fit()
		{
			if (ZoomMode != ZoomboxZoomMode.Fit) {
				ZoomMode = ZoomboxZoomMode.Fit;

				this.InvalidateMeasure();
			}
		}

		public void FitToWidth()
		{
			if (ZoomMode != ZoomboxZoomMode.FitToWidth) {
				ZoomMode = ZoomboxZoomMode.FitToWidth;

				this.InvalidateMeasure();
			}
		}

		public void FitToHeight()
		{
			if (ZoomMode != ZoomboxZoomMode.FitToHeight) {
				ZoomMode = ZoomboxZoomMode.FitToHeight;

				this.InvalidateMeasure();
			}
		}

		/// <summary>
		/// Also invalidates arrange; RecalculateViewport will set ZoomFactor back to 1.
		/// </summary>
		public void ZoomToActual()
		{
			if (ZoomMode != ZoomboxZoomMode.Actual) {
				ZoomMode = ZoomboxZoomMode.Actual;

				this.InvalidateMeasure();
				this.InvalidateArrange();
			}
		}

		/// <summary>
		/// Zooms in by adding ZoomAmountFactor to the current factor, keeping the content point
		/// focus at the same place on screen.
		/// </summary>
		public void ZoomIn(Point focus)
		{
			ZoomAboutPoint(ZoomFactor + ZoomAmountFactor, focus);
		}

		/// <summary>
		/// Focuses on the centre of the content element in its own units; needs the template to
		/// have been applied.
		/// </summary>
		public void ZoomIn()
		{
			ZoomIn(new Point(PART_Content.ActualWidth * 0.5f, PART_Content.ActualHeight * 0.5f));
		}

		public void ZoomOut(Point focus)
		{
			ZoomAboutPoint(ZoomFactor - ZoomAmountFactor, focus);
		}

		public void ZoomOut()
		{
			ZoomOut(new Point(PART_Content.ActualWidth * 0.5f, PART_Content.ActualHeight * 0.5f));
		}

		/// <summary>
		/// Sets an absolute factor while keeping the centre of the current view fixed.
		/// </summary>
		public void ZoomTo(double factor)
		{
			ZoomAboutPoint(factor,
						   new Point(OffsetX + _contentViewportWidth * 0.5f,
									 OffsetY + _contentViewportHeight * 0.5f));
		}

		/// <summary>
		/// Unlike ZoomTo(factor), this overload treats factor as a multiplier on the current zoom:
		/// 2 doubles it.
		/// </summary>
		public void ZoomTo(double factor, Point focus)
		{
			ZoomAboutPoint(ZoomFactor * factor, focus);
		}

		public void ZoomFromMode(ZoomboxZoomMode mode)
		{
			switch (mode) {
				case ZoomboxZoomMode.Actual:
					ZoomToActual();
					break;
				case ZoomboxZoomMode.FitToWidth:
					FitToWidth();
					break;
				case ZoomboxZoomMode.FitToHeight:
					FitToHeight();
					break;
				case ZoomboxZoomMode.Fit:
					Fit();
					break;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Keeps the content point focus at the same screen position while changing the zoom; any
		/// call switches ZoomMode to Custom, so layout passes no longer recompute the zoom.
		/// </summary>
		private void ZoomAboutPoint(double factor, Point focus)
		{
			if (ZoomMode != ZoomboxZoomMode.Custom)
				ZoomMode = ZoomboxZoomMode.Custom;

			// The factor is clamped here too so the offsets below are computed with the same value
			// the Zoom coercion will store.
			factor = Math.Min(Math.Max(factor, MinZoom * 0.01), MaxZoom * 0.01);

			// Screen distance from the viewport's left edge to the focus: focus 300, OffsetX 100
			// and factor 1 give 200.
			double focusoffsetx = (focus.X - OffsetX) * ZoomFactor;
			double focusoffsety = (focus.Y - OffsetY) * ZoomFactor;

			double nfocusoffsetx = focusoffsetx / factor;
			double nfocusoffsety = focusoffsety / factor;

			// Places the new offset so that the same screen distance covers fewer content units:
			// 200 / 2 = 100, so a new factor of 2 gives offset 200.
			double noffsetx = focus.X - nfocusoffsetx;
			double noffsety = focus.Y - nfocusoffsety;

			// The offsets are set after ZoomFactor, so their coercion clamps against the
			// constrained viewport computed for the new zoom.
			ZoomFactor = factor;
			OffsetX = noffsetx;
			OffsetY = noffsety;
		}

		/// <summary>
		/// Called from both measure and arrange; recomputes pan flags and fit zoom for the new
		/// size, then the content-unit viewport and translation.
		/// </summary>
		private void UpdateViewportSize(Size newViewportSize)
		{
			_viewportSize = newViewportSize;

			RecalculateViewport();

			UpdateContentViewportSize();

			ScrollOwner?.InvalidateScrollInfo();
		}

		/// <summary>
		/// Depends on ZoomFactor and _extentSize being current, and must run before the next offset
		/// coercion, which reads the constrained values.
		/// </summary>
		private void UpdateContentViewportSize()
		{
			_contentViewportWidth = _viewportSize.Width / ZoomFactor;
			_contentViewportHeight = _viewportSize.Height / ZoomFactor;
			_constrainedContentViewportWidth = Math.Min(_contentViewportWidth, _extentSize.Width);
			_constrainedContentViewportHeight = Math.Min(_contentViewportHeight, _extentSize.Height);

			UpdateTranslationX();
			UpdateTranslationY();
		}

		/// <summary>
		/// When the content fits horizontally it is centred instead: viewport 800 at factor 0.5
		/// gives 1600 content units, extent 1000 gives a shift of 300, which is 150 on screen on
		/// each side of the 500-wide content.
		/// </summary>
		private void UpdateTranslationX()
		{
			if (CanHorizontallyPan)
				_translateTransform.X = -OffsetX;
			else
				_translateTransform.X = (_contentViewportWidth - _extentSize.Width) * 0.5f;
		}

		private void UpdateTranslationY()
		{
			if (CanVerticallyPan)
				_translateTransform.Y = -OffsetY;
			else
				_translateTransform.Y = (_contentViewportHeight - _extentSize.Height) * 0.5f;
		}

		/// <summary>
		/// Applies ZoomMode to pick ZoomFactor and offsets, then stores whether each axis overflows
		/// the viewport; an axis that does not overflow is centred rather than panned.
		/// </summary>
		private void RecalculateViewport()
		{
			bool newcanpanx = false;
			bool newcanpany = false;

			switch (ZoomMode) {
				case ZoomboxZoomMode.Custom: // user will set zoom factor (see Zoom dependency property callback)
					newcanpanx = _extentSize.Width * ZoomFactor > _viewportSize.Width;
					newcanpany = _extentSize.Height * ZoomFactor > _viewportSize.Height;
					break;
				case ZoomboxZoomMode.Actual:
					// Setting the factor here re-enters Zoom_OnPropertyChanged, which calls this
					// method again.
					ZoomFactor = 1.0f;
					newcanpanx = _extentSize.Width * ZoomFactor > _viewportSize.Width;
					newcanpany = _extentSize.Height * ZoomFactor > _viewportSize.Height;
					break;
				case ZoomboxZoomMode.FitToWidth:
					// After this factor the content width equals the viewport width, so horizontal
					// panning stays off and the centring shift works out to zero.
					ZoomFactor = (_viewportSize.Width / _extentSize.Width);
					OffsetX = 0.0f;
					newcanpany = _extentSize.Height * ZoomFactor > _viewportSize.Height;
					break;
				case ZoomboxZoomMode.FitToHeight:
					ZoomFactor = _viewportSize.Height / _extentSize.Height;
					OffsetY = 0.0f;
					newcanpanx = _extentSize.Width * ZoomFactor > _viewportSize.Width;
					break;
				// Uses the smaller of the two axis factors so the whole content fits; both pan
				// flags stay false, so each axis is centred.
				case ZoomboxZoomMode.Fit:
					double factorx = (_viewportSize.Width / _extentSize.Width);
					double factory = (_viewportSize.Height / _extentSize.Height);

					if (factorx <= factory) {
						ZoomFactor = factorx;
						OffsetX = 0.0f;
						OffsetY = 0.0f;
					} else {
						ZoomFactor = factory;
						OffsetX = 0.0f;
						OffsetY = 0.0f;
					}

					break;
			}

			// Read-only flags are written only when they change, avoiding needless property change
			// notifications.
			if (newcanpanx != CanHorizontallyPan)
				SetValue(CanHorizontallyPanPropertyKey, newcanpanx);

			if (newcanpany != CanVerticallyPan)
				SetValue(CanVerticallyPanPropertyKey, newcanpany);

			bool newpanning = newcanpanx || newcanpany;
			if (newpanning != CanPanning)
				SetValue(CanPanningPropertyKey, newpanning);
		}

		/// <summary>
		/// Measures the content with unlimited space so the extent is its natural size, not one
		/// limited by this control.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			var unconstrained = new Size(double.PositiveInfinity, double.PositiveInfinity);
			var desired = base.MeasureOverride(unconstrained);
			if (!desired.Equals(_extentSize)) {
				_extentSize = desired;

				ScrollOwner?.InvalidateScrollInfo();
			}

			// Runs before the infinite size is replaced, so with unlimited space the viewport
			// itself is infinite.
			UpdateViewportSize(constraint);

			double w = constraint.Width;
			double h = constraint.Height;
			// An infinite constraint cannot be returned from measure, so the control asks for the
			// content's extent on that axis instead.
			if (double.IsInfinity(w))
				w = _extentSize.Width;

			if (double.IsInfinity(h))
				h = _extentSize.Height;

			UpdateTranslationX();
			UpdateTranslationY();

			return new Size(w, h);
		}

		/// <summary>
		/// The content is arranged at this control's desired size, not at the bounds given, and
		/// that size becomes the viewport.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			// The content's DesiredSize from the unlimited measure refreshes the extent in case it
			// changed since MeasureOverride.
			var result = base.ArrangeOverride(this.DesiredSize);
			if (PART_Content != null) {
				if (!PART_Content.DesiredSize.Equals(_extentSize)) {
					_extentSize = PART_Content.DesiredSize;

					ScrollOwner?.InvalidateScrollInfo();
				}
			}

			UpdateViewportSize(result);

			return result;
		}

		/// <summary>
		/// Hooks the template part to the shared transform group; a template without it throws
		/// here.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			PART_Content = this.GetTemplateChild("PART_Content") as FrameworkElement;
			if (PART_Content == null)
				throw new Exception(string.Format("Not found '{0}' in template.", "PART_Content"));
			// A render transform leaves the content's layout size alone, so the measured extent
			// stays unscaled.
			PART_Content.RenderTransform = _transformGroup;
		}

		#endregion

		#region IScrollInfo implementation

		/// <summary>
		/// Line scrolls move a tenth of the visible content, and page scrolls move a whole visible
		/// content span, both in content units.
		/// </summary>
		void IScrollInfo.LineUp()
		{
			OffsetY -= _contentViewportHeight * 0.1;
		}

		void IScrollInfo.LineDown()
		{
			OffsetY += _contentViewportHeight * 0.1;
		}

		void IScrollInfo.LineLeft()
		{
			OffsetX -= _contentViewportWidth * 0.1;
		}

		void IScrollInfo.LineRight()
		{
			OffsetX += _contentViewportWidth * 0.1;
		}

		void IScrollInfo.PageUp()
		{
			OffsetY -= _contentViewportHeight;
		}

		void IScrollInfo.PageDown()
		{
			OffsetY += _contentViewportHeight;
		}

		void IScrollInfo.PageLeft()
		{
			OffsetX -= _contentViewportWidth;
		}

		void IScrollInfo.PageRight()
		{
			OffsetX += _contentViewportWidth;
		}

		/// <summary>
		/// Wheel scrolling goes through the line methods only when IsMouseWheelScrollingEnabled is
		/// true; otherwise the wheel does nothing here.
		/// </summary>
		void IScrollInfo.MouseWheelUp()
		{
			if (IsMouseWheelScrollingEnabled)
				((IScrollInfo)this).LineUp();
		}

		void IScrollInfo.MouseWheelDown()
		{
			if (IsMouseWheelScrollingEnabled)
				((IScrollInfo)this).LineDown();
		}

		void IScrollInfo.MouseWheelLeft()
		{
			if (IsMouseWheelScrollingEnabled)
				((IScrollInfo)this).LineLeft();
		}

		void IScrollInfo.MouseWheelRight()
		{
			if (IsMouseWheelScrollingEnabled)
				((IScrollInfo)this).LineRight();
		}

		/// <summary>
		/// The scroll owner works in scaled units, so its offset is divided by ZoomFactor: offset
		/// 400 at zoom 2 means OffsetX 200.
		/// </summary>
		void IScrollInfo.SetHorizontalOffset(double offset)
		{
			if (_disableSyncScroll)
				return;

			try {
				// Raised before the write so the change callback does not call
				// InvalidateScrollInfo on the owner that is setting the offset; finally lowers it
				// even if setting throws.
				_disableSyncScroll = true;

				OffsetX = offset / ZoomFactor;
			} finally {
				_disableSyncScroll = false;
			}
		}

		void IScrollInfo.SetVerticalOffset(double offset)
		{
			if (_disableSyncScroll)
				return;

			try {
				_disableSyncScroll = true;

				OffsetY = offset / ZoomFactor;
			} finally {
				_disableSyncScroll = false;
			}
		}

		/// <summary>
		/// Converts the rectangle into the content element's own units, the same space as OffsetX
		/// and OffsetY, and pans by the distance to the nearer crossed edge.
		/// </summary>
		Rect IScrollInfo.MakeVisible(Visual visual, Rect rectangle)
		{
			if (PART_Content.IsAncestorOf(visual)) {
				var transrect = visual.TransformToAncestor(PART_Content).TransformBounds(rectangle);

				// The visible area in content units, starting at the current offsets.
				var viewrect = new Rect(OffsetX, OffsetY, _contentViewportWidth, _contentViewportHeight);
				// Unless the target already covers the whole view rectangle, each axis moves by
				// how far the target crosses that edge: view left 100 and target left 50 give -50.
				if (!transrect.Contains(viewrect)) {
					double offx = 0.0f;
					if (transrect.Left < viewrect.Left)
						offx = transrect.Left - viewrect.Left;
					else if (transrect.Right > viewrect.Right)
						offx = transrect.Right - viewrect.Right;

					double offy = 0.0f;
					if (transrect.Top < viewrect.Top)
						offy = transrect.Top - viewrect.Top;
					else if (transrect.Bottom > viewrect.Bottom)
						offy = transrect.Bottom - viewrect.Bottom;

					Pan(new Vector(offx, offy));
				}
			}

			// The rectangle is returned as given, not in this control's coordinates.
			return rectangle;
		}

		/// <summary>
		/// Auto-properties the scroll owner can set; nothing else in this class reads them.
		/// </summary>
		bool IScrollInfo.CanVerticallyScroll { get; set; }

		bool IScrollInfo.CanHorizontallyScroll { get; set; }

		/// <summary>
		/// Extent and offsets are reported scaled by ZoomFactor, while the viewport sizes are
		/// already in screen units, so the owner sees one consistent scale.
		/// </summary>
		double IScrollInfo.ExtentWidth
		{
			get
			{
				return _extentSize.Width * ZoomFactor;
			}
		}

		double IScrollInfo.ExtentHeight
		{
			get
			{
				return _extentSize.Height * ZoomFactor;
			}
		}

		double IScrollInfo.ViewportWidth
		{
			get { return _viewportSize.Width; }
		}

		double IScrollInfo.ViewportHeight
		{
			get { return _viewportSize.Height; }
		}

		double IScrollInfo.HorizontalOffset
		{
			get { return OffsetX * ZoomFactor; }
		}

		double IScrollInfo.VerticalOffset
		{
			get { return OffsetY * ZoomFactor; }
		}

		public ScrollViewer ScrollOwner { get; set; }

		#endregion
	}
}
