using System;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

/// <summary>DjVu: pages through DjvuSession, search through DjvuTextIndex, print through DjvuPrintPaginator.</summary>
public sealed partial class FolioWindow {
  DjvuSession session;
  Task<DjvuTextIndex> indexing;
  int pageNumber;
  Image pageImage;
  ScrollViewer pageScroll;
  TextBox pageBox, searchBox;
  ListBox matchList;

  async Task OpenDjvu(CancellationToken token) {
    var opened = session = new DjvuSession(bookPath);
    await opened.Initialize(token);
    token.ThrowIfCancellationRequested();
    var tools = new WrapPanel { Margin = new Thickness(8, 0, 8, 6) };
    tools.Children.Add(Button("previousPage", () => ShowPage(pageNumber - 1), bookLabels));
    pageBox = new TextBox { Width = 60, VerticalContentAlignment = VerticalAlignment.Center };
    Label(bookLabels, () => pageBox.ToolTip = T("pageJump"));
    pageBox.KeyDown += (s, e) => { int n; if (e.Key == Key.Enter && int.TryParse(pageBox.Text, out n)) ShowPage(n); };
    tools.Children.Add(pageBox);
    var total = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 12, 0) };
    Label(bookLabels, () => total.Text = Format("pageTotal", opened.Count));
    tools.Children.Add(total);
    tools.Children.Add(Button("nextPage", () => ShowPage(pageNumber + 1), bookLabels));
    tools.Children.Add(Button("fitWidth", () => pageImage.Width = pageScroll.ViewportWidth, bookLabels));
    tools.Children.Add(Button("print", Print, bookLabels));
    searchBox = new TextBox { Width = 220, Margin = new Thickness(12, 0, 6, 0), VerticalContentAlignment = VerticalAlignment.Center };
    Label(bookLabels, () => searchBox.ToolTip = T("find"));
    searchBox.KeyDown += (s, e) => { if (e.Key == Key.Enter) Search(); };
    tools.Children.Add(searchBox);
    tools.Children.Add(Button("find", Search, bookLabels));
    matchList = new ListBox { Width = 300 };
    matchList.SelectionChanged += (s, e) => { var match = matchList.SelectedItem as DjvuMatch; if (match != null) ShowPage(match.Page); };
    pageImage = new Image { Stretch = System.Windows.Media.Stretch.Uniform };
    pageScroll = new ScrollViewer { Content = pageImage, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
    var panel = new DockPanel();
    DockPanel.SetDock(tools, Dock.Top);
    DockPanel.SetDock(matchList, Dock.Right);
    panel.Children.Add(tools);
    panel.Children.Add(matchList);
    panel.Children.Add(pageScroll);
    host.Content = panel;
    view = "djvu";
    ShowPage(1);
  }

  async void ShowPage(int n) {
    var shown = session;
    if (shown == null) return;
    n = Math.Max(1, Math.Min(shown.Count, n));
    pageNumber = n;
    pageBox.Text = n.ToString();
    Status(Format("djvuLoadingPage", n, shown.Count));
    try {
      var bitmap = await shown.Page(n, CancellationToken.None);
      if (shown != session || n != pageNumber) return;
      pageImage.Source = bitmap;
      shown.Trim(n);
      Status(Format("djvuPage", n, shown.Count));
    } catch (Exception ex) {
      if (shown == session && !(ex is OperationCanceledException)) Status(T("openError") + ": " + ex.Message);
    }
  }

  /// <summary>The first search reads the text layer once; later ones search it.</summary>
  async void Search() {
    var searched = session;
    try {
      if (indexing == null) { Status(T("djvuIndexing")); indexing = DjvuTextIndex.Load(searched.Source, searched.Count, CancellationToken.None); }
      var index = await indexing;
      if (searched != session) return;
      if (!index.HasText) { Status(T("djvuNoText")); return; }
      if (string.IsNullOrWhiteSpace(searchBox.Text)) { Status(T("djvuSearchPrompt")); return; }
      var matches = index.Find(searchBox.Text).ToList();
      matchList.ItemsSource = matches;
      Status(Format("djvuMatches", matches.Count));
    } catch (Exception ex) {
      if (searched != session) return;
      indexing = null;
      Status(T("openError") + ": " + ex.Message);
    }
  }

  /// <summary>Renders each page to a TIFF in the session's work folder, then prints them.</summary>
  async void Print() {
    var printed = session;
    var dialog = new PrintDialog();
    if (dialog.ShowDialog() != true) return;
    try {
      var files = new string[printed.Count];
      for (int n = 1; n <= printed.Count; n++) {
        Status(Format("printPreparing", n, printed.Count));
        files[n - 1] = Path.Combine(printed.Work, "print-" + n + ".tif");
        await BookFormats.Run(BookFormats.Engine("ddjvu.exe"), new[] { "-format=tiff", "-page=" + n, printed.Source, files[n - 1] }, CancellationToken.None);
      }
      var size = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
      var area = dialog.PrintQueue.GetPrintCapabilities(dialog.PrintTicket).PageImageableArea;
      dialog.PrintDocument(new DjvuPrintPaginator(files, size, area == null ? new Rect(size) : new Rect(area.OriginWidth, area.OriginHeight, area.ExtentWidth, area.ExtentHeight)), Path.GetFileName(printed.Source));
      Status(Format("djvuPage", pageNumber, printed.Count));
    } catch (Exception) {
      Status(T("printError"));
    }
  }
}
