using System.Windows;

// Themes/Generic.xaml in this assembly holds the default templates of the controls in ui/controls.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
