// Stand-in for Syncfusion's PDF library (Syncfusion.Licensing, .Drawing, .Pdf, .Pdf.Graphics, .Pdf.Parsing,
// .Pdf.Security, .Pdf.Interactive, .Pdf.Xmp), which no registry serves. It holds only the types and members that
// obletec.Pdf.Common calls, written from those callers, and does the work on PDFsharp 6.2.4.
// PDFsharp writes an XMP packet of its own on every save and puts its mark in front of the Producer
// ("PDFsharp … (Original: <given producer>)"). The stand-in's own XMP values (title, creator tool, producer,
// dates, PDF/A level, ZUGFeRD fields) replace PDFsharp's packet in the saved bytes (../Shared/XmpPacket.cs),
// before a signature is computed.
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Signatures;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using Syncfusion.Pdf.Xmp;
using SharpDocument = PdfSharp.Pdf.PdfDocument;
using SharpPage = PdfSharp.Pdf.PdfPage;
using PdfArray = PdfSharp.Pdf.PdfArray;
using PdfDate = PdfSharp.Pdf.PdfDate;
using PdfDictionary = PdfSharp.Pdf.PdfDictionary;
using PdfString = PdfSharp.Pdf.PdfString;

namespace Syncfusion.Licensing
{
    /// <summary>Keeps the key it is given. No key is valid here, and an unlicensed library still does its work.</summary>
    public static class SyncfusionLicenseProvider
    {
        private static string? _licenseKey;

        public static void RegisterLicense(string licenseKey) => _licenseKey = licenseKey;
    }
}

namespace Syncfusion.Drawing
{
    public struct PointF
    {
        public PointF(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
    }

    public struct SizeF
    {
        public SizeF(float width, float height) { Width = width; Height = height; }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}

namespace Syncfusion.Pdf
{
    public enum PdfConformanceLevel { None, Pdf_A1B }

    public enum PdfPageRotateAngle { RotateAngle0, RotateAngle90, RotateAngle180, RotateAngle270 }

    public enum ZugferdVersion { Version1, Version11, Version20 }

    public enum ZugferdConformanceLevel { Basic }

    /// <summary>Page sizes in points.</summary>
    public static class PdfPageSize
    {
        public static readonly SizeF Letter = new(612, 792), HalfLetter = new(396, 612), Flsa = new(612, 936),
            ArchA = new(648, 864), ArchB = new(864, 1296), ArchC = new(1296, 1728), ArchD = new(1728, 2592), ArchE = new(2592, 3456),
            B0 = new(2835, 4008), B1 = new(2004, 2835), B2 = new(1417, 2004), B3 = new(1001, 1417), B4 = new(709, 1001), B5 = new(499, 709),
            A0 = new(2384, 3370), A1 = new(1684, 2384), A2 = new(1190, 1684), A3 = new(842, 1191), A4 = new(595, 842), A5 = new(420, 595),
            A6 = new(298, 420), A7 = new(210, 298), A8 = new(147, 210), A9 = new(105, 147), A10 = new(74, 105),
            Letter11x17 = new(792, 1224), Legal = new(612, 1008), Note = new(540, 720), Ledger = new(1224, 792);
    }

    public class PdfMargins
    {
        public float Left { get; set; } = 40;
        public float Top { get; set; } = 40;
        public float Right { get; set; } = 40;
        public float Bottom { get; set; } = 40;
        public float All { set { Left = Top = Right = Bottom = value; } }
    }

    /// <summary>The document's settings for new pages, or a section's settings that rotate its page.</summary>
    public class PdfPageSettings
    {
        private readonly SharpPage? _page;

        public PdfPageSettings() { }

        /// <summary>
        /// Only Rotate reaches the page through these settings. Size and Margins start at A4 and 40
        /// points whatever the page is, and setting them changes nothing in this stub, whereas
        /// Syncfusion's section settings size and lay out that section's pages.
        /// </summary>
        internal PdfPageSettings(SharpPage page) => _page = page;

        public SizeF Size { get; set; } = PdfPageSize.A4;
        public PdfMargins Margins { get; } = new();
        public PdfPageRotateAngle Rotate
        {
            get => (PdfPageRotateAngle)((_page?.Rotate ?? 0) / 90 % 4);
            // On the document's own settings there is no page, so a rotation set there is dropped
            // and reads back as RotateAngle0 in this stub; Syncfusion applies the document's
            // Rotate to its pages.
            set { if (_page != null) _page.Rotate = (int)value * 90; }
        }
    }

