/*
 * Runs a PDF-to-image conversion for job options given at construction, timing it with a Stopwatch
 * and wrapping the outcome in a result. Both constructors register the Syncfusion license, the
 * options one by chaining to the parameterless one. Failures inside the conversion, a missing
 * options object included, are caught and turned into a fresh result carrying message and stack
 * trace.
 */
namespace obletec.Pdf.Common
{
    using Syncfusion.Licensing;
    using System.Diagnostics;

    public class PdfToImageService
    {
        private obletec.Pdf.DataObjects.PdfToImage.JobOptions _PDF2ImageJobOptions = null;

        public PdfToImageService()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
        }
        public PdfToImageService(obletec.Pdf.DataObjects.PdfToImage.JobOptions options) : this()
        {
            _PDF2ImageJobOptions = options;
        }

        public async Task<obletec.Pdf.DataObjects.PdfToImage.ConvertResult> StartConvertionAsync()
        {
            Stopwatch swStopwatch = new Stopwatch();
            swStopwatch.Start();
            obletec.Pdf.DataObjects.PdfToImage.ConvertResult result = new obletec.Pdf.DataObjects.PdfToImage.ConvertResult();
            try
            {
                if (_PDF2ImageJobOptions == null)
                    throw new ArgumentNullException("PDFtoImageJobOptions");

                PdfToImage.PdfToImage pdfToImageConverter = new PdfToImage.PdfToImage();
                // ConfigureAwait(false) lets the rest of this method, the finally block included,
                // resume on a thread-pool thread instead of the caller's context.
                result.Files = await pdfToImageConverter.ConvertPDFtoImagesAsync(_PDF2ImageJobOptions).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                result = new obletec.Pdf.DataObjects.PdfToImage.ConvertResult()
                {
                    ExceptionMessage = ex.Message 
                                        + Environment.NewLine
                                        + "************* STACK *************"
                                        + Environment.NewLine
                                        + ex.StackTrace
                };
            }
            finally
            {
                swStopwatch.Stop();
                result.ProcessingTimeInMilliseconds = swStopwatch.ElapsedMilliseconds;
            }
            return result;
        }
    }
}
