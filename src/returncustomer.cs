/*
 * Plain data classes for a customer lookup answer, where RETURNCUSTOMER pairs a STRUCTRETORNO
 * status block with a STRUCTCUSTOMER record. They hold no logic, and their public get/set
 * properties let serializers fill and read them.
 */
using System;

namespace BrateVel
{
    /// <summary>
    /// Pairs the status of a lookup with the customer record; either property stays null until
    /// assigned.
    /// </summary>
    public class RETURNCUSTOMER
    {
        public STRUCTRETORNO RETORNO { get; set; }
        public STRUCTCUSTOMER CUSTOMER { get; set; } 
    }

    /// <summary>
    /// Customer record in which CEP, DDD and FONE are held as int and the credit amounts as float,
    /// so those values are numbers rather than text.
    /// </summary>
    public class STRUCTCUSTOMER
    {
        public String BAIRRO { get; set; }
        public String CATEGORIA { get; set; }
        public int CEP { get; set; }
        public String CGC { get; set; }
        public String CONTATO { get; set; }
        public int DDD { get; set; }
        public String EMPCONVENIADA { get; set; }
        public String ENDERECO { get; set; }
        public String ESTADO { get; set; }
        public int FONE { get; set; }
        public String INSCREST { get; set; }
        public String INSCRMUN { get; set; }
        public String LIBCOMPRA { get; set; }
        public float LIMITECREDITO { get; set; }
        public float LIMITEPERIODO { get; set; }
        public String MENSAGEM1 { get; set; }
        public String MENSAGEM2 { get; set; }
        public String MENSAGEM3 { get; set; }
        public String MENSAGEM4 { get; set; }
        public String MENSBLOQ { get; set; }
        public String MUNICIPIO { get; set; }
        public String NOME { get; set; }
        public String PARCELAMENTO { get; set; }
        public int PERCCOBERTURA { get; set; }
        public int PERCESTOURO { get; set; }
        public int QTDMAXPARC { get; set; }                       
        public float SALDOPERIODO { get; set; }
        public String SENHA { get; set; }
        public String TIPO { get; set; }
        public String TIPOMENS1 { get; set; }
        public String TIPOMENS2 { get; set; }
        public String TIPOMENS3 { get; set; }
        public String TIPOMENS4 { get; set; }
        public float VALORACUMULADOMES { get; set; }
        public int VALORMINPARC { get; set; }
    }

    /// <summary>
    /// Status block with an integer code, description, details and trace texts, the server address
    /// and a store number.
    /// </summary>
    public class STRUCTRETORNO
    {
        public int CODIGO { get; set; }
        public string DATAHORA { get; set; }
        public string DESCRICAO { get; set; }
        public string DETALHES { get; set; } 
        public string IPSERVIDOR { get; set; }
        public int LOJA { get; set; }
        public string TRACE { get; set; }

    } 
}
