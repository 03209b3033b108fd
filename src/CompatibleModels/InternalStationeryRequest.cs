using obletec.Pdf.Model;
using obletec.Pdf.Model.Stationery;

namespace obletec.Pdf.Common.CompatibleModels
{
    /// <summary>
    /// Plain settings object that pairs stationery options with document settings for a stationery
    /// request.
    /// </summary>
    internal class InternalStationeryRequest : IStationeryRequest
    {
        /// <summary>
        /// Settings required for Stationery Operations.
        /// </summary>
        public IStationeryOptions StationeryOptions { get; set; }

        /// <summary>
        /// Settings required for Stationery Operations.
        /// </summary>
        public IDocumentSettings DocumentSettings { get; set; }
    }
}
