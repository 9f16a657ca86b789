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
            File.WriteAllText(Path.Combine(_folder, "ja-JP.txt"), "Explorer.Name\tエクスプローラー\tフォルダを表示\n\nItemList.Name\tアイテム\n");
            File.WriteAllText(Path.Combine(_folder, "en-US.txt"), "Explorer.Name\tExplorer\tShows folders\n");
        }

        public void Dispose()
        {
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
            Assert.Equal(new[] { "en-US", "ja-JP" }, manager.GetCultures().Select(x => x.Name).OrderBy(x => x));
        }

        [Fact]
        public async Task MissingIdsAndCulturesGiveNull()
        {
            var manager = await LocalizationManager.CreateAsync(_folder);

            Assert.Null(manager.FindString("Nothing.Name", "ja-JP"));
            Assert.Null(manager.FindString("ItemList.Name", "en-US"));
            Assert.Null(manager.FindString("Explorer.Name", "fr-FR"));
        }
    }
}
