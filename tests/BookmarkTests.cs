/*
 * Exercises the bookmark folder tree and BookmarkHelper's rules without a screen. It covers
 * default and given folder names, parsing and normalizing tag text, building search predicates,
 * searching a tree asynchronously, moving folders, refusing moves into a folder's own subtree, and
 * validating names. Each test builds its own tree from a root BookmarkFolderViewModel, and
 * NewFolder attaches the children, so Parent and Nodes are set by the code under test.
 * MakeSearchFilter takes the text and three flags. Going by the tests, these mean pattern
 * matching, looking in tags, and case sensitivity.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using evrorio.corelib.dragdrop.abstracts;
using evrorio.workspace.bookmark;
using evrorio.workspace.bookmark.abstracts;
using evrorio.workspace.bookmark.annotations;
using Xunit;

namespace evrorio.tests
{
    /// <summary>
    /// Bookmarks below the screen, as far as Mono loads them: folders and the helper's rules.
    /// Items hold a BitmapSource, the stored records reach BookmarkThumbnail's BitmapSource
    /// constructor through protobuf-net, and the pane reads AppConfig, whose PictureSettings hold
    /// Colors; adding a bookmark, storing and loading are left to the build.
    /// </summary>
    public sealed class BookmarkTests
    {
        // Folders are made, tagged, found by a tag search and moved to another folder.
        [Fact]
        public async Task FoldersAreTaggedFoundAndMovedInTheTree()
        {
            var root = new BookmarkFolderViewModel("Bookmarks") { CanRename = false, IsExpanded = true };
            var comics = BookmarkHelper.NewFolder(root, " Comics ");
            var old = BookmarkHelper.NewFolder(comics, "Old");

            // Extra spaces and a trailing comma are accepted. Setting the text rewrites TagText as
            // "sea, holiday" and fills Tags with exactly two entries.
            old.TagText = "sea,  holiday ,";
            // The search runs before the move, with the tag flag on and case ignored. It reaches
            // old while old is still nested under comics, and it matches old by its tag even
            // though its name does not match.
            var found = await BookmarkHelper.SearchAsync(root, BookmarkHelper.MakeSearchFilter("HOLIDAY", false, true, false), null, CancellationToken.None);
            // Adding to another folder moves the node. The assertions below show that comics is
            // left empty and that old is appended after comics in root.
            Assert.True(root.Add(old));

            Assert.Equal("sea, holiday", old.TagText);
            Assert.Equal(new[] { "sea", "holiday" }, old.Tags.Select(x => x.Name));
            Assert.Equal(new BookmarkNodeViewModel[] { old }, found);
            Assert.Empty(comics.Nodes);
            Assert.Equal(new BookmarkNodeViewModel[] { comics, old }, root.Nodes);
            // The location joins the names from the root down with a leading backslash. After the
            // move that gives root then old.
            Assert.Equal(@"\Bookmarks\Old", BookmarkHelper.MakeLocation(old));
        }

        [Fact]
        public void DefaultFolderNamesAreNumberedAndItemNamesAreTheLastPartOfTheSource()
        {
            var root = new BookmarkFolderViewModel("Bookmarks");

            // With no name, or with only whitespace, a folder gets the default name. The second
            // one in the same parent gets the suffix " (1)" to stay distinct.
            var first = BookmarkHelper.NewFolder(root);
            var second = BookmarkHelper.NewFolder(root, "  ");

            Assert.Equal("新しいフォルダ", first.Name);
            Assert.Equal("新しいフォルダ (1)", second.Name);
            // The default item name is the last part of the path. A bare drive root gives an empty
            // string, and blank input gives null.
            Assert.Equal("y.zip", BookmarkHelper.MakeDefaultItemName(@"C:\x\y.zip"));
            Assert.Equal(string.Empty, BookmarkHelper.MakeDefaultItemName(@"C:\"));
            Assert.Null(BookmarkHelper.MakeDefaultItemName(" "));
        }

        [Fact]
        public void TagTextIsSplitTrimmedAndWrittenBackNormalized()
        {
            var folder = new BookmarkFolderViewModel("Bookmarks");

            // The text is split on commas, each part is trimmed, and empty parts are dropped.
            Assert.Equal(new[] { "a", "b" }, BookmarkHelper.TagTextToTags(" a, ,b "));
            Assert.Equal(string.Empty, BookmarkHelper.NormalizeTagText(null));
            // AddTag trims before it compares, so "a" counts as a duplicate of " a " and returns
            // false. A blank tag is refused too, and case is kept, as "B" shows in the joined
            // text.
            Assert.True(folder.AddTag(" a "));
            Assert.False(folder.AddTag("a"));
            Assert.False(folder.AddTag(" "));
            Assert.True(folder.AddTag("B"));
            Assert.Equal("a, B", folder.TagText);
        }

        [Fact]
        public void SearchFilterMatchesNamesByCaseAndPattern()
        {
            var folder = new BookmarkFolderViewModel("Comics 2020");

            // The flags are, in order: pattern, tags, case-sensitive. A plain search ignores case
            // by default, and turning on the third flag makes "comics" miss "Comics".
            Assert.True(BookmarkHelper.MakeSearchFilter("comics", false, false, false)(folder));
            Assert.False(BookmarkHelper.MakeSearchFilter("comics", false, false, true)(folder));
            Assert.True(BookmarkHelper.MakeSearchFilter(@"^c\w+ \d{4}$", true, false, false)(folder));
            Assert.False(BookmarkHelper.MakeSearchFilter(@"^c\w+ \d{4}$", true, false, true)(folder));
            // With the pattern flag off, the same pattern text is matched literally and so finds
            // nothing.
            Assert.False(BookmarkHelper.MakeSearchFilter(@"^c\w+ \d{4}$", false, false, false)(folder));
        }

        [Fact]
        public void SearchFilterLooksInTagsOnlyWhenEnabled()
        {
            var folder = new BookmarkFolderViewModel("Comics") { TagText = "sea" };

            // The folder's tag matches only when the second flag asks for tags to be searched.
            Assert.False(BookmarkHelper.MakeSearchFilter("sea", false, false, false)(folder));
            Assert.True(BookmarkHelper.MakeSearchFilter("sea", false, true, false)(folder));
        }

        [Fact]
        public void BlankSearchMatchesNothingAndABadPatternThrows()
        {
            var folder = new BookmarkFolderViewModel("Comics");

            // Text that is only whitespace gives a filter that rejects every node rather than one
            // that accepts every node.
            Assert.False(BookmarkHelper.MakeSearchFilter(" ", false, false, false)(folder));
            // The bad pattern throws as soon as the filter is built, before it is applied to any
            // node.
            Assert.Throws<ArgumentException>(() => BookmarkHelper.MakeSearchFilter("(", true, false, false));
        }

        [Fact]
        public async Task CancelledSearchThrowsInsteadOfGivingAPartialResult()
        {
            var root = new BookmarkFolderViewModel("Bookmarks");

            // The token is already cancelled, so even an empty tree throws. ThrowsAnyAsync also
            // accepts types derived from OperationCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(
                () => BookmarkHelper.SearchAsync(root, x => true, null, new CancellationToken(true)));
        }

        [Fact]
        public void FolderRefusesAChildTwiceAndRemovalByAnotherFolder()
        {
            var root = new BookmarkFolderViewModel("Bookmarks");
            var other = BookmarkHelper.NewFolder(root, "Other");
            var child = BookmarkHelper.NewFolder(root, "Child");

            // Adding a node that the folder already holds returns false. Removing through a folder
            // that is not the parent also returns false, and Parent stays unchanged.
            Assert.False(root.Add(child));
            Assert.False(other.Remove(child));
            Assert.Same(root, child.Parent);
        }

        [Fact]
        public void AFolderIsNeitherDroppedOnNorAddedToItselfOrItsSubfolder()
        {
            var root = new BookmarkFolderViewModel("Bookmarks");
            var comics = BookmarkHelper.NewFolder(root, "Comics");
            var old = BookmarkHelper.NewFolder(comics, "Old");
            // Sub lies under "Comics 2020", whose location begins with the same text as that of
            // comics. Sub is still not below comics, so dropping comics there has to be allowed.
            var sub = BookmarkHelper.NewFolder(BookmarkHelper.NewFolder(root, "Comics 2020"), "Sub");

            // A folder cannot be dropped onto itself or onto one of its own descendants. Add
            // refuses the same cases and leaves the tree as it was.
            Assert.False(((IDropable)comics).CanDrop(comics));
            Assert.False(((IDropable)old).CanDrop(comics));
            Assert.True(((IDropable)sub).CanDrop(comics));
            Assert.False(comics.Add(comics));
            Assert.False(old.Add(comics));
            Assert.Same(root, comics.Parent);
            Assert.Equal(new BookmarkNodeViewModel[] { comics, sub.Parent }, root.Nodes);
            Assert.Empty(old.Nodes);
        }

        [Fact]
        public void NamesWithABackslashAreRejected()
        {
            // The error message is a localization id that LocalizationTests also requires to be
            // present in the shipped texts.
            var rule = new BookmarkInvalidNameCharsAttribute('\\') { ErrorMessage = "Bookmark.Validation.Name.InvalidChar" };
            var context = new ValidationContext(new BookmarkFolderViewModel("Bookmarks")) { MemberName = "Name" };
            var results = new List<ValidationResult>();

            // The valid value adds no result, so the single result checked below comes from the
            // backslash name. It carries the member name from the context.
            Assert.True(Validator.TryValidateValue("a b", context, results, new[] { rule }));
            Assert.False(Validator.TryValidateValue(@"a\b", context, results, new[] { rule }));
            Assert.Equal(new[] { "Name" }, results.Single().MemberNames);
        }
    }
}
