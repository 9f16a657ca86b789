namespace evrorio.ui.controls.abstracts {
  /// <summary>
  /// An item shown as one tab: Caption goes on the tab header and Content on its page.
  /// </summary>
  public interface ITabViewItem {
    string Caption { get; }

    object Content { get; }
  }
}
