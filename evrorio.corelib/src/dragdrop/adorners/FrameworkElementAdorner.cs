/*
 * Overlays an element with a translucent red, white-bordered rectangle in its adorner layer;
 * Update shows the overlay and Remove hides it.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace evrorio.corelib.dragdrop.adorners
{
    public class FrameworkElementAdorner : Adorner
    {
        private readonly AdornerLayer _adornerLayer;

        private SolidColorBrush _renderBrush;
        private Pen _renderPen;

        public FrameworkElementAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Requires an adorner layer above the element. The adorner joins that layer at
            // construction and stays in it, with Remove only collapsing it.
            _adornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
            _adornerLayer.Add(this);
        }

        public void Update()
        {
            _adornerLayer.Update(AdornedElement);
            // The layer stops taking hit tests while the overlay shows, so mouse input reaches
            // what lies beneath.
            _adornerLayer.IsHitTestVisible = false;
            Visibility = Visibility.Visible;
        }

        public void Remove()
        {
            _adornerLayer.IsHitTestVisible = true;
            Visibility = Visibility.Collapsed;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect rect = new Rect(AdornedElement.DesiredSize);
            // The brush and pen are built on first render and then reused.
            if (_renderBrush == null)
            {
                _renderBrush = new SolidColorBrush(Colors.Red);
                _renderBrush.Opacity = 0.5;
            }

            if (_renderPen == null)
            {
                _renderPen = new Pen(new SolidColorBrush(Colors.White), 1.5);
            }

            drawingContext.DrawRectangle(_renderBrush, _renderPen, rect);
        }
    }
}
