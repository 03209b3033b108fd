/*
 * Builds one PDF from a list of encoded images, one page per image, using Syncfusion for the
 * document and SkiaSharp only to read pixel dimensions. The requested page size is applied to the
 * document's page settings before any page is added, so every page shares it. Each image is
 * shrunk, never enlarged, to fit the page's client area with its aspect ratio kept, and is drawn
 * at the top-left corner. The finished document is saved to memory and returned as a File with a
 * PDF MIME type, all inside a thread-pool task.
 */
using obletec.Pdf.Common.Helper;
using obletec.Pdf.DataObjects.ImageToPdf;
using obletec.Pdf.Model.Enums.ImagetoPDF;
using obletec.WebApi.BaseModel.Common.v2;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using File = obletec.WebApi.BaseModel.Common.v2.File;
namespace obletec.Pdf.Common.ImageToPdf
{
	internal class ImageToPdf
	{
        /// <summary>
        /// The work runs inside Task.Run, so exceptions thrown in the lambda, including the one for
        /// an unmapped page size, reach the caller when the returned task is awaited.
        /// </summary>
        public async Task<File> ConvertImagesToPDFAsync(JobOptions options)
        {
            try
            {
                return await Task.Run(() =>
                {
                    PdfDocument doc = new PdfDocument();
                    PdfPageSettings settings = doc.PageSettings;

                    // Each PDFPageSize value maps to the Syncfusion PdfPageSize of the same name;
                    // a value with no case here falls to the default branch and stops the
                    // conversion before any page is created, so a new enum member needs a matching
                    // case.
                    switch (options.Size)
                    {

                        case PDFPageSize.Letter:
                            {
                                settings.Size = PdfPageSize.Letter;
                                break;
                            }

                        case PDFPageSize.HalfLetter:
                            {
                                settings.Size = PdfPageSize.HalfLetter;
                                break;
                            }

                        case PDFPageSize.Flsa:
                            {
                                settings.Size = PdfPageSize.Flsa;
                                break;
                            }

                        case PDFPageSize.ArchA:
                            {
                                settings.Size = PdfPageSize.ArchA;
                                break;
                            }

                        case PDFPageSize.ArchB:
                            {
                                settings.Size = PdfPageSize.ArchB;
                                break;
                            }

                        case PDFPageSize.ArchC:
                            {
                                settings.Size = PdfPageSize.ArchC;
                                break;
                            }

                        case PDFPageSize.ArchD:
                            {
                                settings.Size = PdfPageSize.ArchD;
                                break;
                            }

                        case PDFPageSize.ArchE:
                            {
                                settings.Size = PdfPageSize.ArchE;
                                break;
                            }

                        case PDFPageSize.B5:
                            {
                                settings.Size = PdfPageSize.B5;
                                break;
                            }

                        case PDFPageSize.B4:
                            {
                                settings.Size = PdfPageSize.B4;
                                break;
                            }

                        case PDFPageSize.B3:
                            {
                                settings.Size = PdfPageSize.B3;
                                break;
                            }

                        case PDFPageSize.B2:
                            {
                                settings.Size = PdfPageSize.B2;
                                break;
                            }

                        case PDFPageSize.B1:
                            {
                                settings.Size = PdfPageSize.B1;
                                break;
                            }

                        case PDFPageSize.Letter11x17:
                            {
                                settings.Size = PdfPageSize.Letter11x17;
                                break;
                            }

                        case PDFPageSize.B0:
                            {
                                settings.Size = PdfPageSize.B0;
                                break;
                            }

                        case PDFPageSize.A9:
                            {
                                settings.Size = PdfPageSize.A9;
                                break;
                            }

                        case PDFPageSize.A8:
                            {
                                settings.Size = PdfPageSize.A8;
                                break;
                            }

                        case PDFPageSize.A7:
                            {
                                settings.Size = PdfPageSize.A7;
                                break;
                            }

                        case PDFPageSize.A6:
                            {
                                settings.Size = PdfPageSize.A6;
                                break;
                            }

                        case PDFPageSize.A5:
                            {
                                settings.Size = PdfPageSize.A5;
                                break;
                            }

                        case PDFPageSize.A4:
                            {
                                settings.Size = PdfPageSize.A4;
                                break;
                            }

                        case PDFPageSize.A3:
                            {
                                settings.Size = PdfPageSize.A3;
                                break;
                            }

                        case PDFPageSize.A2:
                            {
                                settings.Size = PdfPageSize.A2;
                                break;
                            }

                        case PDFPageSize.A1:
                            {
                                settings.Size = PdfPageSize.A1;
                                break;
                            }

                        case PDFPageSize.A0:
                            {
                                settings.Size = PdfPageSize.A0;
                                break;
                            }

                        case PDFPageSize.Legal:
                            {
                                settings.Size = PdfPageSize.Legal;
                                break;
                            }

                        case PDFPageSize.Note:
                            {
                                settings.Size = PdfPageSize.Note;
                                break;
                            }

                        case PDFPageSize.A10:
                            {
                                settings.Size = PdfPageSize.A10;
                                break;
                            }

                        case PDFPageSize.Ledger:
                            {
                                settings.Size = PdfPageSize.Ledger;
                                break;
                            }

                        default:
                            {
                                // The message carries the value so an unmapped size can be
                                // identified from the exception.
                                throw new NotImplementedException($"Unknown PDF Page Size '{options.Size}'");
                            }
                    }

                    // Pages follow the order of options.Files; an empty list adds no page.
                    foreach (File inputFile in options.Files)
                    {
                        // Pages.Add creates the page with the document page settings chosen above.
                        PdfPage page = doc.Pages.Add();
                        PdfGraphics g = page.Graphics;
                        using MemoryStream imgMs = new MemoryStream(inputFile.Data);
                        using SkiaSharp.SKImage img = SkiaSharp.SKImage.FromEncodedData(imgMs);
                        using PdfBitmap pdfImg = new PdfBitmap(imgMs);
                        // ClientSize is the drawable area of the page and the bound the image is
                        // fitted into; the SKImage is used only for its pixel width and height,
                        // which are treated as PDF units.
                        float originalWidth = g.ClientSize.Width, originalHeight = g.ClientSize.Height;
                        float width = img.Width, height = img.Height;
                        float factor;
                        // Width is fitted first and height second, each step dividing the other
                        // side by the same factor to keep the ratio. With a 500x700 client area
                        // and a 1000x2000 image, factor 2 gives 500x1000, then factor 1000/700
                        // gives 350x700, which fits both bounds. Images already within the area
                        // keep their pixel size.
                        if (width > originalWidth)
                        {
                            factor = width / originalWidth;
                            width = originalWidth;
                            height /= factor;
                        }
                        if (height > originalHeight)
                        {
                            factor = height / originalHeight;
                            height = originalHeight;
                            width /= factor;
                        }
                        // Drawing at 0,0 places the image at the top-left of the client area; any
                        // remaining space stays blank.
                        g.DrawImage(pdfImg, 0, 0, width, height);
                    }
                    using MemoryStream ms = new MemoryStream();
                    // Save must come before Close(true), which releases the document's resources;
                    // ToArray copies the bytes out before the using declaration disposes the
                    // stream at the end of the lambda.
                    doc.Save(ms);
                    doc.Close(true);
                    return new File
                    {
                        Data = ms.ToArray(),
                        Mime = "application/pdf"
                    };
                });
            }
            catch (Exception)
            {
                // A bare throw rethrows the caught exception with its original stack trace, so
                // callers see the same exception as without the try block.
                throw;
            }
        }
    }
}
