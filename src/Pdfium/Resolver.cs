namespace obletec.Pdf.Common.Pdfium
{
    using global::PdfiumViewer;

    internal static class Resolver
    {
        internal static void PdfiumResolver_Resolve(object sender, PdfiumResolveEventArgs e)
        {
            // Needed because of: 
            // '..'.....pdfium.dll geladen werden konnte oder eine Abhängigkeit fehlt. Weitere Informationen finden Sie im Abschnitt "Hilfe und Support".
            // In the cloud and elsewhere alike, the PDFium package puts the library beside the assembly.
            var runtime = Environment.Is64BitProcess ? "win-x64" : "win-x86";
            // The folder must match process bitness; a 32-bit process cannot load the 64-bit
            // library, nor the reverse.
            e.PdfiumFileName = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "runtimes", runtime, "native", "pdfium.dll");
        }
    }
}
