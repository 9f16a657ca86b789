/*
 * Messenger payloads between the workspace and its view. One asks the view to hand back its
 * AvalonDock DockingManager through a callback, and the other is a notice sent just before a
 * document closes.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using Xceed.Wpf.AvalonDock;
using evrorio.annotations;

namespace evrorio.workspace.abstracts
{
    /// <summary>
    /// ワークスペースに関するメッセージ.
    /// </summary>
    public static class WorkspaceMessages
    {
        /// <summary>
        /// ビューが持つ DockingManager を問い合わせる. 受け手は Execute で同期的に答える.
        /// </summary>
        public sealed class GetDockingManager : NotificationMessageAction<DockingManager>
        {
            /// <summary>
            /// The base stores the callback and a notification string equal to the class name.
            /// </summary>
            public GetDockingManager([NotNull] Action<DockingManager> callback)
                : base(nameof(GetDockingManager), callback)
            {
            }
        }

        /// <summary>
        /// ドキュメントを閉じる直前に送る.
        /// </summary>
        public sealed class DocumentClosing : MessageBase
        {
            /// <summary>
            /// 閉じるドキュメント.
            /// </summary>
            [NotNull]
            public DocumentViewModel Document { get; }

            public DocumentClosing([NotNull] DocumentViewModel document)
            {
                Document = document;
            }
        }
    }
}
