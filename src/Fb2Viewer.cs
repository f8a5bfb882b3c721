using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Reads an FB2 book, as written by hand or by EpubReader, into a FlowDocument shown by the
/// FlowDocumentReader itself, whose own find and zoom serve Ctrl+F and the font size.
/// </summary>
public sealed class Fb2Viewer : FlowDocumentReader {
  readonly Func<string, string> text;
  readonly Action<string> status;
  readonly Dictionary<string, string> binaries = new Dictionary<string, string>();
  readonly Dictionary<string, TextElement> anchors = new Dictionary<string, TextElement>();
  /// <summary>The paragraphs and tables in reading order; a bookmark's Paragraph indexes this list.</summary>
  public readonly List<Block> Blocks = new List<Block>();
  public readonly string BookTitle;
  public int Sections, Images;

  /// <summary>
  /// text gives the interface strings; status shows where an external link points. Errors throw
  /// InvalidDataException with "invalidXml", "invalidFb2" or "noText".
  /// </summary>
  public Fb2Viewer(string path, Func<string, string> text, Action<string> status) {
    this.text = text; this.status = status;
    XDocument doc;
    try { using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })) doc = XDocument.Load(reader); }
    catch (XmlException) { throw new InvalidDataException(text("invalidXml")); }
    if (doc.Root.Name.LocalName != "FictionBook") throw new InvalidDataException(text("invalidFb2"));
    var bodies = doc.Root.Elements().Where(e => e.Name.LocalName == "body").ToList();
    if (bodies.All(b => string.IsNullOrWhiteSpace(b.Value))) throw new InvalidDataException(text("noText"));
    foreach (var b in doc.Root.Elements().Where(e => e.Name.LocalName == "binary")) binaries[(string)b.Attribute("id") ?? ""] = b.Value;
    BookTitle = doc.Descendants().Where(e => e.Name.LocalName == "book-title").Select(e => e.Value.Trim()).FirstOrDefault(t => t != "") ?? Path.GetFileNameWithoutExtension(path);
    var document = new FlowDocument { FontFamily = new FontFamily("Georgia"), FontSize = 18, LineHeight = 28, PagePadding = new Thickness(48, 32, 48, 32), TextAlignment = TextAlignment.Justify };
    foreach (var body in bodies) AddBlocks(document.Blocks, body, 0);
    ViewingMode = FlowDocumentReaderViewingMode.Scroll;
    Document = document;
  }

  void AddBlocks(BlockCollection target, XElement parent, int depth) {
    foreach (var e in parent.Elements()) {
      var block = MakeBlock(e, depth);
      if (block != null) target.Add(Anchor(e, block));
    }
  }

  Block MakeBlock(XElement e, int depth) {
    switch (e.Name.LocalName) {
      case "section": Sections++; return Container(e, depth + 1, new Section());
      case "title": return Container(e, depth, new Section { FontWeight = FontWeights.Bold, FontSize = Math.Max(20, 30 - 3 * depth), TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 24, 0, 12) });
      case "poem": case "stanza": return Container(e, depth, new Section { Margin = new Thickness(48, 8, 0, 8), TextAlignment = TextAlignment.Left });
      case "epigraph": case "cite": return Container(e, depth, new Section { Margin = new Thickness(96, 8, 0, 8), FontStyle = FontStyles.Italic });
      case "subtitle": return Paragraph(e, new Paragraph { FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center });
      case "text-author": return Paragraph(e, new Paragraph { TextAlignment = TextAlignment.Right });
      case "p": case "v": return Paragraph(e, new Paragraph { Margin = new Thickness(0, 0, 0, 6) });
      case "empty-line": return Paragraph(e, new Paragraph());
      case "image": var picture = new Paragraph { TextAlignment = TextAlignment.Center }; picture.Inlines.Add(Picture(e)); Blocks.Add(picture); return picture;
      case "table": return Table(e);
      default: return Container(e, depth, new Section());
    }
  }

  Section Container(XElement e, int depth, Section section) { AddBlocks(section.Blocks, e, depth); return section; }

  Paragraph Paragraph(XElement e, Paragraph paragraph) { Blocks.Add(paragraph); AddInlines(paragraph.Inlines, e); return paragraph; }

  Table Table(XElement e) {
    var table = new Table { CellSpacing = 0 };
    var rows = new TableRowGroup();
    table.RowGroups.Add(rows);
    Blocks.Add(table);
    foreach (var tr in e.Elements().Where(x => x.Name.LocalName == "tr")) {
      var row = new TableRow();
      rows.Rows.Add(row);
      foreach (var td in tr.Elements()) {
        var paragraph = new Paragraph { FontWeight = td.Name.LocalName == "th" ? FontWeights.Bold : FontWeights.Normal };
        AddInlines(paragraph.Inlines, td);
        int span;
        row.Cells.Add(new TableCell(paragraph) { ColumnSpan = int.TryParse((string)td.Attribute("colspan"), out span) && span > 0 ? span : 1, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0.5), Padding = new Thickness(4) });
      }
    }
    return table;
  }

  void AddInlines(InlineCollection target, XElement parent) {
    foreach (var node in parent.Nodes()) {
      var t = node as XText;
      if (t != null) { target.Add(new Run(t.Value)); continue; }
      var e = node as XElement;
      if (e == null) continue;
      Span span;
      switch (e.Name.LocalName) {
        case "br": target.Add(new LineBreak()); continue;
        case "image": target.Add(Picture(e)); continue;
        case "strong": span = new Bold(); break;
        case "emphasis": span = new Italic(); break;
        case "strikethrough": span = new Span { TextDecorations = TextDecorations.Strikethrough }; break;
        case "sup": span = new Span { BaselineAlignment = BaselineAlignment.Superscript, FontSize = 12 }; break;
        case "sub": span = new Span { BaselineAlignment = BaselineAlignment.Subscript, FontSize = 12 }; break;
        case "a": var href = Href(e); var link = new Hyperlink(); link.Click += (s, a) => Follow(href); span = link; break;
        default: span = new Span(); break;
      }
      AddInlines(span.Inlines, e);
      target.Add(Anchor(e, span));
    }
  }

  T Anchor<T>(XElement e, T element) where T : TextElement {
    var id = (string)e.Attribute("id");
    if (id != null && !anchors.ContainsKey(id)) anchors[id] = element;
    return element;
  }

  static string Href(XElement e) { return e.Attributes().Where(a => a.Name.LocalName == "href").Select(a => a.Value).FirstOrDefault() ?? ""; }

  /// <summary>A "#id" link scrolls to that element; any other only shows where it points.</summary>
  void Follow(string href) {
    TextElement target;
    if (href.StartsWith("#") && anchors.TryGetValue(href.Substring(1), out target)) target.BringIntoView();
    else status(string.Format(text("externalLink"), href));
  }

  /// <summary>An image from the binary its href names, or "imageMissing" where it can't be shown.</summary>
  Inline Picture(XElement e) {
    Images++;
    string data;
    if (binaries.TryGetValue(Href(e).TrimStart('#'), out data))
      try {
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.StreamSource = new MemoryStream(Convert.FromBase64String(data));
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.EndInit();
        bitmap.Freeze();
        return new InlineUIContainer(new Image { Source = bitmap, Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, MaxWidth = 700 });
      } catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex is IOException || ex is ArgumentException) { }
    return new Run(text("imageMissing"));
  }

  ScrollViewer Scroller() { return Find(this); }
  static ScrollViewer Find(DependencyObject o) {
    var found = o as ScrollViewer;
    for (int i = 0; found == null && i < VisualTreeHelper.GetChildrenCount(o); i++) found = Find(VisualTreeHelper.GetChild(o, i));
    return found;
  }

  Rect Start(int i) { return Blocks[i].ContentStart.GetCharacterRect(LogicalDirection.Forward); }

  /// <summary>Where block i starts, measured from the first block's start; NaN before layout.</summary>
  double Top(int i, Rect first) {
    var r = Start(i);
    return r.IsEmpty || first.IsEmpty ? double.NaN : r.Top - first.Top;
  }

  /// <summary>The index of the first block in view, or -1.</summary>
  public int FirstVisible() {
    var scroller = Scroller();
    if (scroller == null || Blocks.Count == 0) return -1;
    var first = Start(0);
    for (int i = 0; i < Blocks.Count; i++) if (Top(i, first) + 1 >= scroller.VerticalOffset) return i;
    return -1;
  }

  /// <summary>How far the reader has scrolled, from 0 to 1.</summary>
  public double Ratio { get { var s = Scroller(); return s == null || s.ScrollableHeight <= 0 ? 0 : s.VerticalOffset / s.ScrollableHeight; } }

  /// <summary>Scrolls to the block, or failing that to the ratio.</summary>
  public void GoTo(int paragraph, double ratio) {
    var scroller = Scroller();
    if (scroller == null) return;
    var top = paragraph >= 0 && paragraph < Blocks.Count ? Top(paragraph, Start(0)) : double.NaN;
    scroller.ScrollToVerticalOffset(double.IsNaN(top) ? ratio * scroller.ScrollableHeight : top);
  }
}
