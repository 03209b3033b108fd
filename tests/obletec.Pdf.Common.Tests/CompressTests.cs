/*
 * Checks Pdf.Compress on built PDFs by reading the output back. Input builds a two-page document
 * with two copies of one image, a text field, a title, PieceInfo on page 1 and two content streams
 * on page 2. The default request is expected to merge the images, remove the form, title and
 * PieceInfo, and merge content streams, while a request with only PDFFile set keeps the form and
 * title. Results are checked through PdfReader, a raw byte count of image objects, and pixels of
 * pages rendered at one pixel a point.
 */
using System.Text;
using obletec.Pdf.Common.DataObjects.Compress;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Advanced;
using SkiaSharp;
using Xunit;

namespace obletec.Pdf.Common.Tests
{
    public class CompressTests
    {
        /// <summary>
        /// Two pages drawing the same PNG as two image objects, a text field, a Title, PieceInfo on page 1 and two
        /// content streams on page 2.
        /// </summary>
        private static byte[] Input()
        {
            // Each page of the input is imported from its own one-page document, so the two image
            // objects stay separate and Compress has something to merge.
            using var document = new PdfSharp.Pdf.PdfDocument();
            // Streams stay unfiltered, so Compress has uncompressed content to shrink when the
            // output is later checked to be smaller.
            document.Options.NoCompression = true;
            document.Info.Title = "Secret title";
            for (var i = 0; i < 2; i++)
            {
                // Pages of two documents: PDFsharp would share one image object within a document.
                using var source = PdfReader.Open(new MemoryStream(ImagePage()), PdfDocumentOpenMode.Import);
                document.AddPage(source.Pages[0]);
            }
            // An empty PieceInfo dictionary, which the default request must remove from every
            // page.
            document.Pages[0].Elements["/PieceInfo"] = new PdfDictionary(document);
            // A second content stream on page 2 makes its /Contents hold more than one stream;
            // afterwards every page must have a single reference there.
            document.Pages[1].Contents.AppendContent().CreateStream("0 0 1 rg 10 10 20 20 re f"u8.ToArray());
            var field = new PdfDictionary(document);
            field.Elements.SetName("/FT", "/Tx");
            field.Elements.SetString("/T", "name");
            field.Elements.SetString("/V", "Jane");
            // Registering the field as an indirect object gives it the Reference that the /Fields
            // array points to.
            document.Internals.AddObject(field);
            var form = new PdfDictionary(document);
            form.Elements["/Fields"] = new PdfArray(document, field.Reference!);
            document.Internals.Catalog.Elements["/AcroForm"] = form;
            using var stream = new MemoryStream();
            document.Save(stream);
            return stream.ToArray();
        }

