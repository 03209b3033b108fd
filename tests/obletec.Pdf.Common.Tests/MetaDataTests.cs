/*
 * Checks that PdfMetaData writes its title and author into an XMP packet, by decoding the bytes as
 * UTF-8 and searching for both values and the x:xmpmeta root element.
 */
using System.Text;
using Xunit;

namespace obletec.Pdf.Common.Tests
{
    public class MetaDataTests
    {
        [Fact]
        public void GetStreamedMetaData_CarriesTitleAndAuthor()
        {
            var metaData = new PdfMetaData { Title = "Quarterly report", Author = "Jane Roe" };

            var xmp = Encoding.UTF8.GetString(metaData.GetStreamedMetaData());

            Assert.Contains("Quarterly report", xmp);
            Assert.Contains("Jane Roe", xmp);
            Assert.Contains("x:xmpmeta", xmp);
        }
    }
}
