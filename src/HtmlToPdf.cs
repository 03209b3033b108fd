/*
 * Converts an HTML request to PDF bytes through a PDFreactor web service on the local host.
 * Convert decodes the base64 HTML and builds one Configuration. Its conformance, image quality and
 * log level come from the request, and its other switches are fixed. It then optionally adds a
 * screen-only style sheet and a page size. The CSS branch and SetPageSize both append to the same
 * MediaFeatureValues list, so with both present the list holds media screen, then width, then
 * height. The finished configuration and the request's API key go to the service in one call.
 */
namespace obletec.Pdf.Common
{
    using obletec.Pdf.Model.Enums.HtmlToPDF;
    using obletec.Pdf.Model.HtmlToPdf;
    using RealObjects.PDFreactor.Webservice.Client;
    using System.Text;

    public static class HtmlToPdf
    {
        /// <summary>
        /// AccessiblityMode and LogLevel are cast to PDFreactor's ConformanceLevel and LogLevel by
        /// number, so each enum value must sit at the same number as its PDFreactor counterpart;
        /// ImageQuality goes over as its integer value.
        /// </summary>
        public static async Task<byte[]> Convert(IHtmlToPdfRequest request)
        {
            var pdfReactor = new RealObjects.PDFreactor.Webservice.Client.PDFreactor();

            // Only Document, ConformanceLevel, ImageQuality and LogLevel vary per request; tagged
            // output, links and XInclude are always on, while JavaScript, encryption and debug
            // mode are always off.
            var config = new Configuration()
            {
                Document = Base64Decode(request.Html),
                ProductionLevel = ProductionLevel.PDFreactor,
                ConformanceLevel = (ConformanceLevel)request.AccessiblityMode,
                ColorSpace = 0,
                GenerateTaggedPDF = true,
                NoPdfFormFields = false,
                AddOriginalDocument = false,
                UseXInclude = true,
                AddLinks = true,
                EnableDebugMode = false,
                Encrypt = false,
                GenerateInvisibleText = false,
                ImageQuality = (int)request.ImageQuality,
                JavaScriptMode = JavaScriptMode.Disabled,
                LogLevel = (LogLevel)request.LogLevel,
                UseZopfliCompression = true
            };

            // With null or empty CSS, neither the screen media feature nor any style sheet is
            // added.
            if (!string.IsNullOrEmpty(request.CSS))
            {
                var mediaFeatureScreen = new MediaFeatureValue()
                {
                    MediaFeature = MediaFeature.Media,
                    Value = "screen"
                };

                config.MediaFeatureValues.Add(mediaFeatureScreen);

                // The CSS is not decoded here but handed on as a data URI, so a CSS value X
                // becomes data:;base64,X.
                var jobConfig = new ConfigurationResource
                {
                    Uri = string.Format($"data:;base64,{request.CSS}"),
                    OnlyMedia = "screen"
                };

                // Styles is replaced, not appended to, so this sheet is the only one this method
                // sets.
                config.Styles = new[] { jobConfig };
            }

            // None leaves page width and height out of the configuration entirely.
            if (request.PaperSize != PDFPageSize.None)
            {
                SetPageSize(request.PaperSize, config);
            }

            // The service address is fixed; only the API key comes from the request.
            var url = "http://localhost:9423";
            var apiKey = request.PDFReactorApiKey;
            var connectionSettings = new ConnectionSettings(url, apiKey);

            return await pdfReactor.Convert(config, connectionSettings, CancellationToken.None);
        }

        /// <summary>
        /// Invalid base64 throws FormatException out of Convert before any service call; valid
        /// bytes are read as UTF-8 text.
        /// </summary>
        private static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);

            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Width and height go in as px media features; each A and B size's height is the next
        /// larger size's width, e.g. A4 is 2953 by 4169 and A3 is 4169 by 5906.
        /// </summary>
        private static void SetPageSize(PDFPageSize size, Configuration config)
        {
            // A size with no case below keeps these zeros, so 0px width and height are still
            // added.
            int width = 0;
            int height = 0;
            switch (size)
            {
                case PDFPageSize.A0:
                {
                    width = 11811;
                    height = 16701;
                }
                    break;
                case PDFPageSize.A1:
                {
                    width = 8350;
                    height = 11811;
                }
                    break;
                case PDFPageSize.A2:
                {
                    width = 5906;
                    height = 8350;
                }
                    break;
                case PDFPageSize.A3:
                {
                    width = 4169;
                    height = 5906;
                }
                    break;
                case PDFPageSize.A4:
                {
                    width = 2953;
                    height = 4169;
                }
                    break;
                case PDFPageSize.A5:
                {
                    width = 2079;
                    height = 2953;
                }
                    break;
                case PDFPageSize.A6:
                {
                    width = 1476;
                    height = 2079;
                }
                    break;
                case PDFPageSize.B0:
                {
                    width = 9933;
                    height = 14043;
                }
                    break;
                case PDFPageSize.B1:
                {
                    width = 7016;
                    height = 9933;
                }
                    break;
                case PDFPageSize.B2:
                {
                    width = 4961;
                    height = 7016;
                }
                    break;
                case PDFPageSize.B3:
                {
                    width = 3508;
                    height = 4961;
                }
                    break;
                case PDFPageSize.B4:
                {
                    width = 2480;
                    height = 3508;
                }
                    break;
                case PDFPageSize.B5:
                {
                    width = 1748;
                    height = 2480;
                }
                    break;
                case PDFPageSize.B6:
                {
                    width = 1240;
                    height = 1748;
                }
                    break;
                case PDFPageSize.B7:
                {
                    width = 874;
                    height = 1240;
                }
                    break;
                case PDFPageSize.B8:
                {
                    width = 614;
                    height = 874;
                }
                    break;
                // Letter and Legal share the width 2551 and differ only in height.
                case PDFPageSize.Letter:
                {
                    width = 2551;
                    height = 3300;
                }
                    break;
                case PDFPageSize.Legal:
                {
                    width = 2551;
                    height = 4205;
                }
                    break;
            }

            // page size:   
            config.MediaFeatureValues.Add(
                            new MediaFeatureValue() { MediaFeature = MediaFeature.Width, Value = $"{width}px" }
                        );
            config.MediaFeatureValues.Add(
                            new MediaFeatureValue() { MediaFeature = MediaFeature.Height, Value = $"{height}px" }
                        );
        }
    }
}
