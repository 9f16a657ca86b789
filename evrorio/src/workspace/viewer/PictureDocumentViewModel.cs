/*
 * Shows one archive item as a picture, or several consecutive items side by side or stacked,
 * depending on the view mode. Each shown item gets an async load command; those commands decode
 * through a plugin and a bitmap cache and attach metadata back to the item. Each decode rebuilds
 * the DocumentInfo status text and writes it to the log. IsBusy stays set while any batch of
 * commands is still running. Zoom, view mode, orientation and rotation are saved per document
 * under a lid plus document id key, and a helper deletes those saved records for every document
 * listed in a saved dock layout.
 */
using MahApps.Metro.Controls;
using ProtoBuf;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using evrorio.annotations;
using evrorio.baselib;
using evrorio.baselib.abstracts;
using evrorio.configuration;
using evrorio.configuration.settings;
using evrorio.corelib.asyncex.command;
using evrorio.corelib.extensions;
using evrorio.corelib.service;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.datastore.attributes;
using evrorio.corelib.service.logging.abstracts;
using evrorio.pluginlib;
using evrorio.pluginlib.abstracts;
using evrorio.ui.controls;
using evrorio.workspace.abstracts;
using evrorio.workspace.viewer.picture;

namespace evrorio.workspace.viewer
{
    /// <summary>
    /// 图片文档视图模型类
    /// </summary>
    public sealed class PictureDocumentViewModel : DocumentViewModel
    {
        // 缩放模式
        private ZoomboxZoomMode _zoomMode = AppConfig.Current.Picture.ZoomboxZoomMode;
        // 显示模式
        private PictureViewMode _desiredViewMode = AppConfig.Current.Picture.ViewMode;
        // 显示模式
        private PictureViewMode _actualViewMode = AppConfig.Current.Picture.ViewMode;
        // 视图方向
        private PictureViewOrientation _viewOrientation = AppConfig.Current.Picture.ViewOrientation;
        // 当前图片旋转角度
        private int _rotationAngle;
        // 设置忙碌状态

        private bool _isBusy;
        // Busy notification tasks still running; only the last one to end clears IsBusy.
        private int _busyCount;

        /// <summary>
        /// 获取图片列表
        /// </summary>
        public ObservableCollection<PictureViewModel> Pictures { get; } = new ObservableCollection<PictureViewModel>();

        /// <summary>
        /// 获取或设置缩放模式
        /// </summary>
        public ZoomboxZoomMode ZoomMode
        {
            // Changing the zoom mode only raises a change notification; it does not reload or
            // rebuild the status text.
            get { return _zoomMode; }
            // 设置缩放模式的值
            set { Set(ref _zoomMode, value); }
        }

        /// <summary>
        /// 获取或设置期望显示模式
        /// </summary>
        public PictureViewMode DesiredViewMode
        {
            // Any real change rebuilds every picture through Load, because the mode value decides
            // how many extra items are shown after the current one.
            get { return _desiredViewMode; }
            // 设置期望视图模式
            set { if (Set(ref _desiredViewMode, value)) Load(); }
        }

        /// <summary>
        /// 获取实际显示模式
        /// </summary>
        public PictureViewMode ActualViewMode
        {
            // Set privately, so it can differ from DesiredViewMode: near the end of the archive
            // fewer items follow the current one, and the actual mode is reduced to match.
            get { return _actualViewMode; }
            // 设置实际视图模式
            private set { Set(ref _actualViewMode, value); }
        }

        /// <summary>
        /// 获取或设置视图方向
        /// </summary>
        public PictureViewOrientation ViewOrientation
        {
            // A new orientation changes only how sizes are combined in the status text, so the
            // text is rebuilt and nothing is reloaded.
            get { return _viewOrientation; }
            // 设置视图方向的值
            set { if (Set(ref _viewOrientation, value)) UpdateDocumentInfo(); }
        }

