using GalaSoft.MvvmLight;
using evrorio.annotations;

namespace evrorio.configuration.settings
{
    /// <summary>
    /// <see cref="SystemSettings" /> の ViewModel クラスを表現します。
    /// </summary>
    public sealed class SystemSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// エクスプローラーのページ移動モードを取得または設定します。
        /// </summary>
        public ExplorerNavigationMode ExplorerNavigationMode
        {
            get;
            set;
        }

        /// <summary>
        /// 履歴レコードのリストの最大数を取得または設定します。
        /// </summary>
        public int MaxRecentlyItem
        {
            get;
            set;
        }

        /// <summary>
        /// 表示言語設定を取得または設定します。
        /// </summary>
        public string Language
        {
            get;
            set;
        }

        /// <summary>
        /// アニメーションを使用するかどうかを取得または設定します。
        /// </summary>
        public bool IsAnimationEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// レイアウトを自動的に復元するかどうかを取得または設定します。
        /// </summary>
        public bool IsRestoreLastLayoutAutomatically
        {
            get;
            set;
        }

        /// <summary>
        /// グリッド線の表示状態を取得または設定します。
        /// </summary>
        public bool IsGridVisible
        {
            get;
            set;
        }

		/// <summary>
		/// SystemSettingsViewModel クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="source">SystemSettings クラスのインスタンスとビューモデルを結合します。</param>
		public SystemSettingsViewModel([NotNull] SystemSettings source)
		{
			// Copies the values so edits stay local until Apply.
			this.ExplorerNavigationMode = source.ExplorerNavigationMode;
			this.MaxRecentlyItem = source.MaxRecentlyItem;
			this.Language = source.Language;
			this.IsAnimationEnabled = source.IsAnimationEnabled;
			this.IsRestoreLastLayoutAutomatically = source.IsRestoreLastLayoutAutomatically;
			this.IsGridVisible = source.IsGridVisible;
		}

		/// <summary>
		/// 保持しているテンポラリなビューを、<see cref="SystemSettings" /> クラスのインスタンスに適用します。
		/// </summary>
		/// <param name="destination">SystemSettings クラスのインスタンス</param>
		public void Apply([NotNull] SystemSettings destination)
		{
			// Writes every field, so unchanged values are copied back as well.
			destination.ExplorerNavigationMode = this.ExplorerNavigationMode;
			destination.MaxRecentlyItem = this.MaxRecentlyItem;
			destination.Language = this.Language;
			destination.IsAnimationEnabled = this.IsAnimationEnabled;
			destination.IsRestoreLastLayoutAutomatically = this.IsRestoreLastLayoutAutomatically;
			destination.IsGridVisible = this.IsGridVisible;
		}
	}
}
