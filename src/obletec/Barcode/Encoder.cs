// The maker's barcode package (not served by any registry): only the members the library uses; encoding hands on to ZXing.Net.
using obletec.Barcode.Model;
using obletec.Barcode.Model.Enums;
using SkiaSharp;
using ZXing;
using ZXing.Common;

namespace obletec.Barcode.Model.Enums
{
    public enum Status { Success, Failed }
}

namespace obletec.Barcode.Model
{
    /// <summary>What to encode: the symbology, the content and the image size in pixels.</summary>
    public class EncodeOptions
    {
        public BarcodeFormat Format { get; set; } = BarcodeFormat.QR_CODE;
        public string Content { get; set; }
        public int Width { get; set; } = 200;
        public int Height { get; set; } = 200;
    }

    public class EncodeResult
    {
        public Status Status { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>The barcode as PNG.</summary>
        public byte[] Image { get; set; }
    }
}

namespace obletec.Barcode
{
    /// <summary>
    /// Encodes barcodes with ZXing.Net's pixel-data writer and SkiaSharp's PNG encoder. Content that
    /// the symbology refuses gives a Failed result with ZXing's message; no exception escapes.
    /// </summary>
    public static class Encoder
    {
        public static EncodeResult Process(EncodeOptions options)
        {
            try
            {
                var writer = new BarcodeWriterPixelData
                {
                    Format = options.Format,
                    Options = new EncodingOptions { Width = options.Width, Height = options.Height }
                };
                var pixelData = writer.Write(options.Content);
                var info = new SKImageInfo(pixelData.Width, pixelData.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
                using var image = SKImage.FromPixelCopy(info, pixelData.Pixels);
                using var encoded = image.Encode(SKEncodedImageFormat.Png, 100);
                return new EncodeResult { Status = Status.Success, Image = encoded.ToArray() };
            }
            catch (Exception ex)
            {
                return new EncodeResult { Status = Status.Failed, ErrorMessage = ex.Message };
            }
        }
    }
}
