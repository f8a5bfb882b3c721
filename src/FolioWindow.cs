using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

/// <summary>
/// Folio's main window, built in code as StudioAbout is. It opens one book at a time and routes it
/// to the FB2 viewer, a WebView2 (PDF, DOCX, XLSX) or the DjVu view.
/// </summary>
public sealed partial class FolioWindow : Window {
  /// <summary>Per-user data: the WebView2 profile, bookmarks and the time of the last update check.</summary>
  static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PellatecStudio", "Folio");
  const string RuntimeLink = "https://developer.microsoft.com/microsoft-edge/webview2/";
  string language = FolioText.InitialLanguage();
  /// <summary>Relabel runs these whenever the language changes; bookLabels go with the open book.</summary>
  readonly List<Action> labels = new List<Action>(), bookLabels = new List<Action>();
  readonly ContentControl host = new ContentControl();
  readonly TextBlock status = new TextBlock { Margin = new Thickness(10, 4, 10, 4), TextWrapping = TextWrapping.Wrap };
  readonly Button cancel, updateButton;
  /// <summary>The open book: its full path, its view ("fb2", "pdf", "office" or "djvu") and its work folder.</summary>
  string bookPath, view, work;
  CancellationTokenSource loading;
  Fb2Viewer fb2;
  WebView2 web;
  string pdfUri;

  /// <summary>
  /// The helper copy that PrepareWorker starts is given --apply-update PLAN. Otherwise the files
  /// named on the command line open in the main window.
  /// </summary>
  [STAThread]
  public static void Main(string[] args) {
    if (args.Length == 2 && args[0] == "--apply-update") { FolioUpdating.UpdateInstaller.Apply(args[1]); return; }
    new Application().Run(new FolioWindow(args));
  }

