/*
 * A ListBox that registers its own type as default style key, letting themes restyle it.
 */
using System.Windows;
using System.Windows.Controls;

namespace evrorio.ui.controls {
  public class TabView : ListBox {
    static TabView() {
      DefaultStyleKeyProperty.OverrideMetadata( typeof( TabView ),
        new FrameworkPropertyMetadata( typeof( TabView ) ) );
    }
  }
}
