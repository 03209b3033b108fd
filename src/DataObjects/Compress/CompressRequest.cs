/*
 * Holds the PDF bytes and compression options of a compress request as plain settable properties,
 * with no validation or behavior.
 */
using obletec.Pdf.Model.Compress;

namespace obletec.Pdf.Common.DataObjects.Compress {
    internal class CompressRequest : ICompressRequest {
        public byte[] PDFFile { get; set; }
        public bool CompressImages { get; set; }
        public int ImageQuality { get; set; }
        public bool OptimizeFont { get; set; }
        public bool OptimizePageContents { get; set; }
        public bool RemoveMetadata { get; set; }
    }
}
