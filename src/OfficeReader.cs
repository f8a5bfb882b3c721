/*
 * Turns a .docx or workbook package into one self-contained HTML page string. Render opens the
 * ZIP, enforces size limits, sends .docx files to Word and every other extension to Excel, and
 * then wraps the result with a content policy, a header and a print button. Word walks the body's
 * paragraphs and tables into HTML, inlining pictures as base64 data URIs that it finds through the
 * relationship map. Excel builds a tab bar plus one hidden table per visible sheet, resolving
 * shared strings, booleans, dates and percentages from saved values. All XML parts go through Xml,
 * and all text goes through H.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

/// <summary>Reads modern Office packages into escaped local HTML without any WebView or external parser.</summary>
public static class OfficeReader {
  static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
  static readonly XNamespace S = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
  static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

  /// <summary>
  /// Both helpers return null for a null element, so chains such as Attr(Child(Child(...))) yield
  /// null instead of throwing when a property element is absent.
  /// </summary>
  static XElement Child(XElement e, XName name) { return e == null ? null : e.Element(name); }
  static XAttribute Attr(XElement e, XName name) { return e == null ? null : e.Attribute(name); }
  static string H(string s) { return WebUtility.HtmlEncode(s ?? ""); }

  /// <summary>
  /// Returns null when the entry is missing. Parsing forbids DTDs, resolves nothing and stops with
  /// an exception past 64 million characters.
  /// </summary>
  static XDocument Xml(ZipArchive zip, string name) {
    var entry = zip.GetEntry(name);
    if (entry == null) return null;
    using (var stream = entry.Open()) using (var r = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = 64 * 1000 * 1000 })) return XDocument.Load(r);
  }

  /// <summary>
  /// Each target is resolved against a placeholder base built from the part path. For example,
  /// "media/image1.png" from "word/document.xml" becomes "word/media/image1.png", and "../x.xml"
  /// becomes "x.xml". Absolute targets on other hosts fail the host check and are dropped. A
  /// duplicate Id keeps its last target.
  /// </summary>
  static Dictionary<string, string> Relations(ZipArchive zip, string name, string basePath) {
    var result = new Dictionary<string, string>();
    var doc = Xml(zip, name);
    if (doc == null) return result;
    foreach (var rel in doc.Root.Elements()) {
      if ((string)rel.Attribute("TargetMode") == "External") continue; // No external requests.
      var target = (string)rel.Attribute("Target"); var id = (string)rel.Attribute("Id");
      if (target == null || id == null) continue;
      var baseUri = new Uri("https://office.invalid/" + basePath); Uri full;
      if (Uri.TryCreate(baseUri, target, out full) && full.Host == baseUri.Host) result[id] = Uri.UnescapeDataString(full.AbsolutePath.TrimStart('/'));
    }
    return result;
  }

  public static string Render(string path, string token, string language, System.Threading.CancellationToken ct) {
    using (var zip = ZipFile.OpenRead(path)) {
      // Archive entry limits defend against ZIP bombs.
      if (zip.Entries.Count > 20000 || zip.Entries.Sum(e => e.Length) > 256L * 1024 * 1024) throw new InvalidDataException("Office document is too large (256 MB unpacked limit).");
      // Any extension other than .docx, such as .xlsm, is read as a workbook. Only "ru" switches
      // labels and boolean words to Russian.
      var body = Path.GetExtension(path).Equals(".docx", StringComparison.OrdinalIgnoreCase) ? Word(zip, ct) : Excel(zip, ct, language == "ru");
      var note = language == "ru" ? "Только просмотр · Сложная вёрстка может отличаться. Формулы Excel не пересчитываются; показаны сохранённые значения." : "Read-only · Complex layouts may differ. Excel formulas are not recalculated; saved values are shown.";
      // Scripts load only from the page's own origin, inline style attributes stay allowed for the
      // generated span and paragraph styles, and images may only be data URIs like the embedded
      // pictures.
      var css = "default-src 'none'; script-src 'self'; style-src 'self' 'unsafe-inline'; img-src data:; base-uri 'none'; form-action 'none'";
      // The token and file name are escaped into attributes and text, while the note comes from
      // the two fixed strings above.
      return "<!doctype html><html lang='" + H(language) + "'><head><meta charset='utf-8'><meta http-equiv='Content-Security-Policy' content=\"" + css + "\"><link rel='stylesheet' href='/web/office.css'><script src='/web/office.js' defer></script><title>Folio — " + H(Path.GetFileName(path)) + "</title></head><body data-token='" + H(token) + "'><header><span>" + H(Path.GetFileName(path)) + "</span><button id='print'>" + (language == "ru" ? "Печать" : "Print") + "</button><small>" + note + "</small></header>" + body + "</body></html>";
    }
  }

  static string Word(ZipArchive zip, System.Threading.CancellationToken ct) {
    var xml = Xml(zip, "word/document.xml") ?? throw new InvalidDataException("Invalid DOCX document.");
    var rel = Relations(zip, "word/_rels/document.xml.rels", "word/document.xml");
    var sb = new StringBuilder("<main class='word section' data-page='1'>");
    // Only direct children of the body are visited, and WordNode ignores anything that is not a
    // table or paragraph.
    foreach (var node in xml.Root.Element(W + "body").Elements()) { ct.ThrowIfCancellationRequested(); WordNode(node, sb, zip, rel, ct); }
    return sb.Append("</main>").ToString();
  }

  /// <summary>
  /// Table cells recurse into this method, so nested tables and paragraphs inside cells are
  /// rendered the same way.
  /// </summary>
  static void WordNode(XElement node, StringBuilder output, ZipArchive zip, Dictionary<string, string> rel, System.Threading.CancellationToken ct) {
    ct.ThrowIfCancellationRequested();
    if (node.Name == W + "tbl") {
      output.Append("<table>");
      foreach (var row in node.Elements(W + "tr")) {
        output.Append("<tr>");
        foreach (var cell in row.Elements(W + "tc")) {
          // A missing gridSpan means 1, and the value is clamped to 1–100, so a span of 0 becomes
          // 1.
          var span = (int?)Attr(Child(Child(cell, W + "tcPr"), W + "gridSpan"), W + "val") ?? 1;
          output.Append("<td colspan='" + Math.Max(1, Math.Min(100, span)) + "'>");
          foreach (var child in cell.Elements()) WordNode(child, output, zip, rel, ct);
          output.Append("</td>");
        }
        output.Append("</tr>");
      }
      output.Append("</table>");
      return;
    }
    if (node.Name != W + "p") return;
    var props = node.Element(W + "pPr");
    var align = (string)Attr(Child(props, W + "jc"), W + "val");
    var style = (string)Attr(Child(props, W + "pStyle"), W + "val");
    // Any style id starting with "Heading", whatever its level, becomes h2.
    var tag = style != null && style.StartsWith("Heading", StringComparison.OrdinalIgnoreCase) ? "h2" : "p";
    // Only center, right and both map to CSS values, and left or a missing jc falls back to start.
    output.Append("<" + tag + " style='text-align:" + (align == "center" ? "center" : align == "right" ? "right" : align == "both" ? "justify" : "start") + "'>");
    // Any numbering property gets the same bullet, whatever its list format.
    if (Child(props, W + "numPr") != null) output.Append("<span class='bullet'>• </span>");
    // Descendants also reaches runs nested inside hyperlinks and similar wrappers.
    foreach (var run in node.Descendants(W + "r")) {
      var rpr = run.Element(W + "rPr");
      // An rPr/u element turns underline on unless its val is "none".
      bool bold = On(rpr, W + "b"), italic = On(rpr, W + "i"), underline = Child(rpr, W + "u") != null && (string)Attr(Child(rpr, W + "u"), W + "val") != "none";
      output.Append("<span style='" + (bold ? "font-weight:bold;" : "") + (italic ? "font-style:italic;" : "") + (underline ? "text-decoration:underline;" : "") + "'>");
      foreach (var child in run.Elements()) {
        if (child.Name == W + "t") output.Append(H(child.Value));
        else if (child.Name == W + "tab") output.Append("&#8195;");
        else if (child.Name == W + "br" || child.Name == W + "cr") output.Append("<br>");
        else if (child.Name == W + "drawing" || child.Name == W + "pict") {
          // Both DrawingML blip and VML imagedata elements are searched, referenced by r:embed or
          // r:id.
          foreach (var blip in child.Descendants().Where(e => e.Name.LocalName == "blip" || e.Name.LocalName == "imagedata")) {
            var relId = (string)blip.Attribute(R + "embed") ?? (string)blip.Attribute(R + "id");
            string target; ZipArchiveEntry media;
            // A picture is skipped when its id is missing or unknown, its entry is absent, or it
            // exceeds 16 MB unpacked.
            if (relId == null || !rel.TryGetValue(relId, out target) || (media = zip.GetEntry(target)) == null || media.Length > 16 * 1024 * 1024) continue;
            // Only PNG, JPEG and GIF are inlined, and other formats are left out.
            var ext = Path.GetExtension(target).ToLowerInvariant(); string mime = ext == ".png" ? "image/png" : ext == ".jpg" || ext == ".jpeg" ? "image/jpeg" : ext == ".gif" ? "image/gif" : null; if (mime == null) continue;
            using (var stream = media.Open()) using (var ms = new MemoryStream()) { stream.CopyTo(ms); output.Append("<img alt='' src='data:" + mime + ";base64," + Convert.ToBase64String(ms.ToArray()) + "'>"); }
          }
        }
      }
      output.Append("</span>");
    }
    output.Append("</" + tag + ">");
  }

  /// <summary>
  /// A present toggle element with no val counts as on.
  /// </summary>
  static bool On(XElement parent, XName name) { var e = Child(parent, name); return e != null && (string)e.Attribute(W + "val") != "0" && (string)e.Attribute(W + "val") != "false"; }
  static int Column(string reference) {
    // Leading capital letters are read as bijective base 26, so "AB12" gives 1×26 + 2 = 28. A
    // null, lowercase or letterless reference gives 0, and overlong runs throw OverflowException.
    int n = 0; foreach (char c in (reference ?? "")) { if (c < 'A' || c > 'Z') break; n = checked(n * 26 + c - 'A' + 1); }
    return n;
  }
  /// <summary>
  /// The inverse of Column. For 28, the first pass gives 27 % 26 = 1, so "B", and n becomes 1. The
  /// second pass gives 0, so "A", for "AB".
  /// </summary>
  static string ColumnName(int n) { string s = ""; for (; n > 0; n /= 26) { n--; s = (char)('A' + n % 26) + s; } return s; }
  /// <summary>
  /// A shared or inline string: rich-text strings join all their runs, leaving out phonetic
  /// readings (rPh).
  /// </summary>
  static string CellText(XElement e) { return string.Concat(e.Descendants(S + "t").Where(t => t.Parent.Name != S + "rPh").Select(t => t.Value)); }

  static string Excel(ZipArchive zip, System.Threading.CancellationToken ct, bool ru) {
    var wb = Xml(zip, "xl/workbook.xml") ?? throw new InvalidDataException("Invalid XLSX workbook.");
    var rel = Relations(zip, "xl/_rels/workbook.xml.rels", "xl/workbook.xml");
    var shared = Xml(zip, "xl/sharedStrings.xml");
    // Array order must match the indexes used by cells of type "s".
    var strings = shared == null ? new string[0] : shared.Root.Elements(S + "si").Select(CellText).ToArray();
    var styles = Xml(zip, "xl/styles.xml");
    // The array is indexed by a cell's style index, and an xf without numFmtId counts as format 0.
    var numberFormats = styles == null || styles.Root.Element(S + "cellXfs") == null ? new int[0] : styles.Root.Element(S + "cellXfs").Elements(S + "xf").Select(e => (int?)e.Attribute("numFmtId") ?? 0).ToArray();
    // Workbooks using the 1904 date system get 1462 days added before conversion.
    bool epoch1904 = (string)Attr(wb.Root.Element(S + "workbookPr"), "date1904") == "1";
    var tabs = new StringBuilder("<nav id='sheets' role='tablist'>"); var tables = new StringBuilder();
    int index = 0, cells = 0;
    foreach (var sheet in wb.Root.Element(S + "sheets").Elements(S + "sheet")) {
      ct.ThrowIfCancellationRequested();
      // Hidden sheets and sheets whose relationship does not resolve get neither a tab nor a
      // table.
      if ((string)sheet.Attribute("state") == "hidden" || (string)sheet.Attribute("state") == "veryHidden" || !rel.TryGetValue((string)sheet.Attribute(R + "id"), out var target)) continue;
      var doc = Xml(zip, target); if (doc == null) continue;
      var rows = doc.Descendants(S + "row").ToArray();
      // The count accumulates across sheets, so the 250,000 limit applies to the whole workbook.
      cells += rows.Sum(r => r.Elements(S + "c").Count());
      if (cells > 250000) throw new InvalidDataException("Workbook exceeds 250,000 cells. Open this workbook in a spreadsheet application.");
      // Width is the highest column letter referenced, and cells without a reference add 0.
      int width = rows.SelectMany(r => r.Elements(S + "c")).Select(c => Column((string)c.Attribute("r"))).DefaultIfEmpty(0).Max();
      if (width > 512) throw new InvalidDataException("Workbook exceeds 512 columns.");
      // index counts only rendered sheets, so each tab's data-sheet matches its table's data-page.
      index++; tabs.Append("<button role='tab' data-sheet='" + index + "'>" + H((string)sheet.Attribute("name")) + "</button>");
      tables.Append("<main class='sheet section' data-page='" + index + "' hidden><table><thead><tr><th></th>");
      for (int c = 1; c <= width; c++) tables.Append("<th>" + ColumnName(c) + "</th>");
      tables.Append("</tr></thead><tbody>");
      foreach (var row in rows) {
        ct.ThrowIfCancellationRequested(); tables.Append("<tr><th>" + H((string)row.Attribute("r")) + "</th>");
        int pos = 1;
        foreach (var cell in row.Elements(S + "c")) {
          int col = Column((string)cell.Attribute("r"));
          // pos is the next column to fill, and gaps are padded with empty cells. A cell with no
          // reference or one behind pos is placed at the current position.
          for (; pos < col; pos++) tables.Append("<td></td>");
          var type = (string)cell.Attribute("t"); var value = (string)cell.Element(S + "v") ?? "";
          // A non-numeric or out-of-range shared string index shows as empty.
          if (type == "s") value = int.TryParse(value, out var si) && si >= 0 && si < strings.Length ? strings[si] : "";
          else if (type == "inlineStr") value = CellText(cell);
          else if (type == "b") value = value == "1" ? (ru ? "ИСТИНА" : "TRUE") : (ru ? "ЛОЖЬ" : "FALSE");
          else {
            // A style index past the array means format 0, which leaves the number as stored.
            int xf = (int?)cell.Attribute("s") ?? 0, format = xf < numberFormats.Length ? numberFormats[xf] : 0;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) {
              // Built-in formats 14–22 are treated as dates, and 18–21 as times only. An invalid
              // serial throws inside the try and keeps the raw text. Format 9 turns 0.25 into
              // "25%", and format 10 turns 0.125 into "12.50%".
              if (format >= 14 && format <= 22) { try { var d = DateTime.FromOADate(n + (epoch1904 ? 1462 : 0)); value = d.ToString(format >= 18 && format <= 21 ? "HH:mm:ss" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture); } catch { } }
              else if (format == 9 || format == 10) value = (n * 100).ToString(format == 9 ? "0" : "0.00", CultureInfo.InvariantCulture) + "%";
            }
          }
          // A formula without a saved value shows a placeholder. The tooltip shows "=" plus the
          // formula, or otherwise the cell reference.
          string formula = (string)cell.Element(S + "f"); if (formula != null && cell.Element(S + "v") == null) value = ru ? "Нет сохранённого результата" : "No saved result";
          tables.Append("<td title='" + H(formula == null ? (string)cell.Attribute("r") : "=" + formula) + "'>" + H(value) + "</td>"); pos++;
        }
        tables.Append("</tr>");
      }
      tables.Append("</tbody></table></main>");
    }
    // A workbook whose sheets are all hidden or unresolvable is rejected here, not rendered empty.
    if (index == 0) throw new InvalidDataException("Workbook has no visible sheets.");
    // The tab bar precedes all sheet tables in the output.
    return tabs.Append("</nav>").Append(tables).ToString();
  }
}
