using System;
using System.Windows;
using evrorio.ui;

namespace evrorio.configuration
{
    public partial class AppConfigDialog : Window
    {
        //=====================================================================
        // プロパティ
        //=====================================================================

        /// <summary>
        /// ViewModel
        /// </summary>
        private AppConfigViewModel ViewModel
        {
            // Null if DataContext is replaced by something other than AppConfigViewModel.
            get { return this.DataContext as AppConfigViewModel; }
        }

        //=====================================================================
        // コンストラクタ
        //=====================================================================

        /// <summary>
        /// AppConfigDialog クラスのインスタンスを初期化
        /// </summary>
        public AppConfigDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OK closes the dialog. Click comes before the button's command, so OkCommand still
        /// applies the settings once the dialog has closed. Cancel closes it through IsCancel.
        /// </summary>
        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// 破棄
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Unregisters the view model from ConfigurationChangedMessage so it stops reacting
            // once the window is closed.
            ViewModel?.Cleanup();

            base.OnClosed(e);
        }
    }
}
