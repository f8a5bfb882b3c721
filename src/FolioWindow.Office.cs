using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Microsoft.Web.WebView2.Core;

/// <summary>DOCX and XLSX: OfficeReader's HTML and the web files, served to a WebView2 from one origin.</summary>
public sealed partial class FolioWindow {
  const string OfficeHost = "folio-office.invalid";
  /// <summary>The open document's token, and the page that office.js last posted with it.</summary>
  string officeToken;
  int officePage = 1;

  async Task OpenOffice(CancellationToken token) {
    string path = bookPath, code = language, secret = Guid.NewGuid().ToString("N");
    work = BookFormats.NewWorkDirectory();
    var html = await Task.Run(() => OfficeReader.Render(path, secret, code, token), token);
    token.ThrowIfCancellationRequested();
    File.WriteAllText(Path.Combine(work, "index.html"), html, Encoding.UTF8);
    Directory.CreateDirectory(Path.Combine(work, "web"));
    foreach (var name in new[] { "office.css", "office.js" })
      File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web", name), Path.Combine(work, "web", name));
    officeToken = secret;
    officePage = 1;
    var browser = await NewWebView(token);
    browser.CoreWebView2.SetVirtualHostNameToFolderMapping(OfficeHost, work, CoreWebView2HostResourceAccessKind.Deny);
    browser.CoreWebView2.WebMessageReceived += (s, e) => OfficeMessage(e.WebMessageAsJson);
    browser.CoreWebView2.NavigationCompleted += (s, e) => Status(e.IsSuccess ? Path.GetFileName(path) : T("openError") + ": " + e.WebErrorStatus);
    view = "office";
    Status(T("loadingDisplay"));
    browser.CoreWebView2.Navigate("https://" + OfficeHost + "/index.html");
  }

  /// <summary>Keeps the page of a {token, page} message whose token is the open document's.</summary>
  void OfficeMessage(string json) {
    try {
      var message = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
      object token, page;
      if (message != null && message.TryGetValue("token", out token) && token as string == officeToken && message.TryGetValue("page", out page) && page is int) officePage = (int)page;
    } catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException) { }
  }
}
