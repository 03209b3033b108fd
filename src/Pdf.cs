/*
 * Performs PDF edits: adding an image or barcode, compressing, signing, merging, applying
 * stationery backgrounds and password protection. Syncfusion does the editing and Docotic does the
 * compression. Merge and Stationery share one pipeline: CreatePdfDocument validates the settings
 * and builds an empty document with its conformance level, attachments and branding. Pages are
 * imported into that document, the optional signature is attached, and the result is saved to
 * bytes. The bytes are then optionally passed through Compress, and ProtectPDF encrypts them last.
 * Compress and ProtectPDF reload saved bytes rather than a live document, so they only work after
 * Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using obletec.Barcode;
using obletec.Barcode.Model.Enums;
using obletec.Pdf.Common.DataObjects.Compress;
using obletec.Pdf.Common.Helper;
using obletec.Pdf.Model;
using obletec.Pdf.Model.AddBarcode;
using obletec.Pdf.Model.AddImage;
using obletec.Pdf.Model.Compress;
using obletec.Pdf.Model.Enums;
using obletec.Pdf.Model.Enums.General;
using obletec.Pdf.Model.Enums.Security;
using obletec.Pdf.Model.Merge;
using obletec.Pdf.Model.Stationery;
using BitMiracle.Docotic;
using FluentValidation;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using Syncfusion.Pdf.Xmp;
using Syncfusion.Licensing;
using AddBarcodeType = obletec.Pdf.Model.Enums.AddBarcode.Type;
using StationeryType = obletec.Pdf.Model.Enums.Stationery.Type;

namespace obletec.Pdf.Common
{
    public static partial class Pdf
    {
        /// <summary>
        /// Fallback text that SetBrandings writes as creator tool, creator and producer when the
        /// caller supplies no branding options.
        /// </summary>
        private static readonly string _CreatorTool = "Created by Fabrikam API Service.";

        /// <summary>
        /// Add image to a pdf page
        /// </summary>
        /// <param name="request">IAddImageRequest</param>
        public static byte[] AddImage(IAddImageRequest request)
        {
            // Unpacks the image settings into Syncfusion point and size values and delegates to
            // the AddImage overload taking raw values; ImageSettings must be non-null or reading
            // its members throws.
            return AddImage(request.PDFFile, request.PageNumber, request.ImageSettings.Image,
                new PointF(request.ImageSettings.Location.X, request.ImageSettings.Location.Y),
                new SizeF(request.ImageSettings.Size.Width, request.ImageSettings.Size.Height),
                request.ImageSettings.RotationAngle);
        }

        /// <summary>
        /// Compress
        /// </summary>
        /// <param name="request">ICompressRequest</param>
        public static async Task<byte[]> Compress(ICompressRequest request)
        {
            // The rewrite runs on the thread pool so callers can await it; ConfigureAwait(false)
            // resumes without capturing the caller's context.
            return await Task.Run(() =>
            {
                // The Docotic license is registered on every call before the document is opened.
                LicenseManager.AddLicenseData("YOUR_DOCOTIC_LICENSE_KEY", "YOUR_DOCOTIC_LICENSE_OWNER");
                using var pdf = new BitMiracle.Docotic.Pdf.PdfDocument(request.PDFFile);
                using var stream = new MemoryStream();

                // Each optional step below is independent and controlled by its own request flag;
                // all of them change the document in memory, and nothing is written until Save.
                if (request.ReplaceDuplicateObjects)
                {
                    pdf.ReplaceDuplicateObjects();
                }

                if (request.RemoveStructureInformation)
                {
                    pdf.RemoveStructureInformation();
                }

                if (request.FlattenControls)
                {
                    pdf.FlattenControls();
                }

                if (request.ClearXMPData)
                {
                    // XMP metadata is unembedded only when the library reports that it need not
                    // stay embedded, so ClearXMPData can have no effect.
                    if (!pdf.Metadata.ShouldBeEmbedded())
                    {
                        pdf.Metadata.Unembed();
                    }
                }

                if (request.ClearBasicMetaData)
                {
                    pdf.Info.Clear(false);
                }

                if (request.RemoveUnusedResources)
                {
                    // Unused resources are removed after structure, controls and metadata are
                    // handled, so resources those earlier steps stop referencing can be dropped as
                    // well.
                    pdf.RemoveUnusedResources();
                }

                if (request.RemoveUnusedFontGlyphs)
                {
                    pdf.RemoveUnusedFontGlyphs();
                }

                if (request.RemovePieceInfo)
                {
                    pdf.RemovePieceInfo();
                }

                if (request.MergeContentStreams)
                {
                    // Merging is done page by page, combining each page's separate content
                    // streams.
                    foreach (var page in pdf.Pages)
                    {
                        page.MergeContentStreams();
                    }
                }

                // Flate compression, object streams and removal of unused objects shrink the
                // output. The Update flags are off, so saving leaves the creation and modification
                // dates, creator and producer as they were, including any branding or cleared
                // info.
                var saveOptions = new BitMiracle.Docotic.Pdf.PdfSaveOptions
                {
                    Compression = BitMiracle.Docotic.Pdf.PdfCompression.Flate,
                    UseObjectStreams = true,
                    RemoveUnusedObjects = true,
                    OptimizeIndirectObjects = true,
                    WriteWithoutFormatting = true,
                    UpdateCreationDate = false,
                    UpdateCreator = false,
                    UpdateModifiedDate = false,
                    UpdateProducer = false
                };

                pdf.Save(stream, saveOptions);
                // ToArray copies the buffer out before the using declarations dispose the stream
                // and document.
                return stream.ToArray();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Digital sign
        /// </summary>
        /// <param name="signRequest">ISignRequest</param>
        public static byte[] DigitalSign(ISignRequest signRequest)
        {
            // Certificate bytes come from the request and are read through a stream together with
            // the password.
            using var outputStream = new MemoryStream();
            using var certificateStream = new MemoryStream(signRequest.SigningOptions.Data);
            using var pdfDocument = new PdfLoadedDocument(signRequest.BasePdf);
            // The signature is always placed on the first page of the loaded document.
            var loadedPage = pdfDocument.Pages[0];

            var pdfCertificate = new Syncfusion.Pdf.Security.PdfCertificate(certificateStream, signRequest.SigningOptions.Password);
            // Constructing the PdfSignature attaches the certificate to the loaded document; the
            // signature is written when the document is saved.
            var pdfSignature = new PdfSignature(pdfDocument, loadedPage, pdfCertificate, "Signature");
            // Branding is applied before Save, so the creator and producer metadata end up in the
            // signed output.
            SetBrandings(pdfDocument, signRequest.BrandingOptions);

            pdfDocument.Save(outputStream);
            // The document is closed only after Save has already written everything into the
            // output stream.
            pdfDocument.Close(true);

            return outputStream.ToArray();
        }

        /// <summary>
        /// Digital sign Pdf
        /// </summary>
        /// <param name="pdfDocument">Syncfusion.Pdf.PdfDocument</param>
        /// <param name="digitalSignOptions">IDigitalSignOptions</param>
        private static void DigitalSign(PdfDocument pdfDocument, IDigitalSignOptions? digitalSignOptions)
        {
            // Null options mean no signature, so Merge and Stationery sign only when their
            // document settings carry signing options.
            if (digitalSignOptions != null)
            {
                using var certificateStream = new MemoryStream(digitalSignOptions.Data);
                var pdfCertificate = new Syncfusion.Pdf.Security.PdfCertificate(certificateStream, digitalSignOptions.Password);
                // The signature goes on page 0 of the new document, so the caller must import
                // pages before calling this.
                var pdfSignature = new PdfSignature(pdfDocument, pdfDocument.Pages[0], pdfCertificate, "Signature");
            }
        }

        /// <summary>
        /// Set brandings to document
        /// </summary>
        /// <param name="document">PdfDocumentBase</param>
        /// <param name="brandingOptions">IBrandingOptions</param>
        private static void SetBrandings(PdfDocumentBase document, IBrandingOptions? brandingOptions)
        {
            // Each value is written to both the XMP schemas and the document information
            // dictionary, so both metadata sources report the same creator and producer.
            if (brandingOptions != null)
            {
                document.DocumentInformation.XmpMetadata.BasicSchema.CreatorTool = brandingOptions.CreatorTool;
                document.DocumentInformation.Creator = brandingOptions.CreatorTool;
                document.DocumentInformation.XmpMetadata.PDFSchema.Producer = brandingOptions.Producer;
                document.DocumentInformation.Producer = brandingOptions.Producer;
            }
            else
            {
                // Without options, the single fallback text fills creator tool, producer and
                // creator alike.
                document.DocumentInformation.XmpMetadata.BasicSchema.CreatorTool = _CreatorTool;
                document.DocumentInformation.XmpMetadata.PDFSchema.Producer = _CreatorTool;
                document.DocumentInformation.Producer = _CreatorTool;
                document.DocumentInformation.Creator = _CreatorTool;
            }
        }

        /// <summary>
        /// Add barcode
        /// </summary>
        /// <param name="request">IAddBarcodeRequest</param>
        public static async Task<byte[]> AddBarcode(IAddBarcodeRequest request)
        {
            // The encoding and PDF rewrite run on the thread pool; an exception thrown inside
            // reaches the caller when it awaits.
            return await Task.Run(() =>
            {
                // The Syncfusion license is registered before any Syncfusion document is loaded.
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
                // The barcode is encoded before the PDF is parsed, so a failed encode aborts
                // without touching the document.
                var barcodeResult = Encoder.Process(request.BarcodeEncodeOptions);

                if (barcodeResult.Status != Status.Success)
                {
                    throw new Exception($"Barcode generation failed! {barcodeResult.ErrorMessage}");
                }

                using (var outputStream = new MemoryStream())
                {
                    using var document = new PdfLoadedDocument(request.PDFFile);
                    var pageCount = document.Pages.Count;
                    // Only the two listed types draw anything; any other type value leaves the
                    // pages unchanged, but the document is still re-saved.
                    switch (request.Type)
                    {
                        case AddBarcodeType.AllPages:
                            // The loop counts pages from 1, so the index is shifted down by one; a
                            // 3-page file gets the barcode on indexes 0, 1 and 2.
                            for (var i = 1; i <= pageCount; i++)
                            {
                                AddBarcodeToPage(document.Pages[i - 1], barcodeResult.Image, request.RotationAngle, request.BarcodePosition);
                            }
                            break;
                        case AddBarcodeType.OnlyFrontPage:
                            // The same encoded image and position are used as in the all-pages
                            // case, but only on the first page.
                            AddBarcodeToPage(document.Pages[0], barcodeResult.Image, request.RotationAngle, request.BarcodePosition);
                            break;
                    }

                    document.Save(outputStream);
                    document.Close(true);

                    return outputStream.ToArray();
                }
            }).ConfigureAwait(false);
        }

        private static void AddBarcodeToPage(PdfPageBase page, byte[] imageBytes, int rotationAngle,
            BarcodePosition position)
        {
            // The encoded image bytes are rotated by the requested angle before being wrapped as a
            // bitmap; the extra output of Rotate is discarded.
            using var image = new PdfBitmap(ImageHelper.Rotate(imageBytes, rotationAngle, out _));
            var unitConverter = new PdfUnitConverter();
            // The unit is mapped by its enum member name, so the position unit enum must share
            // names with PdfGraphicsUnit; a name with no match throws.
            if (!Enum.TryParse(position.Unit.ToString(), out PdfGraphicsUnit unit))
            {
                throw new Exception("Can not convert Unit to PdfGraphicsUnit!");
            }
            // Page graphics draw in points, so both coordinates are converted first; for example,
            // 1 inch becomes 72 points.
            var yValue = unitConverter.ConvertUnits(position.YValue, unit, PdfGraphicsUnit.Point);
            var xValue = unitConverter.ConvertUnits(position.XValue, unit, PdfGraphicsUnit.Point);
            page.Graphics.DrawImage(image, new PointF(xValue, yValue));
        }

        /// <summary>
        /// Merge pdf documents
        /// 
        /// Note: If the rotation is not correct then the output must be corrected with the compression function
        /// <see cref="ICompressRequest.RemovePieceInfo"/>
        /// </summary>
        /// <param name="mergeRequest">IMergeRequest</param>
        public static async Task<byte[]> Merge(IMergeRequest mergeRequest)
        {
            // The license is registered before CreatePdfDocument builds the Syncfusion document.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            using var outputStream = new MemoryStream();

            // The target document already carries the validated settings, attachments and branding
            // before any page is imported.
            using var pdf = CreatePdfDocument(mergeRequest.DocumentSettings);
            pdf.EnableMemoryOptimization = true;
            var pageCount = pdf.PageCount;

            foreach (var fileMergeOption in mergeRequest.FileMergeOptions)
            {
                // The page count is captured before each import, so the rotation loop touches only
                // the pages just added. For example, after a 3-page file, a 2-page file is rotated
                // at indexes 3 and 4.
                pageCount = pdf.PageCount;
                using var currentPdf = new PdfLoadedDocument(fileMergeOption.Data);
                currentPdf.EnableMemoryOptimization = true;
                // The end index is inclusive, so Count - 1 imports every page of the source file.
                pdf.ImportPageRange(currentPdf, 0, currentPdf.Pages.Count - 1);

                for (var index = pageCount; index < pdf.PageCount; index++)
                {
                    // Rotation is set on the section at each newly imported page index, using that
                    // file's own rotation value.
                    pdf.Sections[index].PageSettings.Rotate = fileMergeOption.Rotation;
                }

                // Each source file is closed as soon as its pages have been imported, before the
                // next file is loaded.
                currentPdf.Close(true);
            }

            //Digital sign
            DigitalSign(pdf, mergeRequest.DocumentSettings.SigningOptions);

            // save the merged document
            pdf.Save(outputStream);
            pdf.Close(true);

            // Compression and protection both reload these saved bytes, which is why they come
            // after Save and Close.
            var documentBytes = outputStream.ToArray();
            if (mergeRequest.DocumentSettings.Compress)
            {
                // Merge passes a DefaultConcatenateCompress request, while Stationery passes
                // DefaultCompressRequest, so the two flows compress with whatever flags each type
                // sets.
                documentBytes = await Compress(new DefaultConcatenateCompress()
                {
                    PDFFile = documentBytes
                });
            }

            //Protect PDF
            documentBytes = ProtectPDF(documentBytes, mergeRequest.DocumentSettings.SecurityOptions);

            return documentBytes;
        }

        /// <summary>
        /// Initial PdfDocument invisible init
        /// </summary>
        /// <param name="documentSettings">IDocumentSettings</param>
        /// <returns>Syncfusion.Pdf.PdfDocument</returns>
        private static PdfDocument CreatePdfDocument(IDocumentSettings documentSettings)
        {
            //Validation
            ValidatorOptions.Global.LanguageManager.Enabled = false;
            // Disabling the language manager makes FluentValidation use its default English
            // messages for every culture; this is a global setting. ValidateAndThrow throws a
            // ValidationException before any document exists.
            new DocumentSettingsValidator().ValidateAndThrow(documentSettings);

            // The conformance level is cast by numeric value, so the settings enum must keep the
            // same values as PdfConformanceLevel.
            var pdf = new PdfDocument((PdfConformanceLevel)documentSettings.ConformanceLevel);
            pdf.DocumentInformation.Title = documentSettings.Title;

            if (documentSettings.ZugferdOptions != null)
            {
                pdf.ZugferdVersion = documentSettings.ZugferdOptions.Version;
                pdf.ZugferdConformanceLevel = documentSettings.ZugferdOptions.ConformanceLevel;

                // The ZUGFeRD data is embedded as an XML attachment carrying the relationship,
                // modification date and description from the options.
                var attachment = new PdfAttachment(documentSettings.ZugferdOptions.FileName, documentSettings.ZugferdOptions.Data);
                attachment.Relationship = documentSettings.ZugferdOptions.Relationship;
                attachment.ModificationDate = documentSettings.ZugferdOptions.ModificationDate;
                attachment.Description = documentSettings.ZugferdOptions.Description;
                attachment.MimeType = "application/xml";
                pdf.Attachments.Add(attachment);
            }

            // Additional attachments are optional; a null list skips this step, and each entry
            // keeps its own MIME type.
            if (documentSettings.Attachments != null)
            {
                foreach (IAttachment attachment in documentSettings.Attachments)
                {
                    var pdfAttachment = new PdfAttachment(attachment.FileName, attachment.Data);
                    pdfAttachment.ModificationDate = attachment.ModificationDate;
                    pdfAttachment.Description = attachment.Description;
                    pdfAttachment.MimeType = attachment.MimeType;
                    pdf.Attachments.Add(pdfAttachment);
                }
            }

            //Apply Brandings
            SetBrandings(pdf, documentSettings.BrandingOptions);

            // The caller owns the returned document and disposes it through a using declaration.
            return pdf;
        }

        /// <summary>
        /// Protect pdf.
        /// 
        /// Important: Can only be used after PdfDocument.Save()!
        /// </summary>
        /// <param name="fileBytes">Pdf as byte[]</param>
        /// <param name="securityOptions">ISecurityOptions</param>
        /// <returns>Password protected pdf as byte[]</returns>
        private static byte[] ProtectPDF(byte[] fileBytes, ISecurityOptions? securityOptions)
        {
            // Without security options, the input bytes are returned as they are, with no reload
            // or re-save.
            if (securityOptions == null)
            {
                return fileBytes;
            }

            using (var outputStream = new MemoryStream())
            {
                using var pdf = new PdfLoadedDocument(fileBytes);
                var pdfSecurity = pdf.Security;
                // Encryption is fixed at 128-bit AES whatever the protection mode.
                pdfSecurity.KeySize = PdfEncryptionKeySize.Key128Bit;
                pdfSecurity.Algorithm = PdfEncryptionAlgorithm.AES;

                // Mode is a flag set, so the user and owner passwords can both apply; with neither
                // flag set, the document is still reloaded and re-saved.
                if (securityOptions.Mode.HasFlag(ProtectionMode.UserPasswordProtected))
                {
                    pdfSecurity.UserPassword = securityOptions.UserPassword;
                }

                if (securityOptions.Mode.HasFlag(ProtectionMode.PermissionPasswordProtected))
                {
                    pdfSecurity.OwnerPassword = securityOptions.OwnerPassword;
                    // Permissions are applied only together with the owner password.
                    pdfSecurity.Permissions = securityOptions.Permissions;
                }

                pdf.Save(outputStream);

                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Stationery pdf. Supports pdf stationery and header-/footer image.
        /// </summary>
        /// <param name="request">IStationeryRequest</param>
        /// <returns>Stationery pdf as byte[]</returns>
        public static async Task<byte[]> Stationery(IStationeryRequest request)
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            // Each page of the base PDF becomes exactly one page of the output, in order.
            using var loadedDocument = new PdfLoadedDocument(request.StationeryOptions.BasePdf);
            using (var stream = new MemoryStream())
            {
                using var document = CreatePdfDocument(request.DocumentSettings);
                document.EnableMemoryOptimization = true;
                loadedDocument.EnableMemoryOptimization = true;

                var pageCount = loadedDocument.Pages.Count;
                // Zero margins with the first base page's size make imported and stationery pages
                // start at the page corner.
                document.PageSettings.Margins.All = 0;
                document.PageSettings.Size = loadedDocument.Pages[0].Size;

                IEnumerable<IStationeryPageSetting> stationeryPageSettings = request.StationeryOptions.StationeryPageSettings;

                for (int i = 1; i <= pageCount; i++)
                {
                    PdfPageBase page = loadedDocument.Pages[i - 1];

                    // Folio applies to every page and overrides all other types. Otherwise page 1
                    // takes FrontPage, the last page BackPage, the second-to-last Back2Page, and
                    // any other page Inner, each only if that type exists. With 4 pages: 1 Front,
                    // 2 Inner, 3 Back2, 4 Back. With 2 pages and no FrontPage, page 1 takes
                    // Back2Page.
                    byte[]? stationeryBytes = null;
                    //Look for folio stationery pdf
                    if (stationeryPageSettings.Any(s => s.Type == StationeryType.Folio))
                    {
                        // With duplicate settings of one type, the first match supplies the
                        // stationery bytes.
                        stationeryBytes = stationeryPageSettings.FirstOrDefault(s => s.Type == StationeryType.Folio)?.Data;
                    }
                    else
                    {
                        if (i == 1 && stationeryPageSettings.Any(s => s.Type == StationeryType.FrontPage))
                        {
                            stationeryBytes = stationeryPageSettings.FirstOrDefault(s => s.Type == StationeryType.FrontPage)?.Data;
                        }
                        else if (pageCount == i && stationeryPageSettings.Any(s => s.Type == StationeryType.BackPage))
                        {
                            stationeryBytes = stationeryPageSettings.FirstOrDefault(s => s.Type == StationeryType.BackPage)?.Data;
                        }
                        else if (pageCount - 1 == i && stationeryPageSettings.Any(s => s.Type == StationeryType.Back2Page))
                        {
                            stationeryBytes = stationeryPageSettings.FirstOrDefault(s => s.Type == StationeryType.Back2Page)?.Data;
                        }
                        else if (stationeryPageSettings.Any(s => s.Type == StationeryType.Inner))
                        {
                            stationeryBytes = stationeryPageSettings.FirstOrDefault(s => s.Type == StationeryType.Inner)?.Data;
                        }
                    }

                    //Add pdf stationery
                    if (stationeryBytes != null)
                    {
                        // The stationery PDF is loaded again for every page, so each output page
                        // gets a fresh copy of its first page.
                        using var stationeryPage = new PdfLoadedDocument(stationeryBytes);
                        stationeryPage.EnableMemoryOptimization = true;
                        // The base page becomes a template drawn over the stationery's first page
                        // and scaled to the base page size. The stationery therefore sits behind
                        // the content, and the combined page is what gets imported.
                        PdfTemplate template = page.CreateTemplate();
                        PdfPageBase stationery = stationeryPage.Pages[0];
                        stationery.Graphics.DrawPdfTemplate(template, new PointF(0, 0), page.Size);
                        document.ImportPage(stationeryPage, stationery);
                        stationeryPage.Close(true);
                    }
                    else
                    {
                        // Pages with no matching stationery are copied unchanged.
                        document.ImportPage(loadedDocument, page);
                    }
                }

                //Digital sign
                DigitalSign(document, request.DocumentSettings.SigningOptions);

                document.Save(stream);
                document.Close(true);
                // The base document is closed only after the output is saved, because imported
                // pages reference it until then.
                loadedDocument.Close(true);
                
                var documentBytes = stream.ToArray();
                if (request.DocumentSettings.Compress)
                {
                    // Compression re-reads the saved bytes through the Docotic path; protection
                    // follows, so encryption is applied last.
                    documentBytes = await Compress(new DefaultCompressRequest()
                    {
                        PDFFile = documentBytes
                    });
                }
                
                //Protect PDF
                documentBytes = ProtectPDF(documentBytes, request.DocumentSettings.SecurityOptions);

                return documentBytes;
            }
        }

        [System.Obsolete("Used by V2 Api")]
        public static async Task<byte[]> Stationery(byte[] basePdf, byte[] stationeryPdf)
        {
            // Wraps the legacy two-argument call into a request that puts one Folio stationery on
            // every page, with PDF/A-1b conformance and no compression.
            return await Stationery(new CompatibleModels.InternalStationeryRequest()
            {
                DocumentSettings = new CompatibleModels.InternalDocumentSettings()
                {
                    ConformanceLevel = ConformanceLevel.Pdf_A_1b,
                    Compress = false
                },
                StationeryOptions = new CompatibleModels.InternalStationeryOptions()
                {
                    BasePdf = basePdf,
                    StationeryPageSettings = new List<CompatibleModels.InternalStationeryPageSetting>()
                    {
                        new ()
                        {
                            Data = stationeryPdf,
                            Type = StationeryType.Folio
                        }
                    }
                }
            });
        }

        [System.Obsolete("Use Digital Sign method in pdf class")]
        public static byte[] Sign(byte[] pdfFile, PdfCertificate certificate)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using PdfLoadedDocument document = new PdfLoadedDocument(pdfFile);
                // Like DigitalSign, this signs on the first page of the loaded document.
                PdfPageBase page = document.Pages[0];

                // The certificate's stream and password are handed to the Syncfusion certificate
                // constructor.
                var pdfCertificate = new Syncfusion.Pdf.Security.PdfCertificate(certificate.CertificateStream, certificate.Password);
                PdfSignature signature = new PdfSignature(document, page, pdfCertificate, "Signature");

                BasicSchema xmpBasic = document.DocumentInformation.XmpMetadata.BasicSchema;
                xmpBasic.CreatorTool = "Signed by Fabrikam API Service.";
                // The three XMP dates are stamped with the local time of signing; only the XMP
                // basic schema is updated, not the information dictionary.
                xmpBasic.CreateDate = DateTime.Now;
                xmpBasic.MetadataDate = DateTime.Now;
                xmpBasic.ModifyDate = DateTime.Now;

                // Save the document.
                document.Save(stream);

                // Close the document
                document.Close(true);
                return stream.ToArray();
            }

        }
    }
}