        /// <summary>
        /// 获取或设置图片旋转角度
        /// </summary>
        public int RotationAngle
        {
            // The angle is only reported in the status text, shown like "[R90°]", so a change only
            // rebuilds that text.
            get { return _rotationAngle; }
            // 设置图片旋转角度的值
            set { if (Set(ref _rotationAngle, value)) UpdateDocumentInfo(); }
        }

        /// <summary>
        /// 正处于忙碌状态
        /// </summary>
        public bool IsBusy
        {
            // Written only by CreateBusyNotificationTask, which counts overlapping loads before it
            // clears the flag.
            get { return _isBusy; }
            // Private, so views can read the busy state but cannot change it.
            private set { Set(ref _isBusy, value); }
        }

        // 构造函数
        public PictureDocumentViewModel([NotNull] WorkspaceViewModel workspace)
            : base(workspace)
        {
            // Empty.
        }

        /// <summary>
        /// 切换显示模式
        /// </summary>
        public void ToggleViewMode()
        {
            // 设置下个视图模式
            int viewMode = ((int)DesiredViewMode + 1) % Enum.GetValues(typeof(PictureViewMode)).Length;
            // 设置期望视图模式
            DesiredViewMode = (PictureViewMode)viewMode;
        }

        /// <summary>
        /// 切换视图方向
        /// </summary>
        public void ToggleViewOrientation()
        {
            // The modulo wraps the last orientation back to the first. This relies on the enum
            // members being numbered 0 through n−1; with three members, 2 becomes (2 + 1) % 3 = 0.
            int orientation = ((int)ViewOrientation + 1) % Enum.GetValues(typeof(PictureViewOrientation)).Length;
            // Going through the property means the status text is rebuilt for the new orientation.
            ViewOrientation = (PictureViewOrientation)orientation;
        }

        // 创建忙碌通知任务
        private async Task CreateBusyNotificationTask()
        {
            // IsBusy is cleared in finally, so it resets even when one of the picture commands
            // faults or is cancelled, but not while a newer load is still running.
            try
            {
                // The counter rises before the await, so a second Load that starts while the first
                // batch is still pending keeps IsBusy true until both batches end.
                _busyCount++;
                // Set on every call, even if a previous batch has already set it.
                IsBusy = true;

                // Wait for this task to complete
                await Task.WhenAll(Pictures.Select(x => x.Command.Execution.TaskCompletion));
            }
            finally
            {
                // Only the batch that brings the count back to zero clears the flag. For example,
                // loads A and B overlap, A ends (count 1) and B ends (count 0): only then does
                // IsBusy become false.
                if (--_busyCount == 0)
                    IsBusy = false;
            }
        }

