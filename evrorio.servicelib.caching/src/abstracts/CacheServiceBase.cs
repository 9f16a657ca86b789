using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using evrorio.annotations;
using evrorio.baselib.abstracts;
using evrorio.corelib.service;
using evrorio.corelib.service.caching.abstracts;
using evrorio.corelib.service.logging.abstracts;

namespace evrorio.servicelib.caching.abstracts {
    /// <summary>
    /// Represents a base class for cache service.
    /// </summary>
    /// <typeparam name="T">The target type of the instance to cache.</typeparam>
    public abstract class CacheServiceBase<T> : ICacheService<T> {
        /// <summary>
        /// Every read and write of the dictionary, the release set and _size happens under this
        /// lock, including the monitor thread's Optimize.
        /// </summary>
        private readonly object _guard = new object();
        private CacheOptions _options;

        private Dictionary<string, Cache> _cache;
        private HashSet<string> _releaseKeySet;

        private long _capacity;
        private long _size;
        private DateTime _lastAccessTime;
        private Thread _monitorThread;
        
        /// <summary>
        /// Creates the instance of the <see cref="corelib.service.caching.abstracts.ICache{T}"/>.
        /// </summary>
        /// <param name="instance">The instance of the target object.</param>
        /// <returns></returns>
        protected abstract ICache<T> CreateCache( [NotNull] T instance );

        #region constructors
        /// <summary>
        /// Initialize the instance of the <see cref="CacheServiceBase{T}"/> class.
        /// </summary>
        /// <param name="capacityInMb">The capacity size of the cache service [MB].</param>
        /// <param name="options"></param>
        /// <param name="initialize"></param>
        protected CacheServiceBase( long capacityInMb, [CanBeNull] CacheOptions options = null, [CanBeNull] Action initialize = null ) {
            // All setup runs synchronously here; the returned task is already complete and only
            // exists so the factory methods can await it.
            this.Initialization = this.InitializeAsync( capacityInMb, options, initialize );
        }

        private Task InitializeAsync( long capacityInMb, [CanBeNull] CacheOptions options, [CanBeNull] Action initialize ) {
            this._options = options ?? new CacheOptions();
            this._cache = new Dictionary<string, Cache>();
            this._releaseKeySet = new HashSet<string>();
            // _capacity is still zero at this point, so SetCapacity never evicts anything during
            // construction.
            this.SetCapacity( capacityInMb );

            initialize?.Invoke();

            this._monitorThread = new Thread( ()=> {
                while ( true ) {
                    // Cleanup only runs once no Find or AddOrUpdate has touched the cache for a
                    // full idle interval.
                    if ( (DateTime.Now - this._lastAccessTime).TotalMilliseconds >= this._options.IdleTransitionTime ) {
                        lock ( this._guard ) {
                            long optimizedMemorySize = this.Optimize();
                            if ( optimizedMemorySize > 0 ) {
                                ServiceManager.GetInstance<ILoggerService>()?.LogInformation( $"{this.GetType().Name} Optimized: {optimizedMemorySize:#,0} bytes." );
                                // A full collection is forced only when something was actually
                                // removed, so idle passes with nothing to free stay cheap.
                                GC.Collect();
                            }
                        }
                    }
                    // The sleep happens outside the lock, so callers are only blocked while an
                    // optimization pass is running.
                    Thread.Sleep( this._options.IdleTransitionTime );
                }
            } ) {
                Name = "CacheMonitoring",
                Priority = ThreadPriority.Lowest
            };
            this._monitorThread.Start();
            // Cast to object so the Task<object> result converts to the plain Task that
            // Initialization expects.
            return Task.FromResult( (object) null );
        }
        #endregion

