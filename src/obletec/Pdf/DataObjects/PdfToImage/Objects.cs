/*
 * Data carriers for rendering PDF pages to images: JobOptions holds the PDF bytes, the pages to
 * render and the resolution, and ConvertResult returns the produced files, elapsed time and any
 * exception message.
 */
using System.Collections.Generic;
using obletec.WebApi.BaseModel.Common.v2;
using File = obletec.WebApi.BaseModel.Common.v2.File;
using Syncfusion.Pdf.Parsing;

namespace obletec.Pdf.DataObjects.PdfToImage
{
    public class ConvertResult : IResponse
    {
        public long ProcessingTimeInMilliseconds { get; set; }

        public List<File> Files { get; set; }

        public string ExceptionMessage { get; set; }
    }

    public class JobOptions
    {
        // ReSharper disable once InconsistentNaming
        private List<int> _PagesToConvert;

        public byte[] FileBytes { get; set; }

        public List<int> PagesToConvert
        {
            get
            {
                // Without bytes the stored list is returned as is, possibly null.
                if (FileBytes != null)
                {
                    // A null or empty selection means every page, numbered from one: a three-page
                    // PDF yields 1, 2, 3, stored so later reads skip reloading.
                    if (_PagesToConvert == null || _PagesToConvert.Count == 0)
                    {
                        _PagesToConvert = new List<int>();

                        var numberOfPdfPagesInDocument = GetLastPDFPage(FileBytes);

                        for (var pageNumber = 1; pageNumber <= numberOfPdfPagesInDocument; pageNumber++)
                        {
                            _PagesToConvert.Add(pageNumber);
                        }
                    }
                }

                return _PagesToConvert;
            }
            set => _PagesToConvert = value;
        }

        public float DpiX { get; set; }

        public float DpiY { get; set; }

        public JobOptions()
        {
            // Both axes default to 200 unless a caller sets them.
            DpiX = 200;
            DpiY = 200;
        }

        private static int GetLastPDFPage(byte[] fileBytes)
        {
            // The document is loaded only to count pages and disposed once the count is read.
            using (var pdfLoadedDocument = new PdfLoadedDocument(fileBytes))
            {
                return pdfLoadedDocument.Pages.Count;
            }
        }
    }
}
