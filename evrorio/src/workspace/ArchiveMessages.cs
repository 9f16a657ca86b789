/*
 * Messenger payloads about archives in the tree. One asks recipients through a callback whether an
 * archive's children may be discarded, and another reports that a file archive's children have
 * finished loading. A pair is sent before and after an archive moves in the tree, so listeners can
 * prepare and then restore selection in the old parent.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using evrorio.annotations;

namespace evrorio.workspace
{
    /// <summary>
    /// 書庫に関するメッセージ.
    /// </summary>
    public static class ArchiveMessages
    {
        /// <summary>
        /// 書庫の子を破棄してよいかを問い合わせる. 受け手は Execute で答える.
        /// </summary>
        public sealed class CanClose : NotificationMessageAction<bool>
        {
            /// <summary>
            /// 破棄しようとしている書庫.
            /// </summary>
            [NotNull]
            public ArchiveViewModel Archive { get; }

            /// <summary>
            /// The notification string is the class name, so recipients can tell this request apart
            /// from other bool-callback notifications.
            /// </summary>
            public CanClose([NotNull] ArchiveViewModel archive, [NotNull] Action<bool> callback)
                : base(nameof(CanClose), callback)
            {
                Archive = archive;
            }
        }

        /// <summary>
        /// 書庫ファイルの子の読み込みが済んだことを知らせる. Content はその書庫.
        /// </summary>
        public sealed class FileArchiveChildrenUpdated : GenericMessage<ArchiveViewModel>
        {
            /// <summary>
            /// The archive becomes the message's Content, and no sender is set.
            /// </summary>
            public FileArchiveChildrenUpdated([NotNull] ArchiveViewModel archive)
                : base(archive)
            {
            }
        }

        /// <summary>
        /// 書庫をツリーの別の場所へ移す直前に送る.
        /// </summary>
        public sealed class ArchiveMoving : MessageBase
        {
            /// <summary>
            /// 移す書庫.
            /// </summary>
            [NotNull]
            public ArchiveViewModel Archive { get; }

            public ArchiveMoving([NotNull] ArchiveViewModel archive)
            {
                Archive = archive;
            }
        }

        /// <summary>
        /// 書庫をツリーの別の場所へ移した後に送る.
        /// </summary>
        public sealed class ArchiveMoved : MessageBase
        {
            /// <summary>
            /// 移した書庫.
            /// </summary>
            [NotNull]
            public ArchiveViewModel MovedArchive { get; }

            /// <summary>
            /// 元の親.
            /// </summary>
            [CanBeNull]
            public ArchiveViewModel OldParent { get; }

            /// <summary>
            /// 元の親で代わりに選ぶ子の位置. -1 なら元の親そのもの.
            /// </summary>
            public int OldSelectSubarchiveIndex { get; }

            public ArchiveMoved([NotNull] ArchiveViewModel movedArchive, [CanBeNull] ArchiveViewModel oldParent, int oldSelectSubarchiveIndex,
                [NotNull] ArchiveViewModel newParent, [NotNull] string sourcePath, [NotNull] string destinationPath)
            {
                MovedArchive = movedArchive;
                OldParent = oldParent;
                // For example, 0 selects the old parent's first child, while -1 selects the old
                // parent.
                OldSelectSubarchiveIndex = oldSelectSubarchiveIndex;
            }
        }
    }
}
