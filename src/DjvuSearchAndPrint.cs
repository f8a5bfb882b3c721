/*
 * Extracts the plain text of every page of a DJVU file through an external djvused run and
 * searches it case-insensitively for matches with surrounding snippets. Separately, it lays out a
 * list of TIFF page images as printable pages. Load fixes the page array to the expected page
 * count, so index p always stands for page p + 1. Find uses that array to report 1-based page
 * numbers. The paginator decodes one image file per page on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>DJVU page text search and page printing.</summary>
public sealed class DjvuTextIndex { public string[] Pages; public bool HasText { get { return Pages.Any(p => !string.IsNullOrWhiteSpace(p)); } }
 /// <summary>
 /// The output is split on form feeds after a leading BOM is removed. Pieces beyond count are
 /// dropped, and missing pages become empty strings, so HasText is false when nothing was
 /// extracted.
 /// </summary>
 public static async Task<DjvuTextIndex> Load(string source, int count, CancellationToken token) { var raw = await BookFormats.Run(BookFormats.Engine("djvused.exe"), new[] { "-u", "-e", "print-pure-txt", source }, token, null); var split = raw.TrimStart('\ufeff').Split('\f'); return new DjvuTextIndex { Pages = Enumerable.Range(0, count).Select(i => i < split.Length ? split[i] : "").ToArray() }; }
 /// <summary>
 /// After a match at i, the search resumes at i + term length, so overlapping matches are not
 /// reported. The snippet keeps up to 65 characters before the term and 100 after it, clipped to
 /// the page, with whitespace runs collapsed. For a 5-character term found at 30 on a 200-character
 /// page, a = 0 and b = 135.
 /// </summary>
 public IEnumerable<DjvuMatch> Find(string term) { if (string.IsNullOrWhiteSpace(term)) yield break; for (int p = 0; p < Pages.Length; p++) for (int at = 0, i; at < Pages[p].Length && (i = Pages[p].IndexOf(term, at, StringComparison.CurrentCultureIgnoreCase)) >= 0; at = i + Math.Max(1, term.Length)) { int a = Math.Max(0, i - 65), b = Math.Min(Pages[p].Length, i + term.Length + 100); yield return new DjvuMatch { Page = p + 1, Snippet = Regex.Replace(Pages[p].Substring(a, b - a), "\\s+", " ") }; } }
}
public sealed class DjvuMatch { public int Page; public string Snippet; public override string ToString() { return Page + " · " + Snippet; } }
public sealed class DjvuPrintPaginator : DocumentPaginator { readonly string[] files; readonly Size size; readonly Rect area;
 public DjvuPrintPaginator(string[] paths, Size pageSize, Rect imageable) { files = paths; size = pageSize; area = imageable; }
 public override bool IsPageCountValid { get { return true; } } public override int PageCount { get { return files.Length; } } public override Size PageSize { get { return size; } set { } } public override IDocumentPaginatorSource Source { get { return null; } }
 /// <summary>
 /// Only the first TIFF frame is used, and it is loaded fully before the stream closes. The scale
 /// is the smaller fit ratio, so images can also be enlarged. For a 500×700 area and a 1000×1000
 /// image, the scale is 0.5 and the 500×500 image is offset 100 down to be centred. White fills the
 /// whole page beneath it.
 /// </summary>
 public override DocumentPage GetPage(int number) { if (number < 0 || number >= files.Length) return DocumentPage.Missing; BitmapSource b; using (var s = File.OpenRead(files[number])) { b = new TiffBitmapDecoder(s, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0]; b.Freeze(); } double scale = Math.Min(area.Width / b.PixelWidth, area.Height / b.PixelHeight); var target = new Rect(area.X + (area.Width - b.PixelWidth * scale) / 2, area.Y + (area.Height - b.PixelHeight * scale) / 2, b.PixelWidth * scale, b.PixelHeight * scale); var visual = new DrawingVisual(); using (var context = visual.RenderOpen()) { context.DrawRectangle(Brushes.White, null, new Rect(size)); context.DrawImage(b, target); } return new DocumentPage(visual, size, new Rect(size), area); }
}
