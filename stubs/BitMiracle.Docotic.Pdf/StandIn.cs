// Stand-in for BitMiracle Docotic.Pdf, which no registry serves: only the members Pdf.Compress calls, written
// from that caller, doing the work on PDFsharp 6.2.4. What PDFsharp does not allow:
// - it writes an XMP packet of its own on every save, made from the info dictionary: the document's own packet
//   is put back over it (../Shared/XmpPacket.cs), and after Metadata.Unembed() PDFsharp's packet is what goes;
// - it always writes its own Producer and keeps a CreationDate, whatever the Update* save options say;
// - it writes no object streams (UseObjectStreams has no effect); unreachable objects are always dropped.
// RemoveUnusedFontGlyphs() is a plain stand-in that leaves fonts as they are: no served package subsets fonts
// already embedded in a PDF.
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using SharpDocument = PdfSharp.Pdf.PdfDocument;

namespace BitMiracle.Docotic
{
    /// <summary>Keeps the licence data. No key is valid here, and an unlicensed library still does its work.</summary>
    public static class LicenseManager
    {
        private static (string Key, string Owner)? _licenseData;

        public static void AddLicenseData(string licenseKey, string licenseOwner) => _licenseData = (licenseKey, licenseOwner);
    }
}

namespace BitMiracle.Docotic.Pdf
{
    public enum PdfCompression { Flate }

    public class PdfSaveOptions
    {
        public PdfCompression Compression { get; set; }
        public bool UseObjectStreams { get; set; }
        public bool RemoveUnusedObjects { get; set; }
        public bool OptimizeIndirectObjects { get; set; }
        public bool WriteWithoutFormatting { get; set; }
        public bool UpdateCreationDate { get; set; }
        public bool UpdateCreator { get; set; }
        public bool UpdateModifiedDate { get; set; }
        public bool UpdateProducer { get; set; }
    }

    public class PdfMetadata
    {
        internal PdfMetadata(SharpDocument document)
        {
            var metadata = document.Internals.Catalog.Elements.GetDictionary("/Metadata");
            Packet = metadata?.Stream == null ? null : Encoding.UTF8.GetString(metadata.Stream.UnfilteredValue);
        }

        /// <summary>The document's own XMP packet, null once unembedded.</summary>
        internal string? Packet { get; private set; }

        /// <summary>True where the document declares PDF/A in its XMP.</summary>
        public bool ShouldBeEmbedded() => Packet?.Contains("pdfaid") == true;

        public void Unembed() => Packet = null;
    }

    public class PdfInfo
    {
        private static readonly string[] StandardKeys =
            ["/Title", "/Author", "/Subject", "/Keywords", "/Creator", "/Producer", "/CreationDate", "/ModDate", "/Trapped"];
        private readonly SharpDocument _document;

        internal PdfInfo(SharpDocument document) => _document = document;

        /// <summary>Empties the document information dictionary; with true, custom entries stay.</summary>
        public void Clear(bool preserveCustomProperties)
        {
            foreach (var key in _document.Info.Elements.Keys.Where(k => !preserveCustomProperties || StandardKeys.Contains(k)).ToList())
            {
                _document.Info.Elements.Remove(key);
            }
        }
    }

    public class PdfPage
    {
        private readonly PdfSharp.Pdf.PdfPage _page;

        internal PdfPage(PdfSharp.Pdf.PdfPage page) => _page = page;

        public void MergeContentStreams()
        {
            if (_page.Contents.Elements.Count > 1)
            {
                var single = _page.Contents.CreateSingleContent();
                _page.Owner.Internals.AddObject(single);
                _page.Elements.SetReference("/Contents", single);
            }
        }
    }

    public class PdfDocument : IDisposable
    {
        private static readonly string[] ResourceCategories = ["/XObject", "/Font", "/ExtGState", "/ColorSpace", "/Pattern", "/Shading", "/Properties"];
        private readonly SharpDocument _document;

        public PdfDocument(byte[] bytes)
        {
            _document = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
            Metadata = new PdfMetadata(_document);
            Info = new PdfInfo(_document);
        }

