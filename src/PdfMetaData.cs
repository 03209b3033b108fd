/*
 * Keeps PDF document-info entries in one Hashtable, read and written by name through string
 * properties, and exports them as an XMP metadata packet with iTextSharp's XmpWriter. The
 * properties, the raw table and the export all share the same Info instance, so a change made
 * through any of them shows in the others.
 */
using iTextSharp.text.xml.xmp;
using System.Collections;
using System.IO;

namespace obletec.Pdf.Common
{
    public class PdfMetaData
    {
        /// <summary>
        /// Values are expected to be strings, because every getter and the XMP export cast them.
        /// </summary>
        public Hashtable Info { get; set; } = new Hashtable();

        public string Author
        {
            get
            {
                // A missing key yields null rather than throwing.
                return (string)Info["Author"];
            }
            set
            {
                Info["Author"] = value;
            }
        }

        public string Title
        {
            get
            {
                return (string)Info["Title"];
            }
            set
            {
                Info["Title"] = value;
            }
        }
        public string Subject
        {
            get
            {
                return (string)Info["Subject"];
            }
            set
            {
                Info["Subject"] = value;
            }
        }
        public string Keywords
        {
            get
            {
                return (string)Info["Keywords"];
            }
            set
            {
                Info["Keywords"] = value;
            }
        }
        public string Producer
        {
            get
            {
                return (string)Info["Producer"];
            }
            set
            {
                Info["Producer"] = value;
            }
        }
        public string Creator
        {
            get
            {
                return (string)Info["Creator"];
            }
            set
            {
                Info["Creator"] = value;
            }
        }

        public Hashtable GetMetaData()
        {
            // Returns the live table, not a copy, so a caller's edits change this object.
            return Info;
        }

        public byte[] GetStreamedMetaData()
        {
            var ms = new MemoryStream();
            var info = new System.util.NullValueDictionary<string, string>();
            foreach (DictionaryEntry entry in Info)
            {
                info[(string)entry.Key] = (string)entry.Value;
            }
            // Closing the writer finishes the packet, and ToArray still works on a closed
            // MemoryStream.
            new XmpWriter(ms, info).Close();

            return ms.ToArray();
        }
    }
}
