using System.Windows.Input;

namespace evrorio.workspace.viewer
{
    /// <summary>
    /// The commands of <see cref="PictureViewer"/> that WPF has no built-in command for. Next,
    /// previous, first and last item are NavigationCommands.NextPage, PreviousPage, FirstPage and
    /// LastPage, and zoom in and out are NavigationCommands.IncreaseZoom and DecreaseZoom;
    /// PictureViewer.xaml binds all of them to its handlers. The Change* commands take the new
    /// value as their parameter, the Rotate* commands a PictureViewer.RotationAmount.
    /// </summary>
    public static class PictureViewerCommands
    {
        public static readonly RoutedUICommand ChangeViewMode = Create("View mode", nameof(ChangeViewMode));

        public static readonly RoutedUICommand ToggleViewMode = Create("Next view mode", nameof(ToggleViewMode));

        public static readonly RoutedUICommand ChangeViewOrientation = Create("View orientation", nameof(ChangeViewOrientation));

        public static readonly RoutedUICommand ToggleViewOrientation = Create("Next view orientation", nameof(ToggleViewOrientation));

        public static readonly RoutedUICommand Actual = Create("Actual size", nameof(Actual));

        public static readonly RoutedUICommand Fit = Create("Fit", nameof(Fit));

        public static readonly RoutedUICommand FitToWidth = Create("Fit to width", nameof(FitToWidth));

        public static readonly RoutedUICommand FitToHeight = Create("Fit to height", nameof(FitToHeight));

        public static readonly RoutedUICommand ChangeZoomMode = Create("Zoom mode", nameof(ChangeZoomMode));

        public static readonly RoutedUICommand RotateClockwise = Create("Rotate clockwise", nameof(RotateClockwise));

        public static readonly RoutedUICommand RotateCounterClockwise = Create("Rotate counterclockwise", nameof(RotateCounterClockwise));

        private static RoutedUICommand Create(string text, string name)
        {
            return new RoutedUICommand(text, name, typeof(PictureViewerCommands));
        }
    }
}
