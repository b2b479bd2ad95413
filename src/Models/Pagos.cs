/*
 * Describes the pago20:Pagos payment complement as a tree of classes for XmlSerializer. Pagos
 * holds one Totales and a run of Pago elements. Each Pago holds its related documents and then its
 * payment-level taxes, and each document holds its own retention and transfer taxes. Child
 * elements are written in the order their properties are declared. Decimal attributes paired with
 * an XmlIgnore Specified flag are written only when the flag is true. Decimals without a flag are
 * always written, even as 0. Null strings, arrays and child objects produce nothing.
 */
using System.Xml.Serialization;

namespace Telmevik.ComplementoPagos.Models
{
    /// <summary>
    /// Root of the payment complement (pago20:Pagos). Holds only the members that Parser fills;
    /// every element is in the Pagos20 namespace and every scalar is an attribute.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    [XmlRoot(Namespace = "http://www.sat.gob.mx/Pagos20", IsNullable = false)]
    public class Pagos
    {
        /// <summary>
        /// Declared before Pago, so Totales is serialized ahead of every Pago element; a null
        /// Totales writes no element.
        /// </summary>
        public PagosTotales Totales { get; set; }
        // One Pago element per payment, with no wrapper element.
        [XmlElement("Pago")]
        public PagosPago[] Pago { get; set; }
    }

    /// <summary>
    /// Each XxxSpecified flag tells the serializer to write Xxx. The flag itself is not written.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosTotales
    {
        /// <summary>
        /// A decimal cannot be null and defaults to 0, so the paired flag is the only way to tell
        /// an absent total from a real zero; left false, nothing is written.
        /// </summary>
        [XmlAttribute]
        public decimal TotalRetencionesIVA { get; set; }
        [XmlIgnore]
        public bool TotalRetencionesIVASpecified { get; set; }
        [XmlAttribute]
        public decimal TotalRetencionesISR { get; set; }
        [XmlIgnore]
        public bool TotalRetencionesISRSpecified { get; set; }
        [XmlAttribute]
        public decimal TotalRetencionesIEPS { get; set; }
        [XmlIgnore]
        public bool TotalRetencionesIEPSSpecified { get; set; }
        [XmlAttribute]
        public decimal TotalTrasladosBaseIVA16 { get; set; }
        [XmlIgnore]
        public bool TotalTrasladosBaseIVA16Specified { get; set; }
        [XmlAttribute]
        public decimal TotalTrasladosImpuestoIVA16 { get; set; }
        [XmlIgnore]
        public bool TotalTrasladosImpuestoIVA16Specified { get; set; }
        [XmlAttribute]
        public decimal TotalTrasladosBaseIVA8 { get; set; }
        [XmlIgnore]
        public bool TotalTrasladosBaseIVA8Specified { get; set; }
        [XmlAttribute]
        public decimal TotalTrasladosImpuestoIVA8 { get; set; }
        [XmlIgnore]
        public bool TotalTrasladosImpuestoIVA8Specified { get; set; }
        [XmlAttribute]
        public decimal TotalTrasladosBaseIVA0 { get; set; }
        [XmlIgnore]
        public bool TotalTrasladosBaseIVA0Specified { get; set; }
        [XmlAttribute]
        public decimal TotalTrasladosImpuestoIVA0 { get; set; }
        [XmlIgnore]
        public bool TotalTrasladosImpuestoIVA0Specified { get; set; }
        [XmlAttribute]
        public decimal TotalTrasladosBaseIVAExento { get; set; }
        [XmlIgnore]
        public bool TotalTrasladosBaseIVAExentoSpecified { get; set; }
        /// <summary>
        /// Has no Specified flag, so MontoTotalPagos is written on every Totales element, as "0"
        /// when never set.
        /// </summary>
        [XmlAttribute]
        public decimal MontoTotalPagos { get; set; }
    }

