using obletec.Pdf.Common.Helper;
using Syncfusion.Drawing;
using Syncfusion.Licensing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;

namespace obletec.Pdf.Common
{
    public static partial class Pdf
    {
        /// <summary>
        /// Draws an image on page pageNumber (1-based) with its top-left corner at location, in points. The image is
        /// scaled to the given size with its aspect ratio kept, then rotated by rotationAngle degrees.
        /// </summary>
        public static byte[] AddImage(byte[] pdfFile, int pageNumber, byte[] image, PointF location, SizeF size, int rotationAngle)
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            using var outputStream = new MemoryStream();
            using var document = new PdfLoadedDocument(pdfFile);
            // A page number past the end throws here, before anything is drawn.
            var page = document.Pages[pageNumber - 1];

            using var resized = ImageHelper.Resize(image, (int)size.Width, (int)size.Height, out _);
            using var rotated = ImageHelper.Rotate(resized.ToArray(), rotationAngle, out var rotatedSize);
            using var bitmap = new PdfBitmap(rotated);
            page.Graphics.DrawImage(bitmap, location.X, location.Y, rotatedSize.Width, rotatedSize.Height);

            document.Save(outputStream);
            document.Close(true);
            return outputStream.ToArray();
        }
    }
}
