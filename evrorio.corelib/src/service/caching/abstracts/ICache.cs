/*
 * Cache entry contract exposing its size and its cached data of type T.
 */
namespace evrorio.corelib.service.caching.abstracts
{
    public interface ICache<T>
    {
        long Size { get; }

        T Data { get; }
    }
}
