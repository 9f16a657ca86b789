namespace evrorio.workspace
{
    /// <summary>
    /// 書庫の要素の種類.
    /// </summary>
    public enum ArchiveItemType
    {
        /// <summary>
        /// 不明.
        /// </summary>
        Unknown,
        /// <summary>
        /// ファイル.
        /// </summary>
        File,
        /// <summary>
        /// 画像.
        /// </summary>
        Picture,
    }
}
