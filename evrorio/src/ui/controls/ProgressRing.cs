/*
 * Shows an animated busy indicator. While active it fills the template's PART_Body grid with Items
 * ellipses, all parked in one edge cell, and spins each around a pivot set off from the ellipse,
 * with each one starting Delay milliseconds after the one before. Property callbacks route into
 * three steps: UpdateStates sets the visual state, UpdateItems rebuilds the ellipses and
 * UpdateStoryboard restarts their rotations. UpdateItems must run first because UpdateStoryboard
 * animates whatever ellipses the grid holds. Nothing is built until the template is applied, and
 * Visibility drives IsActive.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace evrorio.ui.controls {
  /// <summary>
  /// The template must supply a Grid named PART_Body with at least five rows and columns, since
  /// ellipses go into cells up to index 4, plus Active and Inactive states in the ActiveStates
  /// group.
  /// </summary>
  [TemplatePart( Name = PART_BODY, Type = typeof( Grid ) )]
  [TemplateVisualState( Name = ACTIVE, GroupName = "ActiveStates" )]
  [TemplateVisualState( Name = INACTIVE, GroupName = "ActiveStates" )]
  public sealed class ProgressRing : Control {
    private const string PART_BODY = "PART_Body";
    private const string ACTIVE = "Active";
    private const string INACTIVE = "Inactive";

    #region PART_Body

    /// <summary>
    /// Set only in OnApplyTemplate; while it is null, UpdateItems, UpdateStoryboard and Clear
    /// return without doing anything.
    /// </summary>
    private Grid PART_Body;

    #endregion

    #region IsActive

    /// <summary>
    /// Defaults to false, so the ring draws nothing until this becomes true, either directly or
    /// because Visibility changes to Visible.
    /// </summary>
    public static readonly DependencyProperty IsActiveProperty =
      DependencyProperty.Register( "IsActive", typeof( bool ),
        typeof( ProgressRing ),
        new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.AffectsRender,
          IsActive_OnPropertyChanged ) );

    public bool IsActive {
      get { return (bool)GetValue( IsActiveProperty ); }
      set { SetValue( IsActiveProperty, value ); }
    }

    private static void IsActive_OnPropertyChanged( DependencyObject d,
      DependencyPropertyChangedEventArgs e )
    {
      // Each static callback forwards to the instance method of the same name; the as-cast ignores
      // any other owner type.
      var l = d as ProgressRing;
      if ( l != null )
      {
        l.IsActive_OnPropertyChanged( e );
      }
    }

    private void IsActive_OnPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      // Uses transitions here, whereas OnApplyTemplate sets the first state without them.
      UpdateStates( true );
      if ( IsActive )
      {
        UpdateItems();
        UpdateStoryboard();
      }
      else
      {
        Clear();
      }
    }

    #endregion

    #region StartupLocation

    /// <summary>
    /// Picks the edge the ellipses start from (Top by default). A change rebuilds the ellipses
    /// because both their cell and their pivot depend on it.
    /// </summary>
    public static readonly DependencyProperty StartupLocationProperty =
      DependencyProperty.Register( "StartupLocation",
        typeof( ProgressRingStartupLocation ),
        typeof( ProgressRing ),
        new FrameworkPropertyMetadata( ProgressRingStartupLocation.Top,
          FrameworkPropertyMetadataOptions.AffectsRender,
          StartupLocation_OnPropertyChanged ) );

    public ProgressRingStartupLocation StartupLocation {
      get { return (ProgressRingStartupLocation)GetValue( StartupLocationProperty ); }
      set { SetValue( StartupLocationProperty, value ); }
    }

    private static void StartupLocation_OnPropertyChanged( DependencyObject d,
      DependencyPropertyChangedEventArgs e )
    {
      var l = d as ProgressRing;
      if ( l != null )
      {
        l.StartupLocation_OnPropertyChanged( e );
      }
    }

    private void StartupLocation_OnPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      UpdateItems();
      UpdateStoryboard();
    }

    #endregion

    #region Orientation

    /// <summary>
    /// CW animates to +360 degrees and CCW to -360; a change only restarts the rotations.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty =
      DependencyProperty.Register( "Orientation",
        typeof( ProgressRingOrientation ),
        typeof( ProgressRing ),
        new FrameworkPropertyMetadata( ProgressRingOrientation.CW,
          FrameworkPropertyMetadataOptions.AffectsRender,
          Orientation_OnPropertyChanged ) );

    public ProgressRingOrientation Orientation {
      get { return (ProgressRingOrientation)GetValue( OrientationProperty ); }
      set { SetValue( OrientationProperty, value ); }
    }

    private static void Orientation_OnPropertyChanged( DependencyObject d,
      DependencyPropertyChangedEventArgs e )
    {
      var l = d as ProgressRing;
      if ( l != null )
      {
        l.Orientation_OnPropertyChanged( e );
      }
    }

    private void Orientation_OnPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      UpdateStoryboard();
    }

    #endregion

    #region Speed

    /// <summary>
    /// Milliseconds for one full turn of each ellipse, 1500 by default, passed straight into the
    /// animation Duration.
    /// </summary>
    public static readonly DependencyProperty SpeedProperty =
      DependencyProperty.Register( "Speed",
        typeof( double ),
        typeof( ProgressRing ),
        new FrameworkPropertyMetadata( 1500d,
          FrameworkPropertyMetadataOptions.AffectsRender,
          Speed_OnPropertyChanged ) );

    public double Speed {
      get { return (double)GetValue( SpeedProperty ); }
      set { SetValue( SpeedProperty, value ); }
    }

    private static void Speed_OnPropertyChanged( DependencyObject d,
      DependencyPropertyChangedEventArgs e )
    {
      var l = d as ProgressRing;
      if ( l != null )
      {
        l.Speed_OnPropertyChanged( e );
      }
    }

    private void Speed_OnPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      UpdateStoryboard();
    }

    #endregion

    #region Delay

    /// <summary>
    /// Per-ellipse start offset in milliseconds; as a byte it ranges from 0 to 255.
    /// </summary>
    public static readonly DependencyProperty DelayProperty =
      DependencyProperty.Register( "Delay",
        typeof( byte ),
        typeof( ProgressRing ),
        new FrameworkPropertyMetadata( (byte)100,
          FrameworkPropertyMetadataOptions.AffectsRender,
          Delay_OnPropertyChanged ) );

    public byte Delay {
      get { return (byte)GetValue( DelayProperty ); }
      set { SetValue( DelayProperty, value ); }
    }

    private static void Delay_OnPropertyChanged( DependencyObject d,
      DependencyPropertyChangedEventArgs e )
    {
      var l = d as ProgressRing;
      if ( l != null )
      {
        l.Delay_OnPropertyChanged( e );
      }
    }

    private void Delay_OnPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      UpdateStoryboard();
    }

    #endregion

    #region Items

    /// <summary>
    /// Number of ellipses, coerced to at least 1, so 0 becomes 1; as a byte it cannot exceed 255.
    /// </summary>
    public static readonly DependencyProperty ItemsProperty =
      DependencyProperty.Register( "Items",
        typeof( byte ),
        typeof( ProgressRing ),
        new FrameworkPropertyMetadata( (byte)6,
          FrameworkPropertyMetadataOptions.AffectsRender,
          Items_OnPropertyChanged, Items_CoerceValueCallback ) );

    public byte Items {
      get { return (byte)GetValue( ItemsProperty ); }
      set { SetValue( ItemsProperty, value ); }
    }

    private static void Items_OnPropertyChanged( DependencyObject d,
      DependencyPropertyChangedEventArgs e )
    {
      var l = d as ProgressRing;
      if ( l != null )
      {
        l.Items_OnPropertyChanged( e );
      }
    }

    private static object Items_CoerceValueCallback( DependencyObject d,
      object baseValue )
    {
      var l = d as ProgressRing;
      return l != null ? l.Items_CoerceValueCallback( (byte)baseValue ) : null;
    }

    private void Items_OnPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      UpdateItems();
      UpdateStoryboard();
    }

    private object Items_CoerceValueCallback( byte baseValue )
    {
      return Math.Max( (byte)1, baseValue );
    }

    #endregion

    /// <summary>
    /// Visible activates the ring and Hidden or Collapsed deactivates it, overriding whatever
    /// IsActive held before.
    /// </summary>
    static ProgressRing()
    {
      DefaultStyleKeyProperty.OverrideMetadata( typeof( ProgressRing ),
        new FrameworkPropertyMetadata( typeof( ProgressRing ) ) );

      VisibilityProperty.OverrideMetadata( typeof( ProgressRing ),
        new FrameworkPropertyMetadata( (source, e) =>
        {
          var l = source as ProgressRing;
          if ( l != null )
          {
            if ( (Visibility)e.NewValue == Visibility.Visible )
            {
              l.IsActive = true;
            }
            else
            {
              l.IsActive = false;
            }
          }
        } ) );
    }

    /// <summary>
    /// Does nothing until the template is applied, since PART_Body is only set then, and nothing
    /// while the ring is inactive.
    /// </summary>
    private void UpdateItems()
    {
      if ( !IsInitialized || PART_Body == null || !IsActive )
        return;
      // Clearing first makes each call a full rebuild, so changing Items from 6 to 3 leaves
      // exactly three ellipses.
      Clear();
      for ( var i = 0; i < Items; i++ )
      {
        // The pivot is measured in multiples of the ellipse's own size. Top uses 2.5 heights below
        // its top edge, Left 2.5 widths to the right, Right 1.5 widths left of its left edge, and
        // Bottom 1.5 heights above its top. When grid cells match the ellipse size, every choice
        // puts the pivot at the centre of cell (2, 2).
        var point = new Point( 0.5, 2.5 );
        switch ( StartupLocation )
        {
          case ProgressRingStartupLocation.Left:
            point = new Point( 2.5, 0.5 );
            break;
          case ProgressRingStartupLocation.Right:
            point = new Point( -1.5, 0.5 );
            break;
          case ProgressRingStartupLocation.Bottom:
            point = new Point( 0.5, -1.5 );
            break;
        }
        var ellipse = new Ellipse {
          VerticalAlignment = VerticalAlignment.Stretch,
          HorizontalAlignment = HorizontalAlignment.Stretch,
          RenderTransformOrigin = point,
          ClipToBounds = false
        };
        PART_Body.Children.Add( ellipse );
        // Fill is bound to the control's Foreground through an ancestor lookup, so recolouring the
        // ring recolours live ellipses without a rebuild.
        var binding = new Binding( ForegroundProperty.Name ) {
          RelativeSource = new RelativeSource( RelativeSourceMode.FindAncestor,
            typeof( ProgressRing ), 1 )
        };
        BindingOperations.SetBinding( ellipse, Ellipse.FillProperty, binding );
        // The cell mirrors the pivot choice: Top is row 0 column 2, Left row 2 column 0, Right row
        // 2 column 4, Bottom row 4 column 2. Every ellipse shares that one cell and differs only
        // in its start time.
        var r = 0;
        var c = 2;
        switch ( StartupLocation )
        {
          case ProgressRingStartupLocation.Left:
            r = 2;
            c = 0;
            break;
          case ProgressRingStartupLocation.Right:
            r = 2;
            c = 4;
            break;
          case ProgressRingStartupLocation.Bottom:
            r = 4;
            c = 2;
            break;
        }
        Grid.SetRow( ellipse, r );
        Grid.SetColumn( ellipse, c );
      }
    }

    private void UpdateStoryboard()
    {
      // While inactive, UpdateItems adds nothing and Clear empties the grid, so the loop finds
      // nothing. Cast<Ellipse> requires every child of PART_Body to be an Ellipse.
      if ( !IsInitialized || PART_Body == null ) return;
      // The offset accumulates. With Delay 100 and six ellipses, the begin times are 100, 200,
      // 300, 400, 500 and 600 ms, so even the first ellipse waits one Delay.
      var delay = 0;
      foreach ( var ellipse in PART_Body.Children.Cast<Ellipse>() )
      {
        // A fresh RotateTransform gives the animation an Angle to drive and drops any angle left
        // by an earlier storyboard.
        ellipse.RenderTransform = new RotateTransform();
        var from = 0d;
        var to = 360d;
        // The in-out quartic ease makes each turn speed up and then brake, so ellipses started at
        // different times move at different speeds and bunch and spread.
        var animation = new DoubleAnimation( from, Orientation == ProgressRingOrientation.CCW
          ? -to
          : to, new Duration( TimeSpan.FromMilliseconds( Speed ) ) ) {
          RepeatBehavior = RepeatBehavior.Forever,
          EasingFunction = new QuarticEase { EasingMode = EasingMode.EaseInOut },
          BeginTime = TimeSpan.FromMilliseconds( delay += Delay )
        };
        var sb = new Storyboard();
        sb.Children.Add( animation );
        Storyboard.SetTarget( animation, ellipse );
        Storyboard.SetTargetProperty( animation,
          new PropertyPath( "(Rectangle.RenderTransform).(RotateTransform.Angle)" ) );
        // Each ellipse gets its own storyboard, which starts immediately.
        sb.Begin();
      }
    }

    private void UpdateStates( bool useTransitions )
    {
      if ( !IsInitialized ) return;
      VisualStateManager.GoToState( this, IsActive ? ACTIVE : INACTIVE,
        useTransitions );
    }

    private void Clear()
    {
      if ( !IsInitialized || PART_Body == null ) return;
      PART_Body.Children.Clear();
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      PART_Body = GetTemplateChild( PART_BODY ) as Grid;
      if ( PART_Body == null )
      {
        throw new InvalidOperationException( string.Format( "Template Required '{0}'.", PART_BODY ) );
      }

      // An already-active ring gets its ellipses and animations here, and its first state is set
      // without transitions so it appears at once.
      UpdateItems();
      UpdateStoryboard();
      UpdateStates( false );
    }
  }
}
