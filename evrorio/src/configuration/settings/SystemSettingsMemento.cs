using ProtoBuf;
using evrorio.corelib.service.datastore.abstracts;

namespace evrorio.configuration.settings
{
    /// <summary>
    /// システム関連情報を保持するクラスを表現します。
    /// </summary>
    [ProtoContract]
	public sealed class SystemSettingsMemento : IMemento
    {
        /// <summary>
        /// エクスプローラーのページ移動モードを取得または設定します。
        /// </summary>
        [ProtoMember(1)]
        public ExplorerNavigationMode ExplorerNavigationMode
        {
            // ProtoMember numbers identify each field in stored data. Keep every number with its
            // property and never reuse one, or saved settings read back into the wrong field.
            get;
            set;
        }

        /// <summary>
        /// 履歴レコードのリストの最大数を取得または設定します。
        /// </summary>
        [ProtoMember(2)]
        public int MaxRecentlyItem
        {
            get;
            set;
        }

        /// <summary>
        /// 表示言語設定を取得または設定します。
        /// </summary>
        [ProtoMember(3)]
        public string Language
        {
            get;
            set;
        }

        /// <summary>
        /// アニメーションを使用するかどうかを取得または設定します。
        /// </summary>
        [ProtoMember(4)]
        public bool IsAnimationEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// レイアウトを自動的に復元するかどうかを取得または設定します。
        /// </summary>
        [ProtoMember(5)]
        public bool IsRestoreLastLayoutAutomatically
        {
            get;
            set;
        }

        /// <summary>
        /// グリッド線の表示状態を取得または設定します。
        /// </summary>
        [ProtoMember(6)]
        public bool IsGridVisible
        {
            get;
            set;
        }

        /// <summary>
        /// 署名を取得します。
        /// シリアライズ用メンバ。
        /// </summary>
        [ProtoMember(100)]
        public string Id
        {
            get;
            set;
        }
    }
}
