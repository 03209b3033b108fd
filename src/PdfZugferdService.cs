/*
 * Builds, unpacks and validates ZUGFeRD / Factur-X e-invoices, using Syncfusion for PDF work, the
 * .NET schema validator for XSD checks and Saxon for XSLT checks that yield an SVRL report. The
 * constructor fixes a folder under the application base directory and extracts resources into it,
 * and the validation methods later read files from it by name through GetResourceFileName.
 * CreateZugferdInvoice copies a base PDF's pages into a new document and attaches the XML; the
 * extract methods read the XML back out or accept raw XML. ValidateZugferd locates the XML, then
 * gathers XSD findings followed by XSLT failed-assert findings.
 */
namespace obletec.Pdf.Common
{
    using obletec.Pdf.Model;
    using obletec.Pdf.Model.Enums.General;
    using obletec.Pdf.Model.Zugferd;
    using Syncfusion.Licensing;
    using Syncfusion.Pdf;
    using Syncfusion.Pdf.Interactive;
    using Syncfusion.Pdf.Parsing;
    using System.Diagnostics;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;

    public class PdfZugferdService
    {
        /// <summary>
        /// Folder holding the extracted validation files; set once per instance in the constructor.
        /// </summary>
        private readonly string ZugferdFilePath;
        // The invoice's file names that ZUGFeRD 1 and 2 / Factur-X fix; compared ignoring case.
        private static readonly string[] ZugferdFileNames = { "ZUGFeRD-invoice.xml", "factur-x.xml", "xrechnung.xml" };

        public PdfZugferdService()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            // Every new instance runs the extraction again into the same folder under the base
            // directory.
            ZugferdFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZUGFeRD-Files");
            ResourceExtractor.ExtractResources(ZugferdFilePath);
        }

        /// <summary>
        /// Extracts the PDF.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public byte[] ExtractPdf(IExtractRequest request)
        {
            // Only pages are imported into the new document; no attachments or ZUGFeRD settings
            // are set on it, unlike in CreateZugferdInvoice.
            using (PdfLoadedDocument document = new PdfLoadedDocument(request.BasePdf))
            {
                using (MemoryStream outputStream = new MemoryStream())
                {

                    var invoiceDocument = new PdfDocument();

                    foreach (PdfPageBase page in document.Pages)
                    {
                        invoiceDocument.ImportPage(document, page);
                    }

                    //Save the document to stream.
                    invoiceDocument.Save(outputStream);

                    //Close the documents
                    invoiceDocument.Close(true);
                    document.Close(true);

                    return outputStream.ToArray();
                }
            }
        }

