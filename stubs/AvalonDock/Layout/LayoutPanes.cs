// Stand-in for AvalonDock 2.x, written for this project: only the members the project calls.
// The containers of contents: the document pane, the pane of anchorables (tool panes), and the
// floating window that holds one floated document.

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public sealed class LayoutDocumentPane : ILayoutContainer, ILayoutParent, ILayoutChild
    {
        private ILayoutContainer _parent;

        public LayoutDocumentPane()
        {
            Children = new LayoutChildCollection<LayoutContent>(this);
        }

        public ObservableCollection<LayoutContent> Children { get; }

        public int ChildrenCount => Children.Count;

        /// <summary>
        /// The index of the selected content, or -1. Setting it selects that content.
        /// </summary>
        public int SelectedContentIndex
        {
            get { return Children.IndexOf(Children.FirstOrDefault(content => content.IsSelected)); }
            set
            {
                if (value >= 0 && value < Children.Count)
                {
                    Children[value].IsSelected = true;
                }
            }
        }

        ILayoutContainer ILayoutElement.Parent => _parent;

        IEnumerable<ILayoutElement> ILayoutContainer.Children => Children;

        void ILayoutParent.RemoveChild(ILayoutElement child)
        {
            Children.Remove(child as LayoutContent);
        }

        void ILayoutChild.SetParent(ILayoutContainer parent)
        {
            _parent = parent;
        }
    }

    /// <summary>
    /// Holds the LayoutAnchorables. The DockingManager creates it at the left of the root panel
    /// when the first anchorable arrives; the project never names it.
    /// </summary>
    internal sealed class LayoutAnchorablePane : ILayoutContainer, ILayoutParent, ILayoutChild
    {
        public LayoutAnchorablePane()
        {
            Children = new LayoutChildCollection<LayoutContent>(this);
        }

        public ObservableCollection<LayoutContent> Children { get; }

        public ILayoutContainer Parent { get; private set; }

        public int ChildrenCount => Children.Count;

        IEnumerable<ILayoutElement> ILayoutContainer.Children => Children;

        void ILayoutParent.RemoveChild(ILayoutElement child)
        {
            Children.Remove(child as LayoutContent);
        }

        void ILayoutChild.SetParent(ILayoutContainer parent)
        {
            Parent = parent;
        }
    }

    /// <summary>
    /// One floated document. It leaves the LayoutRoot as soon as its document leaves it.
    /// </summary>
    public sealed class LayoutDocumentFloatingWindow : ILayoutContainer, ILayoutParent, ILayoutChild
    {
        private ILayoutContainer _parent;

        internal LayoutDocumentFloatingWindow(LayoutDocument document)
        {
            RootDocument = document;
            ((ILayoutChild)document).SetParent(this);
        }

        public LayoutDocument RootDocument { get; private set; }

        ILayoutContainer ILayoutElement.Parent => _parent;

        IEnumerable<ILayoutElement> ILayoutContainer.Children
        {
            get
            {
                if (RootDocument != null)
                {
                    yield return RootDocument;
                }
            }
        }

        int ILayoutContainer.ChildrenCount => RootDocument == null ? 0 : 1;

        void ILayoutParent.RemoveChild(ILayoutElement child)
        {
            if (child == null || child != RootDocument)
            {
                return;
            }

            RootDocument = null;
            ((ILayoutChild)child).SetParent(null);
            LayoutTree.Detach(this);
        }

        void ILayoutChild.SetParent(ILayoutContainer parent)
        {
            _parent = parent;
        }
    }
}
