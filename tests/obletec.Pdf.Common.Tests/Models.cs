/*
 * Small record implementations of the library's request and option interfaces, which the tests use
 * to build inputs in one expression. Positional records give value equality and short
 * constructors. Optional parameters supply the usual defaults: no page rotation, print-only
 * permissions and a null attachment description. Fixed modification dates keep the generated files
 * independent of the clock.
 */
using obletec.Pdf.Model;
using obletec.Pdf.Model.Enums.Security;
using obletec.Pdf.Model.Merge;
using obletec.Pdf.Model.Zugferd;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Security;

namespace obletec.Pdf.Common.Tests
{
    // The web API's request types, which the library only names as interfaces.
    internal record Attachment(string FileName, byte[] Data, string MimeType, string Description = null) : IAttachment
    {
        /// <summary>
        /// A constant date rather than the current time, so every run embeds the same attachment
        /// metadata.
        /// </summary>
        public DateTime ModificationDate => new(2026, 12, 1);
    }

    internal record MergeFile(byte[] Data, PdfPageRotateAngle Rotation = PdfPageRotateAngle.RotateAngle0) : IFileMergeOption;

    internal record MergeRequest(IDocumentSettings DocumentSettings, params IFileMergeOption[] FileMergeOptions) : IMergeRequest
    {
        /// <summary>
        /// Explicit implementation that returns the params array as the IEnumerable the interface
        /// declares.
        /// </summary>
        IEnumerable<IFileMergeOption> IMergeRequest.FileMergeOptions => FileMergeOptions;
    }

    /// <summary>
    /// Permissions default to print only unless a test passes other flags.
    /// </summary>
    internal record Security(ProtectionMode Mode, string UserPassword, string OwnerPassword, PdfPermissionsFlags Permissions = PdfPermissionsFlags.Print) : ISecurityOptions;

    internal record SignOptions(byte[] Data, string Password) : IDigitalSignOptions;

    internal record Branding(string CreatorTool, string Producer) : IBrandingOptions;

    internal record SignRequest(byte[] BasePdf, IDigitalSignOptions SigningOptions, IBrandingOptions BrandingOptions) : ISignRequest;

    internal record ZugferdOptions(string FileName, byte[] Data, ZugferdVersion Version, PdfAttachmentRelationship Relationship) : IZugferdOptions
    {
        /// <summary>
        /// The conformance level and description are fixed, so each ZUGFeRD test varies only the
        /// file name, data, version and relationship.
        /// </summary>
        public ZugferdConformanceLevel ConformanceLevel => ZugferdConformanceLevel.Basic;
        public DateTime ModificationDate => new(2026, 12, 1);
        public string Description => "Invoice";
    }

    internal record ExtractRequest(byte[] BasePdf) : IExtractRequest;

    internal record CreateRequest(byte[] BasePdf, ZugferdVersion ZugferdVersion, byte[] ZUGFeRDXml, string InvoiceDescription = "Invoice") : ICreateRequest;
}
