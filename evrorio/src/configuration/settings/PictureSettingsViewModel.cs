/*
 * Editable copy of a PictureSettings used by the settings dialog. The constructor copies every
 * value in, and Apply copies every value back out to whatever instance is passed. The five
 * background-tile properties and DecodeLimit go through ViewModelBase.Set, which raises
 * PropertyChanged only when the value actually changes. The other four are plain auto-properties
 * and raise nothing.
 */
using System.Windows.Media;
using GalaSoft.MvvmLight;
using evrorio.annotations;
using evrorio.ui.controls;

namespace evrorio.configuration.settings
{
    /// <summary>
    /// <see cref="PictureSettings" /> の ViewModel クラスを表現します。
    /// </summary>
    public sealed class PictureSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields exist only for the properties that raise change notifications.
        /// </summary>
        private PictureBackgroundTileType _backgroundTileType;
        private PictureBackgroundTileSize _backgroundTileSize;
        private Color _backgroundTileShallowColor;
        private Color _backgroundTileDeepColor;
        private bool _isBackgroundBlurEnabled;
        private PictureDecodeLimit _decodeLimit;


        /// <summary>
        /// 背景種別を取得または設定します。
        /// </summary>
        public PictureBackgroundTileType BackgroundTileType
        {
            get { return this._backgroundTileType; }
            // Set compares with the current value, so assigning the same tile type again raises no
            // PropertyChanged and the view does not redraw.
            set { this.Set(ref this._backgroundTileType, value); }
        }

        /// <summary>
        /// 背景タイルの大きさを取得または設定します。
        /// </summary>
        public PictureBackgroundTileSize BackgroundTileSize
        {
            get { return this._backgroundTileSize; }
            set { this.Set(ref this._backgroundTileSize, value); }
        }

        /// <summary>
        /// 背景タイルの浅い色を取得または設定します。
        /// </summary>
        public Color BackgroundTileShallowColor
        {
            get { return this._backgroundTileShallowColor; }
            set { this.Set(ref this._backgroundTileShallowColor, value); }
        }

        /// <summary>
        /// 背景タイルの深い色を取得または設定します。
        /// </summary>
        public Color BackgroundTileDeepColor
        {
            get { return this._backgroundTileDeepColor; }
            set { this.Set(ref this._backgroundTileDeepColor, value); }
        }

        /// <summary>
        /// 背景にぼかし効果が有効かどうかを示す値を取得または設定します。
        /// </summary>
        public bool IsBackgroundBlurEnabled
        {
            get { return this._isBackgroundBlurEnabled; }
            set { this.Set(ref this._isBackgroundBlurEnabled, value); }
        }

        /// <summary>
        /// ズーム ボックスのズーム モードを取得または設定します。
        /// </summary>
        public ZoomboxZoomMode ZoomboxZoomMode
        {
            // Plain property: edits reach the model at Apply but raise no change notification.
            get;
            set;
        }

        /// <summary>
        /// 表示モードを取得または設定します。
        /// </summary>
        public PictureViewMode ViewMode
        {
            get;
            set;
        }

        /// <summary>
        /// 表示方向を取得または設定します。
        /// </summary>
        public PictureViewOrientation ViewOrientation
        {
            get;
            set;
        }

        /// <summary>
        /// 復元時のデコードサイズを取得または設定します。
        /// </summary>
        public PictureDecodeLimit DecodeLimit
        {
            get { return this._decodeLimit; }
            set { this.Set(ref this._decodeLimit, value); }
        }

        /// <summary>
        /// アニメーションの有効無効を取得または設定します。
        /// </summary>
        public bool IsAnimationEnabled
        {
            get;
            set;
        }

		/// <summary>
		/// PictureSettingsViewModel クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="source">PictureSettings クラスのインスタンスとビューモデルを結合します。</param>
		public PictureSettingsViewModel([NotNull] PictureSettings source)
		{
			// These assignments run before any view has subscribed, so the notifications they
			// raise reach no one; the view reads the initial values itself when its DataContext is
			// set.
			this.BackgroundTileType = source.BackgroundTileType;
			this.BackgroundTileSize = source.BackgroundTileSize;
			this.BackgroundTileShallowColor = source.BackgroundTileShallowColor;
			this.BackgroundTileDeepColor = source.BackgroundTileDeepColor;
			this.IsBackgroundBlurEnabled = source.IsBackgroundBlurEnabled;
			this.ZoomboxZoomMode = source.ZoomboxZoomMode;
			this.ViewMode = source.ViewMode;
			this.ViewOrientation = source.ViewOrientation;
			this.DecodeLimit = source.DecodeLimit;
			this.IsAnimationEnabled = source.IsAnimationEnabled;
		}

		/// <summary>
		/// 保持しているテンポラリなビューを、<see cref="PictureSettings" /> クラスのインスタンスに適用します。
		/// </summary>
		/// <param name="destination">PictureSettings クラスのインスタンス</param>
		public void Apply([NotNull] PictureSettings destination)
		{
			// Writes all ten values without comparing them, so destination ends up equal to this
			// view model field by field; AppConfigViewModel calls it with the live AppConfig
			// settings.
			destination.BackgroundTileType = this.BackgroundTileType;
			destination.BackgroundTileSize = this.BackgroundTileSize;
			destination.BackgroundTileShallowColor = this.BackgroundTileShallowColor;
			destination.BackgroundTileDeepColor = this.BackgroundTileDeepColor;
			destination.IsBackgroundBlurEnabled = this.IsBackgroundBlurEnabled;
			destination.ZoomboxZoomMode = this.ZoomboxZoomMode;
			destination.ViewMode = this.ViewMode;
			destination.ViewOrientation = this.ViewOrientation;
			destination.DecodeLimit = this.DecodeLimit;
			destination.IsAnimationEnabled = this.IsAnimationEnabled;
		}
	}
}