    public class PdfSection
    {
        internal PdfSection(SharpPage page) => PageSettings = new PdfPageSettings(page);

        public PdfPageSettings PageSettings { get; }
    }

    public class PdfSectionCollection
    {
        private readonly SharpDocument _document;

        internal PdfSectionCollection(SharpDocument document) => _document = document;

        public PdfSection this[int index] => new(_document.Pages[index]);
    }

    public class PdfDocumentInformation
    {
        private readonly SharpDocument _document;

        internal PdfDocumentInformation(SharpDocument document) => _document = document;

        public string Title { get => _document.Info.Title; set => _document.Info.Title = value; }
        public string Creator { get => _document.Info.Creator; set => _document.Info.Creator = value; }
        public string Producer
        {
            get => _document.Info.Elements.GetString("/Producer");
            set => _document.Info.Elements.SetString("/Producer", value);
        }
        /// <summary>
        /// This starts empty even for a loaded document, because the file's own packet is kept
        /// apart in OwnXmp and never read into it; Syncfusion's XmpMetadata on a loaded document
        /// shows the file's XMP. Values set here reach the file only when Save builds the packet.
        /// </summary>
        public XmpMetadata XmpMetadata { get; } = new();
    }

    public abstract class PdfDocumentBase : IDisposable
    {
        private byte[]? _snapshot;
        private SharpDocument? _importSource;

        protected PdfDocumentBase(SharpDocument document)
        {
            Document = document;
            DocumentInformation = new PdfDocumentInformation(document);
        }

        internal SharpDocument Document { get; }
        internal PdfConformanceLevel Conformance { get; set; }
        internal PdfSignature? Signature { get; set; }

        public PdfDocumentInformation DocumentInformation { get; }
        public PdfSecurity Security { get; } = new();
        /// <summary>Kept as a flag: PDFsharp has no such mode.</summary>
        public bool EnableMemoryOptimization { get; set; }

        /// <summary>The document as it stands, saved once by PDFsharp alone, for importing its pages or drawing them as forms.</summary>
        internal byte[] Snapshot()
        {
            if (_snapshot == null)
            {
                using var stream = new MemoryStream();
                Document.Save(stream, false);
                _snapshot = stream.ToArray();
            }
            return _snapshot;
        }

        /// <summary>The snapshot, parsed once for importing: pages imported from it share one copy of what they share.</summary>
        internal SharpDocument ImportSource() => _importSource ??= PdfReader.Open(new MemoryStream(Snapshot()), PdfDocumentOpenMode.Import);

        public void Save(Stream stream)
        {
            BeforeSave();
            // The info dictionary's dates are the XMP dates, as PDF/A asks.
            var basic = DocumentInformation.XmpMetadata.BasicSchema;
            if (basic.CreateDate != default)
            {
                Document.Info.CreationDate = basic.CreateDate;
            }
            if (basic.ModifyDate != default)
            {
                Document.Info.ModificationDate = basic.ModifyDate;
            }
            // The old packet goes, so that the saved file holds only the one PDFsharp writes now.
            Document.Internals.Catalog.Elements.Remove("/Metadata");
            Security.Apply(Document);
            using var output = new MemoryStream();
            // The saved bytes, read and written once: the stand-in's XMP and, when signing, the field's name go in.
            string Patch()
            {
                var text = XmpPacket.Replace(XmpPacket.Text(output), BuildXmp);
                text = Signature?.Rename(text) ?? text;
                XmpPacket.Write(output, text);
                return text;
            }
            if (Signature != null)
            {
                var signer = new XmpPatchingSigner(new PdfSharpDefaultSigner(Signature.Certificate.Certificate, PdfMessageDigestType.SHA256), output, Patch);
                DigitalSignatureHandler.ForDocument(Document, signer, new DigitalSignatureOptions { PageIndex = Signature.PageIndex });
            }
            Document.Save(output, false);
            if (Signature == null)
            {
                Patch();
            }
            output.Position = 0;
            output.CopyTo(stream);
        }

        protected virtual void BeforeSave() { }

        /// <summary>The document's own XMP when it was read from a file: the values set here go on top of it.</summary>
        internal XElement? OwnXmp { get; set; }

