namespace evrorio.workspace
{
    /// <summary>
    /// 書庫の種類.
    /// </summary>
    /// <remarks>一覧は種類で並べ替え、まとめるので、ドライブ、フォルダ、ファイルの順を変えないこと.</remarks>
    public enum ArchiveType
    {
        /// <summary>
        /// 不明.
        /// </summary>
        Unknown,
        /// <summary>
        /// 子を読み込む前に置く仮の要素.
        /// </summary>
        Dummy,
        /// <summary>
        /// コンピューター (ドライブの親).
        /// </summary>
        Computer,
        /// <summary>
        /// ドライブ.
        /// </summary>
        Drive,
        /// <summary>
        /// フォルダ.
        /// </summary>
        Folder,
        /// <summary>
        /// 書庫ファイル.
        /// </summary>
        File,
    }
}
