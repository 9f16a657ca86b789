using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace evrorio.corelib.dragdrop.adorners
{
    /// <summary>
    /// Marks the adorned element as a place to drop files: a half-transparent fill with a dashed
    /// border over its whole area. The caller adds it to the adorner layer and removes it.
    /// </summary>
    public class DropRegionAdorner : Adorner
    {
        private static readonly Brush FillBrush = CreateFillBrush();
        private static readonly Pen BorderPen = CreateBorderPen();

        public DropRegionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(FillBrush, BorderPen, new Rect(AdornedElement.RenderSize));
        }

        private static Brush CreateFillBrush()
        {
            var brush = new SolidColorBrush(Colors.DodgerBlue) { Opacity = 0.3 };
            brush.Freeze();
            return brush;
        }

        private static Pen CreateBorderPen()
        {
            var pen = new Pen(Brushes.DodgerBlue, 3) { DashStyle = DashStyles.Dash };
            pen.Freeze();
            return pen;
        }
    }
}