        private string BuildXmp(string pdfSharpPacket)
        {
            XNamespace x = "adobe:ns:meta/", rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#", dc = "http://purl.org/dc/elements/1.1/",
                xmp = "http://ns.adobe.com/xap/1.0/", pdf = "http://ns.adobe.com/pdf/1.3/", pdfaid = "http://www.aiim.org/pdfa/ns/id/";
            var info = DocumentInformation;
            var basic = info.XmpMetadata.BasicSchema;
            var xmpmeta = OwnXmp ?? new XElement(x + "xmpmeta", new XAttribute(XNamespace.Xmlns + "x", x),
                new XAttribute(XNamespace.Xmlns + "rdf", rdf), new XElement(rdf + "RDF"));
            var descriptions = xmpmeta.Descendants(rdf + "Description").ToList();
            if (descriptions.Count == 0)
            {
                descriptions.Add(new XElement(rdf + "Description", new XAttribute(rdf + "about", "")));
                xmpmeta.Descendants(rdf + "RDF").First().Add(descriptions[0]);
            }
            var description = descriptions[0];
            void Declare(string prefix, XNamespace ns)
            {
                if (description.GetPrefixOfNamespace(ns) == null) description.Add(new XAttribute(XNamespace.Xmlns + prefix, ns));
            }
            void Set(XName name, object? value)
            {
                if (value != null && !(value is DateTime date && date == default))
                {
                    descriptions.ForEach(d => { d.Elements(name).Remove(); d.Attribute(name)?.Remove(); });
                    description.SetAttributeValue(name, value is DateTime d ? d.ToString("yyyy-MM-ddTHH:mm:sszzz") : value);
                }
            }
            Declare("dc", dc);
            Declare("xmp", xmp);
            Declare("pdf", pdf);
            Set(xmp + "CreatorTool", basic.CreatorTool ?? info.Creator);
            Set(xmp + "CreateDate", Document.Info.CreationDate);
            Set(xmp + "ModifyDate", Document.Info.ModificationDate);
            Set(xmp + "MetadataDate", basic.MetadataDate);
            // The producer as PDFsharp wrote it into the info dictionary, which holds the given text.
            var producer = XDocument.Parse(pdfSharpPacket.Trim('\uFEFF')).Descendants(pdf + "Producer").FirstOrDefault()?.Value;
            Set(pdf + "Producer", producer ?? info.XmpMetadata.PDFSchema.Producer ?? info.Producer);
            if (Conformance == PdfConformanceLevel.Pdf_A1B)
            {
                Declare("pdfaid", pdfaid);
                Set(pdfaid + "part", 1);
                Set(pdfaid + "conformance", "B");
            }
            if (this is PdfDocument { ZugferdVersion: { } version } document)
            {
                XNamespace zf = version == ZugferdVersion.Version20
                    ? "urn:factur-x:pdfa:CrossIndustryDocument:invoice:1p0#"
                    : "urn:ferd:pdfa:CrossIndustryDocument:invoice:1p0#";
                Declare("zf", zf);
                Set(zf + "DocumentType", "INVOICE");
                Set(zf + "DocumentFileName", document.Attachments.FirstOrDefault()?.FileName);
                Set(zf + "Version", "1.0");
                Set(zf + "ConformanceLevel", document.ZugferdConformanceLevel.ToString().ToUpperInvariant());
            }
            if (info.Title != null)
            {
                descriptions.ForEach(d => d.Elements(dc + "title").Remove());
                description.Add(new XElement(dc + "title", new XElement(rdf + "Alt",
                    new XElement(rdf + "li", new XAttribute(XNamespace.Xml + "lang", "x-default"), info.Title))));
            }
            return XmpPacket.Begin + xmpmeta.ToString(SaveOptions.DisableFormatting);
        }

        public void Close(bool completely) => Dispose();

        public void Dispose()
        {
            _importSource?.Dispose();
            Document.Dispose();
        }
    }

    public class PdfPageCollection
    {
        private readonly PdfDocument _document;

        internal PdfPageCollection(PdfDocument document) => _document = document;

        public PdfPage this[int index] => new(_document, _document.Document.Pages[index], index);

        /// <summary>A page of the document's page settings, drawn on inside its margins.</summary>
        public PdfPage Add()
        {
            var settings = _document.PageSettings;
            var page = _document.Document.AddPage();
            page.Width = XUnit.FromPoint(settings.Size.Width);
            page.Height = XUnit.FromPoint(settings.Size.Height);
            return new PdfPage(_document, page, _document.PageCount - 1);
        }
    }

