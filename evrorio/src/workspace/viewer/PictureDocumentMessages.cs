using System;
using GalaSoft.MvvmLight.Messaging;
using evrorio.annotations;
using evrorio.ui.controls;

namespace evrorio.workspace.viewer
{
    /// <summary>
    /// 图片文档与其视图之间的消息
    /// </summary>
    public static class PictureDocumentMessages
    {
        /// <summary>
        /// 询问视图的缩放模式. Sender is the document view model; only its view answers.
        /// </summary>
        public sealed class GetZoomMode : NotificationMessageAction<ZoomboxZoomMode>
        {
            public GetZoomMode([NotNull] PictureDocumentViewModel sender, [NotNull] Action<ZoomboxZoomMode> callback)
                : base(sender, nameof(GetZoomMode), callback)
            {
            }
        }

        /// <summary>
        /// 设置视图的缩放模式. Sender is the document view model; only its view applies it.
        /// </summary>
        public sealed class SetZoomMode : GenericMessage<ZoomboxZoomMode>
        {
            public SetZoomMode([NotNull] PictureDocumentViewModel sender, ZoomboxZoomMode content)
                : base(sender, content)
            {
            }
        }
    }
}
