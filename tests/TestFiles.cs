using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

/// <summary>Temporary folders, small archives and DjVu books for the tests.</summary>
static class TestFiles {
  public static string Folder() {
    var dir = Path.Combine(Path.GetTempPath(), "folio-tests", Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(dir);
    return dir;
  }

  /// <summary>Writes a ZIP whose entries are name, content pairs; content is a string or bytes.</summary>
  public static string Zip(string path, params object[] entries) {
    using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
      for (int i = 0; i < entries.Length; i += 2)
        using (var s = zip.CreateEntry((string)entries[i]).Open()) {
          var data = entries[i + 1] as byte[] ?? Encoding.UTF8.GetBytes((string)entries[i + 1]);
          s.Write(data, 0, data.Length);
        }
    return path;
  }

  public static void Run(string exe, string args, string dir) {
    using (var p = Process.Start(new ProcessStartInfo(exe, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true })) {
      var error = p.StandardError.ReadToEnd();
      p.WaitForExit();
      if (p.ExitCode != 0) throw new Exception(exe + ": " + error);
    }
  }

  /// <summary>
  /// A three-page DjVu made with DjVuLibre's tools: pages 1 and 3 carry a text layer, page 2 has none.
  /// </summary>
  public static string Djvu() {
    var dir = Folder();
    File.WriteAllText(Path.Combine(dir, "page.pbm"), "P1\n8 8\n" + string.Concat(new string('1', 64).ToCharArray().Select((c, i) => i % 8 == 7 ? "1\n" : "1 ")));
    foreach (var n in new[] { 1, 2, 3 }) Run("cjb2", "page.pbm p" + n + ".djvu", dir);
    Run("djvm", "-c book.djvu p1.djvu p2.djvu p3.djvu", dir);
    File.WriteAllText(Path.Combine(dir, "text.dsed"),
      "select 1\nset-txt\n(page 0 0 8 8 (line 0 0 8 8 \"Hello world\"))\n.\n" +
      "select 3\nset-txt\n(page 0 0 8 8 (line 0 0 8 8 \"Goodbye, hello again\"))\n.\nsave\n");
    Run("djvused", "-f text.dsed book.djvu", dir);
    return Path.Combine(dir, "book.djvu");
  }
}
