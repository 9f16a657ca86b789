using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using evrorio.annotations;
using evrorio.corelib.service;
using evrorio.corelib.service.abstracts;
using evrorio.corelib.service.caching.abstracts;
using evrorio.corelib.service.logging.abstracts;
using evrorio.corelib.service.plugin.abstracts;
using evrorio.servicelib.caching;
using evrorio.workspace.archive;

namespace evrorio.workspace.viewer.picture
{
    /// <summary>
    /// Reads ahead: loads the items a document will show next into the caches, so that they are
    /// shown without waiting when the user moves on.
    /// </summary>
    public sealed class SatoriPictureService : IService
    {
        /// <summary>
        /// Guards the queue and the key set; both are touched by callers and by the worker.
        /// </summary>
        private readonly object _guard = new object();
        private readonly Queue<ArchiveItemViewModel> _requests = new Queue<ArchiveItemViewModel>();
        /// <summary>
        /// Locations of the items queued or being preloaded; a key leaves only when its preload
        /// has ended.
        /// </summary>
        private readonly HashSet<string> _requestedKeys = new HashSet<string>();
        /// <summary>
        /// Counts the queued requests, so the worker wakes once per request.
        /// </summary>
        private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private Task _worker;

        private SatoriPictureService()
        {
            Initialization = InitializeAsync();
        }

        /// <summary>
        /// Returns the service with its worker already running.
        /// </summary>
        public static async Task<SatoriPictureService> CreateAsync()
        {
            var instance = new SatoriPictureService();
            await instance.Initialization;
            return instance;
        }

        private Task InitializeAsync()
        {
            // The worker runs on the thread pool for the life of the service; it has no
            // synchronization context, so Shutdown can wait for it from the UI thread.
            _worker = Task.Run(() => WorkAsync(_cancellation.Token));
            return Task.CompletedTask;
        }

        public Task Initialization { get; }

        /// <summary>
        /// Stops the worker and waits until the preload in progress has ended; requests still
        /// queued are dropped.
        /// </summary>
        public void Shutdown(int applicationExitCode)
        {
            _cancellation.Cancel();
            _worker.Wait();
        }

        /// <summary>
        /// Queues the item for preloading. An item already queued, or being preloaded, is not
        /// queued again; one already cached is passed over when its turn comes.
        /// </summary>
        public void Request([NotNull] ArchiveItemViewModel item)
        {
            lock (_guard)
            {
                if (!_requestedKeys.Add(item.Model.MakeLocation()))
                {
                    return;
                }

                _requests.Enqueue(item);
            }

            _signal.Release();
        }

        private async Task WorkAsync(CancellationToken token)
        {
            try
            {
                while (true)
                {
                    await _signal.WaitAsync(token);

                    ArchiveItemViewModel item;
                    lock (_guard)
                    {
                        item = _requests.Dequeue();
                    }

                    var key = item.Model.MakeLocation();
                    try
                    {
                        await PreloadAsync(item, key, token);
                    }
                    catch (Exception ex) when (!token.IsCancellationRequested)
                    {
                        // A failed preload is dropped; the document loads the item itself when it
                        // gets there.
                        ServiceManager.GetInstance<ILoggerService>()?.LogError($"Preload failed: {key}\n{ex.Message}");
                    }
                    finally
                    {
                        lock (_guard)
                        {
                            _requestedKeys.Remove(key);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Shutdown.
            }
        }

        private static async Task PreloadAsync([NotNull] ArchiveItemViewModel item, [NotNull] string key, CancellationToken token)
        {
            // Only a picture plug-in's items have a bitmap; for the others the data is all there
            // is to preload. The bitmap side is reached only through this check, so without a
            // picture plug-in nothing here touches a bitmap type.
            var isPicture = ArchiveHelper.GetItemType(item.Model.Suffix) == ArchiveItemType.Picture;

            if (ServiceManager.GetInstance<MemoryCacheService>()?.Find(key) != null && (!isPicture || IsBitmapCached(key)))
            {
                return;
            }

            ServiceManager.GetInstance<ILoggerService>()?.LogInformation($"Preload {key}");

            // The data goes into the memory cache under the item's location.
            var data = await ArchiveHelper.LoadItemDataAsync(item, token);

            if (isPicture && data != null)
            {
                await DecodeAsync(item, key, data, token);
            }
        }

        private static bool IsBitmapCached([NotNull] string key)
        {
            return ServiceManager.GetInstance<ICacheService<BitmapSource>>()?.Find(key) != null;
        }

        /// <summary>
        /// Decodes as PictureDocumentViewModel.DecodeContent does and caches the bitmap under the
        /// same key and metadata, so the document finds it there and does not decode again.
        /// </summary>
        private static async Task DecodeAsync([NotNull] ArchiveItemViewModel item, [NotNull] string key, [NotNull] byte[] data, CancellationToken token)
        {
            var cacheService = ServiceManager.GetInstance<ICacheService<BitmapSource>>();
            if (cacheService == null || cacheService.Find(key) != null)
            {
                return;
            }

            var plugin = ServiceManager.GetInstance<IPluginService>().FindPictureDecodePlugin(item.Model.Suffix, true);
            var result = await plugin.CreateBitmapAsync(item.Model, data, token);

            // A failed decode caches nothing, as in DecodeContent.
            if (result == null)
            {
                return;
            }

            cacheService.AddOrUpdate(key, result.DecodedPicture, new PictureDecodeMetadata(result));
        }
    }
}
