/*
 * Turns a supported book file into one the viewer can open: FB2 and PDF pass through unchanged, a
 * ZIP holding one FB2 is unpacked, EPUB is handed to EpubReader, and DjVu is converted to PDF by
 * bundled command-line tools. Callers create a fresh work folder with NewWorkDirectory, give it to
 * Prepare for any files it writes, and later delete it with RemoveWork. External tools go through
 * Run, which passes each stderr line to a callback that Prepare uses to report page progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

public static class BookFormats {
  public static readonly string[] Inputs = { "fb2", "pdf", "epub", "djvu", "djv", "zip", "docx", "xlsx" };
  /// <summary>
  /// Progress snapshot; Total stays 0 when the page count could not be read, and Finalizing marks
  /// the final TIFF-to-PDF step.
  /// </summary>
  public sealed class Loading { public int Page, Total; public bool Finalizing; }

  public static string Extension(string p) {
    return Path.GetExtension(p).TrimStart('.').ToLowerInvariant();
  }

  // Локальные программы лежат не в PATH, а рядом с Folio.
  public static string Engine(string name) {
    var local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "engines", "djvu", name);
    // Yields null when the bundled tool is missing; Run turns a null path into an error.
    return new[] { local }.FirstOrDefault(p => !string.IsNullOrEmpty(p) && File.Exists(p));
  }

  public static string[] AvailableInputs() {
    // DjVu extensions are offered only when ddjvu.exe is present.
    return Inputs.Where(e => (e != "djvu" && e != "djv") || Engine("ddjvu.exe") != null).ToArray();
  }
  public static string NewWorkDirectory() {
    var dir = Path.Combine(Path.GetTempPath(), "PellatecStudio", "Folio", Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(dir);
    return dir;
  }
  public static string Quote(string value) {
    // Quotes one argument for a Windows command line: backslashes before a quote are doubled and
    // the quote escaped, and trailing backslashes are doubled so they do not escape the closing
    // quote, e.g. c:\dir\ becomes "c:\dir\\".
    return "\"" + Regex.Replace(value, @"(\\*)" + "\"", @"$1$1\" + "\"") + Regex.Match(value, @"\\*$").Value + "\"";
  }

  public static async Task<string> Run(string exe, string[] args, CancellationToken token, Action<string> line = null) {
    token.ThrowIfCancellationRequested();
    if (exe == null) throw new InvalidOperationException("Не найден модуль чтения DjVu. Распакуйте архив Folio целиком.");
    var start = new ProcessStartInfo(exe, string.Join(" ", args.Select(Quote))) {
      UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true,
      StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8,
      WorkingDirectory = Path.GetDirectoryName(exe)
    };
    using (var process = new Process { StartInfo = start }) {
      process.Start();
      // Both pipes are drained at the same time, so a child that fills either pipe buffer cannot
      // stall while waiting for the other to be read.
      var standard = process.StandardOutput.ReadToEndAsync();
      var error = ReadError(process.StandardError, line);
      // Cancellation kills the process; errors are ignored because it may exit between the check
      // and the kill.
      using (token.Register(() => { try { if (!process.HasExited) process.Kill(); } catch { } }))
        await Task.Run(() => process.WaitForExit());
      // Checked before the exit code, so a killed process surfaces as cancellation rather than as
      // a conversion failure.
      token.ThrowIfCancellationRequested();
      var result = await standard;
      var errorText = await error;
      // Only the last 1000 characters of stderr go into the message.
      if (process.ExitCode != 0)
        throw new InvalidDataException("Не удалось преобразовать файл. Возможно, он повреждён или защищён DRM.\n" +
          (errorText.Length > 1000 ? errorText.Substring(errorText.Length - 1000) : errorText));
      return result;
    }
  }

  private static async Task<string> ReadError(StreamReader reader, Action<string> line) {
    var builder = new StringBuilder();
    for (string value; (value = await reader.ReadLineAsync().ConfigureAwait(false)) != null;) {
      if (line != null) line(value);
      builder.AppendLine(value);
      // Trims from the front, so only roughly the newest 4096 characters are kept.
      if (builder.Length > 4096) builder.Remove(0, builder.Length - 4096);
    }
    return builder.ToString();
  }

  // Преобразует любую книгу в файл, который умеет читать viewer. Возвращает путь к нему.
  // ZIP с единственным fb2 разворачивается сюда же, прежде чем открыть книгу.
  public static async Task<string> Prepare(string source, string work, CancellationToken token,
    IProgress<Loading> progress = null) {
    var kind = Extension(source);
    if (!Inputs.Contains(kind)) throw new InvalidDataException("Формат не поддерживается: " + kind);
    // These two formats are returned as their original path, with nothing written to work.
    if (kind == "fb2" || kind == "pdf") return source;
    if (kind == "zip") {
      using (var archive = ZipFile.OpenRead(source)) {
        var entries = archive.Entries.Where(e => Extension(e.FullName) == "fb2").ToArray();
        if (entries.Length != 1) throw new InvalidDataException("Архив должен содержать одну книгу FB2.");
        // The declared size is checked first, and the copy loop counts real bytes too, because a
        // header size need not match the data.
        if (entries[0].Length > 256L * 1024 * 1024) throw new InvalidDataException("Книга в архиве слишком велика (больше 256 МБ).");
        var extracted = Path.Combine(work, "book.fb2");
        using (var input = entries[0].Open())
        using (var file = File.Create(extracted)) {
          var buffer = new byte[81920];
          long copied = 0;
          for (int n; (n = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0;) {
            copied += n;
            if (copied > 256L * 1024 * 1024) throw new InvalidDataException("Книга слишком велика.");
            await file.WriteAsync(buffer, 0, n, token);
          }
        }
        return extracted;
      }
    }
    // Runs on the thread pool, since the EPUB conversion call is synchronous.
    if (kind == "epub") return await Task.Run(() => EpubReader.Prepare(source, work, token), token);
    var output = Path.Combine(work, "book.pdf");
    int pageCount = 0;
    var info = Engine("djvused.exe");
    if (info != null) {
      var count = await Run(info, new[] { "-e", "n", Path.GetFullPath(source) }, token);
      // A failed parse leaves pageCount at 0, so progress shows pages without a total.
      int.TryParse(count.Trim(), out pageCount);
    }
    if (progress != null) progress.Report(new Loading { Total = pageCount });
    Action<string> line = text => {
      // Lines like "-------- page 12 -------" from ddjvu -verbose give the current page.
      var match = Regex.Match(text, @"^-------- page (\d+) -------");
      int page;
      if (match.Success && int.TryParse(match.Groups[1].Value, out page) && progress != null)
        progress.Report(new Loading { Page = page, Total = pageCount });
      if (text.StartsWith("Converting temporary TIFF to PDF", StringComparison.Ordinal) && progress != null)
        progress.Report(new Loading { Page = pageCount, Total = pageCount, Finalizing = true });
    };
    // If ddjvu.exe is missing, Engine returns null and Run throws before starting anything.
    await Run(Engine("ddjvu.exe"), new[] { "-verbose", "-format=pdf", Path.GetFullPath(source), output }, token, line);
    if (!File.Exists(output) || new FileInfo(output).Length == 0)
      throw new InvalidDataException("Не удалось открыть DjVu.");
    return output;
  }

  public static void RemoveWork(string path) {
    try {
      // The trailing separator keeps a sibling folder whose name merely begins with the same text
      // from matching, so only folders under the temporary root are deleted.
      var root = Path.GetFullPath(Path.Combine(Path.GetTempPath(), "PellatecStudio", "Folio")) + Path.DirectorySeparatorChar;
      if (path != null && Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase) &&
          Directory.Exists(path)) Directory.Delete(path, true);
    } catch { }
  }
}
