/*
 * Holds the application-wide configuration: a localization manager plus the system and picture
 * settings, all reached through the static Current instance. The static constructor builds a
 * Default instance with newly constructed settings and no localization, and points Current at it.
 * Until a loaded instance is assigned to Current, string lookups through Current return null.
 * LoadAsync builds a full instance from the localization assets and the data store, falling back
 * to Default's objects for each settings type; Save writes Current's two settings objects back.
 * The dialog helpers look up a localized string by id and show it in a message box, with
 * System.Language choosing the culture.
 */
using System;
using System.IO;
using System.Windows;
using System.Linq;
using System.Threading.Tasks;
using evrorio.corelib.localization;
using evrorio.corelib.service;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.configuration.settings;
using evrorio.annotations;

namespace evrorio.configuration
{
    public sealed class AppConfig
	{
        //=====================================================================
        // 静的コンストラクタ
        //=====================================================================

        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static AppConfig()
        {
            // Localization is left null here, so FindUiString and ChangeCulture called on this
            // instance always return null.
            Default = new AppConfig() { System = new SystemSettings(), Picture = new PictureSettings() };
            Current = Default;
        }

        //=====================================================================
        // プロパティ
        //=====================================================================

        /// <summary>
        /// 現在のインスタンスを取得または設定
        /// </summary>
        public static AppConfig Current
        {
            // Settable so a caller can replace it with the result of LoadAsync, which builds an
            // instance but does not assign Current itself.
            get;
            set;
        }

        /// <summary>
        /// 既定のインスタンスを取得
        /// </summary>
        public static AppConfig Default
        {
            get;
        }

        /// <summary>
        /// カルチャ情報リソース情報を取得
        /// </summary>
        public LocalizationManager Localization
        {
            get;
            private set;
        } 
        
        /// <summary>
        /// システム設定を取得
        /// </summary>
        public SystemSettings System
        {
            get;
            private set;
        }

        /// <summary>
        /// 画像関連設定を取得
        /// </summary>
        public PictureSettings Picture
        {
            get;
            private set;
        }

        //=====================================================================
        // コンストラクタ
        //=====================================================================

        /// <summary>
        /// AppConfig型のインスタンスを初期化
        /// </summary>
        private AppConfig()
        {
        }

        //=====================================================================
        // 非同期メソッド
        //=====================================================================

        /// <summary>
        /// AppConfig型のインスタンスを非同期で読み込み
        /// </summary>
        public static async Task<AppConfig> LoadAsync()
        {
            var config = new AppConfig();
            // The localizations are awaited before the data store is touched, so a failure here
            // throws out of LoadAsync before any settings are read.
            config.Localization = await LocalizationManager.CreateAsync(Path.Combine(AppInfo.Path, @"assets\localizations\"));
            var datastore = ServiceManager.GetInstance<IDataStoreService>();
            // A null result from the store falls back to the very object held by Default rather
            // than a new one, so that object then backs both instances.
            config.System = await datastore.LoadAsync<SystemSettings>(SystemSettings.Signature) ?? Default.System;
            config.Picture = await datastore.LoadAsync<PictureSettings>(PictureSettings.Signature) ?? Default.Picture;
            config.FixSettings();
            return config;
        }

        //=====================================================================
        // 静的メソッド
        //=====================================================================

        /// <summary>
        /// 保存
        /// </summary>
        public static void Save()
        {
            // Saves whatever Current points to, not the instance LoadAsync returned unless that
            // instance has been assigned to Current; if GetInstance yields null, the
            // null-conditional calls store nothing.
            var datastore = ServiceManager.GetInstance<IDataStoreService>();
            datastore?.Store(Current.System);
            datastore?.Store(Current.Picture);
        }

        //=====================================================================
        // メソッド
        //=====================================================================

        /// <summary>
        /// UiStringを検索
        /// </summary>
        [CanBeNull]
        public UiString FindUiString([NotNull]string id)
        {
            // Yields null when Localization is null, as on Default. The culture passed is
            // System.Language, so a successful ChangeCulture changes what later lookups return.
            return Localization?.FindString(id, this.System.Language);
        }

        /// <summary>
        /// カルチャを変更
        /// </summary>
        /// <param name="culture">カルチャ名</param>
        [CanBeNull]
        public System.Globalization.CultureInfo ChangeCulture([NotNull]string culture)
        {
            // Matches the culture name exactly and case-sensitively: ja-JP matches a culture named
            // ja-JP but ja-jp does not. An unmatched name or a null Localization returns null and
            // leaves System.Language unchanged.
            var info = Localization?.GetCultures().FirstOrDefault(x => x.Name == culture);
            if (info != null)
            {
                this.System.Language = culture;
            }
            return info;
        }

        /// <summary>
        /// 設定値の修正
        /// </summary>
        public void FixSettings()
        {
        }

        /// <summary>
        /// エラーダイアログを表示
        /// [Error] アイコンを使用して、エラーを報告するダイアログを表示します。
        /// </summary>
        /// <param name="id">ローカライズ文字列 ID</param>
        /// <param name="additionalInfo">補足情報</param>
        public void ShowErrorDialog([NotNull]string id, [CanBeNull]string additionalInfo = null)
        {
            ShowMessageDialog(id, additionalInfo, MessageBoxImage.Error);
        }

        /// <summary>
        /// 情報ダイアログを表示
        /// [Information] アイコンを使用して、情報を報告するダイアログを表示します。
        /// </summary>
        /// <param name="id">ローカライズ文字列 ID</param>
        /// <param name="additionalInfo">補足情報</param>
        public void ShowInformationDialog([NotNull]string id, [CanBeNull]string additionalInfo = null)
        {
            ShowMessageDialog(id, additionalInfo, MessageBoxImage.Information);
        }

        /// <summary>
        /// メッセージダイアログを表示
        /// </summary>
        /// <param name="id">ローカライズ文字列 ID</param>
        /// <param name="additionalInfo">補足情報</param>
        /// <param name="icon">ダイアログに表示するアイコン</param>
        public void ShowMessageDialog([NotNull]string id, [CanBeNull]string additionalInfo, MessageBoxImage icon)
        {
            // Nothing is shown when the id resolves to no string. The string's ToolTip becomes the
            // message body and its Text goes into the caption after the fixed prefix.
            // additionalInfo is appended in brackets unless it is null, empty or whitespace, so a
            // ToolTip of Not found with additionalInfo a.png gives Not found [a.png].
            var x = FindUiString(id);
            if (x != null)
            {
                var text = x.ToolTip;
                if (!string.IsNullOrWhiteSpace(additionalInfo))
                {
                    text += $" [{additionalInfo}]";
                }
                MessageBox.Show(text, $"[EVRORIO - REPORT] {x.Text}", MessageBoxButton.OK, icon);
            }
        }

        //=====================================================================
    }
}
