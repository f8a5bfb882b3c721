/*
 * Exercises the bookmark store, which is backed by an XML file in a fresh test folder, and the
 * filter that groups bookmarks by book. Marks are keyed by book path. Put adds or replaces a mark,
 * List returns one book's marks, All returns every book's marks, and Delete removes a mark by Id.
 */
using System.IO;
using System.Linq;
using Xunit;

public class BookmarkTests {
  [Fact]
  public void MarksArePutListedMovedAndDeleted() {
    var dir = TestFiles.Folder();
    var store = new BookmarkStore(Path.Combine(dir, "bookmarks.xml"));
    string atlas = Path.Combine(dir, "Atlas.djvu"), novel = Path.Combine(dir, "Novel.fb2");
    var first = new FolioBookmark { Title = "Maps", Kind = "page", Page = 12, View = "djvu" };
    var second = new FolioBookmark { Title = "Rivers", Note = "blue", Kind = "page", Page = 40, View = "djvu" };
    store.Put(atlas, first);
    store.Put(atlas, second);
    store.Put(novel, new FolioBookmark { Title = "Start", Paragraph = 3, Ratio = 0.25, View = "fb2" });
    Assert.Equal(new[] { "Maps", "Rivers" }, store.List(atlas).Select(m => m.Title));
    first.Title = "Old maps";
    // Putting the same mark again replaces its entry instead of adding a new one. The replaced
    // mark moves to the end of the list, so the order becomes Rivers, then Old maps.
    store.Put(atlas, first);
    var marks = store.List(atlas);
    Assert.Equal(new[] { "Rivers", "Old maps" }, marks.Select(m => m.Title));
    Assert.Equal(new[] { 40, 12 }, marks.Select(m => m.Page));
    Assert.Equal("blue", marks[0].Note);
    var all = store.All();
    // All fills in each mark's BookPath and returns marks grouped by book. BookTitle is the file
    // name without its extension.
    Assert.Equal(new[] { atlas, atlas, novel }, all.Select(m => m.BookPath));
    Assert.Equal(new[] { 0.25 }, all.Where(m => m.BookTitle == "Novel").Select(m => m.Ratio));
    store.Delete(atlas, first.Id);
    Assert.Equal(new[] { second.Id }, store.List(atlas).Select(m => m.Id));
  }

  [Fact]
  public void FileWithAnotherRootIsRefused() {
    var file = Path.Combine(TestFiles.Folder(), "bookmarks.xml");
    File.WriteAllText(file, "<settings/>");
    // A file whose root element is a different one makes the read fail with InvalidDataException.
    Assert.Throws<InvalidDataException>(() => new BookmarkStore(file).List("book.fb2"));
  }

  [Fact]
  public void ListIsFilteredByBookOrBookmarkTitleAndGroupedByBook() {
    var marks = new[] {
      new FolioBookmark { BookPath = "books/Atlas.djvu", Title = "Maps" },
      new FolioBookmark { BookPath = "books/Atlas.djvu", Title = "Rivers" },
      new FolioBookmark { BookPath = "books/Novel.fb2", Title = "Atlas mountains" },
      new FolioBookmark { BookPath = "books/Novel.fb2", Title = "Ending" } };
    // The query is trimmed and matched without regard to case against both the book title and the
    // bookmark title. Here "atlas" keeps both Atlas marks by their book and the Novel mark by its
    // own title, and drops Ending.
    var shown = BookmarkFilter.Apply(marks, " atlas ");
    Assert.Equal(new[] { "Maps", "Rivers", "Atlas mountains" }, shown.Select(m => m.Title));
    Assert.Same(shown[0].Group, shown[1].Group);
    Assert.NotSame(shown[0].Group, shown[2].Group);
    Assert.True(shown[0].Group.IsExpanded);
    Assert.Equal("Atlas", shown[0].Group.Title);
    // An empty query keeps every mark.
    Assert.Equal(4, BookmarkFilter.Apply(marks, "").Count);
  }
}
