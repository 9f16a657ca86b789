using System.Windows;
using System.Windows.Input;
using evrorio.corelib.dragdrop.abstracts;

namespace evrorio.corelib.dragdrop
{
    /// <summary>
    /// Moves a view model by drag and drop: an element with IsDragSource starts a drag of its
    /// DataContext (an <see cref="IDragable"/>), and an element with IsDropTarget hands what is
    /// dropped on it to its DataContext (an <see cref="IDropable"/>) of the same DataType.
    /// </summary>
    public static class DragDropHelper
    {
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDropHelper),
                                                new PropertyMetadata(false, IsDragSource_OnPropertyChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDropHelper),
                                                new PropertyMetadata(false, IsDropTarget_OnPropertyChanged));

        private static Point? _dragStart;

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

        private static void IsDragSource_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                element.PreviewMouseLeftButtonDown -= Source_OnPreviewMouseLeftButtonDown;
                element.MouseMove -= Source_OnMouseMove;
                if ((bool)e.NewValue)
                {
                    element.PreviewMouseLeftButtonDown += Source_OnPreviewMouseLeftButtonDown;
                    element.MouseMove += Source_OnMouseMove;
                }
            }
        }

        private static void IsDropTarget_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                element.AllowDrop = (bool)e.NewValue;
                element.RemoveHandler(UIElement.PreviewDragOverEvent, (DragEventHandler)Target_OnDragOver);
                element.RemoveHandler(UIElement.PreviewDropEvent, (DragEventHandler)Target_OnDrop);
                if ((bool)e.NewValue)
                {
                    // The tunnelling events, handled ones too: a file drop area around the target
                    // (FileDropBehavior) marks every preview handled, so the bubbling events are
                    // never raised; the target's handler runs after the outer one's.
                    element.AddHandler(UIElement.PreviewDragOverEvent, (DragEventHandler)Target_OnDragOver, true);
                    element.AddHandler(UIElement.PreviewDropEvent, (DragEventHandler)Target_OnDrop, true);
                }
            }
        }

        private static void Source_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(null);
        }

        private static void Source_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || _dragStart == null)
            {
                return;
            }

            // The drag starts once the mouse has moved past the system's drag distance.
            var delta = _dragStart.Value - e.GetPosition(null);
            if (System.Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            _dragStart = null;
            var element = (FrameworkElement)sender;
            if (!(element.DataContext is IDragable dragable) || !dragable.IsReady)
            {
                return;
            }

            // The move bubbles up from the innermost source, which alone starts a drag.
            e.Handled = true;
            var data = element.DataContext;
            if (DragDrop.DoDragDrop(element, new DataObject(dragable.DataType.FullName, data), DragDropEffects.Move) == DragDropEffects.Move)
            {
                dragable.Remove(data);
            }
        }

        /// <summary>
        /// False when the drag carries no data of the target's type, such as files from outside,
        /// which are left to the handlers around it.
        /// </summary>
        private static bool FindDropData(object sender, DragEventArgs e, out IDropable dropable, out object data)
        {
            data = null;
            dropable = (sender as FrameworkElement)?.DataContext as IDropable;
            if (dropable == null || !e.Data.GetDataPresent(dropable.DataType.FullName))
            {
                return false;
            }

            // A node is never dropped onto itself.
            var dropped = e.Data.GetData(dropable.DataType.FullName);
            if (dropable.IsReady && !ReferenceEquals(dropped, dropable) && dropable.CanDrop(dropped))
            {
                data = dropped;
            }

            return true;
        }

        private static void Target_OnDragOver(object sender, DragEventArgs e)
        {
            if (FindDropData(sender, e, out _, out var data))
            {
                e.Effects = data != null ? DragDropEffects.Move & e.AllowedEffects : DragDropEffects.None;
                e.Handled = true;
            }
        }

        private static void Target_OnDrop(object sender, DragEventArgs e)
        {
            if (FindDropData(sender, e, out var dropable, out var data))
            {
                if (data != null)
                {
                    dropable.Drop(new DropInfo(data, e.AllowedEffects));
                }

                e.Handled = true;
            }
        }
    }
}
