/*
 * Tests of SatoriPictureService as a background preloader. Each test gets a fresh temporary
 * folder, a logger writing to a file in it, and a 64 MB memory cache, both registered in
 * ServiceManager before the preloader is created. Items are requested, WaitUntilCached polls the
 * memory cache under each item's location, and ReadLog stops the preloader and the logger before
 * reading the log. This shows which items the worker took, in what order, and which ones failed.
 * Dispose stops all three services and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using evrorio.baselib;
using evrorio.corelib.service;
using evrorio.corelib.service.logging.abstracts;
using evrorio.servicelib.caching;
using evrorio.servicelib.caching.abstracts;
using evrorio.servicelib.logging;
using evrorio.workspace;
using evrorio.workspace.archive;
using evrorio.workspace.viewer.picture;
using Xunit;

namespace evrorio.tests
{
    /// <summary>
    /// The picture preloader as Root joins it: registered beside the memory cache and the logger,
    /// and handed the items of a folder. Under Mono there is no picture plug-in (WpfDecoder needs
    /// PresentationCore), so the decode into the bitmap cache is not reached; it is left to the
    /// build and to reading. What the worker took is read from the log file.
    /// </summary>
    public sealed class SatoriPictureServiceTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "satori-" + Guid.NewGuid().ToString("N"));
        private readonly string _logFile;
        private readonly ArchiveViewModel _archive;
        private readonly MemoryCacheService _memoryCache;
        private readonly ILoggerService _logger;
        private readonly SatoriPictureService _service;

        public SatoriPictureServiceTests()
        {
            Directory.CreateDirectory(_folder);
            _logFile = Path.Combine(_folder, "test.log");
            // Every item made by MakeItem belongs to this folder archive, so its location is a
            // file in _folder.
            _archive = new ArchiveViewModel(ArchiveType.Folder, new Archive(_folder, DateTime.Now, DateTime.Now, null, true));

            // Constructors cannot await, so the factories are waited on with Result.
            _logger = LoggerService.CreateAsync(new LogSettings(true, _logFile, false, false)).Result;
            ServiceManager.Register(_logger);
            _memoryCache = MemoryCacheService.CreateAsync(64).Result;
            ServiceManager.Register(_memoryCache);
            // The preloader is created only after the logger and the cache are registered, the
            // same order as in use.
            _service = SatoriPictureService.CreateAsync().Result;
        }

        public void Dispose()
        {
            _service.Shutdown(0);
            ((CacheServiceBase<byte[]>)_memoryCache).Shutdown(0);
            _logger.Shutdown(0);
            Directory.Delete(_folder, true);
        }

        private ArchiveItemViewModel MakeItem(string name, int size)
        {
            var path = Path.Combine(_folder, name);
            // With size 0, no file is written, so the item points to a missing file; the failure
            // tests rely on this. The content counts up and wraps at 256, so x = 256 gives byte 0.
            if (size > 0)
            {
                File.WriteAllBytes(path, Enumerable.Range(0, size).Select(x => (byte)x).ToArray());
            }
            return new ArchiveItemViewModel(ArchiveItemType.Picture, _archive, new ArchiveItem(_archive.Model, name, size, DateTime.Now, DateTime.Now, true));
        }

        private void WaitUntilCached(ArchiveItemViewModel item)
        {
            var limit = DateTime.Now.AddSeconds(10);
            // The cache key is the item's location. The loop polls every 10 ms and fails with the
            // item's name once 10 seconds have passed.
            while (_memoryCache.Find(item.Model.MakeLocation()) == null)
            {
                Assert.True(DateTime.Now < limit, "not preloaded: " + item.Model.Name);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The log's messages, once the preloader and the logger have stopped.
        /// </summary>
        private List<string> ReadLog()
        {
            // Stopping the preloader and the logger first means every message is in the file
            // before it is read. Later calls to Shutdown in Dispose repeat this.
            _service.Shutdown(0);
            _logger.Shutdown(0);
            // Only lines beginning with a tab, the message lines under each header, are kept; they
            // are trimmed, and the headers are dropped.
            return File.ReadAllLines(_logFile).Where(x => x.StartsWith("\t")).Select(x => x.Trim()).ToList();
        }

        /// <summary>
        /// The message the worker logs for an item it takes, for example "Preload " followed by the
        /// file's full path.
        /// </summary>
        private string Preloaded(ArchiveItemViewModel item) => "Preload " + item.Model.MakeLocation();

        // The next item is preloaded, and the document's load then finds it in the cache.
        [Fact]
        public async Task PreloadedData_IsWhatTheDocumentLoadsNext()
        {
            var item = MakeItem("next.bmp", 1000);
            var data = File.ReadAllBytes(item.Model.MakeLocation());

            _service.Request(item);
            WaitUntilCached(item);
            // The document's load finds the data in the memory cache, not on disk.
            File.Delete(item.Model.MakeLocation());

            Assert.Equal(data, await ArchiveHelper.LoadItemDataAsync(item, CancellationToken.None));
        }

        [Fact]
        public void Requests_ArePreloadedInRequestOrder()
        {
            // The request order c, a, b matches neither name nor size order, so only request order
            // explains the log.
            var c = MakeItem("c.bmp", 300);
            var a = MakeItem("a.bmp", 100);
            var b = MakeItem("b.bmp", 200);

            _service.Request(c);
            _service.Request(a);
            _service.Request(b);
            // Waiting for the last request is enough, because the earlier ones are expected to be
            // handled before it.
            WaitUntilCached(b);

            Assert.Equal(new[] { Preloaded(c), Preloaded(a), Preloaded(b) }, ReadLog().Where(x => x.StartsWith("Preload ")));
        }

        [Fact]
        public void ItemAlreadyCached_IsSkipped()
        {
            var cached = MakeItem("cached.bmp", 100);
            var other = MakeItem("other.bmp", 100);
            // "cached" is put into the cache directly under its location, so the worker should
            // skip it and log nothing for it.
            _memoryCache.AddOrUpdate(cached.Model.MakeLocation(), new byte[100]);

            _service.Request(cached);
            _service.Request(other);
            WaitUntilCached(other);

            Assert.Equal(new[] { Preloaded(other) }, ReadLog().Where(x => x.StartsWith("Preload ")));
        }

        [Fact]
        public void ItemAlreadyQueued_IsNotQueuedAgain()
        {
            // The worker is busy with the large item while the missing one is requested twice.
            var large = MakeItem("large.bmp", 8 * 1024 * 1024);
            var missing = MakeItem("missing.bmp", 0);
            var last = MakeItem("last.bmp", 100);

            _service.Request(large);
            _service.Request(missing);
            _service.Request(missing);
            _service.Request(last);
            WaitUntilCached(last);

            // This xUnit overload counts the log lines equal to the expected message and requires
            // exactly one.
            Assert.Single(ReadLog(), Preloaded(missing));
        }

        [Fact]
        public void Failure_IsLoggedAndTheNextRequestGoesOn()
        {
            var missing = MakeItem("missing.bmp", 0);
            var next = MakeItem("next.bmp", 100);

            _service.Request(missing);
            _service.Request(next);
            WaitUntilCached(next);

            // "missing" has no file. The worker logs the failure and still reaches "next", which
            // WaitUntilCached has already confirmed.
            Assert.Contains("Preload failed: " + missing.Model.MakeLocation(), ReadLog());
        }

        [Fact]
        public void Shutdown_StopsTheWorkerAndDropsTheQueue()
        {
            var large = MakeItem("large.bmp", 8 * 1024 * 1024);
            var queued = MakeItem("queued.bmp", 100);

            _service.Request(large);
            _service.Request(queued);
            _service.Shutdown(0);
            // The count is taken right after Shutdown, and the 200 ms pause gives a worker that
            // did not stop a chance to add more.
            var count = _memoryCache.Count;
            Thread.Sleep(200);

            Assert.Null(_memoryCache.Find(queued.Model.MakeLocation()));
            Assert.Equal(count, _memoryCache.Count);
        }
    }
}
