using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace FolioUpdating {
    /// <summary>
    /// A release as the feed publishes it. Field names follow the feed's JSON.
    /// </summary>
    public sealed class FolioRelease {
        public string version;
        public string downloadUrl;
        public string sha256;
        public long bytes;
        /// <summary>True when version is above the running program's version.</summary>
        [ScriptIgnore]
        public bool IsNewer { get { return new Version(UpdateService.NormalizeVersion(version)) > Assembly.GetExecutingAssembly().GetName().Version; } }
    }

    public static class UpdateService {
        /// <summary>
        /// Gives "1.5", "1.5.0" and "1.5.0.0" the one form "1.5.0.0". Anything that is not a version
        /// number throws InvalidDataException.
        /// </summary>
        public static string NormalizeVersion(string value) {
            Version v;
            if (!Version.TryParse(value ?? "", out v)) throw new InvalidDataException("Invalid version: " + value);
            return new Version(v.Major, v.Minor, Math.Max(0, v.Build), Math.Max(0, v.Revision)).ToString();
        }

        /// <summary>
        /// Reads a release in the shape JavaScriptSerializer writes for a FolioRelease, and refuses
        /// one that DownloadAsync could not use.
        /// </summary>
        public static FolioRelease Parse(string json) {
            FolioRelease release;
            try { release = new JavaScriptSerializer().Deserialize<FolioRelease>(json); }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException) { throw new InvalidDataException("Invalid release feed.", e); }
            if (release == null) throw new InvalidDataException("Invalid release feed.");
            NormalizeVersion(release.version);
            Uri url;
            if (!Uri.TryCreate(release.downloadUrl, UriKind.Absolute, out url) || (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps))
                throw new InvalidDataException("Invalid download address: " + release.downloadUrl);
            if (release.sha256 == null || !Regex.IsMatch(release.sha256, @"\A[0-9a-fA-F]{64}\z")) throw new InvalidDataException("Invalid checksum.");
            if (release.bytes <= 0) throw new InvalidDataException("Invalid size.");
            return release;
        }

        /// <summary>Fetches the release feed at the given address and returns Parse of it.</summary>
        public static async Task<FolioRelease> Check(string feed, CancellationToken token) {
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            using (var response = await http.GetAsync(feed, token).ConfigureAwait(false)) {
                response.EnsureSuccessStatusCode();
                return Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }
}
