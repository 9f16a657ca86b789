/*
 * Backs the settings dialog. It takes AppConfig.Current at construction, wraps its system and
 * picture settings in editable view models, and exposes them as two tabs with the first one
 * selected. Edits stay in those view models until Apply or OK copies them into the model's
 * settings objects. A ConfigurationChangedMessage carrying the values from before the apply is
 * then sent on the messenger. The view model also listens for that message itself and refreshes
 * the tab captions when the language changed; Cleanup removes that registration, and
 * AppConfigDialog calls Cleanup when it closes.
 */
using System.Linq;
using System.Collections.ObjectModel;
using evrorio.corelib.service.datastore;
using evrorio.configuration.settings;
using evrorio.configuration.messages;
using evrorio.annotations;
using evrorio.ui.controls.abstracts;

namespace evrorio.configuration
{
    public sealed class AppConfigViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        //=====================================================================
        // フィールド
        //=====================================================================
        private readonly AppConfig _model;
        /// <summary>
        /// Editing copies built from _model's settings; their values reach _model only through
        /// Apply. Because _model is captured once, a later change to AppConfig.Current does not
        /// change where Apply writes.
        /// </summary>
        private readonly SystemSettingsViewModel _system;
        private readonly PictureSettingsViewModel _picture;
        //=====================================================================
        // プロパティ
        //=====================================================================

        /// <summary>
        /// [適用] コマンドを取得
        /// </summary>
        public GalaSoft.MvvmLight.CommandWpf.RelayCommand ApplyCommand
        {
            // Created on first access and then reused, so bindings always see the same command
            // object.
            get { return _applyCommand ?? (_applyCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(OnApply)); }
        }

        private GalaSoft.MvvmLight.CommandWpf.RelayCommand _applyCommand;

        /// <summary>
        /// [適用] コマンド
        /// </summary>
        private void OnApply()
        {
            // 適用前の設定値
            var oldOne = new ConfigurationChangedMessage(_model.System.Clone(), _model.Picture.Clone());

            // 適用
            _system.Apply(_model.System);
            // The clones taken above must be made before these Apply calls; otherwise the message
            // would carry the new values, and a receiver comparing old against Current, such as
            // OnReceived_ConfigurationChangedMessage, would see no change. A shallow Clone is
            // enough because every settings property is a value type or a string.
            _picture.Apply(_model.Picture);

            // ConfigurationChangedMessage を送信
            MessengerInstance.Send(oldOne);
        }
        
        /// <summary>
        /// [OK] コマンドを取得
        /// </summary>
        public GalaSoft.MvvmLight.CommandWpf.RelayCommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(OnOk)); }
        }

        private GalaSoft.MvvmLight.CommandWpf.RelayCommand _okCommand;

        /// <summary>
        /// [OK] コマンド
        /// </summary>
        private void OnOk()
        {
            // OK applies exactly as Apply does; closing the dialog is left to the OK button's
            // Click handler.
            OnApply();
        }


        public ObservableCollection<ITabViewItem> Items
        {
            get;
        }


        /// <summary>
        /// 現在アクティブなタブアイテムを取得または設定
        /// </summary>
        public ITabViewItem SelectedItem
        {
            get;
            set;
        }


        //=====================================================================
        // コンストラクタ
        //=====================================================================

        public AppConfigViewModel()
        {
            _model = AppConfig.Current;
            _system = new SystemSettingsViewModel(_model.System);
            _picture = new PictureSettingsViewModel(_model.Picture);
            Items = new ObservableCollection<ITabViewItem>(new[]
            {
                new TabViewItem("AppConfig.TabItems.System", _system),
                new TabViewItem("AppConfig.TabItems.Picture", _picture),
            });
            // Selects the system tab, the first item added.
            SelectedItem = Items.FirstOrDefault();
            RegisterMessages();
        }


        //=====================================================================
        // メソッド
        //=====================================================================

        /// <summary>
        /// メッセージを登録
        /// </summary>
        private void RegisterMessages()
        {
            // The messenger keeps this registration until Cleanup, so this instance also receives
            // the message its own OnApply sends.
            MessengerInstance.Register<ConfigurationChangedMessage>(this, OnReceived_ConfigurationChangedMessage);
        }

        /// <summary>
        /// ConfigurationChangedMessage を受信した場合
        /// </summary>
        private void OnReceived_ConfigurationChangedMessage([NotNull]ConfigurationChangedMessage message)
        {
            // Compares the language from before the apply with the current one: ja-JP before and a
            // different culture name after triggers a caption refresh, while an unchanged language
            // does nothing. The Cast to TabViewItem holds because the constructor adds only
            // TabViewItem instances.
            if (message.OldSystem.Language != AppConfig.Current.System.Language)
            {
                foreach (var item in Items.Cast<TabViewItem>())
                {
                    item.UpdateLid();
                }
            }
        }

        /// <summary>
        /// イベント・ハンドラの登録を解除
        /// </summary>
        public override void Cleanup()
        {
            MessengerInstance.Unregister<ConfigurationChangedMessage>(this, OnReceived_ConfigurationChangedMessage);
            base.Cleanup();
        }

        //=====================================================================

        /// <summary>
        /// 設定値の各項目を表す TabItem クラス
        /// </summary>
        public sealed class TabViewItem : GalaSoft.MvvmLight.ObservableObject, ITabViewItem
        {
            /// <summary>
            /// ローカライズ文字列 ID を取得
            /// </summary>
            public string TitleLid { get; }

            /// <summary>
            /// 表示するコンテンツを取得
            /// </summary>
            public object Content { get; }

            /// <summary>
            /// Caption を取得
            /// </summary>
            public string Caption
            {
                get;
                private set;
            }

            /// <summary>
            /// 選択状態かどうか
            /// </summary>
            public bool IsSelected
            {
                get;
                set;
            }
            
            //=================================================================
            // コンストラクタ
            //=================================================================

            /// <summary>
            /// TabItem クラスのインスタンスを初期化
            /// </summary>
            /// <param name="titleLid">ローカライズ文字列 ID</param>
            /// <param name="content">表示するコンテンツ</param>
            public TabViewItem([NotNull]string titleLid, [NotNull]object content)
            {
                this.TitleLid = titleLid;
                this.Content = content;
                // Sets Caption at once; if the id resolves to no string, as when Current has no
                // Localization, Caption stays null.
                UpdateLid();
            }

            //=================================================================
            // メソッド
            //=================================================================

            /// <summary>
            /// ローカライズ文字列を更新
            /// </summary>
            public void UpdateLid()
            {
                // Reads AppConfig.Current at call time, so after a language change it picks up the
                // new culture. When the lookup fails, the previous Caption is kept and no
                // notification is raised.
                var uiString = AppConfig.Current.FindUiString(this.TitleLid);
                if (uiString != null)
                {
                    this.Caption = uiString.Text;
                    RaisePropertyChanged(nameof(Caption));
                }
            }
        }
    }
}
