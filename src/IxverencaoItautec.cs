/*
 * Answers a customer lookup web call. CONSULTACLIENTE finds the client in pcclient by document
 * number, maps the first matching row into a STRUCTCUSTOMER and runs one or two credit queries. It
 * returns the customer with a STRUCTRETORNO status code: 0 found, 19 not found, 10 query error.
 * Each call first empties temp_log through LimpaLog and then appends timestamped lines through
 * Log, so the table holds the trace of the latest call. Only CGCCLI drives the lookup; EMPCONV,
 * CODEMPRESA and CODFILIAL are only written to the log.
 */
using System;
using System.Data;
using System.Web;
using System.Linq;
using System.Data.OleDb;
using System.Web.Services;

namespace BrateVel
{
    public class IxverencaoItautec
    {
        [WebMethod]
        public RETURNCUSTOMER CONSULTACLIENTE(string CGCCLI, string EMPCONV, string CODEMPRESA, string CODFILIAL)
        {
            LimpaLog();
            Log("Chamada webservice codfilial=" + CODFILIAL + " cgccli=" + CGCCLI + " codempresa=" + CODEMPRESA + " empconv=" + EMPCONV);
            BancoDados bd = new BancoDados();
            // Only the stored cgcent is stripped of non-alphanumerics, so the caller must send the
            // bare number: a stored '12.345.678/0001-90' matches '12345678000190' but not the
            // punctuated form. Quotes are doubled to keep the value inside the literal, and null
            // is sent as an empty string.
            string comando = string.Format("select * from pcclient where REGEXP_REPLACE(pcclient.cgcent, '[^[:alnum:]]') = '{0}'", (CGCCLI ?? "").Replace("'", "''"));
            string erro = "";
            DataTable TabelaClient = new DataTable();
            Log("Localizando pcclient");
            try
            {
                // A failure of this query is caught and its message kept in erro, which later
                // selects return code 10 and puts the SQL text in TRACE.
                TabelaClient = bd.ExecutaComando(comando);
            }
            catch (Exception e)
            {
                Log("Erro ao localizar pcclient="+ e.Message);
                erro = e.Message;
            }

            STRUCTRETORNO RETORNO = new STRUCTRETORNO();
            STRUCTCUSTOMER CUSTOMER = new STRUCTCUSTOMER();

            RETORNO.DATAHORA = "";
            RETORNO.DETALHES = "";
            RETORNO.IPSERVIDOR = "";
            RETORNO.LOJA = 0;
            
            if (erro != "")
            {
                RETORNO.CODIGO = 10;
                RETORNO.DESCRICAO = erro;
                RETORNO.TRACE = comando;
            }
            else
            {
                
                // When nothing matches, CUSTOMER keeps its constructed values except for the
                // unused fields filled at the end of this branch.
                if (TabelaClient.Rows.Count == 0 )
                {
                    RETORNO.CODIGO = 19;
                    RETORNO.DESCRICAO = "Registro não encontrado";
                    RETORNO.TRACE = comando;
                    Log("Cliente não localizado");
                }
                else
                {
                    RETORNO.CODIGO = 0;
                    RETORNO.DESCRICAO = "";
                    RETORNO.TRACE = "";
                    // Only the first row is read. The query has no ORDER BY, so when several
                    // clients share the same cleaned number, the database decides which one is
                    // used.
                    Log("Cliente localizado, codcli=" + TabelaClient.Rows[0]["CODCLI"].ToString());
                    // FormataTexto cuts each text field to its width but never pads. For example,
                    // '12.345.678/0001-90' loses its punctuation, leaving 14 characters that stay
                    // whole under the limit of 15.
                    CUSTOMER.CGC = FormataTexto(TabelaClient.Rows[0]["CGCENT"].ToString().Replace(".", "").Replace("-", "").Replace("/", ""), 15);
                    CUSTOMER.NOME = FormataTexto(TabelaClient.Rows[0]["CLIENTE"].ToString(), 80);
                    CUSTOMER.ENDERECO = FormataTexto(TabelaClient.Rows[0]["ENDERENT"].ToString(), 40);
                    CUSTOMER.BAIRRO = FormataTexto(TabelaClient.Rows[0]["BAIRROENT"].ToString(), 15);
                    CUSTOMER.MUNICIPIO = FormataTexto(TabelaClient.Rows[0]["MUNICENT"].ToString(), 20);
                    CUSTOMER.ESTADO = FormataTexto(TabelaClient.Rows[0]["ESTENT"].ToString(), 2);
                    // An empty or non-numeric postal code is sent as 0.
                    int cep;
                    // Punctuation is removed before parsing, so '01.234-567' becomes 01234567 and
                    // is sent as the integer 1234567, losing the leading zero.
                    int.TryParse(FormataTexto(TabelaClient.Rows[0]["CEPENT"].ToString().Replace(".", "").Replace("-", "").Replace("/", ""), 8), out cep);
                    CUSTOMER.CEP = cep;
                    // The state registration is sent only for rows with TIPOFJ 'J'; every other
                    // value, including empty, gets an empty string.
                    if (TabelaClient.Rows[0]["TIPOFJ"].ToString() == "J")
                    {
                        CUSTOMER.INSCREST = FormataTexto(TabelaClient.Rows[0]["IEENT"].ToString().Replace(".", "").Replace("-", "").Replace("/", ""), 14);
                    }
                    else
                    {
                        CUSTOMER.INSCREST = "";
                    }
                    CUSTOMER.PARCELAMENTO = "N"; //Não é utilizado mais

                    // TIPO is '02' when EMPRESACONVENIADA is 'S'. Otherwise it is '01' if
                    // CODCLIPRINC has a value and '00' if not; a database null reads as an empty
                    // string through ToString, so it counts as no value.
                    if ( TabelaClient.Rows[0]["EMPRESACONVENIADA"].ToString() == "S")
                    {
                        CUSTOMER.TIPO = "02";
                    }
                    else
                    {
                        if ( string.IsNullOrEmpty(TabelaClient.Rows[0]["CODCLIPRINC"].ToString()))
                        {
                            CUSTOMER.TIPO = "00";
                        }
                        else
                        {
                            CUSTOMER.TIPO = "01";
                        }
                    }

                    // Any BLOQUEIO other than 'S', including null, yields 'S'.
                    CUSTOMER.LIBCOMPRA = (TabelaClient.Rows[0]["BLOQUEIO"].ToString() == "S" ? "N" : "S");//Invertendo pois o campo bloqueio do TOTVS é inverso

                    Log("Apurando limite de crédito");

                    // Computes the general credit balance in cents. The limit sums limcred over
                    // non-convenio collection types, and the outer joins keep a client with no
                    // limit rows at 0. vl_receber sums unpaid installments outside card, 'D', 'DH'
                    // and convenio types, and vl_venda sums vlatend of orders in position L or M.
                    // Saldo is the limit minus both, floored at 0: limit 1000, sales 200 and
                    // receivable 300 give 500, sent as 50000, while a receivable of 900 gives 0.
                    string comandoLimiteAbatidoCobranca = @"select GREATEST(tab.vl_limite,0) * 100 vl_limite,
                                                         tab.vl_receber * 100 vl_receber,
                                                         tab.vl_venda * 100 vl_venda,
                                                         GREATEST((tab.vl_limite - (tab.vl_venda + tab.vl_receber)),0) * 100 saldo
                                                     from (SELECT sum(nvl(pclimcredcob.limcred, 0)) vl_limite,
                                                                 nvl((SELECT SUM(pcprest.valor)
                                                                         FROM pcprest
                                                                     WHERE pcprest.codcli = pcclient.codcli
                                                                         AND pcprest.codcob NOT IN
                                                                             (SELECT codcob
                                                                                 FROM pccob
                                                                             WHERE cartao = 'S'
                                                                                 OR codcob IN ('D', 'DH')
                                                                                 OR nvl(pccob.convenio, 'N') = 'S')
                                                                         AND pcprest.dtpag IS NULL),
                                                                     0) vl_receber,
                                                                 nvl((SELECT SUM(pcpedc.vlatend)
                                                                         FROM pcpedc
                                                                     WHERE pcpedc.codcli = pcclient.codcli
                                                                         AND pcpedc.posicao IN ('L', 'M')),
                                                                     0) vl_venda
                                                             FROM pcclient, pclimcredcob, pccob
                                                             WHERE pcclient.codcli = {0}
                                                             and pcclient.codcli = pclimcredcob.codcli(+)
                                                             and pclimcredcob.codcob = pccob.codcob(+)
                                                             and nvl(pccob.convenio, 'N') = 'N'
                                                             group by pcclient.codcli) tab";

                    // Same shape as the query above, but the limit comes only from convenio
                    // collection types or rows with no convenio flag, and receivables only from
                    // convenio types. Orders in position L or M are still counted.
                    string comandoLimiteExclusivoConvenio = @"select GREATEST(tab.vl_limite,0) * 100 vl_limite,
                                                         tab.vl_receber * 100 vl_receber,
                                                         tab.vl_venda * 100 vl_venda,
                                                         GREATEST((tab.vl_limite - (tab.vl_venda + tab.vl_receber)),0) * 100 saldo
                                                     from (SELECT sum(nvl(pclimcredcob.limcred, 0)) vl_limite,
                                                                 nvl((SELECT SUM(pcprest.valor)
                                                                         FROM pcprest
                                                                     WHERE pcprest.codcli = pcclient.codcli
                                                                         AND pcprest.codcob IN
                                                                             (SELECT codcob
                                                                                 FROM pccob
                                                                             WHERE nvl(pccob.convenio, 'N') = 'S')
                                                                         AND pcprest.dtpag IS NULL),
                                                                     0) vl_receber,
                                                                 nvl((SELECT SUM(pcpedc.vlatend)
                                                                         FROM pcpedc
                                                                     WHERE pcpedc.codcli = pcclient.codcli
                                                                         AND pcpedc.posicao IN ('L', 'M')),
                                                                     0) vl_venda
                                                             FROM pcclient, pclimcredcob, pccob
                                                             WHERE pcclient.codcli = {0}
                                                             and pcclient.codcli = pclimcredcob.codcli(+)
                                                             and pclimcredcob.codcob = pccob.codcob(+)
                                                             and (pccob.convenio is null or nvl(pccob.convenio, 'N') = 'S')
                                                             GROUP BY pcclient.codcli) tab";

                    
                    // This query runs outside the try, so only reading its result falls back to 0.
                    // That covers an empty result with no row 0 and a balance Convert.ToInt32
                    // cannot take, such as fractional text or anything above 2147483647 cents.
                    DataTable TabelaLimiteCob = bd.ExecutaComando(string.Format(comandoLimiteAbatidoCobranca, TabelaClient.Rows[0]["CODCLI"].ToString()));
                    try
                    {
                        CUSTOMER.LIMITECREDITO = Convert.ToInt32(TabelaLimiteCob.Rows[0]["SALDO"].ToString());
                    }
                    catch (Exception)
                    {
                        CUSTOMER.LIMITECREDITO = 0;
                    }

                    // The period limit and balance are filled only for types '01' and '02'. For
                    // '00' they keep their constructed values, like PERCESTOURO and PERCCOBERTURA.
                    if (CUSTOMER.TIPO == "01" || CUSTOMER.TIPO == "02")
                    {
                        DataTable TabelaLimiteCobEspecifico = bd.ExecutaComando(string.Format(comandoLimiteExclusivoConvenio, TabelaClient.Rows[0]["CODCLI"].ToString()));
                        try
                        {
                            // LIMITEPERIODO takes the floored limit and SALDOPERIODO the remaining
                            // balance, both in cents; a failure on either sets both to 0.
                            CUSTOMER.LIMITEPERIODO = Convert.ToInt32(TabelaLimiteCobEspecifico.Rows[0]["VL_LIMITE"].ToString());

                            CUSTOMER.SALDOPERIODO = Convert.ToInt32(TabelaLimiteCobEspecifico.Rows[0]["SALDO"].ToString());
                        }
                        catch (Exception)
                        {
                            CUSTOMER.LIMITEPERIODO = 0;
                            CUSTOMER.SALDOPERIODO = 0;
                        }

                        CUSTOMER.PERCESTOURO = 0;
                        CUSTOMER.PERCCOBERTURA = 0;
                    }

                }
                //CAMPOS QUE NÃO SÃO UTILIZADOS
                CUSTOMER.CATEGORIA = "";
                // These fields are filled whenever the client query succeeded, found or not. After
                // a query error CUSTOMER is returned as constructed.
                CUSTOMER.CONTATO = "";
                CUSTOMER.EMPCONVENIADA = "";
                CUSTOMER.INSCRMUN = "";
                CUSTOMER.MENSAGEM1 = "";
                CUSTOMER.MENSAGEM2 = "";
                CUSTOMER.MENSAGEM3 = "";
                CUSTOMER.MENSAGEM4 = "";
                CUSTOMER.MENSBLOQ = "";
                CUSTOMER.SENHA = "";
                CUSTOMER.TIPOMENS1 = "";
                CUSTOMER.TIPOMENS2 = "";
                CUSTOMER.TIPOMENS3 = "";
                CUSTOMER.TIPOMENS4 = "";
                CUSTOMER.DDD = 0;
                CUSTOMER.FONE = 0;
                CUSTOMER.VALORACUMULADOMES = 0;
            }
            Log("Execução de webservice finalizada.");
            return new RETURNCUSTOMER() {CUSTOMER = CUSTOMER, RETORNO = RETORNO };
        }

