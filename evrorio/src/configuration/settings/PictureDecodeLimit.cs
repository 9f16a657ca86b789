namespace evrorio.configuration.settings
{
    /// <summary>
    /// 復元時のデコードサイズの上限を表現します。
    /// </summary>
    public enum PictureDecodeLimit
    {
        /// <summary>
        /// すべてのモニターを合わせた仮想画面の大きさ
        /// </summary>
        DesktopFullscreen,

        /// <summary>
        /// プライマリ モニターの大きさ
        /// </summary>
        DesktopWorkspace,
    }
}
