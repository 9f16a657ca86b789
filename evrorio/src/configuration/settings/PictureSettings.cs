/*
 * Defines the picture-viewing settings, how they are stored and how they are previewed.
 * PictureSettingsHelper reads and writes fixed keys in a ResourceDictionary so a preview can show
 * the chosen background tile, blur, colors and tile size. PictureSettings is the live object kept
 * in the data store. It converts to a PictureSettingsMemento, a protobuf contract that keeps the
 * colors as strings, and its memento constructor rebuilds it from one. Signature, the type's full
 * name, serves both as the blob Id and as the key AppConfig.LoadAsync loads by.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;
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
    /// <see cref="PictureSettings" /> 型のヘルパー クラスを表現します。
    /// </summary>
    public static class PictureSettingsHelper
    {
        /// <summary>
        /// 指定されたリソースから指定されたバックグラウンド タイル種別に該当するリソースを取得します。
        /// </summary>
        /// <param name="resources">リソース</param>
        /// <param name="type">バックグラウンド タイル種別</param>
        /// <returns>Brush</returns>
        public static Brush GetBackgroundTileBrushFrom([NotNull]ResourceDictionary resources, PictureBackgroundTileType type)
        {
            // Only Diamond and Square map to a resource; every other value, None included, leaves
            // result null.
            Brush result = null;
            switch (type)
            {
                case PictureBackgroundTileType.Diamond:
                    // Keys are looked up in the dictionary passed in, so each caller supplies its
                    // own tile brushes.
                    result = resources["DiamondTileBrush"] as Brush;
                    break;
                case PictureBackgroundTileType.Square:
                    result = resources["SquareTileBrush"] as Brush;
                    break;
            }
            // Anything that is not a Brush, a null entry included, ends up as Transparent, so
            // callers always get a usable brush.
            if (result == null) result = Brushes.Transparent;
            return result;
        }
        
        /// <summary>
        /// 指定されたリソースから (バックグラウンド タイル用の) 有効な Effect を取得します。
        /// </summary>
        /// <param name="resources">リソース</param>
        /// <param name="isBackgroundBlurEnabled">背景のぼかし効果が有効かどうかを示す値</param>
        /// <returns>Effect</returns>
        public static Effect GetBackgroundTileEffectFrom([NotNull]ResourceDictionary resources, bool isBackgroundBlurEnabled)
        {
            // Returning null when blur is off lets callers assign the result straight to an
            // element's Effect to clear it.
            if (isBackgroundBlurEnabled == false) return null;
            return resources["TileBlurEffect"] as Effect;
        }

        /// <summary>
        /// 指定されたリソースから (バックグラウンド タイル用の) 淡い色情報を取得します。
        /// </summary>
        /// <param name="resources">リソース</param>
        /// <returns>SolidColorBrush</returns>
        public static SolidColorBrush GetBackgroundTileShallowColorFrom([NotNull]ResourceDictionary resources)
        {
            // The as cast yields null when the entry is not a SolidColorBrush, so callers must
            // allow for null.
            return resources["TileShallowColor"] as SolidColorBrush;
        }

        /// <summary>
        /// 指定されたリソースから (バックグラウンド タイル用の) 深い色情報を取得します。
        /// </summary>
        /// <param name="resources">リソース</param>
        /// <returns>SolidColorBrush</returns>
        public static SolidColorBrush GetBackgroundTileDeepColorFrom([NotNull]ResourceDictionary resources)
        {
            return resources["TileDeepColor"] as SolidColorBrush;
        }

        /// <summary>
        /// 指定されたリソースから (バックグラウンド タイル用の) タイルの大きさを取得します。
        /// </summary>
        /// <param name="resources">リソース</param>
        /// <returns>Rect</returns>
        public static Rect GetBackgroundTileSizeFrom([NotNull]ResourceDictionary resources)
        {
            // Unlike the getters above, this is an unboxing cast: it throws unless TileSize holds
            // a Rect.
            return (Rect)resources["TileSize"];
        }

        /// <summary>
        /// 指定されたリソースの (バックグラウンド タイル用の) 淡い色情報を更新します。
        /// </summary>
        /// <param name="resources">リソース</param>
        /// <param name="color">色情報</param>
        public static void UpdateBackgroundTileShallowColor([NotNull]ResourceDictionary resources, Color color)
        {
            // A new brush replaces the dictionary entry instead of changing the existing brush, so
            // anything that looks up TileShallowColor afterwards gets the new color.
            resources["TileShallowColor"] = new SolidColorBrush(color);
        }

        /// <summary>
        /// 指定されたリソースの (バックグラウンド タイル用の) 深い色情報を更新します。
        /// </summary>
        /// <param name="resources">リソース</param>
        /// <param name="color">色情報</param>
        public static void UpdateBackgroundTileDeepColor([NotNull]ResourceDictionary resources, Color color)
        {
            resources["TileDeepColor"] = new SolidColorBrush(color);
        }

        /// <summary>
        /// 指定されたリソースの (バックグラウンド タイル用の) タイルの大きさを更新します。
        /// </summary>
        /// <param name="resources">リソース</param>
        /// <param name="size">タイルの大きさ情報</param>
        public static void UpdateBackgroundTileSize([NotNull]ResourceDictionary resources, PictureBackgroundTileSize size)
        {
            // The enum's underlying value is used directly as the length of both sides: a member
            // whose value is 32 would give a Rect at 0,0 sized 32 by 32.
            resources["TileSize"] = new Rect(new Size((int)size, (int)size));
        }
    }

    /// <summary>
    /// 画像関連情報を取得または設定します。
    /// </summary>
	[DataStore("config", "settings_picture")]
    public sealed class PictureSettings : IBlob
    {
        /// <summary>
        /// 署名を取得します。
        /// </summary>
        public static string Signature { get; } = typeof(PictureSettings).FullName;

        /// <summary>
        /// バックグラウンド タイル種別を取得または設定します。
        /// </summary>
        public PictureBackgroundTileType BackgroundTileType
        {
            get;
            set;
        }

        /// <summary>
        /// バックグラウンド タイルの大きさを取得または設定します。
        /// </summary>
        public PictureBackgroundTileSize BackgroundTileSize
        {
            get;
            set;
        }

        /// <summary>
        /// バックグラウンド タイルの淡い色情報を取得または設定します。
        /// </summary>
        public Color BackgroundTileShallowColor
        {
            get;
            set;
        }

        /// <summary>
        /// バックグラウンド タイルの深い色情報を取得または設定します。
        /// </summary>
        public Color BackgroundTileDeepColor
        {
            get;
            set;
        }

        /// <summary>
        /// バックグラウンド タイルにぼかしを適用するかどうかを示す値を取得または設定します。
        /// </summary>
        public bool IsBackgroundBlurEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// ズーム ボックスのズーム モードを取得または設定します。
        /// </summary>
        public ZoomboxZoomMode ZoomboxZoomMode
        {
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
            get;
            set;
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
        /// PictureSettings クラスのインスタンスが保持する状態を初期化します。
        /// </summary>
        public PictureSettings()
        {
            // These are the values Default.Picture carries, and so also the fallback LoadAsync
            // uses when the store returns null. The shallow color is the lighter of the two grays,
            // 48 against 32 per channel.
            this.BackgroundTileType = PictureBackgroundTileType.None;
            this.BackgroundTileSize = PictureBackgroundTileSize.X64;
            this.BackgroundTileShallowColor = Color.FromRgb(48, 48, 48);
            this.BackgroundTileDeepColor = Color.FromRgb(32, 32, 32);
            this.IsBackgroundBlurEnabled = false;
            this.ZoomboxZoomMode = ZoomboxZoomMode.Fit;
            this.ViewMode = PictureViewMode.Single;
            this.ViewOrientation = PictureViewOrientation.RightToLeft;
            this.DecodeLimit = PictureDecodeLimit.DesktopFullscreen;
            this.IsAnimationEnabled = false;
        }

        /// <summary>
        /// 指定したメメントを使用して、<see cref="PictureSettings" /> クラスのインスタンスが保持する状態を初期化します。
        /// </summary>
        /// <param name="memento">状態を表すインスタンス</param>
		public PictureSettings([NotNull]PictureSettingsMemento memento)
		{
			// Reverses CreateMemento field by field. The color strings must be in a form
			// ColorConverter accepts, such as the #AARRGGBB text that Color.ToString produces; the
			// result is unboxed to Color.
			this.BackgroundTileType = memento.BackgroundTileType ;
			this.BackgroundTileSize = memento.BackgroundTileSize ;
			this.BackgroundTileShallowColor = (Color)ColorConverter.ConvertFromString(memento.BackgroundTileShallowColor);
			this.BackgroundTileDeepColor = (Color)ColorConverter.ConvertFromString(memento.BackgroundTileDeepColor);
			this.IsBackgroundBlurEnabled = memento.IsBackgroundBlurEnabled ;
			this.ZoomboxZoomMode = memento.ZoomboxZoomMode ;
			this.ViewMode = memento.ViewMode ;
			this.ViewOrientation = memento.ViewOrientation ;
			this.DecodeLimit = memento.DecodeLimit ;
			this.IsAnimationEnabled = memento.IsAnimationEnabled ;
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
			// Colors are written as text through Color.ToString, so the default shallow color
			// 48,48,48 becomes #FF303030, which the memento constructor turns back into the same
			// Color.
			return new PictureSettingsMemento()
			{
                Id = this.Id ,
				BackgroundTileType = this.BackgroundTileType ,
				BackgroundTileSize = this.BackgroundTileSize ,
				BackgroundTileShallowColor = this.BackgroundTileShallowColor.ToString(),
				BackgroundTileDeepColor = this.BackgroundTileDeepColor.ToString(),
				IsBackgroundBlurEnabled = this.IsBackgroundBlurEnabled ,
				ZoomboxZoomMode = this.ZoomboxZoomMode ,
				ViewMode = this.ViewMode ,
				ViewOrientation = this.ViewOrientation ,
				DecodeLimit = this.DecodeLimit ,
				IsAnimationEnabled = this.IsAnimationEnabled ,
			};
		}

        /// <summary>
        /// すべての設定値を複製した <see cref="PictureSettings" /> を作成します。
        /// </summary>
        /// <returns>複製</returns>
        public PictureSettings Clone() => (PictureSettings)this.MemberwiseClone();
		
    }

    /// <summary>
    /// 画像管理関連情報を保持するクラスを表現します。
    /// </summary>
    [ProtoContract]
	public sealed class PictureSettingsMemento : IMemento
    {
        /// <summary>
        /// バックグラウンド タイル種別を取得または設定します。
        /// </summary>
        [ProtoMember(1)]
        public PictureBackgroundTileType BackgroundTileType
        {
            // ProtoMember numbers identify fields in the serialized form, so each must stay fixed
            // and unique for stored data to load back.
            get;
            set;
        }

        /// <summary>
        /// バックグラウンド タイルの大きさを取得または設定します。
        /// </summary>
        [ProtoMember(2)]
        public PictureBackgroundTileSize BackgroundTileSize
        {
            get;
            set;
        }

        /// <summary>
        /// バックグラウンド タイルの淡い色情報を取得または設定します。
        /// </summary>
        [ProtoMember(3)]
        public string BackgroundTileShallowColor
        {
            // Text form of the color, written by Color.ToString and parsed back with
            // ColorConverter.
            get;
            set;
        }

        /// <summary>
        /// バックグラウンド タイルの深い色情報を取得または設定します。
        /// </summary>
        [ProtoMember(4)]
        public string BackgroundTileDeepColor
        {
            get;
            set;
        }

        /// <summary>
        /// バックグラウンド タイルにぼかしを適用するかどうかを示す値を取得または設定します。
        /// </summary>
        [ProtoMember(5)]
        public  bool IsBackgroundBlurEnabled
        {
            get;
            set;
        }


        /// <summary>
        /// ズーム ボックスのズーム モードを取得または設定します。
        /// </summary>
        [ProtoMember(6)]
        public ZoomboxZoomMode ZoomboxZoomMode
        {
            get;
            set;
        }


        /// <summary>
        /// 表示モードを取得または設定します。
        /// </summary>
        [ProtoMember(7)]
        public PictureViewMode ViewMode
        {
            get;
            set;
        }

        /// <summary>
        /// 表示方向を取得または設定します。
        /// </summary>
        [ProtoMember(8)]
        public PictureViewOrientation ViewOrientation
        {
            get;
            set;
        }

        /// <summary>
        /// 復元時のデコードサイズを取得または設定します。
        /// </summary>
        [ProtoMember(9)]
        public PictureDecodeLimit DecodeLimit
        {
            get;
            set;
        }

        /// <summary>
        /// アニメーションの有効無効を取得または設定します。
        /// </summary>
        [ProtoMember(10)]
        public bool IsAnimationEnabled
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
            // Tag 100 sits apart from the settings fields 1 to 10; CreateMemento fills it with
            // Signature.
            get;
            set;
        }
    }
}