        /// <summary>
        /// Returns at most tam characters from the start: ('ABCDEFG', 2) gives 'AB', and shorter
        /// text comes back unchanged.
        /// </summary>
        private string FormataTexto(string texto, int tam)
        {
            return texto.Length > tam ? texto.Substring(0, tam) : texto;
        }

        /// <summary>
        /// Set only here. While it is false Log writes nothing, but LimpaLog still empties the
        /// table.
        /// </summary>
        private bool habilitaLog = true;

        /// <summary>
        /// Each line is one insert through a new BancoDados, prefixed with the short date and time
        /// in the current culture, as in '(date time) Localizando pcclient'. Quotes in the text are
        /// doubled so it stays inside the SQL literal.
        /// </summary>
        private void Log(string texto)
        {
            if (habilitaLog)
            {
                BancoDados bd = new BancoDados();
                string textoFormatado = "(" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + ") ";
                bd.ExecutaComando(string.Format("insert into temp_log (temp_log) values ('{0}')", (textoFormatado + texto).Replace("'", "''")));
            }
        }

        /// <summary>
        /// Deletes every row of temp_log, not just this caller's, and runs at the start of each
        /// CONSULTACLIENTE call regardless of habilitaLog.
        /// </summary>
        private void LimpaLog()
        {
            BancoDados bd = new BancoDados();
            bd.ExecutaComando("delete from temp_log");
        }
    }
}