    public class PdfDocument : PdfDocumentBase
    {
        public PdfDocument() : this(PdfConformanceLevel.None) { }

        public PdfDocument(PdfConformanceLevel conformanceLevel) : base(new SharpDocument())
        {
            Conformance = conformanceLevel;
            Pages = new PdfPageCollection(this);
        }

        public PdfPageSettings PageSettings { get; } = new();
        public PdfPageCollection Pages { get; }
        public int PageCount => Document.PageCount;
        /// <summary>One section a page.</summary>
        public PdfSectionCollection Sections => new(Document);
        public List<PdfAttachment> Attachments { get; } = new();
        public ZugferdVersion? ZugferdVersion { get; set; }
        public ZugferdConformanceLevel ZugferdConformanceLevel { get; set; }

        public void ImportPage(PdfLoadedDocument document, PdfPageBase page)
            => ImportPageRange(document, page.Index, page.Index);

        /// <summary>Imports pages first to last, both included.</summary>
        public void ImportPageRange(PdfLoadedDocument document, int startIndex, int endIndex)
        {
            var source = document.ImportSource();
            for (var i = startIndex; i <= endIndex; i++)
            {
                Document.AddPage(source.Pages[i]);
            }
        }

        protected override void BeforeSave()
        {
            if (Conformance == PdfConformanceLevel.Pdf_A1B)
            {
                // PDFsharp writes an sRGB output intent for PDF/A; set once the pages are in, as it refuses imports after.
                Document.SetPdfA();
                // PDF/A-1 has no transparency: the groups that PDFsharp gives pages go.
                foreach (var page in Document.Pages)
                {
                    page.Elements.Remove("/Group");
                }
            }
            if (Attachments.Count == 0)
            {
                return;
            }
            var names = new PdfArray(Document);
            var associatedFiles = new PdfArray(Document);
            foreach (var attachment in Attachments)
            {
                var fileSpec = attachment.Embed(Document);
                names.Elements.Add(new PdfString(attachment.FileName));
                names.Elements.Add(fileSpec.Reference!);
                associatedFiles.Elements.Add(fileSpec.Reference!);
            }
            var embeddedFiles = new PdfDictionary(Document);
            embeddedFiles.Elements["/Names"] = names;
            var nameDictionary = new PdfDictionary(Document);
            nameDictionary.Elements["/EmbeddedFiles"] = embeddedFiles;
            Document.Internals.Catalog.Elements["/Names"] = nameDictionary;
            Document.Internals.Catalog.Elements["/AF"] = associatedFiles;
        }
    }

    public abstract class PdfPageBase
    {
        internal PdfPageBase(PdfDocumentBase owner, SharpPage page, int index, PdfMargins margins)
        {
            Owner = owner;
            Page = page;
            Index = index;
            Graphics = new PdfGraphics(page, margins);
        }

        internal PdfDocumentBase Owner { get; }
        internal SharpPage Page { get; }
        internal int Index { get; }

        public PdfGraphics Graphics { get; }
        public SizeF Size => new((float)Page.MediaBox.Width, (float)Page.MediaBox.Height);

        /// <summary>The page's content as it stands, to be drawn as a form elsewhere.</summary>
        public PdfTemplate CreateTemplate() => new(Owner.Snapshot(), Index);
    }

    public class PdfPage : PdfPageBase
    {
        internal PdfPage(PdfDocument document, SharpPage page, int index) : base(document, page, index, document.PageSettings.Margins) { }
    }
}

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedPage : PdfPageBase
    {
        internal PdfLoadedPage(PdfLoadedDocument document, SharpPage page, int index) : base(document, page, index, new PdfMargins { All = 0 }) { }
    }

    public class PdfLoadedPageCollection : IEnumerable<PdfPageBase>
    {
        private readonly List<PdfPageBase> _pages;

        internal PdfLoadedPageCollection(PdfLoadedDocument document)
            => _pages = document.Document.Pages.Cast<SharpPage>().Select((p, i) => (PdfPageBase)new PdfLoadedPage(document, p, i)).ToList();

