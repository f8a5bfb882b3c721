/*
 * Builds minimal .docx and .xlsx packages in a temp folder and checks the HTML that
 * OfficeReader.Render produces. The docx case covers runs, bold, tables and an image resolved
 * through the relationships part. The xlsx case covers shared strings, date styles, formulas with
 * no cached value and hidden sheets.
 */
using System.IO;
using System.Threading;
using Xunit;

public class OfficeTests {
  /// <summary>
  /// These namespace declarations are spliced into each part's root element. The relationships
  /// namespace is what the r:embed and r:id attributes resolve against.
  /// </summary>
  const string Word = "xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main' xmlns:r='http://schemas.openxmlformats.org/officeDocument/2006/relationships'";
  const string Sheet = "xmlns='http://schemas.openxmlformats.org/spreadsheetml/2006/main' xmlns:r='http://schemas.openxmlformats.org/officeDocument/2006/relationships'";

  [Fact]
  public void DocxRendersParagraphsBoldTableAndImage() {
    var path = TestFiles.Zip(Path.Combine(TestFiles.Folder(), "letter.docx"),
      "word/document.xml", "<w:document " + Word + "><w:body>" +
        "<w:p><w:r><w:t>Plain &amp; </w:t></w:r><w:r><w:rPr><w:b/></w:rPr><w:t>bold</w:t></w:r></w:p>" +
        "<w:tbl><w:tr><w:tc><w:p><w:r><w:t>cell</w:t></w:r></w:p></w:tc></w:tr></w:tbl>" +
        "<w:p><w:r><w:drawing><a:blip xmlns:a='urn:drawing' r:embed='rId1'/></w:drawing></w:r></w:p></w:body></w:document>",
      "word/_rels/document.xml.rels", "<Relationships><Relationship Id='rId1' Target='media/dot.png'/></Relationships>",
      "word/media/dot.png", new byte[] { 1, 2, 3 });
    // The token passed in is written into the output as a data-token attribute.
    var html = OfficeReader.Render(path, "t0k", "en", CancellationToken.None);
    Assert.Contains("data-token='t0k'", html);
    Assert.Contains("<p style='text-align:start'><span style=''>Plain &amp; </span><span style='font-weight:bold;'>bold</span></p>", html);
    Assert.Contains("<table><tr><td colspan='1'><p style='text-align:start'><span style=''>cell</span></p></td></tr></table>", html);
    // rId1 is followed to media/dot.png, relative to the word folder, and the image is inlined as
    // a data URI holding the base64 of its bytes.
    Assert.Contains("<img alt='' src='data:image/png;base64,AQID'>", html);
  }

  [Fact]
  public void XlsxRendersVisibleSheetsWithStringsDatesAndUnsavedFormulas() {
    var path = TestFiles.Zip(Path.Combine(TestFiles.Folder(), "book.xlsx"),
      "xl/workbook.xml", "<workbook " + Sheet + "><sheets><sheet name='Shown' r:id='rId1'/><sheet name='Secret' state='hidden' r:id='rId2'/></sheets></workbook>",
      "xl/_rels/workbook.xml.rels", "<Relationships><Relationship Id='rId1' Target='worksheets/sheet1.xml'/><Relationship Id='rId2' Target='worksheets/sheet2.xml'/></Relationships>",
      "xl/sharedStrings.xml", "<sst " + Sheet + "><si><t>Name</t><rPh sb='0' eb='4'><t>ネーム</t></rPh></si></sst>",
      "xl/styles.xml", "<styleSheet " + Sheet + "><cellXfs><xf numFmtId='0'/><xf numFmtId='14'/></cellXfs></styleSheet>",
      "xl/worksheets/sheet1.xml", "<worksheet " + Sheet + "><sheetData><row r='1'><c r='A1' t='s'><v>0</v></c><c r='C1' s='1'><v>45000</v></c><c r='D1'><f>A1+1</f></c></row></sheetData></worksheet>",
      "xl/worksheets/sheet2.xml", "<worksheet " + Sheet + "><sheetData><row r='1'><c r='A1' t='inlineStr'><is><t>hidden text</t></is></c></row></sheetData></worksheet>");
    // The phonetic rPh run is left out, so A1 shows only Name, and the absent B1 renders as an
    // empty cell. C1 uses style 1, whose numFmtId 14 is a built-in date format, so its serial
    // prints as a date. D1 has a formula but no v element, so its title shows the formula and the
    // cell shows a placeholder.
    var html = OfficeReader.Render(path, "t0k", "en", CancellationToken.None);
    Assert.Contains("<button role='tab' data-sheet='1'>Shown</button></nav>", html);
    Assert.Contains("<tr><th>1</th><td title='A1'>Name</td><td></td><td title='C1'>2023-03-15 00:00</td><td title='=A1+1'>No saved result</td></tr>", html);
    Assert.DoesNotContain("Secret", html);
    Assert.DoesNotContain("hidden text", html);
  }
}
