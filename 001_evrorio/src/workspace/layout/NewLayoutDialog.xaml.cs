using System.Windows;
using System.Windows.Controls;

using evrorio.annotations;


namespace evrorio.workspace.layout {
	public partial class NewLayoutDialog : Window {
		/// <summary>
		/// This only builds the tree declared in NewLayoutDialog.xaml.
		/// </summary>
		public NewLayoutDialog() {
			this.InitializeComponent();
		}
	}
}
