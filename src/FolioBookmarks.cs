using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

/// <summary>Groups bookmarks by the book they belong to.</summary>
public sealed class BookmarkBookGroup { public string Path { get; set; } public string Title { get { return System.IO.Path.GetFileNameWithoutExtension(Path); } } public bool IsExpanded { get; set; } }
/// <summary>
/// Every new bookmark gets a fresh 32-digit hex Id. BookTitle drops folder and extension, e.g.
/// "books/Atlas.djvu" gives "Atlas".
/// </summary>
public sealed class FolioBookmark { public double Ratio; public BookmarkBookGroup Group { get; set; } public string DisplayTitle { get { return Title; } } public string BookTitle { get { return System.IO.Path.GetFileNameWithoutExtension(BookPath); } } public string FullBookPath { get { return BookPath; } } public override string ToString() { return Title; } public string BookPath = "", View = "", Id = Guid.NewGuid().ToString("N"), Title = "", Note = "", Kind = "text"; public int Page = 1, Paragraph = -1; }
