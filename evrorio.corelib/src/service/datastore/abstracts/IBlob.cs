/*
 * Stored object contract: an identifier and creation of an IMemento.
 */
namespace evrorio.corelib.service.datastore.abstracts
{
    public interface IBlob
    {
        string Id { get; }

        IMemento CreateMemento();
    }
}
