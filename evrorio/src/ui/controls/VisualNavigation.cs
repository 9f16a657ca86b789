/*
 * Draws a minimap of scrolled content, with a thumb marking the visible part. Each ScrollChanged
 * event from SourceScrollOwner fits the content's aspect ratio into PART_Target, centres it with a
 * margin on the shorter side, and moves and sizes the PART_Viewport thumb and the two rectangles
 * of PART_CombinedGeometry to match. Going the other way, dragging the thumb or clicking the
 * PART_Navigator canvas turns preview distances back into content offsets and scrolls the owner.
 * The mouse handlers read SourceScrollOwner and the template parts directly, so both must be in
 * place before input arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Cursors = System.Windows.Input.Cursors;

namespace evrorio.ui.controls {
  [TemplatePart( Name = PART_NAVIGATOR, Type = typeof( Canvas ) )]
  [TemplatePart( Name = PART_TARGET, Type = typeof( Rectangle ) )]
  [TemplatePart( Name = PART_VIEWPORT, Type = typeof( Thumb ) )]
  [TemplatePart( Name = PART_VISUAL, Type = typeof( VisualBrush ) )]
  [TemplatePart( Name = PART_COMBINEDGEOMETRY, Type = typeof( CombinedGeometry ) )]
  public sealed class VisualNavigation : Control {
    private const string PART_NAVIGATOR = "PART_Navigator";
    private const string PART_TARGET = "PART_Target";
    private const string PART_VIEWPORT = "PART_Viewport";
    private const string PART_VISUAL = "PART_Visual";
    private const string PART_COMBINEDGEOMETRY = "PART_CombinedGeometry";

    #region PART_Navigator

    private Canvas PART_Navigator;

    #endregion

    #region PART_Target

    private Rectangle PART_Target;

    #endregion

    #region PART_Viewport

    private Thumb PART_Viewport;

    #endregion

    #region PART_Visual

    private VisualBrush PART_Visual;

    #endregion

    #region PART_CombinedGeometry

    private CombinedGeometry PART_CombinedGeometry;

    #endregion

    #region ShadowBrush

    /// <summary>
    /// The default is white with alpha 127, since integer division rounds 255 / 2 down.
    /// </summary>
    public static readonly DependencyProperty ShadowBrushProperty =
      DependencyProperty.Register( "ShadowBrush", typeof( SolidColorBrush ),
        typeof( VisualNavigation ),
        new FrameworkPropertyMetadata(
          new SolidColorBrush( Color.FromArgb( 255 / 2, 255, 255, 255 ) ),
          FrameworkPropertyMetadataOptions.AffectsRender ) );

    public SolidColorBrush ShadowBrush {
      get { return (SolidColorBrush)GetValue( ShadowBrushProperty ); }
      set { SetValue( ShadowBrushProperty, value ); }
    }

    #endregion

    #region Source

    public static readonly DependencyProperty SourceProperty =
      DependencyProperty.Register( "Source", typeof( Visual ),
        typeof( VisualNavigation ),
        new FrameworkPropertyMetadata( null,
          FrameworkPropertyMetadataOptions.AffectsRender ) );

    public Visual Source {
      get { return (Visual)GetValue( SourceProperty ); }
      set { SetValue( SourceProperty, value ); }
    }

    #endregion

    #region SourceScrollOwner

    /// <summary>
    /// The scroll viewer whose offsets the thumb follows and which dragging and clicking scroll.
    /// </summary>
    public static readonly DependencyProperty SourceScrollOwnerProperty =
      DependencyProperty.Register( "SourceScrollOwner", typeof( ScrollViewer ),
        typeof( VisualNavigation ),
        new FrameworkPropertyMetadata( null,
          FrameworkPropertyMetadataOptions.AffectsRender,
          SourceScrollOwner_OnPropertyChanged ) );

    public ScrollViewer SourceScrollOwner {
      get { return (ScrollViewer)GetValue( SourceScrollOwnerProperty ); }
      set { SetValue( SourceScrollOwnerProperty, value ); }
    }

    private static void SourceScrollOwner_OnPropertyChanged( DependencyObject d,
      DependencyPropertyChangedEventArgs e )
    {
      var l = (VisualNavigation)d;
      if ( l == null ) return;
      // Moves the ScrollChanged subscription from the old viewer to the new one, so only the
      // current owner drives the thumb. The thumb is placed only once that viewer raises
      // ScrollChanged.
      if ( e.OldValue is ScrollViewer )
        ( (ScrollViewer)e.OldValue ).ScrollChanged -= l.SourceScrollOwner_OnScrollChanged;
      if ( e.NewValue is ScrollViewer )
        ( (ScrollViewer)e.NewValue ).ScrollChanged += l.SourceScrollOwner_OnScrollChanged;
    }

    private void SourceScrollOwner_OnScrollChanged( object sender,
      ScrollChangedEventArgs e )
    {
      // Scroll events can arrive before the template is applied; until the parts exist there is
      // nothing to position.
      if ( PART_Target == null || PART_Viewport == null || PART_CombinedGeometry == null )
        return;
      double normalVisualActualWidth;
      double normalVisualActualHeight;
      double marginX = 0;
      double marginY = 0;
      // Fits the content's aspect ratio into the target. For example, an extent of 2000 by 1000 in
      // a 200 by 200 target gives ratioY 0.5, a 200 by 100 preview and marginY 50, which centres
      // the preview vertically.
      if ( SourceScrollOwner.ExtentWidth >= SourceScrollOwner.ExtentHeight )
      {
        var ratioY = ( SourceScrollOwner.ExtentHeight / SourceScrollOwner.ExtentWidth );
        normalVisualActualWidth = PART_Target.ActualWidth;
        normalVisualActualHeight = PART_Target.ActualHeight * ratioY;
        marginY = ( PART_Target.ActualHeight - normalVisualActualHeight ) * 0.5;
      }
      else
      {
        var ratioX = ( SourceScrollOwner.ExtentWidth / SourceScrollOwner.ExtentHeight );
        normalVisualActualWidth = PART_Target.ActualWidth * ratioX;
        normalVisualActualHeight = PART_Target.ActualHeight;
        marginX = ( PART_Target.ActualWidth - normalVisualActualWidth ) * 0.5;
      }
      // Converts content pixels to preview pixels. Continuing the example, 200 / 2000 = 0.1 on
      // both axes, so HorizontalOffset 500 and VerticalOffset 200 put the thumb at left 50 and top
      // 50 + 20 = 70.
      var actualWidthRatio = normalVisualActualWidth / e.ExtentWidth;
      var actualHeightRatio = normalVisualActualHeight / e.ExtentHeight;
      var viewportActualLeft = marginX + ( e.HorizontalOffset * actualWidthRatio );
      var viewportActualTop = marginY + ( e.VerticalOffset * actualHeightRatio );
      // A zero extent makes the ratio infinite or NaN; the position then falls back to 0.
      if ( double.IsInfinity( viewportActualLeft ) || double.IsNaN( viewportActualLeft ) )
        viewportActualLeft = 0;
      if ( double.IsInfinity( viewportActualTop ) || double.IsNaN( viewportActualTop ) )
        viewportActualTop = 0;
      // In the example, a viewport of 800 by 500 becomes an 80 by 50 thumb. Min caps the thumb at
      // the preview size when the content is smaller than the viewport.
      var viewportActualWidth = Math.Min( e.ViewportWidth * actualWidthRatio,
        normalVisualActualWidth );
      var viewportActualHeight = Math.Min( e.ViewportHeight * actualHeightRatio,
        normalVisualActualHeight );
      Canvas.SetLeft( PART_Viewport, viewportActualLeft );
      Canvas.SetTop( PART_Viewport, viewportActualTop );
      PART_Viewport.Width = viewportActualWidth;
      PART_Viewport.Height = viewportActualHeight;
      // Geometry1 is the whole preview area and Geometry2 the visible part; both are built from
      // the same numbers as the thumb, so they stay aligned with it.
      PART_CombinedGeometry.Geometry1 = new RectangleGeometry(
        new Rect( marginX, marginY, normalVisualActualWidth, normalVisualActualHeight ) );
      PART_CombinedGeometry.Geometry2 = new RectangleGeometry(
        new Rect( viewportActualLeft, viewportActualTop, viewportActualWidth, viewportActualHeight ) );
    }

    /// <summary>
    /// The cursor the thumb had when the template was applied, restored when the left button is
    /// released.
    /// </summary>
    private Cursor _previousCursor;

    #endregion

    static VisualNavigation()
    {
      DefaultStyleKeyProperty.OverrideMetadata( typeof( VisualNavigation ),
        new FrameworkPropertyMetadata( typeof( VisualNavigation ) ) );
    }

    private void PART_Viewport_PreviewMouseDown( object sender, MouseButtonEventArgs e )
    {
      // Only the left button switches to the move cursor, matching the condition in the mouse-up
      // handler.
      if ( e.ChangedButton == MouseButton.Left )
        PART_Viewport.Cursor = Cursors.ScrollAll;
    }

    private void PART_Viewport_PreviewMouseUp( object sender, MouseButtonEventArgs e )
    {
      if ( e.ChangedButton == MouseButton.Left )
        PART_Viewport.Cursor = _previousCursor;
    }

    /// <summary>
    /// Turns a drag distance in the preview into a content offset by scaling with the longer extent
    /// over target size, since the preview fits the longer extent to the target.
    /// </summary>
    private void PART_Viewport_OnDragDelta( object sender,
      DragDeltaEventArgs e )
    {
      // Example: an extent of 2000 by 1000 and a 200 by 200 target give a scale of 2000 / 200 =
      // 10, so dragging 5 preview pixels right scrolls 50 content pixels.
      var extent = Math.Max( SourceScrollOwner.ExtentWidth, SourceScrollOwner.ExtentHeight );
      SourceScrollOwner.ScrollToHorizontalOffset(
        SourceScrollOwner.HorizontalOffset + e.HorizontalChange * extent
          / PART_Target.ActualWidth );
      SourceScrollOwner.ScrollToVerticalOffset(
        SourceScrollOwner.VerticalOffset + e.VerticalChange * extent
          / PART_Target.ActualHeight );
    }

    private void PART_Navigator_OnMouseDown( object sender, MouseButtonEventArgs e )
    {
      // p is the click's distance from the thumb's top-left corner in target coordinates, so the
      // scroll below brings the visible area's corner to the clicked point.
      var pc = e.GetPosition( PART_Target );
      var p = new Point( pc.X - Canvas.GetLeft( PART_Viewport ),
        pc.Y - Canvas.GetTop( PART_Viewport ) );
      // Undoes the squashing of the shorter axis. With an extent of 2000 by 1000 and a 200 by 200
      // target, 10 pixels below the thumb becomes 20, and 20 * 1000 / 200 = 100 content pixels,
      // matching the preview's 10 content pixels per preview pixel.
      if ( SourceScrollOwner.ExtentWidth >= SourceScrollOwner.ExtentHeight )
      {
        var ratioY = ( SourceScrollOwner.ExtentHeight / SourceScrollOwner.ExtentWidth );
        p.Y *= ( 1 / ratioY );
      }
      else
      {
        var ratioX = ( SourceScrollOwner.ExtentWidth / SourceScrollOwner.ExtentHeight );
        p.X *= ( 1 / ratioX );
      }
      SourceScrollOwner.ScrollToHorizontalOffset(
        SourceScrollOwner.HorizontalOffset + p.X * SourceScrollOwner.ExtentWidth
          / PART_Target.ActualWidth );
      SourceScrollOwner.ScrollToVerticalOffset(
        SourceScrollOwner.VerticalOffset + p.Y * SourceScrollOwner.ExtentHeight
          / PART_Target.ActualHeight );
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      PART_Navigator = GetTemplateChild( PART_NAVIGATOR ) as Canvas;
      PART_Viewport = GetTemplateChild( PART_VIEWPORT ) as Thumb;
      PART_Target = GetTemplateChild( PART_TARGET ) as Rectangle;
      PART_CombinedGeometry =
        GetTemplateChild( PART_COMBINEDGEOMETRY ) as CombinedGeometry;
      PART_Visual = GetTemplateChild( PART_VISUAL ) as VisualBrush;
      // Handlers are attached to PART_Viewport and PART_Navigator directly, so the template must
      // provide both.
      PART_Viewport.PreviewMouseDown += PART_Viewport_PreviewMouseDown;
      PART_Viewport.PreviewMouseUp += PART_Viewport_PreviewMouseUp;
      PART_Viewport.DragDelta += PART_Viewport_OnDragDelta;
      PART_Navigator.MouseDown += PART_Navigator_OnMouseDown;
      // Captured after the template is in place, so mouse-up restores the cursor the template gave
      // the thumb.
      _previousCursor = PART_Viewport.Cursor;
    }
  }
}
