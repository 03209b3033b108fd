/*
 * Tests stationery and signing. Stationery places a background PDF under each page of a base
 * document. Each test renders the output and checks that a background colour shows at the page
 * centre while the base page's own black square still shows at (20, 20), which proves the
 * stationery sits beneath the content. The signing tests verify the signature and then check the
 * creator written into the info dictionary or the XMP. The obsolete overloads are called with
 * warning CS0618 suppressed.
 */
using System.Text;
using obletec.Pdf.Common.CompatibleModels;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using SkiaSharp;
using Xunit;
using StationeryType = obletec.Pdf.Model.Enums.Stationery.Type;

namespace obletec.Pdf.Common.Tests
{
    public class StationeryAndSignTests
    {
        /// <summary>White pages with a black square at the top left as their own content.</summary>
        private static byte[] BasePdf(int pages)
        {
            // Each page gets a 20 by 20 black square at (10, 10), so point (20, 20) is black only
            // if the content stays above any stationery.
            using var document = new PdfSharp.Pdf.PdfDocument();
            for (var i = 0; i < pages; i++)
            {
                var page = document.AddPage();
                page.Width = XUnit.FromPoint(300);
                page.Height = XUnit.FromPoint(200);
                using var graphics = XGraphics.FromPdfPage(page);
                graphics.DrawRectangle(XBrushes.Black, 10, 10, 20, 20);
            }
            using var stream = new MemoryStream();
            document.Save(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Each stationery is a single full page of one solid colour, so a centre pixel tells which
        /// stationery was used.
        /// </summary>
        private static InternalStationeryPageSetting Setting(StationeryType type, XColor color)
            => new() { Type = type, Data = Helpers.Pdf((300, 200, color)) };

        [Fact]
        public async Task Stationery_PutsEachPagesStationeryUnderItsContent()
        {
            var request = new InternalStationeryRequest
            {
                DocumentSettings = new InternalDocumentSettings(),
                StationeryOptions = new InternalStationeryOptions
                {
                    BasePdf = BasePdf(4),
                    StationeryPageSettings =
                    [
                        Setting(StationeryType.FrontPage, XColors.Red), Setting(StationeryType.BackPage, XColors.Blue),
                        Setting(StationeryType.Back2Page, XColors.Lime), Setting(StationeryType.Inner, XColors.Yellow)
                    ]
                }
            };

            var output = await Pdf.Stationery(request);

            // For four pages: the front page gets red, the inner page yellow, the second-to-last
            // page lime (Back2Page) and the last page blue.
            var expected = new[] { SKColors.Red, SKColors.Yellow, SKColors.Lime, SKColors.Blue };
            for (var i = 0; i < 4; i++)
            {
                using var page = Helpers.Render(output, i);
                Assert.Equal(expected[i], page.GetPixel(150, 100));
                Assert.Equal(SKColors.Black, page.GetPixel(20, 20));
            }
        }

        [Fact]
        public async Task Stationery_FailsOnABasePdfWithoutPages()
        {
            // A hand-built PDF whose page tree has no kids and a count of 0.
            var pdf = Helpers.RawPdf("<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[]/Count 0>>");

#pragma warning disable CS0618
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Pdf.Stationery(pdf, Helpers.Pdf((300, 200, XColors.Red))));
#pragma warning restore CS0618
        }

        [Fact]
        public async Task StationeryV2_PutsItsOneStationeryUnderEveryPage()
        {
#pragma warning disable CS0618
            // The obsolete overload takes one stationery PDF and applies it to every base page.
            var output = await Pdf.Stationery(BasePdf(3), Helpers.Pdf((300, 200, XColors.Red)));
#pragma warning restore CS0618

            for (var i = 0; i < 3; i++)
            {
                using var page = Helpers.Render(output, i);
                Assert.Equal(SKColors.Red, page.GetPixel(150, 100));
                Assert.Equal(SKColors.Black, page.GetPixel(20, 20));
            }
            var raw = Encoding.Latin1.GetString(output);
            // The output has to carry PDF/A-1 identification and output intents and no
            // /Transparency entries, because PDF/A-1 does not allow transparency.
            Assert.Contains("pdfaid:part=\"1\"", raw);
            Assert.Contains("/OutputIntents", raw);
            Assert.DoesNotContain("/Transparency", raw);
        }

        [Fact]
        public void DigitalSign_SignsAndWritesTheBrandingOrTheFixedCreator_KeepingTheDocumentsXmp()
        {
            var pfx = Helpers.Pfx("secret");
            // XMP larger than the packet PDFsharp writes.
            var xmp = $"<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"><rdf:Description rdf:about=\"\" xmlns:zf=\"urn:zf\" zf:DocumentFileName=\"{new string('x', 3000)}\"/></rdf:RDF></x:xmpmeta>";
            // A hand-built one-page PDF whose catalog points at object 4, the XMP stream defined
            // below.
            var invoice = Helpers.RawPdf("<</Type/Catalog/Pages 2 0 R/Metadata 4 0 R>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 300 200]>>", Helpers.Stream("/Type/Metadata/Subtype/XML", xmp));

            // One call with branding and one with null branding, to compare the creator each
            // writes.
            var branded = Pdf.DigitalSign(new SignRequest(invoice, new SignOptions(pfx, "secret"), new Branding("Fabrikam Studio", "Fabrikam PDF")));
            var plain = Pdf.DigitalSign(new SignRequest(BasePdf(1), new SignOptions(pfx, "secret"), null));

            Assert.True(Helpers.SignatureVerifies(branded));
            Assert.True(Helpers.SignatureVerifies(plain));
            using var brandedPdf = Helpers.Open(branded);
            using var plainPdf = Helpers.Open(plain);
            Assert.Equal("Fabrikam Studio", brandedPdf.Info.Creator);
            // The long attribute still present after signing shows that the document's own XMP is
            // kept in full.
            Assert.Contains($"zf:DocumentFileName=\"{new string('x', 3000)}\"", Encoding.Latin1.GetString(branded));
            // Without branding, a fixed creator string is written instead.
            Assert.Equal("Created by Fabrikam API Service.", plainPdf.Info.Creator);
        }

        [Fact]
        public void Sign_SignsWithItsOwnCreatorTool()
        {
#pragma warning disable CS0618
            var signed = Pdf.Sign(BasePdf(1), new PdfCertificate(Helpers.Pfx("secret"), "secret"));
#pragma warning restore CS0618

            Assert.True(Helpers.SignatureVerifies(signed));
            // The obsolete Sign overload writes its own fixed creator tool into the XMP.
            Assert.Contains("xmp:CreatorTool=\"Signed by Fabrikam API Service.\"", Encoding.Latin1.GetString(signed));
        }
    }
}
