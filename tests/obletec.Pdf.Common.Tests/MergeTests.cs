/*
 * Runs the merge entry point end to end. Each test builds document settings, passes PDF bytes
 * through Pdf.Merge, then reopens or renders the result through the PDFsharp and SkiaSharp helpers
 * to check page order, rotation, metadata, attachments, encryption, signing and settings
 * validation. The fixture PDFs are built once as static byte arrays that every test shares and
 * only reads. Some checks read the merged bytes as Latin-1 text, which maps each byte to one char,
 * so PDF names and XMP attributes can be matched in the raw output without parsing it.
 */
using System.Text;
using FluentValidation;
using obletec.Pdf.Common.CompatibleModels;
using obletec.Pdf.Model.Enums.General;
using obletec.Pdf.Model.Enums.Security;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using SkiaSharp;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Interactive;
using Xunit;

namespace obletec.Pdf.Common.Tests
{
    public class MergeTests
    {
        /// <summary>
        /// Two 300 by 200 point pages, red then lime. The first test reads merged pages one and two
        /// by colour, so it depends on this order.
        /// </summary>
        private static readonly byte[] TwoPages = Helpers.Pdf((300, 200, XColors.Red), (300, 200, XColors.Lime));
        private static readonly byte[] OnePage = Helpers.Pdf((300, 200, XColors.Blue));

        [Fact]
        public async Task Merge_KeepsPageOrder_RotatesTheFilesPages_AndWritesTitleBrandingAndAttachment()
        {
            // The second attachment has no description, so the record's optional parameter gives
            // null. The invoice extraction check further down expects this attachment's bytes
            // back.
            var settings = new InternalDocumentSettings
            {
                Title = "Q4",
                Attachments = [new Attachment("notes.txt", "hello"u8.ToArray(), "text/plain", "Notes"), new Attachment("factur-x.xml", "<x/>"u8.ToArray(), "text/xml")],
                BrandingOptions = new Branding("Fabrikam Studio", "Fabrikam PDF")
            };

            // Files are merged in argument order. TwoPages supplies unrotated pages one and two,
            // and OnePage supplies page three with a 90 degree rotation.
            var merged = await Pdf.Merge(new MergeRequest(settings, new MergeFile(TwoPages), new MergeFile(OnePage, PdfPageRotateAngle.RotateAngle90)));

            using (var pdf = Helpers.Open(merged))
            {
                Assert.Equal(3, pdf.PageCount);
                // Only the page from the file that was given a rotation carries /Rotate 90. Pages
                // from the other file keep 0, so the rotation is applied per file and not to the
                // whole document.
                Assert.Equal([0, 0, 90], pdf.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(p => p.Rotate));
                Assert.Equal("Q4", pdf.Info.Title);
                Assert.Equal("Fabrikam Studio", pdf.Info.Creator);
                // Contains rather than Equal: the producer entry only has to include the branding
                // value, not match it exactly.
                Assert.Contains("Fabrikam PDF", pdf.Info.Elements.GetString("/Producer"));
            }
            // Point (150, 100) is the centre of a 300 by 200 page, so it samples the page fill and
            // stays clear of any edge.
            Assert.Equal([SKColors.Red, SKColors.Lime], new[] { 0, 1 }.Select(i => Helpers.Render(merged, i).GetPixel(150, 100)));
            Assert.Equal("hello"u8.ToArray(), new PdfZugferdService().ExtractAttachments(new ExtractRequest(merged))["notes.txt"]);
            Assert.Equal("<x/>"u8.ToArray(), new PdfZugferdService().ExtractZugferdInvoice(new ExtractRequest(merged)));
            var raw = Encoding.Latin1.GetString(merged);
            // The MIME type is written as a PDF name, where '/' is escaped as #2F, so "text/plain"
            // shows up as text#2Fplain.
            Assert.Contains("/Subtype/text#2Fplain", raw);
            Assert.Contains("xmp:CreatorTool=\"Fabrikam Studio\"", raw);
        }