  public FolioWindow(string[] files) {
    Title = "Folio"; Width = 1100; Height = 800; AllowDrop = true;
    var bar = new WrapPanel { Margin = new Thickness(8, 6, 8, 6) };
    bar.Children.Add(Button("open", OpenDialog, labels));
    bar.Children.Add(Button("bookmarkAdd", AddBookmark, labels));
    bar.Children.Add(Button("bookmarks", ShowBookmarks, labels));
    bar.Children.Add(Button("about", ShowAbout, labels));
    var languageLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 6, 0) };
    Label(labels, () => languageLabel.Text = T("language"));
    bar.Children.Add(languageLabel);
    var chooser = new ComboBox { ItemsSource = FolioText.Names, SelectedIndex = Array.IndexOf(FolioText.Codes, language), MinWidth = 120 };
    chooser.SelectionChanged += (s, e) => ChangeLanguage(FolioText.Codes[chooser.SelectedIndex]);
    bar.Children.Add(chooser);
    bar.Children.Add(cancel = Button("cancel", () => { if (loading != null) loading.Cancel(); }, labels));
    cancel.Visibility = Visibility.Collapsed;
    bar.Children.Add(updateButton = new Button { Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(12, 0, 0, 0), Visibility = Visibility.Collapsed });
    updateButton.Click += (s, e) => { if (updateState == "autoReady") Install(); else OfferUpdate(); };
    labels.Add(ShowUpdate);
    var dock = new DockPanel();
    DockPanel.SetDock(bar, Dock.Top);
    DockPanel.SetDock(status, Dock.Bottom);
    dock.Children.Add(bar);
    dock.Children.Add(status);
    dock.Children.Add(host);
    Content = dock;
    Drop += (s, e) => { var dropped = e.Data.GetData(DataFormats.FileDrop) as string[]; if (dropped != null && dropped.Length > 0) Open(dropped[0]); };
    PreviewKeyDown += Keys;
    Closed += (s, e) => CloseBook();
    Relabel();
    Loaded += (s, e) => { if (files.Length > 0) Open(files[0]); StartupCheck(); };
  }

  string T(string key) { return FolioText.Get(language, key); }
  string Format(string key, params object[] values) { return string.Format(T(key), values); }
  void Status(string text) { status.Text = text; }

  void Label(List<Action> into, Action apply) { apply(); into.Add(apply); }
  Button Button(string key, Action click, List<Action> into = null) {
    var button = new Button { Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 0, 6, 0), Content = T(key) };
    button.Click += (s, e) => click();
    if (into != null) into.Add(() => button.Content = T(key));
    return button;
  }

  /// <summary>A small dialog over this window, holding panel.</summary>
  Window Dialog(string title, Panel panel) {
    panel.Margin = new Thickness(16);
    return new Window { Title = title, Owner = this, Width = 440, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner, FlowDirection = FlowDirection, ShowInTaskbar = false, Content = panel };
  }

  void ChangeLanguage(string code) {
    if (code == language) return;
    language = code;
    FolioText.SaveLanguage(code);
    Relabel();
    if (view == "pdf") Status(T("pdfLanguageNotice"));
  }

  void Relabel() {
    FlowDirection = language == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
    foreach (var apply in labels.Concat(bookLabels)) apply();
    if (bookPath == null) ShowWelcome();
  }

  void ShowWelcome() {
    var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, MaxWidth = 640 };
    panel.Children.Add(new TextBlock { Text = T("welcomeTitle"), FontSize = 32, FontFamily = new FontFamily("Georgia"), TextWrapping = TextWrapping.Wrap });
    panel.Children.Add(new TextBlock { Text = T("welcomeBody"), FontSize = 18, Margin = new Thickness(0, 16, 0, 8), TextWrapping = TextWrapping.Wrap });
    panel.Children.Add(new TextBlock { Text = T("welcomeFeatures"), FontSize = 14, Foreground = Brushes.Gray });
    host.Content = panel;
    Status(T("idle"));
  }

  void Keys(object sender, KeyEventArgs e) {
    var control = Keyboard.Modifiers == ModifierKeys.Control;
    if (control && e.Key == Key.O) OpenDialog();
    else if (control && e.Key == Key.F) { Find(); if (web != null) return; }
    else if (control && e.Key == Key.D) AddBookmark();
    else if (control && e.Key == Key.B) ShowBookmarks();
    else if (e.Key == Key.F11) {
      var full = WindowStyle != WindowStyle.None;
      WindowStyle = full ? WindowStyle.None : WindowStyle.SingleBorderWindow;
      WindowState = full ? WindowState.Maximized : WindowState.Normal;
    }
    else return;
    e.Handled = true;
  }

  void Find() {
    if (fb2 != null) ApplicationCommands.Find.Execute(null, fb2);
    else if (view == "djvu") searchBox.Focus();
    else if (web != null) web.Focus();
  }

  void OpenDialog() {
    var dialog = new Microsoft.Win32.OpenFileDialog { Filter = T("library") + "|" + string.Join(";", BookFormats.AvailableInputs().Select(x => "*." + x)) + "|" + T("allFiles") + "|*.*" };
    if (dialog.ShowDialog(this) == true) Open(dialog.FileName);
  }

  async void Open(string path) { await OpenBook(path); }

  /// <summary>
  /// Lets the open book go, then opens path in the view its kind needs. True when the book shows.
  /// </summary>
  async Task<bool> OpenBook(string path) {
    CloseBook();
    if (!File.Exists(path)) { Status(T("fileMissing")); return false; }
    var run = loading = new CancellationTokenSource();
    bookPath = Path.GetFullPath(path);
    var kind = BookFormats.Extension(path);
    Title = "Folio — " + Path.GetFileName(path);
    Status(Format("loadingFile", Path.GetFileName(path)));
    cancel.Visibility = Visibility.Visible;
    try {
      if (kind == "docx" || kind == "xlsx") await OpenOffice(run.Token);
      else if (kind == "djvu" || kind == "djv") await OpenDjvu(run.Token);
      else {
        work = BookFormats.NewWorkDirectory();
        Status(T("loadingPrepare"));
        var prepared = await BookFormats.Prepare(bookPath, work, run.Token);
        run.Token.ThrowIfCancellationRequested();
        if (BookFormats.Extension(prepared) == "pdf") await OpenPdf(prepared, run.Token);
        else {
          host.Content = fb2 = new Fb2Viewer(prepared, T, Status);
          view = "fb2";
          Status(Format("bookStatus", fb2.BookTitle, fb2.Sections, fb2.Images));
        }
      }
      return true;
    } catch (Exception ex) {
      if (loading != run) return false;
      CloseBook();
      ShowWelcome();
      Status(ex is OperationCanceledException ? T("idle") : ex is WebView2RuntimeNotFoundException ? Format("runtimeNeeded", RuntimeLink) : T("openError") + ": " + ex.Message);
      return false;
    } finally {
      if (loading == run) loading = null;
      if (loading == null) cancel.Visibility = Visibility.Collapsed;
    }
  }

  /// <summary>Cancels a book still loading and lets the open one go, with its work folder.</summary>
  void CloseBook() {
    if (loading != null) { loading.Cancel(); loading = null; }
    if (session != null) { session.Dispose(); session = null; indexing = null; }
    if (web != null) { web.Dispose(); web = null; }
    fb2 = null; view = null; bookPath = null; host.Content = null;
    bookLabels.Clear();
    BookFormats.RemoveWork(work);
    work = null;
    Title = "Folio";
  }

  /// <summary>A WebView2 in the view, in the interface language, with its data under DataFolder.</summary>
  async Task<WebView2> NewWebView(CancellationToken token) {
    var environment = await CoreWebView2Environment.CreateAsync(null, Path.Combine(DataFolder, "WebView2"), new CoreWebView2EnvironmentOptions { Language = FolioText.CultureName(language) });
    token.ThrowIfCancellationRequested();
    host.Content = web = new WebView2();
    await web.EnsureCoreWebView2Async(environment);
    token.ThrowIfCancellationRequested();
    return web;
  }

  async Task OpenPdf(string file, CancellationToken token) {
    using (var stream = File.OpenRead(file)) {
      var head = new byte[4];
      if (stream.Read(head, 0, 4) != 4 || Encoding.ASCII.GetString(head) != "%PDF") throw new InvalidDataException(T("invalidPdf"));
    }
    Status(T("pdfOpening"));
    var browser = await NewWebView(token);
    browser.CoreWebView2.NavigationCompleted += (s, e) => Status(e.IsSuccess ? Format("pdfStatus", Path.GetFileName(file)) : Format("pdfDisplayError", e.WebErrorStatus));
    view = "pdf";
    pdfUri = new Uri(file).AbsoluteUri;
    browser.CoreWebView2.Navigate(pdfUri);
  }

  void ShowAbout() {
    var blank = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
    StudioAbout.Create(this, "Folio", typeof(FolioWindow).Assembly.GetName().Version.ToString(3), T("aboutBody"), blank, T, CheckUpdates, UpdateStatus).ShowDialog();
  }
}
