/*
 * Runs BookFormats.Prepare over zip, EPUB and DjVu inputs and checks the file it writes to the
 * output folder, and also tests the DjVu text index. A zip must hold exactly one FB2. An EPUB is
 * rebuilt as FB2 with one section per navigation entry, with images stored as binary elements and
 * links rewritten to element ids. A DjVu becomes a PDF, and progress is reported per page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

public class ReadingTests {
  /// <summary>
  /// The FB2 and XLink namespaces used to query the produced FB2.
  /// </summary>
  static readonly XNamespace F = "http://www.gribuser.ru/xml/fictionbook/2.0", L = "http://www.w3.org/1999/xlink";
  const string Fb2 = "<FictionBook xmlns='http://www.gribuser.ru/xml/fictionbook/2.0'><body><section><p>Text</p></section></body></FictionBook>";

  /// <summary>
  /// Collects progress reports. The lock serializes Add in case reports arrive from several
  /// threads.
  /// </summary>
  sealed class Recorder : IProgress<BookFormats.Loading> {
    public readonly List<BookFormats.Loading> Reports = new List<BookFormats.Loading>();
    public void Report(BookFormats.Loading value) { lock (Reports) Reports.Add(value); }
  }

  [Fact]
  public async Task ZipWithOneFb2IsExtractedAndTwoAreRefused() {
    var dir = TestFiles.Folder();
    var one = TestFiles.Zip(Path.Combine(dir, "one.zip"), "cover.jpg", "x", "books/book.FB2", Fb2);
    var book = await BookFormats.Prepare(one, dir, CancellationToken.None);
    // The non-book entry is skipped and the FB2 is found inside a subfolder. The output keeps the
    // entry's file name with the extension lower-cased.
    Assert.Equal(Path.Combine(dir, "book.fb2"), book);
    Assert.Equal(Fb2, File.ReadAllText(book));
    var two = TestFiles.Zip(Path.Combine(dir, "two.zip"), "a.fb2", Fb2, "b.fb2", Fb2);
    await Assert.ThrowsAsync<InvalidDataException>(() => BookFormats.Prepare(two, dir, CancellationToken.None));
  }

  /// <summary>
  /// Builds the entries of a small EPUB: a container pointing at the package file, a two-chapter
  /// spine, a nav document with the chapter titles, a cross-chapter link and a relative image.
  /// Extra name and content pairs are appended at the end.
  /// </summary>
  static object[] Epub(params object[] more) {
    return new object[] {
      "mimetype", "application/epub+zip",
      "META-INF/container.xml", "<container><rootfiles><rootfile full-path='OEBPS/content.opf'/></rootfiles></container>",
      "OEBPS/content.opf", "<package><metadata><title>Sample</title><language>en</language></metadata><manifest>" +
        "<item id='nav' href='nav.xhtml' properties='nav'/><item id='c1' href='text/one.xhtml'/><item id='c2' href='text/two.xhtml'/></manifest>" +
        "<spine><itemref idref='c1'/><itemref idref='c2'/></spine></package>",
      "OEBPS/nav.xhtml", "<html><body><nav><ol><li><a href='text/one.xhtml'>Chapter One</a></li><li><a href='text/two.xhtml'>Chapter Two</a></li></ol></nav></body></html>",
      "OEBPS/text/one.xhtml", "<html xmlns='http://www.w3.org/1999/xhtml'><body><p>Hello <b>world</b> <a href='two.xhtml#end'>to the end</a></p><img src='../images/dot.png' alt='dot'/></body></html>",
      "OEBPS/text/two.xhtml", "<html xmlns='http://www.w3.org/1999/xhtml'><body><p id='end'>The end</p></body></html>",
      "OEBPS/images/dot.png", new byte[] { 137, 80, 78, 71 } }.Concat(more).ToArray();
  }

  [Fact]
  public async Task EpubBecomesFb2WithChaptersImageAndLinksAndDrmIsRefused() {
    var dir = TestFiles.Folder();
    var path = await BookFormats.Prepare(TestFiles.Zip(Path.Combine(dir, "book.epub"), Epub()), dir, CancellationToken.None);
    Assert.Equal(Path.Combine(dir, "book.fb2"), path);
    var fb2 = XDocument.Load(path);
    var sections = fb2.Root.Element(F + "body").Elements(F + "section").ToList();
    Assert.Equal(new[] { "Chapter One", "Chapter Two" }, sections.Select(s => s.Element(F + "title").Value));
    Assert.Contains("Hello world", sections[0].Value);
    var image = fb2.Descendants(F + "image").Single();
    var binary = fb2.Root.Elements(F + "binary").Single();
    // The image reference is "#" plus the binary's id, and the binary holds the base64 of the
    // image bytes.
    Assert.Equal("#" + (string)binary.Attribute("id"), (string)image.Attribute(L + "href"));
    Assert.Equal("iVBORw==", binary.Value);
    // The link to two.xhtml#end becomes a local reference whose target is the paragraph that held
    // id end.
    var target = ((string)fb2.Descendants(F + "a").Single().Attribute(L + "href")).Substring(1);
    Assert.Equal("The end", fb2.Descendants().Single(e => (string)e.Attribute("id") == target).Value);

    // An encryption.xml entry that names an encryption algorithm makes Prepare refuse the book.
    var drm = TestFiles.Zip(Path.Combine(dir, "drm.epub"), Epub("META-INF/encryption.xml",
      "<encryption><EncryptedData><EncryptionMethod Algorithm='http://www.w3.org/2001/04/xmlenc#aes128-cbc'/></EncryptedData></encryption>"));
    await Assert.ThrowsAsync<InvalidDataException>(() => BookFormats.Prepare(drm, dir, CancellationToken.None));
  }

  [Fact]
  public async Task DjvuIsConvertedToPdfReportingEachPage() {
    var djvu = TestFiles.Djvu();
    var recorder = new Recorder();
    var pdf = await BookFormats.Prepare(djvu, TestFiles.Folder(), CancellationToken.None, recorder);
    Assert.True(new FileInfo(pdf).Length > 0);
    Assert.StartsWith("%PDF", File.ReadAllText(pdf));
    // Expect one report before any page, one after each of the three pages, and then one flagged
    // Finalizing.
    Assert.Equal(new[] { "0/3", "1/3", "2/3", "3/3", "3/3 final" }, recorder.Reports.Select(r => r.Page + "/" + r.Total + (r.Finalizing ? " final" : "")));
  }

  [Fact]
  public async Task DjvuTextLayerIsSearchedByPage() {
    var index = await DjvuTextIndex.Load(TestFiles.Djvu(), 3, CancellationToken.None);
    Assert.True(index.HasText);
    // Search ignores case and lists matching pages in order. A query of only spaces finds nothing.
    var matches = index.Find("HELLO").ToList();
    Assert.Equal(new[] { 1, 3 }, matches.Select(m => m.Page));
    Assert.Equal("Hello world", matches[0].Snippet.Trim());
    Assert.Empty(index.Find("   "));
  }
}
