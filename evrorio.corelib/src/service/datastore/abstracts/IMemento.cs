/*
 * Declares a contract for an object that exposes a read-only string identifier.
 */
namespace evrorio.corelib.service.datastore.abstracts
{
  public interface IMemento
  {
    string Id { get; }
  }
}
