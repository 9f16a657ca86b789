// Stand-in for AvalonDock 2.x, written for this project: only the members the project calls.
// The top of the layout: one LayoutPanel of panes plus the floating windows.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Holds one root panel and the floated document windows, and defers Updated so it fires at
    /// most once, when the outermost BeginChange/EndChange pair closes.
    /// </summary>
    [ContentProperty("RootPanel")]
    public sealed class LayoutRoot : ILayoutContainer, ILayoutParent
    {
        private LayoutPanel _rootPanel;
        private int _changeDepth;
        private bool _changePending;

        public LayoutRoot()
        {
            FloatingWindows = new LayoutChildCollection<LayoutDocumentFloatingWindow>(this);
            RootPanel = new LayoutPanel();
        }

        public LayoutPanel RootPanel
        {
            get { return _rootPanel; }
            set
            {
                if (_rootPanel == value)
                {
                    return;
                }

                BeginChange();
                try
                {
                    LayoutTree.Detach(value);
                    (_rootPanel as ILayoutChild)?.SetParent(null);
                    _rootPanel = value;
                    (_rootPanel as ILayoutChild)?.SetParent(this);
                    OnChanged();
                }
                finally
                {
                    EndChange();
                }
            }
        }

        /// <summary>
        /// Internal and limited to document windows in this stub, unlike AvalonDock, where
        /// FloatingWindows is public and holds any LayoutFloatingWindow.
        /// </summary>
        internal ObservableCollection<LayoutDocumentFloatingWindow> FloatingWindows { get; }

        ILayoutContainer ILayoutElement.Parent => null;

        IEnumerable<ILayoutElement> ILayoutContainer.Children
        {
            get
            {
                if (_rootPanel != null)
                {
                    yield return _rootPanel;
                }

                foreach (LayoutDocumentFloatingWindow window in FloatingWindows)
                {
                    yield return window;
                }
            }
        }

        int ILayoutContainer.ChildrenCount => (_rootPanel == null ? 0 : 1) + FloatingWindows.Count;

        /// <summary>
        /// Raised once the tree has changed, after the outermost BeginChange/EndChange pair.
        /// </summary>
        internal event EventHandler Updated;

        internal void BeginChange()
        {
            _changeDepth++;
        }

        internal void EndChange()
        {
            _changeDepth--;
            if (_changeDepth == 0 && _changePending)
            {
                _changePending = false;
                Updated?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void OnChanged()
        {
            if (_changeDepth > 0)
            {
                _changePending = true;
            }
            else
            {
                Updated?.Invoke(this, EventArgs.Empty);
            }
        }

        void ILayoutParent.RemoveChild(ILayoutElement child)
        {
            if (child == _rootPanel)
            {
                // Leaves RootPanel null here, unlike AvalonDock, whose setter replaces null with a
                // new LayoutPanel holding a LayoutDocumentPane.
                RootPanel = null;
            }
            else if (child is LayoutDocumentFloatingWindow window)
            {
                FloatingWindows.Remove(window);
            }
        }
    }

    /// <summary>
    /// The panes (LayoutDocumentPane, and the anchorable pane the DockingManager adds), shown side
    /// by side from left to right.
    /// </summary>
    [ContentProperty("Children")]
    public sealed class LayoutPanel : ILayoutContainer, ILayoutParent, ILayoutChild
    {
        private ILayoutContainer _parent;

        public LayoutPanel()
        {
            Children = new LayoutChildCollection<ILayoutElement>(this);
        }

        public ObservableCollection<ILayoutElement> Children { get; }

        ILayoutContainer ILayoutElement.Parent => _parent;

        IEnumerable<ILayoutElement> ILayoutContainer.Children => Children;

        int ILayoutContainer.ChildrenCount => Children.Count;

        void ILayoutParent.RemoveChild(ILayoutElement child)
        {
            Children.Remove(child);
        }

        void ILayoutChild.SetParent(ILayoutContainer parent)
        {
            _parent = parent;
        }
    }
}
