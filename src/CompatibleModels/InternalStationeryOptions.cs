using obletec.Pdf.Model.Stationery;
using System.Collections.Generic;

namespace obletec.Pdf.Common.CompatibleModels
{
    /// <summary>
    /// Holds the base PDF with the stationery pages and the settings choosing which of its pages
    /// are used.
    /// </summary>
    internal class InternalStationeryOptions : IStationeryOptions
    {
        /// <summary>
        /// Base PDF containing the different Stationery pages.
        /// </summary>
        public byte[] BasePdf { get; set; }

        /// <summary>
        /// Allows subsetting the given pages inside the base PDF file 
        /// </summary>
        public IEnumerable<IStationeryPageSetting> StationeryPageSettings { get; set; }
    }
}
