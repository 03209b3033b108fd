/*
 * Tests the page-content operations, which draw a barcode or an image onto existing pages. Each
 * test builds requests from small records, renders the resulting pages to bitmaps and then checks
 * pixel colours or decodes the barcode with ZXing. The pixel coordinates used in the checks assume
 * the render maps one point to one pixel.
 */
using obletec.Barcode.Model;
using obletec.Pdf.Model.AddBarcode;
using obletec.Pdf.Model.AddImage;
using PdfSharp.Drawing;
using SkiaSharp;
using Xunit;
using ZXing;
using BarcodeType = obletec.Pdf.Model.Enums.AddBarcode.Type;
using Unit = obletec.Pdf.Model.Enums.AddBarcode.Unit;

namespace obletec.Pdf.Common.Tests
{
    /// <summary>
    /// Rotation defaults to 0, so only tests that pass an angle rotate the barcode.
    /// </summary>
    internal record BarcodeRequest(byte[] PDFFile, EncodeOptions BarcodeEncodeOptions, BarcodeType Type, int RotationAngle = 0) : IAddBarcodeRequest
    {
        /// <summary>
        /// Every barcode request is placed at 1 inch across and 2 inches down.
        /// </summary>
        public BarcodePosition BarcodePosition => new() { Unit = Unit.Inch, XValue = 1, YValue = 2 };
    }

    internal record ImageSettings(byte[] Image, System.Drawing.PointF Location, System.Drawing.SizeF Size, int RotationAngle) : IImageSettings;

    internal record AddImageRequest(byte[] PDFFile, int PageNumber, IImageSettings ImageSettings) : IAddImageRequest;

    public class PageContentTests
    {
        private static readonly byte[] TwoWhitePages = Helpers.Pdf((400, 400, XColors.White), (400, 400, XColors.White));

        /// <summary>
        /// A 100 by 100 QR code. A property rather than a field, so each use gets a fresh options
        /// object.
        /// </summary>
        private static EncodeOptions Qr => new() { Format = BarcodeFormat.QR_CODE, Content = "INV-2026-0042", Width = 100, Height = 100 };

        /// <summary>
        /// Flattens the bitmap into RGB24 byte triples and drops alpha, the layout ZXing's
        /// RGBLuminanceSource is told to expect. Returns null when no barcode is found, which the
        /// front-page-only check relies on.
        /// </summary>
        private static string Decode(SKBitmap page)
        {
            var pixels = page.Pixels.SelectMany(c => new[] { c.Red, c.Green, c.Blue }).ToArray();
            return new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(pixels, page.Width, page.Height, RGBLuminanceSource.BitmapFormat.RGB24))?.Text;
        }

        [Fact]
        public async Task AddBarcode_PutsADecodableBarcodeAtThePositionOnTheChosenPages()
        {
            var allPages = await Pdf.AddBarcode(new BarcodeRequest(TwoWhitePages, Qr, BarcodeType.AllPages));
            var frontPage = await Pdf.AddBarcode(new BarcodeRequest(TwoWhitePages, Qr, BarcodeType.OnlyFrontPage));

            foreach (var page in new[] { 0, 1 })
            {
                using var rendered = Helpers.Render(allPages, page);
                Assert.Equal("INV-2026-0042", Decode(rendered));
                // 1 inch, 2 inches: 72 and 144 points from the top left; nothing above or left of it.
                Assert.Equal(SKColors.White, rendered.GetPixel(70, 142));
            }
            // With OnlyFrontPage the code decodes on page one, while page two decodes to nothing.
            using (var rendered = Helpers.Render(frontPage, 0)) Assert.Equal("INV-2026-0042", Decode(rendered));
            using (var rendered = Helpers.Render(frontPage, 1)) Assert.Null(Decode(rendered));
        }

        [Fact]
        public async Task AddBarcode_RotatesTheBarcode_AndRefusesContentTheSymbologyCannotHold()
        {
            var code128 = new EncodeOptions { Format = BarcodeFormat.CODE_128, Content = "INV-2026-0042", Width = 200, Height = 40 };

            // A wide, short Code 128 symbol (200 by 40) turned by 90 degrees, so its orientation
            // can be read from the dark pixels.
            var rotated = await Pdf.AddBarcode(new BarcodeRequest(TwoWhitePages, code128, BarcodeType.OnlyFrontPage, 90));
            // EAN-13 holds digits only, so letters must make generation fail with the library's
            // prefixed message.
            var error = await Assert.ThrowsAsync<Exception>(() => Pdf.AddBarcode(new BarcodeRequest(TwoWhitePages,
                new EncodeOptions { Format = BarcodeFormat.EAN_13, Content = "letters" }, BarcodeType.AllPages)));

            using var page = Helpers.Render(rotated, 0);
            // Collects every pixel whose red channel is below 128 on the 400 by 400 render. On
            // white paper that means the bars.
            var dark = Enumerable.Range(0, 400).SelectMany(x => Enumerable.Range(0, 400).Select(y => (x, y))).Where(p => page.GetPixel(p.x, p.y).Red < 128).ToList();
            // Unrotated, the symbol is wider than tall. After a 90 degree turn the dark area must
            // span more rows than columns.
            Assert.True(dark.Max(p => p.y) - dark.Min(p => p.y) > dark.Max(p => p.x) - dark.Min(p => p.x));
            Assert.StartsWith("Barcode generation failed! ", error.Message);
        }

        [Fact]
        public void AddImage_DrawsTheScaledImageOnTheGivenPageOnly()
        {
            var red = Helpers.Png(200, 100, SKColors.Red);

            // PageNumber is 1-based, so 2 targets the second page (render index 1). The 200 by 100
            // image is scaled into a 100 by 50 box at (50, 60).
            var output = Pdf.AddImage(new AddImageRequest(TwoWhitePages, 2, new ImageSettings(red, new(50, 60), new(100, 50), 0)));
            var turned = Pdf.AddImage(new AddImageRequest(TwoWhitePages, 2, new ImageSettings(red, new(50, 60), new(100, 50), 90)));

            using (var page = Helpers.Render(output, 1))
            {
                // Points just inside the box corners, (52, 62) and (147, 107), are red. Points
                // just past the right edge, below the bottom edge and above-left of the origin
                // stay white.
                Assert.Equal(SKColors.Red, page.GetPixel(52, 62));
                Assert.Equal(SKColors.Red, page.GetPixel(147, 107));
                Assert.Equal(SKColors.White, page.GetPixel(152, 80));
                Assert.Equal(SKColors.White, page.GetPixel(80, 112));
                Assert.Equal(SKColors.White, page.GetPixel(48, 58));
            }
            // The first page is untouched.
            using (var page = Helpers.Render(output, 0)) Assert.Equal(SKColors.White, page.GetPixel(75, 80));
            using (var page = Helpers.Render(turned, 1))
            {
                // With a 90 degree turn, the image covers a point below the unrotated box, and
                // (80, 162) stays white.
                Assert.Equal(SKColors.Red, page.GetPixel(72, 155));
                Assert.Equal(SKColors.White, page.GetPixel(80, 112 + 50));
            }
            // Page 3 does not exist in a two-page file, so the call must throw an out-of-range
            // exception.
            Assert.ThrowsAny<ArgumentOutOfRangeException>(() => Pdf.AddImage(new AddImageRequest(TwoWhitePages, 3, new ImageSettings(red, new(0, 0), new(10, 10), 0))));
        }
    }
}
