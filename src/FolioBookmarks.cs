/*
 * Holds bookmark records and picks which of them the bookmarks window shows for a search text.
 * Each shown mark is attached to one group object per book. Apply builds fresh groups on every
 * call and reassigns Group only on marks that match. Each group's title is the file name of its
 * book path without the extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

/// <summary>Groups bookmarks by the book they belong to.</summary>
public sealed class BookmarkBookGroup { public string Path { get; set; } public string Title { get { return System.IO.Path.GetFileNameWithoutExtension(Path); } } public bool IsExpanded { get; set; } }
/// <summary>
/// A new mark gets a random 32-hex-digit Id, page 1, paragraph -1 and kind "text". BookTitle and
/// FullBookPath are derived from BookPath.
/// </summary>
public sealed class FolioBookmark { public double Ratio; public BookmarkBookGroup Group { get; set; } public string DisplayTitle { get { return Title; } } public string BookTitle { get { return System.IO.Path.GetFileNameWithoutExtension(BookPath); } } public string FullBookPath { get { return BookPath; } } public override string ToString() { return Title; } public string BookPath = "", View = "", Id = Guid.NewGuid().ToString("N"), Title = "", Note = "", Kind = "text"; public int Page = 1, Paragraph = -1; }
/// <summary>
/// The marks the bookmarks window lists: those whose book title or bookmark title holds the search
/// text, each given the expanded group of its book.
/// </summary>
public static class BookmarkFilter {
    public static List<FolioBookmark> Apply(IEnumerable<FolioBookmark> marks, string search) {
        var groups = new Dictionary<string, BookmarkBookGroup>(StringComparer.OrdinalIgnoreCase);
        // A null search becomes empty, and an empty term matches every mark because IndexOf of an
        // empty string returns 0.
        var term = (search ?? "").Trim();
        var shown = marks.Where(m => m.BookTitle.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) >= 0 || m.Title.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
        foreach (var mark in shown) {
            BookmarkBookGroup group;
            // Groups are keyed by BookPath ignoring case, so paths differing only in case share
            // one group that keeps the first mark's spelling.
            if (!groups.TryGetValue(mark.BookPath, out group)) groups[mark.BookPath] = group = new BookmarkBookGroup { Path = mark.BookPath, IsExpanded = true };
            mark.Group = group;
        }
        // Marks that did not match keep whatever Group they had before.
        return shown;
    }
}
