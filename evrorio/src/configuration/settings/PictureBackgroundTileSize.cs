namespace evrorio.configuration.settings
{
    /// <summary>
    /// バックグラウンド タイルの大きさを表現します。
    /// </summary>
    public enum PictureBackgroundTileSize
    {
        // The numeric value is the tile size in pixels; UpdateBackgroundTileSize uses it as both
        // width and height.
        X16 = 16,
        X32 = 32,
        X64 = 64,
        X128 = 128,
    }
}
