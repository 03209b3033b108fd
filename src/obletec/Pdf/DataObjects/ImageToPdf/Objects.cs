/*
 * Data carriers for turning images into a PDF: JobOptions holds the input files and page size, and
 * ConvertResult returns the produced file, elapsed time and any exception message.
 */
using System.Collections.Generic;
using obletec.Pdf.Model.Enums.ImagetoPDF;
using obletec.WebApi.BaseModel.Common.v2;
using File = obletec.WebApi.BaseModel.Common.v2.File;

namespace obletec.Pdf.DataObjects.ImageToPdf
{
    public class ConvertResult : IResponse
    {
        public long ProcessingTimeInMilliseconds { get; set; }

        public File File { get; set; }

        public string ExceptionMessage { get; set; }
    }

    public class JobOptions
    {
        public List<File> Files { get; set; }

        public PDFPageSize Size { get; set; }
    }
}
