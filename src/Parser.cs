/*
 * Turns a sectioned text file of payment data into the Pagos model and, on request, into XML that
 * binds the pago20 prefix to the SAT Pagos20 namespace. Each public call first runs
 * indexarDocumento, which rewrites every useful line into an "own|parent|content" record in the
 * shared pagos list. Section headers get three-digit ids and name;value entries get 000.
 * llenar_totales and llenar_pago then read that list from parent id 001, and llenar_pago walks
 * down through related documents and their tax sections by matching parent ids. An exception in
 * any step ends as null from GenerarPagos or as an "Error: " string from the XML methods.
 */
using Telmevik.ComplementoPagos.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Telmevik.ComplementoPagos
{
    /// <summary>
    /// Keeps its working data in the two fields between steps. indexarDocumento resets both at the
    /// start of every public call, so one instance can parse several files one after another.
    /// </summary>
    class Parser
    {
        /// <summary>
        /// Flat index built by indexarDocumento. Each record holds its own id at positions 0-2, its
        /// parent id at 4-6 and its content from position 8. For example, "002|001|[totales]" is a
        /// header and "000|002|montototalpagos;100.00" is an entry under it.
        /// </summary>
        List<string> pagos = new List<string>();
        /// <summary>
        /// Model being filled. indexarDocumento replaces it with a new object rather than clearing
        /// it, so an object already returned by GenerarPagos is not changed by later calls.
        /// </summary>
        Pagos Pagos = new Models.Pagos();
        /// <summary>
        /// Returns the filled model, or null if any step throws. Causes include a header with no
        /// entries, a number decimal.Parse rejects, or bad Base64. Only the first three characters
        /// of "001|000|[pagos]" matter: the fill steps use 001 as the parent id, and [pagos] gets
        /// that id when it is the first section header in the file.
        /// </summary>
        internal Pagos GenerarPagos(List<string> lineas)
        {
            try
            {
                // Both fill steps read only the index this builds, so it has to come first.
                indexarDocumento(lineas);
                // The two fill steps write different members of Pagos (Totales and Pago) and do
                // not read each other's results.
                llenar_totales("001|000|[pagos]");
                llenar_pago("001|000|[pagos]");
                
                return Pagos;
            }
            catch (Exception)
            {
                // The exception's message is dropped here. generarXMLPagos runs the same steps and
                // puts the message into its returned text.
                return null;
            }
        }
        /// <summary>
        /// Runs the same steps as GenerarPagos, then serializes. On failure it returns "Error: "
        /// plus the message instead of XML, so callers tell the two apart only by that prefix.
        /// </summary>
        internal string generarXMLPagos(List<string> lineas)
        {            
            string xml = null;
            try
            {
                indexarDocumento(lineas);
                llenar_totales("001|000|[pagos]");
                llenar_pago("001|000|[pagos]");
                               
                // serializarXML catches its own exceptions, so a serialization failure comes back
                // as an "Error: " string and does not reach the catch below.
                xml = serializarXML(Pagos);
            }
            catch (Exception ex)
            {
                xml = "Error: " + ex.Message;
            }
            return xml;
        }
        /// <summary>
        /// Serializes whichever Pagos it is given, not only the field, so it also works on an
        /// object returned by GenerarPagos.
        /// </summary>
        internal string serializarXML(Pagos pagos)
        {            
            string xml;
            try
            {
                // XmlSerializer takes the encoding named in the XML declaration from the writer's
                // Encoding property. A plain StringWriter reports UTF-16, so the writer type
                // chosen here decides what the declaration says.
                using (StringWriter utf8 = new Utf8StringWriter())
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Pagos));
                    // With an explicit namespace set, these are the prefixes declared on the root.
                    // Elements the model places in the Pagos20 namespace come out with the pago20
                    // prefix.
                    XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                    namespaces.Add("pago20", "http://www.sat.gob.mx/Pagos20");
                    namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                    serializer.Serialize(utf8, pagos, namespaces);
                    // Read inside the using block, while the writer still holds the full output.
                    xml = utf8.ToString();
                }
                              
            }
            catch (Exception ex)
            {
                xml = "Error: " + ex.Message;
            }
            return xml;
        }
        /// <summary>
        /// Only section headers get ids. item starts at 1, becomes the padded id of the next header
        /// and is bumped after it, so entry lines use no id. Trace: "[pagos]" gives
        /// "001|000|[pagos]"; "[totales]" gives "002|001|[totales]"; "MontoTotalPagos;100.00" gives
        /// "000|002|montototalpagos;100.00"; "[pago]" gives "003|001|[pago]"; "Monto;100.00" gives
        /// "000|003|monto;100.00"; "[docrelacionado]" gives "004|003|[docrelacionado]". Each entry
        /// is filed under the id of the last header before it.
        /// </summary>
        void indexarDocumento(List<string> lineas)
        {
            // Current section. It stays empty until the first header, so lines before any header
            // match no case below and are dropped.
            string lineaPadre = "";
            int item = 1;
            string itemPadre = "";
            // Last header id seen at each level. A new header reads its parent from the level
            // above and then becomes the parent of the entries that follow it.
            string padrePagos = "";
            string padrePago = "";
            string padreDR = "";
            string padreTraslado = "";
            // Ids restart at 001 on every call, so the index and the model of an earlier call on
            // this parser are dropped first.
            pagos.Clear();
            Pagos = new Models.Pagos();

            foreach (string linea in lineas)
            {
                // Padded to three characters so ids sit at the fixed positions the Substring
                // lookups expect: 1 becomes 001 and 12 becomes 012.
                itemPadre = item.ToString();
                if (itemPadre.Length == 1) itemPadre = "00" + itemPadre;
                else if (itemPadre.Length == 2) itemPadre = "0" + itemPadre;
                // Headers come back lowercased and trimmed. Entries come back with a lowercased
                // name and only their first value. Anything else comes back empty.
                string nuevaLinea = formatearLinea(linea);
                // formatearLinea has already trimmed headers, so an indented "[Pago]" still starts
                // a section. A line whose '[' is not at its start stays in the current section as
                // an entry.
                if (nuevaLinea.StartsWith("["))
                {
                    lineaPadre = nuevaLinea;
                }
                // Blank lines and lines with neither '[' nor ';' end up empty here, so they are
                // skipped and take no id.
                if (nuevaLinea != "")
                {
                    // The switch is on the current section, not on the line, so entries land under
                    // the header before them. A header that matches no case still sets lineaPadre,
                    // so it and every line up to the next known header stay out of the index.
                    switch (lineaPadre)
                    {
                        case "[pagos]":
                            // [pagos] is the root. Its header gets parent 000, and its id becomes
                            // the parent of [totales] and [pago]; that id is 001 when [pagos] is
                            // the first header.
                            if (nuevaLinea.Equals("[pagos]"))
                            {
                                item++;
                                padrePagos = itemPadre;
                                pagos.Add(padrePagos + "|" + "000" + "|" + nuevaLinea);
                            }
                            else pagos.Add("000|" + padrePagos + "|" + nuevaLinea);
                            break;
                        case "[totales]":
                            // [totales] and [pago] both hang under [pagos] and both set padrePago.
                            // Entries after either header are filed under that header's id.
                            if (nuevaLinea.Equals("[totales]"))
                            {
                                item++;
                                padrePago = itemPadre;
                                pagos.Add(padrePago + "|" + padrePagos + "|" + nuevaLinea);
                            }
                            else pagos.Add("000|" + padrePago + "|" + nuevaLinea);
                            break;
                        case "[pago]":
                            if (nuevaLinea.Equals("[pago]"))
                            {
                                item++;
                                padrePago = itemPadre;
                                pagos.Add(padrePago + "|" + padrePagos + "|" + nuevaLinea);
                            }
                            else pagos.Add("000|" + padrePago + "|" + nuevaLinea);
                            break;
                        case "[docrelacionado]":
                            // A related document hangs under the last [pago] id. Its own id
                            // becomes padreDR, the parent of the document-level tax sections that
                            // follow.
                            if (nuevaLinea.Equals("[docrelacionado]"))
                            {
                                item++;
                                padreDR = itemPadre;
                                pagos.Add(padreDR + "|" + padrePago + "|" + nuevaLinea);
                            }
                            else pagos.Add("000|" + padreDR + "|" + nuevaLinea);
                            break;
                        case "[retenciondr]":
                            // [retenciondr] and [trasladodr] both hang under the last padreDR and
                            // put their own id in padreTraslado for the entries that follow.
                            if (nuevaLinea.Equals("[retenciondr]"))
                            {
                                item++;
                                padreTraslado = itemPadre;
                                pagos.Add(padreTraslado + "|" + padreDR + "|" + nuevaLinea);
                            }
                            else pagos.Add("000|" + padreTraslado + "|" + nuevaLinea);
                            break;
                        case "[trasladodr]":
                            if (nuevaLinea.Equals("[trasladodr]"))
                            {
                                item++;
                                padreTraslado = itemPadre;
                                pagos.Add(padreTraslado + "|" + padreDR + "|" + nuevaLinea);
                            }
                            else pagos.Add("000|" + padreTraslado + "|" + nuevaLinea);
                            break;
                        case "[retencionp]":
                            // Payment-level tax sections hang under the last [pago] id and store
                            // their own id for the entries that follow.
                            if (nuevaLinea.Equals("[retencionp]"))
                            {
                                item++;
                                padreDR = itemPadre;
                                pagos.Add(padreDR + "|" + padrePago + "|" + nuevaLinea);
                            }
                            else pagos.Add("000|" + padreDR + "|" + nuevaLinea);
                            break;
                        case "[trasladop]":
                            if (nuevaLinea.Equals("[trasladop]"))
                            {
                                item++;
                                padreDR = itemPadre;
                                pagos.Add(padreDR + "|" + padrePago + "|" + nuevaLinea);
                            }
                            else pagos.Add("000|" + padreDR + "|" + nuevaLinea);
                            break;
                    }
                }
            }            
        }
        /// <summary>
        /// Builds one PagosTotales from every [totales] header whose parent is the first three
        /// characters of lineaPadre. With several such headers, all their entries write into the
        /// same object and later values win. With none, an empty PagosTotales is still assigned
        /// below.
        /// </summary>
        void llenar_totales(string lineaPadre)
        {            
            var totales = new PagosTotales();
            // Matches header records only: content exactly "[totales]", own id not 000, and parent
            // equal to the given id. Entry records fail the second test because their own id is
            // 000.
            var hijos = pagos.Where(x => x.Substring(8, x.Length - 8) == "[totales]" && x.Substring(0, 3) != "000" && x.Substring(4, 3) == lineaPadre.Substring(0, 3)).ToList();
            foreach (string itemPadre in hijos)
	        {
                // Entries of this header are the records with own id 000 and this header's id as
                // parent, kept in file order. A name repeated under one header overwrites its
                // earlier value.
                var hijosTotales = pagos.Where(x => x.Substring(0, 3) == "000" && x.Substring(4, 3) == itemPadre.Substring(0, 3)).ToList();
                // A [totales] header followed straight by another header has no entries. The
                // exception ends the whole run and reaches the caller's catch.
                if(hijosTotales.Count == 0)
			    {
			        throw new Exception("No contiene encabezado Totales");
			    }
                foreach (var item in hijosTotales)
	            {
		            var itemActual = item.Substring(8, item.Length - 8); // limpiar posiciones adicionales
                    // obtenerNombre gives the lowercased name. Names not listed fall through the
                    // switch and are ignored.
                    switch (obtenerNombre(itemActual))
                    {
                        case "totalretencionesiva":
                            // An empty value, as in "TotalRetencionesIVA;", leaves both the amount
                            // and its Specified flag unset, so XmlSerializer leaves that optional
                            // member out.
                            if(!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                totales.TotalRetencionesIVASpecified = true;                            
                                totales.TotalRetencionesIVA = ObtenerDecimal(obtenerValor(itemActual));
                            }                            
                            break;
                        case "totalretencionesisr":
                            if(!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                totales.TotalRetencionesISRSpecified = true;
                                totales.TotalRetencionesISR = ObtenerDecimal(obtenerValor(itemActual)); 
                            }                            
                            break;
                        case "totalretencionesieps":
                            if(!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                totales.TotalRetencionesIEPSSpecified = true;                            
                                totales.TotalRetencionesIEPS = ObtenerDecimal(obtenerValor(itemActual));
                            }                            
                            break;
                        case "totaltrasladosbaseiva16":
                            if(!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                totales.TotalTrasladosBaseIVA16Specified = true;                            
                                totales.TotalTrasladosBaseIVA16 = ObtenerDecimal(obtenerValor(itemActual));
                            }                            
                            break;
                        case "totaltrasladosimpuestoiva16":
                            if(!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                totales.TotalTrasladosImpuestoIVA16Specified = true;                            
                                totales.TotalTrasladosImpuestoIVA16 = ObtenerDecimal(obtenerValor(itemActual));
                            }                            
                            break;
                        case "totaltrasladosbaseiva8":
                            if(!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                totales.TotalTrasladosBaseIVA8Specified = true;                            
                                totales.TotalTrasladosBaseIVA8 = ObtenerDecimal(obtenerValor(itemActual));
                            }                            
                            break;
                        case "totaltrasladosimpuestoiva8":
                            if(!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                totales.TotalTrasladosImpuestoIVA8Specified = true;                           
                                totales.TotalTrasladosImpuestoIVA8 = ObtenerDecimal(obtenerValor(itemActual));
                            }                            
                            break;
                        case "totaltrasladosbaseiva0":
                            if(!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                totales.TotalTrasladosBaseIVA0Specified = true;                            
                                totales.TotalTrasladosBaseIVA0 = ObtenerDecimal(obtenerValor(itemActual));
                            }                            
                            break;
                        case "totaltrasladosimpuestoiva0":
                            if(!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                totales.TotalTrasladosImpuestoIVA0Specified = true;                            
                                totales.TotalTrasladosImpuestoIVA0 = ObtenerDecimal(obtenerValor(itemActual));
                            }                            
                            break;
                        case "totaltrasladosbaseivaexento":
                            if(!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                totales.TotalTrasladosBaseIVAExentoSpecified = true;                            
                                totales.TotalTrasladosBaseIVAExento = ObtenerDecimal(obtenerValor(itemActual));
                            }                            
                            break;
                        case "montototalpagos":
                            if(!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                // MontoTotalPagos has no Specified flag here, so when its line is
                                // missing or empty it keeps 0.
                                totales.MontoTotalPagos = ObtenerDecimal(obtenerValor(itemActual));
                            }                            
                            break;
                    }
	            }
	        }
            Pagos.Totales = totales;
        }
        /// <summary>
        /// Creates one PagosPago per [pago] header under the given parent, in file order. Each
        /// payment's related documents and payment-level taxes come from headers whose parent is
        /// that payment's id. Pagos.Pago is assigned only when at least one payment is found;
        /// otherwise it is left as the fresh model had it.
        /// </summary>
        void llenar_pago(string lineaPadre)
        {
            var pago = new PagosPago();
            var _pago = new List<Models.PagosPago>();
            // Same header match as in llenar_totales, here for "[pago]" records under [pagos].
            var hijos = pagos.Where(x => x.Substring(8, x.Length - 8) == "[pago]" && x.Substring(0, 3) != "000" && x.Substring(4, 3) == lineaPadre.Substring(0, 3)).ToList();
            foreach (string itemPadre in hijos)
            {
                var hijosPago = pagos.Where(x => x.Substring(0, 3) == "000" && x.Substring(4, 3) == itemPadre.Substring(0, 3)).ToList();
                // A [pago] header with no name;value lines of its own throws, even if child
                // sections follow it.
                if (hijosPago.Count == 0)
                {
                    throw new Exception("No contiene encabezado Pagos");
                }
                foreach (var item in hijosPago)
                {
                    var itemActual = item.Substring(8, item.Length - 8);
                    switch (obtenerNombre(itemActual))
                    {
                        case "fechapago":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                // Text fields such as the date and currency are copied as written,
                                // without parsing or checks.
                                pago.FechaPago = obtenerValor(itemActual);
                            }
                            break;
                        case "formadepagop":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                pago.FormaDePagoP = obtenerValor(itemActual);
                            }
                            break;
                        case "monedap":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                pago.MonedaP = obtenerValor(itemActual);
                            }
                            break;
                        case "tipocambiop":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                // Only members with a Specified flag get one set. Monto and the
                                // text fields are assigned directly.
                                pago.TipoCambioPSpecified = true;
                                pago.TipoCambioP = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "monto":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                pago.Monto = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "numoperacion":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                pago.NumOperacion = obtenerValor(itemActual);
                            }
                            break;
                        case "rfcemisorctaord":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                pago.RfcEmisorCtaOrd = obtenerValor(itemActual);
                            }
                            break;
                        case "nombancoordext":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                pago.NomBancoOrdExt = obtenerValor(itemActual);
                            }
                            break;
                        case "ctaordenante":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                pago.CtaOrdenante = obtenerValor(itemActual);
                            }
                            break;
                        case "rfcemisorctaben":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                pago.RfcEmisorCtaBen = obtenerValor(itemActual);
                            }
                            break;
                        case "ctabeneficiario":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                pago.CtaBeneficiario = obtenerValor(itemActual);
                            }
                            break;
                        case "tipocadpago":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                pago.TipoCadPagoSpecified = true;
                                pago.TipoCadPago = obtenerValor(itemActual);
                            }
                            break;
                        case "certpago":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                // The text is the certificate in Base64, so it is decoded here and
                                // the serializer writes it back unchanged.
                                pago.CertPago = Convert.FromBase64String(obtenerValor(itemActual));
                            }
                            break;
                        case "cadpago":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                pago.CadPago = obtenerValor(itemActual);
                            }
                            break;
                        case "sellopago":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                // As with CertPago, text that is not valid Base64 makes
                                // Convert.FromBase64String throw a FormatException, which ends the
                                // whole run.
                                pago.SelloPago = Convert.FromBase64String(obtenerValor(itemActual));
                            }
                            break;
                    }
                    
                }
                // itemPadre is the whole header record, but the helpers use only its first three
                // characters, the payment's id.
                pago.DoctoRelacionado = llenar_doctorelacionado(itemPadre);
                var impuestos = new PagosPagoImpuestosP();
                impuestos.RetencionesP = llenar_retencionp(itemPadre);
                impuestos.TrasladosP = llenar_trasladop(itemPadre);
                // The helpers return null rather than an empty array, so a payment with no kept
                // tax entries gets no ImpuestosP at all.
                if(impuestos.RetencionesP != null || impuestos.TrasladosP!=null)
                {
                    pago.ImpuestosP = impuestos;
                }
                _pago.Add(pago);
                // A new object for the next header, so two payments never share an instance.
                pago = new PagosPago();
            }
            if(_pago.Count()>0) Pagos.Pago = _pago.ToArray();        
        }
        /// <summary>
        /// Returns the related documents under one payment id, or null when none are kept, so the
        /// caller leaves DoctoRelacionado unset. A document is kept only if at least one field is
        /// non-empty or non-zero. Only then are its [retenciondr] and [trasladodr] sections read.
        /// </summary>
        Models.PagosPagoDoctoRelacionado[] llenar_doctorelacionado(string lineaPadre)
        {
            var doctorelacionado = new PagosPagoDoctoRelacionado();
            var _doctorelacionado = new List<Models.PagosPagoDoctoRelacionado>();
            var hijos = pagos.Where(x => x.Substring(8, x.Length - 8) == "[docrelacionado]" && x.Substring(0, 3) != "000" && x.Substring(4, 3) == lineaPadre.Substring(0, 3)).ToList();
            foreach (string itemPadre in hijos)
            {
                // Entries whose parent is this document header's id, in file order.
                var hijosDocRelacionado = pagos.Where(x => x.Substring(0, 3) == "000" && x.Substring(4, 3) == itemPadre.Substring(0, 3)).ToList();
                if (hijosDocRelacionado.Count == 0)
                {
                    // Thrown for a [docrelacionado] header followed directly by another header.
                    throw new Exception("No contiene encabezado DoctoRelacionado");
                }
                foreach (var item in hijosDocRelacionado)
                {
                    var itemActual = item.Substring(8, item.Length - 8);
                    switch (obtenerNombre(itemActual))
                    {
                        case "iddocumento":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                doctorelacionado.IdDocumento = obtenerValor(itemActual);
                            }
                            break;
                        case "serie":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                doctorelacionado.Serie = obtenerValor(itemActual);
                            }
                            break;
                        case "folio":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                doctorelacionado.Folio = obtenerValor(itemActual);
                            }
                            break;
                        case "monedadr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                doctorelacionado.MonedaDR = obtenerValor(itemActual);
                            }
                            break;
                        case "equivalenciadr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                doctorelacionado.EquivalenciaDRSpecified = true;
                                // Set from any non-empty value, so "EquivalenciaDR;1" gives 1 with
                                // its flag on.
                                doctorelacionado.EquivalenciaDR = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "numparcialidad":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                doctorelacionado.NumParcialidad = obtenerValor(itemActual);
                            }
                            break;
                        case "impsaldoant":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                doctorelacionado.ImpSaldoAnt = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "imppagado":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                doctorelacionado.ImpPagado = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "impsaldoinsoluto":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                doctorelacionado.ImpSaldoInsoluto = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "objetoimpdr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                doctorelacionado.ObjetoImpDR = obtenerValor(itemActual);
                            }
                            break;
                    }
                }
                // A document whose entries are all empty or parse to zero counts as absent. Its
                // tax sections are then not read, so an entry-less [retenciondr] under it does not
                // throw.
                if (!string.IsNullOrEmpty(doctorelacionado.IdDocumento)||!string.IsNullOrEmpty(doctorelacionado.Serie)||
                    !string.IsNullOrEmpty(doctorelacionado.Folio)||!string.IsNullOrEmpty(doctorelacionado.MonedaDR)||
                    doctorelacionado.EquivalenciaDR != decimal.Zero||!string.IsNullOrEmpty(doctorelacionado.NumParcialidad)||
                    doctorelacionado.ImpSaldoAnt != decimal.Zero||doctorelacionado.ImpPagado != decimal.Zero||
                    doctorelacionado.ImpSaldoInsoluto != decimal.Zero||!string.IsNullOrEmpty(doctorelacionado.ObjetoImpDR))
                {
                    var impuestosdr = new PagosPagoDoctoRelacionadoImpuestosDR();
                    impuestosdr.RetencionesDR = llenar_retenciondr(itemPadre);
                    impuestosdr.TrasladosDR = llenar_trasladodr(itemPadre);
                    if(impuestosdr.RetencionesDR!=null || impuestosdr.TrasladosDR!=null)
                    {
                        doctorelacionado.ImpuestosDR = impuestosdr;
                    }                    
                    _doctorelacionado.Add(doctorelacionado);
                    doctorelacionado = new PagosPagoDoctoRelacionado();
                }
            }
            // Null rather than an empty array, so the caller can test for presence with a null
            // check.
            return _doctorelacionado.Count() > 0 ? _doctorelacionado.ToArray() : null;
        }
        /// <summary>
        /// Collects the [retenciondr] entries under one related-document id. Each header starts
        /// from a new object. A header whose five members are all empty or zero is dropped, and the
        /// result is null when none are kept.
        /// </summary>
        PagosPagoDoctoRelacionadoImpuestosDRRetencionDR[] llenar_retenciondr(string lineaPadre)
        {
            var retenciondr = new PagosPagoDoctoRelacionadoImpuestosDRRetencionDR();
            var _retenciondr = new List<Models.PagosPagoDoctoRelacionadoImpuestosDRRetencionDR>();
            // Match on the [retenciondr] header records under the given document id.
            var hijos = pagos.Where(x => x.Substring(8, x.Length - 8) == "[retenciondr]" && x.Substring(0, 3) != "000" && x.Substring(4, 3) == lineaPadre.Substring(0, 3)).ToList();
            foreach (string itemPadre in hijos)
            {
                var hijosRetencionDR = pagos.Where(x => x.Substring(0, 3) == "000" && x.Substring(4, 3) == itemPadre.Substring(0, 3)).ToList();
                if (hijosRetencionDR.Count == 0)
                {
                    // Thrown for a [retenciondr] header followed directly by another header, even
                    // though a header with only empty values would be dropped without error.
                    throw new Exception("No contiene encabezado RetencionDR");
                }
                foreach (var item in hijosRetencionDR)
                {
                    var itemActual = item.Substring(8, item.Length - 8);
                    switch (obtenerNombre(itemActual))
                    {
                        case "basedr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                retenciondr.BaseDR = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "impuestodr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                retenciondr.ImpuestoDR = obtenerValor(itemActual);
                            }
                            break;
                        case "tipofactordr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                retenciondr.TipoFactorDR = obtenerValor(itemActual);
                            }
                            break;
                        case "tasaocuotadr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                // Here the rate and amount are assigned without any Specified
                                // flag, unlike the same names in llenar_trasladodr.
                                retenciondr.TasaOCuotaDR = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "importedr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                retenciondr.ImporteDR = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                    }
                }
                // Example: "BaseDR;0" and "ImporteDR;0.00" both parse to zero, so a header with
                // just those is dropped. A non-empty ImpuestoDR alone is enough to keep it.
                if (retenciondr.BaseDR != decimal.Zero || !string.IsNullOrEmpty(retenciondr.ImpuestoDR)||
                    !string.IsNullOrEmpty(retenciondr.TipoFactorDR) || retenciondr.TasaOCuotaDR != decimal.Zero ||
                    retenciondr.ImporteDR != decimal.Zero)
                {
                    _retenciondr.Add(retenciondr);
                }
                // Reset after every header, whether or not it was kept.
                retenciondr = new PagosPagoDoctoRelacionadoImpuestosDRRetencionDR();
            }
            return _retenciondr.Count() > 0 ? _retenciondr.ToArray() : null;
        }
        /// <summary>
        /// Same flow as llenar_retenciondr for [trasladodr] headers under one related-document id.
        /// It differs in that the rate and amount also switch on their Specified flags.
        /// </summary>
        PagosPagoDoctoRelacionadoImpuestosDRTrasladoDR[] llenar_trasladodr(string lineaPadre)
        {
            var trasladoDR = new PagosPagoDoctoRelacionadoImpuestosDRTrasladoDR();
            var _trasladoDR = new List<Models.PagosPagoDoctoRelacionadoImpuestosDRTrasladoDR>();
            // Match on the [trasladodr] header records under the given document id.
            var hijos = pagos.Where(x => x.Substring(8, x.Length - 8) == "[trasladodr]" && x.Substring(0, 3) != "000" && x.Substring(4, 3) == lineaPadre.Substring(0, 3)).ToList();
            foreach (string itemPadre in hijos)
            {
                var hijosTrasladoDR = pagos.Where(x => x.Substring(0, 3) == "000" && x.Substring(4, 3) == itemPadre.Substring(0, 3)).ToList();
                if (hijosTrasladoDR.Count == 0)
                {
                    throw new Exception("No contiene encabezado TrasladoDR");
                }
                foreach (var item in hijosTrasladoDR)
                {
                    var itemActual = item.Substring(8, item.Length - 8);
                    switch (obtenerNombre(itemActual))
                    {
                        case "basedr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                trasladoDR.BaseDR = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "impuestodr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                trasladoDR.ImpuestoDR = obtenerValor(itemActual);
                            }
                            break;
                        case "tipofactordr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                trasladoDR.TipoFactorDR = obtenerValor(itemActual);
                            }
                            break;
                        case "tasaocuotadr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                trasladoDR.TasaOCuotaDRSpecified = true;
                                trasladoDR.TasaOCuotaDR = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "importedr":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                // The flag is set for any non-empty value, including one that
                                // parses to 0. The keep test below uses the parsed value, so a
                                // header with only zeros is still dropped.
                                trasladoDR.ImporteDRSpecified = true;
                                trasladoDR.ImporteDR = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                    }
                }
                if (trasladoDR.BaseDR != decimal.Zero || !string.IsNullOrEmpty(trasladoDR.ImpuestoDR) ||
                    !string.IsNullOrEmpty(trasladoDR.TipoFactorDR) || trasladoDR.TasaOCuotaDR != decimal.Zero ||
                    trasladoDR.ImporteDR != decimal.Zero)
                {
                    _trasladoDR.Add(trasladoDR);
                }
                trasladoDR = new PagosPagoDoctoRelacionadoImpuestosDRTrasladoDR();
            }
            // Null when nothing was kept, which the caller reads as no traslados.
            return _trasladoDR.Count() > 0 ? _trasladoDR.ToArray() : null;
        }
        /// <summary>
        /// Reads [retencionp] headers under one payment id. Only ImpuestoP and ImporteP are
        /// recognised, and a header is kept if either is set. The result is null when none are
        /// kept.
        /// </summary>
        PagosPagoImpuestosPRetencionP[] llenar_retencionp(string lineaPadre)
        {
            var retencionp = new PagosPagoImpuestosPRetencionP();
            var _retencionp = new List<PagosPagoImpuestosPRetencionP>();
            // Header match as in the other helpers, here for "[retencionp]" under the payment id.
            var hijos = pagos.Where(x => x.Substring(8, x.Length - 8) == "[retencionp]" && x.Substring(0, 3) != "000" && x.Substring(4, 3) == lineaPadre.Substring(0, 3)).ToList();
            foreach (string itemPadre in hijos)
            {
                var hijosRetencionP = pagos.Where(x => x.Substring(0, 3) == "000" && x.Substring(4, 3) == itemPadre.Substring(0, 3)).ToList();
                if (hijosRetencionP.Count == 0)
                {
                    // Thrown for a [retencionp] header followed directly by another header.
                    throw new Exception("No contiene encabezado RetencionP");
                }
                foreach (var item in hijosRetencionP)
                {
                    var itemActual = item.Substring(8, item.Length - 8);
                    switch (obtenerNombre(itemActual))
                    {
                        case "impuestop":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                retencionp.ImpuestoP = obtenerValor(itemActual);
                            }
                            break;
                        case "importep":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                retencionp.ImporteP = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                    }
                }
                if (!string.IsNullOrEmpty(retencionp.ImpuestoP)||
                    retencionp.ImporteP != decimal.Zero)
                {
                    _retencionp.Add(retencionp);
                }
                retencionp = new PagosPagoImpuestosPRetencionP();
            }
            // Null lets llenar_pago treat the absence of kept entries the same as no section.
            return _retencionp.Count() > 0 ? _retencionp.ToArray() : null;
        }
        /// <summary>
        /// Same pattern for [trasladop] headers under one payment id. TasaOCuotaP and ImporteP also
        /// switch on their Specified flags when given a non-empty value.
        /// </summary>
        PagosPagoImpuestosPTrasladoP[] llenar_trasladop(string lineaPadre)
        {
            var trasladop = new PagosPagoImpuestosPTrasladoP();
            var _trasladop = new List<PagosPagoImpuestosPTrasladoP>();
            // Header match for "[trasladop]" under the payment id.
            var hijos = pagos.Where(x => x.Substring(8, x.Length - 8) == "[trasladop]" && x.Substring(0, 3) != "000" && x.Substring(4, 3) == lineaPadre.Substring(0, 3)).ToList();
            foreach (string itemPadre in hijos)
            {
                var hijosTrasladoP = pagos.Where(x => x.Substring(0, 3) == "000" && x.Substring(4, 3) == itemPadre.Substring(0, 3)).ToList();
                if (hijosTrasladoP.Count == 0)
                {
                    throw new Exception("No contiene encabezado TrasladoP");
                }
                foreach (var item in hijosTrasladoP)
                {
                    var itemActual = item.Substring(8, item.Length - 8);
                    switch (obtenerNombre(itemActual))
                    {
                        case "basep":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                trasladop.BaseP = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "impuestop":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                trasladop.ImpuestoP = obtenerValor(itemActual);
                            }
                            break;
                        case "tipofactorp":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                trasladop.TipoFactorP = obtenerValor(itemActual);
                            }
                            break;
                        case "tasaocuotap":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                trasladop.TasaOCuotaPSpecified = true;
                                trasladop.TasaOCuotaP = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                        case "importep":
                            if (!string.IsNullOrEmpty(obtenerValor(itemActual)))
                            {
                                trasladop.ImportePSpecified = true;
                                trasladop.ImporteP = ObtenerDecimal(obtenerValor(itemActual));
                            }
                            break;
                    }
                }
                // Kept if any of the five members is non-empty or non-zero; for example, a header
                // with only "TipoFactorP;" and "BaseP;0" is dropped.
                if (trasladop.BaseP != decimal.Zero || !string.IsNullOrEmpty(trasladop.ImpuestoP) ||
                    !string.IsNullOrEmpty(trasladop.TipoFactorP) || trasladop.TasaOCuotaP != decimal.Zero ||
                    trasladop.ImporteP != decimal.Zero)
                {
                    _trasladop.Add(trasladop);
                }
                trasladop = new PagosPagoImpuestosPTrasladoP();
            }
            return _trasladop.Count() > 0 ? _trasladop.ToArray() : null;
        }
        /// <summary>
        /// Returns the text after the first ';', up to any next one, or null when there is no ';'
        /// or nothing follows it. "Monto;100.00" gives "100.00" and "Monto;" gives null. Every fill
        /// step treats null and empty alike, so an empty value behaves like a missing line.
        /// </summary>
        string obtenerValor(string item)
        {
            try
            {
                if (item.Contains(";"))
                {
                    var _item = item.Split(';')[1];
                    if (string.IsNullOrEmpty(_item))
                    {
                        return null;
                    }
                    return _item;
                }
                return null;
            }
            catch (Exception)
            {

                // Any failure reads as no value, so the field is left unset rather than stopping
                // the run.
                return null;
            }
        }
         /// <summary>
         /// Returns the part before the first ';', lowercased to match the lowercase case labels in
         /// the switches, so "MontoTotalPagos;1" gives "montototalpagos". Without a ';' it returns
         /// null, which matches no case.
         /// </summary>
         string obtenerNombre(string item)
        {
            try
            {
                if (item.Contains(";"))
                {
                    return item.Split(';')[0].ToLower();
                }
                return null;
            }
            catch (Exception)
            {

                return null;
            }
        }
        /// <summary>
        /// Empty input gives 0. Otherwise decimal.Parse uses the invariant culture, so the decimal
        /// separator in the file is the dot on any machine.
        /// </summary>
        decimal ObtenerDecimal(string item)
        {
            if (!string.IsNullOrEmpty(item))
            {
                // Text decimal.Parse cannot read throws a FormatException, which the public entry
                // points turn into null or an "Error: " string.
                return decimal.Parse(item, CultureInfo.InvariantCulture);
            }
            return decimal.Zero;
        }
        /// <summary>
        /// Parses exactly like ObtenerDecimal and also returns a decimal, so "3" gives 3 and "3.5"
        /// gives 3.5 with nothing rounded or rejected.
        /// </summary>
        decimal ObtenerInt(string item)
        {
            if (!string.IsNullOrEmpty(item))
            {
                return decimal.Parse(item, CultureInfo.InvariantCulture);
            }
            return decimal.Zero;
        }
        /// <summary>
        /// Empty gives null. Otherwise DateTime.Parse uses the current culture, unlike the number
        /// helpers, so which date formats are accepted depends on the machine's settings.
        /// </summary>
        DateTime? ObtenerFecha(string item)
        {
            if (!string.IsNullOrEmpty(item))
            {
                return DateTime.Parse(item);
            }
            return null;
        }
        /// <summary>
        /// Normalizes one raw line for indexarDocumento. "  [Pago] " becomes "[pago]", and
        /// "FechaPago;X;extra" becomes "fechapago;X". Entries are not trimmed, so "Monto ;1" gives
        /// the name "monto ", which no switch matches.
        /// </summary>
        string formatearLinea(string item)
        {
            // Tested before ';', so any line containing '[', even inside a value, is lowercased
            // whole, value included. Only a leading '[' then makes it a header.
            if (item.Contains("["))
            {
                return item.ToLower().Trim();
            }
            else if (item.Contains(";"))
            {
                // Only the first two fields are kept: a third one is dropped, and "Name;" keeps an
                // empty value that obtenerValor later turns into null.
                return item.Split(';')[0].ToLower() + ";" + item.Split(';')[1];
            }
            else
            {
                // Lines with neither character, blank ones included, become empty and
                // indexarDocumento skips them.
                return "";
            }
        }
    }
}