        public int Count => _pages.Count;
        public PdfPageBase this[int index] => _pages[index];
        public IEnumerator<PdfPageBase> GetEnumerator() => _pages.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfLoadedDocument : PdfDocumentBase
    {
        /// <summary>Parses the PDF; bytes that are no PDF throw.</summary>
        public PdfLoadedDocument(byte[] file) : base(PdfReader.Open(new MemoryStream(file), PdfDocumentOpenMode.Modify))
        {
            Pages = new PdfLoadedPageCollection(this);
            // Only a loaded PdfDocument's save writes attachments, so files added to this list are
            // not embedded when a loaded document is saved in this stub; Syncfusion embeds
            // attachments added to a loaded document.
            Attachments = ReadAttachments().ToList();
            OwnXmp = ReadXmp(Document.Internals.Catalog.Elements.GetDictionary("/Metadata")?.Stream?.UnfilteredValue);
        }

        public PdfLoadedPageCollection Pages { get; }
        /// <summary>The embedded files of the name tree.</summary>
        public List<PdfAttachment> Attachments { get; }

        private static XElement? ReadXmp(byte[]? packet)
        {
            try
            {
                return packet == null ? null : XDocument.Parse(Encoding.UTF8.GetString(packet).TrimStart('\uFEFF')).Root;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        private IEnumerable<PdfAttachment> ReadAttachments()
        {
            var names = Document.Internals.Catalog.Elements.GetDictionary("/Names")?.Elements.GetDictionary("/EmbeddedFiles");
            return names == null ? [] : ReadNameTree(names);
        }

        private static IEnumerable<PdfAttachment> ReadNameTree(PdfDictionary node)
        {
            foreach (var kid in node.Elements.GetArray("/Kids")?.Elements.OfType<PdfReference>() ?? [])
            {
                foreach (var attachment in ReadNameTree((PdfDictionary)kid.Value)) yield return attachment;
            }
            var names = node.Elements.GetArray("/Names");
            for (var i = 0; names != null && i + 1 < names.Elements.Count; i += 2)
            {
                var fileSpec = (PdfDictionary)((names.Elements[i + 1] as PdfReference)?.Value ?? names.Elements[i + 1]);
                var stream = fileSpec.Elements.GetDictionary("/EF")?.Elements.GetDictionary("/F");
                var name = fileSpec.Elements.GetString("/UF");
                yield return new PdfAttachment(name.Length > 0 ? name : fileSpec.Elements.GetString("/F"), stream?.Stream.UnfilteredValue ?? [])
                {
                    Description = fileSpec.Elements.GetString("/Desc")
                };
            }
        }
    }
}

namespace Syncfusion.Pdf.Interactive
{
    public enum PdfAttachmentRelationship { Source, Data, Alternative, Supplement, Unspecified }

    public class PdfAttachment
    {
        public PdfAttachment(string fileName, byte[] data)
        {
            FileName = fileName;
            Data = data;
        }

        public string FileName { get; }
        public byte[] Data { get; }
        public string? Description { get; set; }
        public string? MimeType { get; set; }
        public DateTime ModificationDate { get; set; } = DateTime.Now;
        public PdfAttachmentRelationship Relationship { get; set; } = PdfAttachmentRelationship.Unspecified;

        /// <summary>Writes the embedded file stream and its file specification; returns the specification.</summary>
        internal PdfDictionary Embed(SharpDocument document)
        {
            var file = new PdfDictionary(document);
            file.Elements.SetName("/Type", "/EmbeddedFile");
            if (MimeType != null)
            {
                file.Elements.SetName("/Subtype", "/" + MimeType);
            }
            var parameters = new PdfDictionary(document);
            parameters.Elements.SetInteger("/Size", Data.Length);
            parameters.Elements["/ModDate"] = new PdfDate(ModificationDate);
            file.Elements["/Params"] = parameters;
            file.CreateStream(Data);
            document.Internals.AddObject(file);

            var fileSpec = new PdfDictionary(document);
            fileSpec.Elements.SetName("/Type", "/Filespec");
            fileSpec.Elements.SetString("/F", FileName);
            fileSpec.Elements.SetString("/UF", FileName);
            if (Description != null)
            {
                fileSpec.Elements.SetString("/Desc", Description);
            }
            fileSpec.Elements.SetName("/AFRelationship", "/" + Relationship);
            var embedded = new PdfDictionary(document);
            embedded.Elements.SetReference("/F", file);
            fileSpec.Elements["/EF"] = embedded;
            document.Internals.AddObject(fileSpec);
            return fileSpec;
        }
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfGraphicsUnit { Centimeter, Pica, Pixel, Point, Inch, Document, Millimeter }

    public class PdfUnitConverter
    {
        private static float PointsPer(PdfGraphicsUnit unit) => unit switch
        {
            PdfGraphicsUnit.Centimeter => 72f / 2.54f,
            PdfGraphicsUnit.Millimeter => 72f / 25.4f,
            PdfGraphicsUnit.Inch => 72f,
            PdfGraphicsUnit.Pica => 12f,
            PdfGraphicsUnit.Pixel => 72f / 96f,
            PdfGraphicsUnit.Document => 72f / 300f,
            _ => 1f
        };

        public float ConvertUnits(float value, PdfGraphicsUnit from, PdfGraphicsUnit to) => value * PointsPer(from) / PointsPer(to);
    }

    public abstract class PdfImage : IDisposable
    {
        internal abstract XImage Image { get; }
        public abstract void Dispose();
    }

    /// <summary>A PNG or JPEG image, read from the stream's start whatever its position.</summary>
    public class PdfBitmap : PdfImage
    {
        private readonly XImage _image;

        public PdfBitmap(Stream stream)
        {
            var data = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(data);
            data.Position = 0;
            _image = XImage.FromStream(data);
        }

        internal override XImage Image => _image;
        public override void Dispose() => _image.Dispose();
    }

    /// <summary>A page of a saved document, drawn as a form.</summary>
    public class PdfTemplate
    {
        internal PdfTemplate(byte[] document, int pageIndex)
        {
            Document = document;
            PageIndex = pageIndex;
        }

        internal byte[] Document { get; }
        internal int PageIndex { get; }
    }

    /// <summary>Draws on a page from its top-left corner, in points, inside the page's margins.</summary>
    public class PdfGraphics
    {
        private readonly SharpPage _page;
        private readonly PdfMargins _margins;

        internal PdfGraphics(SharpPage page, PdfMargins margins)
        {
            _page = page;
            _margins = margins;
        }

        public SizeF ClientSize => new((float)_page.Width.Point - _margins.Left - _margins.Right,
            (float)_page.Height.Point - _margins.Top - _margins.Bottom);

        /// <summary>At the image's natural size.</summary>
        public void DrawImage(PdfImage image, PointF point)
            => DrawImage(image, point.X, point.Y, (float)image.Image.PointWidth, (float)image.Image.PointHeight);

        public void DrawImage(PdfImage image, float x, float y, float width, float height)
            => Draw(g => g.DrawImage(image.Image, x + _margins.Left, y + _margins.Top, width, height));

        public void DrawPdfTemplate(PdfTemplate template, PointF location, SizeF size)
        {
            using var form = XPdfForm.FromStream(new MemoryStream(template.Document));
            form.PageIndex = template.PageIndex;
            Draw(g => g.DrawImage(form, location.X + _margins.Left, location.Y + _margins.Top, size.Width, size.Height));
        }

        private void Draw(Action<XGraphics> draw)
        {
            using var graphics = XGraphics.FromPdfPage(_page, XGraphicsPdfPageOptions.Append);
            draw(graphics);
        }
    }
}

namespace Syncfusion.Pdf.Security
{
    public enum PdfEncryptionKeySize { Key128Bit }

    public enum PdfEncryptionAlgorithm { AES }

    /// <summary>Bits as the PDF standard security handler's permission flags.</summary>
    [Flags]
    public enum PdfPermissionsFlags
    {
        Default = 0, Print = 4, EditContent = 8, CopyContent = 16, EditAnnotations = 32, FillFields = 256,
        AssembleDocument = 1024, FullQualityPrint = 2048
    }

    /// <summary>With a password set, the saved file is encrypted with AES and a 128-bit key.</summary>
    public class PdfSecurity
    {
        private PdfPermissionsFlags? _permissions;

        public PdfEncryptionKeySize KeySize { get; set; }
        public PdfEncryptionAlgorithm Algorithm { get; set; }
        public string? UserPassword { get; set; }
        public string? OwnerPassword { get; set; }
        public PdfPermissionsFlags Permissions { get => _permissions ?? PdfPermissionsFlags.Default; set => _permissions = value; }

        internal void Apply(SharpDocument document)
        {
            if (string.IsNullOrEmpty(UserPassword) && string.IsNullOrEmpty(OwnerPassword))
            {
                return;
            }
            var settings = document.SecuritySettings;
            settings.UserPassword = UserPassword ?? "";
            settings.OwnerPassword = OwnerPassword ?? "";
            // The XMP stays readable, as PDF/A and ZUGFeRD readers expect.
            document.SecurityHandler.SetEncryptionToV4UsingAES(false);
            if (_permissions is { } permissions)
            {
                settings.PermitPrint = permissions.HasFlag(PdfPermissionsFlags.Print);
                settings.PermitModifyDocument = permissions.HasFlag(PdfPermissionsFlags.EditContent);
                settings.PermitExtractContent = permissions.HasFlag(PdfPermissionsFlags.CopyContent);
                settings.PermitAnnotations = permissions.HasFlag(PdfPermissionsFlags.EditAnnotations);
                settings.PermitFormsFill = permissions.HasFlag(PdfPermissionsFlags.FillFields);
                settings.PermitAssembleDocument = permissions.HasFlag(PdfPermissionsFlags.AssembleDocument);
                settings.PermitFullQualityPrint = permissions.HasFlag(PdfPermissionsFlags.FullQualityPrint);
            }
        }
    }

    /// <summary>A certificate with its private key, from PFX bytes.</summary>
    public class PdfCertificate
    {
        public PdfCertificate(Stream pfx, string password)
        {
            var data = new MemoryStream();
            pfx.Position = 0;
            pfx.CopyTo(data);
            Certificate = X509CertificateLoader.LoadPkcs12(data.ToArray(), password, X509KeyStorageFlags.Exportable);
        }

        internal X509Certificate2 Certificate { get; }
    }

    /// <summary>Makes the document signed when it is saved: an invisible signature on the given page.</summary>
    public class PdfSignature
    {
        public PdfSignature(PdfDocumentBase document, PdfPageBase page, PdfCertificate certificate, string signatureName)
        {
            Certificate = certificate;
            PageIndex = page.Index;
            Name = signatureName;
            // A document holds one signature in this stub, so a second PdfSignature on the same
            // document replaces the first; Syncfusion adds a field for each signature.
            document.Signature = this;
        }

        internal PdfCertificate Certificate { get; }
        internal int PageIndex { get; }
        internal string Name { get; }

        /// <summary>PDFsharp names every signature field Signature1: the given name goes in its place in the saved PDF.</summary>
        internal string Rename(string pdf)
        {
            var index = pdf.LastIndexOf("/T(Signature1)", StringComparison.Ordinal);
            return index < 0 ? pdf : XmpPacket.Splice(pdf, index + "/T(".Length, "Signature1".Length, Name);
        }
    }

    /// <summary>
    /// Puts the stand-in's XMP and field name into the written bytes before PDFsharp's signer hashes them. They lie
    /// behind the signature's contents, so the second signed range now ends at the file's new end.
    /// </summary>
    internal class XmpPatchingSigner(IDigitalSigner signer, MemoryStream output, Func<string> patch) : IDigitalSigner
    {
        public string CertificateName => signer.CertificateName;
        public Task<int> GetSignatureSizeAsync() => signer.GetSignatureSizeAsync();

        public Task<byte[]> GetSignatureAsync(Stream stream)
        {
            var range = Regex.Match(patch(), @"/ByteRange\[0 (\d+) (\d+) \d+\] *", RegexOptions.RightToLeft);
            var (first, second) = (int.Parse(range.Groups[1].Value), int.Parse(range.Groups[2].Value));
            Encoding.ASCII.GetBytes($"/ByteRange[0 {first} {second} {output.Length - second}]".PadRight(range.Length)).CopyTo(output.GetBuffer(), range.Index);
            var signed = new MemoryStream();
            signed.Write(output.GetBuffer(), 0, first);
            signed.Write(output.GetBuffer(), second, (int)output.Length - second);
            signed.Position = 0;
            return signer.GetSignatureAsync(signed);
        }
    }
}

namespace Syncfusion.Pdf.Xmp
{
    public class XmpMetadata
    {
        public BasicSchema BasicSchema { get; } = new();
        public PDFSchema PDFSchema { get; } = new();
    }

    public class BasicSchema
    {
        public string? CreatorTool { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime MetadataDate { get; set; }
        public DateTime ModifyDate { get; set; }
    }

    public class PDFSchema
    {
        public string? Producer { get; set; }
    }
}
