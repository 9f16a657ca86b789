namespace evrorio.configuration.settings
{
    /// <summary>
    /// バックグラウンド タイル種別を表現します。
    /// </summary>
    public enum PictureBackgroundTileType
    {
        /// <summary>
        /// タイルなし (透明)
        /// </summary>
        None,

        /// <summary>
        /// 市松模様
        /// </summary>
        Square,

        /// <summary>
        /// ひし形模様
        /// </summary>
        Diamond,
    }
}
