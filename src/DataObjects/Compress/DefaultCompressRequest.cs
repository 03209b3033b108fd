using obletec.Pdf.Model.Compress;

namespace obletec.Pdf.Common.DataObjects.Compress
{
    /// <summary>
    /// Default compression settings with nearly every cleanup option enabled; only ClearXMPData
    /// stays false.
    /// </summary>
    internal class DefaultCompressRequest : ICompressRequest
    {
        /// <summary>
        /// Defines a PDF as byte[] to be compressed. Only required if <see cref="IJobOptions.DocumentData"/> is not defined.
        /// </summary>
        public byte[] PDFFile { get; set; }

        /// <summary>
        /// Enable this flag if SyncfusionDuplicateObject or PDFiumDuplicateObject exception has been occurred.
        /// </summary>
        public bool ReplaceDuplicateObjects { get; set; } = true;

        /// <summary>
        /// Enable this property, if you want to remove structure in formation
        /// </summary>
        public bool RemoveStructureInformation { get; set; } = true;

        /// <summary>
        /// Enable this property, if you want to flatten all interactive controls.
        /// </summary>
        public bool FlattenControls { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether [Clears information in the Document Information Dictionary (Title, Subject, Author …) and therefore not visible in Windows Explorer].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [Clears information in the Document Information Dictionary (Title, Subject, Author …) and therefore not visible in Windows Explorer]; otherwise, <c>false</c>.
        /// </value>
        public bool ClearXMPData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [Clears meta information contained in the document (like XMP metadata, document name etc.)].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [Clears meta information contained in the document (like XMP metadata, document name etc.)]; otherwise, <c>false</c>.
        /// </value>
        public bool ClearBasicMetaData { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether [removes resources which are not used anymore].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [removes resources which are not used anymore]; otherwise, <c>false</c>.
        /// </value>
        public bool RemoveUnusedResources { get; set; } = true;

        /// <summary> 
        /// Gets or sets a value indicating whether [removes unnecessary glyphs from embedded fonts] that are removed with above option.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [removes unnecessary glyphs from embedded fonts] that are removed with above option; otherwise, <c>false</c>.
        /// </value>
        public bool RemoveUnusedFontGlyphs { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether [to remove the private graph information].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [to remove the private graph information]; otherwise, <c>false</c>.
        /// </value>
        public bool RemovePieceInfo { get; set; } = true;


        /// <summary>
        /// Gets or sets a value indicating whether to merge content streams into a single one.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [content streams into a single content stream]; otherwise, <c>false</c>.
        /// </value>
        public bool MergeContentStreams { get; set; } = true;
    }
}
