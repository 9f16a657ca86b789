// Stand-in for AvalonDock 2.x, written for this project: only the members the project calls.
// The layout's contents: a LayoutDocument (a document tab) or a LayoutAnchorable (a tool pane),
// each holding the object it shows in Content.

using System.ComponentModel;
using System.Linq;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutContent : ILayoutElement, ILayoutChild
    {
        private object _content;
        private bool _isSelected;
        private bool _isActive;

        public object Content
        {
            get { return _content; }
            set
            {
                if (ReferenceEquals(_content, value))
                {
                    return;
                }

                _content = value;
                LayoutTree.NotifyChanged(this);
            }
        }

        public string ContentId { get; set; }

        /// <summary>
        /// At most one content of a container is selected: selecting one unselects the others.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                if (value)
                {
                    UnselectSiblings();
                }

                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value)
                {
                    return;
                }

                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public bool IsLastFocusedDocument { get; set; }

        /// <summary>
        /// True while the content sits in a floating window. A content read by the serializer
        /// carries the saved value until it is placed.
        /// </summary>
        public bool IsFloating { get; internal set; }

        public ILayoutContainer Parent { get; private set; }

        internal event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Moves a docked document into a LayoutDocumentFloatingWindow of its own; the
        /// DockingManager shows it in a LayoutFloatingWindowControl. Only documents float in this
        /// stand-in (the project floats nothing else); for anything else this does nothing.
        /// </summary>
        public void Float()
        {
            var document = this as LayoutDocument;
            LayoutRoot root = LayoutTree.FindRoot(this);
            if (document == null || root == null || IsFloating)
            {
                return;
            }

            root.BeginChange();
            try
            {
                LayoutTree.Detach(this);
                root.FloatingWindows.Add(new LayoutDocumentFloatingWindow(document));
            }
            finally
            {
                root.EndChange();
            }
        }

        void ILayoutChild.SetParent(ILayoutContainer parent)
        {
            Parent = parent;
            if (parent == null)
            {
                return;
            }

            IsFloating = parent is LayoutDocumentFloatingWindow;
            // A content that arrives selected stays the selected one of its new container.
            if (_isSelected)
            {
                UnselectSiblings();
            }
        }

        private void UnselectSiblings()
        {
            if (Parent == null)
            {
                return;
            }

            foreach (LayoutContent sibling in Parent.Children.OfType<LayoutContent>().ToList())
            {
                if (sibling != this)
                {
                    sibling.IsSelected = false;
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public sealed class LayoutDocument : LayoutContent
    {
    }

    public sealed class LayoutAnchorable : LayoutContent
    {
    }
}
