using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using evrorio.annotations;
using evrorio.baselib;

namespace evrorio.pluginlib.abstracts
{
    /// <summary>
    /// A plugin which decodes pictures.
    /// </summary>
    public interface IPictureDecodePlugin : IFilePlugin
    {
        /// <summary>
        /// Synchornously create a thumbnail with specified area.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="data"></param>
        /// <param name="size">the size of the thumbnail</param>
        /// <returns></returns>
        [NotNull]
        BitmapSource CreateThumbnail([NotNull] ArchiveItem item, 
            [NotNull] byte[] data, int size);

        /// <summary>
        /// Asynchronously create a thumbnail with specified area.
        /// 
        /// You can cancel the task by cancellation token.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="data"></param>
        /// <param name="size">the size of the thumbnail</param>
        /// <returns></returns>
        [NotNull]
        Task<BitmapSource> CreateThumbnailAsync([NotNull] ArchiveItem item,
            [NotNull] byte[] data, int size, CancellationToken token);

        /// <summary>
        /// Asynchronously decode the item's data into a bitmap.
        /// 
        /// You can cancel the task by cancellation token.
        /// </summary>
        /// <param name="item">the item to be decoded</param>
        /// <param name="data">the item's data</param>
        /// <param name="token">cancellation token</param>
        /// <returns>the decoded picture and its information</returns>
        [NotNull]
        Task<PictureDecodeResult> CreateBitmapAsync([NotNull] ArchiveItem item,
            [NotNull] byte[] data, CancellationToken token);
    }
}
