/*
 * Renders the requested pages of a PDF to PNG files with PdfiumViewer on a thread-pool task. Page
 * numbers in PagesToConvert are 1-based, and each rendered page becomes a File with MIME type
 * image/png, in request order.
 */
namespace obletec.Pdf.Common.PdfToImage
{
    using obletec.Pdf.Common.Pdfium;
    using obletec.WebApi.BaseModel.Common.v2;
    using PdfiumViewer;

    internal class PdfToImage
    {
        public async Task<List<File>> ConvertPDFtoImagesAsync(obletec.Pdf.DataObjects.PdfToImage.JobOptions options)
        {
            // Unsubscribing first keeps repeated calls from stacking up copies of the handler on
            // the static event.
            PdfiumResolver.Resolve -= Resolver.PdfiumResolver_Resolve;
            PdfiumResolver.Resolve += Resolver.PdfiumResolver_Resolve;

            List<File> l_lstFiles = new List<File>();
            try
            {
                return await Task.Run(() =>
                {
                    using (var document = PdfiumViewer.PdfDocument.Load(new MemoryStream(options.FileBytes)))
                    {
                        foreach (var i in options.PagesToConvert)
                        {
                            // Numbers above the page count are skipped, so page 5 of a 4-page file
                            // yields no image; page 1 renders index 0, and a repeated number gives
                            // a repeated image.
                            if (i > document.PageCount) continue;
                            // The page's width and height are truncated to int, with the job's DPI
                            // values passed alongside.
                            using (var image = document.Render(i - 1, (int)document.PageSizes[i - 1].Width, (int)document.PageSizes[i - 1].Height, options.DpiX, options.DpiY, PdfRenderFlags.CorrectFromDpi))
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                    l_lstFiles.Add(new File() { Data = ms.ToArray(), Mime = "image/png" });
                                }
                            }
                        }
                    }
                    return l_lstFiles;
                }).ConfigureAwait(false);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