        public byte[] CreateZugferdInvoice(ICreateRequest request)
        {
            using (PdfLoadedDocument document = new PdfLoadedDocument(request.BasePdf))
            {
                using (MemoryStream outputStream = new MemoryStream())
                {
                    // The version comes from the request, and the switch below reads it back from
                    // the document; the conformance level is Basic in every branch.
                    var invoiceDocument = new PdfDocument
                    {
                        ZugferdVersion = request.ZugferdVersion,
                        ZugferdConformanceLevel = ZugferdConformanceLevel.Basic
                    };

                    foreach (PdfPageBase page in document.Pages)
                        invoiceDocument.ImportPage(document, page);

                    String zugFileName = "ZUGFeRD-invoice.xml";
                    PdfAttachmentRelationship zugRelationship = PdfAttachmentRelationship.Data;

                    switch (invoiceDocument.ZugferdVersion)
                    {

                        // Version 1 and any version without its own case share this branch.
                        case ZugferdVersion.Version1:
                        default:
                            // Es gibt 2 ZUGFeRD Versionen, die Compliant sein muessen
                            // 1.0:ZUGFeRD-invoice.xml
                            // 1.1: zugferd-invoice.xml
                            // http://www.ferd-net.de/front_content.php?idcat=231&lang=4
                            invoiceDocument.ZugferdConformanceLevel = ZugferdConformanceLevel.Basic;
                            zugFileName = "ZUGFeRD-invoice.xml";
                            zugRelationship = PdfAttachmentRelationship.Data;
                            break;

                        case ZugferdVersion.Version11:
                            zugFileName = "zugferd-invoice.xml";
                            zugRelationship = PdfAttachmentRelationship.Data;
                            invoiceDocument.ZugferdConformanceLevel = ZugferdConformanceLevel.Basic;
                            break;

                        // Version 2.0 is the only case that names the file factur-x.xml and marks
                        // the attachment as Source rather than Data.
                        case ZugferdVersion.Version20:
                            zugFileName = "factur-x.xml";
                            zugRelationship = PdfAttachmentRelationship.Source;
                            invoiceDocument.ZugferdConformanceLevel = ZugferdConformanceLevel.Basic;
                            break;
                    }

                    // The modification date is the local time of this call; the XML bytes and
                    // description come unchanged from the request.
                    var attachment = new PdfAttachment(zugFileName, request.ZUGFeRDXml)
                    {
                        Relationship = zugRelationship,
                        ModificationDate = DateTime.Now,
                        Description = request.InvoiceDescription,
                        MimeType = "application/xml"
                    };

                    invoiceDocument.Attachments.Add(attachment);

                    invoiceDocument.Save(outputStream);
                    invoiceDocument.Close(true);

                    document.Close(true);

                    return outputStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Maps each attachment's file name to its bytes; two attachments with the same name make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, byte[]> ExtractAttachments(IExtractRequest request)
        {
            Dictionary<string, byte[]> dic = new Dictionary<string, byte[]>();
            using (PdfLoadedDocument lDoc = new PdfLoadedDocument(request.BasePdf))
            {
                foreach (PdfAttachment lAttachment in lDoc.Attachments)
                {
                    dic.Add(lAttachment.FileName, lAttachment.Data);
                }
            }
            return dic;
        }

        public byte[] ExtractZugferdInvoice(IExtractRequest request)
        {
            // Input that already looks like XML, such as a byte order mark followed by <?xml, is
            // returned unchanged without being opened as a PDF.
            if (FileStart(request.BasePdf).StartsWith("<"))
                return request.BasePdf;

            using (PdfLoadedDocument lDoc = new PdfLoadedDocument(request.BasePdf))
            {
                // Null is returned both when there are no attachments and when none has a known
                // invoice name.
                if (lDoc.Attachments == null || lDoc.Attachments.Count == 0) return null;

                foreach (PdfAttachment lAttachment in lDoc.Attachments)
                {
                    // The first attachment in document order with a listed name wins; case is
                    // ignored, so the zugferd-invoice.xml written for version 1.1 matches
                    // ZUGFeRD-invoice.xml.
                    if (ZugferdFileNames.Contains(lAttachment.FileName, StringComparer.OrdinalIgnoreCase))
                        return lAttachment.Data;
                }
            }
            return null;
        }

        public IExtractAndValidateResponse ExtractAndValidateZugferdInvoice(IExtractRequest request)
        {
            // ValidationResult is set first, so an empty file or one without an invoice throws
            // here rather than returning a null ZUGFeRDXml; a PDF's invoice is extracted twice,
            // once inside ValidateZugferd.
            return new ExtractAndValidateResponse()
            {
                ValidationResult = ValidateZugferd(request),
                ZUGFeRDXml = ExtractZugferdInvoice(request)
            };
        }

        // The first five bytes as text, without a byte order mark or XML whitespace before them.
        private static string FileStart(byte[] file) =>
            Encoding.UTF8.GetString(file.AsSpan(0, Math.Min(5, file.Length))).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');

        public List<ZugferdValidationItem> ValidateZugferd(IExtractRequest request)
        {
            if (request.BasePdf == null || request.BasePdf.Length == 0)
                throw new ArgumentException("No file provided!");

            var result = new List<ZugferdValidationItem>();
            byte[] zugferdFile = null;

            // Only five bytes are examined, so a PDF is recognised only when they are %PDF-, while
            // a three-byte BOM followed by <? still leaves < visible after trimming.
            var fileStart = FileStart(request.BasePdf);
            if (fileStart.StartsWith("%PDF-"))
                zugferdFile = ExtractZugferdInvoice(request);
            else if (fileStart.StartsWith("<"))
                zugferdFile = request.BasePdf;

            // Input that is neither a PDF nor XML-looking, or a PDF with no known invoice
            // attachment, ends here.
            if (zugferdFile == null)
                throw new ArgumentException("No ZUGFeRD invoice was found!");

            // XSD findings come first in the list, then the XSLT failed asserts; both run even
            // when the XSD pass reports errors.
            result.AddRange(ValidateXmlAgainstXsd(zugferdFile));
            result.AddRange(ValidateXmlAgainstXslt(zugferdFile));

            return result;
        }

        /// <summary>
        /// Applies the XSLT resource to the invoice and turns each svrl:failed-assert in the report
        /// into an Error item; other report entries are not collected.
        /// </summary>
        private IEnumerable<ZugferdValidationItem> ValidateXmlAgainstXslt(byte[] file)
        {
            var result = new List<ZugferdValidationItem>();

            var xsltFileName = GetResourceFileName(ResourceExtractor.ZugferdSchemaFileName + ".xslt");
            var xsltCodelistFileName = GetResourceFileName(ResourceExtractor.ZugferdSchemaFileName + "_codedb.xml");

            using (MemoryStream lFile = new MemoryStream(file))
            {
                // true lets the reader pick the encoding from a byte order mark, falling back to
                // UTF-8.
                using (StreamReader sr = new StreamReader(lFile, true))
                {
                    String inputXml = sr.ReadToEnd();

                    //Output is XML file.
                    String result_xml = Transform(File.ReadAllText(xsltFileName), inputXml);

                    // Load the result into an XmlDocument
                    XmlDocument resultDoc = new XmlDocument();
                    // The transform output is serialized XML text, which is parsed again here so
                    // XPath can query it.
                    resultDoc.LoadXml(result_xml);

                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(resultDoc.NameTable);
                    nsmgr.AddNamespace("svrl", "http://purl.oclc.org/dsdl/svrl");

                    XmlNodeList failedAsserts = resultDoc.SelectNodes("//svrl:failed-assert", nsmgr);

                    if (failedAsserts != null)
                    {
                        foreach (XmlNode node in failedAsserts)
                        {
                            // Line breaks and tabs are removed from the assert text before
                            // trimming; an assert with no svrl:text gets the message No
                            // Information.
                            result.Add( new ZugferdValidationItem()
                            {
                                Severity = Severity.Error,
                                Message = node.SelectSingleNode("svrl:text", nsmgr)?.InnerText?.Replace("\n", "").Replace("\t", "").Replace("\r", "").Trim() ?? "No Information"
                            });
                            Debug.WriteLine(node.SelectSingleNode("svrl:text", nsmgr)?.InnerText?.Replace("\n", "").Replace("\t", "").Replace("\r", "").Trim());
                        }
                    }
                }
            }            

            return result;
        }

        /// <summary>
        /// Compiles the stylesheet afresh on every call, sets any parameters as string values on
        /// the compiler, and runs it with an XSLT 3.0 transformer into an in-memory tree whose text
        /// form is returned.
        /// </summary>
        string Transform(string xsl, string xml, Dictionary<string, string> parameters = null)
        {
            var xsltInput = new javax.xml.transform.stream.StreamSource(new java.io.StringReader(xsl));
            var source = new javax.xml.transform.stream.StreamSource(new java.io.StringReader(xml)); 

            // false requests a processor without licensed Saxon features.
            var compiler = new net.sf.saxon.s9api.Processor(false).newXsltCompiler();

            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    compiler.setParameter(new net.sf.saxon.s9api.QName(parameter.Key), new net.sf.saxon.s9api.XdmAtomicValue(parameter.Value));
                }
            }
            var executable = compiler.compile(xsltInput);
            var transformer = executable.load30();

            var outputDestination = new net.sf.saxon.s9api.XdmDestination();
            transformer.transform(source, outputDestination);
            return outputDestination.getXdmNode().ToString();
        }

        /// <summary>
        /// Resolves a name inside the extracted folder and throws a general Exception naming both
        /// the resource and the full path when the file is absent, which stops validation.
        /// </summary>
        private string GetResourceFileName(string resourceName)
        {
            var filePath = Path.Combine(ZugferdFilePath, resourceName);
            if (!File.Exists(filePath))
            {
                throw new Exception($"Resource file '{resourceName}' not found at '{filePath}'.");
            }
            return filePath;
        }

        /// <summary>
        /// Validates the invoice against the main schema plus three UN/CEFACT schemas registered
        /// under their namespaces, collecting warnings and errors as items.
        /// </summary>
        private IEnumerable<ZugferdValidationItem> ValidateXmlAgainstXsd(byte[] file)
        {
            var results = new List<ZugferdValidationItem>();
            
            // Schema-Set erstellen
            var schemaSet = new XmlSchemaSet();

            // Schemadatei laden und validieren
            var schemaFileName = GetResourceFileName(ResourceExtractor.ZugferdSchemaFileName + ".xsd");
            // A null target namespace lets the schema set take the namespace from the main schema
            // file itself.
            schemaSet.Add(null, schemaFileName);

            schemaSet.Add("urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100", GetResourceFileName(ResourceExtractor.ZugferdSchemaFileName + "_urn_un_unece_uncefact_data_standard_ReusableAggregateBusinessInformationEntity_100.xsd"));
            schemaSet.Add("urn:un:unece:uncefact:data:standard:QualifiedDataType:100", GetResourceFileName(ResourceExtractor.ZugferdSchemaFileName + "_urn_un_unece_uncefact_data_standard_QualifiedDataType_100.xsd"));
            schemaSet.Add("urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100", GetResourceFileName(ResourceExtractor.ZugferdSchemaFileName + "_urn_un_unece_uncefact_data_standard_UnqualifiedDataType_100.xsd"));

            var settings = new XmlReaderSettings
            {
                Schemas = schemaSet,
                ValidationType = ValidationType.Schema
            };
            // Because a handler is attached, schema errors are reported here instead of thrown, so
            // one call can return many items; XML that is not well formed still throws.
            settings.ValidationEventHandler += (sender, e) => {
                if (e.Severity == XmlSeverityType.Warning)
                {
                    results.Add(new ZugferdValidationItem()
                    {
                        Message = e.Message,
                        Severity = Severity.Warning
                    });
                }
                else if (e.Severity == XmlSeverityType.Error)
                {
                    results.Add(new ZugferdValidationItem()
                    {
                        Message = e.Message,
                        Severity = Severity.Error
                    });
                }
            };

            // XML-Datei validieren
            using (var memoryStream = new MemoryStream(file))
            using (var reader = XmlReader.Create(memoryStream, settings))
            {
                // Reading every node is what drives validation; the handler fires during these
                // reads.
                while (reader.Read()) { }
            }

            return results;
        }
    }
}
