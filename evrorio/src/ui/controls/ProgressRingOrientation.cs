namespace evrorio.ui.controls {
  /// <summary>
  /// Direction in which a <see cref="ProgressRing" /> spins.
  /// </summary>
  public enum ProgressRingOrientation {
    /// <summary>
    /// Clockwise.
    /// </summary>
    CW,

    /// <summary>
    /// Counterclockwise.
    /// </summary>
    CCW
  }
}
