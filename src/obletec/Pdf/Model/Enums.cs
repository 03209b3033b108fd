// The maker's model enums (not served by any registry): only the names the library uses.
namespace obletec.Pdf.Model.Enums.General
{
    /// <summary>Values match the document conformance enum that Pdf.CreatePdfDocument casts to.</summary>
    public enum ConformanceLevel { None, Pdf_A_1b }

    public enum Severity { Error, Warning }

    /// <summary>HtmlToPdf casts it to the PDFreactor client's LogLevel: same values.</summary>
    public enum LogLevel { None, Fatal, Warn, Info, Debug, Perfdebug }
}

namespace obletec.Pdf.Model.Enums.Security
{
    [Flags]
    public enum ProtectionMode { None = 0, UserPasswordProtected = 1, PermissionPasswordProtected = 2 }
}

namespace obletec.Pdf.Model.Enums.Stationery
{
    public enum Type { Folio, FrontPage, BackPage, Back2Page, Inner }
}

namespace obletec.Pdf.Model.Enums.AddBarcode
{
    public enum Type { AllPages, OnlyFrontPage }

    /// <summary>Names as PdfGraphicsUnit's: Pdf.AddBarcodeToPage maps the unit by name.</summary>
    public enum Unit { Centimeter, Pica, Pixel, Point, Inch, Document, Millimeter }
}

namespace obletec.Pdf.Model.Enums.ImagetoPDF
{
    public enum PDFPageSize
    {
        Letter, HalfLetter, Flsa, ArchA, ArchB, ArchC, ArchD, ArchE, B5, B4, B3, B2, B1, Letter11x17, B0,
        A9, A8, A7, A6, A5, A4, A3, A2, A1, A0, Legal, Note, A10, Ledger
    }
}

namespace obletec.Pdf.Model.Enums.HtmlToPDF
{
    public enum PDFPageSize { None, A0, A1, A2, A3, A4, A5, A6, B0, B1, B2, B3, B4, B5, B6, B7, B8, Letter, Legal }

    /// <summary>Cast to the PDFreactor client's ConformanceLevel: same values.</summary>
    public enum AccessiblityMode { None, PdfA1a, PdfA2a, PdfA3a, PdfUa1 }

    /// <summary>Cast to int: the JPEG quality in percent.</summary>
    public enum ImageQuality { Low = 25, Medium = 50, High = 75, Maximum = 100 }
}