        // 更新文档信息
        private void UpdateDocumentInfo()
        {
            // The totals for the original image data, before any changes the decoder made.
            int horizontalPixels = 0;
            int verticalPixels = 0;
            long totalSize = 0;

            // The matching totals for the decoded bitmaps, which can differ when the decoder
            // resized or converted the image.
            var horizontalDecodedPixels = 0;
            var verticalDecodedPixels = 0;
            var totalDecodedSize = 0L;

            // Pictures whose decode has not finished, or has failed, still have null metadata and
            // are left out. The totals therefore cover only the pictures decoded so far.
            var metadatas = Pictures
                .Where(x => x.Metadata != null)
                .Select(x => x.Metadata)
                .ToArray();

            // The orientation decides which axis is summed and which is taken as the largest
            // value.
            switch (ViewOrientation)
            {
                // In a row the widths add up and the height is the tallest one. For example,
                // 800×600 and 1000×700 give 1800 × 700.
                case PictureViewOrientation.LeftToRight:
                // Right to left uses the same totals as left to right; only the label differs.
                case PictureViewOrientation.RightToLeft:
                    // Calculate horizontal info.
                    foreach (PictureDecodeMetadata metadata in metadatas)
                    {
                        // The width field is spelled PixelWidht in PictureInfo, and that is the
                        // member used here.
                        horizontalPixels += metadata.OriginalInfo.PixelWidht;
                        verticalPixels = Math.Max(verticalPixels, metadata.OriginalInfo.PixelHeight);
                        totalSize += metadata.OriginalInfo.Size;

                        horizontalDecodedPixels += metadata.DecodedInfo.PixelWidht;
                        verticalDecodedPixels = Math.Max(verticalDecodedPixels, metadata.DecodedInfo.PixelHeight);
                        totalDecodedSize += metadata.DecodedInfo.Size;
                    }
                    // File sizes are summed in both layouts.
                    break;
                // In a column the heights add up and the width is the widest one. For example,
                // 800×600 and 1000×700 give 1000 × 1300.
                case PictureViewOrientation.TopToBottom:
                    // Calculate vertical info.
                    foreach (PictureDecodeMetadata metadata in metadatas)
                    {
                        // The widest original width.
                        horizontalPixels = Math.Max(horizontalPixels, metadata.OriginalInfo.PixelWidht);
                        verticalPixels += metadata.OriginalInfo.PixelHeight;
                        totalSize += metadata.OriginalInfo.Size;

                        // The same rule applied to the decoded sizes.
                        horizontalDecodedPixels = Math.Max(horizontalDecodedPixels, metadata.DecodedInfo.PixelWidht);
                        verticalDecodedPixels += metadata.DecodedInfo.PixelHeight;
                        totalDecodedSize += metadata.DecodedInfo.Size;
                    }
                    // Any other orientation value skips both loops and leaves every total at zero.
                    break;
            }

            // Basic info.
            var modeName = ActualViewMode.ToString().Substring(0, 1);

            // Stays empty if the orientation is not one of the three listed cases.
            var orientationName = string.Empty;
            switch (ViewOrientation)
            {
                case PictureViewOrientation.LeftToRight: orientationName = "LR"; break;
                case PictureViewOrientation.RightToLeft: orientationName = "RL"; break;
                case PictureViewOrientation.TopToBottom: orientationName = "TB"; break;
            }

            var builder = new StringBuilder();
            // The mode is shown by the first character of its enum name, and the position is
            // counted from 1. For example, CurrentItemIndex 2 in a 10-item archive shows "[3/10]".
            // The total counts all archive items, not only the ones shown.
            builder.Append(string.Format("[{0}] [{1}/{2}] [{3}] ", modeName, CurrentItemIndex + 1, Archive.Items.Count, orientationName));
            // The rotation is shown in degrees right after the basic info.
            builder.Append(string.Format("[R{0}°] ", RotationAngle));

            // Detail info.            
            var isModified = metadatas.Any(x => x.IsModified);

            // With several pictures only the combined dimensions and sizes are shown. Format and
            // DPI are shown only when there is a single picture.
            if (metadatas.Length > 1)
            {
                // If any one picture was changed by its decoder, the decoded and original totals
                // are shown together as "decoded <- original".
                if (isModified)
                {
                    builder.Append(string.Format("[{0} x {1} <- {2} x {3}] / [{4} <- {5}]",
                        horizontalDecodedPixels,
                        verticalDecodedPixels,
                        horizontalPixels,
                        verticalPixels,
                        totalDecodedSize.FormatSize(),
                        totalSize.FormatSize()));
                }
                else
                {
                    // When nothing was changed, the decoded and original values are equal, so only
                    // one set is shown.
                    builder.Append(string.Format("[{0} x {1}] / [{2}]",
                        horizontalDecodedPixels,
                        verticalDecodedPixels,
                        totalDecodedSize.FormatSize()));
                }
            }
            else if (metadatas.Length == 1)
            {
                // 获取图片解码元数据
                PictureDecodeMetadata metadata = metadatas[0];

                // 获取解码后图片的像素格式
                var decodedFormat = metadata.DecodedInfo.Format;
                // 获取解码后图片的水平方向的DPI
                var horizontalDecodedDpi = metadata.DecodedInfo.DpiX;
                // 获取解码后DPI y
                var verticalDecodedDpi = metadata.DecodedInfo.DpiY;

                // 获取原始图片的像素格式
                var originalFormat = metadata.OriginalInfo.Format;
                // 获取原始图片的水平方向的DPI
                var horizontalDpi = metadata.OriginalInfo.DpiX;
                // 获取原始图片的垂直方向的DPI
                var verticalDpi = metadata.OriginalInfo.DpiY;

                // 判断元数据是否修改
                if (isModified)
                {
                    // 解码后图片信息
                    builder.Append(string.Format("[{0} x {1} x {2}({3}BPP) DPI({4:0.##},{5:0.##})]", horizontalDecodedPixels, verticalDecodedPixels,
                        decodedFormat, decodedFormat.BitsPerPixel, horizontalDecodedDpi, verticalDecodedDpi));
                    // The arrow separates the decoded values on the left from the original values
                    // they came from on the right.
                    builder.Append(" <- ");

                    // 原始图片信息
                    builder.Append(string.Format("[{0} x {1} x {2}({3}BPP) DPI({4:0.##},{5:0.##})]",
                        horizontalPixels,
                        verticalPixels,
                        originalFormat,
                        originalFormat.BitsPerPixel,
                        horizontalDpi,
                        verticalDpi));

                    // The pixel description is followed by the byte sizes, in the same decoded <-
                    // original order.
                    builder.Append(" / ");
                    builder.Append(string.Format("[{0} <- {1}]",
                        totalDecodedSize.FormatSize(),
                        totalSize.FormatSize()));
                }
                else
                {
                    // An unchanged single picture shows its decoded size, format, bits per pixel
                    // and DPI. DPI is written with at most two decimals.
                    builder.Append(string.Format("[{0} x {1} x {2}({3}BPP) DPI({4:0.##},{5:0.##})]",
                        horizontalDecodedPixels,
                        verticalDecodedPixels,
                        decodedFormat,
                        decodedFormat.BitsPerPixel,
                        horizontalDecodedDpi,
                        verticalDecodedDpi));

                    // FormatSize turns the byte count into readable text.
                    builder.Append(" / ");
                    builder.Append(string.Format("[{0}]", totalDecodedSize.FormatSize()));
                }
            }

            // Assigned even when no picture has metadata yet, so only the basic bracketed info is
            // shown until the first decode finishes.
            DocumentInfo = builder.ToString();

            // Every rebuild is logged at information level; if no logger is registered, nothing is
            // logged.
            ServiceManager.GetInstance<ILoggerService>()?.LogInformation(DocumentInfo, nameof(UpdateDocumentInfo));
        }

