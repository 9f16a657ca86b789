/*
 * Holds a bookmark thumbnail as PNG bytes for protobuf storage. CreateThumbnail decodes an archive
 * item's picture, passing SIZE to the decoder. It returns null when no plugin service is
 * registered or the item data cannot be loaded. The constructor encodes such a bitmap, and
 * BookmarkSerializer decodes the bytes back into a frozen BitmapImage.
 */
using ProtoBuf;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using evrorio.corelib.service;
using evrorio.corelib.service.plugin.abstracts;
using evrorio.workspace.archive;

namespace evrorio.workspace.bookmark.data
{
    [ProtoContract]
    public sealed class BookmarkThumbnail
    {
        public const int SIZE = 256;

        public static async Task<BitmapSource> CreateThumbnail(ArchiveItemViewModel item)
        {
            var pluginManager = ServiceManager.GetInstance<IPluginService>();
            if (pluginManager == null)
                return null;

            var data = await ArchiveHelper.LoadItemDataAsync(item);
            if(data == null)
                return null;

            return await ArchiveHelper.DecodePictureAsThumbnailAsync(item, data, SIZE);
        }

        [ProtoMember(1)]
        public byte[] Data { get; set; }

        public BookmarkThumbnail() { }
        public BookmarkThumbnail(BitmapSource thumbnail)
        {
            var frame = BitmapFrame.Create(thumbnail);
            frame.Freeze();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(frame);

            // ToArray copies the encoded bytes out, so Data stays valid after the stream is
            // disposed.
            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                Data = ms.ToArray();
            }
        }
    }
}
