// Stand-in for AvalonDock 2.x, written for this project: only the members the project calls.
// The container the DockingManager makes for each content: the style from
// LayoutItemContainerStyleSelector is applied to it. Its DataContext is the LayoutItem itself and
// Model is the shown object, so style setters bind through Model (see DockingManager.cs).
// It is never shown itself: the tab header binds to Title, ToolTip, Visibility and CloseCommand,
// and the tab body is a ContentPresenter showing Model with the selected DataTemplate.

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// A single concrete class serves both documents and tool panes here. AvalonDock instead has an
    /// abstract LayoutItem with LayoutDocumentItem and LayoutAnchorableItem under it. Only Title,
    /// ContentId, IsSelected, IsActive and CloseCommand are declared, so style setters for other
    /// AvalonDock item properties, such as IconSource or CanClose, have nothing to set.
    /// </summary>
    public class LayoutItem : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(LayoutItem), new PropertyMetadata(null));

        public static readonly DependencyProperty ContentIdProperty = DependencyProperty.Register(
            nameof(ContentId), typeof(string), typeof(LayoutItem),
            new PropertyMetadata(null, OnContentIdChanged));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(LayoutItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsSelectedChanged));

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(LayoutItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsActiveChanged));

        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(
            nameof(CloseCommand), typeof(ICommand), typeof(LayoutItem),
            new PropertyMetadata(null, OnCloseCommandChanged));

        private readonly DockingManager _manager;
        private Button _closeButton;
        private ContentControl _host;

        internal LayoutItem(DockingManager manager, object model)
        {
            _manager = manager;
            Model = model;
            DataContext = this;
            Presenter = new ContentPresenter { Content = model, DataContext = model };
            Tab = new TabItem { Header = CreateHeader(), Tag = this };
            Tab.SetBinding(ToolTipProperty, new Binding { Path = new PropertyPath(ToolTipProperty), Source = this });
            Tab.SetBinding(VisibilityProperty, new Binding { Path = new PropertyPath(VisibilityProperty), Source = this });
        }

        /// <summary>The shown object: the item of DocumentsSource/AnchorablesSource.</summary>
        public object Model { get; }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>Copied to the content's ContentId, which the serializer writes.</summary>
        public string ContentId
        {
            get { return (string)GetValue(ContentIdProperty); }
            set { SetValue(ContentIdProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>Run by the close button of a document tab, which shows only when it is set.</summary>
        public ICommand CloseCommand
        {
            get { return (ICommand)GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }

        internal LayoutContent LayoutElement { get; private set; }

        internal TabItem Tab { get; }

        internal ContentPresenter Presenter { get; }

        /// <summary>
        /// Ties the item to a content. A new item keeps the view model's selection unless the
        /// content is selected or active; an item moved to a new content (after loading a layout)
        /// takes the content's values.
        /// </summary>
        internal void Attach(LayoutContent content)
        {
            if (LayoutElement == content)
            {
                return;
            }

            bool isNew = LayoutElement == null;
            if (LayoutElement != null)
            {
                LayoutElement.PropertyChanged -= LayoutElement_PropertyChanged;
            }

            LayoutElement = content;
            content.PropertyChanged += LayoutElement_PropertyChanged;
            if (!string.IsNullOrEmpty(ContentId))
            {
                content.ContentId = ContentId;
            }

            if (isNew && !content.IsSelected)
            {
                content.IsSelected = IsSelected;
            }
            else
            {
                SetCurrentValue(IsSelectedProperty, content.IsSelected);
            }

            if (isNew && !content.IsActive)
            {
                content.IsActive = IsActive;
            }
            else
            {
                SetCurrentValue(IsActiveProperty, content.IsActive);
            }

            UpdateCloseButton();
        }

        internal void Detach()
        {
            if (LayoutElement != null)
            {
                LayoutElement.PropertyChanged -= LayoutElement_PropertyChanged;
                LayoutElement = null;
            }

            ShowIn(null);
            ClearValue(StyleProperty);
        }

        /// <summary>Puts the view into a tab or a floating window, taking it out of the old one.</summary>
        internal void ShowIn(ContentControl host)
        {
            if (_host == host)
            {
                return;
            }

            if (_host != null && _host.Content == Presenter)
            {
                _host.Content = null;
            }

            _host = host;
            if (_host != null)
            {
                _host.Content = Presenter;
            }
        }

        private FrameworkElement CreateHeader()
        {
            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding { Path = new PropertyPath(TitleProperty), Source = this });

            _closeButton = new Button
            {
                Content = "x",
                Margin = new Thickness(6, 0, 0, 0),
                Padding = new Thickness(3, 0, 3, 0),
                Focusable = false,
                Visibility = Visibility.Collapsed
            };
            _closeButton.SetBinding(Button.CommandProperty, new Binding { Path = new PropertyPath(CloseCommandProperty), Source = this });

            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(title);
            header.Children.Add(_closeButton);
            return header;
        }

        private void UpdateCloseButton()
        {
            // With no CloseCommand set, a document tab gets no close button, and tool pane tabs
            // never get one. In AvalonDock the item falls back to a built-in close command, so
            // document tabs can be closed even when nothing is bound.
            bool closable = CloseCommand != null && LayoutElement is LayoutDocument;
            _closeButton.Visibility = closable ? Visibility.Visible : Visibility.Collapsed;
        }

        private void LayoutElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var content = (LayoutContent)sender;
            if (e.PropertyName == nameof(LayoutContent.IsSelected) && IsSelected != content.IsSelected)
            {
                SetCurrentValue(IsSelectedProperty, content.IsSelected);
            }
            else if (e.PropertyName == nameof(LayoutContent.IsActive) && IsActive != content.IsActive)
            {
                SetCurrentValue(IsActiveProperty, content.IsActive);
            }

            _manager.OnContentChanged(this, e.PropertyName);
        }

        private static void OnContentIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (LayoutItem)d;
            var contentId = (string)e.NewValue;
            if (item.LayoutElement != null && !string.IsNullOrEmpty(contentId))
            {
                item.LayoutElement.ContentId = contentId;
            }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (LayoutItem)d;
            if (item.LayoutElement != null)
            {
                item.LayoutElement.IsSelected = (bool)e.NewValue;
            }
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (LayoutItem)d;
            if (item.LayoutElement != null)
            {
                item.LayoutElement.IsActive = (bool)e.NewValue;
            }
        }

        private static void OnCloseCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutItem)d).UpdateCloseButton();
        }
    }
}
