/*
 * Checks LocalizationManager, which loads one text file per culture from a folder and finds a text
 * by id and culture. The constructor writes two small files. Each line holds an id, a text and an
 * optional tooltip, separated by tabs. One test instead reads the texts copied next to the tests
 * and requires every listed id to have a text and tooltip that are not blank in Japanese.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using evrorio.corelib.localization;
using Xunit;

namespace evrorio.tests
{
    public sealed class LocalizationTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "evrorio-texts-" + Guid.NewGuid().ToString("N"));

        public LocalizationTests()
        {
            Directory.CreateDirectory(_folder);
            // The blank line between entries must be skipped, since the entry after it is still
            // found. The ItemList line has no tooltip field, so its ToolTip comes back as an empty
            // string.
            File.WriteAllText(Path.Combine(_folder, "ja-JP.txt"), "Explorer.Name\tエクスプローラー\tフォルダを表示\n\nItemList.Name\tアイテム\n");
            File.WriteAllText(Path.Combine(_folder, "en-US.txt"), "Explorer.Name\tExplorer\tShows folders\n");
        }

        public void Dispose()
        {
            // There is no existence check because the constructor always creates the folder.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task TextsAreFoundByIdAndCulture()
        {
            var manager = await LocalizationManager.CreateAsync(_folder);

            var text = manager.FindString("Explorer.Name", "ja-JP");
            Assert.Equal("エクスプローラー", text.Text);
            Assert.Equal("フォルダを表示", text.ToolTip);
            Assert.Equal("Explorer", manager.FindString("Explorer.Name", "en-US").Text);
            Assert.Equal(string.Empty, manager.FindString("ItemList.Name", "ja-JP").ToolTip);
            // The culture names come from the file names, and they are sorted because their order
            // is not asserted.
            Assert.Equal(new[] { "en-US", "ja-JP" }, manager.GetCultures().Select(x => x.Name).OrderBy(x => x));
        }

        [Fact]
        public async Task TheShippedJapaneseTextsHoldEveryIdTheProgramLooksUp()
        {
            // The build copies the texts next to the exe, and from there next to the tests.
            var manager = await LocalizationManager.CreateAsync(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "localizations"));
            // The list includes the validation message ids that the bookmark and layout dialogs
            // use as error messages.
            var ids = new[]
            {
                "AppConfig.TabItems.System", "AppConfig.TabItems.Picture",
                "Explorer.Name", "ArchiveList.Name", "ItemList.Name", "Bookmark.Name", "CacheMonitor.Name",
                "Explorer.Command.OpenAsExplorer", "Workspace.OpenFileDialog",
                "ArchiveList.Group.Drive", "ArchiveList.Group.Folder", "ArchiveList.Group.File",
                "DialogMessage.ItemNotFound", "DialogMessage.SaveSucceeded", "DialogMessage.SaveFailed",
                "DialogMessage.LoadCompleted", "DialogMessage.ArchiveMoveFailed", "DialogMessage.ArchiveDeleteFailed",
                "DialogMessage.CanNotMoveToBack", "DialogMessage.CanNotMoveToNext",
                "Bookmark.Validation.Name.Length", "Bookmark.Validation.Name.InvalidChar",
                "Bookmark.Validation.Name.AlreadyExists", "BookmarkNewDialog.Validation.SelectedFolder.Required",
                "NewLayoutDialog.Validation.InvalidNameLength",
            };

            foreach (var id in ids)
            {
                var text = manager.FindString(id, "ja-JP");
                // The id is passed as the assertion message, so a failure names the id that is
                // missing.
                Assert.True(text != null, id);
                Assert.False(string.IsNullOrWhiteSpace(text.Text), id);
                Assert.False(string.IsNullOrWhiteSpace(text.ToolTip), id);
            }
        }

        [Fact]
        public async Task MissingIdsAndCulturesGiveNull()
        {
            var manager = await LocalizationManager.CreateAsync(_folder);

            Assert.Null(manager.FindString("Nothing.Name", "ja-JP"));
            // ItemList.Name exists only in the Japanese file, so asking for it in en-US gives null
            // rather than falling back to another culture. An unknown culture also gives null.
            Assert.Null(manager.FindString("ItemList.Name", "en-US"));
            Assert.Null(manager.FindString("Explorer.Name", "fr-FR"));
        }
    }
}
