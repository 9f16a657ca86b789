/*
 * Stores blobs in SQLite files, one file and table per blob type as named by its
 * DataStoreAttribute, with each row keyed by the blob's Id and holding the blob's
 * protobuf-serialized memento as its data. CreateAsync is the entry point: it builds the instance
 * and awaits initialization, which sets the settings and logger that every later call reads. Each
 * operation goes through Connection, which opens a fresh connection, ensures the table exists and
 * runs the operation's delegate. Loading reverses Store: the stored bytes are deserialized into
 * the memento type and passed to the blob's constructor.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using evrorio.annotations;
using evrorio.baselib.abstracts;
using evrorio.corelib.service;
using evrorio.corelib.service.abstracts;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.logging.abstracts;

namespace evrorio.servicelib.datastore
{
    public sealed class SqliteService :
        IService,
        IDataStoreService
    {
        [NotNull]
        private readonly Task _initialization;
	
        private DataStoreSettings _settings;

        private ILogger _logger;

        /// <summary>
        /// Awaiting the initialization task before returning ensures _settings is set; Connection
        /// reads _settings.FilePath and would hit a null reference if called before
        /// InitializeAsync's delegate ran.
        /// </summary>
        public static async Task<IDataStoreService> CreateAsync([NotNull]DataStoreSettings settings)
	    {
	        var instance = new SqliteService(settings);
	        await instance._initialization;
	        return instance;
	    }
		
		private SqliteService([NotNull]DataStoreSettings settings)
		{
		    _initialization = InitializeAsync(settings);		    
		}

		private Task InitializeAsync([NotNull]DataStoreSettings settings)
		{
		    // The assignments run on a thread-pool thread, so both fields stay null until the task
		    // completes. The logger is treated as optional: every logging call uses the
		    // null-conditional operator.
		    return Task.Run(delegate
		    {
		        _settings = settings;
                _logger = ServiceManager.GetInstance<ILoggerService>();
                _logger?.LogInformation(string.Format("{0} Start.", GetType().Name));
            });
		}

        #region IService
		
		Task IService.Initialization { get { return _initialization; } }

        void IService.Shutdown(int applicationExitCode)
        {
            _logger?.LogInformation(string.Format("{0} Shutdown.", GetType().Name));
        }
		
		#endregion

        private void Connection<TBlob>([NotNull]Action<SQLiteConnection, string> action)
            where TBlob: IBlob
        {
            // FilePath is treated as a directory; the database file named by DataSource is created
            // inside it on first open.
            if (!Directory.Exists(_settings.FilePath))
            {
                Directory.CreateDirectory(_settings.FilePath);
            }

            var dataStoreAttribute = DataStoreServiceHelper.GetDataStoreAttribute<TBlob>();

            var filename = Path.Combine(_settings.FilePath, dataStoreAttribute.DataSource);
            using (var connection = new SQLiteConnection("Data Source=" + filename))
            {
                connection.Open();

                // Any failure in table creation or the action is logged, and callers see an
                // empty list, a default value, or nothing stored, rather than an exception.
                try
                {
                    using (var command = connection.CreateCommand())
                    {
                        // Runs on every operation so the table exists before the first query.
                        // Because id is both UNIQUE and the primary key, each blob Id has at most
                        // one row.
                        command.CommandText = string.Format("CREATE TABLE IF NOT EXISTS {0} (", dataStoreAttribute.Table) +
                                              "id TEXT NOT NULL UNIQUE,data BLOB NOT NULL,PRIMARY KEY(id))";
                        command.ExecuteNonQuery();
                    }

                    action(connection, dataStoreAttribute.Table);
                }
                catch (Exception e)
                {
                    _logger?.LogError(e.Message);
                }
            }
        }

        /// <summary>
        /// Consumes one row per call: it returns false when the reader is exhausted, otherwise it
        /// copies column 0 in 1024-byte chunks and rebuilds the blob. For a 2500-byte value,
        /// GetBytes returns 1024, 1024, 452 and then 0, which ends the loop with pos at 2500.
        /// </summary>
        private bool TryLoad<TBlob>([NotNull]SQLiteDataReader reader, out TBlob result)
            where TBlob : IBlob
        {
            result = default(TBlob);
            var buffer = new byte[1024];
            if (reader.Read())
            {
                using (var bufferStream = new MemoryStream())
                {
                    long readCount = 0;
                    long pos = 0;
                    while ((readCount = reader.GetBytes(0, pos, buffer, 0, buffer.Length)) > 0)
                    {
                        bufferStream.Write(buffer, 0, (int)readCount);
                        pos += readCount;
                    }

                    // Rewinding makes deserialization start at the first byte rather than at the
                    // end that was just written.
                    bufferStream.Position = 0;
                    // The target type comes from the memento naming lookup, and the resulting
                    // memento is handed to the blob type's constructor.
                    var memento = (IMemento)Serializer.NonGeneric.Deserialize(DataStoreServiceHelper.GetMementoType(typeof(TBlob)), bufferStream);
                    result = DataStoreServiceHelper.Instantiate<TBlob>(memento);
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        #region IDataStoreService

        IEnumerable<TBlob> IDataStoreService.FindAll<TBlob>()
        {
            // The delegate captures this list, so rows read before any failure remain in the
            // returned list.
            var result = new List<TBlob>();

            Connection<TBlob>(delegate(SQLiteConnection connection, string table)
            {
                using (var select = connection.CreateCommand())
                {
                    select.CommandText = string.Format("SELECT data FROM {0}", table);
                    using (var reader = select.ExecuteReader())
                    {
                        TBlob data;
                        while(TryLoad(reader, out data))
                        {
                            result.Add(data);
                        }
                    }
                }
            });

            return result;
        }

        TBlob IDataStoreService.Load<TBlob>(string id)
        {
            // Stays default when no row matches or when Connection logs and swallows an error.
            var data = default(TBlob);

            Connection<TBlob>(delegate(SQLiteConnection connection, string table)
            {
                using (var select = connection.CreateCommand())
                {
                    select.Parameters.Add("@id", DbType.String).Value = id;
                    select.CommandText = string.Format("SELECT data FROM {0} WHERE id=@id", table);
                    using (var reader = select.ExecuteReader())
                    {
                        TryLoad(reader, out data);
                    }
                }
            });

            return data;
        }

        void IDataStoreService.Store<TBlob>(TBlob blob)
        {            
            Connection<TBlob>(delegate (SQLiteConnection connection, string table)
            {
                using (var command = connection.CreateCommand())
                {
                    var exists = false;
                    // The same command serves both the lookup and the write, so @id is bound once
                    // and stays in place; @data is added only for the write.
                    command.Parameters.Add("@id", DbType.String).Value = blob.Id;
                    command.CommandText = string.Format("SELECT id FROM {0} WHERE id=@id", table);
                    using (var reader = command.ExecuteReader())
                    {
                        exists = reader.Read();
                    }

                    if (exists)
                    {
                        command.CommandText = string.Format("UPDATE {0} SET data=@data WHERE id=@id", table);
                    }
                    else
                    {
                        command.CommandText = string.Format("INSERT OR REPLACE INTO {0} (id,data) VALUES (@id,@data)", table);
                    }

                    using (var bufferStream = new MemoryStream())
                    {
                        Serializer.NonGeneric.Serialize(bufferStream, blob.CreateMemento());
                        bufferStream.Position = 0;

                        // ToArray copies the whole stream regardless of Position, and the declared
                        // parameter size matches that byte count.
                        command.Parameters.Add("@data", DbType.Binary, (int)bufferStream.Length).Value = bufferStream.ToArray();
                        command.ExecuteNonQuery();
                    }
                }
            });
        }

        void IDataStoreService.Delete<TBlob>(TBlob blob)
        {
            ((IDataStoreService)this).Delete<TBlob>(blob.Id);
        }

        void IDataStoreService.Delete<TBlob>(string id)
        {
            Connection<TBlob>(delegate(SQLiteConnection connection, string table)
            {
                using (var command = connection.CreateCommand())
                {
                    command.Parameters.Add("@id", DbType.String).Value = id;
                    command.CommandText = string.Format("DELETE FROM {0} WHERE id=@id", table);
                    command.ExecuteNonQuery();
                }
            });
        }

        Task<IEnumerable<TBlob>> IDataStoreService.FindAllAsync<TBlob>()
        {
            // FindAll and Load run synchronously on the caller's thread, and their results are
            // wrapped in an already completed task. The store and delete variants below instead
            // run on the thread pool.
            return Task.FromResult(((IDataStoreService) this).FindAll<TBlob>());
        }

        Task<TBlob> IDataStoreService.LoadAsync<TBlob>(string id)
        {
            return Task.FromResult(((IDataStoreService)this).Load<TBlob>(id));
        }

        Task IDataStoreService.StoreAsync<TBlob>(TBlob blob)
        {
            return Task.Run(delegate {  ((IDataStoreService)this).Store(blob); });
        }

        Task IDataStoreService.DeleteAsync<TBlob>(TBlob blob)
        {
            return Task.Run(delegate { ((IDataStoreService)this).Delete(blob); });
        }

        Task IDataStoreService.DeleteAsync<TBlob>(string id)
        {
            return Task.Run(delegate { ((IDataStoreService)this).Delete<TBlob>(id); });
        }
        #endregion
    }
}
