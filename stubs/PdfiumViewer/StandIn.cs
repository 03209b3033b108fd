// Stand-in for PdfiumViewer, which no registry serves: only the members obletec.Pdf.Common calls, written from
// those callers. Rendering is handed to the served PDFtoImage (PDFium and SkiaSharp); images are written with
// SkiaSharp, with no GDI+ anywhere (System.Drawing.Common only names the format).
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using PDFtoImage;
using SkiaSharp;

namespace PdfiumViewer
{
    public class PdfiumResolveEventArgs : EventArgs
    {
        public string? PdfiumFileName { get; set; }
    }

    public delegate void PdfiumResolveEventHandler(object? sender, PdfiumResolveEventArgs e);

    /// <summary>
    /// Asks its handlers for a PDFium library file. A file that loads on this machine is used in place of the PDFium
    /// that PDFtoImage brings; otherwise (no such file, or one built for another system) the package's own is used.
    /// </summary>
    public static class PdfiumResolver
    {
        private static bool _resolverSet;

        public static event PdfiumResolveEventHandler? Resolve;

        internal static void EnsureLoaded()
        {
            var args = new PdfiumResolveEventArgs();
            Resolve?.Invoke(null, args);
            if (_resolverSet || args.PdfiumFileName is not { } fileName || !NativeLibrary.TryLoad(fileName, out var library))
            {
                return;
            }
            _resolverSet = true;
            NativeLibrary.SetDllImportResolver(typeof(Conversion).Assembly,
                (name, _, _) => name.Contains("pdfium", StringComparison.OrdinalIgnoreCase) ? library : IntPtr.Zero);
        }
    }

    [Flags]
    public enum PdfRenderFlags { CorrectFromDpi = 1 }

    /// <summary>A rendered page.</summary>
    public sealed class PdfRenderedImage : IDisposable
    {
        private readonly SKBitmap _bitmap;

        internal PdfRenderedImage(SKBitmap bitmap) => _bitmap = bitmap;

        public void Save(Stream stream, ImageFormat format)
        {
            if (format.Guid != ImageFormat.Png.Guid)
            {
                throw new NotSupportedException($"Image format {format} is not supported.");
            }
            _bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
        }

        public void Dispose() => _bitmap.Dispose();
    }

    public sealed class PdfDocument : IDisposable
    {
        private readonly byte[] _pdf;

        private PdfDocument(byte[] pdf)
        {
            _pdf = pdf;
            PageSizes = Conversion.GetPageSizes(new MemoryStream(pdf), false, null).ToList();
        }

        public static PdfDocument Load(Stream stream)
        {
            PdfiumResolver.EnsureLoaded();
            var data = new MemoryStream();
            stream.CopyTo(data);
            return new PdfDocument(data.ToArray());
        }

        public int PageCount => PageSizes.Count;

        /// <summary>Page sizes in points.</summary>
        public IList<System.Drawing.SizeF> PageSizes { get; }

        /// <summary>With CorrectFromDpi, width and height in points are scaled by dpi / 72 to pixels.</summary>
        public PdfRenderedImage Render(int page, int width, int height, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            if (flags.HasFlag(PdfRenderFlags.CorrectFromDpi))
            {
                width = (int)(width * dpiX / 72);
                height = (int)(height * dpiY / 72);
            }
            var options = new RenderOptions(Width: width, Height: height, WithAspectRatio: false);
            return new PdfRenderedImage(Conversion.ToImage(new MemoryStream(_pdf), page, false, null, options));
        }

        public void Dispose()
        {
        }
    }
}
