using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

public static class EpubReader
{
    /// <summary>
    /// The namespace of the output format: every element written to book.fb2 is built in F, with
    /// image links in L.
    /// </summary>
    private static readonly XNamespace F = "http://www.gribuser.ru/xml/fictionbook/2.0";
    private static readonly XNamespace L = "http://www.w3.org/1999/xlink";

    private static string Attr(XElement e, string name) => (string)e.Attribute(name) ?? "";

    /// <summary>
    /// Resolves href relative to the archive path current, like a URL. Empty href returns current
    /// unchanged. The result is an archive path, with a '#fragment' kept when there is one.
    /// </summary>
    private static string Resolve(string current, string href)
    {
        if (string.IsNullOrWhiteSpace(href)) return current;
        // A fixed https base lets Uri do the relative resolution. Anything that lands on another
        // scheme, host, port, user or query is treated as external and rejected.
        Uri u, b = new Uri("https://folio.invalid/" + current);
        if (!Uri.TryCreate(b, href, out u) || u.Scheme != "https" || u.Host != "folio.invalid" || u.UserInfo != "" || !u.IsDefaultPort || u.Query != "")
            throw new InvalidDataException("EPUB: external resources are not supported.");
        string path = Uri.UnescapeDataString(u.AbsolutePath.TrimStart('/'));
        // This check runs after unescaping, so encoded backslashes and ".." segments are rejected
        // too.
        if (path.Contains("\\") || path.Split('/').Any(x => x == ".."))
            throw new InvalidDataException("EPUB: invalid resource path.");
        return path + (u.Fragment.Length > 0 ? Uri.UnescapeDataString(u.Fragment) : "");
    }

    private static string FilePart(string key) => key.Split('#')[0];

    private sealed class Package
    {
        public Dictionary<string, ZipArchiveEntry> Entries = new Dictionary<string, ZipArchiveEntry>(StringComparer.Ordinal);
        public Dictionary<string, string> Ids = new Dictionary<string, string>(StringComparer.Ordinal);
        public Dictionary<string, string> Labels = new Dictionary<string, string>(StringComparer.Ordinal);
        public List<XElement> Images = new List<XElement>();
        public CancellationToken Token;
        private long read;

        /// <summary>
        /// Output ids are handed out in order of first request: "epub0", "epub1" and so on. Because
        /// Ids.Count only grows, ids stay unique even when an alias entry is added without a new
        /// number.
        /// </summary>
        public string Id(string key)
        {
            string id;
            if (!Ids.TryGetValue(key, out id)) Ids[key] = id = "epub" + Ids.Count;
            return id;
        }

        /// <summary>
        /// Both limits count bytes across every call on this Package: 32 MiB per entry and 192 MiB
        /// in total. Reading the same entry twice counts twice.
        /// </summary>
        public byte[] Bytes(string name)
        {
            Token.ThrowIfCancellationRequested();
            ZipArchiveEntry x;
            if (!Entries.TryGetValue(name, out x)) throw new InvalidDataException("EPUB: missing resource: " + name);
            // The declared Length is checked up front. The loop below re-checks the bytes actually
            // counted, so the limit holds whatever the entry declares.
            if (x.Length > 33554432 || read + x.Length > 201326592)
                throw new InvalidDataException("EPUB exceeds the reading size limit.");
            using (Stream s = x.Open())
            using (MemoryStream m = new MemoryStream())
            {
                byte[] b = new byte[81920];
                int n;
                while ((n = s.Read(b, 0, b.Length)) > 0)
                {
                    Token.ThrowIfCancellationRequested();
                    read += n;
                    if (read > 201326592 || m.Length + n > 33554432)
                        throw new InvalidDataException("EPUB exceeds the reading size limit.");
                    m.Write(b, 0, n);
                }
                return m.ToArray();
            }
        }

