/*
 * Tests the ZUGFeRD service, which embeds invoice XML in a PDF, extracts attachments, the invoice
 * or the bare PDF, and validates invoices against business rules and schemas. Inputs are built
 * from one sample invoice, with string edits to break specific rules. Raw bytes read as Latin-1
 * are searched for the attachment relationship names. One test also validates in parallel while
 * creating new services, to check that setting up a service leaves shared schema files intact.
 */
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using SkiaSharp;
using Syncfusion.Pdf;
using Xunit;

namespace obletec.Pdf.Common.Tests
{
    public class ZugferdTests
    {
        private static readonly byte[] Invoice = File.ReadAllBytes("Data/invoice.xml");
        private static readonly byte[] TwoPages = Helpers.Pdf((300, 200, XColors.Red), (300, 200, XColors.Blue));
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own service.
        /// </summary>
        private readonly PdfZugferdService _service = new();

        /// <summary>
        /// Edits the sample invoice by plain text replacement. If `from` is not found, the invoice
        /// comes back unchanged and the test would lose its broken case.
        /// </summary>
        private static byte[] Changed(string from, string to) => Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(Invoice).Replace(from, to));

        /// <summary>
        /// Each version maps to its own attachment file name and AFRelationship value: /Data for
        /// the two first versions and /Source for version 2.0.
        /// </summary>
        [Theory]
        [InlineData(ZugferdVersion.Version1, "ZUGFeRD-invoice.xml", "/Data")]
        [InlineData(ZugferdVersion.Version11, "zugferd-invoice.xml", "/Data")]
        [InlineData(ZugferdVersion.Version20, "factur-x.xml", "/Source")]
        public void CreateZugferdInvoice_AttachesTheXmlUnderTheVersionsName(ZugferdVersion version, string fileName, string relationship)
        {
            var pdf = _service.CreateZugferdInvoice(new CreateRequest(TwoPages, version, Invoice));

            Assert.Equal(Invoice, _service.ExtractAttachments(new ExtractRequest(pdf))[fileName]);
            Assert.Contains("/AFRelationship" + relationship, Encoding.Latin1.GetString(pdf));
            using var document = Helpers.Open(pdf);
            Assert.Equal(2, document.PageCount);
        }

        [Fact]
        public void ExtractPdf_KeepsThePagesAndDropsTheAttachments_AndWhatPagesShareStaysOneObject()
        {
            using var source = new PdfSharp.Pdf.PdfDocument();
            var image = XImage.FromStream(new MemoryStream(Helpers.Png(10, 10, SKColors.Red)));
            for (var i = 0; i < 2; i++)
            {
                using var graphics = XGraphics.FromPdfPage(source.AddPage());
                // Both pages draw the same XImage, so the source PDF holds one image object that
                // both pages reference.
                graphics.DrawImage(image, 0, 0, 10, 10);
            }
            using var stream = new MemoryStream();
            source.Save(stream);
            var invoice = _service.CreateZugferdInvoice(new CreateRequest(stream.ToArray(), ZugferdVersion.Version20, Invoice));

            var pdf = _service.ExtractPdf(new ExtractRequest(invoice));

            Assert.Empty(_service.ExtractAttachments(new ExtractRequest(pdf)));
            using var document = Helpers.Open(pdf);
            Assert.Equal(2, document.PageCount);
            // Exactly one /Subtype/Image after extraction means the shared image was kept as one
            // object and not duplicated per page.
            Assert.Single(Regex.Matches(Encoding.Latin1.GetString(pdf), "/Subtype/Image"));
        }

        [Fact]
        public void ExtractZugferdInvoice_ReadsTheXmlFromThePdf_GivesXmlBack_AndNullWithoutAttachments()
        {
            var invoice = _service.CreateZugferdInvoice(new CreateRequest(TwoPages, ZugferdVersion.Version1, Invoice));

            Assert.Equal(Invoice, _service.ExtractZugferdInvoice(new ExtractRequest(invoice)));
            // Assert.Same: plain XML input is returned as the same array, not a copy.
            Assert.Same(Invoice, _service.ExtractZugferdInvoice(new ExtractRequest(Invoice)));
            // A PDF with no attachments yields null rather than an exception.
            Assert.Null(_service.ExtractZugferdInvoice(new ExtractRequest(TwoPages)));
        }

        [Fact]
        public void ValidateZugferd_AcceptsAValidInvoice_AsXmlAndInsideAPdf_WhileServicesAreConstructed()
        {
            var pdf = _service.CreateZugferdInvoice(new CreateRequest(TwoPages, ZugferdVersion.Version20, Invoice));

            Assert.Empty(_service.ValidateZugferd(new ExtractRequest(Invoice)));
            var response = _service.ExtractAndValidateZugferdInvoice(new ExtractRequest(pdf));
            Assert.Empty(response.ValidationResult);
            Assert.Equal(Invoice, response.ZUGFeRDXml);
            // An invoice with a byte order mark and no declaration is XML too.
            Assert.Empty(_service.ExtractAndValidateZugferdInvoice(new ExtractRequest([.. Encoding.UTF8.GetPreamble(), .. Changed("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "")])).ValidationResult);
            // Services constructed while others validate leave the schema files alone.
            Parallel.For(0, 16, i => Assert.Empty((i % 2 == 0 ? new PdfZugferdService() : _service).ValidateZugferd(new ExtractRequest(Invoice))));
        }

        [Fact]
        public void ValidateZugferd_ReportsBrokenRulesAndSchemaErrors()
        {
            // Removing the invoice number should break BR-02. Changing the grand total from 119.00
            // to 120.00 should break only BR-CO-15. Renaming TypeCode should produce a schema
            // error.
            var noNumber = _service.ValidateZugferd(new ExtractRequest(Changed("<ram:ID>INV-2026-0042</ram:ID>", "")));
            var wrongTotal = _service.ValidateZugferd(new ExtractRequest(Changed("<ram:GrandTotalAmount>119.00", "<ram:GrandTotalAmount>120.00")));
            var unknownElement = _service.ValidateZugferd(new ExtractRequest(Changed("<ram:TypeCode>380</ram:TypeCode>", "<ram:Kind>380</ram:Kind>")));

            Assert.Contains(noNumber, item => item.Severity == Model.Enums.General.Severity.Error && item.Message.StartsWith("[BR-02]"));
            // Single: a wrong grand total must produce exactly one finding and no other errors.
            var total = Assert.Single(wrongTotal);
            Assert.Equal(Model.Enums.General.Severity.Error, total.Severity);
            Assert.StartsWith("[BR-CO-15]-Invoice total amount with VAT (BT-112)", total.Message);
            // The schema error message names the unexpected element, "Kind".
            Assert.Contains(unknownElement, item => item.Message.Contains("Kind"));
        }

        [Fact]
        public void ValidateZugferd_RefusesEmptyInputAndPdfsWithoutInvoice()
        {
            // An empty input and a PDF without an invoice each raise an ArgumentException with a
            // fixed message.
            Assert.Equal("No file provided!", Assert.Throws<ArgumentException>(() => _service.ValidateZugferd(new ExtractRequest([]))).Message);
            Assert.Equal("No ZUGFeRD invoice was found!", Assert.Throws<ArgumentException>(() => _service.ValidateZugferd(new ExtractRequest(TwoPages))).Message);
        }
    }
}
