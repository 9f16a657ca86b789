using System.Collections.Generic;
using evrorio.annotations;
using evrorio.corelib.service.abstracts;

namespace evrorio.corelib.service.caching.abstracts
{
    /// <summary>
    /// Provides caching service.
    /// </summary>
    public interface ICacheService : IService
    {
        /// <summary>
        /// Gets the maximum size in KB of the cache.
        /// </summary>
        long Capacity { get; }

        /// <summary>
        /// Gets the size in KB of this layer in memory.
        /// </summary>
        long Size { get; }

        /// <summary>
        /// Gets the number of items in memory.
        /// </summary>
        long Count { get; }
    }

    /// <summary>
    /// Provides caching service of type <typeparamref name="T"/>.
    /// </summary>
    public interface ICacheService<T> : ICacheService
    {
        /// <summary>
        /// Find resource by key, could cache hit on missing.
        /// </summary>
        /// <param name="key">The key to lookup for.</param>
        /// <returns>The resource is found or null if missing.</returns>
        [CanBeNull]
        T Find([NotNull] string key);

        /// <summary>
        /// Find resource and its metadata by key, could cache hit on missing.
        /// </summary>
        /// <param name="key">The key to lookup for.</param>
        /// <param name="metadata">The metadata of the resource.</param>
        /// <returns>The resource or defult value if missing.</returns>
        [CanBeNull]
        T Find<TMetadata>([NotNull] string key, out TMetadata metadata);

        /// <summary>
        /// Add or update a resource by key with optional metadata.
        /// </summary>
        /// <param name="key">The key to be found by.</param>
        /// <param name="data">The resource data.</param>
        /// <param name="metadata">The resource metadata.</param>
        void AddOrUpdate([NotNull] string key, [NotNull] T data, [CanBeNull]object metadata = null);

        /// <summary>
        /// Set the cache capacity in MB.
        /// </summary>
        void SetCapacity(long sizeInMb);

        /// <summary>
        /// Clear all cache entries.
        /// </summary>
        void Clear();

        /// <summary>
        /// Release cache entry by key.
        /// </summary>
        /// <param name="key">The resource key to release by.</param>
        /// <param name="immediate">Whether the cache should released immediately.</param>
        void Release([NotNull] string key, bool immediate = false);

        /// <summary>
        /// Release resources by keys.
        /// </summary>
        /// <param name="keys">The resource keys to release by.</param>
        /// <param name="immediate">Whether the cache should released immediately.</param>
        void Release([NotNull] IEnumerable<string> keys, bool immediate = false);

    }
}
