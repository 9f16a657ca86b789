namespace evrorio.configuration.settings
{
    /// <summary>
    /// 表示方向を表現します。
    /// </summary>
    public enum PictureViewOrientation
    {
        // ToggleViewOrientation cycles through the values, so they must stay contiguous from zero.

        /// <summary>
        /// 左から右へ並べます。
        /// </summary>
        LeftToRight,

        /// <summary>
        /// 右から左へ並べます。
        /// </summary>
        RightToLeft,

        /// <summary>
        /// 上から下へ並べます。
        /// </summary>
        TopToBottom,
    }
}
