namespace evrorio.ui.controls {
  /// <summary>
  /// Edge of a <see cref="ProgressRing" /> where its ellipses start.
  /// </summary>
  public enum ProgressRingStartupLocation {
    Top,
    Left,
    Right,
    Bottom
  }
}
