using GalaSoft.MvvmLight.Messaging;
using evrorio.annotations;
using evrorio.configuration.settings;

namespace evrorio.configuration.messages
{
    /// <summary>
    /// 設定が適用されたことを通知するメッセージを表現します。
    /// </summary>
    public sealed class ConfigurationChangedMessage : MessageBase
    {
        /// <summary>
        /// 適用前のシステム設定を取得します。
        /// </summary>
        [NotNull]
        public SystemSettings OldSystem { get; }

        /// <summary>
        /// 適用前の画像設定を取得します。
        /// </summary>
        [NotNull]
        public PictureSettings OldPicture { get; }

        /// <summary>
        /// ConfigurationChangedMessage クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="oldSystem">適用前のシステム設定</param>
        /// <param name="oldPicture">適用前の画像設定</param>
        public ConfigurationChangedMessage([NotNull]SystemSettings oldSystem, [NotNull]PictureSettings oldPicture)
        {
            // Receivers compare these with AppConfig.Current, so they must be copies taken before
            // the new values were applied.
            this.OldSystem = oldSystem;
            this.OldPicture = oldPicture;
        }
    }
}
