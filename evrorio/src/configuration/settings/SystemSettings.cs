/*
 * Defines the system-wide settings kept in the data store, and their conversion to and from
 * SystemSettingsMemento. The parameterless constructor supplies the defaults used by
 * AppConfig.Default, which also serve as the load fallback. CreateMemento and the memento
 * constructor copy the same six values in opposite directions, with Signature, the type's full
 * name, as the Id. Every property is a value type or an immutable string, so the shallow Clone
 * shares nothing that can change.
 */
using System.Xml.Serialization;
using System.Windows.Media.Effects;
using ProtoBuf;
using evrorio.corelib.service.datastore;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.datastore.attributes;
using evrorio.annotations;
using evrorio.ui.controls;

namespace evrorio.configuration.settings
{
    /// <summary>
    /// システム関連情報を取得または設定します。
    /// </summary>
	[DataStore("config", "settings_system")]
    public sealed class SystemSettings : IBlob
    {
        /// <summary>
        /// 署名を取得します。
        /// </summary>
        public static string Signature { get; } = typeof(SystemSettings).FullName;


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
            // Culture name that AppConfig.FindUiString uses to pick strings; it is also compared
            // before and after Apply to decide whether the tab captions refresh.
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
        /// SystemSettings クラスのインスタンスが保持する状態を初期化します。
        /// </summary>
        public SystemSettings()
        {
            // ja-JP is only the starting value; AppConfig.ChangeCulture later stores just those
            // names that match a culture known to the localization manager.
            this.ExplorerNavigationMode = ExplorerNavigationMode.Repeat;
            this.MaxRecentlyItem = 10;
            this.Language = @"ja-JP";
            this.IsAnimationEnabled = true;
            this.IsRestoreLastLayoutAutomatically = true;
            this.IsGridVisible = true;
        }

        /// <summary>
        /// 指定したメメントを使用して、<see cref="SystemSettings" /> クラスのインスタンスが保持する状態を初期化します。
        /// </summary>
        /// <param name="memento">状態を表すインスタンス</param>
		public SystemSettings([NotNull]SystemSettingsMemento memento)
		{
			// Copies values as stored with no range checks, so a stored MaxRecentlyItem or
			// Language is taken as it is.
			this.ExplorerNavigationMode = memento.ExplorerNavigationMode ;
			this.MaxRecentlyItem = memento.MaxRecentlyItem ;
			this.Language = memento.Language ;
			this.IsAnimationEnabled = memento.IsAnimationEnabled ;
			this.IsRestoreLastLayoutAutomatically = memento.IsRestoreLastLayoutAutomatically ;
			this.IsGridVisible = memento.IsGridVisible ;
		}

        /// <summary>
        /// 署名を取得します。
        /// </summary>
        public string Id
        {
            // The same value for every instance: the static Signature.
            get { return Signature; }
        }

        /// <summary>
        /// 状態を表すデータを作成します。
        /// </summary>
        /// <returns>状態を表すデータ</returns>
		public IMemento CreateMemento()
        {
			// Id is written alongside the six settings, so the memento carries its type's
			// signature.
			return new SystemSettingsMemento()
			{
                Id = this.Id ,
				ExplorerNavigationMode = this.ExplorerNavigationMode ,
				MaxRecentlyItem = this.MaxRecentlyItem ,
				Language = this.Language ,
				IsAnimationEnabled = this.IsAnimationEnabled ,
				IsRestoreLastLayoutAutomatically = this.IsRestoreLastLayoutAutomatically ,
				IsGridVisible = this.IsGridVisible ,
			};
		}

        /// <summary>
        /// すべての設定値を複製した <see cref="SystemSettings" /> を作成します。
        /// </summary>
        /// <returns>複製</returns>
        public SystemSettings Clone() => (SystemSettings)this.MemberwiseClone();
		
    }
}
