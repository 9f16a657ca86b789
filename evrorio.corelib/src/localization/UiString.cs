namespace evrorio.corelib.localization
{
    /// <summary>
    /// One text of the user interface in one language: the text shown and its tool tip.
    /// </summary>
    public sealed class UiString
    {
        public string Text { get; set; }

        public string ToolTip { get; set; }
    }
}