        public XDocument Xml(string name)
        {
            using (MemoryStream ms = new MemoryStream(Bytes(name)))
            using (XmlReader r = XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, MaxCharactersInDocument = 33554432 }))
                return XDocument.Load(r);
        }

        /// <summary>
        /// Returns null for extensions outside the list so the caller can fall back to alt text. An
        /// image already embedded is reused by its id.
        /// </summary>
        public string Image(string key)
        {
            string id = Id(key);
            if (Images.Any(x => (string)x.Attribute("id") == id)) return id;
            string ext = Path.GetExtension(key).ToLowerInvariant();
            if (!new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tif", ".tiff" }.Contains(ext)) return null;
            Images.Add(new XElement(F + "binary", new XAttribute("id", id), new XAttribute("content-type", ext == ".png" ? "image/png" : ext == ".gif" ? "image/gif" : ext == ".bmp" ? "image/bmp" : ext.StartsWith(".tif") ? "image/tiff" : "image/jpeg"), Convert.ToBase64String(Bytes(key))));
            return id;
        }
    }

    /// <summary>
    /// The key is file#id, so the same id in two chapters maps to two distinct output ids.
    /// </summary>
    private static void Mark(Package p, XElement input, XElement output, string file)
    {
        string id = Attr(input, "id");
        if (id != "") output.SetAttributeValue("id", p.Id(file + "#" + id));
    }

    /// <summary>
    /// Lazy: limits, cancellation and resolution errors surface only when the result is enumerated,
    /// i.e. when it is Add-ed.
    /// </summary>
    private static IEnumerable<XNode> Inline(Package p, XContainer input, string file, int depth)
    {
        if (depth > 128) throw new InvalidDataException("EPUB nesting limit exceeded.");
        foreach (XNode node in input.Nodes())
        {
            p.Token.ThrowIfCancellationRequested();
            XText t = node as XText;
            if (t != null) { yield return new XText(t.Value); continue; }
            XElement e = node as XElement;
            if (e == null) continue;
            string n = e.Name.LocalName.ToLowerInvariant();
            // These elements are dropped along with everything inside them.
            if (new[] { "script", "style", "iframe", "object", "audio", "video", "form" }.Contains(n)) continue;
            if (n == "br") { yield return new XElement(F + "br"); continue; }
            if (n == "img" || n == "image")
            {
                string src = Attr(e, "src");
                if (src == "") src = (string)e.Attribute(L + "href") ?? Attr(e, "href");
                if (src == "") continue;
                string imageFile = FilePart(Resolve(file, src)), id = p.Image(imageFile);
                if (id != null) yield return new XElement(F + "image", new XAttribute(L + "href", "#" + id));
                else yield return new XText(Attr(e, "alt"));
                continue;
            }
            // Unrecognised inline tags become span, so their text is kept.
            string tag = n == "b" || n == "strong" ? "strong" : n == "i" || n == "em" ? "emphasis" : n == "s" || n == "del" ? "strikethrough" : n == "a" ? "a" : n == "sup" || n == "sub" ? n : "span";
            XElement output = new XElement(F + tag);
            Mark(p, e, output, file);
            if (n == "a" && Attr(e, "href") != "")
                try { output.SetAttributeValue(L + "href", "#" + p.Id(Resolve(file, Attr(e, "href")))); } catch (InvalidDataException) { }
            output.Add(Inline(p, e, file, depth + 1));
            yield return output;
        }
    }

    private static bool BlockTag(string tag) => new[] { "p", "div", "section", "article", "aside", "header", "footer", "main", "nav", "blockquote", "ul", "ol", "li", "h1", "h2", "h3", "h4", "h5", "h6", "table", "figure", "figcaption", "pre" }.Contains(tag);

    private static IEnumerable<XElement> Blocks(Package p, XContainer input, string file, int depth)
    {
        if (depth > 128) throw new InvalidDataException("EPUB nesting limit exceeded.");
        // Consecutive inline nodes collect into current. It is emitted only when a block tag or
        // the end arrives, and only if it has content.
        XElement current = new XElement(F + "p");
        foreach (XNode node in input.Nodes())
        {
            p.Token.ThrowIfCancellationRequested();
            XElement e = node as XElement;
            if (e == null || !BlockTag(e.Name.LocalName.ToLowerInvariant()))
            {
                // The wrapper lets a single node go through Inline, which walks a container's
                // children. The element is copied so the source tree is not reparented.
                XElement wrapper = new XElement("span", e != null ? new XElement(e) : (node is XText text ? new XText(text.Value) : null));
                current.Add(Inline(p, wrapper, file, depth + 1));
                continue;
            }
            if (current.HasElements || !string.IsNullOrWhiteSpace(current.Value)) yield return current;
            current = new XElement(F + "p");
            string n = e.Name.LocalName.ToLowerInvariant();
            XElement o = new XElement(F + "p");
            Mark(p, e, o, file);
            if (n.Length == 2 && n[0] == 'h' && char.IsDigit(n[1])) { o.Name = F + "subtitle"; o.Add(Inline(p, e, file, depth + 1)); yield return o; continue; }
            if (n == "table")
            {
                o.Name = F + "table";
                // Descendants also picks up rows of nested tables, so they are flattened into this
                // one.
                foreach (XElement row in e.Descendants().Where(x => x.Name.LocalName == "tr"))
                {
                    XElement tr = new XElement(F + "tr");
                    foreach (XElement cell in row.Elements().Where(x => x.Name.LocalName == "td" || x.Name.LocalName == "th"))
                    {
                        XElement tc = new XElement(F + cell.Name.LocalName);
                        int span;
                        // Only colspan values from 1 to 99 are kept.
                        if (int.TryParse(Attr(cell, "colspan"), out span) && span > 0 && span < 100) tc.SetAttributeValue("colspan", span);
                        tc.Add(Inline(p, cell, file, depth + 1));
                        tr.Add(tc);
                    }
                    o.Add(tr);
                }
                yield return o;
                continue;
            }
            // A block that contains other blocks becomes a section and is processed recursively.
            // Otherwise its content is treated as inline.
            if (e.Elements().Any(x => BlockTag(x.Name.LocalName.ToLowerInvariant())))
            {
                o.Name = F + "section";
                o.Add(Blocks(p, e, file, depth + 1));
                yield return o;
                continue;
            }
            if (n == "li") o.Add(new XText("• "));
            o.Add(Inline(p, e, file, depth + 1));
            yield return o;
        }
        if (current.HasElements || !string.IsNullOrWhiteSpace(current.Value)) yield return current;
    }

    public static string Prepare(string source, string work, CancellationToken token)
    {
        using (ZipArchive z = ZipFile.OpenRead(source))
        {
            // Caps of 10000 entries and 256 MiB total declared size apply before anything is
            // decompressed.
            if (z.Entries.Count > 10000) throw new InvalidDataException("EPUB has too many resources.");
            Package p = new Package { Token = token };
            long aggregate = 0;
            foreach (ZipArchiveEntry entry in z.Entries)
            {
                token.ThrowIfCancellationRequested();
                aggregate += entry.Length;
                if (aggregate > 268435456) throw new InvalidDataException("EPUB exceeds the reading size limit.");
                if (!entry.FullName.EndsWith("/"))
                {
                    // Duplicate names are rejected so every path maps to exactly one entry.
                    if (entry.FullName.StartsWith("/") || entry.FullName.Contains("\\") || entry.FullName.Split('/').Any(x => x == "..") || p.Entries.ContainsKey(entry.FullName)) throw new InvalidDataException("EPUB: invalid archive paths.");
                    p.Entries.Add(entry.FullName, entry);
                }
            }
            if (p.Entries.ContainsKey("META-INF/encryption.xml"))
            {
                XDocument e = p.Xml("META-INF/encryption.xml");
                // Any EncryptionMethod other than the two listed algorithms rejects the whole
                // book.
                if (e.Descendants().Any(x => x.Name.LocalName == "EncryptionMethod" && !new[] { "http://www.idpf.org/2008/embedding", "http://ns.adobe.com/pdf/enc#RC" }.Contains(Attr(x, "Algorithm")))) throw new InvalidDataException("EPUB protected by DRM is not supported.");
            }
            XDocument container = p.Xml("META-INF/container.xml");
            XElement rootfile = container.Descendants().FirstOrDefault(x => x.Name.LocalName == "rootfile");
            if (rootfile == null) throw new InvalidDataException("EPUB package is missing.");
            string opf = FilePart(Resolve("", Attr(rootfile, "full-path")));
            XDocument package = p.Xml(opf);
            XElement spine = package.Descendants().FirstOrDefault(x => x.Name.LocalName == "spine");
            if (spine == null) throw new InvalidDataException("EPUB reading order is missing.");
            // ToDictionary throws ArgumentException if two manifest items share an id.
            var manifest = package.Descendants().Where(x => x.Name.LocalName == "item").ToDictionary(x => Attr(x, "id"));
            // Chapter labels are gathered from both nav documents and NCX files. Keys keep their
            // fragment, and a later label for the same key overwrites an earlier one.
            foreach (XElement n in manifest.Values.Where(x => Attr(x, "properties").Split(' ').Contains("nav") || Attr(x, "media-type") == "application/x-dtbncx+xml"))
            {
                string file = FilePart(Resolve(opf, Attr(n, "href")));
                XDocument doc = p.Xml(file);
                foreach (XElement a in doc.Descendants().Where(x => x.Name.LocalName == "a" && Attr(x, "href") != ""))
                    try { p.Labels[Resolve(file, Attr(a, "href"))] = a.Value.Trim(); } catch (InvalidDataException) { }
                foreach (XElement a in doc.Descendants().Where(x => x.Name.LocalName == "navPoint"))
                {
                    XElement content = a.Elements().FirstOrDefault(x => x.Name.LocalName == "content"), label = a.Elements().FirstOrDefault(x => x.Name.LocalName == "navLabel");
                    if (content != null && label != null) p.Labels[Resolve(file, Attr(content, "src"))] = label.Value.Trim();
                }
            }
            string title = package.Descendants().Where(x => x.Name.LocalName == "title").Select(x => x.Value).FirstOrDefault() ?? System.IO.Path.GetFileName(source);
            string lang = package.Descendants().Where(x => x.Name.LocalName == "language").Select(x => x.Value).FirstOrDefault() ?? "en";
            XElement body = new XElement(F + "body");
            foreach (XElement itemref in spine.Elements().Where(x => x.Name.LocalName == "itemref"))
            {
                XElement item;
                if (!manifest.TryGetValue(Attr(itemref, "idref"), out item)) throw new InvalidDataException("EPUB has a broken reading order.");
                string file = FilePart(Resolve(opf, Attr(item, "href")));
                XDocument doc = p.Xml(file);
                XElement orig = doc.Descendants().FirstOrDefault(x => x.Name.LocalName == "body");
                if (orig == null) throw new InvalidDataException("EPUB chapter has no body.");
                string heading;
                // Heading fallback order: a label for the whole file, then the first label
                // pointing into it, then the first h1–h3 text, then the book title.
                if (!p.Labels.TryGetValue(file, out heading))
                    heading = p.Labels.Where(x => x.Key.StartsWith(file + "#", StringComparison.Ordinal)).Select(x => x.Value).FirstOrDefault() ?? orig.Descendants().Where(x => new[] { "h1", "h2", "h3" }.Contains(x.Name.LocalName)).Select(x => x.Value).FirstOrDefault() ?? title;
                XElement section = new XElement(F + "section", new XAttribute("id", p.Id(file)), new XElement(F + "title", new XElement(F + "p", heading)));
                // Links to the chapter body's own id are aliased to the section id, so they land
                // at the chapter start. An id already handed to an earlier link goes on the title.
                string bodyKey = file + "#" + Attr(orig, "id"), bodyId;
                if (Attr(orig, "id") != "" && p.Ids.TryGetValue(bodyKey, out bodyId)) section.Element(F + "title").Element(F + "p").SetAttributeValue("id", bodyId);
                else if (Attr(orig, "id") != "") p.Ids[bodyKey] = p.Id(file);
                section.Add(Blocks(p, orig, file, 0));
                body.Add(section);
            }
            if (!body.HasElements) throw new InvalidDataException("EPUB contains no readable chapters.");
            XDocument fb2 = new XDocument(new XElement(F + "FictionBook",
                new XElement(F + "description", new XElement(F + "title-info", new XElement(F + "book-title", title), new XElement(F + "lang", lang))),
                body, p.Images));
            // A cancel that arrives after the last chapter still stops book.fb2 from being
            // written.
            token.ThrowIfCancellationRequested();
            string destination = Path.Combine(work, "book.fb2");
            fb2.Save(destination);
            return destination;
        }
    }
}
