/*
 * Rotates or resizes encoded images with SkiaSharp and re-encodes each result as PNG into a new
 * MemoryStream, reporting the new pixel size through an out SizeF. Both methods decode the input
 * bytes, draw onto a fresh bitmap through a canvas and encode that bitmap; they share no state.
 */
using Syncfusion.Drawing;

namespace obletec.Pdf.Common.Helper
{
    internal static class ImageHelper
    {
        public static MemoryStream Rotate(byte[] imageBytes, float rotationAngle, out SizeF newSize)
        {
            // The caller owns the returned stream, and it is not rewound after writing, so its
            // Position sits at the end of the PNG data.
            MemoryStream memoryStream = new MemoryStream();
            using (SkiaSharp.SKBitmap imageBitmap = SkiaSharp.SKBitmap.Decode(imageBytes))
            {
                double angle = rotationAngle * Math.PI / 180;

                // Absolute sine and cosine give the bounding box of the rotated rectangle in any
                // quadrant: a 100x50 image at 90 degrees yields 50x100, and at 45 degrees both
                // sides become (int)(70.7 + 35.4) = 106.
                float cos = Math.Abs((float)Math.Cos(angle));
                float sin = Math.Abs((float)Math.Sin(angle));
                int originalWidth = imageBitmap.Width;
                int originalHeight = imageBitmap.Height;

                int width = (int)(cos * originalWidth + sin * originalHeight);
                int height = (int)(cos * originalHeight + sin * originalWidth);

                using (SkiaSharp.SKBitmap surface = new SkiaSharp.SKBitmap(width, height))
                {
                    using (SkiaSharp.SKCanvas canvas = new SkiaSharp.SKCanvas(surface))
                    {
                        // Clear leaves the corners outside the rotated image transparent.
                        canvas.Clear();
                        // Translating to the new centre, rotating, then translating back by half
                        // the original size turns the image about its own centre; these halves use
                        // integer division, so odd sizes round down by half a pixel.
                        canvas.Translate(width / 2, height / 2);
                        canvas.RotateDegrees(rotationAngle);
                        canvas.Translate(-originalWidth / 2, -originalHeight / 2);
                        canvas.DrawBitmap(imageBitmap, new SkiaSharp.SKPoint());
                        using (SkiaSharp.SKData encoded = surface.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                        {
                            encoded.SaveTo(memoryStream);
                        }
                        newSize = new SizeF(surface.Width, surface.Height);
                        return memoryStream;
                    }
                }
            }
        }

        /// <summary>
        /// Fits the image into a width by height box with its aspect ratio kept; newSize reports
        /// the pixel size actually produced.
        /// </summary>
        public static MemoryStream Resize(byte[] imageBytes, int width, int height, out SizeF newSize)
        {
            using (MemoryStream ms1 = new MemoryStream(imageBytes))
            using (SkiaSharp.SKManagedStream skStream = new SkiaSharp.SKManagedStream(ms1))
            using (SkiaSharp.SKBitmap bitmap = SkiaSharp.SKBitmap.Decode(skStream))
            {
                int originalWidth = bitmap.Width;
                int originalHeight = bitmap.Height;
                // Only the longer side is matched to its target and the other follows the ratio:
                // 400x200 into 100x100 gives 100x50, 200x400 gives 50x100, and a square image
                // takes the else branch, so height decides.
                float ratio = (float)originalWidth / originalHeight;
                int newWidth, newHeight;
                if (ratio > 1)
                {
                    newWidth = width;
                    newHeight = (int)(width / ratio);
                }
                else
                {
                    newWidth = (int)(height * ratio);
                    newHeight = height;
                }
                newSize = new SizeF(newWidth, newHeight);
                using SkiaSharp.SKBitmap newBitmap = new SkiaSharp.SKBitmap(newWidth, newHeight);
                using (SkiaSharp.SKImage image = SkiaSharp.SKImage.FromBitmap(bitmap))
                using (SkiaSharp.SKCanvas resizeCanvas = new SkiaSharp.SKCanvas(newBitmap))
                {
                    // High-quality cubic sampling is used because both upscaling and downscaling pass
                    // through this one draw.
                    resizeCanvas.DrawImage(image, new SkiaSharp.SKRect(0, 0, newWidth, newHeight), new SkiaSharp.SKSamplingOptions(SkiaSharp.SKCubicResampler.Mitchell));
                }
                MemoryStream ms = new MemoryStream();
                using (SkiaSharp.SKImage image = SkiaSharp.SKImage.FromBitmap(newBitmap))
                using (SkiaSharp.SKData encoded = image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                {
                    encoded.SaveTo(ms);
                }
                return ms;
            }
        }


    }
}
