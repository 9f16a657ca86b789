/*
 * The timer and the pane's visibility drive the figures. The constructor wires the timer's tick to
 * Refresh and IsVisible changes to UpdateTimer. When the pane is visible, UpdateTimer refreshes at
 * once and starts ticking; otherwise it stops the timer. Each refresh looks both cache services up
 * again and copies their figures into properties that raise change notifications only when a value
 * differs.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using evrorio.corelib.service;
using evrorio.corelib.service.caching.abstracts;
using evrorio.servicelib.caching;
using evrorio.workspace.dock.abstracts;

namespace evrorio.workspace.tools
{
    /// <summary>
    /// The cache monitor pane: the memory cache's and the bitmap cache's capacity, used size (both
    /// in bytes) and number of entries, read again every second while the pane is visible.
    /// </summary>
    public sealed class CacheMonitorViewModel : ToolPaneViewModel
    {
        /// <summary>
        /// The timer ticks on the dispatcher of the thread that creates the view model, so Refresh
        /// runs there too.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        private long _memoryCacheCapacity;
        private long _memoryCacheSize;
        private long _memoryCacheCount;
        private long _bitmapCacheCapacity;
        private long _bitmapCacheSize;
        private long _bitmapCacheCount;

        public long MemoryCacheCapacity
        {
            get { return _memoryCacheCapacity; }
            private set { Set(ref _memoryCacheCapacity, value); }
        }

        public long MemoryCacheSize
        {
            get { return _memoryCacheSize; }
            private set { Set(ref _memoryCacheSize, value); }
        }

        public long MemoryCacheCount
        {
            get { return _memoryCacheCount; }
            private set { Set(ref _memoryCacheCount, value); }
        }

        public long BitmapCacheCapacity
        {
            get { return _bitmapCacheCapacity; }
            private set { Set(ref _bitmapCacheCapacity, value); }
        }

        public long BitmapCacheSize
        {
            get { return _bitmapCacheSize; }
            private set { Set(ref _bitmapCacheSize, value); }
        }

        public long BitmapCacheCount
        {
            get { return _bitmapCacheCount; }
            private set { Set(ref _bitmapCacheCount, value); }
        }

        public CacheMonitorViewModel()
            : base("CacheMonitor.Name")
        {
            _timer.Tick += (s, e) => Refresh();
            // Listening to its own PropertyChanged is how the pane learns that IsVisible changed.
            PropertyChanged += OnPropertyChanged;
            // This matches the timer to the initial visibility, since no change notification has
            // fired yet.
            UpdateTimer();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsVisible))
            {
                UpdateTimer();
            }
        }

        /// <summary>
        /// The figures are read only while the pane is visible; a pane shown again is brought up to
        /// date at once.
        /// </summary>
        private void UpdateTimer()
        {
            if (IsVisible)
            {
                // Refreshing before Start fills the figures now instead of a second later.
                Refresh();
                _timer.Start();
            }
            else
            {
                // A hidden pane stops polling, and the last figures stay until it is shown again.
                _timer.Stop();
            }
        }

        private void Refresh()
        {
            // The service is looked up on each tick rather than kept, so one that becomes
            // available later is picked up.
            var memoryCache = ServiceManager.GetInstance<MemoryCacheService>();
            // A null service shows as zero in all three figures.
            MemoryCacheCapacity = memoryCache?.Capacity ?? 0;
            MemoryCacheSize = memoryCache?.Size ?? 0;
            MemoryCacheCount = memoryCache?.Count ?? 0;

            // The bitmap cache is reached by its interface type, while the memory cache is reached
            // by its concrete class.
            var bitmapCache = ServiceManager.GetInstance<ICacheService<BitmapSource>>();
            BitmapCacheCapacity = bitmapCache?.Capacity ?? 0;
            BitmapCacheSize = bitmapCache?.Size ?? 0;
            BitmapCacheCount = bitmapCache?.Count ?? 0;
        }
    }
}
