using System.Windows;
using System.Windows.Controls;

using evrorio.annotations;


namespace evrorio.workspace.layout {
	public partial class NewLayoutDialog : Window {
		/// <summary>
		/// NewLayoutDialog.xaml creates the NewLayoutDialogViewModel, which takes the snapshots
		/// at once. Cancel closes the dialog through IsCancel.
		/// </summary>
		public NewLayoutDialog() {
			this.InitializeComponent();
		}

		/// <summary>
		/// Click comes before the button's command, so Commands.Ok still stores the layout once
		/// the dialog has closed.
		/// </summary>
		void OkButton_OnClick(object sender, RoutedEventArgs e) {
			this.DialogResult = true;
		}
	}
}
