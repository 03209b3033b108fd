// Stand-in for the PDFreactor web service client (RealObjects.PDFreactor.Webservice.Client), which no registry
// serves: only the types and members HtmlToPdf calls, written from that caller. Convert posts the configuration
// as JSON to the server at the given URL and returns the PDF bytes it answers; no PDF is made here.
// stubs/PDFreactor.Server is the server it talks to on this machine.
using System.Net.Http.Json;

namespace RealObjects.PDFreactor.Webservice.Client
{
    public enum ProductionLevel { PDFreactor }

    /// <summary>Same values as the model's AccessiblityMode.</summary>
    public enum ConformanceLevel { None, PdfA1a, PdfA2a, PdfA3a, PdfUa1 }

    /// <summary>The caller sets 0 only.</summary>
    public enum ColorSpace { }

    public enum JavaScriptMode { Disabled }

    /// <summary>Same values as the model's LogLevel.</summary>
    public enum LogLevel { None, Fatal, Warn, Info, Debug, Perfdebug }

    public enum MediaFeature { Media, Width, Height }

    public class MediaFeatureValue
    {
        public MediaFeature MediaFeature { get; set; }
        public string? Value { get; set; }
    }

    public class ConfigurationResource
    {
        public string? Uri { get; set; }
        public string? OnlyMedia { get; set; }
    }

    public class Configuration
    {
        public string? Document { get; set; }
        public ProductionLevel ProductionLevel { get; set; }
        public ConformanceLevel ConformanceLevel { get; set; }
        public ColorSpace ColorSpace { get; set; }
        public bool GenerateTaggedPDF { get; set; }
        public bool NoPdfFormFields { get; set; }
        public bool AddOriginalDocument { get; set; }
        public bool UseXInclude { get; set; }
        public bool AddLinks { get; set; }
        public bool EnableDebugMode { get; set; }
        public bool Encrypt { get; set; }
        public bool GenerateInvisibleText { get; set; }
        public int ImageQuality { get; set; }
        public JavaScriptMode JavaScriptMode { get; set; }
        public LogLevel LogLevel { get; set; }
        public bool UseZopfliCompression { get; set; }
        public List<MediaFeatureValue> MediaFeatureValues { get; set; } = new();
        public ConfigurationResource[]? Styles { get; set; }
    }

    public class ConnectionSettings(string url, string? apiKey)
    {
        public string Url { get; } = url;
        public string? ApiKey { get; } = apiKey;
    }

    public class PDFreactor
    {
        private static readonly HttpClient Client = new();

        /// <summary>Posts the configuration; an error answer throws with the server's message.</summary>
        public async Task<byte[]> Convert(Configuration configuration, ConnectionSettings connectionSettings, CancellationToken cancellationToken)
        {
            var url = $"{connectionSettings.Url.TrimEnd('/')}/service/rest/convert.pdf?apiKey={Uri.EscapeDataString(connectionSettings.ApiKey ?? "")}";
            using var response = await Client.PostAsJsonAsync(url, configuration, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var message = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                throw new HttpRequestException($"PDFreactor: {(int)response.StatusCode} {message}", null, response.StatusCode);
            }
            return await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
