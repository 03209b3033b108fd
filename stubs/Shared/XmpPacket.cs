// Shared by the stand-ins on PDFsharp: PDFsharp writes an XMP packet of its own on every save, made from the info
// dictionary. Replace puts another packet over it in the saved bytes, in place and padded to the same length, so
// that no offset moves; a packet that would not fit is left out, and PDFsharp's stays.
using System.Text;
using System.Xml.Linq;

internal static class XmpPacket
{
    public const string Begin = "<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>";
    private const string End = "<?xpacket end=\"w\"?>";

    /// <summary>build gets the last packet in the bytes and gives the one to write, without its end instruction.</summary>
    public static void Replace(byte[] buffer, int length, Func<string, string> build)
    {
        var text = Encoding.Latin1.GetString(buffer, 0, length);
        var start = text.LastIndexOf("<?xpacket begin=", StringComparison.Ordinal);
        var endTag = start < 0 ? -1 : text.IndexOf("<?xpacket end=", start, StringComparison.Ordinal);
        if (endTag < 0)
        {
            return;
        }
        var end = text.IndexOf("?>", endTag, StringComparison.Ordinal) + 2;
        var packet = Encoding.UTF8.GetBytes(build(Encoding.UTF8.GetString(buffer, start, end - start)));
        var room = end - start - End.Length;
        if (packet.Length > room)
        {
            return;
        }
        packet.CopyTo(buffer, start);
        Array.Fill(buffer, (byte)' ', start + packet.Length, room - packet.Length);
        Encoding.ASCII.GetBytes(End).CopyTo(buffer, start + room);
    }

    /// <summary>The packet written without formatting or padding, and without its end instruction.</summary>
    public static string Compact(string packet)
        => Begin + XDocument.Parse(packet.TrimStart('\uFEFF')).Root!.ToString(SaveOptions.DisableFormatting);
}
