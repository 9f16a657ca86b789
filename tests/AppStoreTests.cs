/*
 * Checks that the app's settings and named layouts round-trip through the SQLite data store. xUnit
 * makes a new instance of the class for each test, so each test gets its own GUID-named folder and
 * store from the constructor. Dispose removes that folder afterwards. The tests store objects,
 * read them back by signature, by id or as a whole table, delete some, and assert that every value
 * survives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using evrorio.configuration;
using evrorio.configuration.settings;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.servicelib.datastore;
using evrorio.workspace.layout;
using Xunit;

namespace evrorio.tests
{
    /// <summary>
    /// The app's own stored types (settings, named layouts) through the real data store.
    /// </summary>
    public sealed class AppStoreTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each instance gets a fresh folder
        /// and runs never share a database.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "evrorio-app-" + Guid.NewGuid().ToString("N"));
        private readonly IDataStoreService _store;

        public AppStoreTests()
        {
            // A constructor cannot await, so the task is waited on with Result before any test
            // uses the store.
            _store = SqliteService.CreateAsync(new DataStoreSettings(_folder)).Result;
        }

        public void Dispose()
        {
            // Directory.Delete throws on a missing folder, so the check keeps Dispose from failing
            // when no folder was made.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public async Task SystemSettingsAreStoredAndLoadedUnderTheirSignature()
        {
            var settings = new SystemSettings
            {
                ExplorerNavigationMode = ExplorerNavigationMode.Move,
                MaxRecentlyItem = 3,
                Language = "en-US",
                IsAnimationEnabled = false,
                IsRestoreLastLayoutAutomatically = false,
                IsGridVisible = false,
            };

            _store.Store(settings);
            var loaded = await _store.LoadAsync<SystemSettings>(SystemSettings.Signature);

            // This pins the name of the file that the settings type is written to inside the store
            // folder.
            Assert.True(File.Exists(Path.Combine(_folder, "config")));
            Assert.Equal(ExplorerNavigationMode.Move, loaded.ExplorerNavigationMode);
            Assert.Equal(3, loaded.MaxRecentlyItem);
            Assert.Equal("en-US", loaded.Language);
            Assert.False(loaded.IsAnimationEnabled);
            Assert.False(loaded.IsRestoreLastLayoutAutomatically);
            Assert.False(loaded.IsGridVisible);
        }

        [Fact]
        public void CloneCopiesEverySystemSettingAndStandsApart()
        {
            // IsGridVisible is left unset here. The later assertion that the clone holds true
            // therefore checks both the default of a new SystemSettings and that Clone carries it
            // over.
            var settings = new SystemSettings { ExplorerNavigationMode = ExplorerNavigationMode.DoNothing, MaxRecentlyItem = 5, Language = "en-US", IsAnimationEnabled = false };

            var clone = settings.Clone();
            // Changing the source after cloning shows that the clone is a separate object and
            // keeps the old value.
            settings.Language = "ja-JP";

            Assert.Equal(ExplorerNavigationMode.DoNothing, clone.ExplorerNavigationMode);
            Assert.Equal(5, clone.MaxRecentlyItem);
            Assert.Equal("en-US", clone.Language);
            Assert.False(clone.IsAnimationEnabled);
            Assert.True(clone.IsGridVisible);
        }

        [Fact]
        public async Task NamedLayoutsAndTheirDataAreListedLoadedAndDeleted()
        {
            var created = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Local);
            // No Id is set, yet the loaded layouts are matched by Id against their names, so the
            // Name serves as the stored key.
            _store.Store(new Layout { Name = "work", CreationTime = created, LastLoadTime = created, LoadCount = 2, Snapshots = new List<byte[]> { new byte[] { 1, 2 } } });
            // This layout has no snapshots. Assert.Empty fails on null, so it must load back with
            // an empty list.
            _store.Store(new Layout { Name = "empty", CreationTime = created, LastLoadTime = created });
            // The layout's data is stored as its own record under the same key, "work", and is
            // loaded and deleted separately.
            _store.Store(new LayoutData { Id = "work", Data = new byte[] { 7, 8, 9 } });

            // The order from FindAllAsync is not asserted, so the result is sorted by name to make
            // the indexes fixed: 0 is "empty" and 1 is "work".
            var layouts = (await _store.FindAllAsync<Layout>()).OrderBy(x => x.Name).ToList();
            Assert.Equal(new[] { "empty", "work" }, layouts.Select(x => x.Id));
            Assert.Empty(layouts[0].Snapshots);
            Assert.Equal(new byte[] { 1, 2 }, layouts[1].Snapshots.Single());
            Assert.Equal(2, layouts[1].LoadCount);
            // DateTime equality compares ticks only, so this checks the stored time and not its
            // Kind.
            Assert.Equal(created, layouts[1].CreationTime);
            Assert.Equal(new byte[] { 7, 8, 9 }, _store.Load<LayoutData>("work").Data);

            // The layout is deleted through its instance and its data through the key. The
            // synchronous FindAll and Load then confirm that only "empty" is left and that the
            // data loads as null.
            _store.Delete(layouts[1]);
            _store.Delete<LayoutData>("work");
            Assert.Equal(new[] { "empty" }, _store.FindAll<Layout>().Select(x => x.Name));
            Assert.Null(_store.Load<LayoutData>("work"));
        }
    }
}
