using System.Threading.Tasks;
using evrorio.servicelib.caching.abstracts;

namespace evrorio.servicelib.caching {
    /// <summary>
    /// Represents a cache service for memory buffer.
    /// </summary>
    public sealed class MemoryCacheService : CacheServiceBase<byte[]> {
        /// <summary>
        /// Asyncronously creates a new instance of the <see cref="MemoryCacheService"/> class.
        /// </summary>
        /// <param name="capacityInMb">The cache capacity size [MB].</param>
        /// <returns></returns>
        public static async Task<MemoryCacheService> CreateAsync( long capacityInMb ) {
            // Awaiting Initialization makes sure the dictionaries, the capacity and the monitor
            // thread exist before the instance is handed out.
            var instance = new MemoryCacheService( capacityInMb );
            await instance.Initialization;
            return instance;
        }

        /// <summary>
        /// Initialize new instance of the <see cref="MemoryCacheService"/> class.
        /// </summary>
        /// <param name="capacityInMb">The cache capacity size [MB].</param>
        private MemoryCacheService( long capacityInMb ) : 
            base( capacityInMb ) { }

        /// <summary>
        /// Creates the instance of the <see cref="corelib.service.caching.abstracts.ICache{T}"/>.
        /// </summary>
        /// <param name="instance">The instance of the target object.</param>
        /// <returns></returns>
        protected override corelib.service.caching.abstracts.ICache<byte[]> CreateCache( byte[] instance ) {
            // The buffer length in bytes is the charged size, so an empty array costs nothing
            // against the capacity.
            return new Cache { Size = instance.Length, Data = instance };
        }

        /// <summary>
        /// Pairs the buffer with its size so the base class can do its capacity accounting without
        /// knowing the element type.
        /// </summary>
        private sealed class Cache : corelib.service.caching.abstracts.ICache<byte[]> {
            public long Size { get; set; }
            public byte[] Data { get; set; }
        }
    }
}
