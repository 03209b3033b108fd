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
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            foreach (var body in new[] { "<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[]/Count 0>>" })
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{offsets.Count} 0 obj\n{body}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 3\n0000000000 65535 f \n").AppendJoin("", offsets.Select(o => $"{o:D10} 00000 n \n"));
            pdf.Append($"trailer\n<</Size 3/Root 1 0 R>>\nstartxref\n{xref}\n%%EOF");

#pragma warning disable CS0618
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Pdf.Stationery(Encoding.ASCII.GetBytes(pdf.ToString()), Helpers.Pdf((300, 200, XColors.Red))));
#pragma warning restore CS0618
        }

        [Fact]
        public async Task StationeryV2_PutsItsOneStationeryUnderEveryPage()
        {
#pragma warning disable CS0618
            var output = await Pdf.Stationery(BasePdf(3), Helpers.Pdf((300, 200, XColors.Red)));
#pragma warning restore CS0618

            for (var i = 0; i < 3; i++)
            {
                using var page = Helpers.Render(output, i);
                Assert.Equal(SKColors.Red, page.GetPixel(150, 100));
                Assert.Equal(SKColors.Black, page.GetPixel(20, 20));
            }
            Assert.Contains("pdfaid:part=\"1\"", Encoding.Latin1.GetString(output));
        }

        [Fact]
        public void DigitalSign_SignsAndWritesTheBrandingOrTheFixedCreator_KeepingTheDocumentsXmp()
        {
            var pfx = Helpers.Pfx("secret");
            var invoice = new PdfZugferdService().CreateZugferdInvoice(new CreateRequest(BasePdf(1), Syncfusion.Pdf.ZugferdVersion.Version20, File.ReadAllBytes("Data/invoice.xml")));

            var branded = Pdf.DigitalSign(new SignRequest(invoice, new SignOptions(pfx, "secret"), new Branding("Fabrikam Studio", "Fabrikam PDF")));
            var plain = Pdf.DigitalSign(new SignRequest(BasePdf(1), new SignOptions(pfx, "secret"), null));

            Assert.True(Helpers.SignatureVerifies(branded));
            Assert.True(Helpers.SignatureVerifies(plain));
            using var brandedPdf = Helpers.Open(branded);
            using var plainPdf = Helpers.Open(plain);
            Assert.Equal("Fabrikam Studio", brandedPdf.Info.Creator);
            Assert.Contains("zf:DocumentFileName=\"factur-x.xml\"", Encoding.Latin1.GetString(branded));
            Assert.Equal("Created by Fabrikam API Service.", plainPdf.Info.Creator);
        }

        [Fact]
        public void Sign_SignsWithItsOwnCreatorTool()
        {
#pragma warning disable CS0618
            var signed = Pdf.Sign(BasePdf(1), new PdfCertificate(Helpers.Pfx("secret"), "secret"));
#pragma warning restore CS0618

            Assert.True(Helpers.SignatureVerifies(signed));
            Assert.Contains("xmp:CreatorTool=\"Signed by Fabrikam API Service.\"", Encoding.Latin1.GetString(signed));
        }
    }
}
