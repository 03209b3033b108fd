// Stand-in for Saxon's s9api as IKVM exposes it (java.io, javax.xml.transform, net.sf.saxon.s9api), which no
// registry serves: only the members PdfZugferdService calls, written from that caller. The transform is handed
// to System.Xml.Xsl.XslCompiledTransform, so it runs XSLT 1.0 only: no served package runs XSLT 3.0.
#pragma warning disable IDE1006 // The Java names are kept as the caller spells them.
using System.Xml;
using System.Xml.Xsl;

namespace java.io
{
    public class StringReader(string text)
    {
        internal string Text { get; } = text;
    }
}

namespace javax.xml.transform
{
    public interface Source
    {
        XmlReader CreateReader();
    }
}

namespace javax.xml.transform.stream
{
    public class StreamSource(java.io.StringReader reader) : Source
    {
        public XmlReader CreateReader() => XmlReader.Create(new System.IO.StringReader(reader.Text));
    }
}

namespace net.sf.saxon.s9api
{
    using javax.xml.transform;

    public class QName(string localName)
    {
        internal string LocalName { get; } = localName;
    }

    public class XdmAtomicValue(string value)
    {
        internal string Value { get; } = value;
    }

    public class XdmNode(string document)
    {
        public override string ToString() => document;
    }

    public interface Destination
    {
    }

    public class XdmDestination : Destination
    {
        private XdmNode? _node;

        internal void SetNode(XdmNode node) => _node = node;

        public XdmNode? getXdmNode() => _node;
    }

    /// <summary>
    /// The licensedEdition argument is ignored in this stub, unlike Saxon, where true asks for the
    /// features of the licensed edition.
    /// </summary>
    public class Processor(bool licensedEdition)
    {
        public XsltCompiler newXsltCompiler() => new();
    }

    public class XsltCompiler
    {
        private readonly XsltArgumentList _parameters = new();

        public void setParameter(QName name, XdmAtomicValue value) => _parameters.AddParam(name.LocalName, "", value.Value);

        public XsltExecutable compile(Source source)
        {
            var transform = new XslCompiledTransform();
            using var reader = source.CreateReader();
            transform.Load(reader, XsltSettings.Default, null);
            return new XsltExecutable(transform, _parameters);
        }
    }

    public class XsltExecutable(XslCompiledTransform transform, XsltArgumentList parameters)
    {
        public Xslt30Transformer load30() => new(transform, parameters);
    }

    public class Xslt30Transformer(XslCompiledTransform compiled, XsltArgumentList parameters)
    {
        /// <summary>
        /// Only an XdmDestination works here, because any other Destination throws
        /// InvalidCastException at the cast below; Saxon also writes to a Serializer and other
        /// destinations.
        /// </summary>
        public void transform(Source source, Destination destination)
        {
            using var writer = new StringWriter();
            using (var reader = source.CreateReader())
            {
                compiled.Transform(reader, parameters, writer);
            }
            ((XdmDestination)destination).SetNode(new XdmNode(writer.ToString()));
        }
    }
}
