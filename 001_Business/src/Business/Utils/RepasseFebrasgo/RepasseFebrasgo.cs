/*
 * XmlSerializer model for a list of records. Each record carries a person with an address, an
 * enrollment acronym and a payment. Property names are lower-case or upper-case on purpose,
 * because with no XmlElement attributes each one becomes its element name exactly as written.
 * Dates are kept as strings, so their text passes through unchanged in both directions. The id
 * field is the only member kept out of the XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Business.Utils.RepasseFebrasgo
{
    /// <summary>
    /// XmlSerializer writes a root element named root and, because the class is a List, one child
    /// element per item, named repasse by the XmlType below.
    /// </summary>
    [XmlRoot(ElementName = "root")]
    public class root : List<repasse> { }

    [XmlType(TypeName = "repasse")]
    public class repasse
    {
        /// <summary>
        /// Kept only in memory: XmlSerializer neither writes nor reads it, so after deserialization
        /// it stays 0 until code sets it.
        /// </summary>
        [XmlIgnore]
        public int AnuidadeGeradaId { get; set; }
        public pessoa pessoa { get; set; }
        public inscricao inscricao { get; set; }
        public pagamento pagamento { get; set; }
    }

    public class pessoa
    {
        public string nome { get; set; }
        public string sexo { get; set; }
        /// <summary>
        /// Held as text, so whatever date format the XML carries is neither parsed nor reformatted
        /// here.
        /// </summary>
        public string data_nascimento { get; set; }
        public string ctp { get; set; }
        public string cpf { get; set; }
        public string ufcrm { get; set; }
        public string numcrm { get; set; }
        public endereco endereco { get; set; }
    }

    public class endereco
    {
        /// <summary>
        /// These element names keep their upper-case spelling because nothing renames them.
        /// </summary>
        public string END_TIPO { get; set; }
        public string ATUALIZOU { get; set; }
        public string END_STATUS { get; set; }
        public string ORA_CODIGO { get; set; }
        public string END_DT_ATUALIZACAO { get; set; }
        public string TLO_CODIGO { get; set; }
        public string END_LOGRADOURO { get; set; }
        public string END_COMPLEMENTO { get; set; }
        public string END_NUMERO { get; set; }
        public string END_BAIRRO { get; set; }
        public string END_PAIS { get; set; }
        public string MNC_COD_IBGE { get; set; }
        public string END_UF { get; set; }
        public string END_CIDADE { get; set; }
        public string END_CIDADE_INTERNACIONAL { get; set; }
        public string END_CEP { get; set; }
        public string END_DDI1 { get; set; }
        public string END_FONE1 { get; set; }
        public string END_RAMAL1 { get; set; }
        public string END_DDI2 { get; set; }
        public string END_FONE2 { get; set; }
        public string END_RAMAL2 { get; set; }
        public string END_DDI_CELULAR { get; set; }
        public string END_CELULAR { get; set; }
        public string END_DDI_CELULAR1 { get; set; }
        public string END_CELULAR1 { get; set; }
        public string END_EMAIL { get; set; }
        public string END_DDI_FAX { get; set; }
        public string END_FAX { get; set; }
        public string END_RAMAL_FAX { get; set; }
        public string CORRESP { get; set; }
        public string END_DT_ATUALIZACAO1 { get; set; }
    }

    public class inscricao
    {
        public string sigla { get; set; }
    }

    public class pagamento
    {
        public string data { get; set; }
        /// <summary>
        /// XmlSerializer writes decimals in invariant form, e.g. 150.5 with a dot, whatever the
        /// server culture.
        /// </summary>
        public decimal valor { get; set; }
        public decimal valor_pago { get; set; }
    }
}
