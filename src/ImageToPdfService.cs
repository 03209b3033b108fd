/*
 * Runs an image-to-PDF conversion for job options given at construction and reports the outcome in
 * a result object, timing the run with a Stopwatch. Both constructors register the Syncfusion
 * license first, the options one by chaining. Any failure inside the conversion, missing options
 * included, is caught and turned into a new result holding the message and stack trace.
 */
namespace obletec.Pdf.Common
{
    using Syncfusion.Licensing;
    using System.Diagnostics;

    public class ImageToPdfService
    {
        /// <summary>
        /// Null when built without options.
        /// </summary>
        private obletec.Pdf.DataObjects.ImageToPdf.JobOptions _Image2PDFJobOptions = null;

        public ImageToPdfService()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
        }
        public ImageToPdfService(obletec.Pdf.DataObjects.ImageToPdf.JobOptions options) : this()
        {
            _Image2PDFJobOptions = options;
        }

        public async Task<obletec.Pdf.DataObjects.ImageToPdf.ConvertResult> StartConvertionAsync()
        {
            Stopwatch swStopwatch = new Stopwatch();
            swStopwatch.Start();
            obletec.Pdf.DataObjects.ImageToPdf.ConvertResult result = new obletec.Pdf.DataObjects.ImageToPdf.ConvertResult();
            try
            {
                if (_Image2PDFJobOptions == null)
                    throw new ArgumentNullException("PDFtoImageJobOptions");

                ImageToPdf.ImageToPdf imageToPdfConverter = new ImageToPdf.ImageToPdf();
                result.File = await imageToPdfConverter.ConvertImagesToPDFAsync(_Image2PDFJobOptions);
            }
            catch (Exception ex)
            {
                // The fresh result replaces the empty one, so an error result has no File, only
                // the message.
                result = new obletec.Pdf.DataObjects.ImageToPdf.ConvertResult()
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
                // Set in finally, so both success and error results carry the elapsed
                // milliseconds.
                swStopwatch.Stop();
                result.ProcessingTimeInMilliseconds = swStopwatch.ElapsedMilliseconds;
            }
            return result;

        }
    }
}
