using System.Windows.Controls;

namespace evrorio.configuration.settings
{
    /// <summary>
    /// The System page of the settings dialog; its DataContext is a
    /// <see cref="SystemSettingsViewModel" />.
    /// </summary>
    public partial class SystemSettingsView : UserControl
    {
        /// <summary>
        /// SystemSettingsView クラスのインスタンスを初期化
        /// </summary>
        public SystemSettingsView()
        {
            InitializeComponent();
        }
    }
}
