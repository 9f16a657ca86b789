using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using evrorio.baselib;
using evrorio.FileManager;
using evrorio.pluginlib;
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

            Assert.Equal(new[] { "a", "A1", "a2", "a10", "B", "file 3", "file 100" }, names);
        }

        [Fact]
        public void ADocumentIdGivesBackTheItemItWasMadeFor()
        {
            var id = new DocumentId(@"C:\pictures\b.bmp");

            Assert.True(DocumentId.TryParseItem(id.ToString(), out var item));
            Assert.Equal(@"C:\pictures\b.bmp", item);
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
    }
}
