/*
 * Declares a typed store contract for blobs: find all of one type, load or delete by id, and store
 * or delete an instance. Each operation comes in a synchronous and a Task-returning form.
 * Annotations forbid null arguments and null collection results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using evrorio.annotations;
using evrorio.corelib.service.abstracts;

namespace evrorio.corelib.service.datastore.abstracts
{
  public interface IDataStoreService : IService
  {
    [NotNull]
    IEnumerable<TBlob> FindAll<TBlob>() where TBlob : IBlob;

    /// <summary>
    /// The result is annotated as possibly null, so callers must check it.
    /// </summary>
    [CanBeNull]
    TBlob Load<TBlob>([NotNull] string id) where TBlob : IBlob;

    void Store<TBlob>([NotNull] TBlob blob) where TBlob : IBlob;

    void Delete<TBlob>([NotNull] TBlob blob) where TBlob : IBlob;

    void Delete<TBlob>([NotNull] string id) where TBlob : IBlob;

    [NotNull]
    Task<IEnumerable<TBlob>> FindAllAsync<TBlob>() where TBlob : IBlob;

    [CanBeNull]
    Task<TBlob> LoadAsync<TBlob>([NotNull] string id) where TBlob : IBlob;

    Task StoreAsync<TBlob>([NotNull] TBlob blob) where TBlob : IBlob;

    Task DeleteAsync<TBlob>([NotNull] TBlob blob) where TBlob : IBlob;

    Task DeleteAsync<TBlob>([NotNull] string id) where TBlob : IBlob;
  }
}