    /// <summary>
    /// One payment. Its DoctoRelacionado elements come before ImpuestosP in the output because of
    /// declaration order; swapping the two properties changes the XML order.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPago
    {
        // One DoctoRelacionado element per document, with no wrapper element.
        [XmlElement("DoctoRelacionado")]
        public PagosPagoDoctoRelacionado[] DoctoRelacionado { get; set; }
        /// <summary>
        /// Null when the payment has no payment-level taxes, and then no ImpuestosP element is
        /// written.
        /// </summary>
        public PagosPagoImpuestosP ImpuestosP { get; set; }
        [XmlAttribute]
        public string FechaPago { get; set; }
        [XmlAttribute]
        public string FormaDePagoP { get; set; }
        [XmlAttribute]
        public string MonedaP { get; set; }
        /// <summary>
        /// Written only when TipoCambioPSpecified is true; an unset exchange rate otherwise
        /// vanishes instead of showing as 0.
        /// </summary>
        [XmlAttribute]
        public decimal TipoCambioP { get; set; }
        [XmlIgnore]
        public bool TipoCambioPSpecified { get; set; }
        /// <summary>
        /// No flag: Monto always appears, which is why a payment with only Monto set renders as
        /// &lt;pago20:Pago Monto="..." /&gt;.
        /// </summary>
        [XmlAttribute]
        public decimal Monto { get; set; }
        [XmlAttribute]
        public string NumOperacion { get; set; }
        [XmlAttribute]
        public string RfcEmisorCtaOrd { get; set; }
        [XmlAttribute]
        public string NomBancoOrdExt { get; set; }
        [XmlAttribute]
        public string CtaOrdenante { get; set; }
        [XmlAttribute]
        public string RfcEmisorCtaBen { get; set; }
        [XmlAttribute]
        public string CtaBeneficiario { get; set; }
        [XmlAttribute]
        public string TipoCadPago { get; set; }
        [XmlIgnore]
        public bool TipoCadPagoSpecified { get; set; }
        /// <summary>
        /// Raw bytes written as base64 text, for example {1, 2, 3} becomes "AQID"; null omits the
        /// attribute.
        /// </summary>
        [XmlAttribute(DataType = "base64Binary")]
        public byte[] CertPago { get; set; }
        [XmlAttribute]
        public string CadPago { get; set; }
        [XmlAttribute(DataType = "base64Binary")]
        public byte[] SelloPago { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoDoctoRelacionado
    {
        /// <summary>
        /// Null leaves out the whole ImpuestosDR element for this document.
        /// </summary>
        public PagosPagoDoctoRelacionadoImpuestosDR ImpuestosDR { get; set; }
        [XmlAttribute]
        public string IdDocumento { get; set; }
        [XmlAttribute]
        public string Serie { get; set; }
        [XmlAttribute]
        public string Folio { get; set; }
        [XmlAttribute]
        public string MonedaDR { get; set; }
        /// <summary>
        /// Written only when EquivalenciaDRSpecified is true.
        /// </summary>
        [XmlAttribute]
        public decimal EquivalenciaDR { get; set; }
        [XmlIgnore]
        public bool EquivalenciaDRSpecified { get; set; }
        [XmlAttribute]
        public string NumParcialidad { get; set; }
        [XmlAttribute]
        public decimal ImpSaldoAnt { get; set; }
        [XmlAttribute]
        public decimal ImpPagado { get; set; }
        [XmlAttribute]
        public decimal ImpSaldoInsoluto { get; set; }
        [XmlAttribute]
        public string ObjetoImpDR { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoDoctoRelacionadoImpuestosDR
    {
        /// <summary>
        /// XmlArrayItem makes the property a wrapper element named RetencionesDR with one
        /// RetencionDR child per item; a null array omits the wrapper entirely.
        /// </summary>
        [XmlArrayItem("RetencionDR", IsNullable = false)]
        public PagosPagoDoctoRelacionadoImpuestosDRRetencionDR[] RetencionesDR { get; set; }
        [XmlArrayItem("TrasladoDR", IsNullable = false)]
        public PagosPagoDoctoRelacionadoImpuestosDRTrasladoDR[] TrasladosDR { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoDoctoRelacionadoImpuestosDRRetencionDR
    {
        /// <summary>
        /// None of these decimals has a flag, so all three are always written. A retention given
        /// only ImporteDR = 10 renders as BaseDR="0" TasaOCuotaDR="0" ImporteDR="10".
        /// </summary>
        [XmlAttribute]
        public decimal BaseDR { get; set; }
        [XmlAttribute]
        public string ImpuestoDR { get; set; }
        [XmlAttribute]
        public string TipoFactorDR { get; set; }
        [XmlAttribute]
        public decimal TasaOCuotaDR { get; set; }
        [XmlAttribute]
        public decimal ImporteDR { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoDoctoRelacionadoImpuestosDRTrasladoDR
    {
        /// <summary>
        /// Only BaseDR is unconditional here. A transfer with just BaseDR = 100 and both flags
        /// false renders as &lt;pago20:TrasladoDR BaseDR="100" /&gt;.
        /// </summary>
        [XmlAttribute]
        public decimal BaseDR { get; set; }
        [XmlAttribute]
        public string ImpuestoDR { get; set; }
        [XmlAttribute]
        public string TipoFactorDR { get; set; }
        [XmlAttribute]
        public decimal TasaOCuotaDR { get; set; }
        /// <summary>
        /// Lets an exempt-style transfer carry no rate or amount instead of writing zeros.
        /// </summary>
        [XmlIgnore]
        public bool TasaOCuotaDRSpecified { get; set; }
        [XmlAttribute]
        public decimal ImporteDR { get; set; }
        [XmlIgnore]
        public bool ImporteDRSpecified { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoImpuestosP
    {
        /// <summary>
        /// Same wrapper rule as the document taxes: RetencionesP and TrasladosP appear only when
        /// their arrays are non-null.
        /// </summary>
        [XmlArrayItem("RetencionP", IsNullable = false)]
        public PagosPagoImpuestosPRetencionP[] RetencionesP { get; set; }
        [XmlArrayItem("TrasladoP", IsNullable = false)]
        public PagosPagoImpuestosPTrasladoP[] TrasladosP { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoImpuestosPRetencionP
    {
        [XmlAttribute]
        public string ImpuestoP { get; set; }
        /// <summary>
        /// ImporteP has no flag, so it is always written alongside ImpuestoP.
        /// </summary>
        [XmlAttribute]
        public decimal ImporteP { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoImpuestosPTrasladoP
    {
        /// <summary>
        /// BaseP is always written; TasaOCuotaP and ImporteP follow their flags, so a transfer with
        /// only BaseP = 100 renders as &lt;pago20:TrasladoP BaseP="100" /&gt;.
        /// </summary>
        [XmlAttribute]
        public decimal BaseP { get; set; }
        [XmlAttribute]
        public string ImpuestoP { get; set; }
        [XmlAttribute]
        public string TipoFactorP { get; set; }
        [XmlAttribute]
        public decimal TasaOCuotaP { get; set; }
        [XmlIgnore]
        public bool TasaOCuotaPSpecified { get; set; }
        [XmlAttribute]
        public decimal ImporteP { get; set; }
        [XmlIgnore]
        public bool ImportePSpecified { get; set; }
    }
}