        #region private methods
        private void Require( long requiredSize ) {
            // Eviction stops as soon as enough room is free; if the cache empties first, the
            // caller goes ahead anyway.
            long availableSize = this._capacity - this._size;
            if ( availableSize < requiredSize ) {
                DateTime current = DateTime.Now;
                // The sort order is released keys first, then the longest unused, then the
                // largest. OrderByDescending reads the whole sequence before the loop starts, so
                // removing entries from the dictionary during the loop does not break the
                // enumeration.
                foreach ( Cache entry in this._cache.Values.OrderByDescending( this.RemoveStandbyPriority ).ThenByDescending( x => ( current - x.LastUseTime ).TotalMilliseconds ).ThenByDescending( x => x.InternalCache.Size ) ) {
                    if ( availableSize >= requiredSize ) {
                        return;
                    }
                    this.Remove( entry );
                    availableSize = this._capacity - this._size;
                }
            }
        }

        private long Optimize() {
            DateTime current = DateTime.Now;
            // ToArray copies the matches first, because Remove changes the dictionary that is
            // being queried.
            return (
                from x in this._cache.Values
                where (current - x.LastUseTime).TotalMilliseconds >= this._options.ItemTTL || this._releaseKeySet.Contains( x.Key )
                select x
            ).ToArray()
            .Sum( entry => this.Remove( entry ) );
        }

        /// <summary>
        /// Returns the bytes freed so callers can add up how much was reclaimed. Nulling the fields
        /// drops the references even if the wrapper is still held elsewhere.
        /// </summary>
        private long Remove( [NotNull] Cache cache ) {
            long size = cache.InternalCache.Size;
            this._cache.Remove( cache.Key );
            this._size -= size;
            this._releaseKeySet.Remove( cache.Key );
            cache.InternalCache = null;
            cache.Metadata = null;
            return size;
        }

        #region cache object type

        private sealed class Cache {
            public string Key { get; set; }
            public ICache<T> InternalCache { get; set; }
            public int UseCount { get; set; } = 1;
            public DateTime LastUseTime { get; set; } = DateTime.Now;
            public object Metadata { get; set; }
        }
        #endregion
        #endregion

        /// <summary>
        /// Gets the capacity size of the cache service.
        /// </summary>
        public long Capacity {
            get {
                lock ( this._guard ) {
                    return this._capacity;
                }
            }
        }

        /// <summary>
        /// Gets the used memory size.
        /// </summary>
        public long Size {
            get {
                lock ( this._guard ) {
                    return this._size;
                }
            }
        }

        /// <summary>
        /// Gets number of the cached data.
        /// </summary>
        public long Count {
            get {
                lock ( this._guard ) {
                    return this._cache.Count;
                }
            }
        }
        
        /// <summary>
        /// Finds the cached instance that associated with the key.
        /// </summary>
        /// <param name="key">The key to find.</param>
        /// <returns></returns>
        public T Find( string key ) {
            return this.Find<object>( key, out var _ );
        }

        /// <summary>
        /// Finds the cached instance that associated with the key.
        /// </summary>
        /// <param name="key">The key to find.</param>
        /// <param name="metadata">The associated metadata.</param>
        /// <typeparam name="TMetadata">Type of data stored in the metadata.</typeparam>
        /// <returns></returns>
        public T Find<TMetadata>( string key, out TMetadata metadata ) {
            T instance = default( T );
            metadata = default( TMetadata );
            lock ( this._guard ) {
                if ( this._cache.TryGetValue( key, out Cache cache ) ) {
                    this._lastAccessTime = DateTime.Now;
                    cache.UseCount++;
                    cache.LastUseTime = DateTime.Now;
                    instance = cache.InternalCache.Data;
                    if ( cache.Metadata is TMetadata ) {
                        metadata = (TMetadata) cache.Metadata;
                    }
                }
                // A key asked for again comes off the release list even when it is no longer
                // cached.
                this._releaseKeySet.Remove( key );
            }
            return instance;
        }

