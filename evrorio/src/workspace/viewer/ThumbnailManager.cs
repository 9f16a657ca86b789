using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using evrorio.annotations;
using evrorio.corelib.service;
using evrorio.corelib.service.logging.abstracts;
using evrorio.workspace.archive;

namespace evrorio.workspace.viewer
{
    /// <summary>
    /// Shows the thumbnails of the thumbnail strip: an Image with <c>ThumbnailManager.Item</c>
    /// set shows that item's thumbnail. Thumbnails are made once and kept per archive until
    /// <see cref="ClearThumbnails"/>.
    /// </summary>
    public static class ThumbnailManager
    {
        /// <summary>
        /// Edge length in pixels of the thumbnail canvas passed to the decoder, about the size the
        /// strip shows.
        /// </summary>
        private const int ThumbnailSize = 64;

        /// <summary>
        /// The thumbnails made so far, by archive and then by item. The tasks are kept rather than
        /// the bitmaps, so an item shown again while its thumbnail is being made is not decoded
        /// twice. Only the UI thread touches this map.
        /// </summary>
        private static readonly Dictionary<ArchiveViewModel, Dictionary<ArchiveItemViewModel, Task<BitmapSource>>> Thumbnails =
            new Dictionary<ArchiveViewModel, Dictionary<ArchiveItemViewModel, Task<BitmapSource>>>();

        public static readonly DependencyProperty ItemProperty = DependencyProperty.RegisterAttached(
            "Item", typeof(ArchiveItemViewModel), typeof(ThumbnailManager), new PropertyMetadata(null, OnItemChanged));

        public static ArchiveItemViewModel GetItem([NotNull] Image image)
        {
            return (ArchiveItemViewModel)image.GetValue(ItemProperty);
        }

        public static void SetItem([NotNull] Image image, ArchiveItemViewModel value)
        {
            image.SetValue(ItemProperty, value);
        }

        /// <summary>
        /// Drops the thumbnails kept for the archive; they are made again when shown again.
        /// </summary>
        public static void ClearThumbnails([NotNull] ArchiveViewModel archive)
        {
            Thumbnails.Remove(archive);
        }

        private static async void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (Image)d;
            // A recycled container must not keep showing the thumbnail of its former item.
            image.Source = null;

            var item = e.NewValue as ArchiveItemViewModel;
            if (item == null)
            {
                return;
            }

            try
            {
                var thumbnail = await GetThumbnailAsync(item);
                // The image may have been given another item while this one was being made.
                if (GetItem(image) == item)
                {
                    image.Source = thumbnail;
                }
            }
            catch (Exception ex)
            {
                // The image stays blank.
                ServiceManager.GetInstance<ILoggerService>()?.LogWarning($"Thumbnail failed: {item.Model.MakeLocation()}\n{ex.Message}");
            }
        }

        [NotNull]
        private static Task<BitmapSource> GetThumbnailAsync([NotNull] ArchiveItemViewModel item)
        {
            if (!Thumbnails.TryGetValue(item.Parent, out var thumbnails))
            {
                thumbnails = new Dictionary<ArchiveItemViewModel, Task<BitmapSource>>();
                Thumbnails.Add(item.Parent, thumbnails);
            }

            if (!thumbnails.TryGetValue(item, out var thumbnail))
            {
                thumbnail = CreateThumbnailAsync(item);
                thumbnails.Add(item, thumbnail);
            }

            return thumbnail;
        }

        [NotNull]
        private static async Task<BitmapSource> CreateThumbnailAsync([NotNull] ArchiveItemViewModel item)
        {
            var data = await ArchiveHelper.LoadItemDataAsync(item, CancellationToken.None);
            return await ArchiveHelper.DecodePictureAsThumbnailAsync(item, data, ThumbnailSize, CancellationToken.None);
        }
    }
}
