/*
 * Adds left-button drag panning and wheel zoom while the left button is held to a Zoombox. Mouse
 * down records a start point and captures the mouse. Each move pans by the negated offset from the
 * last point, then makes that point the new start, so offsets stay incremental. The cursor shows
 * which pan directions are allowed. Mouse up releases capture and restores the cursor saved at
 * attach.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace evrorio.ui.controls.behaviors
{
    public sealed class ZoomboxBehavior : Behavior<Zoombox>
    {
        private Point _mouseStartPoint;
        private Cursor _previousCursor;

        private void AssociatedObject_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                _mouseStartPoint = e.GetPosition(AssociatedObject);
                // Capture keeps move events coming when the pointer leaves the Zoombox during a
                // drag.
                AssociatedObject.CaptureMouse();
            }
        }

        private void AssociatedObject_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && AssociatedObject.IsMouseCaptured)
            {
                AssociatedObject.ReleaseMouseCapture();
            }

            // Runs on any button release, so the cursor saved at attach also replaces any cursor
            // set by other code since then.
            AssociatedObject.Cursor = _previousCursor;
        }

        private void AssociatedObject_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var mousePoint = e.GetPosition(AssociatedObject);
                var deltaPoint = mousePoint - _mouseStartPoint;

                // A zero offset neither pans nor changes the cursor, but the start point is still
                // updated.
                if (!deltaPoint.LengthSquared.Equals(0))
                {
                    if (AssociatedObject.CanHorizontallyPan && AssociatedObject.CanVerticallyPan)
                    {
                        AssociatedObject.Cursor = Cursors.ScrollAll;
                    }
                    else if (AssociatedObject.CanHorizontallyPan && !AssociatedObject.CanVerticallyPan)
                    {
                        AssociatedObject.Cursor = Cursors.ScrollWE;
                    }
                    else if (!AssociatedObject.CanHorizontallyPan && AssociatedObject.CanVerticallyPan)
                    {
                        AssociatedObject.Cursor = Cursors.ScrollNS;
                    }
                    else
                    {
                        AssociatedObject.Cursor = Cursors.No;
                    }

                    // Dragging 10 px right and 5 px down calls Pan with (-10, -5).
                    AssociatedObject.Pan(deltaPoint*-1);
                }

                _mouseStartPoint = mousePoint;
            }
        }

        private void AssociatedObject_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                AssociatedObject.Cursor = Cursors.SizeNS;

                // With a ZoomAmountFactor of 0.25, an upward wheel step zooms by 1.25 and a
                // downward step by 0.8. The two steps cancel. The focus point is measured relative
                // to PartContent.
                var zoomAmount = 1 + AssociatedObject.ZoomAmountFactor;

                if (e.Delta < 0)
                {
                    zoomAmount = 1/zoomAmount;
                }

                AssociatedObject.ZoomTo(zoomAmount, e.GetPosition(AssociatedObject.PartContent));
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // Saved once, so the cursor in place at attach is the one restored after every drag or
            // wheel zoom.
            _previousCursor = AssociatedObject.Cursor;
            AssociatedObject.MouseDown += AssociatedObject_OnMouseDown;
            AssociatedObject.MouseUp += AssociatedObject_OnMouseUp;
            AssociatedObject.MouseMove += AssociatedObject_OnMouseMove;
            AssociatedObject.MouseWheel += AssociatedObject_OnMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseDown -= AssociatedObject_OnMouseDown;
            AssociatedObject.MouseUp -= AssociatedObject_OnMouseUp;
            AssociatedObject.MouseMove -= AssociatedObject_OnMouseMove;
            AssociatedObject.MouseWheel -= AssociatedObject_OnMouseWheel;

            base.OnDetaching();
        }
    }
}
