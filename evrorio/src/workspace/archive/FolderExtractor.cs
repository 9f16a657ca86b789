/*
 * Enumerates a file-system folder inside thread-pool tasks. GetSubarchivesAsync returns subfolders
 * as Folder archives, plus the files that an archive extract plugin can open as File archives.
 * GetItemsAsync returns the files whose extension has a picture decoder, and LoadItemDataAsync
 * reads one file's bytes. Both enumerations skip entries with the System attribute and entries
 * whose access is denied, and they lower the running total for each skipped entry. When no other
 * exception occurs, the final progress report therefore has a count equal to its total.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using evrorio.annotations;
using evrorio.baselib;
using evrorio.corelib.service;
using evrorio.corelib.service.plugin.abstracts;
using evrorio.pluginlib;

namespace evrorio.workspace.archive {
    /// <summary>
    /// フォルダの列挙をサポートするクラス
    /// </summary>
    public static class FolderExtractor {
        /// <summary>
        /// フォルダが持つサブアーカイブを列挙します。
        /// </summary>
        /// <param name="archive"></param>
        /// <param name="token"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public static Task<ObservableCollection<ArchiveViewModel>> GetSubarchivesAsync([NotNull] ArchiveViewModel archive, CancellationToken token, [NotNull] IProgress<GetSubarchivesProgressInfo> progress) {
            return Task.Run(() => {
                                var result     = new ObservableCollection<ArchiveViewModel>();
                                // Both listings are taken before the loops start. An exception
                                // from either is not caught, so it faults the returned task.
                                var dirs       = Directory.GetDirectories(archive.Model.MakeLocation());
                                var files      = Directory.GetFiles(archive.Model.MakeLocation());
                                // The starting total counts every entry, and each skip below
                                // lowers it by one. For example, 3 folders and 10 files start at
                                // 13. If one system folder and four files without a plugin are
                                // skipped, the total ends at 8.
                                var totalCount = dirs.Length + files.Length;

                                foreach ( string dirPath in dirs ) {
                                    // A report is sent before each entry while result.Count is a
                                    // multiple of 100. The first report is therefore (0, total),
                                    // and the next one comes after the 100th entry has been added.
                                    // Skipped entries leave Count unchanged, so the same count can
                                    // be reported again.
                                    if ( (result.Count % 100) == 0 ) {
                                        // NOTE: 100 項目ごとに報告を送る
                                        progress.Report(new GetSubarchivesProgressInfo(result.Count, totalCount));
                                    }

                                    try {
                                        var dirInfo = new FileInfo(dirPath);

                                        // システムフォルダは無視するように修正
                                        if ( (dirInfo.Attributes & FileAttributes.System) != 0 ) {
                                            totalCount--;
                                            continue;
                                        }

                                        var dirArchive = new Archive(dirInfo.Name, dirInfo.CreationTime, dirInfo.LastWriteTime, archive.Model, false);
                                        result.Add(new ArchiveViewModel(ArchiveType.Folder, dirArchive) { Parent = archive });
                                    } catch ( UnauthorizedAccessException ) {
                                        // NOTE: アクセスを拒否されたフォルダならカウントを減らして無視する
                                        totalCount--;
                                    }
                                }

                                // result keeps the folders added above, so the progress count
                                // covers folders and files together.
                                foreach ( string filePath in files ) {
                                    if ( (result.Count % 100) == 0 ) {
                                        // NOTE: 100 項目ごとに報告を送る
                                        progress.Report(new GetSubarchivesProgressInfo(result.Count, totalCount));
                                    }

                                    try {
                                        var fileInfo = new FileInfo(filePath);

                                        // システムファイルは無視するように修正
                                        if ( (fileInfo.Attributes & FileAttributes.System) != 0 ) {
                                            totalCount--;
                                            continue;
                                        }

                                        // Files are kept only when an archive extract plugin
                                        // matches their extension. FileInfo.Extension includes the
                                        // leading dot.
                                        if ( ServiceManager.GetInstance<IPluginService>()
                                                           ?.FindArchiveExtractPlugin(fileInfo.Extension, true) == null ) {
                                            totalCount--;
                                            continue;
                                        }

                                        // Only file archives get a Size, taken from the file's
                                        // length in bytes.
                                        var fileArchive = new Archive(fileInfo.Name, fileInfo.CreationTime, fileInfo.LastWriteTime, archive.Model, true) { Size = fileInfo.Length };
                                        result.Add(new ArchiveViewModel(ArchiveType.File, fileArchive) { Parent = archive });
                                    } catch ( UnauthorizedAccessException ) {
                                        // NOTE: アクセスを拒否されたフォルダならカウントを減らして無視する
                                        totalCount--;
                                    }
                                }

                                {
                                    // The final report is always sent, whatever the count.
                                    progress.Report(new GetSubarchivesProgressInfo(result.Count, totalCount));
                                }

                                return result;
                            }, token);
        }

        /// <summary> フォルダが持つアイテムを列挙します。</summary>
        /// <param name="archive"></param>
        /// <param name="token"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        [NotNull]
        public static Task<ObservableCollection<ArchiveItemViewModel>> GetItemsAsync([NotNull] ArchiveViewModel archive, CancellationToken token, [NotNull] IProgress<GetItemsProgressInfo> progress) {
            // The token only affects whether the task starts, just as in GetSubarchivesAsync.
            return Task.Run(() => {
                                var result     = new ObservableCollection<ArchiveItemViewModel>();
                                var files      = Directory.GetFiles(archive.Model.MakeLocation());
                                var totalCount = files.Length;

                                foreach ( string filePath in files ) {
                                    if ( (result.Count % 100) == 0 ) {
                                        // NOTE: 100 項目ごとに報告を送る
                                        progress.Report(new GetItemsProgressInfo(result.Count, totalCount));
                                    }

                                    try {
                                        var fileInfo = new FileInfo(filePath);
                                        // The type check comes before the attribute check, and
                                        // both kinds of skip lower the total. Files with no
                                        // picture decoder are dropped here, whereas ArchiveHelper
                                        // keeps them for plugin archives.
                                        var type     = ArchiveHelper.GetItemType(fileInfo.Extension);
                                        var isItem   = type != ArchiveItemType.Unknown;
                                        if ( !isItem ) {
                                            totalCount--;
                                            continue;
                                        }

                                        // システムファイルは無視するように修正
                                        if ( (fileInfo.Attributes & FileAttributes.System) != 0 ) {
                                            totalCount--;
                                            continue;
                                        }

                                        var item       = new ArchiveItem(archive.Model, fileInfo.Name, fileInfo.Length, fileInfo.CreationTime, fileInfo.LastWriteTime, true);
                                        result.Add(new ArchiveItemViewModel(type, archive, item));
                                    } catch ( UnauthorizedAccessException ) {
                                        // NOTE: アクセスを拒否されたフォルダならカウントを減らして無視する
                                        totalCount--;
                                    }
                                }

                                {
                                    // The last report; with no other exception, its count equals
                                    // its total.
                                    progress.Report(new GetItemsProgressInfo(result.Count, totalCount));
                                }

                                return result;
                            }, token);
        }

        /// <summary>
        /// アイテムに対応するファイルからバイトデータを読み込みます。
        /// </summary>
        /// <param name="item">ファイル名とアーカイブ情報のペア</param>
        /// <param name="token"></param>
        /// <returns>ファイルのバイトデータ</returns>
        [NotNull]
        public static async Task<byte[]> LoadItemDataAsync([NotNull] ArchiveItemViewModel item, CancellationToken token) {
            // The file is copied into memory with a 4096-byte buffer, and the copy observes the
            // token. The file is closed before the bytes are taken, and ToArray returns a copy of
            // the bytes, so it stays valid after the stream is disposed.
            using var memory = new MemoryStream();
            using ( var file = File.OpenRead(item.Model.MakeLocation()) ) {
                await file.CopyToAsync(memory, 4096, token);
            }

            return memory.ToArray();
        }
    }
}
