// The maker's request and settings interfaces (not served by any registry): only the members the library reads.
using obletec.Pdf.Model.Enums.General;
using obletec.Pdf.Model.Enums.Security;
using obletec.Pdf.Model.Zugferd;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Security;

namespace obletec.Pdf.Model
{
    /// <summary>
    /// DocumentSettingsValidator checks ZugferdOptions, SigningOptions and SecurityOptions only
    /// when they are not null, so each may be left null.
    /// </summary>
    public interface IDocumentSettings
    {
        /// <summary>
        /// Either None or Pdf_A_1b.
        /// </summary>
        ConformanceLevel ConformanceLevel { get; }
        bool Compress { get; }
        string Title { get; }
        IEnumerable<IAttachment> Attachments { get; }
        IZugferdOptions ZugferdOptions { get; }
        IDigitalSignOptions SigningOptions { get; }
        IBrandingOptions BrandingOptions { get; }
        ISecurityOptions SecurityOptions { get; }
    }

    /// <summary>
    /// Each attachment needs a non-empty FileName and Data to pass DocumentSettingsValidator.
    /// ModificationDate, Description and MimeType are not checked.
    /// </summary>
    public interface IAttachment
    {
        string FileName { get; }
        byte[] Data { get; }
        DateTime ModificationDate { get; }
        string Description { get; }
        string MimeType { get; }
    }

    /// <summary>
    /// When SigningOptions is set, Data must be non-empty. Password is not checked by the
    /// validator.
    /// </summary>
    public interface IDigitalSignOptions
    {
        byte[] Data { get; }
        string Password { get; }
    }

    public interface IBrandingOptions
    {
        string CreatorTool { get; }
        string Producer { get; }
    }

    /// <summary>
    /// Which password is required follows the flags set in Mode. Permissions uses Syncfusion's
    /// PdfPermissionsFlags.
    /// </summary>
    public interface ISecurityOptions
    {
        ProtectionMode Mode { get; }
        string UserPassword { get; }
        string OwnerPassword { get; }
        PdfPermissionsFlags Permissions { get; }
    }

    /// <summary>
    /// Shares the signing and branding shapes that IDocumentSettings uses.
    /// </summary>
    public interface ISignRequest
    {
        byte[] BasePdf { get; }
        IDigitalSignOptions SigningOptions { get; }
        IBrandingOptions BrandingOptions { get; }
    }
}

namespace obletec.Pdf.Model.Zugferd
{
    /// <summary>
    /// When set, FileName and Data must be non-empty. Relationship uses Syncfusion's
    /// PdfAttachmentRelationship.
    /// </summary>
    public interface IZugferdOptions
    {
        ZugferdVersion Version { get; }
        ZugferdConformanceLevel ConformanceLevel { get; }
        string FileName { get; }
        byte[] Data { get; }
        PdfAttachmentRelationship Relationship { get; }
        DateTime ModificationDate { get; }
        string Description { get; }
    }

    public interface IExtractRequest
    {
        byte[] BasePdf { get; }
    }

    public interface ICreateRequest
    {
        byte[] BasePdf { get; }
        ZugferdVersion ZugferdVersion { get; }
        byte[] ZUGFeRDXml { get; }
        string InvoiceDescription { get; }
    }

    public interface IExtractAndValidateResponse
    {
        List<ZugferdValidationItem> ValidationResult { get; }
        byte[] ZUGFeRDXml { get; }
    }

    /// <summary>
    /// A settable implementation of the response interface.
    /// </summary>
    public class ExtractAndValidateResponse : IExtractAndValidateResponse
    {
        public List<ZugferdValidationItem> ValidationResult { get; set; }
        public byte[] ZUGFeRDXml { get; set; }
    }

    /// <summary>
    /// Severity is either Error or Warning.
    /// </summary>
    public class ZugferdValidationItem
    {
        public Severity Severity { get; set; }
        public string Message { get; set; }
    }
}