        [Fact]
        public async Task Merge_WithPasswords_NeedsTheUserPasswordToOpen()
        {
            var settings = new InternalDocumentSettings
            {
                SecurityOptions = new Security(ProtectionMode.UserPasswordProtected | ProtectionMode.PermissionPasswordProtected, "open", "owner")
            };

            var merged = await Pdf.Merge(new MergeRequest(settings, new MergeFile(OnePage)));

            // Import mode with no password must fail, because a user password is set. ThrowsAny
            // accepts any exception type the reader raises.
            Assert.ThrowsAny<Exception>(() => PdfReader.Open(new MemoryStream(merged), PdfDocumentOpenMode.Import));
            // Supplying the user password "open" is enough to read the single page.
            using var pdf = Helpers.Open(merged, "open");
            Assert.Equal(1, pdf.PageCount);
        }

        [Fact]
        public async Task Merge_WithSigningOptions_IsSigned()
        {
            var settings = new InternalDocumentSettings { SigningOptions = new SignOptions(Helpers.Pfx("secret"), "secret") };

            var merged = await Pdf.Merge(new MergeRequest(settings, new MergeFile(OnePage)));

            Assert.True(Helpers.SignatureVerifies(merged));
        }

        [Fact]
        public async Task Merge_WithZugferdAndCompression_EmbedsTheInvoiceAndKeepsItsXmp()
        {
            // The invoice XML is read from the test's output folder, so Data/invoice.xml has to be
            // copied there at build time.
            var xml = File.ReadAllBytes("Data/invoice.xml");
            var settings = new InternalDocumentSettings
            {
                ConformanceLevel = ConformanceLevel.Pdf_A_1b,
                Compress = true,
                ZugferdOptions = new ZugferdOptions("factur-x.xml", xml, ZugferdVersion.Version20, PdfAttachmentRelationship.Alternative)
            };

            // Compress is on here, yet the checks that follow still expect the attachment bytes
            // back unchanged and the relationship, file name and PDF/A entries readable in the raw
            // output.
            var merged = await Pdf.Merge(new MergeRequest(settings, new MergeFile(TwoPages)));

            Assert.Equal(xml, new PdfZugferdService().ExtractAttachments(new ExtractRequest(merged))["factur-x.xml"]);
            var raw = Encoding.Latin1.GetString(merged);
            Assert.Contains("/AFRelationship/Alternative", raw);
            Assert.Contains("zf:DocumentFileName=\"factur-x.xml\"", raw);
            Assert.Contains("pdfaid:part=\"1\"", raw);
        }

        [Fact]
        public async Task Merge_ValidatesTheSettingsFirst()
        {
            // An attachment with null Data, a permission-only mode with no owner password, and a
            // user-password-only mode. Only the last should pass validation.
            var noData = new InternalDocumentSettings { Attachments = [new Attachment("empty.txt", null, "text/plain")] };
            var noOwnerPassword = new InternalDocumentSettings { SecurityOptions = new Security(ProtectionMode.PermissionPasswordProtected, null, null) };
            var userPasswordOnly = new InternalDocumentSettings { SecurityOptions = new Security(ProtectionMode.UserPasswordProtected, "open", null) };

            // The validation message has to name the offending attachment, so a caller can tell
            // which one had no data.
            var error = await Assert.ThrowsAsync<ValidationException>(() => Pdf.Merge(new MergeRequest(noData, new MergeFile(OnePage))));
            Assert.Contains("empty.txt", error.Message);
            await Assert.ThrowsAsync<ValidationException>(() => Pdf.Merge(new MergeRequest(noOwnerPassword, new MergeFile(OnePage))));
            // A user password without an owner password is accepted, and the result opens with
            // that password.
            using var pdf = Helpers.Open(await Pdf.Merge(new MergeRequest(userPasswordOnly, new MergeFile(OnePage))), "open");
            Assert.Equal(1, pdf.PageCount);
        }
    }
}
