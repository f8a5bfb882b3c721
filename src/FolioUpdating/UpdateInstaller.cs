/*
 * Downloads, verifies and installs a new release of the application, then restarts it.
 * DownloadAsync stages the archive in a fresh per-release folder and calls ExtractVerified, which
 * writes next.exe and a runtime folder once the size, checksum and Authenticode checks pass.
 * PrepareWorker copies the running executable into that folder as updater.exe, writes plan.json
 * and launches it with --apply-update. Apply then runs in that helper process: it rechecks every
 * hash and waits for the parent to exit. InstallPackage swaps the files in with a backup and rolls
 * back if the new program fails to start.
 */
using System; using System.Collections.Generic; using System.Collections.ObjectModel; using System.Diagnostics; using System.IO; using System.IO.Compression; using System.Linq; using System.Net.Http; using System.Net.Security; using System.Reflection; using System.Runtime.InteropServices; using System.Runtime.InteropServices.ComTypes; using System.Security.Cryptography; using System.Security.Cryptography.X509Certificates; using System.Text; using System.Text.RegularExpressions; using System.Threading; using System.Threading.Tasks; using System.Windows; using System.Web.Script.Serialization;
namespace FolioUpdating {
 public static class UpdateInstaller {
  /// <summary>
  /// The manifests cache maps an executable's SHA-256 to the raw JSON of its embedded runtime
  /// manifest; it is shared across threads, so every access takes a lock on it.
  /// </summary>
  public const long MaxArchive=67108864; public const string Publisher="4A91410BBC059BAFF934133F58DBF1922178AAE2"; static readonly Dictionary<string,string> manifests=new Dictionary<string,string>();
  [DllImport("wintrust.dll", ExactSpelling=true)] static extern int WinVerifyTrust(IntPtr window, ref Guid action, ref TrustData data);
  /// <summary>
  /// Produces 64 lowercase hex characters without dashes, the same form RuntimeManifest requires
  /// for manifest values, so plain string equality works between them.
  /// </summary>
  public static string Hash(string file){using(var s=File.OpenRead(file))using(var h=SHA256.Create())return BitConverter.ToString(h.ComputeHash(s)).Replace("-","").ToLowerInvariant();}
  /// <summary>
  /// Three checks must all pass: WinVerifyTrust must return zero, the signing certificate's
  /// thumbprint must equal Publisher, ignoring case, and the file's product name and normalized
  /// file version must match the release. The finally block frees the marshaled path string before
  /// freeing the unmanaged buffer.
  /// </summary>
  public static void VerifyExecutable(string file,string version){var fx=new TrustFile{Size=(uint)Marshal.SizeOf(typeof(TrustFile)),Path=file};var ptr=Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TrustFile)));try{Marshal.StructureToPtr(fx,ptr,false);var td=new TrustData{Size=(uint)Marshal.SizeOf(typeof(TrustData)),UI=2,Choice=1,File=ptr};var g=new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");if(WinVerifyTrust(new IntPtr(-1),ref g,ref td)!=0)throw new InvalidDataException("Подпись программы не прошла проверку Windows.");using(var c=new X509Certificate2(X509Certificate.CreateFromSignedFile(file))){if(!string.Equals(c.Thumbprint,Publisher,StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Обновление подписано другим разработчиком.");}var info=FileVersionInfo.GetVersionInfo(file);if(info.ProductName!="Folio — Pellatec Studio"||UpdateService.NormalizeVersion(info.FileVersion)!=UpdateService.NormalizeVersion(version))throw new InvalidDataException("Версия или название программы в архиве не совпадает с обновлением.");}finally{Marshal.DestroyStructure(ptr,typeof(TrustFile));Marshal.FreeHGlobal(ptr);}}
  /// <summary>
  /// The release is passed through UpdateService.Parse before any folder is created, and redirects
  /// are disabled. The size is enforced three times: against the Content-Length header, during the
  /// read loop and after it. The linked token adds a five-minute limit on top of the caller's
  /// token. On any failure the staged archive and executable are removed and the exception is
  /// rethrown.
  /// </summary>
  public static async Task<string> DownloadAsync(FolioRelease release,IProgress<int> progress,CancellationToken cancel){UpdateService.Parse(new JavaScriptSerializer().Serialize(release));if(!release.IsNewer||release.bytes>MaxArchive)throw new InvalidDataException("Неподходящая версия или размер обновления.");var stage=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"PellatecStudio","Folio","packages",Guid.NewGuid().ToString("N"));Directory.CreateDirectory(stage);var archive=Path.Combine(stage,"release.zip");try{using(var link=CancellationTokenSource.CreateLinkedTokenSource(cancel)){var handler=new HttpClientHandler{AllowAutoRedirect=false};using(var http=new HttpClient(handler)){link.CancelAfter(TimeSpan.FromMinutes(5));using(var response=await http.GetAsync(release.downloadUrl,HttpCompletionOption.ResponseHeadersRead,link.Token).ConfigureAwait(false)){response.EnsureSuccessStatusCode();if(response.Content.Headers.ContentLength.HasValue&&response.Content.Headers.ContentLength.Value!=release.bytes)throw new InvalidDataException("Размер скачивания не совпадает с опубликованным.");using(var source=await response.Content.ReadAsStreamAsync().ConfigureAwait(false))using(var output=new FileStream(archive,FileMode.CreateNew,FileAccess.Write,FileShare.None,65536,true)){var buffer=new byte[65536];long done=0;int n;while((n=await source.ReadAsync(buffer,0,buffer.Length,link.Token).ConfigureAwait(false))>0){done+=n;if(done>release.bytes)throw new InvalidDataException("Архив превышает ожидаемый размер.");await output.WriteAsync(buffer,0,n,link.Token).ConfigureAwait(false);progress.Report((int)(done*100/release.bytes));}if(done!=release.bytes)throw new InvalidDataException("Архив скачан не полностью.");}}}}cancel.ThrowIfCancellationRequested();await Task.Run(()=>ExtractVerified(archive,stage,release),cancel).ConfigureAwait(false);return stage;}catch{CleanupStage(stage);throw;}
  }
  /// <summary>
  /// The file length and SHA-256 are checked before the zip is opened, so an archive is never
  /// parsed unless its checksum matches.
  /// </summary>
  public static void ExtractVerified(string archive,string stage,FolioRelease release){if(new FileInfo(archive).Length!=release.bytes||!string.Equals(Hash(archive),release.sha256,StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Контрольная сумма обновления не совпадает. Установка отменена.");
   // next.exe is extracted and signature-checked before its embedded manifest is read, because
   // that manifest decides which runtime files to trust. Zip entries the manifest does not name
   // are never extracted. Each extracted runtime file is hashed and compared with its manifest
   // value.
   using(var z=ZipFile.OpenRead(archive)){var exe=z.Entries.Where(e=>e.FullName=="Folio.exe").ToArray();if(exe.Length!=1||z.Entries.Count>100||exe[0].Length<=0||exe[0].Length>33554432)throw new InvalidDataException("Неверное содержимое архива обновления.");var apply=Path.Combine(stage,"next.exe");using(var input=exe[0].Open())using(var output=File.Create(apply))input.CopyTo(output);VerifyExecutable(apply,release.version);var manifest=RuntimeManifest(apply);var runtime=Path.Combine(stage,"runtime");Directory.CreateDirectory(runtime);foreach(var f in manifest){var entry=z.Entries.Where(e=>e.FullName==f.Key).ToArray();if(entry.Length!=1||entry[0].Length>33554432)throw new InvalidDataException("Missing or oversized runtime file: "+f.Key);var path=SafePath(runtime,f.Key);Directory.CreateDirectory(Path.GetDirectoryName(path));using(var input=entry[0].Open())using(var output=File.Create(path))input.CopyTo(output);if(Hash(path)!=f.Value)throw new InvalidDataException("Runtime checksum mismatch: "+f.Key);}}}
  /// <summary>
  /// The probe file confirms that the install folder is writable before any helper starts. The
  /// helper gets copies of this executable and its config. The method then polls every 100 ms, up
  /// to 150 times (about 15 seconds). It returns once the helper writes "ready", and turns an
  /// "error.txt" from the helper into an IOException.
  /// </summary>
  public static async Task<string> PrepareWorker(string stage,FolioRelease release,string[] files){var self=Assembly.GetExecutingAssembly().Location;var dir=Path.GetDirectoryName(self);var probe=Path.Combine(dir,".folio-write-"+Guid.NewGuid().ToString("N"));using(var f=File.Create(probe)){}File.Delete(probe);var plan=new UpdatePlan{Parent=Process.GetCurrentProcess().Id,Target=self,OriginalHash=Hash(self),NewHash=Hash(Path.Combine(stage,"next.exe")),Version=release.version,OpenFiles=files};var json=Path.Combine(stage,"plan.json");File.WriteAllText(json,new JavaScriptSerializer().Serialize(plan));var helper=Path.Combine(stage,"updater.exe");File.Copy(self,helper);if(File.Exists(self+".config"))File.Copy(self+".config",helper+".config");var start=new ProcessStartInfo(helper,"--apply-update "+Quote(json)){UseShellExecute=false,CreateNoWindow=true};Process.Start(start);for(int i=0;i<150;i++){if(File.Exists(Path.Combine(stage,"ready")))return json;if(File.Exists(Path.Combine(stage,"error.txt")))throw new IOException(File.ReadAllText(Path.Combine(stage,"error.txt")));await Task.Delay(100);}throw new IOException("Не удалось запустить установку. Редактор остаётся открытым.");
  }
  /// <summary>
  /// Runs inside updater.exe. The installed target and next.exe must still match the hashes in the
  /// plan. The parent's main module must be the target. After writing "ready", the helper waits up
  /// to 120 s for the parent to exit and then needs a "go" file. Otherwise it returns without
  /// changing anything, and committed stays false.
  /// </summary>
  public static void Apply(string planPath){var dir=Path.GetDirectoryName(Path.GetFullPath(planPath));UpdatePlan plan=null;bool committed=false;try{plan=new JavaScriptSerializer().Deserialize<UpdatePlan>(File.ReadAllText(planPath));var apply=Path.Combine(dir,"next.exe");if(!Path.IsPathRooted(plan.Target)||!File.Exists(plan.Target)||Hash(plan.Target)!=plan.OriginalHash||Hash(apply)!=plan.NewHash)throw new IOException("Файлы программы изменились. Обновление отменено.");VerifyExecutable(apply,plan.Version);using(var p=Process.GetProcessById(plan.Parent)){if(!String.Equals(p.MainModule.FileName,plan.Target,StringComparison.OrdinalIgnoreCase))throw new IOException("Неверный процесс приложения.");File.WriteAllText(Path.Combine(dir,"ready"),"ready");if(!p.WaitForExit(120000)||!File.Exists(Path.Combine(dir,"go")))return;committed=true;}
// The target and every staged runtime file are hashed again after the wait, because they could
// have changed while the parent was running. The launch delegate passes the plan's open files,
// quoted, to the new executable. The "installed" marker records the version, and cleanup errors
// are ignored.
if(Hash(plan.Target)!=plan.OriginalHash)throw new IOException("Версия программы изменилась во время установки.");{var manifest=RuntimeManifest(apply);foreach(var d in manifest)if(Hash(SafePath(Path.Combine(dir,"runtime"),d.Key))!=d.Value)throw new IOException("Runtime changed: "+d.Key);InstallPackage(dir,plan.Target,manifest,()=>Process.Start(new ProcessStartInfo(plan.Target,String.Join(" ",(plan.OpenFiles??new string[0]).Select(Quote)))
 {UseShellExecute=true,WorkingDirectory=Path.GetDirectoryName(plan.Target)}));File.WriteAllText(Path.Combine(dir,"installed"),plan.Version);try{File.Delete(apply);File.Delete(Path.Combine(dir,"release.zip"));}catch{}}
}catch(Exception ex){try{File.WriteAllText(Path.Combine(dir,"error.txt"),ex.Message);}catch{}
   // The previous program is relaunched only if installation was committed and the target still
   // hashes to the original. This means a rollback has left the old executable in place.
   if(committed&&plan!=null){try{if(Hash(plan.Target)==plan.OriginalHash)Process.Start(new ProcessStartInfo(plan.Target,String.Join(" ",(plan.OpenFiles??new string[0]).Select(Quote))){UseShellExecute=true});}catch{}}
   // Every failure path also writes error.txt first, so a waiting PrepareWorker poll reports the
   // message instead of timing out.
   MessageBox.Show("Не удалось установить обновление. Предыдущая программа сохранена.\n\n"+ex.Message,"Обновление Folio",MessageBoxButton.OK,MessageBoxImage.Hand);}
  }
  public static Dictionary<string,string> RuntimeManifest(string executable){
   // The cache stores JSON text, and each call deserializes a new dictionary, so callers can
   // change the result without touching the cached entry.
   var key=Hash(executable);lock(manifests){string cached;if(manifests.TryGetValue(key,out cached))return new JavaScriptSerializer().Deserialize<Dictionary<string,string>>(cached);}
   // A reflection-only load reads the embedded resource without running the executable's code. The
   // resource is limited to 65536 bytes and 80 entries. Each key is checked through SafePath
   // against the temp folder only so that it throws on a bad path. Each value must be exactly 64
   // lowercase hex characters.
   var asm=Assembly.ReflectionOnlyLoad(File.ReadAllBytes(executable));using(var resource=asm.GetManifestResourceStream("FolioRuntime.json")){if(resource==null||resource.Length>65536)throw new InvalidDataException("Missing signed runtime manifest");using(var r=new StreamReader(resource)){var json=r.ReadToEnd();var dict=new JavaScriptSerializer().Deserialize<Dictionary<string,string>>(json);if(dict==null||dict.Count>80)throw new InvalidDataException("Invalid runtime manifest");foreach(var f in dict){SafePath(Path.GetTempPath(),f.Key);if(!Regex.IsMatch(f.Value,@"\A[0-9a-f]{64}\z"))throw new InvalidDataException("Invalid runtime checksum");}lock(manifests)manifests[key]=json;return dict;}}
  }
  /// <summary>
  /// Only forward-slash relative paths are accepted. Backslashes, colons and empty, "." or ".."
  /// segments all throw. For example, "lib/x.dll" maps to root\lib\x.dll, while "lib//x.dll" or
  /// "/x.dll" is rejected.
  /// </summary>
  public static string SafePath(string root,string relative){if(string.IsNullOrEmpty(relative)||Path.IsPathRooted(relative)||relative.Contains("\\")||relative.Contains(":")||relative.Split('/').Any(p=>p==".."||p=="."||p==""))throw new InvalidDataException("Unsafe runtime path");return Path.Combine(root,relative.Replace('/',Path.DirectorySeparatorChar));}
  /// <summary>
  /// Runtime files are installed in ordinal order, and Folio.exe is always added last. The guard
  /// walks from the destination up to and including root and refuses any existing reparse point.
  /// For C:\App\lib\x.dll it checks x.dll, lib and C:\App. Each file is copied to a temp name and
  /// then swapped in with File.Replace, which keeps the old copy in backup, or moved in when no
  /// file existed. The changed list records what to undo.
  /// </summary>
  public static void InstallPackage(string stage,string target,Dictionary<string,string> manifest,Func<Process> start){var root=Path.GetDirectoryName(target);var backup=Path.Combine(root,".folio-backup-"+Guid.NewGuid().ToString("N"));Directory.CreateDirectory(backup);var changed=new List<Tuple<string,string,bool>>();try{var files=manifest.Keys.OrderBy(s=>s,StringComparer.Ordinal).ToList();files.Add("Folio.exe");foreach(var rel in files){var dest=rel=="Folio.exe"?target:SafePath(root,rel);for(var guard=dest;guard!=null&&guard.Length>=root.Length;guard=Path.GetDirectoryName(guard)){if((File.Exists(guard)||Directory.Exists(guard))&&(File.GetAttributes(guard)&FileAttributes.ReparsePoint)!=0)throw new IOException("Cannot update a linked path: "+guard);}var src=rel=="Folio.exe"?Path.Combine(stage,"next.exe"):SafePath(Path.Combine(stage,"runtime"),rel);var old=SafePath(backup,rel);Directory.CreateDirectory(Path.GetDirectoryName(old));Directory.CreateDirectory(Path.GetDirectoryName(dest));var temp=dest+".update-"+Guid.NewGuid().ToString("N");var existed=File.Exists(dest);try{File.Copy(src,temp);if(existed)File.Replace(temp,dest,old);else File.Move(temp,dest);changed.Add(Tuple.Create(dest,old,existed));}finally{if(File.Exists(temp))File.Delete(temp);}}
    // A null process, or one that exits within 2 s, counts as a failed start and triggers the
    // rollback.
    using(var p=start()){if(p==null||p.WaitForExit(2000))throw new IOException("The updated application could not start.");}
   }catch{var errors=new List<string>();foreach(var item in changed.AsEnumerable().Reverse())try{if(item.Item3)File.Replace(item.Item2,item.Item1,null);else File.Delete(item.Item1);}catch(Exception ex){errors.Add(ex.Message);}if(errors.Count>0)throw new IOException("Rollback incomplete. Previous files: "+backup+". "+string.Join("; ",errors));throw;}
  }
  /// <summary>
  /// Embedded quotes are removed rather than escaped, so a"b becomes "ab".
  /// </summary>
  public static string Quote(string value){return "\""+value.Replace("\"","")+"\"";}
  /// <summary>
  /// Only the two large staged files are deleted, and deletion errors are ignored. The stage folder
  /// and any plan or marker files remain.
  /// </summary>
  public static void CleanupStage(string stage){foreach(var f in new[]{"release.zip","next.exe"})try{File.Delete(Path.Combine(stage,f));}catch{}}
  /// <summary>
  /// The layout follows the native structure that WinVerifyTrust reads, and Size is filled from
  /// Marshal.SizeOf before each call.
  /// </summary>
  [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Unicode)] struct TrustFile{public uint Size;[MarshalAs(UnmanagedType.LPWStr)]public string Path;public IntPtr Handle;public IntPtr Subject;}
  /// <summary>
  /// Only Size, UI, Choice and File are set by VerifyExecutable; every other field keeps its zero
  /// default.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)] struct TrustData{public uint Size;public IntPtr Policy,SIP;public uint UI,Revocation,Choice;public IntPtr File;public uint State;public IntPtr StateData,URL;public uint Flags,Context;}
 }
}
