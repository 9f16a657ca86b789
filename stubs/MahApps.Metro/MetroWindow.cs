// Stand-in for MahApps.Metro, written for this project: only what the project uses.
// MetroWindow is the base class and XAML root of MainWindow; it adds nothing to Window.

using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