        // 创建图片信息
        private string MakeInfo(long sourceDataSize, [NotNull]PictureDecodeMetadata metadata)
        {
            // Builds the text for a single picture: its original info, then the decoded info and
            // both sizes if the picture was modified, and always ends with the size of the source
            // data.
            var builder = new StringBuilder();

            // The original info comes first here, which is the reverse of the order
            // UpdateDocumentInfo uses.
            builder.Append(MakePictureInfoString(metadata.OriginalInfo));

            if (metadata.IsModified)
            {
                builder.Append(" <- ");
                builder.Append(MakePictureInfoString(metadata.DecodedInfo));
                // In this branch both byte sizes are shown, followed by the size of the raw source
                // data after "<-".
                builder.Append($" / ({metadata.DecodedInfo.Size.FormatSize()} / {metadata.OriginalInfo.Size.FormatSize()}) <- {sourceDataSize.FormatSize()}");
            }
            else
            {
                // When the picture was not modified, only the decoded size and the source data
                // size are shown.
                builder.Append($" / ({metadata.DecodedInfo.Size.FormatSize()}) <- {sourceDataSize.FormatSize()}");
            }

            // The result is plain text; nothing in this method changes any state.
            return builder.ToString();
        }

        /// <summary>
        /// Writes one PictureInfo as width X height X format, with bits per pixel and raw,
        /// unrounded DPI.
        /// </summary>
        private string MakePictureInfoString([NotNull]PictureInfo info)
        {
            var builder = new StringBuilder();

            builder.Append($"{info.PixelWidht} X {info.PixelHeight} X {info.Format}({info.Format.BitsPerPixel}BPP) DPI({info.DpiX},{info.DpiY})");

            return builder.ToString();
        }

