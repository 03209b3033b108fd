using obletec.Pdf.Model;
using obletec.Pdf.Model.Enums.General;
using obletec.Pdf.Model.Zugferd;
using System.Net.Mail;

namespace obletec.Pdf.Common.CompatibleModels
{
    /// <summary>
    /// Plain settings object carrying conformance, compression, title, attachments, ZUGFeRD,
    /// signing, branding and security options for a generated document. All reference members
    /// default to null and bools to false, so any option that is needed must be set explicitly.
    /// </summary>
    internal class InternalDocumentSettings : IDocumentSettings
    {
        /// <summary>
        /// Gets or sets the conformance level.
        /// </summary>
        /// <value>The conformance level.</value>
        public ConformanceLevel ConformanceLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to compress data.
        /// </summary>
        /// <value><c>true</c> if compress; otherwise, <c>false</c>.</value>
        public bool Compress { get; set; }

        /// <summary>
        /// Gets or sets the document title for the PDF document information.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }


        /// <summary>
        /// Gets or sets the attachments.
        /// </summary>
        /// <value>The attachments.</value>
        public IEnumerable<IAttachment> Attachments { get; set; }


        /// <summary>
        /// Gets or sets the zugferd options.
        /// </summary>
        /// <value>The zugferd options.</value>
        public IZugferdOptions ZugferdOptions { get; set; }

        /// <summary>
        /// Gets or sets the digital signing options.
        /// </summary>
        /// <value>The signing options.</value>
        public IDigitalSignOptions SigningOptions { get; set; }

        /// <summary>
        /// Gets or sets the branding options.
        /// </summary>
        /// <value>The branding options.</value>
        public IBrandingOptions BrandingOptions { get; set; }

        /// <summary>
        /// Gets or sets the security options.
        /// </summary>
        /// <value>The security options.</value>
        public ISecurityOptions SecurityOptions { get; set; }
    }
}
