using System;
using System.Windows;

/// <summary>Folio's main window, built in code as StudioAbout is.</summary>
public sealed partial class FolioWindow : Window {
  /// <summary>
  /// The helper copy that PrepareWorker starts is given --apply-update PLAN. Otherwise the files
  /// named on the command line open in the main window.
  /// </summary>
  [STAThread]
  public static void Main(string[] args) {
    if (args.Length == 2 && args[0] == "--apply-update") { FolioUpdating.UpdateInstaller.Apply(args[1]); return; }
    new Application().Run(new FolioWindow(args));
  }

  public FolioWindow(string[] files) { Title = "Folio"; }
}
