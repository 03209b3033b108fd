/*
 * Tests HtmlToPdf.Convert against a local HTTP server that xUnit starts once for the test class
 * through IClassFixture. HtmlRequest carries base64 HTML and CSS with fixed options, and the text
 * of the returned PDF's page is checked.
 */
using System.Net;
using System.Text;
using obletec.Pdf.Model.Enums.General;
using obletec.Pdf.Model.Enums.HtmlToPDF;
using obletec.Pdf.Model.HtmlToPdf;
using Xunit;

namespace obletec.Pdf.Common.Tests
{
    /// <summary>
    /// Html and CSS are passed base64-encoded; PaperSize defaults to A4.
    /// </summary>
    internal record HtmlRequest(string Html, string CSS = "", PDFPageSize PaperSize = PDFPageSize.A4) : IHtmlToPdfRequest
    {
        public AccessiblityMode AccessiblityMode => AccessiblityMode.None;
        public ImageQuality ImageQuality => ImageQuality.High;
        public LogLevel LogLevel => LogLevel.Warn;
        public string PDFReactorApiKey => "test-key";
    }

    /// <summary>The PDFreactor stand-in server on the port HtmlToPdf names, for the tests of this class.</summary>
    public sealed class PdfReactorServer : IDisposable
    {
        /// <summary>
        /// The listener on port 9423 starts when xUnit creates the fixture and closes on Dispose
        /// after the class's tests.
        /// </summary>
        private readonly HttpListener _listener = PDFreactor.Server.Program.Start(9423);

        public void Dispose() => _listener.Close();
    }

    public class HtmlToPdfTests : IClassFixture<PdfReactorServer>
    {
        private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        [Fact]
        public async Task Convert_RendersTheHtmlThroughTheServer()
        {
            var pdf = await HtmlToPdf.Convert(new HtmlRequest(Base64("<html><head><title>Head</title><style>p{}</style><script>var a=1;</script></head><body><h1>Invoice 42</h1><p>Total 99.50 EUR</p></body></html>"), Base64("h1 { color: red }")));

            var text = Helpers.Content(pdf, 0);
            Assert.Contains("Invoice 42", text);
            Assert.Contains("Total 99.50 EUR", text);
            // The alternation matches any of the title, style and script fragments, none of which
            // may reach the page text.
            Assert.DoesNotMatch("Head|p{}|var a", text);
        }

        [Fact]
        public async Task Convert_RefusesHtmlThatIsNoBase64_AndReportsTheServersError()
        {
            // Text that is not base64 must throw FormatException, while empty HTML encodes and
            // reaches the server, whose error text ends up in the HttpRequestException message.
            await Assert.ThrowsAsync<FormatException>(() => HtmlToPdf.Convert(new HtmlRequest("<h1>not base64</h1>")));
            var error = await Assert.ThrowsAsync<HttpRequestException>(() => HtmlToPdf.Convert(new HtmlRequest(Base64(""))));
            Assert.Contains("nothing to render", error.Message);
        }
    }
}
