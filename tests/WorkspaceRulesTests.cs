/*
 * Tests of workspace rules: natural name ordering, DocumentId parsing, listing a folder's
 * subfolders, cleanup of unexpanded file archives, and the message sent when expanding a file
 * archive. The last test swaps in a stub ".zip" plug-in through ServiceManager and a
 * dispatcher-based synchronization context. It then pumps a dispatcher frame until the items
 * message arrives or a timer ends it, and restores the previous registration and context
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using evrorio.baselib;
using evrorio.corelib.service;
using evrorio.corelib.service.plugin.abstracts;
using evrorio.FileManager;
using evrorio.pluginlib;
using evrorio.pluginlib.abstracts;
using evrorio.workspace;
using evrorio.workspace.archive;
using Xunit;

namespace evrorio.tests
{
    public sealed class WorkspaceRulesTests
    {
        [Fact]
        public void NamesSortInNaturalOrder()
        {
            var names = new[] { "a10", "B", "a2", "a", "file 100", "A1", "file 3" };

            Array.Sort(names, new NaturalStringComparer());

            // The expected order shows that case does not split names ("a" before "A1" before "B")
            // and that digit runs compare by value (2 before 10, 3 before 100).
            Assert.Equal(new[] { "a", "A1", "a2", "a10", "B", "file 3", "file 100" }, names);
        }

        [Fact]
        public void ADocumentIdGivesBackTheItemItWasMadeFor()
        {
            var id = new DocumentId(@"C:\pictures\b.bmp");

            // The item path comes back from the id's string form.
            Assert.True(DocumentId.TryParseItem(id.ToString(), out var item));
            Assert.Equal(@"C:\pictures\b.bmp", item);
            // Two ids made from the same path are still not equal.
            Assert.NotEqual(id, new DocumentId(@"C:\pictures\b.bmp"));
            Assert.False(DocumentId.TryParseItem("Explorer.Name", out item));
            Assert.Null(item);
        }

        [Fact]
        public async Task AFolderListsItsSubfolders()
        {
            var folder = Path.Combine(Path.GetTempPath(), "evrorio-browse-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "a2"));
            Directory.CreateDirectory(Path.Combine(folder, "a10"));
            File.WriteAllText(Path.Combine(folder, "note.txt"), "no plug-in opens this");
            try
            {
                var archive = new ArchiveViewModel(ArchiveType.Folder, new Archive(folder, DateTime.Now, DateTime.Now, null, false));

                var subarchives = await ArchiveHelper.EnumerateSubarchivesAsync(archive, CancellationToken.None, new Progress<GetSubarchivesProgressInfo>());

                // The names are sorted before comparing, so the order of listing does not matter.
                // "note.txt" is absent, since only folders are expected.
                Assert.Equal(new[] { "a10", "a2" }, subarchives.Select(x => x.Model.Name).OrderBy(x => x));
                Assert.All(subarchives, x => Assert.Equal(ArchiveType.Folder, x.Type));
                Assert.All(subarchives, x => Assert.Same(archive, x.Parent));
                Assert.Equal(Path.Combine(folder, "a2"), subarchives.Single(x => x.Model.Name == "a2").Model.MakeLocation());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CleaningUpAnUnexpandedArchiveFileLeavesTheOthersTheirExpander()
        {
            var cleaned = new ArchiveViewModel(ArchiveType.File, new Archive("a.zip", DateTime.Now, DateTime.Now, null, false));
            var other = new ArchiveViewModel(ArchiveType.File, new Archive("b.zip", DateTime.Now, DateTime.Now, null, false));
            // An unexpanded file archive starts with exactly one subarchive entry.
            Assert.Single(cleaned.Subarchives);

            cleaned.Cleanup();

            // Cleaning up one archive must leave the other with its single entry.
            Assert.Single(other.Subarchives);
        }

        /// <summary>
        /// An archive plug-in for ".zip" that lists two pictures, a little later.
        /// </summary>
        private sealed class ZipPlugins : IPluginService, IArchiveExtractPlugin
        {
            public Task Initialization => Task.FromResult(0);
            public string[] SupportSuffixes => new[] { ".zip" };
            public void Shutdown(int applicationExitCode) { }
            public void Initialize(IPluginHost host) { }
            public void Uninitialize() { }
            /// <summary>
            /// Only the ".zip" suffix finds this stub; every other suffix gets null, and no picture
            /// decoder is offered.
            /// </summary>
            public IArchiveExtractPlugin FindArchiveExtractPlugin(string suffix, bool preferBuiltin = true) => suffix == ".zip" ? this : null;
            public IPictureDecodePlugin FindPictureDecodePlugin(string suffix, bool preferBuiltin = true) => null;
            public IEnumerable<string> GetPluginSupportSuffixes<TPlugin>() where TPlugin : IFilePlugin => SupportSuffixes;

            public Task<ReadOnlyCollection<Archive>> GetSubarchivesAsync(Archive archive, CancellationToken token, IProgress<GetSubarchivesProgressInfo> progress)
                => Task.FromResult(new ReadOnlyCollection<Archive>(new Archive[0]));

            public async Task<ReadOnlyCollection<ArchiveItem>> GetItemsAsync(Archive archive, CancellationToken token, IProgress<GetItemsProgressInfo> progress)
            {
                // The delay makes the items arrive after IsExpanded has returned, so the test must
                // wait for the message. The items are listed b before a to show that their order
                // is kept.
                await Task.Delay(50);
                return new ReadOnlyCollection<ArchiveItem>(new[] { "b.bmp", "a.bmp" }.Select(x => new ArchiveItem(archive, x, 1, DateTime.Now, DateTime.Now, false)).ToList());
            }

            /// <summary>
            /// The test only lists items, so loading their data is not supported.
            /// </summary>
            public Task<byte[]> LoadItemDataAsync(ArchiveItem item, CancellationToken token) => throw new NotSupportedException();
        }

        /// <summary>
        /// Continues awaits on this thread's dispatcher, as WPF's own context does on the UI thread
        /// (Mono has neither that context nor the dispatcher's BeginInvoke without a priority).
        /// </summary>
        private sealed class UiContext : SynchronizationContext
        {
            private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

            /// <summary>
            /// Each posted continuation is queued on the dispatcher of the thread that created this
            /// context, which is the one pumping the frame below.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => _dispatcher.BeginInvoke(DispatcherPriority.Normal, d, state);
        }

        [Fact]
        public void ExpandingAnArchiveFileTellsTheItemListOnceItsPicturesHaveLoaded()
        {
            var context = SynchronizationContext.Current;
            ServiceManager.Register<IPluginService>(new ZipPlugins());
            // This context is installed before the archive is made and expanded, so awaits
            // continue on this thread while PushFrame runs.
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            // DispatcherHelper is reset and bound again to this thread's dispatcher.
            DispatcherHelper.Reset();
            DispatcherHelper.Initialize();
            var archive = new ArchiveViewModel(ArchiveType.File, new Archive("p.zip", DateTime.Now, DateTime.Now, null, false));
            string[] seen = null;
            var frame = new DispatcherFrame();
            var recipient = new object();
            // The final true keeps the handler alive while registered. The handler records the
            // item names and ends the frame.
            Messenger.Default.Register<ArchiveMessages.FileArchiveChildrenUpdated>(recipient, message =>
            {
                seen = message.Content.Items.Select(x => x.Name).ToArray();
                frame.Continue = false;
            }, true);
            // The timer ends the frame after 10 seconds if no message comes, leaving seen null so
            // the assertion fails instead of hanging.
            var timeout = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
            timeout.Tick += (sender, e) => frame.Continue = false;
            try
            {
                Assert.Empty(archive.Items);
                timeout.Start();
                archive.IsExpanded = true;
                // The dispatcher loop runs here until frame.Continue is set to false.
                Dispatcher.PushFrame(frame);

                Assert.Equal(new[] { "b.bmp", "a.bmp" }, seen);
            }
            finally
            {
                timeout.Stop();
                Messenger.Default.Unregister(recipient);
                // Registering null removes the stub, because the registry is global across tests.
                ServiceManager.Register<IPluginService>(null);
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