        public PdfMetadata Metadata { get; }
        public PdfInfo Info { get; }
        public IEnumerable<PdfPage> Pages => _document.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(p => new PdfPage(p));

        private IEnumerable<PdfSharp.Pdf.PdfPage> SharpPages => _document.Pages.Cast<PdfSharp.Pdf.PdfPage>();

        /// <summary>Streams with the same dictionary and the same bytes become one object.</summary>
        public void ReplaceDuplicateObjects()
        {
            var kept = new Dictionary<string, PdfReference>();
            var replacements = new Dictionary<PdfReference, PdfReference>();
            foreach (var dictionary in _document.Internals.GetAllObjects().OfType<PdfDictionary>().Where(d => d.Stream != null && d.Reference != null))
            {
                var key = string.Join(" ", dictionary.Elements.Keys.Order().Select(k => k + dictionary.Elements[k]))
                    + Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(dictionary.Stream.Value));
                if (!kept.TryAdd(key, dictionary.Reference!))
                {
                    replacements[dictionary.Reference!] = kept[key];
                }
            }
            if (replacements.Count > 0)
            {
                foreach (var item in _document.Internals.GetAllObjects())
                {
                    Replace(item, replacements);
                }
            }
        }

        private static void Replace(PdfItem item, Dictionary<PdfReference, PdfReference> replacements)
        {
            // The reference to keep in place of a duplicate; nested direct objects are walked.
            PdfReference? Kept(PdfItem value)
            {
                if (value is PdfReference reference)
                    return replacements.GetValueOrDefault(reference);
                if (value is PdfDictionary or PdfArray)
                    Replace(value, replacements);
                return null;
            }
            if (item is PdfDictionary dictionary)
            {
                foreach (var key in dictionary.Elements.Keys.ToList())
                {
                    if (Kept(dictionary.Elements[key]!) is { } keep) dictionary.Elements[key] = keep;
                }
            }
            else if (item is PdfArray array)
            {
                for (var i = 0; i < array.Elements.Count; i++)
                {
                    if (Kept(array.Elements[i]) is { } keep) array.Elements[i] = keep;
                }
            }
        }

        public void RemoveStructureInformation()
        {
            _document.Internals.Catalog.Elements.Remove("/StructTreeRoot");
            _document.Internals.Catalog.Elements.Remove("/MarkInfo");
            foreach (var page in SharpPages)
            {
                page.Elements.Remove("/StructParents");
            }
        }

