using System.Windows.Controls;

namespace evrorio.workspace.tools
{
    /// <summary>
    /// The cache monitor pane's view; its DataContext is the <see cref="CacheMonitorViewModel"/>
    /// the docking manager shows.
    /// </summary>
    public partial class CacheMonitorView : UserControl
    {
        public CacheMonitorView()
        {
            InitializeComponent();
        }
    }
}
