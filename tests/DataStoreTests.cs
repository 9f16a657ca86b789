/*
 * Defines a minimal stored type, Note, and checks the SQLite data store's store, load, find-all,
 * update and delete paths. It also checks how the store handles a row whose data cannot be read.
 * Note becomes a protobuf-net NoteMemento through CreateMemento, and it can be built again from
 * one through its second constructor. Each test creates its own store in a GUID-named folder,
 * which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Data.SQLite;
using System.Threading.Tasks;
using evrorio.corelib.service;
using evrorio.corelib.service.abstracts;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.logging.abstracts;
using evrorio.servicelib.logging;
using evrorio.corelib.service.datastore.attributes;
using evrorio.servicelib.datastore;
using ProtoBuf;
using Xunit;

namespace evrorio.tests
{
    /// <summary>
    /// The first argument names the database file in the store folder and the second names the
    /// table. The file check and the raw SQL below rely on both.
    /// </summary>
    [DataStore("test", "notes")]
    public sealed class Note : IBlob
    {
        public Note(string id, string text)
        {
            Id = id;
            Text = text;
        }

        public Note(NoteMemento memento) : this(memento.Id, memento.Text)
        {
        }

        public string Id { get; }

        public string Text { get; }

        public IMemento CreateMemento() => new NoteMemento { Id = Id, Text = Text };
    }

    [ProtoContract]
    public sealed class NoteMemento : IMemento
    {
        /// <summary>
        /// These numbers are the field tags in the stored bytes. Changing them leaves rows that
        /// were already stored unreadable.
        /// </summary>
        [ProtoMember(1)]
        public string Id { get; set; }

        [ProtoMember(2)]
        public string Text { get; set; }
    }

    public sealed class DataStoreTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "evrorio-store-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public async Task StoredBlobsComeBackThroughTheirMementos()
        {
            var store = await SqliteService.CreateAsync(new DataStoreSettings(_folder));

            store.Store(new Note("a", "first"));
            await store.StoreAsync(new Note("b", "second"));

            Assert.True(File.Exists(Path.Combine(_folder, "test")));
            Assert.Equal("first", store.Load<Note>("a").Text);
            Assert.Equal("second", (await store.LoadAsync<Note>("b")).Text);
            // The order of FindAll is not asserted, so the ids are sorted before they are
            // compared.
            Assert.Equal(new[] { "a", "b" }, store.FindAll<Note>().Select(x => x.Id).OrderBy(x => x));
            Assert.Equal(2, (await store.FindAllAsync<Note>()).Count());
        }

        [Fact]
        public async Task StoringAnExistingIdUpdatesItAndUnknownIdsLoadNull()
        {
            var store = await SqliteService.CreateAsync(new DataStoreSettings(_folder));

            store.Store(new Note("a", "old"));
            // Storing under an existing id replaces the row. Only one Note remains, and it holds
            // the newer text.
            store.Store(new Note("a", "new"));

            Assert.Equal("new", store.Load<Note>("a").Text);
            Assert.Single(store.FindAll<Note>());
            Assert.Null(store.Load<Note>("missing"));
        }

        [Fact]
        public async Task DeleteRemovesByInstanceOrById()
        {
            var store = await SqliteService.CreateAsync(new DataStoreSettings(_folder));
            store.Store(new Note("a", "1"));
            store.Store(new Note("b", "2"));
            store.Store(new Note("c", "3"));

            // A new instance with the same id deletes the stored row, so deleting by instance goes
            // by Id. Deleting an unknown id does not throw.
            store.Delete(new Note("a", "1"));
            await store.DeleteAsync<Note>("b");
            store.Delete<Note>("missing");

            Assert.Equal(new[] { "c" }, store.FindAll<Note>().Select(x => x.Id));
        }

        [Fact]
        public async Task AnUnreadableRowLoadsNullAndIsLogged()
        {
            var log = _folder + ".log";
            var logger = await LoggerService.CreateAsync(new LogSettings(true, log, true, false));
            // The logger is registered with the static ServiceManager so that the store's error
            // reaches this log file. The finally block clears the registration again so that other
            // tests do not write to it.
            ServiceManager.Register<ILoggerService>(logger);
            try
            {
                var store = await SqliteService.CreateAsync(new DataStoreSettings(_folder));
                store.Store(new Note("a", "1"));
                // The database file is opened directly, and the data column of every row in the
                // notes table is overwritten with bytes that do not load as a NoteMemento.
                using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_folder, "test")))
                using (var command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = "UPDATE notes SET data=x'ffffffff'";
                    command.ExecuteNonQuery();
                }

                // Load returns null for the unreadable row instead of throwing.
                Assert.Null(store.Load<Note>("a"));
                ((IService)logger).Shutdown(0);
                Assert.Contains("###Error###", File.ReadAllText(log));
            }
            finally
            {
                ServiceManager.Register<ILoggerService>(null);
                File.Delete(log);
            }
        }
    }
}
