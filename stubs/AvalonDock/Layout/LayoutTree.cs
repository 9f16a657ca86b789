// Stand-in for AvalonDock 2.x, written for this project: only the members the project calls.
// The layout tree's interfaces, Descendents(), and the internal plumbing that keeps each
// element's Parent right and tells the LayoutRoot when the tree changed.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public interface ILayoutElement
    {
        ILayoutContainer Parent { get; }
    }

    public interface ILayoutContainer : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }

        int ChildrenCount { get; }
    }

    public static class Extensions
    {
        /// <summary>
        /// Every element below the given one, depth first, parents before their children.
        /// </summary>
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            var container = element as ILayoutContainer;
            if (container == null)
            {
                yield break;
            }

            foreach (ILayoutElement child in container.Children)
            {
                yield return child;
                foreach (ILayoutElement descendent in child.Descendents())
                {
                    yield return descendent;
                }
            }
        }
    }

    /// <summary>
    /// Implemented by every element of this library, so a container can set its Parent.
    /// </summary>
    internal interface ILayoutChild
    {
        void SetParent(ILayoutContainer parent);
    }

    /// <summary>
    /// Implemented by every container of this library, so an element can leave its parent.
    /// </summary>
    internal interface ILayoutParent
    {
        void RemoveChild(ILayoutElement child);
    }

    internal static class LayoutTree
    {
        public static LayoutRoot FindRoot(ILayoutElement element)
        {
            while (element != null && !(element is LayoutRoot))
            {
                element = element.Parent;
            }

            return (LayoutRoot)element;
        }

        public static void Detach(ILayoutElement element)
        {
            (element?.Parent as ILayoutParent)?.RemoveChild(element);
        }

        public static void NotifyChanged(ILayoutElement element)
        {
            FindRoot(element)?.OnChanged();
        }
    }

    /// <summary>
    /// A child list that moves an element out of its previous container when it is added, keeps
    /// Parent right, and reports every change to the LayoutRoot.
    /// </summary>
    internal sealed class LayoutChildCollection<T> : ObservableCollection<T>
        where T : class, ILayoutElement
    {
        private readonly ILayoutContainer _owner;

        public LayoutChildCollection(ILayoutContainer owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            LayoutRoot root = LayoutTree.FindRoot(_owner);
            root?.BeginChange();
            try
            {
                // Leaving the old container first also covers a move inside this collection.
                LayoutTree.Detach(item);
                base.InsertItem(Math.Min(index, Count), item);
                (item as ILayoutChild)?.SetParent(_owner);
                LayoutTree.NotifyChanged(_owner);
            }
            finally
            {
                root?.EndChange();
            }
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            (item as ILayoutChild)?.SetParent(null);
            LayoutTree.NotifyChanged(_owner);
        }

        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            var items = new List<T>(this);
            base.ClearItems();
            foreach (T item in items)
            {
                (item as ILayoutChild)?.SetParent(null);
            }

            LayoutTree.NotifyChanged(_owner);
        }
    }
}
