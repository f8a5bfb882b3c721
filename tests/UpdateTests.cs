/*
 * Tests the update path on loopback. It covers reading and validating the release feed,
 * downloading with size and SHA-256 checks ahead of the signature check, refusing package paths
 * that leave the install root, and installing staged files with rollback when the new program does
 * not start. Server returns stored byte arrays by URL path, and feeds are FolioRelease objects
 * serialized to JSON.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using FolioUpdating;
using Xunit;

public class UpdateTests {
  /// <summary>Serves the given paths on 127.0.0.1 until disposed.</summary>
  sealed class Server : IDisposable {
    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, byte[]> files;
    public readonly string Url;
    public Server(Dictionary<string, byte[]> files) {
      this.files = files;
      // Binds to port 0 so the system picks a free port, then releases it so HttpListener can take
      // the same port. Serving then continues in the background.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
      probe.Stop();
      listener.Prefixes.Add(Url);
      listener.Start();
      Task.Run(Serve);
    }
    async Task Serve() {
      while (listener.IsListening) {
        HttpListenerContext context;
        // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
        try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
        byte[] body;
        // Unknown paths get 404, and every response is closed after one request.
        if (files.TryGetValue(context.Request.Url.AbsolutePath, out body)) { context.Response.ContentLength64 = body.Length; context.Response.OutputStream.Write(body, 0, body.Length); }
        else context.Response.StatusCode = 404;
        context.Response.Close();
      }
    }
    public void Dispose() { listener.Close(); }
  }

  /// <summary>
  /// Returns the SHA-256 as 64 lowercase hex characters.
  /// </summary>
  static string Sha(byte[] data) { using (var h = SHA256.Create()) return BitConverter.ToString(h.ComputeHash(data)).Replace("-", "").ToLowerInvariant(); }
  static byte[] Text(string s) { return System.Text.Encoding.UTF8.GetBytes(s); }
  /// <summary>
  /// The defaults are a well-formed 64-character hash and 10 bytes, so each case changes only the
  /// field it tests.
  /// </summary>
  static string Feed(string version, string url = "https://example.invalid/r.zip", string sha = null, long bytes = 10) {
    return new JavaScriptSerializer().Serialize(new FolioRelease { version = version, downloadUrl = url, sha256 = sha ?? new string('a', 64), bytes = bytes });
  }

  [Fact]
  public async Task CheckReadsTheFeedAndComparesVersions() {
    using (var server = new Server(new Dictionary<string, byte[]> { { "/new.json", Text(Feed("9.0")) }, { "/same.json", Text(Feed("1.5.0.0")) } })) {
      var newer = await UpdateService.Check(server.Url + "new.json", CancellationToken.None);
      Assert.Equal("9.0", newer.version);
      Assert.True(newer.IsNewer);
      Assert.False((await UpdateService.Check(server.Url + "same.json", CancellationToken.None)).IsNewer);
    }
  }

  [Fact]
  public void ParseRefusesWhatDownloadCouldNotUse() {
    // Uppercase hex and an http loopback URL are accepted. Each bad feed breaks one rule: it is
    // not JSON, it is null, its version is not numeric, it uses an ftp scheme or a relative URL,
    // its hash has the wrong length or non-hex characters, or its size is zero.
    Assert.Equal(10, UpdateService.Parse(Feed("2.0", "http://127.0.0.1:1/r.zip", new string('F', 64))).bytes);
    foreach (var bad in new[] { "not json", "null", Feed("two"), Feed("2.0", "ftp://example.invalid/r.zip"), Feed("2.0", "/r.zip"),
        Feed("2.0", sha: new string('a', 63)), Feed("2.0", sha: new string('g', 64)), Feed("2.0", bytes: 0) })
      Assert.Throws<InvalidDataException>(() => UpdateService.Parse(bad));
    Assert.Equal(new[] { "1.5.0.0" }, new[] { "1.5", "1.5.0", "1.5.0.0" }.Select(UpdateService.NormalizeVersion).Distinct());
    Assert.NotEqual(UpdateService.NormalizeVersion("1.5.1"), UpdateService.NormalizeVersion("1.5"));
  }

  [Fact]
  public async Task DownloadRefusesMismatchesAndHandsAMatchToTheSignatureCheck() {
    var dir = TestFiles.Folder();
    var zip = File.ReadAllBytes(TestFiles.Zip(Path.Combine(dir, "release.zip"), "Folio.exe", File.ReadAllBytes(typeof(BookFormats).Assembly.Location)));
    var packages = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PellatecStudio", "Folio", "packages");
    using (var server = new Server(new Dictionary<string, byte[]> { { "/release.zip", zip } })) {
      Func<string, long, Task<Exception>> download = async (sha, bytes) => {
        var release = UpdateService.Parse(Feed("9.0", server.Url + "release.zip", sha, bytes));
        return await Record.ExceptionAsync(() => UpdateInstaller.DownloadAsync(release, new Progress<int>(), CancellationToken.None));
      };
      // A wrong hash, or a size off by one, is refused with InvalidDataException. Only the
      // matching pair reaches the signature check.
      Assert.IsType<InvalidDataException>(await download(new string('0', 64), zip.Length));
      Assert.IsType<InvalidDataException>(await download(Sha(zip), zip.Length + 1));
      var signature = await download(Sha(zip), zip.Length);
      // WinVerifyTrust refuses the unsigned build on Windows; here wintrust.dll is absent.
      Assert.True(signature is DllNotFoundException || signature.Message.StartsWith("Подпись"), signature.ToString());
    }
    // None of the three attempts leaves a downloaded package in the packages folder.
    Assert.Empty(Directory.GetFiles(packages, "release.zip", SearchOption.AllDirectories));
  }

  [Fact]
  public void SafePathRefusesPathsOutsideTheRoot() {
    Assert.Equal(Path.Combine("root", "lib", "x.dll"), UpdateInstaller.SafePath("root", "lib/x.dll"));
    // Empty, rooted, backslash, drive-relative, parent-escaping, dot and doubled-slash paths are
    // all refused.
    foreach (var bad in new[] { "", "/etc/x", "lib\\x.dll", "c:x.dll", "../x.dll", "lib/../../x", "./x", "lib//x" })
      Assert.Throws<InvalidDataException>(() => UpdateInstaller.SafePath("root", bad));
  }

  [Fact]
  public void InstallPackageInstallsAndRollsBackWhenTheProgramDoesNotRun() {
    var stage = TestFiles.Folder();
    var root = TestFiles.Folder();
    Directory.CreateDirectory(Path.Combine(stage, "runtime", "lib"));
    File.WriteAllText(Path.Combine(stage, "next.exe"), "new exe");
    File.WriteAllText(Path.Combine(stage, "runtime", "lib", "a.dll"), "new dll");
    var target = Path.Combine(root, "Folio.exe");
    File.WriteAllText(target, "old exe");
    // Manifest keys are paths under the staged runtime folder, and those files are installed
    // relative to the target exe's folder.
    var manifest = new Dictionary<string, string> { { "lib/a.dll", UpdateInstaller.Hash(Path.Combine(stage, "runtime", "lib", "a.dll")) } };

    // A start function that returns null counts as a failed start. The exe is restored, the new
    // library is removed and IOException is thrown.
    Assert.Throws<IOException>(() => UpdateInstaller.InstallPackage(stage, target, manifest, () => null));
    Assert.Equal("old exe", File.ReadAllText(target));
    Assert.False(File.Exists(Path.Combine(root, "lib", "a.dll")));

    // A process that stays alive for three seconds counts as a successful start, so the new files
    // remain.
    UpdateInstaller.InstallPackage(stage, target, manifest, () => Process.Start("sleep", "3"));
    Assert.Equal("new exe", File.ReadAllText(target));
    Assert.Equal("new dll", File.ReadAllText(Path.Combine(root, "lib", "a.dll")));
  }

  [Fact]
  public void RuntimeManifestIsReadFromTheBuiltProgram() {
    // The test assembly carries no runtime manifest, so the result is empty.
    Assert.Empty(UpdateInstaller.RuntimeManifest(typeof(BookFormats).Assembly.Location));
  }
}
