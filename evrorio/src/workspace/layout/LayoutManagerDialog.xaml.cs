using System.Windows;

namespace evrorio.workspace.layout {
	/// <summary>
	/// Lists the stored layouts through LayoutManagerDialogViewModel, which never closes the
	/// dialog: it closes itself when OK or Cancel is clicked.
	/// </summary>
	public partial class LayoutManagerDialog : Window {
		public LayoutManagerDialog() {
			this.InitializeComponent();
		}

		/// <summary>
		/// Click comes before the button's command, so Submit or Cancel still runs once the window
		/// has closed.
		/// </summary>
		void AcceptButtons_OnClick(object sender, RoutedEventArgs e) {
			this.Close();
		}
	}
}
