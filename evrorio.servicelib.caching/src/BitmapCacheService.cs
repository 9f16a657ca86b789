using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using evrorio.baselib;
using evrorio.servicelib.caching.abstracts;

namespace evrorio.servicelib.caching {
    /// <summary>
    /// Represents a cache service for bitmap source.
    /// </summary>
    public sealed class BitmapCacheService : CacheServiceBase<BitmapSource> {
        /// <summary>
        /// Asyncronously creates a new instance of the <see cref="BitmapCacheService"/> class.
        /// </summary>
        /// <param name="capacityInMb">The cache capacity size [MB].</param>
        /// <returns></returns>
        public static async Task<corelib.service.caching.abstracts.ICacheService<BitmapSource>> CreateAsync( long capacityInMb ) {
            // The constructor already starts the idle monitor thread; awaiting Initialization
            // keeps callers from using the cache before the base setup has finished.
            var instance = new BitmapCacheService( capacityInMb );
            await instance.Initialization;
            return instance;
        }

        /// <summary>
        /// Initialize new instance of the <see cref="BitmapCacheService"/> class.
        /// </summary>
        /// <param name="capacityInMb">The cache capacity size [MB].</param>
        private BitmapCacheService( long capacityInMb ) :
            base( capacityInMb ) { }

        /// <summary>
        /// Creates the instance of the <see cref="corelib.service.caching.abstracts.ICache{T}"/>.
        /// </summary>
        /// <param name="instance">The instance of the target object.</param>
        /// <returns></returns>
        protected override corelib.service.caching.abstracts.ICache<BitmapSource> CreateCache( BitmapSource instance ) {
            // Size is the raw pixel buffer, stride times height, so a 100 by 50 image at 4 bytes
            // per pixel counts as 400 * 50 = 20,000 bytes against the capacity.
            return new Cache { Size = PictureInfo.CalculateStride( instance.PixelWidth, instance.Format ) * instance.PixelHeight, Data = instance };
        }

        /// <summary>
        /// Holds the bitmap together with its computed size so the base class can charge the size
        /// against the capacity without knowing the bitmap type.
        /// </summary>
        private sealed class Cache : corelib.service.caching.abstracts.ICache<BitmapSource> {
            public long Size { get; set; }
            public BitmapSource Data { get; set; }
        }
    }
}
