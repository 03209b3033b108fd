namespace obletec.Pdf.Common
{
    using Syncfusion.Licensing;
    using System.Diagnostics;

    public class PdfToImageService
    {
        private DataObjects.PdfToImage.JobOptions _PDF2ImageJobOptions = null;

        public PdfToImageService()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
        }
        public PdfToImageService(DataObjects.PdfToImage.JobOptions options) : this()
        {
            _PDF2ImageJobOptions = options;
        }

        public async Task<DataObjects.PdfToImage.ConvertResult> StartConvertionAsync()
        {
            Stopwatch swStopwatch = new Stopwatch();
            swStopwatch.Start();
            DataObjects.PdfToImage.ConvertResult result = new DataObjects.PdfToImage.ConvertResult();
            try
            {
                if (_PDF2ImageJobOptions == null)
                    throw new ArgumentNullException("PDFtoImageJobOptions");

                PdfToImage.PdfToImage com = new PdfToImage.PdfToImage();
                result.Files = await com.ConvertPDFtoImagesAsync(_PDF2ImageJobOptions).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                result = new DataObjects.PdfToImage.ConvertResult()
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
