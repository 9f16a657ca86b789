namespace evrorio.ui.controls
{
	/// <summary>
	/// How a <see cref="Zoombox" /> sizes its content.
	/// </summary>
	public enum ZoomboxZoomMode
	{
		/// <summary>
		/// The zoom factor is set by the user and kept as it is.
		/// </summary>
		Custom,

		/// <summary>
		/// The content is shown at its actual size.
		/// </summary>
		Actual,

		/// <summary>
		/// The whole content fits in the viewport.
		/// </summary>
		Fit,

		/// <summary>
		/// The content width fits the viewport width.
		/// </summary>
		FitToWidth,

		/// <summary>
		/// The content height fits the viewport height.
		/// </summary>
		FitToHeight
	}
}