        /// <summary>
        /// Form fields become page content and the form goes: each widget's normal appearance (for a checkbox or
        /// radio button the state that /AS names) is drawn into its /Rect; hidden widgets go without being drawn.
        /// </summary>
        public void FlattenControls()
        {
            var count = 0;
            foreach (var page in SharpPages)
            {
                var annotations = page.Elements.GetArray("/Annots");
                foreach (var item in annotations?.Elements.ToList() ?? [])
                {
                    var widget = (item as PdfReference)?.Value as PdfDictionary ?? item as PdfDictionary;
                    if (widget?.Elements.GetName("/Subtype") != "/Widget")
                    {
                        continue;
                    }
                    var normal = widget.Elements.GetDictionary("/AP")?.Elements.GetDictionary("/N");
                    var appearance = normal?.Stream == null ? normal?.Elements.GetDictionary(widget.Elements.GetName("/AS")) : normal;
                    const int hidden = 2;
                    if ((widget.Elements.GetInteger("/F") & hidden) == 0 && appearance is { Stream: not null, Reference: not null }
                        && Placement(widget.Elements.GetRectangle("/Rect"), appearance) is { } placement)
                    {
                        var name = "/Flattened" + count++;
                        var xObjects = page.Resources.Elements.GetDictionary("/XObject") ?? new PdfDictionary(_document);
                        page.Resources.Elements["/XObject"] = xObjects;
                        xObjects.Elements[name] = appearance.Reference;
                        page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes($"q {placement} cm {name} Do Q"));
                    }
                    annotations!.Elements.Remove(item);
                }
            }
            _document.Internals.Catalog.Elements.Remove("/AcroForm");
        }

        /// <summary>
        /// The matrix that maps the appearance's /BBox, as its /Matrix turns it, onto the widget's /Rect; null where
        /// either has no area.
        /// </summary>
        private static string? Placement(PdfRectangle rect, PdfDictionary appearance)
        {
            var box = appearance.Elements.GetRectangle("/BBox");
            var matrix = appearance.Elements.GetArray("/Matrix");
            var m = Enumerable.Range(0, 6).Select(i => matrix?.Elements.GetReal(i) ?? (i is 0 or 3 ? 1 : 0)).ToArray();
            var corners = new[] { (box.X1, box.Y1), (box.X1, box.Y2), (box.X2, box.Y1), (box.X2, box.Y2) }
                .Select(c => (X: m[0] * c.Item1 + m[2] * c.Item2 + m[4], Y: m[1] * c.Item1 + m[3] * c.Item2 + m[5])).ToList();
            var (left, bottom) = (corners.Min(c => c.X), corners.Min(c => c.Y));
            var (width, height) = (corners.Max(c => c.X) - left, corners.Max(c => c.Y) - bottom);
            var (rectLeft, rectBottom) = (Math.Min(rect.X1, rect.X2), Math.Min(rect.Y1, rect.Y2));
            var (scaleX, scaleY) = (Math.Abs(rect.X2 - rect.X1) / width, Math.Abs(rect.Y2 - rect.Y1) / height);
            return width > 0 && height > 0 && scaleX > 0 && scaleY > 0
                ? FormattableString.Invariant($"{scaleX} 0 0 {scaleY} {rectLeft - left * scaleX} {rectBottom - bottom * scaleY}")
                : null;
        }

        /// <summary>
        /// Resource names that no page's content uses are dropped from the resources; a dictionary that several
        /// pages share keeps what any of them draws.
        /// </summary>
        public void RemoveUnusedResources()
        {
            var used = new Dictionary<PdfDictionary, HashSet<string>>(ReferenceEqualityComparer.Instance);
            foreach (var page in SharpPages)
            {
                var resources = page.Elements.GetDictionary("/Resources");
                if (resources == null)
                {
                    continue;
                }
                var content = string.Concat(page.Contents.Elements.Select(c => c is PdfReference r ? r.Value : c)
                    .OfType<PdfDictionary>().Select(s => Encoding.Latin1.GetString(s.Stream.UnfilteredValue)));
                var names = Regex.Matches(content, @"/([^\s/\[\]<>(){}%]+)").Select(m => "/" + m.Groups[1].Value).ToHashSet();
                foreach (var category in ResourceCategories.Select(resources.Elements.GetDictionary).OfType<PdfDictionary>())
                {
                    (used.TryGetValue(category, out var set) ? set : used[category] = []).UnionWith(names);
                }
            }
            foreach (var (category, names) in used)
            {
                foreach (var name in category.Elements.Keys.Where(k => !names.Contains(k)).ToList())
                {
                    category.Elements.Remove(name);
                }
            }
        }

        /// <summary>A plain stand-in: fonts stay as they are (see the top of this file).</summary>
        public void RemoveUnusedFontGlyphs()
        {
        }

        public void RemovePieceInfo()
        {
            _document.Internals.Catalog.Elements.Remove("/PieceInfo");
            foreach (var page in SharpPages)
            {
                page.Elements.Remove("/PieceInfo");
            }
        }

        public void Save(Stream stream, PdfSaveOptions options)
        {
            _document.Options.CompressContentStreams = options.Compression == PdfCompression.Flate;
            _document.Options.Layout = options.WriteWithoutFormatting ? PdfWriterLayout.Compact : PdfWriterLayout.Standard;
            // The old packet goes, so that the saved file holds only the one PDFsharp writes now.
            _document.Internals.Catalog.Elements.Remove("/Metadata");
            using var output = new MemoryStream();
            _document.Save(output, false);
            if (Metadata.Packet is { } packet)
            {
                XmpPacket.Write(output, XmpPacket.Replace(XmpPacket.Text(output), _ => XmpPacket.Compact(packet)));
            }
            stream.Write(output.GetBuffer(), 0, (int)output.Length);
        }

        public void Dispose() => _document.Dispose();
    }
}
