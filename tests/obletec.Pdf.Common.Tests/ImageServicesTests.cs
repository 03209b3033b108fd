/*
 * Tests the page-to-image and image-to-PDF services. ThreePages, a three-page PDF of different
 * sizes and colours, is rendered through PdfToImageService and PDFtoImageService and checked by
 * decoded PNG size and pixel colour. ImageToPdfService gets PNGs, and its PDF is opened and
 * rendered back to check page size and image placement. Failures are checked through
 * ExceptionMessage on the result, not through thrown exceptions.
 */
using obletec.Pdf.Model.Enums.ImagetoPDF;
using PdfSharp.Drawing;
using SkiaSharp;
using Xunit;
using File = obletec.WebApi.BaseModel.Common.v2.File;
using ImageJob = obletec.Pdf.DataObjects.ImageToPdf.JobOptions;
using PageJob = obletec.Pdf.DataObjects.PdfToImage.JobOptions;

namespace obletec.Pdf.Common.Tests
{
    public class ImageServicesTests
    {
        /// <summary>
        /// Built once and shared by every test; the pages are A4, Letter and A5 in points.
        /// </summary>
        private static readonly byte[] ThreePages = Helpers.Pdf((595, 842, XColors.Red), (612, 792, XColors.Lime), (420, 595, XColors.Blue));

        [Fact]
        public async Task PdfToImageService_RendersEveryPageAtItsSizeAndColour()
        {
            var result = await new PdfToImageService(new PageJob { FileBytes = ThreePages }).StartConvertionAsync();

            Assert.Null(result.ExceptionMessage);
            var expected = new[] { (595, 842, SKColors.Red), (612, 792, SKColors.Lime), (420, 595, SKColors.Blue) };
            Assert.Equal(3, result.Files.Count);
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal("image/png", result.Files[i].Mime);
                using var png = SKBitmap.Decode(result.Files[i].Data);
                // The sizes are ints, so 595 * 200 / 72 truncates to 1652 pixels, the width of an
                // A4 page at 200 dpi.
                Assert.Equal((int)(expected[i].Item1 * 200 / 72), png.Width);
                Assert.Equal((int)(expected[i].Item2 * 200 / 72), png.Height);
                // The centre pixel shows the page's fill colour.
                Assert.Equal(expected[i].Item3, png.GetPixel(png.Width / 2, png.Height / 2));
            }
        }

        [Fact]
        public async Task PagesToConvert_SkipsAPagePastTheEnd_AndBothServicesAgree()
        {
            // Pages 5 and 2 of a three-page file: page 5 yields no image and page 2 the lime page,
            // so page numbers start at 1.
            var first = await new PdfToImageService(new PageJob { FileBytes = ThreePages, PagesToConvert = [5, 2] }).StartConvertionAsync();
            var second = await new PDFtoImageService(new PageJob { FileBytes = ThreePages, PagesToConvert = [5, 2] }).StartConvertionAsync();

            Assert.Single(first.Files);
            using var png = SKBitmap.Decode(first.Files[0].Data);
            Assert.Equal(SKColors.Lime, png.GetPixel(10, 10));
            // Both services must give byte-identical PNGs for the same page.
            Assert.Equal(first.Files[0].Data, Assert.Single(second.Files).Data);
            // The PDFium file named for the app is one that the PDFium package puts beside it.
            var pdfium = new PdfiumViewer.PdfiumResolveEventArgs();
            // A null sender is passed; the resolver fills PdfiumFileName, which must name an
            // existing file.
            Pdfium.Resolver.PdfiumResolver_Resolve(null, pdfium);
            Assert.True(System.IO.File.Exists(pdfium.PdfiumFileName));
        }

        [Fact]
        public async Task PdfToImageService_ReportsMissingOptionsAndBadBytes()
        {
            // A service built without options returns a result instead of throwing.
            var withoutOptions = await new PdfToImageService().StartConvertionAsync();
            var notAPdf = await new PDFtoImageService(new PageJob { FileBytes = [1, 2, 3], PagesToConvert = [1] }).StartConvertionAsync();

            Assert.Contains("PDFtoImageJobOptions", withoutOptions.ExceptionMessage);
            Assert.Null(withoutOptions.Files);
            Assert.True(withoutOptions.ProcessingTimeInMilliseconds >= 0);
            Assert.NotNull(notAPdf.ExceptionMessage);
        }

        [Fact]
        public async Task ImageToPdfService_FitsLargeImagesIntoThePage_AndKeepsSmallOnes()
        {
            // The first image is larger than an A4 page in points, the second smaller.
            var files = new List<File> { new() { Data = Helpers.Png(2000, 1000, SKColors.Blue) }, new() { Data = Helpers.Png(100, 50, SKColors.Red) } };

            var result = await new ImageToPdfService(new ImageJob { Files = files, Size = PDFPageSize.A4 }).StartConvertionAsync();

            Assert.Null(result.ExceptionMessage);
            using (var pdf = Helpers.Open(result.File.Data))
            {
                Assert.Equal(2, pdf.PageCount);
                Assert.All(pdf.Pages.Cast<PdfSharp.Pdf.PdfPage>(), p => Assert.Equal((595, 842), ((int)p.Width.Point, (int)p.Height.Point)));
            }
            // The A4 page's drawable area is 515 x 762 points inside 40-point margins.
            using var large = Helpers.Render(result.File.Data, 0);
            // Fitted to the 515-point width, the image scales by 515/2000 to 515 x 257.5 points at
            // the top-left margin, spanning x 40 to 555 and y 40 to 297.5; the three pixels sit
            // just inside the right edge, just past it, and just below the bottom.
            Assert.Equal(SKColors.Blue, large.GetPixel(553, 296));
            Assert.Equal(SKColors.White, large.GetPixel(558, 300));
            Assert.Equal(SKColors.White, large.GetPixel(300, 302));
            using var small = Helpers.Render(result.File.Data, 1);
            // The small image keeps 100 x 50 points at the margin, spanning x 40 to 140 and y 40
            // to 90, so (138,88) is inside and (142,92) outside.
            Assert.Equal(SKColors.Red, small.GetPixel(138, 88));
            Assert.Equal(SKColors.White, small.GetPixel(142, 92));
        }

        [Fact]
        public async Task ImageToPdfService_NamesAnUnknownPageSize()
        {
            var files = new List<File> { new() { Data = Helpers.Png(10, 10, SKColors.Red) } };

            // 999 names no PDFPageSize member; the cast compiles for any int.
            var result = await new ImageToPdfService(new ImageJob { Files = files, Size = (PDFPageSize)999 }).StartConvertionAsync();

            Assert.Contains("Unknown PDF Page Size '999'", result.ExceptionMessage);
            Assert.Null(result.File);
        }
    }
}
