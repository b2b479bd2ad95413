/*
 * Tests the converter at two levels, using text made of bracketed section headers followed by
 * name;value lines. ProgramTests writes that text to a temporary file, runs Program.Main with the
 * console streams redirected, and checks the exit code, stdout and stderr. ParserTests feeds split
 * lines straight to GenerarPagos, generarXMLPagos and serializarXML. Together they pin down the
 * conversion rules: case-insensitive names, lines before [pagos] ignored, empty values dropped,
 * empty documents discarded, empty sections and unreadable numbers reported as "Error: " text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Telmevik.ComplementoPagos.Models;
using Xunit;

namespace Telmevik.ComplementoPagos.Tests
{
    /// <summary>
    /// The program run on a file, as the console starts it: the XML, or an error for a broken file.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Returns the exit code and both captured streams; the temp file is deleted in finally
        /// even when Main throws.
        /// </summary>
        static (int codigo, string salida, string error) Ejecutar(string texto)
        {
            string archivo = Path.GetTempFileName();
            File.WriteAllText(archivo, texto);
            try
            {
                return EjecutarMain(new[] { archivo });
            }
            finally
            {
                File.Delete(archivo);
            }
        }

        /// <summary>
        /// Console output is global to the process, so the previous writers must be put back in
        /// finally or later tests would keep writing into these StringWriters.
        /// </summary>
        static (int codigo, string salida, string error) EjecutarMain(string[] args)
        {
            var salida = new StringWriter();
            var error = new StringWriter();
            var salidaAnterior = Console.Out;
            var errorAnterior = Console.Error;
            Console.SetOut(salida);
            Console.SetError(error);
            try
            {
                int codigo = Program.Main(args);
                return (codigo, salida.ToString(), error.ToString());
            }
            finally
            {
                Console.SetOut(salidaAnterior);
                Console.SetError(errorAnterior);
            }
        }

        [Fact]
        public void ConvierteArchivoEnXml()
        {
            // A culture whose thousands separator is the dot: amounts are still read with a dot decimal.
            var culturaAnterior = CultureInfo.CurrentCulture;
            // de-DE writes 100.5 as 100,5, so the expected MontoTotalPagos="100.5" shows both
            // reading and writing ignore the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var (codigo, salida, error) = Ejecutar(
                "[pagos]\n[totales]\nmontototalpagos;100.5\n[pago]\nmonto;100\n" +
                "[docrelacionado]\niddocumento;ABC\n[trasladodr]\nbasedr;100\n[retenciondr]\nimportedr;10\n" +
                "[trasladop]\nbasep;100\n[retencionp]\nimportep;10\n[pago]\nmonto;5\ncertpago;QUJD\n");
            CultureInfo.CurrentCulture = culturaAnterior;
            Assert.Equal(0, codigo);
            Assert.Equal("", error);
            Assert.Contains("encoding=\"utf-8\"", salida);
            Assert.Contains("<pago20:Pagos ", salida);
            Assert.Contains("xmlns:pago20=\"http://www.sat.gob.mx/Pagos20\"", salida);
            // Only MontoTotalPagos appears because none of the flagged totals were given.
            Assert.Contains("<pago20:Totales MontoTotalPagos=\"100.5\" />", salida);
            Assert.Contains("<pago20:DoctoRelacionado IdDocumento=\"ABC\"", salida);
            Assert.Contains("<pago20:RetencionesDR>", salida);
            // The retention received only importedr, yet BaseDR and TasaOCuotaDR still show as 0
            // because they have no Specified flags.
            Assert.Contains("<pago20:RetencionDR BaseDR=\"0\" TasaOCuotaDR=\"0\" ImporteDR=\"10\" />", salida);
            Assert.Contains("<pago20:TrasladosDR>", salida);
            Assert.Contains("<pago20:TrasladoDR BaseDR=\"100\" />", salida);
            Assert.Contains("<pago20:RetencionP ImporteP=\"10\" />", salida);
            Assert.Contains("<pago20:TrasladoP BaseP=\"100\" />", salida);
            // The second payment proves multiple [pago] sections each become a Pago, and the
            // certpago text is emitted unchanged as base64.
            Assert.Contains("<pago20:Pago Monto=\"5\" CertPago=\"QUJD\" />", salida);
            // Checks the declaration-order rule: Totales before the first Pago, documents before
            // payment taxes.
            Assert.True(salida.IndexOf("<pago20:Totales") < salida.IndexOf("<pago20:Pago "));
            Assert.True(salida.IndexOf("<pago20:DoctoRelacionado") < salida.IndexOf("<pago20:ImpuestosP>"));
        }

        [Fact]
        public void RechazaArchivoRoto()
        {
            // The last [pago] header has no field lines before the end, which fails the whole
            // file.
            var (codigo, salida, error) = Ejecutar("[pagos]\n[totales]\nmontototalpagos;100\n[pago]\n");
            Assert.Equal(1, codigo);
            Assert.Equal("", salida);
            // The error goes to stderr alone; stdout stays empty, so no partial XML escapes.
            Assert.Equal("Error: No contiene encabezado Pagos", error.Trim());
        }

        [Fact]
        public void SinArchivoMuestraUso()
        {
            var (codigo, _, error) = EjecutarMain(new string[0]);
            Assert.Equal(1, codigo);
            Assert.StartsWith("Uso:", error);
        }
    }

    /// <summary>
    /// GenerarPagos and serializarXML, and the rules the conversion rests on.
    /// </summary>
    public class ParserTests
    {
        /// <summary>
        /// Splits on '\n' only, so a trailing newline yields a final empty string that the parser
        /// must tolerate.
        /// </summary>
        static List<string> Lineas(string texto)
        {
            return texto.Split('\n').ToList();
        }

        [Fact]
        public void GenerarPagosDevuelveElModeloONull()
        {
            var lineas = Lineas(
                "[pagos]\n[totales]\nmontototalpagos;7\n[pago]\nmonto;7\nmonedap;MXN\n[docrelacionado]\niddocumento;X\n[trasladodr]\nimportedr;1\n");
            // A second call on the same parser gives the same model, not doubled entries.
            var parser = new Parser();
            parser.GenerarPagos(lineas);
            var pagos = parser.GenerarPagos(lineas);
            Assert.Equal(7m, pagos.Totales.MontoTotalPagos);
            var pago = Assert.Single(pagos.Pago);
            Assert.Equal("MXN", pago.MonedaP);
            var docto = Assert.Single(pago.DoctoRelacionado);
            Assert.Equal("X", docto.IdDocumento);
            // No [retenciondr] section leaves the array null, so no RetencionesDR wrapper would be
            // written.
            Assert.Null(docto.ImpuestosDR.RetencionesDR);
            // Giving importedr sets its Specified flag, so the value will be serialized.
            Assert.True(Assert.Single(docto.ImpuestosDR.TrasladosDR).ImporteDRSpecified);
            Assert.Null(pago.ImpuestosP);

            // "x" is not a number, and GenerarPagos then returns null instead of a model.
            Assert.Null(new Parser().GenerarPagos(Lineas("[pagos]\n[totales]\nmontototalpagos;x\n")));
        }

        [Fact]
        public void SerializarXmlDeModeloArmado()
        {
            var pagos = new Pagos
            {
                Totales = new PagosTotales { MontoTotalPagos = 3m },
                Pago = new[]
                {
                    new PagosPago { Monto = 3m, CertPago = new byte[] { 1, 2, 3 } }
                }
            };
            string xml = new Parser().serializarXML(pagos);
            Assert.Contains("<pago20:Totales MontoTotalPagos=\"3\" />", xml);
            // {1, 2, 3} encodes to "AQID", showing CertPago is base64-encoded from bytes.
            Assert.Contains("<pago20:Pago Monto=\"3\" CertPago=\"AQID\" />", xml);
        }

        [Fact]
        public void ValorVacioOmiteAtributoOpcional()
        {
            // Empty values for a flagged decimal, a flagged rate and a string all leave their
            // attributes out rather than writing 0 or "".
            string xml = new Parser().generarXMLPagos(Lineas(
                "[pagos]\n[totales]\ntotalretencionesiva;\nmontototalpagos;1\n[pago]\nmonto;1\ntipocambiop;\nnumoperacion;\n"));
            Assert.Contains("<pago20:Totales MontoTotalPagos=\"1\" />", xml);
            Assert.Contains("<pago20:Pago Monto=\"1\" />", xml);
        }

        [Fact]
        public void DocumentoVacioSeDescartaConSusImpuestos()
        {
            var pagos = new Parser().GenerarPagos(Lineas(
                "[pagos]\n[totales]\nmontototalpagos;1\n[pago]\nmonto;1\n[docrelacionado]\niddocumento;\nfolio;\n[trasladodr]\nbasedr;5\n"));
            // Every document field is empty, so the document is dropped together with its
            // trasladodr base of 5, and the array is null, not empty.
            Assert.Null(Assert.Single(pagos.Pago).DoctoRelacionado);
        }

        [Fact]
        public void NombresEnCualquierCasoYLineasPreviasIgnoradas()
        {
            // "basura" and "monto;99" sit before [PAGOS] and are skipped; headers and names match
            // in any letter case.
            var pagos = new Parser().GenerarPagos(Lineas(
                "basura\nmonto;99\n[PAGOS]\n[Totales]\nMontoTotalPagos;4\n[Pago]\nMONTO;4\nFormaDePagoP;03\n"));
            Assert.Equal(4m, pagos.Totales.MontoTotalPagos);
            var pago = Assert.Single(pagos.Pago);
            // 4, not 99, confirms the early monto line was ignored.
            Assert.Equal(4m, pago.Monto);
            Assert.Equal("03", pago.FormaDePagoP);
        }

        [Theory]
        [InlineData("[totales]\n[pago]\nmonto;1\n", "Totales")]
        [InlineData("[totales]\nmontototalpagos;1\n[pago]\nmonto;1\n[docrelacionado]\n", "DoctoRelacionado")]
        [InlineData("[totales]\nmontototalpagos;1\n[pago]\nmonto;1\n[docrelacionado]\nfolio;1\n[retenciondr]\n", "RetencionDR")]
        [InlineData("[totales]\nmontototalpagos;1\n[pago]\nmonto;1\n[docrelacionado]\nfolio;1\n[trasladodr]\n", "TrasladoDR")]
        [InlineData("[totales]\nmontototalpagos;1\n[pago]\nmonto;1\n[retencionp]\n", "RetencionP")]
        [InlineData("[totales]\nmontototalpagos;1\n[pago]\nmonto;1\n[trasladop]\n", "TrasladoP")]
        public void EncabezadoSinCamposDaError(string texto, string seccion)
        {
            // Each case is a section header with no field lines before the next header or the end,
            // and the error names that section.
            string xml = new Parser().generarXMLPagos(Lineas("[pagos]\n" + texto));
            Assert.Equal("Error: No contiene encabezado " + seccion, xml);
        }

        [Fact]
        public void NumeroIlegibleDaError()
        {
            // "uno" cannot be read as a decimal amount.
            string xml = new Parser().generarXMLPagos(Lineas(
                "[pagos]\n[totales]\nmontototalpagos;1\n[pago]\nmonto;1\n[docrelacionado]\nimppagado;uno\n"));
            Assert.StartsWith("Error: ", xml);
            // No '<' means the result is only the error message, with no XML built before the
            // failure.
            Assert.DoesNotContain("<", xml);
        }
    }
}
