namespace evrorio.configuration
{
    /// <summary>
    /// 書庫の端を越えて移動しようとしたときの動作を表現します。
    /// </summary>
    public enum ExplorerNavigationMode
    {
        /// <summary>
        /// 端で止まります。
        /// </summary>
        DoNothing,

        /// <summary>
        /// 反対側の端へ戻ります。
        /// </summary>
        Repeat,

        /// <summary>
        /// 前後の書庫へ移動します。
        /// </summary>
        Move,
    }
}
