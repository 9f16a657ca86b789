/*
 * Code-behind for a picture document view that attaches to a PictureDocumentViewModel held in its
 * DataContext. Whenever that view model changes, the view drops its old subscriptions, applies the
 * current picture settings, subscribes to messenger messages and view model events, and restores
 * the saved zoom mode and rotation. Routed command handlers turn view mode, zoom, rotation and
 * navigation commands into calls on the Zoombox, the shared rotate transform or the view model. A
 * left double-click outside the thumbnail list floats the document into a borderless window
 * covering the virtual screen and back again. When its document closes, the view drops its
 * messages and releases the archive's cached images if no other document still uses them.
 */
#region Using Directives

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using evrorio.configuration;
using evrorio.configuration.messages;
using evrorio.configuration.settings;
using evrorio.servicelib.caching;
using evrorio.ui.controls;
using evrorio.workspace.abstracts;
using evrorio.workspace.layout;
using evrorio.corelib;
using evrorio.corelib.service;
using evrorio.corelib.service.caching.abstracts;

#endregion

namespace evrorio.workspace.viewer {
    public partial class PictureViewer {
        #region Constructors

        /// <summary>
        /// InitializeComponent builds the XAML tree, so named parts such as Zoombox, BackgroundTile
        /// and ThumbnailBox exist only after this call; all subscriptions wait until a view model
        /// arrives in OnPropertyChanged.
        /// </summary>
        public PictureViewer() {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gives this view both logical and keyboard focus, then lets the view model raise its
        /// set-control-required event; with no view model only the focus moves. Runs on mouse-down
        /// over the background or the zoom area.
        /// </summary>
        private void InjectFocus() {
            Focus();
            Keyboard.Focus(this);

            var viewModel = ViewModel;
            if (viewModel != null) {
                viewModel.FireSetControlRequiredEvent();
            }
        }

        /// <summary>
        /// Preview events are used so the handlers run even when a child control handles the click.
        /// Reads ViewModel, so a PictureDocumentViewModel must already be in DataContext.
        /// </summary>
        private void RegisterEvents() {
            BackgroundTile.PreviewMouseDown += BackgroundTile_OnPreviewMouseDown;
            Zoombox.PreviewMouseDown += ZoomboxOnPreviewMouseDown;
            ViewModel.ArchiveChanged += OnArchiveChanged;
        }

        /// <summary>
        /// Takes the view model as a parameter because, once DataContext has changed, the ViewModel
        /// property already returns the new one, and the handler must be removed from the old one.
        /// </summary>
        private void UnregisterEvents(PictureDocumentViewModel viewModel) {
            BackgroundTile.PreviewMouseDown -= BackgroundTile_OnPreviewMouseDown;
            Zoombox.PreviewMouseDown -= ZoomboxOnPreviewMouseDown;
            viewModel.ArchiveChanged -= OnArchiveChanged;
        }

        private void BackgroundTile_OnPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            InjectFocus();
        }

        private void ZoomboxOnPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            InjectFocus();
        }

        /// <summary>
        /// After the archive is replaced, the previous one may have lost its last user, so its
        /// cached data is checked for release.
        /// </summary>
        private void OnArchiveChanged(object sender, DocumentViewModel.ArchiveChangedEventArgs e) {
            OptimizeCache(e.OldArchive);
        }

        /// <summary>
        /// Frees cached image data for an archive only once no other document references it; a
        /// null archive is ignored. While this document closes it still holds the archive and is
        /// counted, so it is left out of the count. The same location keys are released from both
        /// caches.
        /// </summary>
        private void OptimizeCache(ArchiveViewModel archive) {
            // Worked case: on close, an archive held only by this document gives a count of 1
            // minus 1 = 0, so it is released. After ArchiveChanged, the old archive is no longer
            // ViewModel.Archive, so a second document still holding it gives 1 minus 0 = 1 and the
            // data is kept.
            if (archive == null||
                ViewModel.GetArchiveReferencedDocumentCount(archive) - (ViewModel.Archive == archive ? 1 : 0) != 0)
                return;

            // ToArray evaluates each item's location once, so both caches receive the identical
            // key set.
            var paths = archive.Items.Select(x => x.Model.MakeLocation()).ToArray();
            // Either cache service may be missing from ServiceManager; a missing one is simply
            // skipped.
            var memoryCache = ServiceManager.GetInstance<MemoryCacheService>();
            if (memoryCache != null)
                memoryCache.Release(paths);
            var bitmapCache = ServiceManager.GetInstance<ICacheService<BitmapSource>>();
            if (bitmapCache != null)
                bitmapCache.Release(paths);
            // ClearThumbnails applies its own check and only keeps thumbnails when more than one
            // document references the archive.
            ClearThumbnails(archive);
        }