namespace obletec.Pdf.Model.Compress
{
    public interface ICompressRequest
    {
        byte[] PDFFile { get; }
        bool ReplaceDuplicateObjects { get; }
        bool RemoveStructureInformation { get; }
        bool FlattenControls { get; }
        bool ClearXMPData { get; }
        bool ClearBasicMetaData { get; }
        bool RemoveUnusedResources { get; }
        bool RemoveUnusedFontGlyphs { get; }
        bool RemovePieceInfo { get; }
        bool MergeContentStreams { get; }
    }
}

namespace obletec.Pdf.Model.Merge
{
    /// <summary>
    /// DocumentSettings is the same shape that DocumentSettingsValidator checks.
    /// </summary>
    public interface IMergeRequest
    {
        IDocumentSettings DocumentSettings { get; }
        IEnumerable<IFileMergeOption> FileMergeOptions { get; }
    }

    public interface IFileMergeOption
    {
        byte[] Data { get; }
        /// <summary>
        /// Uses Syncfusion's PdfPageRotateAngle.
        /// </summary>
        PdfPageRotateAngle Rotation { get; }
    }
}

namespace obletec.Pdf.Model.Stationery
{
    public interface IStationeryRequest
    {
        IStationeryOptions StationeryOptions { get; }
        IDocumentSettings DocumentSettings { get; }
    }

    public interface IStationeryOptions
    {
        byte[] BasePdf { get; }
        IEnumerable<IStationeryPageSetting> StationeryPageSettings { get; }
    }

    /// <summary>
    /// Type is one of Folio, FrontPage, BackPage, Back2Page or Inner.
    /// </summary>
    public interface IStationeryPageSetting
    {
        Enums.Stationery.Type Type { get; }
        byte[] Data { get; }
    }
}

namespace obletec.Pdf.Model.AddBarcode
{
    public interface IAddBarcodeRequest
    {
        byte[] PDFFile { get; }
        /// <summary>
        /// EncodeOptions defaults to QR_CODE at 200 by 200 pixels. Content the symbology refuses
        /// gives a Failed result, not an exception.
        /// </summary>
        obletec.Barcode.Model.EncodeOptions BarcodeEncodeOptions { get; }
        /// <summary>
        /// Either AllPages or OnlyFrontPage.
        /// </summary>
        Enums.AddBarcode.Type Type { get; }
        int RotationAngle { get; }
        BarcodePosition BarcodePosition { get; }
    }

    public class BarcodePosition
    {
        public Enums.AddBarcode.Unit Unit { get; set; }
        /// <summary>
        /// XValue and YValue are read in the chosen Unit.
        /// </summary>
        public float XValue { get; set; }
        public float YValue { get; set; }
    }
}

namespace obletec.Pdf.Model.AddImage
{
    public interface IAddImageRequest
    {
        byte[] PDFFile { get; }
        /// <summary>1-based.</summary>
        int PageNumber { get; }
        IImageSettings ImageSettings { get; }
    }

    public interface IImageSettings
    {
        byte[] Image { get; }
        /// <summary>Top-left corner on the page, in points.</summary>
        System.Drawing.PointF Location { get; }
        /// <summary>Target size in points; the aspect ratio is kept.</summary>
        System.Drawing.SizeF Size { get; }
        /// <summary>
        /// In degrees. Pdf.AddImage applies it after resizing, and draws the image at the rotated
        /// size.
        /// </summary>
        int RotationAngle { get; }
    }
}

namespace obletec.Pdf.Model.HtmlToPdf
{
    using obletec.Pdf.Model.Enums.HtmlToPDF;

    public interface IHtmlToPdfRequest
    {
        /// <summary>Base64 of the HTML document.</summary>
        string Html { get; }
        /// <summary>Base64 of a style sheet, or empty.</summary>
        string CSS { get; }
        /// <summary>
        /// Unlike the image-to-PDF page size, this enum starts with None.
        /// </summary>
        PDFPageSize PaperSize { get; }
        AccessiblityMode AccessiblityMode { get; }
        ImageQuality ImageQuality { get; }
        Enums.General.LogLevel LogLevel { get; }
        string PDFReactorApiKey { get; }
    }
}
