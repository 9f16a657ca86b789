/*
 * Lists the drives of the machine as Drive archives under the given computer archive. The work
 * runs in a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using evrorio.annotations;
using evrorio.baselib;
using evrorio.pluginlib;

namespace evrorio.workspace.archive {
    /// <summary>
    /// パソコンが管理するドライブの列挙をサポートするクラス
    /// </summary>
    public static class DriveExtractor {
        /// <summary>
        /// パソコンが持つドライブを列挙します。
        /// </summary>
        /// <param name="archive">パソコンを表すアーカイブオブジェクト</param>
        /// <param name="token"></param>
        /// <param name="progress"></param>
        /// <returns>パソコンが持つドライブのリスト</returns>
        [NotNull]
        public static Task<ObservableCollection<ArchiveViewModel>> GetDrivesAsync([NotNull] ArchiveViewModel archive, CancellationToken token, [NotNull] IProgress<GetSubarchivesProgressInfo> progress) {
            // The token is passed only to Task.Run, so it can keep the work from starting; the
            // loop itself does not check it.
            return Task.Run(() => {
                                var driveList = new List<Archive>();
                                foreach ( DriveInfo drive in DriveInfo.GetDrives() ) {
                                    // Drives that are not ready, such as removable drives with no
                                    // media, are skipped, and so are drives without a root
                                    // directory. Reading their root directory times would fail.
                                    if ( drive.IsReady && drive.DriveType != DriveType.NoRootDirectory ) {
                                        var rootDir = drive.RootDirectory;
                                        // The archive name is the drive's name, for example "C:\".
                                        // Its times come from the root directory.
                                        var driveArchive = new Archive(drive.Name, rootDir.CreationTime, rootDir.LastWriteTime, archive.Model, false);
                                        driveList.Add(driveArchive);
                                    }
                                }

                                // Each drive gets the computer archive as its Parent.
                                return new ObservableCollection<ArchiveViewModel>(driveList.Select(x => new ArchiveViewModel(ArchiveType.Drive, x) { Parent = archive }));
                            }, token);
        }
    }
}
