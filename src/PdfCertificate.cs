/*
 * Pairs a certificate stream with its password: the byte-array constructor wraps the bytes in a
 * new MemoryStream, while the stream constructor keeps the caller's stream as given.
 */
namespace obletec.Pdf.Common
{
    public class PdfCertificate
    {
        public string Password { get; set; }
        public MemoryStream CertificateStream { get; private set; }

        public PdfCertificate(byte[] certificate, string password)
        {
            CertificateStream = new MemoryStream(certificate);
            Password = password;
        }

        public PdfCertificate(MemoryStream certificate, string password)
        {
            CertificateStream = certificate;
            Password = password;
        }
    }
}
