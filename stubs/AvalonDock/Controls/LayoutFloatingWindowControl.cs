// Stand-in for AvalonDock 2.x, written for this project: only the members the project calls.
// The window the DockingManager opens for a floated document (LayoutContent.Float()). Closing it
// by hand docks the document back into the document pane.

using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    public class LayoutFloatingWindowControl : Window
    {
        private readonly DockingManager _manager;
        private bool _closingByManager;

        internal LayoutFloatingWindowControl(LayoutDocumentFloatingWindow model, DockingManager manager, LayoutItem item)
        {
            Model = model;
            _manager = manager;
            Width = 800;
            Height = 600;
            ShowInTaskbar = false;
            SetBinding(TitleProperty, new Binding { Path = new PropertyPath(LayoutItem.TitleProperty), Source = item });

            // Only a window that has been shown can own another one.
            Window owner = GetWindow(manager);
            if (owner != null && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        /// <summary>The LayoutDocumentFloatingWindow this window shows.</summary>
        public ILayoutElement Model { get; }

        internal void CloseByManager()
        {
            _closingByManager = true;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (!_closingByManager)
            {
                _manager.DockBack(this);
            }
        }
    }
}