        /// <summary>
        /// Reapplies only the background settings whose value differs from the old settings. When
        /// force is true, every setting is applied; the attach path passes the current settings as
        /// old, so without force nothing would differ and nothing would be applied.
        /// </summary>
        private void OnConfigurationChanged(PictureSettings old, bool force = false) {
            var configuration = AppConfig.Current.Picture;
            if (force || configuration.BackgroundTileType != old.BackgroundTileType)
                BackgroundTile.Background = PictureSettingsHelper.GetBackgroundTileBrushFrom(Resources, configuration.BackgroundTileType);
            if (force || configuration.IsBackgroundBlurEnabled != old.IsBackgroundBlurEnabled)
                BackgroundTile.Effect = PictureSettingsHelper.GetBackgroundTileEffectFrom(Resources, configuration.IsBackgroundBlurEnabled);
            if (force || configuration.BackgroundTileSize != old.BackgroundTileSize)
                PictureSettingsHelper.UpdateBackgroundTileSize(Resources, configuration.BackgroundTileSize);
            if (force || configuration.BackgroundTileShallowColor != old.BackgroundTileShallowColor)
                PictureSettingsHelper.UpdateBackgroundTileShallowColor(Resources, configuration.BackgroundTileShallowColor);
            if (force || configuration.BackgroundTileDeepColor    != old.BackgroundTileDeepColor   )
                PictureSettingsHelper.UpdateBackgroundTileDeepColor(Resources, configuration.BackgroundTileDeepColor);
        }

        /// <summary>
        /// All five registrations use this view as recipient, so the single Unregister(this) call
        /// removes them together. Messages reach every open viewer, so the handlers filter by view
        /// model where it matters.
        /// </summary>
        private void RegisterMessages() {
            Messenger.Default.Register<ConfigurationChangedMessage>(this, OnReceivedMessage);
            Messenger.Default.Register<NewLayoutDialogMessages.RequestSnapshot>(this, OnReceivedMessage);
            Messenger.Default.Register<WorkspaceMessages.DocumentClosing>(this, OnReceivedMessage);
            Messenger.Default.Register<PictureDocumentMessages.GetZoomMode>(this, OnReceivedMessage);
            Messenger.Default.Register<PictureDocumentMessages.SetZoomMode>(this, OnReceivedMessage);
        }

