namespace BrateVel
{
    /// <summary>
    /// Customer data carrier. The comments next to the fields list the letter codes they accept.
    /// </summary>
    public class clsCliente
    {
        public string bairro { get; set; }
        public string cnpjcpf { get; set; }
        public string razaosocial { get; set; }
        public string endereco { get; set; }
        public string nrendereco { get; set; }
        public string municipio { get; set; }
        public string codmunibge { get; set; }
        public string estado { get; set; }
        public string codestibge { get; set; }
        public string cep { get; set; }
        public string inscestadual { get; set; }
        /// <summary>
        /// Holds a yes/no flag, as the comment beside it says.
        /// </summary>
        public string permiteparcconvenio { get; set; }  // SN - s/n
        public int qtmaxparcconvenio { get; set; }
        public int vlrminparcconvenio { get; set; }
        public string tipocliente { get; set; }   // TIPOCLIENTE: J= Pessoa Juridica F= Pessoa Fisica A= Aluno E= Empresa de Café
        public string liberadovenda { get; set; }   // LIBERADOVENDA: S= Sim N= Não
        public int limitecredito { get; set; }   // LIMCREDCONVENIO
        public int limiteperiodo { get; set; }   // LIMITEPERIODO
        public int saldoperiodo { get; set; } //SALDOPERIODO
        public int percestouro { get; set; }   // PERCESTOURO: PERCENTUAL LIMITE DE ESTOURO DO CREDITO
        public int perccobertconvenio { get; set; }   // PERCCOBERTCONVENIO: PERCENTUAL MINIMO DE COBERTURA
    }

    /// <summary>
    /// Result envelope: code, description and trace text.
    /// </summary>
    public class clsRetorno
    {
        public int codigo { get; set; }
        public string descricao { get; set; }
        public string trace { get; set; }
    }
    /// <summary>
    /// Wraps a customer together with its result, so an error can be returned without customer
    /// data.
    /// </summary>
    public class clsRetornoCliente
    {
        public clsRetorno retorno { get; set; }
        public clsCliente cliente { get; set; }
    }

}
