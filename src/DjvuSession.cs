/*
 * Renders pages of a DjVu file into frozen WPF bitmaps by running external tools, and keeps
 * rendered pages in a small per-page cache. Initialize must run first, because it sets Count,
 * which Page uses for its range check. Page renders one page at a time behind a one-slot
 * semaphore, writing a TIFF into the session's work directory, decoding it, then deleting the
 * file. Dispose cancels work in progress, clears the cache and removes the work directory once the
 * semaphore is free.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

public sealed class DjvuSession : IDisposable
{
 public readonly string Source, Work;

 public int Count { get; private set; }

 public int RenderedPages { get; private set; }

 public int CachedPages {

  get { lock (cache) return cache.Count; }

 }

 private readonly CancellationTokenSource lifetime = new CancellationTokenSource();

 private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

 private readonly Dictionary<int, BitmapSource> cache = new Dictionary<int, BitmapSource>();

 private bool disposed;

 public DjvuSession(string source)
 {
  Source = Path.GetFullPath(source);

  Work = BookFormats.NewWorkDirectory();
 }

 public async Task Initialize(CancellationToken token)
 {
  using (CancellationTokenSource operation = CancellationTokenSource.CreateLinkedTokenSource(token, lifetime.Token))
  {

   string output = await BookFormats.Run(BookFormats.Engine("djvused.exe"), new[] { "-e", "n", Source }, operation.Token);

   // The trimmed output must parse as an integer from 1 to 100000, or the file is rejected.
   if (!int.TryParse(output.Trim(), out int count) || count < 1 || count > 100000)

    throw new InvalidDataException("DjVu: invalid page count.");

   Count = count;
  }
 }

 public async Task<BitmapSource> Page(int page, CancellationToken token)
 {
  if (page < 1 || page > Count) throw new ArgumentOutOfRangeException(nameof(page));

  using (CancellationTokenSource operation = CancellationTokenSource.CreateLinkedTokenSource(token, lifetime.Token))
  {
   CancellationToken operationToken = operation.Token;

   await gate.WaitAsync(operationToken);

   string path = Path.Combine(Work, "page-" + page + ".tif");

   try

   {

    operationToken.ThrowIfCancellationRequested();

    // The cache is checked only after taking the gate, so a second caller waiting on the same page
    // gets the first caller's bitmap instead of rendering it again.
    lock (cache)
     if (cache.TryGetValue(page, out BitmapSource cached)) return cached;

    await BookFormats.Run(BookFormats.Engine("ddjvu.exe"), new[] { "-format=tiff", "-size=1800x2600", "-page=" + page, Source, path }, operationToken);

    BitmapSource image = await Task.Run(delegate

    {

     using (FileStream stream = File.OpenRead(path))
     {

      // OnLoad reads all pixels before the stream closes, and the frozen frame can then be used
      // outside the Task.Run thread.
      TiffBitmapDecoder decoder = new TiffBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

      BitmapFrame frame = decoder.Frames[0];

      frame.Freeze();

      return frame;
     }
    }, operationToken);

    // A cancel that arrives during decoding discards the image without caching it.
    operationToken.ThrowIfCancellationRequested();

    lock (cache)
    {

     cache[page] = image;

     RenderedPages++;

    }
    return image;
   }
  finally

  {
   // Deletion errors are swallowed so the gate is still released.
   try { if (File.Exists(path)) File.Delete(path); } catch { }

   gate.Release();
  }
 }
 }
 public void Trim(int page)
 {

  lock (cache)
   foreach (int key in cache.Keys.Where(p => Math.Abs(p - page) > 2).ToArray()) cache.Remove(key);

 }
 public void Dispose()
 {

  if (disposed) return;

  disposed = true;
  lifetime.Cancel();

  lock (cache)

   cache.Clear();

  Cleanup();
 }

 private async void Cleanup()
 {
  // Waiting for the gate means the directory is not removed while a render still holds it, and
  // Dispose returns without waiting for this.
  await gate.WaitAsync();

  try

  {

   BookFormats.RemoveWork(Work);

  }
  finally

  {

   gate.Release();

  }
 }
}