        private void UnregisterMessages() {
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// The message carries the previous picture settings; OnConfigurationChanged reads the new
        /// ones from AppConfig.
        /// </summary>
        private void OnReceivedMessage(ConfigurationChangedMessage message) {
            OnConfigurationChanged(message.OldPicture);
        }

        /// <summary>
        /// Hands NavigationSource to the message's callback; there is no sender check, so every
        /// open viewer answers the request.
        /// </summary>
        private void OnReceivedMessage(NewLayoutDialogMessages.RequestSnapshot message) {
            message.Execute(NavigationSource);
        }

        /// <summary>
        /// Closing is broadcast to all viewers; the object cast makes this a reference comparison
        /// with this view's own document. Messages are dropped first, then the thumbnail handler,
        /// and the cache is checked while ViewModel.Archive still points at the archive, which
        /// OptimizeCache subtracts from the count.
        /// </summary>
        private void OnReceivedMessage(WorkspaceMessages.DocumentClosing message) {
            if ((object)message.Document!=ViewModel)
                return;
            UnregisterMessages();
            CleanupThumbnail();
            OptimizeCache(ViewModel.Archive);
        }

        /// <summary>
        /// Only the owning view model is answered; the Zoombox holds the live zoom mode.
        /// </summary>
        private void OnReceivedMessage(PictureDocumentMessages.GetZoomMode message) {
            if (message.Sender != ViewModel)
                return;
            message.Execute(Zoombox.ZoomMode);
        }

        private void OnReceivedMessage(PictureDocumentMessages.SetZoomMode message) {
            if (message.Sender != ViewModel)
                return;
            Zoombox.ZoomFromMode(message.Content);
        }

        /// <summary>
        /// CanExecute starts false and is ORed across pictures, so the command is enabled when at
        /// least one picture's command execution exists and completed successfully. An empty
        /// Pictures list leaves it disabled. Handled stops the query from routing further.
        /// </summary>
        private void Command_CanExecuted(object sender, CanExecuteRoutedEventArgs e) {
            foreach (var picture in ViewModel.Pictures) {
                var execution = picture.Command.Execution;
                e.CanExecute |= (execution != null) && execution.IsSuccessfullyCompleted;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The cast throws unless the parameter is a PictureViewMode; the matching CanExecute
        /// handler checks the type.
        /// </summary>
        private void Commands_ChangeViewMode_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ViewModel.DesiredViewMode = (PictureViewMode)e.Parameter;
        }
        private void Commands_ChangeViewMode_CanExecuted(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            // Disabled for a wrong parameter type and for the mode already desired, so the entry
            // for the current mode is greyed out.
            e.CanExecute = (e.Parameter is PictureViewMode) && (((PictureViewMode)e.Parameter) != ViewModel.DesiredViewMode);
        }

        private void Commands_ToggleViewMode_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ViewModel.ToggleViewMode();
        }
        private void Commands_ToggleViewMode_CanExecuted(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void Commands_ChangeViewOrientation_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ViewModel.ViewOrientation = (PictureViewOrientation)e.Parameter;
        }
        private void Commands_ChangeViewOrientation_CanExecuted(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            // Same rule as view mode: enabled only for a PictureViewOrientation other than the
            // current one.
            e.CanExecute = (e.Parameter is PictureViewOrientation) && (((PictureViewOrientation)e.Parameter) != ViewModel.ViewOrientation);
        }

        private void Commands_ToggleViewOrientation_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ViewModel.ToggleViewOrientation();
        }
        private void Commands_ToggleViewOrientation_CanExecuted(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void Command_ZoomIn_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Zoombox.ZoomIn();
        }
        private void Command_ZoomIn_CanExecuted(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            // The Zoombox reports whether it has reached its zoom limit, which disables the
            // command.
            e.CanExecute = Zoombox.CanZoomIn;
        }

