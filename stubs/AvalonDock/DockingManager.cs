// Stand-in for AvalonDock 2.x, written for this project: only the members the project calls.
//
// The DockingManager shows the panes of Layout.RootPanel side by side, left to right, each as a
// TabControl: the tool panes (LayoutAnchorables) with their tabs at the bottom, the documents
// with their tabs at the top and a close button on each tab. A floated document gets a
// LayoutFloatingWindowControl. Each item of DocumentsSource / AnchorablesSource becomes a
// LayoutDocument / LayoutAnchorable whose Content is the item; contents are matched to items by
// reference, so an item is never shown twice.
//
// Binding convention for the styles that LayoutItemContainerStyleSelector returns:
// the style is applied to a Controls.LayoutItem (Style TargetType="{x:Type xcad:LayoutItem}").
// The LayoutItem's DataContext is the LayoutItem itself and its Model property is the item of the
// source (the view model), so setters bind through Model:
//   <Setter Property="Title" Value="{Binding Model.Title}" />
//   <Setter Property="ToolTip" Value="{Binding Model.ToolTip}" />
//   <Setter Property="ContentId" Value="{Binding Model.ContentId}" />
//   <Setter Property="IsSelected" Value="{Binding Model.IsSelected}" />  (two-way by default)
//   <Setter Property="IsActive" Value="{Binding Model.IsActive}" />      (two-way by default)
//   <Setter Property="CloseCommand" Value="{Binding Model.CloseCommand}" />
//   <Setter Property="Visibility" Value="{Binding Model.IsVisible, Converter=...}" />
// LayoutItemTemplateSelector picks the DataTemplate of the view; inside it the DataContext is the
// view model. Both selectors are called as SelectX(item of the source, LayoutItem).
//
// ActiveContent follows the selected document tab, and setting it selects the matching tab.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout.Serialization")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Controls")]

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : Control
    {
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(
            nameof(DocumentsSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register(
            nameof(AnchorablesSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(
            nameof(ActiveContent), typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnActiveContentChanged));

        public static readonly DependencyProperty LayoutItemTemplateSelectorProperty = DependencyProperty.Register(
            nameof(LayoutItemTemplateSelector), typeof(DataTemplateSelector), typeof(DockingManager),
            new PropertyMetadata(null, OnSelectorChanged));

        public static readonly DependencyProperty LayoutItemContainerStyleSelectorProperty = DependencyProperty.Register(
            nameof(LayoutItemContainerStyleSelector), typeof(StyleSelector), typeof(DockingManager),
            new PropertyMetadata(null, OnSelectorChanged));

        private readonly Grid _grid = new Grid();
        private readonly List<ILayoutContainer> _shownPanes = new List<ILayoutContainer>();
        private readonly Dictionary<ILayoutContainer, TabControl> _paneTabs = new Dictionary<ILayoutContainer, TabControl>();
        private readonly List<LayoutFloatingWindowControl> _floatingWindows = new List<LayoutFloatingWindowControl>();
        private Dictionary<object, LayoutItem> _items = new Dictionary<object, LayoutItem>(ReferenceComparer.Instance);
        private LayoutRoot _layout;
        private bool _refreshing;
        private bool _refreshAgain;
        private bool _syncingTabs;
        private bool _activating;

        static DockingManager()
        {
            // There is no theme style: the manager builds its visuals in code and hosts them itself.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DockingManager), new FrameworkPropertyMetadata(typeof(DockingManager)));
        }

        public DockingManager()
        {
            AddVisualChild(_grid);
            AddLogicalChild(_grid);
            Layout = new LayoutRoot();
        }

        /// <summary>
        /// Layout is a plain property here, not a dependency property as in AvalonDock, so it
        /// cannot be the target of a binding or a style setter. Setting it reconciles the sources
        /// and redraws.
        /// </summary>
        public LayoutRoot Layout
        {
            get { return _layout; }
            set
            {
                if (_layout == value)
                {
                    return;
                }

                if (_layout != null)
                {
                    _layout.Updated -= Layout_Updated;
                }

                _layout = value;
                if (_layout != null)
                {
                    _layout.Updated += Layout_Updated;
                }

                ReconcileSources();
                Refresh();
            }
        }

        public IEnumerable DocumentsSource
        {
            get { return (IEnumerable)GetValue(DocumentsSourceProperty); }
            set { SetValue(DocumentsSourceProperty, value); }
        }

        public IEnumerable AnchorablesSource
        {
            get { return (IEnumerable)GetValue(AnchorablesSourceProperty); }
            set { SetValue(AnchorablesSourceProperty, value); }
        }

        /// <summary>The Content of the active LayoutContent (the selected document).</summary>
        public object ActiveContent
        {
            get { return GetValue(ActiveContentProperty); }
            set { SetValue(ActiveContentProperty, value); }
        }

        public DataTemplateSelector LayoutItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(LayoutItemTemplateSelectorProperty); }
            set { SetValue(LayoutItemTemplateSelectorProperty, value); }
        }

        public StyleSelector LayoutItemContainerStyleSelector
        {
            get { return (StyleSelector)GetValue(LayoutItemContainerStyleSelectorProperty); }
            set { SetValue(LayoutItemContainerStyleSelectorProperty, value); }
        }

        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows => _floatingWindows.ToArray();

        protected override int VisualChildrenCount => 1;

        protected override IEnumerator LogicalChildren => new object[] { _grid }.GetEnumerator();

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            return _grid;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _grid.Measure(constraint);
            return _grid.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _grid.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        #region Layout changes (used by the serializer and the layout items)

        /// <summary>Takes every content out of the layout; empty panes stay.</summary>
        internal void ClearContents()
        {
            foreach (LayoutContent content in AllContents().ToList())
            {
                LayoutTree.Detach(content);
            }
        }

        /// <summary>
        /// Puts a content read by the serializer into the layout. If its Content is already shown
        /// by another content, that one takes the saved values instead.
        /// </summary>
        internal void Restore(LayoutContent model)
        {
            LayoutContent existing = AllContents().FirstOrDefault(content => ReferenceEquals(content.Content, model.Content));
            bool isFloating = model.IsFloating;
            if (existing == null)
            {
                PaneFor(model).Add(model);
                if (isFloating)
                {
                    model.Float();
                }

                return;
            }

            if (string.IsNullOrEmpty(existing.ContentId))
            {
                existing.ContentId = model.ContentId;
            }

            existing.IsSelected = model.IsSelected;
            existing.IsActive = model.IsActive;
            existing.IsLastFocusedDocument = model.IsLastFocusedDocument;
            if (isFloating)
            {
                existing.Float();
            }
        }

        /// <summary>
        /// Makes the layout hold one content per item of each source: items not in the layout get
        /// a new content, and contents whose item left the source leave the layout. Contents with
        /// no Content (declared in XAML) are left alone.
        /// </summary>
        internal void ReconcileSources()
        {
            if (_layout == null)
            {
                return;
            }

            _layout.BeginChange();
            try
            {
                Reconcile<LayoutDocument>(DocumentsSource);
                Reconcile<LayoutAnchorable>(AnchorablesSource);
            }
            finally
            {
                _layout.EndChange();
            }
        }

        /// <summary>Docks back the document of a floating window the user closed.</summary>
        internal void DockBack(LayoutFloatingWindowControl window)
        {
            _floatingWindows.Remove(window);
            LayoutDocument document = (window.Model as LayoutDocumentFloatingWindow)?.RootDocument;
            if (document != null && _layout != null)
            {
                PaneFor(document).Add(document);
            }
        }

        /// <summary>Called by a LayoutItem when its content's IsSelected or IsActive changed.</summary>
        internal void OnContentChanged(LayoutItem item, string propertyName)
        {
            LayoutContent content = item.LayoutElement;
            if (propertyName == nameof(LayoutContent.IsSelected))
            {
                if (!content.IsSelected || _syncingTabs)
                {
                    return;
                }

                TabControl tabs = TabsOf(content);
                if (tabs != null && tabs.SelectedItem != item.Tab)
                {
                    tabs.SelectedItem = item.Tab;
                }
            }
            else if (propertyName == nameof(LayoutContent.IsActive))
            {
                if (content.IsActive)
                {
                    Activate(content);
                }
                else if (!_activating && content.Content != null && ReferenceEquals(ActiveContent, content.Content))
                {
                    SetCurrentValue(ActiveContentProperty, null);
                }
            }
        }

        private void Reconcile<T>(IEnumerable source)
            where T : LayoutContent, new()
        {
            if (source == null)
            {
                return;
            }

            List<object> items = source.Cast<object>().ToList();
            List<T> present = AllContents().OfType<T>().ToList();
            foreach (T content in present)
            {
                if (content.Content != null && !items.Any(item => ReferenceEquals(item, content.Content)))
                {
                    LayoutTree.Detach(content);
                }
            }

            foreach (object item in items)
            {
                // Every new content goes straight into the first pane of its kind. AvalonDock
                // first offers it to the LayoutUpdateStrategy, if one is set, before placing it
                // itself.
                if (!present.Any(content => ReferenceEquals(content.Content, item)))
                {
                    var content = new T { Content = item };
                    PaneFor(content).Add(content);
                }
            }
        }

        /// <summary>
        /// The first pane of the content's kind in the root panel, created if there is none: the
        /// anchorable pane goes to the left, the document pane to the right.
        /// </summary>
        private IList<LayoutContent> PaneFor(LayoutContent content)
        {
            if (_layout.RootPanel == null)
            {
                _layout.RootPanel = new LayoutPanel();
            }

            IList<ILayoutElement> panes = _layout.RootPanel.Children;
            if (content is LayoutAnchorable)
            {
                LayoutAnchorablePane anchorablePane = panes.OfType<LayoutAnchorablePane>().FirstOrDefault();
                if (anchorablePane == null)
                {
                    anchorablePane = new LayoutAnchorablePane();
                    panes.Insert(0, anchorablePane);
                }

                return anchorablePane.Children;
            }

            LayoutDocumentPane documentPane = panes.OfType<LayoutDocumentPane>().FirstOrDefault();
            if (documentPane == null)
            {
                documentPane = new LayoutDocumentPane();
                panes.Add(documentPane);
            }

            return documentPane.Children;
        }

        private IEnumerable<LayoutContent> AllContents()
        {
            return _layout == null ? Enumerable.Empty<LayoutContent>() : _layout.Descendents().OfType<LayoutContent>();
        }

        /// <summary>
        /// Makes content the active one: the others lose IsActive, it gets selected, and
        /// ActiveContent becomes its Content.
        /// </summary>
        private void Activate(LayoutContent content)
        {
            if (_activating)
            {
                return;
            }

            _activating = true;
            try
            {
                foreach (LayoutContent other in AllContents().ToList())
                {
                    if (other != content)
                    {
                        other.IsActive = false;
                    }

                    if (content is LayoutDocument && other is LayoutDocument)
                    {
                        other.IsLastFocusedDocument = other == content;
                    }
                }

                content.IsActive = true;
                content.IsSelected = true;
                SetCurrentValue(ActiveContentProperty, content.Content);
            }
            finally
            {
                _activating = false;
            }
        }

        #endregion

        #region Visuals

        private void Layout_Updated(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Brings the items, tabs and floating windows in line with the layout. A change made
        /// while refreshing runs another pass.
        /// </summary>
        private void Refresh()
        {
            if (_refreshing)
            {
                _refreshAgain = true;
                return;
            }

            _refreshing = true;
            try
            {
                do
                {
                    _refreshAgain = false;
                    RefreshOnce();
                }
                while (_refreshAgain);
            }
            finally
            {
                _refreshing = false;
            }
        }

        private void RefreshOnce()
        {
            List<LayoutContent> contents = AllContents().ToList();
            // Only the panes lying directly in RootPanel are shown, and always side by side from
            // left to right. AvalonDock honours the panel's Orientation and also shows nested
            // panels and pane groups, which are passed over here.
            List<ILayoutContainer> panes = _layout?.RootPanel == null
                ? new List<ILayoutContainer>()
                : _layout.RootPanel.Children.Where(pane => pane is LayoutDocumentPane || pane is LayoutAnchorablePane).Cast<ILayoutContainer>().ToList();
            _syncingTabs = true;
            try
            {
                UpdateItems(contents);
                if (!panes.SequenceEqual(_shownPanes))
                {
                    RebuildPanes(panes);
                }

                UpdateTabs(panes);
                UpdateFloatingWindows();
                foreach (ILayoutContainer pane in panes)
                {
                    UpdateSelection(pane);
                }
            }
            finally
            {
                _syncingTabs = false;
            }

            // The active content: one marked active, else the one ActiveContent names, else the
            // selected document.
            LayoutContent active = contents.FirstOrDefault(content => content.IsActive)
                ?? contents.FirstOrDefault(content => content.Content != null && ReferenceEquals(content.Content, ActiveContent))
                ?? SelectedDocument(panes);
            if (active != null)
            {
                Activate(active);
            }
            else
            {
                SetCurrentValue(ActiveContentProperty, null);
            }
        }

        /// <summary>
        /// One LayoutItem per shown object, kept while the object stays in the layout so its view
        /// is built once; contents without Content get an item of their own.
        /// </summary>
        private void UpdateItems(List<LayoutContent> contents)
        {
            var items = new Dictionary<object, LayoutItem>(ReferenceComparer.Instance);
            foreach (LayoutContent content in contents)
            {
                object key = content.Content ?? content;
                if (items.ContainsKey(key))
                {
                    continue;
                }

                LayoutItem item;
                if (!_items.TryGetValue(key, out item))
                {
                    item = new LayoutItem(this, content.Content);
                    ApplySelectors(item);
                }

                item.Attach(content);
                items.Add(key, item);
            }

            foreach (KeyValuePair<object, LayoutItem> pair in _items)
            {
                if (!items.ContainsKey(pair.Key))
                {
                    pair.Value.Detach();
                }
            }

            _items = items;
        }

        private void RebuildPanes(List<ILayoutContainer> panes)
        {
            _grid.Children.Clear();
            _grid.ColumnDefinitions.Clear();
            foreach (ILayoutContainer pane in panes)
            {
                if (_grid.ColumnDefinitions.Count > 0)
                {
                    _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    var splitter = new GridSplitter
                    {
                        Width = 4,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        ResizeBehavior = GridResizeBehavior.PreviousAndNext
                    };
                    Grid.SetColumn(splitter, _grid.ColumnDefinitions.Count - 1);
                    _grid.Children.Add(splitter);
                }

                bool isDocumentPane = pane is LayoutDocumentPane;
                // A tool pane column is a fixed 250 pixels and the document column takes the rest.
                // In AvalonDock, each pane's width comes from its DockWidth in the layout model.
                _grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = isDocumentPane ? new GridLength(1, GridUnitType.Star) : new GridLength(250)
                });

                TabControl tabs;
                if (!_paneTabs.TryGetValue(pane, out tabs))
                {
                    tabs = new TabControl { TabStripPlacement = isDocumentPane ? Dock.Top : Dock.Bottom };
                    tabs.SelectionChanged += Tabs_SelectionChanged;
                    _paneTabs.Add(pane, tabs);
                }

                Grid.SetColumn(tabs, _grid.ColumnDefinitions.Count - 1);
                _grid.Children.Add(tabs);
            }

            foreach (ILayoutContainer pane in _paneTabs.Keys.ToList())
            {
                if (!panes.Contains(pane))
                {
                    TabControl tabs = _paneTabs[pane];
                    tabs.SelectionChanged -= Tabs_SelectionChanged;
                    tabs.Items.Clear();
                    _paneTabs.Remove(pane);
                }
            }

            _shownPanes.Clear();
            _shownPanes.AddRange(panes);
        }

        private void UpdateTabs(List<ILayoutContainer> panes)
        {
            var wanted = new Dictionary<TabControl, List<TabItem>>();
            foreach (ILayoutContainer pane in panes)
            {
                var tabItems = new List<TabItem>();
                foreach (LayoutContent content in pane.Children.OfType<LayoutContent>())
                {
                    LayoutItem item = ItemOf(content);
                    if (item != null && !tabItems.Contains(item.Tab))
                    {
                        item.ShowIn(item.Tab);
                        tabItems.Add(item.Tab);
                    }
                }

                wanted.Add(_paneTabs[pane], tabItems);
            }

            // Take out what leaves a pane first, so a tab moving between panes is free to go.
            foreach (KeyValuePair<TabControl, List<TabItem>> pair in wanted)
            {
                foreach (TabItem tab in pair.Key.Items.OfType<TabItem>().ToList())
                {
                    if (!pair.Value.Contains(tab))
                    {
                        pair.Key.Items.Remove(tab);
                    }
                }
            }

            foreach (KeyValuePair<TabControl, List<TabItem>> pair in wanted)
            {
                ItemCollection tabItems = pair.Key.Items;
                for (int index = 0; index < pair.Value.Count; index++)
                {
                    TabItem tab = pair.Value[index];
                    if (index < tabItems.Count && tabItems[index] == tab)
                    {
                        continue;
                    }

                    if (tabItems.Contains(tab))
                    {
                        tabItems.Remove(tab);
                    }

                    tabItems.Insert(index, tab);
                }
            }
        }

        private void UpdateFloatingWindows()
        {
            // Only floating windows that hold a document get a window here. AvalonDock also floats
            // tool panes (anchorables) in windows of their own.
            List<LayoutDocumentFloatingWindow> models = _layout == null
                ? new List<LayoutDocumentFloatingWindow>()
                : _layout.FloatingWindows.Where(model => model.RootDocument != null).ToList();

            foreach (LayoutFloatingWindowControl window in _floatingWindows.ToList())
            {
                if (!models.Contains(window.Model))
                {
                    _floatingWindows.Remove(window);
                    window.CloseByManager();
                }
            }

            foreach (LayoutDocumentFloatingWindow model in models)
            {
                LayoutItem item = ItemOf(model.RootDocument);
                LayoutFloatingWindowControl window = _floatingWindows.FirstOrDefault(control => control.Model == model);
                if (window == null)
                {
                    window = new LayoutFloatingWindowControl(model, this, item);
                    _floatingWindows.Add(window);
                    item.ShowIn(window);
                    window.Show();
                }
                else
                {
                    item.ShowIn(window);
                }
            }
        }

        /// <summary>
        /// Selects the pane's selected content in its TabControl; with none selected, the tab
        /// the TabControl shows, else the first visible one. The others are unselected.
        /// </summary>
        private void UpdateSelection(ILayoutContainer pane)
        {
            TabControl tabs = _paneTabs[pane];
            List<LayoutContent> children = pane.Children.OfType<LayoutContent>().Where(content => ItemOf(content) != null).ToList();
            LayoutContent selected = children.FirstOrDefault(content => content.IsSelected && ItemOf(content).Visibility == Visibility.Visible)
                ?? children.FirstOrDefault(content => ItemOf(content).Tab == tabs.SelectedItem && ItemOf(content).Visibility == Visibility.Visible)
                ?? children.FirstOrDefault(content => ItemOf(content).Visibility == Visibility.Visible);

            tabs.SelectedItem = selected == null ? null : ItemOf(selected).Tab;
            foreach (LayoutContent content in children)
            {
                content.IsSelected = content == selected;
            }
        }

        private LayoutContent SelectedDocument(List<ILayoutContainer> panes)
        {
            LayoutDocumentPane pane = panes.OfType<LayoutDocumentPane>().FirstOrDefault();
            var item = pane == null ? null : (_paneTabs[pane].SelectedItem as TabItem)?.Tag as LayoutItem;
            return item?.LayoutElement;
        }

        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from the lists inside the views; only the tabs count.
            if (_syncingTabs || e.OriginalSource != sender)
            {
                return;
            }

            var item = (((TabControl)sender).SelectedItem as TabItem)?.Tag as LayoutItem;
            LayoutContent content = item?.LayoutElement;
            // Only a document tab activates its content. A tool pane tab is just selected, so
            // ActiveContent keeps naming the last active document. In AvalonDock a tool window can
            // become the active content too, and keyboard focus moving into a view also activates
            // it.
            if (content is LayoutDocument)
            {
                Activate(content);
            }
            else if (content != null)
            {
                content.IsSelected = true;
            }
        }

        private TabControl TabsOf(LayoutContent content)
        {
            TabControl tabs;
            return content.Parent != null && _paneTabs.TryGetValue(content.Parent, out tabs) ? tabs : null;
        }

        private LayoutItem ItemOf(LayoutContent content)
        {
            LayoutItem item;
            return _items.TryGetValue(content.Content ?? content, out item) ? item : null;
        }

        private void ApplySelectors(LayoutItem item)
        {
            Style style = LayoutItemContainerStyleSelector?.SelectStyle(item.Model, item);
            if (style != null)
            {
                item.Style = style;
            }
            else
            {
                item.ClearValue(StyleProperty);
            }

            item.Presenter.ContentTemplate = LayoutItemTemplateSelector?.SelectTemplate(item.Model, item);
        }

        #endregion

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = (DockingManager)d;
            if (e.OldValue is INotifyCollectionChanged oldSource)
            {
                oldSource.CollectionChanged -= manager.Source_CollectionChanged;
            }

            if (e.NewValue is INotifyCollectionChanged newSource)
            {
                newSource.CollectionChanged += manager.Source_CollectionChanged;
            }

            manager.ReconcileSources();
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ReconcileSources();
        }

        private static void OnActiveContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = (DockingManager)d;
            if (manager._activating)
            {
                return;
            }

            LayoutContent content = e.NewValue == null
                ? null
                : manager.AllContents().FirstOrDefault(candidate => ReferenceEquals(candidate.Content, e.NewValue));
            if (content != null)
            {
                manager.Activate(content);
                return;
            }

            manager._activating = true;
            try
            {
                foreach (LayoutContent other in manager.AllContents().ToList())
                {
                    other.IsActive = false;
                }
            }
            finally
            {
                manager._activating = false;
            }
        }

        private static void OnSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = (DockingManager)d;
            foreach (LayoutItem item in manager._items.Values)
            {
                manager.ApplySelectors(item);
            }
        }

        /// <summary>Compares shown objects by reference, whatever their Equals says.</summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