        /// <summary>
        /// Caches the instance to the associated key.
        /// </summary>
        /// <param name="key">The key to add cache.</param>
        /// <param name="data">An instance of data to cache.</param>
        /// <param name="metadata">An associated metadata.</param>
        public void AddOrUpdate( string key, T data, object metadata = null ) {
            lock ( this._guard ) {
                if ( this._cache.ContainsKey( key ) ) {
                    // An existing key is not replaced; it is only touched as if it had been read,
                    // so the new data and metadata are ignored.
                    this.Find( key );
                    return;
                }

                ICache<T> internalCache = this.CreateCache( data );
                // An item bigger than the whole capacity empties the cache and is not stored.
                if ( this._capacity < internalCache.Size ) {
                    this.Clear();
                    return;
                }

                this._releaseKeySet.Remove( key );
                this._lastAccessTime = DateTime.Now;

                // Room is made before the insert so that _size never goes above _capacity after
                // the add.
                this.Require( internalCache.Size );
                this._cache.Add( key, new Cache { Key = key, InternalCache = internalCache, Metadata = metadata } );
                this._size += internalCache.Size;
            }
        }

        /// <summary>
        /// Sets new capacity size.
        /// </summary>
        /// <param name="sizeInMb">The new capacity size [MB].</param>
        public void SetCapacity( long sizeInMb ) {
            lock ( this._guard ) {
                // Converts megabytes to bytes, so 64 becomes 67,108,864.
                long capacity = sizeInMb * 1024 * 1024;
                if ( this._capacity > capacity ) {
                    // When shrinking, the amount evicted is the difference between the old and new
                    // capacity in bytes, with eviction running before the new limit takes effect.
                    this.Require( this._capacity - capacity );
                }
                this._capacity = capacity;
            }
        }

        /// <summary>
        /// Clears all caches.
        /// </summary>
        public void Clear() {
            lock ( this._guard ) {
                // The release set is left as it is, but stale keys in it do no harm because it is
                // only checked against keys still in the cache.
                this._cache.Clear();
                this._size = 0;
            }
        }

        /// <summary>
        /// Releases cache with specific key.
        /// </summary>
        /// <param name="key">The key to release cache.</param>
        /// <param name="immediate">
        /// <para><see langword="true"/> to release immediately.</para>
        /// <para><see langword="false"/> to release from standby list.</para>
        /// </param>
        public void Release( string key, bool immediate = false ) {
            lock ( this._guard ) {
                if ( this._cache.ContainsKey( key ) ) {
                    if ( immediate ) {
                        this.Remove( this._cache[key] );
                        return;
                    }
                    // Deferred release only marks the key; it is dropped first under capacity
                    // pressure or by the next idle pass, and any Find before that takes it off the
                    // list.
                    this._releaseKeySet.Add( key );
                }
            }
        }

        /// <summary>
        /// Releases cache with specific keys.
        /// </summary>
        /// <param name="keys">The key to release cache.</param>
        /// <param name="immediate">
        /// <para><see langword="true"/> to release immediately.</para>
        /// <para><see langword="false"/> to release from standby list.</para>
        /// </param>
        public void Release( IEnumerable<string> keys, bool immediate = false ) {
            lock ( this._guard ) {
                foreach ( string key in keys ) {
                    if ( this._cache.ContainsKey( key ) ) {
                        if ( immediate ) {
                            this.Remove( this._cache[key] );
                        } else {
                            this._releaseKeySet.Add( key );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the task that awaiting initialization.
        /// </summary>
        public Task Initialization { get; }

        /// <summary>
        /// Shutdowns and releases all resources.
        /// </summary>
        /// <param name="applicationExitCode">Exit code of the application.</param>
        public void Shutdown( int applicationExitCode ) {
            // Thread.Abort is supported on .NET Framework; Join waits until the loop has really
            // ended before the cache is cleared.
            this._monitorThread.Abort();
            this._monitorThread.Join();

            this.Clear();
        }

        private int RemoveStandbyPriority( Cache x ) {
            // Any nonzero value works; it only has to sort released entries ahead of every kept
            // one.
            return this._releaseKeySet.Contains( x.Key ) ? 10000 : 0;
        }
    }
}