        private void Command_ZoomOut_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Zoombox.ZoomOut();
        }
        private void Command_ZoomOut_CanExecuted(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = Zoombox.CanZoomOut;
        }

        /// <summary>
        /// Each zoom command copies the Zoombox's resulting mode back into the view model, which is
        /// what OnPropertyChanged restores through ZoomFromMode when the view model is attached
        /// again.
        /// </summary>
        private void Commands_Actual_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Zoombox.ZoomToActual();
            ViewModel.ZoomMode = Zoombox.ZoomMode;
        }
        private void Commands_Actual_CanExecuted(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = (Zoombox.ZoomMode != ZoomboxZoomMode.Actual);
        }

        private void Commands_FitToHeight_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Zoombox.FitToHeight();
            ViewModel.ZoomMode = Zoombox.ZoomMode;
        }
        private void Commands_FitToHeight_CanExecuted(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = (Zoombox.ZoomMode != ZoomboxZoomMode.FitToHeight);
        }

        private void Commands_FitToWidth_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Zoombox.FitToWidth();
            ViewModel.ZoomMode = Zoombox.ZoomMode;
        }
        private void Commands_FitToWidth_CanExecuted(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = (Zoombox.ZoomMode != ZoomboxZoomMode.FitToWidth);
        }

        private void Commands_Fit_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Zoombox.Fit();
            ViewModel.ZoomMode = Zoombox.ZoomMode;
        }
        private void Commands_Fit_CanExecuted(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = (Zoombox.ZoomMode != ZoomboxZoomMode.Fit);
        }

        private void Commands_ChangeZoomMode_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Zoombox.ZoomFromMode((ZoomboxZoomMode)e.Parameter);
            ViewModel.ZoomMode = Zoombox.ZoomMode;
        }

        private void Commands_ChangeZoomMode_CanExecuted(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            // Enabled only for a ZoomboxZoomMode parameter that differs from the Zoombox's current
            // mode.
            e.CanExecute = (e.Parameter != null) && (e.Parameter is ZoomboxZoomMode) && (((ZoomboxZoomMode)e.Parameter) != Zoombox.ZoomMode);
        }

        private void Command_NextItem_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // Navigation commands forward to the view model's own command objects with no
            // parameter.
            ViewModel.NavigationCommands.NextItem.Execute(null);
        }
        private void Command_PreviousItem_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ViewModel.NavigationCommands.PreviousItem.Execute(null);
        }
        private void Command_HomeItem_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ViewModel.NavigationCommands.HomeItem.Execute(null);
        }
        private void Command_EndItem_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ViewModel.NavigationCommands.EndItem.Execute(null);
        }

        /// <summary>
        /// Applies the stored angle to the shared transform and uses it as a LayoutTransform, so
        /// layout measures the rotated content rather than only drawing it rotated.
        /// </summary>
        private void SetupRotation() {
            _rotateTransform.Angle        =  ViewModel.RotationAngle;
            NavigationSource.LayoutTransform = _rotateTransform;
        }

        /// <summary>
        /// RotationAmount values are degrees, and counter-clockwise rotation negates them.
        /// </summary>
        private void Rotate(RotationOrientation orientation, RotationAmount amount) {
            var degree = (int)amount;
            if(orientation == RotationOrientation.CounterClockwise)
                degree = degree * -1;

            // C# remainder keeps the sign, so the angle stays between -359 and 359: 0 turned
            // counter-clockwise by 90 gives -90, while 270 turned clockwise by 90 gives 360 % 360
            // = 0. The view model and the transform receive the same value so they stay in step.
            var angle              = ((int)System.Math.Round(_rotateTransform.Angle) + degree) % 360;
            ViewModel.RotationAngle = angle;
            _rotateTransform.Angle  = angle;
        }

        /// <summary>
        /// One transform per view, reused by SetupRotation for every view model attached to it.
        /// </summary>
        private readonly RotateTransform _rotateTransform = new RotateTransform();
        private void Command_RotateClockwise_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // The command parameter must be a RotationAmount; the cast throws otherwise, and
            // CanExecute does not check it.
            Rotate(RotationOrientation.Clockwise, (RotationAmount)e.Parameter);
        }
        private void Command_RotateClockwise_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void Command_RotateCounterClockwise_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Rotate(RotationOrientation.CounterClockwise, (RotationAmount)e.Parameter);
        }
        private void Command_RotateCounterClockwise_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void ToggleFullscreen() {
            DockingManager manager;
            // Without a docking manager the toggle does nothing and the fullscreen flag is
            // unchanged.
            if (!TryGetDockingManager(out manager))
                return;

            if(_isFullscreen) {
                // Restores the first floating document window whose root is a
                // PictureDocumentViewModel marked IsControlling, using the placement saved when
                // fullscreen was entered.
                foreach (var window in manager.FloatingWindows.ToArray()) {
                    var floatingWindow = window.Model as LayoutDocumentFloatingWindow;
                    if (floatingWindow == null) continue;

                    var pictureViewModel = floatingWindow.RootDocument?.Content as PictureDocumentViewModel;
                    if (pictureViewModel == null) continue;
                    if (!pictureViewModel.IsControlling) continue;

                    window.WindowStyle = _lastDocumentInfo.Style;
                    window.WindowState = _lastDocumentInfo.State;
                    window.ResizeMode  = _lastDocumentInfo.ResizeMode;
                    window.Left        = _lastDocumentInfo.Bounds.Left;
                    window.Top         = _lastDocumentInfo.Bounds.Top;
                    window.Width       = _lastDocumentInfo.Bounds.Width;
                    window.Height      = _lastDocumentInfo.Bounds.Height;

                    // A document that was already floating only needs its window placement back.
                    if (_lastDocumentInfo.IsFloating)
                        break;

                    var layout = _lastDocumentInfo.Parent as LayoutDocumentPane;
                    if (layout == null)
                        break;

                    // The insert branch runs only when Index lies in [0, ChildrenCount), where
                    // range equals Index. Example: Index 2 with 3 children inserts at 2 and
                    // selects it; Index -1 or 5 with 3 children appends and selects index 2.
                    var range = System.Math.Min(_lastDocumentInfo.Index, layout.ChildrenCount);
                    if ((0 <= _lastDocumentInfo.Index) &&
                        (_lastDocumentInfo.Index < layout.ChildrenCount)) {
                        layout.Children.Insert(range, floatingWindow.RootDocument);
                        layout.SelectedContentIndex = range;
                    }
                    else {
                        layout.Children.Add(floatingWindow.RootDocument);
                        layout.SelectedContentIndex = layout.ChildrenCount - 1;
                    }
                    break;
                }
                // The flag is cleared even when no window matched, so the next toggle enters
                // fullscreen again.
                _isFullscreen = false;
            }
            else {
                // Finds this document's layout content by ContentId and records where it sat
                // before floating it.
                _lastDocumentInfo = null;
                var documentInfo  = new DocumentInfo();
                foreach (LayoutContent content in manager.Layout.Descendents().OfType<LayoutContent>().ToArray()) {
                    if (content.ContentId != ViewModel.ContentId)
                        continue;

                    documentInfo.Parent    = content.Parent;
                    documentInfo.IsFloating = content.IsFloating;
                    if (!content.IsFloating) {
                        // The pane index is read before Float, which takes the content out of its
                        // pane.
                        for (int loop = 0; loop < content.Parent.ChildrenCount; loop++) {
                            if (content == content.Parent.Children.ElementAt(loop))
                                documentInfo.Index = loop;
                        }
                        content.Float();
                    }

                    // Looks for the floating window now hosting the content, saves its style,
                    // state, resize mode and bounds, then turns it into a borderless, fixed-size
                    // window covering the whole virtual screen across all monitors.
                    foreach (var window in manager.FloatingWindows.ToArray()) {
                        var floatingWindow = window.Model as LayoutDocumentFloatingWindow;
                        if (floatingWindow == null || content != floatingWindow.RootDocument)
                            continue;

                        documentInfo.Style      = window.WindowStyle;
                        documentInfo.State      = window.WindowState;
                        documentInfo.ResizeMode = window.ResizeMode;
                        documentInfo.Bounds     = new Rect(new Point(window.Left, window.Top), new Size(window.Width, window.Height));
                        // Saved placement is stored only once a hosting window is found; otherwise
                        // it stays null and fullscreen is not entered.
                        _lastDocumentInfo       = documentInfo;

                        window.WindowStyle = WindowStyle.None;
                        // A maximized or minimized window is returned to Normal so the bounds set
                        // below take effect.
                        if (window.WindowState != WindowState.Normal)
                            window.WindowState = WindowState.Normal;
                        window.ResizeMode  = ResizeMode.NoResize;
                        window.Left        = SystemParameters.VirtualScreenLeft;
                        window.Top         = SystemParameters.VirtualScreenTop;
                        window.Width       = SystemParameters.VirtualScreenWidth;
                        window.Height      = SystemParameters.VirtualScreenHeight;

                        _isFullscreen       = true;
                        return;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Sends a request carrying a callback; Messenger.Send runs recipients synchronously, so
        /// manager is filled before the return. The result is false when no recipient answered or
        /// one answered with null.
        /// </summary>
        private bool TryGetDockingManager(out DockingManager result) {
            DockingManager manager = null;
            Messenger.Default.Send(new WorkspaceMessages.GetDockingManager(response => manager = response));
            return (result = manager) != null;
        }

        /// <summary>
        /// SetupThumbnail and CleanupThumbnail are paired; OnPropertyChanged and document closing
        /// call the cleanup.
        /// </summary>
        private void SetupThumbnail() {
            ThumbnailBox.SelectionChanged += ThumbnailBox_OnSelectionChanged;
        }

        private void CleanupThumbnail() {
            ThumbnailBox.SelectionChanged -= ThumbnailBox_OnSelectionChanged;
        }

        /// <summary>
        /// Keeps the selected thumbnail visible whenever selection moves, for example through
        /// navigation commands.
        /// </summary>
        private void ThumbnailBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (ThumbnailBox.SelectedItem != null)
                ThumbnailBox.ScrollIntoView(ThumbnailBox.SelectedItem);
        }

        /// <summary>
        /// Maps the double-clicked thumbnail to its position in the list, makes it the current item
        /// and loads it. Handled marks the click as consumed.
        /// </summary>
        private void ThumbnailBox_Item_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var content = (e.Source as ListBoxItem)?.Content;
            var item = content as ArchiveItemViewModel;
            if (item == null)
                return;

            var index = ThumbnailBox.Items.IndexOf(item);
            if (index != -1) {
                ViewModel.CurrentItemIndex = index;
                ViewModel.Load();
            }
            e.Handled = true;
        }
        /// <summary>
        /// Thumbnails are kept while more than one document references the archive; a null archive
        /// is ignored.
        /// </summary>
        private void ClearThumbnails(ArchiveViewModel archive) {
            if ((archive == null) ||
                (ViewModel.GetArchiveReferencedDocumentCount(archive) > 1)) {
                return;
            }
            ThumbnailManager.ClearThumbnails(archive);
        }

        #endregion

        #region Property Overrides

        /// <summary>
        /// Double-clicks inside the thumbnail list are left to the item handler, and only a left
        /// double-click toggles fullscreen.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e) {
            var dependencyObject = e.OriginalSource as DependencyObject;
            if (dependencyObject != null) {
                var listbox = dependencyObject.FindVisualAncestor<ListBox>();
                if (ThumbnailBox == listbox)
                    return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
                ToggleFullscreen();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs args) {
            if (args.Property == FrameworkElement.DataContextProperty) {
                // The old view model's subscriptions are dropped first, so none is made twice.
                if (args.OldValue is PictureDocumentViewModel oldViewModel) {
                    UnregisterMessages();
                    UnregisterEvents(oldViewModel);
                    CleanupThumbnail();
                }
                // Any other DataContext type leaves the view detached after the old subscriptions
                // are dropped. A new view model gets forced settings, fresh subscriptions, and its
                // saved zoom mode and rotation.
                if (DataContext is PictureDocumentViewModel) {
                    OnConfigurationChanged(AppConfig.Current.Picture, true);
                    RegisterMessages();
                    RegisterEvents();
                    Zoombox.ZoomFromMode(ViewModel.ZoomMode);
                    SetupRotation();
                    SetupThumbnail();
                }
            }
            base.OnPropertyChanged(args);
        }

        /// <summary>
        /// The wheel over the thumbnail list is left to the list for scrolling. Elsewhere, with the
        /// left button up, a negative delta (wheel down) moves to the next item and a positive
        /// delta moves to the previous one; a zero delta does nothing.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e) {
            var dependencyObject = e.OriginalSource as DependencyObject;
            if (dependencyObject != null) {
                var listbox = dependencyObject.FindVisualAncestor<ListBox>();
                if (ThumbnailBox == listbox)
                    return;
            }

            if (e.LeftButton != MouseButtonState.Pressed) {
                if (0 > e.Delta)
                    ViewModel.NavigationCommands.NextItem.Execute(null);
                else if (0 < e.Delta)
                    ViewModel.NavigationCommands.PreviousItem.Execute(null);
            }
        }

        #endregion

        #region Nested type: DocumentInfo

        /// <summary>
        /// Placement saved on entering fullscreen and read on leaving it. An Index of -1 means no
        /// pane position was recorded, which makes restoration append the document.
        /// </summary>
        private sealed class DocumentInfo {
            #region Properties

            public bool IsFloating { get; set; }

            public ILayoutContainer Parent { get; set; }

            public int Index { get; set; } = -1;

            public System.Windows.WindowState State { get; set; }

            public System.Windows.WindowStyle Style { get; set; }

            public System.Windows.ResizeMode ResizeMode { get; set; }

            public Rect Bounds { get; set; }

            #endregion
        }

        #endregion

        /// <summary>
        /// True only between a successful entry into fullscreen and the next toggle;
        /// _lastDocumentInfo holds the placement for that span.
        /// </summary>
        private bool _isFullscreen;
        private DocumentInfo _lastDocumentInfo;

        #region Properties

        /// <summary>
        /// A null DataContext yields null; any other non-view-model type makes the cast throw.
        /// </summary>
        private PictureDocumentViewModel ViewModel => (PictureDocumentViewModel)DataContext;

        public enum RotationOrientation : int {
            Clockwise        = 0,
            CounterClockwise = 1
        }
        /// <summary>
        /// The numeric values are used directly as degrees by Rotate.
        /// </summary>
        public enum RotationAmount : int {
            Half = 180,
            Quad =  90
        }

        #endregion
    }
}
