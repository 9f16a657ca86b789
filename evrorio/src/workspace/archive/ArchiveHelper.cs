/*
 * Dispatches archive operations according to the ArchiveType of an archive. Computer lists drives
 * through DriveExtractor, and Drive and Folder go to FolderExtractor. File goes to the archive
 * extract plugin found through IPluginService by the archive's suffix. LoadItemDataAsync checks
 * MemoryCacheService under the item's location first, and stores freshly read bytes there.
 * Suffixes are classified by whether a matching plugin exists, and the open-file dialog filter is
 * built from the suffix lists of the plugins.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using evrorio.annotations;
using evrorio.baselib;
using evrorio.corelib.service;
using evrorio.corelib.service.plugin.abstracts;
using evrorio.pluginlib;
using evrorio.pluginlib.abstracts;
using evrorio.servicelib.caching;

namespace evrorio.workspace.archive {
    // NOTE: サブクラスは Extractor 命名すること
    /// <summary>
    /// <see cref="ArchiveViewModel"/> や <see cref="ArchiveItemViewModel"/> からそれぞれが持つアーカイブやアイテムを列挙する処理をサポートするクラス
    /// </summary>
    public static class ArchiveHelper {
        /// <summary>
        /// アーカイブが内包するサブアーカイブを列挙します。
        /// </summary>
        /// <param name="archive">親アーカイブ</param>
        /// <param name="token"></param>
        /// <param name="progress"></param>
        /// <returns>親アーカイブが持つサブアーカイブのリスト</returns>
        [NotNull]
        public static async Task<ObservableCollection<ArchiveViewModel>> EnumerateSubarchivesAsync([NotNull] ArchiveViewModel archive, [NotNull] CancellationToken token, [NotNull] IProgress<GetSubarchivesProgressInfo> progress) {
            // Only this method handles Computer. Every type without a case throws
            // NotSupportedException.
            switch (archive.Type) {
                case ArchiveType.Computer:
                    return await DriveExtractor.GetDrivesAsync(archive, token, progress);
                case ArchiveType.Drive:
                case ArchiveType.Folder:
                    return await FolderExtractor.GetSubarchivesAsync(archive, token, progress);
                case ArchiveType.File:
                    // When no plugin service is registered, the null-conditional call yields null.
                    // That case throws the same NotSupportedException as a missing plugin.
                    var plugin = ServiceManager.GetInstance<IPluginService>()
                                               ?.FindArchiveExtractPlugin(archive.Model.Suffix, true);
                    if ( plugin == null ) {
                        throw new NotSupportedException();
                    }
                    var result = await plugin.GetSubarchivesAsync(archive.Model, token, progress);
                    // Nested results are wrapped as File archives whose Parent is this archive.
                    // Enumerating them later is therefore dispatched back to a plugin.
                    return new ObservableCollection<ArchiveViewModel>(result.Select(x => new ArchiveViewModel(ArchiveType.File, x) { Parent = archive }));
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// アーカイブが内包するアイテムを列挙します。
        /// <code>GetSubarchivesAsync</code> を用い、子アーカイブを読み込んでから実行するのを推奨します。
        /// </summary>
        /// <param name="archive">親アーカイブ</param>
        /// <param name="token"></param>
        /// <param name="progress"></param>
        /// <returns>親アーカイブが持つアイテムのリスト</returns>
        [NotNull]
        public static async Task<ObservableCollection<ArchiveItemViewModel>> EnumerateItemsAsync([NotNull] ArchiveViewModel archive, [NotNull] CancellationToken token, [NotNull] IProgress<GetItemsProgressInfo> progress) {
            // There is no Computer case here. Unlike subarchive enumeration, any unhandled type
            // gives an empty collection instead of throwing.
            switch (archive.Type) {
                case ArchiveType.Drive:
                case ArchiveType.Folder:
                    return await FolderExtractor.GetItemsAsync(archive, token, progress);
                case ArchiveType.File:
                    var plugin = ServiceManager.GetInstance<IPluginService>()
                                               ?.FindArchiveExtractPlugin(archive.Model.Suffix, true);
                    if ( plugin == null ) {
                        throw new NotSupportedException();
                    }
                    var result = await plugin.GetItemsAsync(archive.Model, token, progress);
                    // Each entry is classified by GetItemType from its suffix, so entries without
                    // a picture decoder stay in the list as Unknown items.
                    return new ObservableCollection<ArchiveItemViewModel>(result.Select(x => new ArchiveItemViewModel(GetItemType(x.Suffix), archive, x)));
                default:
                    return new ObservableCollection<ArchiveItemViewModel>();
            }
        }

        /// <summary>
        /// アイテムからデータを読み込みます。
        /// </summary>
        /// <param name="item">対象のアイテム</param>
        /// <param name="token"></param>
        /// <returns>アイテムのバイトデータ</returns>
        [NotNull]
        public static async Task<byte[]> LoadItemDataAsync([NotNull] ArchiveItemViewModel item, [NotNull] CancellationToken token = default) {
            // 画像キャッシュ
            var memoryCache = ServiceManager.GetInstance<MemoryCacheService>();
            // The cache key is the item's location string. Without a cache service, image stays
            // null and the data is always read.
            var image       = memoryCache?.Find(item.Model.MakeLocation());
            if ( image == null ) {
                // The loader is chosen by the parent archive's type, not by the item itself. For
                // File parents, the plugin is looked up by the parent's suffix.
                switch (item.Parent.Type) {
                    case ArchiveType.Drive:
                    case ArchiveType.Folder:
                        image = await FolderExtractor.LoadItemDataAsync(item, token);
                        break;
                    case ArchiveType.File:
                        var plugin = ServiceManager.GetInstance<IPluginService>()
                                                   ?.FindArchiveExtractPlugin(item.Parent.Model.Suffix, true);
                        if ( plugin == null ) {
                            throw new NotSupportedException();
                        }
                        image = await plugin.LoadItemDataAsync(item.Model, token);
                        break;
                    default:
                        throw new NotSupportedException();
                }

                // NOTE: lazy operation. cancel などの判定は不要.
                if ( image != null ) {
                    // Only non-null data is cached, under the same location key that was used for
                    // the lookup.
                    memoryCache?.AddOrUpdate(item.Model.MakeLocation(), image, null);
                }
            }

            return image;
        }

        /// <summary>
        /// 引数として指定したデータから、特定デバイス向けのキャンバスを作成し、
        /// 最大高さと最大幅のいずれかが指定したサイズになるように縮小、上下左右は中央に寄せて、黒い余白を付けて返します。
        /// </summary>
        /// <param name="item">対象アイテム</param>
        /// <param name="data">画像のデータ</param>
        /// <param name="thumbnailSize">縮小後のキャンバスのサイズ</param>
        /// <param name="token"></param>
        /// <returns>キャンバスの画像</returns>
        [NotNull]
        public static Task<BitmapSource> DecodePictureAsThumbnailAsync([NotNull] ArchiveItemViewModel item, [NotNull] byte[] data, int thumbnailSize, [NotNull] CancellationToken token = default) {
            // The decoder is chosen by the item's own suffix. NotSupportedException is thrown when
            // no picture decode plugin matches.
            var plugin = ServiceManager.GetInstance<IPluginService>()
                                       ?.FindPictureDecodePlugin(item.Model.Suffix, true);
            if ( plugin == null ) {
                throw new NotSupportedException();
            }
            return plugin.CreateThumbnailAsync(item.Model, data, thumbnailSize, token);
        }

        /// <summary>
        /// 拡張子からアーカイブファイルの形式を推測します。
        /// </summary>
        /// <param name="suffix">拡張子</param>
        /// <returns>推測したアーカイブファイルの形式</returns>
        public static ArchiveType GetArchiveType([NotNull] string suffix) {
            // Only File or Unknown can come out of this method; Drive and Folder are never
            // inferred from a suffix.
            if ( ServiceManager.GetInstance<IPluginService>()
                               ?.FindArchiveExtractPlugin(suffix, true) != null ) {
                return ArchiveType.File;
            }

            return ArchiveType.Unknown;
        }

        /// <summary>
        /// 拡張子からアーカイブアイテムの形式を推測します。
        /// </summary>
        /// <param name="suffix">拡張子</param>
        /// <returns>推測したアーカイブアイテムの形式</returns>
        public static ArchiveItemType GetItemType([NotNull] string suffix) {
            // Gives Picture when a picture decode plugin exists for the suffix, and Unknown
            // otherwise.
            var type = ArchiveItemType.Unknown;
            if ( ServiceManager.GetInstance<IPluginService>()
                               ?.FindPictureDecodePlugin(suffix, true) != null ) {
                type = ArchiveItemType.Picture;
            }

            return type;
        }

        /// <summary>
        /// ファイルを開く<see cref="System.Windows.Forms.OpenFileDialog"/> 向けのファイルの種類用フィルター文字列を生成して返します。
        /// </summary>
        /// <returns>文字列</returns>
        [NotNull]
        public static string GetOpenFileDialogFilterString() {
            // Builds one filter section in the form type, then "|", then the suffixes joined by
            // ";". For example, ("File", [".a", ".b"], false) gives "File|*.a;*.b|". An empty
            // suffix list gives an empty string, including its separator.
            Func<string, string[], bool, string> wrap = (type, suffixes, isEnd) => {
                                                            string combine = type + "|";
                                                            for ( int i = 0; i < suffixes.Length; i++ ) {
                                                                combine = combine + "*" + suffixes[i];
                                                                if ( i + 1 < suffixes.Length ) {
                                                                    combine += ";";
                                                                }
                                                            }

                                                            // A trailing bar is added to every section except
                                                            // the last, to separate it from the section that
                                                            // follows.
                                                            if ( !isEnd ) {
                                                                combine += "|";
                                                            }

                                                            if ( suffixes.Length == 0 ) {
                                                                combine = string.Empty;
                                                            }

                                                            return combine;
                                                        };

            var     manager     = ServiceManager.GetInstance<IPluginService>();
            string? archiveText = wrap(ArchiveType.File.ToString(), manager.GetPluginSupportSuffixes<IArchiveExtractPlugin>().ToArray(), false);
            string? pictureText = wrap(ArchiveItemType.Picture.ToString(), manager.GetPluginSupportSuffixes<IPictureDecodePlugin>().ToArray(), true);
            // When no archive suffixes are registered, archiveText is empty and the result is the
            // picture section alone.
            return archiveText   + pictureText;
        }

        private static string MakeOpenFileDialogFilterString([NotNull] string category, [NotNull] string[] suffixes) {
            var builder = new StringBuilder(category + "|");
            for ( int i = 0; i < suffixes.Length; i++ ) {
                builder.Append("*" + suffixes[i]);
                if ( i + 1 < suffixes.Length ) {
                    builder.Append(";");
                }
            }

            return builder.ToString();
        }

        public static void ReallocateArchiveItemIndexMap([NotNull] IEnumerable<ArchiveItemViewModel> source, [NotNull] Archive target) {
        }
    }
}
