/*
 * A messenger payload raised when files are dropped onto a document. It pairs the receiving
 * document view model with the dropped files as FileInfo entries.
 */
using System.Collections.Generic;
using System.IO;
using GalaSoft.MvvmLight.Messaging;
using evrorio.annotations;

namespace evrorio.workspace.abstracts {
    /// <summary>
    /// ドキュメントに関するメッセージ。
    /// </summary>
    public static class DocumentMessages {
        /// <summary>
        /// ドキュメントにファイルがドロップされたことを知らせる。
        /// </summary>
        public sealed class FileDropped : MessageBase {
            /// <summary> ファイルを受けたドキュメント。</summary>
            [NotNull]
            public DocumentViewModel Document { get; }

            /// <summary> ドロップされたファイル。</summary>
            [NotNull]
            public IReadOnlyCollection<FileInfo> Files { get; }

            public FileDropped([NotNull] DocumentViewModel document, [NotNull] IReadOnlyCollection<FileInfo> files) {
                Document = document;
                // The reference is stored as given, not copied.
                Files = files;
            }
        }
    }
}