        /// <summary>
        /// 图片视图模型
        /// </summary>
        public sealed class PictureViewModel
        {
            /// <summary>
            /// 归档项
            /// </summary>
            public ArchiveItemViewModel Item { get; }

            /// <summary>
            /// 异步命令
            /// </summary>
            public AsyncCommand<object> Command { get; }

            /// <summary>
            /// 解码后图片元数据
            /// </summary>
            public PictureDecodeMetadata Metadata { get; set; }

            /// <summary>
            /// 通过图片视图模型类的新实例来构造
            /// </summary>
            public PictureViewModel([NotNull]PictureDocumentViewModel parent, [NotNull]ArchiveItemViewModel item, [NotNull]AsyncCommand<object> command)
            {
                // 初始化项属性
                Item = item;
                // 初始化命令属性
                Command = command;
            }

            /// <summary>
            /// 执行命令
            /// </summary>
            public void Execute()
            {
                // 执行命令
                Command.Execute(Item);
            }
        }

        // 图片设置
        [DataStore("doc", "settings")]
        private sealed class Settings : IBlob
        {
            /// <summary>
            /// Makes a record that carries only the key, which is enough to name an entry for
            /// deletion; the other fields keep the defaults set by the constructor.
            /// </summary>
            public static Settings CreateForDelete([NotNull]string id)
            {
                return new Settings { Id = id };
            }

            // 初始化设置
            public Settings()
            {
                // A record that has never been saved starts from the application's picture
                // defaults, with no rotation.
                ZoomMode = AppConfig.Current.Picture.ZoomboxZoomMode;
                ViewMode = AppConfig.Current.Picture.ViewMode;
                ViewOrientation = AppConfig.Current.Picture.ViewOrientation;
                RotationAngle = 0;
            }

            /// <summary>
            /// Rebuilds a record from its protobuf memento; the memento's Id is not copied here.
            /// </summary>
            public Settings([NotNull]SettingsMemento memento)
            {
                ZoomMode = memento.ZoomMode;
                ViewMode = memento.ViewMode;
                ViewOrientation = memento.ViewOrientation;
                RotationAngle = memento.RotationAngle;
            }

            /// <summary>
            /// These properties mirror the view model's saved fields; ViewMode holds the desired
            /// mode, not the actual one.
            /// </summary>
            public ZoomboxZoomMode ZoomMode { get; set; }
            public PictureViewMode ViewMode { get; set; }
            public PictureViewOrientation ViewOrientation { get; set; }
            public int RotationAngle { get; set; }
            /// <summary>
            /// The key is the lid followed by the document id, as used by SaveSettings,
            /// LoadSettings and the cleanup callback.
            /// </summary>
            public string Id { get; set; }

            /// <summary>
            /// Copies every field, including Id, into the protobuf form.
            /// </summary>
            public IMemento CreateMemento()
            {
                return new SettingsMemento
                {
                    Id = Id,
                    ZoomMode = ZoomMode,
                    ViewMode = ViewMode,
                    ViewOrientation = ViewOrientation,
                    RotationAngle = RotationAngle
                };
            }
        }

        // 图片设置记录
        [ProtoContract]
        private sealed class SettingsMemento : IMemento
        {
            /// <summary>
            /// The protobuf field numbers make up the stored format. Renumbering or reusing them
            /// would make records saved earlier read back wrongly.
            /// </summary>
            [ProtoMember(1)]
            public ZoomboxZoomMode ZoomMode { get; set; }

            [ProtoMember(2)]
            public PictureViewMode ViewMode { get; set; }

            [ProtoMember(3)]
            public PictureViewOrientation ViewOrientation { get; set; }

