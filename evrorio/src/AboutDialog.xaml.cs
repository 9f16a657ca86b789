/*
 * Code-behind for the About window, only loading its XAML-defined content.
 */
using System.Windows;
using evrorio.corelib;

namespace evrorio
{
    public partial class AboutDialog : Window
    {

        public AboutDialog()
        {
            InitializeComponent();
        }

    }

}
