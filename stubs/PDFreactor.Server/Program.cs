// A plain stand-in for the PDFreactor server: a renderer is not rebuilt here. It listens on
// http://localhost:<port>/ (port from the first argument, default 9423), takes the JSON configuration that the
// client posts and renders its Document with iTextSharp's HtmlWorker, which knows a subset of HTML only. Style
// sheets (the data: URIs in Styles), media features and the other options are left out: HtmlWorker takes no CSS.
// Only what the body holds is rendered: head, style and script elements are taken out before parsing.
// Pages are A4. A document with nothing to render answers 422 with a message.
using System.Net;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using RealObjects.PDFreactor.Webservice.Client;

namespace PDFreactor.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 9423;
            using var listener = Start(port);
            Console.WriteLine($"PDFreactor stand-in listening on http://localhost:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts listening and answers requests in the background until the listener is closed.</summary>
        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    await Answer(context);
                }
            });
            return listener;
        }

        private static async Task Answer(HttpListenerContext context)
        {
            using var response = context.Response;
            try
            {
                var configuration = await System.Text.Json.JsonSerializer.DeserializeAsync<Configuration>(context.Request.InputStream,
                    System.Text.Json.JsonSerializerOptions.Web);
                var pdf = Render(configuration?.Document ?? "");
                response.ContentType = "application/pdf";
                await response.OutputStream.WriteAsync(pdf);
            }
            catch (Exception ex)
            {
                response.StatusCode = ex is InvalidDataException ? 422 : 500;
                await response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(ex.Message));
            }
        }

        private static byte[] Render(string html)
        {
            html = Regex.Replace(html, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var elements = HtmlWorker.ParseToList(new StringReader(html), new StyleSheet());
            if (elements.Count == 0)
            {
                throw new InvalidDataException("The document has nothing to render.");
            }
            using var output = new MemoryStream();
            var document = new Document(PageSize.A4);
            PdfWriter.GetInstance(document, output);
            document.Open();
            foreach (IElement element in elements)
            {
                document.Add(element);
            }
            document.Close();
            return output.ToArray();
        }
    }
}