            [ProtoMember(4)]
            public int RotationAngle { get; set; }

            /// <summary>
            /// The key uses a field number far from the data fields, so data fields can be added in
            /// between.
            /// </summary>
            [ProtoMember(100)]
            public string Id { get; set; }
        }

        /// <summary>
        /// Deletes the saved picture settings of every document named in a saved dock layout.
        /// </summary>
        public static class SettingsCleanupHelper
        {
            /// <summary>
            /// Holds the lid for CleanupDocumentSettings, which is called as a fixed event handler
            /// and has no other way to receive it. It is shared by every call.
            /// </summary>
            private static string _Lid;

            /// <summary>
            /// Reads a layout file and passes its bytes to CleanupFromLayout.
            /// </summary>
            public static void CleanupFromFile([NotNull]string lid, [NotNull]string location)
            {
                // A missing file means there are no settings to delete, so this returns without
                // doing anything.
                if (!File.Exists(location))
                {
                    return;
                }

                CleanupFromLayout(lid, File.ReadAllBytes(location));
            }

            /// <summary>
            /// The lid must be stored before deserializing, because the callback reads it for each
            /// content in the layout.
            /// </summary>
            public static void CleanupFromLayout([NotNull]string lid, [NotNull]byte[] data)
            {
                _Lid = lid;

                // A new, empty DockingManager is used only so the serializer can walk the layout
                // and raise its callback once for each content.
                var serializer = new Xceed.Wpf.AvalonDock.Layout.Serialization.XmlLayoutSerializer(new Xceed.Wpf.AvalonDock.DockingManager());

                try
                {
                    // Subscribed only for the length of this deserialization.
                    serializer.LayoutSerializationCallback += CleanupDocumentSettings;

                    using (var stream = new MemoryStream(data))
                    {
                        // Deserializing is what triggers the deletions; the layout it builds is
                        // then discarded.
                        serializer.Deserialize(stream);
                    }
                }
                finally
                {
                    // Unsubscribed in finally so the handler is detached even when deserialization
                    // throws.
                    serializer.LayoutSerializationCallback -= CleanupDocumentSettings;
                }
            }

            /// <summary>
            /// Called once for each content restored from the layout; it deletes the settings
            /// stored under lid plus that content's id.
            /// </summary>
            private static void CleanupDocumentSettings(object o, Xceed.Wpf.AvalonDock.Layout.Serialization.LayoutSerializationCallbackEventArgs e)
            {
                var did = e.Model.ContentId;
                // A content with no id has no stored settings key, so it is skipped.
                if (string.IsNullOrWhiteSpace(did))
                {
                    return;
                }

                // If no data store service is registered, nothing is deleted.
                ServiceManager.GetInstance<evrorio.corelib.service.datastore.abstracts.IDataStoreService>()
                   ?.Delete<Settings>(_Lid + did);
            }
        }

