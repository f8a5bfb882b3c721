/*
 * Stores per-book bookmarks in a single XML file and builds an about window in WPF code.
 * BookmarkStore keeps no cache, so every call rereads the file and sees the latest saved state.
 * Writes go through Change, which holds a named mutex for the session, loads the root, finds or
 * creates the book element for the full path, applies one edit and swaps the file in through a
 * temporary file. StudioAbout.Create builds the window with labels from the supplied text lookup
 * and refreshes an update status line while the window is open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;

public sealed class BookmarkStore {
 readonly string file;
 public BookmarkStore(string path) { file=path; }
 /// <summary>
 /// A missing file gives an empty bookmarks root instead of an error, so first use needs no setup.
 /// DTD processing is prohibited, external resolution is off and size is capped at 16,000,000
 /// characters. A file whose root is not bookmarks throws InvalidDataException, so Change never
 /// overwrites it.
 /// </summary>
 XElement Read() { if(!File.Exists(file)) return new XElement("bookmarks"); var settings=new XmlReaderSettings{DtdProcessing=DtdProcessing.Prohibit,XmlResolver=null,MaxCharactersInDocument=16000000}; using(var reader=XmlReader.Create(file,settings)) { var x=XElement.Load(reader); if(x.Name!="bookmarks") throw new InvalidDataException("Invalid bookmark file"); return x; } }
 /// <summary>
 /// Compares against the argument's full path and ignores case, so relative and absolute forms of
 /// the same file match; a book with no path attribute reads as null and never matches.
 /// </summary>
 static bool Match(XElement b,string path) { return string.Equals((string)b.Attribute("path"),Path.GetFullPath(path),StringComparison.OrdinalIgnoreCase); }
 /// <summary>
 /// Only the first matching book is read. Missing attributes fall back to defaults, while a missing
 /// id stays null. For example, a mark with only id="a" gives kind "text", Page 1, Paragraph -1,
 /// Ratio 0 and empty view, title and note.
 /// </summary>
 public List<FolioBookmark> List(string path) { var root=Read(); var b=root.Elements("book").FirstOrDefault(x=>Match(x,path)); return b==null? new List<FolioBookmark>(): b.Elements("mark").Select(m=>new FolioBookmark{View=(string)m.Attribute("view")??"",Id=(string)m.Attribute("id"),Title=(string)m.Element("title")??"",Note=(string)m.Element("note")??"",Kind=(string)m.Attribute("kind")??"text",Page=(int?)m.Attribute("page")??1,Paragraph=(int?)m.Attribute("paragraph")??-1,Ratio=(double?)m.Attribute("ratio")??0}).ToList(); }
 /// <summary>
 /// Calls List once per book, so the file is reread each time. Books with a blank path are skipped,
 /// and each mark gets the stored path as its BookPath.
 /// </summary>
 public List<FolioBookmark> All() { var root=Read(); var items=new List<FolioBookmark>(); foreach(var b in root.Elements("book")) { var path=(string)b.Attribute("path"); if(string.IsNullOrWhiteSpace(path)) continue; foreach(var m in List(path)) { m.BookPath=path; items.Add(m); } } return items; }
 /// <summary>
 /// An existing mark with the same id is removed before the new one is appended, so an updated mark
 /// moves to the end of its book's list.
 /// </summary>
 public void Put(string path,FolioBookmark mark) { Change(path,book=>{ var old=book.Elements("mark").FirstOrDefault(m=>(string)m.Attribute("id")==mark.Id); if(old!=null) old.Remove(); book.Add(new XElement("mark",new XAttribute("id",mark.Id),new XAttribute("kind",mark.Kind),new XAttribute("page",mark.Page),new XAttribute("paragraph",mark.Paragraph),new XAttribute("ratio",mark.Ratio),new XAttribute("view",mark.View),new XElement("title",mark.Title),new XElement("note",mark.Note))); }); }
 /// <summary>
 /// ToArray takes the matches before any are removed, so the lazy query isn't walked while the tree
 /// changes. Deleting from an unknown book still adds an empty book element and saves.
 /// </summary>
 public void Delete(string path,string id) { Change(path,book=>{ foreach(var m in book.Elements("mark").Where(m=>(string)m.Attribute("id")==id).ToArray()) m.Remove(); }); }
 /// <summary>
 /// Waits at most five seconds, then throws IOException. An abandoned mutex counts as acquired
 /// because ownership passes to this thread. Reading inside the lock keeps two writers from losing
 /// each other's edits. The save goes to a uniquely named temp file. File.Replace keeps the prior
 /// file as .bak, and the finally removes a leftover temp if saving or swapping fails.
 /// </summary>
 void Change(string path,Action<XElement> action) { using(var mutex=new System.Threading.Mutex(false,@"Local\FolioBookmarks150")) { var locked=false; try { try { locked=mutex.WaitOne(TimeSpan.FromSeconds(5)); } catch(System.Threading.AbandonedMutexException) { locked=true; } if(!locked) throw new IOException("Bookmarks are busy"); var root=Read(); var book=root.Elements("book").FirstOrDefault(b=>Match(b,path)); if(book==null) { book=new XElement("book",new XAttribute("path",Path.GetFullPath(path))); root.Add(book); } action(book); Directory.CreateDirectory(Path.GetDirectoryName(file)); var temp=file+"."+Guid.NewGuid().ToString("N")+".tmp"; try { root.Save(temp); if(File.Exists(file)) File.Replace(temp,file,file+".bak"); else File.Move(temp,file);} finally { if(File.Exists(temp)) File.Delete(temp); } } finally { if(locked) mutex.ReleaseMutex(); } } }
}

public static class StudioAbout {
 /// <summary>
 /// Returns the window without showing it, so the caller chooses Show or ShowDialog. owner must be
 /// non-null because its FlowDirection is read, which mirrors the layout for right-to-left owners.
 /// </summary>
 public static Window Create(Window owner,string product,string version,string description,System.Windows.Media.ImageSource logo,Func<string,string> text,Action checkUpdates,Func<string> updateStatus) {
  var panelBrush=(System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#ede6d9");
  var dimBrush=(System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#bdb5a8");
  var goldBrush=(System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#e8b867");
  // The height follows the content but stays 40 below the work area; beyond that the ScrollViewer
  // scrolls.
  var dialog=new Window {Title=text("about")+" — "+product,Owner=owner,Width=520,SizeToContent=SizeToContent.Height,MaxHeight=SystemParameters.WorkArea.Height-40,WindowStartupLocation=WindowStartupLocation.CenterOwner,ResizeMode=ResizeMode.NoResize,Background=(System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#181715"),Foreground=panelBrush,FontFamily=new System.Windows.Media.FontFamily("Segoe UI"),FlowDirection=owner.FlowDirection,ShowInTaskbar=false};
  var body=new StackPanel {Margin=new Thickness(30)};
  dialog.Content=new ScrollViewer {Content=body,VerticalScrollBarVisibility=ScrollBarVisibility.Auto};
  var header=new StackPanel {Orientation=Orientation.Horizontal};
  body.Children.Add(header);
  header.Children.Add(new System.Windows.Controls.Image {Source=logo,Width=56,Height=56,Margin=new Thickness(0,0,18,0)});
  var titles=new StackPanel();
  header.Children.Add(titles);
  titles.Children.Add(new TextBlock {Text=product,FontSize=30,FontFamily=new System.Windows.Media.FontFamily("Georgia"),Foreground=goldBrush});
  titles.Children.Add(new TextBlock {Text=text("versionLabel")+" "+version,FontSize=13,Foreground=dimBrush,Margin=new Thickness(0,4,0,0)});
  body.Children.Add(new TextBlock {Text=description,FontSize=15,TextWrapping=TextWrapping.Wrap,LineHeight=24,Margin=new Thickness(0,24,0,24)});
  body.Children.Add(new Border {Height=1,Background=(System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#44403a"),Margin=new Thickness(0,0,0,20)});
  body.Children.Add(new TextBlock {Text="© Jane Doe",FontSize=16,Foreground=panelBrush});
  body.Children.Add(new TextBlock {Text="Sample Works",FontSize=13,Foreground=dimBrush,Margin=new Thickness(0,5,0,12)});
  AddLink(body,"sample-works.example","https://sample-works.example",goldBrush);
  var contact=new StackPanel {Margin=new Thickness(0,8,0,0)};
  body.Children.Add(contact);
  // A read-only TextBox lets the address be selected by hand, and it stays left-to-right even when
  // the window is mirrored.
  var address=new TextBox {Text="jane.doe@sample-works.example",IsReadOnly=true,BorderThickness=new Thickness(0),Background=System.Windows.Media.Brushes.Transparent,Foreground=goldBrush,FontSize=14,Padding=new Thickness(0,4,0,4),FlowDirection=FlowDirection.LeftToRight};
  contact.Children.Add(address); System.Windows.Automation.AutomationProperties.SetName(address,text("emailAddress"));
  // If Clipboard.SetText throws, for example while another process holds the clipboard, the
  // address is focused and selected so it can be copied manually.
  var copy=new Button {Content=text("copyEmail"),HorizontalAlignment=HorizontalAlignment.Left,Padding=new Thickness(10,5,10,5),Margin=new Thickness(0,4,0,0),Foreground=System.Windows.Media.Brushes.Black}; copy.Click+=(sender,args)=>{ try { Clipboard.SetText(address.Text); copy.Content=text("emailCopied");} catch { address.Focus();address.SelectAll();} }; contact.Children.Add(copy);
  var status=new TextBlock {Text=updateStatus(),TextWrapping=TextWrapping.Wrap,FontSize=13,Foreground=dimBrush,Margin=new Thickness(0,22,0,8)}; body.Children.Add(status);
  var actions=new WrapPanel {Margin=new Thickness(0,8,0,0)}; body.Children.Add(actions);
  var check=new Button {Content=text("checkUpdates"),Background=goldBrush,Foreground=System.Windows.Media.Brushes.Black,Padding=new Thickness(14,9,14,9),Margin=new Thickness(0,0,10,0)}; check.Click+=(sender,args)=>checkUpdates(); actions.Children.Add(check);
  var close=new Button {Content=text("close"),Foreground=System.Windows.Media.Brushes.Black,Padding=new Thickness(14,9,14,9),IsCancel=true}; close.Click+=(sender,args)=>dialog.Close(); actions.Children.Add(close);
  // Polls updateStatus every 250 ms on the UI thread, so progress started by checkUpdates appears
  // without callbacks. Stopping on Closed ends the polling once the window is gone.
  var timer=new System.Windows.Threading.DispatcherTimer {Interval=TimeSpan.FromMilliseconds(250)}; timer.Tick+=(sender,args)=>status.Text=updateStatus(); timer.Start(); dialog.Closed+=(sender,args)=>timer.Stop();
  // Closes on Escape wherever focus is and marks the key handled so no other handler sees it.
  dialog.PreviewKeyDown+=(sender,e)=>{ if(e.Key==Key.Escape) { dialog.Close(); e.Handled=true; } };
  return dialog;
 }
 /// <summary>
 /// UseShellExecute hands the address to the system's default handler. A launch failure is shown in
 /// a message box, and the event is marked handled either way.
 /// </summary>
 static void AddLink(Panel body,string text,string url,System.Windows.Media.Brush color) { var p=new TextBlock {Margin=new Thickness(0,4,0,4),FontSize=14}; var link=new Hyperlink(new Run(text)) {Foreground=color,NavigateUri=new Uri(url)}; link.RequestNavigate+=(sender,e)=> { try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri){UseShellExecute=true}); } catch(Exception ex) { MessageBox.Show(ex.Message); } e.Handled=true; }; p.Inlines.Add(link); body.Children.Add(p); }
}
