using obletec.Pdf.Model.Enums.Stationery;
using obletec.Pdf.Model.Stationery;

namespace obletec.Pdf.Common.CompatibleModels
{
    /// <summary>
    /// One stationery page setting: a stationery type together with the data used for that type.
    /// </summary>
    internal class InternalStationeryPageSetting : IStationeryPageSetting
    {
        /// <summary>
        /// Assigns the selected Stationery Type.
        /// </summary>
        public obletec.Pdf.Model.Enums.Stationery.Type Type { get; set; }
        /// <summary>
        /// Assigns the Data for the corresponding Stationery Type.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