        /// <summary>
        /// 加载设置
        /// </summary>
        public override void LoadSettings(string lid, string did)
        {
            // 初始化数据存储服务
            var dataStoreService = ServiceManager.GetInstance<evrorio.corelib.service.datastore.abstracts.IDataStoreService>();
            // 初始化设置
            var settings = dataStoreService?.Load<Settings>(lid + did) ?? new Settings();

            // Writes the backing fields directly instead of the properties, so loading raises no
            // notifications and does not trigger Load or rebuild the status text. ActualViewMode
            // is not restored here; Load works it out from the desired mode.
            _zoomMode = settings.ZoomMode;
            _desiredViewMode = settings.ViewMode;
            _viewOrientation = settings.ViewOrientation;
            _rotationAngle = settings.RotationAngle;
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        public override void SaveSettings(string lid)
        {
            // A document with no id has no key, so nothing is stored.
            if (string.IsNullOrWhiteSpace(Did.Value))
                return;

            // The desired mode is saved rather than the actual one, so a mode that was reduced
            // near the end of the archive is restored at full size.
            Settings settings = new Settings
            {
                Id = lid + Did.ToString(),
                ZoomMode = ZoomMode,
                ViewMode = DesiredViewMode,
                ViewOrientation = ViewOrientation,
                RotationAngle = RotationAngle
            };

            // If no data store service is registered, the settings are not saved.
            var dataStoreService = ServiceManager.GetInstance<evrorio.corelib.service.datastore.abstracts.IDataStoreService>();
            dataStoreService?.Store(settings);
        }

        /// <summary>
        /// 加载文档
        /// </summary>
        public override void Load()
        {
            // 遍历当前图片视图模型集合
            foreach (PictureViewModel item in Pictures)
            {
                // 安全取消命令
                item.Command.SafeCancel();
            }

            // 清理图片
            Pictures.Clear();

            // Create first picture view.
            // 添加一个实际的图片视图模型
            Pictures.Add(new PictureViewModel(this, CurrentItem, AsyncCommand.Create<object>(LoadAsync)));

            // 初始化图片计数
            var desiredPictureCount = CurrentItemIndex + (int)DesiredViewMode;

            // 如果当前条目的位置不等于图片计数
            if (CurrentItemIndex != desiredPictureCount)
            {
                // 初始化首选图片计数
                var actualPictureCount = Math.Min(desiredPictureCount, Archive.Items.Count - 1);
                // 获取实际显示模式
                ActualViewMode = (PictureViewMode)(actualPictureCount - CurrentItemIndex);
            }
            else
            {
                // 获取实际显示模式
                ActualViewMode = DesiredViewMode;
            }

            // Create following picture view.
            // 遍历实际图片计数
            for (var offset = 1; offset <= (int)ActualViewMode; offset++)
            {
                // 添加一个实际的图片视图模型
                Pictures.Add(new PictureViewModel(this, Archive.Items[CurrentItemIndex + offset], AsyncCommand.Create<object>(LoadAsync)));
            }

            // 遍历当前图片视图模型集合
            foreach (PictureViewModel picture in Pictures)
            {
                // 执行图片视图
                picture.Execute();
            }

            // 创建忙碌通知任务
            CreateBusyNotificationTask();

            // 初始化下一个预加载图片索引
            var nextPreloadPictureIndex = CurrentItemIndex + Pictures.Count;
            // 如果下一个预加载图片索引小于项数
            if (nextPreloadPictureIndex < ItemCount)
            {
                // 遍历实际图片计数
                for (int i = 0; i < (int)DesiredViewMode + 1; i++)
                {
                    // 初始化下一个图片的位置
                    var pictureIndex = (nextPreloadPictureIndex + i) % ItemCount;
                    // 如果图片的位置大于等于归档列表的计数
                    if (pictureIndex >= ItemCount)
                        break;

                    // 获取图片节点
                    var itemNode = Archive.Items[pictureIndex];

                    // 发出归档条目
                    ServiceManager.GetInstance<SatoriPictureService>()?.Request(itemNode);
                }
            }
        }

        /// <summary>
        /// 获得前一个位置
        /// </summary>
        public override int GetPreviousMovement()
        {
            // Returns the number of items to step back, which is the size of one page of pictures:
            // the mode value plus one.
            int movement = 0;

            // For example, with CurrentItemIndex 5 and a mode value of 1, index is 3 and the step
            // is 2.
            var index = CurrentItemIndex - ((int)DesiredViewMode + 1);
            if (CurrentItemIndex != index)
            {
                // Going before the first item gives a step of 1 instead. For example,
                // CurrentItemIndex 1 with a mode value of 1 gives index −1, so the step is 1.
                if (index < 0)
                {
                    movement = 1;
                }
                else
                {
                    movement = CurrentItemIndex - index;
                }
            }

            return movement;
        }

        /// <summary>
        /// 获得下一个位置
        /// </summary>
        public override int GetNextMovement()
        {
            // Returns the number of items to step forward, one page when a full page fits.
            int movement = 0;

            // For example, with CurrentItemIndex 4 and a mode value of 1, index is 6 and the step
            // is 2.
            var index = CurrentItemIndex + ((int)DesiredViewMode + 1);
            if (CurrentItemIndex != index)
            {
                // If the target lies past the last item, the step drops to 1. For example, 10
                // items with CurrentItemIndex 8 gives index 10, so the step is 1.
                if (index < Archive.Items.Count)
                {
                    movement = index - CurrentItemIndex;
                }
                else
                {
                    movement = 1;
                }
            }

            return movement;
        }

        /// <summary>
        /// 解码文档
        /// </summary>
        protected override async Task<object> DecodeContent([NotNull] ArchiveItemViewModel item, [NotNull] byte[] data)
        {
            // 获取指定的图片解码插件
            var plugin = ServiceManager.GetInstance<evrorio.corelib.service.plugin.abstracts.IPluginService>().FindPictureDecodePlugin(item.Model.Suffix, true);
            // A file suffix with no picture decode plugin raises NotSupportedException instead of
            // returning null.
            if (plugin == null)
            {
                // not a known picture type.
                throw new NotSupportedException();
            }

            // 判断图像是否已经解码
            var cacheService = ServiceManager.GetInstance<evrorio.corelib.service.caching.abstracts.ICacheService<BitmapSource>>();
            
            // 声明元数据
            PictureDecodeMetadata metadata = null;
            // 找到图片缓存
            var decodedPicture = cacheService?.Find(item.Model.MakeLocation(), out metadata);

            // On a cache hit, Find has already filled metadata through out, so decoding is
            // skipped.
            if (decodedPicture == null)
            {
                // Reached only on a cache miss, or when no cache service is registered.
                PictureDecodeResult result = null;

                // 解码图片
                result = await plugin.CreateBitmapAsync(item.Model, data, CancellationToken.None);

                // If picture failed to decode, 
                if (result == null)
                {
                    // A failed decode returns null without caching anything or attaching metadata,
                    // so that picture stays out of the status totals.
                    return null;
                }

                // The decoded bitmap is what this method returns.
                decodedPicture = result.DecodedPicture;
                // Only the info parts of the result are kept as metadata.
                metadata = new PictureDecodeMetadata(result);

                // The bitmap and its metadata are stored under the item's location, so decoding
                // the same item again becomes a cache hit.
                cacheService?.AddOrUpdate(item.Model.MakeLocation(), decodedPicture, metadata);
            }

            // 获取指定的图片视图模型
            var pictureView = Pictures.FirstOrDefault(x => x.Item == item);
            // pictureView can be null if Load replaced the Pictures list while this decode was
            // still running; the metadata is then not attached to anything.
            if (metadata != null && pictureView != null)
            {
                pictureView.Metadata = metadata;
                // The status text is rebuilt after each picture finishes, so it grows as the
                // pictures decode one by one.
                UpdateDocumentInfo();
            }

            // Returned to the base class as the document content.
            return decodedPicture;
        }
    }

    /// <summary>
    /// Keeps the original info, the decoded info and the modified flag from a decode result. The
    /// cache stores it next to the bitmap, and the status text is built from it.
    /// </summary>
    public sealed class PictureDecodeMetadata
    {
        /// <summary>
        /// Copies the three values once; they are read-only from then on.
        /// </summary>
        public PictureDecodeMetadata([NotNull]PictureDecodeResult result)
        {
            OriginalInfo = result.OriginalInfo;
            DecodedInfo = result.DecodedInfo;
            IsModified = result.IsModified;
        }

        /// <summary>
        /// Annotated as never null, so the status code reads these without null checks.
        /// </summary>
        [NotNull]
        public PictureInfo OriginalInfo { get; }
        [NotNull]
        public PictureInfo DecodedInfo { get; }

        /// <summary>
        /// True when the decoded bitmap differs from the original; the status text then shows both,
        /// as decoded &lt;- original.
        /// </summary>
        public bool IsModified { get; }
    }
}