        private static byte[] ImagePage()
        {
            using var document = new PdfSharp.Pdf.PdfDocument();
            using (var graphics = XGraphics.FromPdfPage(document.AddPage()))
            {
                graphics.DrawImage(XImage.FromStream(new MemoryStream(Helpers.Png(200, 200, SKColors.Red))), 50, 50, 200, 200);
            }
            using var stream = new MemoryStream();
            document.Save(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Split gives one more part than there are matches, so two occurrences yield three parts
        /// and a count of 2. Latin1 maps each byte to one char, so binary stream data cannot break
        /// the text. Only this exact byte sequence is counted.
        /// </summary>
        private static int ImageObjects(byte[] pdf) => Encoding.Latin1.GetString(pdf).Split("/Subtype/Image").Length - 1;

        [Fact]
        public async Task Compress_WithEveryDefaultFlag_SharesImagesFlattensAndStrips()
        {
            var input = Input();
            // The input holds two image objects, so a count of one afterwards comes from Compress
            // and not from the input.
            Assert.Equal(2, ImageObjects(input));

            var output = await Pdf.Compress(new DefaultCompressRequest { PDFFile = input });

            Assert.True(output.Length < input.Length);
            Assert.Equal(1, ImageObjects(output));
            using var pdf = Helpers.Open(output);
            Assert.Equal(2, pdf.PageCount);
            Assert.Null(pdf.Internals.Catalog.Elements["/AcroForm"]);
            // A removed title reads back as the empty string, not null.
            Assert.Equal("", pdf.Info.Title);
            Assert.All(pdf.Pages.Cast<PdfPage>(), p => Assert.Null(p.Elements["/PieceInfo"]));
            Assert.All(pdf.Pages.Cast<PdfPage>(), p => Assert.IsType<PdfReference>(p.Elements["/Contents"]));
            // Page 2 rendered at 72 dpi has the image at points 50 to 250 from the top-left, so
            // pixel (100,100) is inside it; red shows the merged image still draws there.
            Assert.Equal(SKColors.Red, Helpers.Render(output, 1).GetPixel(100, 100));
        }

        [Fact]
        public async Task Compress_KeepsWhatSharedResourcesServe_AndDrawsTheCheckedStateIntoItsRect_ButNoHiddenWidget()
        {
            // Both pages use resources 5; on page 2 a checkbox (10 pt box, 40 pt rect) ticked and a hidden field.
            string Page(string content, string annots = "") => $"<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]/Resources 5 0 R/Contents {content}{annots}>>";
            string Form(string data) => Helpers.Stream("/Subtype/Form/BBox[0 0 10 10]", data);
            // RawPdf numbers bodies from 1: 3 and 4 are the pages, 5 the shared resources, 6 the
            // ticked checkbox whose /AS /Yes selects appearance 12, 7 a widget with annotation
            // flag 2 (hidden) also drawn by 12, 8 and 9 the page contents, 10 to 13 the forms.
            var input = Helpers.RawPdf("<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R 4 0 R]/Count 2>>",
                Page("8 0 R"), Page("9 0 R", "/Annots[6 0 R 7 0 R]"), "<</XObject<</FA 10 0 R/FB 11 0 R>>>>",
                "<</Subtype/Widget/Rect[100 100 140 140]/AS/Yes/AP<</N<</Yes 12 0 R/Off 13 0 R>>>>>>",
                "<</Subtype/Widget/F 2/Rect[10 150 60 190]/AP<</N 12 0 R>>>>", Helpers.Stream("", "/FA Do"), Helpers.Stream("", "/FB Do"),
                Form("1 0 0 rg 0 0 9 9 re f"), Form("0 0 1 rg 0 0 9 9 re f"), Form("0 g 0 0 10 10 re f"), Form(""));

            var output = await Pdf.Compress(new DefaultCompressRequest { PDFFile = input });

            using var first = Helpers.Render(output, 0);
            using var second = Helpers.Render(output, 1);
            // Render's bitmap has its origin at the top-left and the page is 200 high, so pixel
            // (5,195) is PDF point (5,5), inside the square that FA and FB fill from the origin.
            // Red on page 1 and blue on page 2 show both entries of the shared resources survived.
            Assert.Equal(SKColors.Red, first.GetPixel(5, 195));
            Assert.Equal(SKColors.Blue, second.GetPixel(5, 195));
            // Pixel (135,65) is PDF point (135,135), near the top-right of the 100 to 140 rect. An
            // appearance drawn unscaled would only cover 100 to 110, so black here means it was
            // scaled to fill the rect.
            Assert.Equal(SKColors.Black, second.GetPixel(135, 65));
            // Pixel (35,30) is PDF point (35,170), inside the hidden widget's rect; white shows
            // its black appearance was not drawn.
            Assert.Equal(SKColors.White, second.GetPixel(35, 30));
        }

        [Fact]
        public async Task ClearXMPData_KeepsThePdfADeclaration()
        {
            using var document = new PdfSharp.Pdf.PdfDocument();
            // SetPdfA gives the document XMP metadata declaring PDF/A conformance.
            document.SetPdfA();
            document.AddPage();
            using var stream = new MemoryStream();
            document.Save(stream);

            var output = await Pdf.Compress(new DefaultConcatenateCompress { PDFFile = stream.ToArray(), ClearXMPData = true });

            // A plain substring search of the Latin1 text, so it finds the entry only where the
            // metadata is stored unfiltered.
            Assert.Contains("pdfaid:part", Encoding.Latin1.GetString(output));
        }

        [Fact]
        public async Task Compress_WithNoFlag_KeepsPagesFieldAndTitle()
        {
            // Only PDFFile is set, so every other member of the request keeps its default.
            var output = await Pdf.Compress(new DefaultConcatenateCompress { PDFFile = Input() });

            using var pdf = Helpers.Open(output);
            Assert.Equal(2, pdf.PageCount);
            Assert.NotNull(pdf.Internals.Catalog.Elements["/AcroForm"]);
            Assert.Equal("Secret title", pdf.Info.Title);
        }
    }
}
