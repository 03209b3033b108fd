// Shared by the stand-ins on PDFsharp: PDFsharp writes an XMP packet of its own on every save, made from the info
// dictionary. Replace puts another packet of any size in its place in the saved bytes; what follows it moves, and
// the stream's /Length, the cross-reference offsets behind it and startxref move with it.
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

internal static class XmpPacket
{
    public const string Begin = "<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>";
    private const string End = "<?xpacket end=\"w\"?>";

    /// <summary>
    /// The saved PDF (see Text) with the packet that build gives in place of its last one; build gets that packet and
    /// gives the one to write, without its end instruction.
    /// </summary>
    public static string Replace(string pdf, Func<string, string> build)
    {
        var start = pdf.LastIndexOf("<?xpacket begin=", StringComparison.Ordinal);
        var endTag = start < 0 ? -1 : pdf.IndexOf("<?xpacket end=", start, StringComparison.Ordinal);
        if (endTag < 0)
        {
            return pdf;
        }
        var end = pdf.IndexOf("?>", endTag, StringComparison.Ordinal) + 2;
        var packet = Encoding.Latin1.GetString(Encoding.UTF8.GetBytes(build(Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(pdf[start..end]))) + End));
        var length = new Regex(@"/Length (\d+)", RegexOptions.RightToLeft).Match(pdf, start).Groups[1];
        pdf = Splice(pdf, start, end - start, packet);
        return Splice(pdf, length.Index, length.Length, (int.Parse(length.Value) + packet.Length - (end - start)).ToString());
    }

    /// <summary>The saved PDF as text, one character a byte.</summary>
    public static string Text(MemoryStream pdf) => Encoding.Latin1.GetString(pdf.GetBuffer(), 0, (int)pdf.Length);

    public static void Write(MemoryStream pdf, string text)
    {
        pdf.SetLength(0);
        pdf.Write(Encoding.Latin1.GetBytes(text));
    }

    /// <summary>
    /// Puts replacement in place of count characters at index, which lies before the cross-reference table that
    /// PDFsharp writes last: the offsets behind index and startxref move by the difference.
    /// </summary>
    public static string Splice(string pdf, int index, int count, string replacement)
    {
        var shift = replacement.Length - count;
        var xref = pdf.LastIndexOf("\nxref", StringComparison.Ordinal);
        var table = Regex.Replace(pdf[xref..], @"(\d{10})( \d{5} n)|(startxref\s+)(\d+)", m => m.Groups[1].Success
            ? (long.Parse(m.Groups[1].Value) is var offset && offset > index ? offset + shift : offset).ToString("D10") + m.Groups[2].Value
            : m.Groups[3].Value + (long.Parse(m.Groups[4].Value) + shift));
        return pdf[..index] + replacement + pdf[(index + count)..xref] + table;
    }

    /// <summary>The packet written without formatting or padding, and without its end instruction.</summary>
    public static string Compact(string packet)
        => Begin + XDocument.Parse(packet.TrimStart('\uFEFF')).Root!.ToString(SaveOptions.DisableFormatting);
}
