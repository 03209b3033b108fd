/*
 * Runs one PDF-to-image conversion job and reports the outcome as a ConvertResult instead of
 * throwing. The options constructor chains to the parameterless one, which calls RegisterLicense.
 * StartConvertionAsync passes the stored options to a new PdfToImage converter and times the run.
 * It returns either the produced files or the exception text, with the elapsed time in both cases.
 */
using obletec.Pdf.DataObjects.PdfToImage;
using log4net;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace obletec.Pdf.Common
{
    public class PDFtoImageService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private JobOptions _PDF2ImageJobOptions;
        public PDFtoImageService()
        {
            log.Info("Init PDF to Image Converter Service");
            obletec.SyncFusion.License.Init.RegisterLicense();
        }
        /// <summary>
        /// Chaining to this() runs the registration before the options are stored; the
        /// parameterless constructor leaves the options null, so a later conversion fails.
        /// </summary>
        public PDFtoImageService(JobOptions options) : this()
        {
            _PDF2ImageJobOptions = options;
        }

        public async Task<ConvertResult> StartConvertionAsync()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            ConvertResult result = new ConvertResult();
            try
            {
                // This exception is caught below, so the caller gets a result carrying
                // ExceptionMessage rather than a thrown exception.
                if (_PDF2ImageJobOptions == null)
                {
                    throw new ArgumentNullException("PDFtoImageJobOptions");
                }

                log.Info("**** Start processing job ****" + Environment.NewLine + Environment.NewLine);
                log.Debug("Starting PDF to Image convertion");
                
                    PdfToImage.PdfToImage pdfToImageConverter = new PdfToImage.PdfToImage();
                    result.Files = await pdfToImageConverter.ConvertPDFtoImagesAsync(_PDF2ImageJobOptions).ConfigureAwait(false);

                log.Info("**** Processing completed ****" + Environment.NewLine + Environment.NewLine);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Any Files assigned before the failure are dropped because the result object is
                // replaced.
                result = new ConvertResult
                {
                    ExceptionMessage =
                        ex.Message + Environment.NewLine +
                        "************* STACK *************" + Environment.NewLine +
                        ex.StackTrace
                };
            }
            finally
            {
                stopwatch.Stop();
                // This runs on success and on failure, including the null-options case, so every
                // returned result carries the elapsed time.
                result.ProcessingTimeInMilliseconds = stopwatch.ElapsedMilliseconds;
            }
            return result;
        }
    }
}
