using System;
using System.IO;
using System.Linq;

namespace Telmevik.ComplementoPagos
{
    /// <summary>
    /// Start: ComplementoPagos &lt;file&gt;. The XML goes to stdout with exit code 0; an error goes
    /// to stderr with exit code 1.
    /// </summary>
    class Program
    {
        internal static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Uso: ComplementoPagos <archivo>");
                return 1;
            }
            string xml = new Parser().generarXMLPagos(File.ReadAllLines(args[0]).ToList());
            // generarXMLPagos does not throw: it returns its failures as "Error: " plus the message.
            if (xml.StartsWith("Error: "))
            {
                Console.Error.WriteLine(xml);
                return 1;
            }
            Console.WriteLine(xml);
            return 0;
        }
    }
}
