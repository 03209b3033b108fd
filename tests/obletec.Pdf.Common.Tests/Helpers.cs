/*
 * Builds the inputs the tests need and reads their outputs back. Pdf and Png draw with PDFsharp
 * and SkiaSharp; RawPdf and Stream assemble a file as text when a test needs fixed object numbers.
 * Open and Content parse with PdfReader, Render rasterises through PDFtoImage, and Pfx and
 * SignatureVerifies cover signing. Each method creates and disposes its own document, stream or
 * key, so they share no state.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using SkiaSharp;

namespace obletec.Pdf.Common.Tests
{
    /// <summary>Makes the input the tests need and reads their output.</summary>
    internal static class Helpers
    {
        /// <summary>A PDF whose pages have the given sizes in points, each filled with its colour.</summary>
        public static byte[] Pdf(params (double Width, double Height, XColor Color)[] pages)
        {
            using var document = new PdfSharp.Pdf.PdfDocument();
            foreach (var (width, height, color) in pages)
            {
                var page = document.AddPage();
                page.Width = XUnit.FromPoint(width);
                page.Height = XUnit.FromPoint(height);
                using var graphics = XGraphics.FromPdfPage(page);
                // The rectangle covers the whole page from 0,0, so any rendered pixel of the page
                // shows its colour.
                graphics.DrawRectangle(new XSolidBrush(color), 0, 0, width, height);
            }
            using var stream = new MemoryStream();
            document.Save(stream);
            return stream.ToArray();
        }

        /// <summary>A PDF written by hand from the bodies of its objects, numbered from 1; object 1 is the catalog.</summary>
        public static byte[] RawPdf(params string[] objects)
        {
            // The text is encoded as ASCII at the end, so character offsets equal byte offsets as
            // long as every body is ASCII.
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            foreach (var body in objects)
            {
                // The offset is taken before the object is appended, and the object number is the
                // list's count after adding, so the first body becomes object 1.
                offsets.Add(pdf.Length);
                pdf.Append($"{offsets.Count} 0 obj\n{body}\nendobj\n");
            }
            var xref = pdf.Length;
            // The xref lists the free entry for object 0, then one line per object with its offset
            // padded to ten digits. Size counts object 0, so three bodies give 4.
            pdf.Append($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f \n").AppendJoin("", offsets.Select(o => $"{o:D10} 00000 n \n"));
            // startxref holds the offset recorded just before the xref keyword was appended.
            pdf.Append($"trailer\n<</Size {offsets.Count + 1}/Root 1 0 R>>\nstartxref\n{xref}\n%%EOF");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>The body of a stream object for RawPdf.</summary>
        public static string Stream(string dictionary, string data) => $"<<{dictionary}/Length {data.Length}>>\nstream\n{data}\nendstream";

        public static byte[] Png(int width, int height, SKColor color)
        {
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(color);
            // PNG is lossless, so every pixel decodes back to the given colour.
            return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }

        /// <summary>
        /// A null password opens files without encryption.
        /// </summary>
        public static PdfSharp.Pdf.PdfDocument Open(byte[] pdf, string password = null)
            => PdfReader.Open(new MemoryStream(pdf), password, PdfDocumentOpenMode.Import);

        /// <summary>Page (0-based) rendered at 72 dpi: one pixel a point.</summary>
        public static SKBitmap Render(byte[] pdf, int page)
            => PDFtoImage.Conversion.ToImage(new MemoryStream(pdf), page, false, null, new PDFtoImage.RenderOptions(Dpi: 72));

        /// <summary>
        /// A new 2048-bit RSA key and a self-signed certificate valid from a day ago to a day
        /// ahead, exported with its private key as PFX under the given password.
        /// </summary>
        public static byte[] Pfx(string password)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=obletec test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            return certificate.Export(X509ContentType.Pfx, password);
        }

        /// <summary>True when the PDF holds a signature whose CMS verifies over its byte range.</summary>
        public static bool SignatureVerifies(byte[] pdf)
        {
            var text = Encoding.Latin1.GetString(pdf);
            // Takes the first /ByteRange: two start and length pairs that leave out the
            // signature's hex string.
            var range = Regex.Match(text, @"/ByteRange\s*\[\s*(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s*\]");
            if (!range.Success)
            {
                return false;
            }
            // Skip(1) drops group 0, the whole match, leaving the four numbers.
            var r = range.Groups.Values.Skip(1).Select(g => int.Parse(g.Value)).ToArray();
            // The signed bytes are the two ranges joined: for [0 100 300 50] they are bytes 0 to
            // 99 and 300 to 349.
            var signed = pdf[r[0]..(r[0] + r[1])].Concat(pdf[r[2]..(r[2] + r[3])]).ToArray();
            // The gap between the ranges holds /Contents; its hex string is decoded, including any
            // zero bytes after the CMS.
            var der = Convert.FromHexString(Regex.Match(text[(r[0] + r[1])..r[2]], "<([0-9A-Fa-f]+)>").Groups[1].Value);
            var lengthBytes = der[1] & 0x7f;
            // Reads the long-form DER length of the outer SEQUENCE: der[1] & 0x7f is the count of
            // length bytes, read big-endian, so 30 82 05 A0 gives 2 bytes and a length of 1440.
            var length = der[2..(2 + lengthBytes)].Aggregate(0, (total, b) => total * 256 + b);
            var cms = new SignedCms(new ContentInfo(signed), true);
            // Decoding just the header and that length drops the trailing zero bytes.
            cms.Decode(der[..(2 + lengthBytes + length)]);
            // With verifySignatureOnly true the self-signed certificate's chain is not checked; a
            // bad signature throws instead of returning false.
            cms.CheckSignature(true);
            return true;
        }

        /// <summary>The text of a page's content streams, decoded.</summary>
        public static string Content(byte[] pdf, int page)
        {
            using var document = Open(pdf);
            // /Contents items may be references or direct streams; references are resolved, then
            // each stream's decoded bytes are joined in order as Latin1 text.
            return string.Concat(document.Pages[page].Contents.Elements.Select(c => c is PdfSharp.Pdf.Advanced.PdfReference r ? r.Value : c)
                .OfType<PdfSharp.Pdf.PdfDictionary>().Select(s => Encoding.Latin1.GetString(s.Stream.UnfilteredValue)));
        }
    }
}
