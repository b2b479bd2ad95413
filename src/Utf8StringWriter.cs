using System.IO;
using System.Text;

namespace Telmevik.ComplementoPagos
{
    /// <summary>
    /// A StringWriter that reports UTF-8, so the XML declaration that serializarXML writes says
    /// encoding="utf-8" instead of utf-16.
    /// </summary>
    class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
