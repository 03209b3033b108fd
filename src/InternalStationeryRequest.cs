/*
 * Plain settable implementations of the stationery request and page setting contracts, carrying a
 * base PDF, optional page settings and a compress flag.
 */
using System.Collections.Generic;
using obletec.Pdf.Model.Enums.Stationery;
using obletec.Pdf.Model.Stationery;

namespace obletec.Pdf.Common {
    internal class InternalStationeryRequest : IStationeryRequest {
        public IEnumerable<IPageSetting>? PageSettings { get; set; }
        /// <summary>
        /// Starts null despite its non-nullable type, so callers must assign it.
        /// </summary>
        public byte[] BasePdf { get; set; } = null!;
        public bool CompressPdf { get; set; }
    }
    internal class InternalPageSetting : IPageSetting {
        public Type Type { get; set; }
        public byte[] File { get; set; }
    }
}
