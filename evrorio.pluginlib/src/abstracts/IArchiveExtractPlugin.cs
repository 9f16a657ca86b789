using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using evrorio.annotations;
using evrorio.baselib;

namespace evrorio.pluginlib.abstracts
{
    /// <summary>
    /// This interface abstracts a plugin for extracting archives.
    /// </summary>
    public interface IArchiveExtractPlugin : IFilePlugin
    {
        /// <summary>
        /// Asynchronous task to get subarchives from an archive.
        /// 
        /// You can cancel the task by cancellation token.
        /// 
        /// You can monitor the progress of the task by providing the progress
        /// parameter.
        /// 
        /// This interface enables nested archives.
        /// </summary>
        /// <param name="archive">the archive from which you want to get
        /// subachives</param>
        /// <param name="token">cancellation token</param>
        /// <param name="progress">progress parameter</param>
        /// <returns>an readonly list of subarchives</returns>
        [NotNull]
        Task<ReadOnlyCollection<Archive>> GetSubarchivesAsync(
            [NotNull] Archive archive, CancellationToken token,
            [NotNull] IProgress<GetSubarchivesProgressInfo> progress);

        /// <summary>
        /// Asynchronous task to get items from an archive.
        /// 
        /// You can cancel the task by cancellation token.
        /// 
        /// You can monitor the progress of the task by providing the progress
        /// parameter.
        /// 
        /// Item shall be an image. For avoiding inappropriate items, you can
        /// filter items by SupportSuffixes properly.
        /// </summary>
        /// <param name="archive">the archive from which you want to get items
        /// </param>
        /// <param name="token">cancellation token</param>
        /// <param name="progress">progress parameter</param>
        /// <returns>an readonly list of items</returns>
        [NotNull]
        Task<ReadOnlyCollection<ArchiveItem>> GetItemsAsync(
            [NotNull] Archive archive, CancellationToken token,
            [NotNull] IProgress<GetItemsProgressInfo> progress);

        /// <summary>
        /// Asynchronous task to load data of the item.
        /// 
        /// You can cancel the task by cancellation token.
        /// </summary>
        /// <param name="item">the item which you want to load data from
        /// archive.</param>
        /// <param name="token">cancellation object</param>
        /// <returns>item's data</returns>
        [NotNull]
        Task<byte[]> LoadItemDataAsync([NotNull] ArchiveItem item,
            CancellationToken token);
    }
}
