namespace evrorio.configuration.settings
{
    /// <summary>
    /// 表示モードを表現します。
    /// </summary>
    public enum PictureViewMode
    {
        // The value is the number of pictures shown after the current one, and the first letter
        // of the name is shown in the status line. ToggleViewMode cycles through the values, so
        // they must stay contiguous from zero.

        /// <summary>
        /// 1 枚ずつ表示します。
        /// </summary>
        Single = 0,

        /// <summary>
        /// 2 枚ずつ表示します。
        /// </summary>
        Double = 1,
    }
}
