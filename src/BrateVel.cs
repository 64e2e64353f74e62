/*
 * Builds Oracle SQL text for damage return lists and product lookups, runs it through BancoDados
 * and returns each result as a DataTable with a fixed TableName. Caller strings pass through
 * SqlSeguro before being formatted into the SQL, either as quoted text or as a bare number.
 * PreDevAvaria reads stock that has an indemnity quantity, lists suppliers and finds one product,
 * then ProcessaPreDevAvaria writes one header per distinct supplier and one item per input row in
 * a single transaction. Produto pages through product and auxiliary price queries built by
 * SQLProduto in blocks of 1000 or 5000 rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.Services;
using Oracle.DataAccess.Client;

namespace BrateVel
{
    internal static class SqlSeguro
    {
        /// <summary>
        /// Doubles each single quote so the value can sit between the quotes the caller writes
        /// around {n}, e.g. D'OESTE becomes D''OESTE; a null value formats as empty text, giving
        /// ''.
        /// </summary>
        public static string Texto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Parses with the invariant culture and NumberStyles.Float, which accepts a sign, a dot
        /// decimal point and an exponent but no thousands separator, so "12.5" passes while "1,5"
        /// or "" become the bare word NULL.
        /// </summary>
        public static string Numero(string valor)
        {
            decimal numero;
            if (valor != null && decimal.TryParse(valor.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out numero))
            {
                // Returns the trimmed input text itself rather than the parsed decimal, so "1E3"
                // goes into the SQL as written.
                return valor.Trim();
            }
            return "NULL";
        }
    }

    public class Motivo
    {
        public DataTable RecuperaMotivos()
        {
            BancoDados bd = new BancoDados();

            // Only motives of type CS, with CODDEVOL renamed to CODIGO.
            string sql = @"SELECT CODDEVOL CODIGO,
                                      MOTIVO
                                 FROM PCTABDEV
                                WHERE TIPO = 'CS'
                                ORDER BY CODDEVOL";

            DataTable dt = bd.ExecutaComando(sql);
            dt.TableName = "MOTIVO";
            return dt;
        }

        public DataTable RecuperaMotivosAvaria()
        {
            BancoDados bd = new BancoDados();

            string sql = @"SELECT CODMOTIVOAVARIA, DESCRICAO
                                  FROM pcmotivoavaria";

            DataTable dt = bd.ExecutaComando(sql);
            dt.TableName = "MOTIVOAVARIA";
            return dt;
        }
    }

    public class PreDevAvaria
    {
        /// <summary>
        /// Held while ProcessaPreDevAvaria runs, so that two calls at once never read the same
        /// MAX+1 number before either has committed its headers.
        /// </summary>
        private static readonly object TravaNumero = new object();

        public DataTable RecuperaPreDevAvaria(string codfilial)
        {
            Uteis.Log("RecuperaPreDevAvaria", "Recuperando os produtos para a pré-devolução. Filial= " + codfilial);

            // Rows where the indemnity quantity is above zero in the given branch, treating a null
            // quantity as zero, joined to the product and its supplier.
            string sql = @"select pcest.codprod, pcest.QTINDENIZ, pcprodut.codfornec, pcfornec.fornecedor
                                 from pcest, pcprodut, pcfornec
                                where nvl(PCEST.QTINDENIZ, 0) > 0
                                  and pcest.codfilial = '{0}'
                                  and pcest.codprod = pcprodut.codprod
                                  and pcprodut.codfornec = pcfornec.codfornec";
            sql = string.Format(sql, SqlSeguro.Texto(codfilial));

            Uteis.Log("RecuperaPreDevAvaria", "Comando = " + sql);

            BancoDados bd = new BancoDados();

            DataTable dt = bd.ExecutaComando(sql);
            dt.TableName = "PREDEVAVARIA";
            return dt;
        }

        /// <summary>
        /// Same query as the overload above, narrowed to one supplier; a non-numeric codigo turns
        /// the filter into "= NULL", which matches no rows.
        /// </summary>
        public DataTable RecuperaPreDevAvaria(string codfilial, string codigo)
        {
            Uteis.Log("RecuperaPreDevAvaria", "Recuperando os produtos para a pré-devolução. Filial= " + codfilial);

            string sql = @"select pcest.codprod, pcest.QTINDENIZ, pcprodut.codfornec, pcfornec.fornecedor
                                 from pcest, pcprodut, pcfornec
                                where nvl(PCEST.QTINDENIZ, 0) > 0
                                  and pcest.codfilial = '{0}'
                                  and pcest.codprod = pcprodut.codprod
                                  and pcprodut.codfornec = pcfornec.codfornec
                                  and pcfornec.codfornec = {1}";
            sql = string.Format(sql, SqlSeguro.Texto(codfilial), SqlSeguro.Numero(codigo));

            Uteis.Log("RecuperaPreDevAvaria", "Comando = " + sql);

            BancoDados bd = new BancoDados();

            DataTable dt = bd.ExecutaComando(sql);
            dt.TableName = "PREDEVAVARIA";
            return dt;
        }

        public DataTable RecuperaPreDevAvariaFornec(string codfilial)
        {
            Uteis.Log("RecuperaPreDevAvariaFornec", "Recuperando os fornecedores para a pré-devolução. Filial= " + codfilial);

            // Lists every supplier whose dtexclusao is null, with each punctuation mark and the
            // spaces just before it stripped from the name, e.g. "ACME, LTDA." becomes "ACME
            // LTDA"; codfilial is only logged.
            string sql = @"select codfornec,  regexp_replace(fornecedor, '( *[[:punct:]])', '') fornecedor from pcfornec where pcfornec.dtexclusao is null
                             order by pcfornec.fornecedor";

            Uteis.Log("RecuperaPreDevAvariaFornec", "Comando = " + sql);

            BancoDados bd = new BancoDados();

            DataTable dt = bd.ExecutaComando(sql);
            dt.TableName = "PREDEVAVARIAF";
            return dt;
        }

        public DataTable RecuperaPreDevAvariaProd(string codfilial, string codprod, string codfornec)
        {
            Uteis.Log("RecuperaPreDevAvariaProd", "Recuperando o produto para a pré-devolução. Filial=" + codfilial + " Codprod=" + codprod + " Codfornec=" + codfornec);

            // Matches the code either as a product code or as an auxiliary code, orders the
            // packagings by qtunit ascending and keeps the first row, so the packaging with the
            // smallest unit count wins.
            string sql =
                @"select *
                                  from (select pcprodut.codprod,
                                               pcprodut.descricao,
                                               pcembalagem.embalagem,
                                               PCEST.QTINDENIZ,
                                               pcembalagem.codauxiliar,
                                               pcembalagem.qtunit,
                                               pcprodut.codfornec,
                                               regexp_replace(pcfornec.fornecedor, '( *[[:punct:]])', '') FORNECEDOR
                                          from pcest, pcprodut, pcembalagem, pcfornec
                                         where nvl(PCEST.QTINDENIZ, 0) > 0
                                           and pcest.codfilial = '{0}'
                                           and pcprodut.codprod(+) = pcembalagem.codprod
                                           and pcest.codfilial(+) = pcembalagem.codfilial
                                           and pcest.codprod = pcprodut.codprod
                                           and pcfornec.codfornec = pcprodut.codfornec
                                           and (pcprodut.codprod = {1} or pcembalagem.codauxiliar = {1})
                                         order by pcembalagem.qtunit)
                                 where rownum <= 1";
            // Both {1} places get the same number; codfornec appears only in the log line.
            sql = string.Format(sql, SqlSeguro.Texto(codfilial), SqlSeguro.Numero(codprod));

            Uteis.Log("RecuperaPreDevAvariaProd", "Comando = " + sql);

            BancoDados bd = new BancoDados();

            DataTable dt = bd.ExecutaComando(sql);

            dt.TableName = "PREDEVAVARIAP";
            return dt;
        }

        /// <summary>
        /// Expects dt to have codfornec, codprod and qtpredev columns. Returns "OK", a message for
        /// an empty table or a failed header; an exception from an item insert is not caught here
        /// and leaves the method.
        /// </summary>
        public string ProcessaPreDevAvaria(string codfilial, string matricula, DataTable dt)
        {
            Uteis.Log("ProcessaPreDevAvaria", "Processando pré-devolução de avaria. Filial=" + codfilial);

            // The whole if/else below runs under the lock, up to its return or exception.
            lock (TravaNumero)
            if (dt.Rows.Count > 0)
            {
                // The single bd instance carries the transaction, so every read and insert below
                // goes through it.
                BancoDados bd = new BancoDados();
                // All headers and items are committed together; a failed command closes the
                // connection, which undoes what this call inserted before it.
                bd.IniciarTransacao();

                Uteis.Log("ProcessaPreDevAvaria", "Processando pré-devolução de avaria. Tabela=" + dt.Rows.Count.ToString());

                // Distinct supplier codes in the order they first appear; each one gets its own
                // header.
                List<string> listaFornec = new List<string>();
                foreach (DataRow dr in dt.Rows)
                {
                    string codfornec = dr["codfornec"].ToString();

                    if (!listaFornec.Contains(codfornec))
                    {
                        listaFornec.Add(codfornec);
                    }
                }

                Uteis.Log("ProcessaPreDevAvaria", "Processando pré-devolução de avaria. ListaF=" + listaFornec.Count.ToString());


                foreach (string fornecedor in listaFornec)
                {
                    // Stays "1" if the query throws. On an empty table max(...) + 1 is null, which
                    // comes back as empty text and is reset to "1" below; with a max of 41 the
                    // header gets 42.
                    string proxNumTransvVenda = "1";
                    try
                    {
                        // Read again for every supplier after the previous header insert through
                        // the same bd, so suppliers in one call get consecutive numbers such as 42
                        // and 43.
                        proxNumTransvVenda = bd.ExecutaComando("select max(numtransvenda) + 1 from pcdevavariac").Rows[0][0].ToString();                        
                    }
                    catch (Exception)
                    {
                    }
                    if(string.IsNullOrEmpty(proxNumTransvVenda))
                    {
                        proxNumTransvVenda = "1";
                    }

                    Uteis.Log("ProcessaPreDevAvaria", "Processando pré-devolução de avaria. proxNumTransvVenda=" + proxNumTransvVenda + " codfornec=" + fornecedor);

                    string sql = "";
                    try
                    {
                        // The number read above is inserted unquoted; data comes from sysdate and
                        // rotinalanc is fixed at 9999.
                        sql = @"insert into pcdevavariac (numtransvenda, codfornec, data, codfilial, codfunclanc, rotinalanc)
                                                     values ({0},{1},sysdate,'{2}',{3},9999)";
                        sql = string.Format(sql, proxNumTransvVenda, SqlSeguro.Numero(fornecedor), SqlSeguro.Texto(codfilial), SqlSeguro.Numero(matricula));

                        Uteis.Log("ProcessaPreDevAvaria", "[Cabeçalho] Comando = " + sql);

                        bd.ExecutaComandoNonQuery(sql);
                    }
                    catch (Exception)
                    {
                        Uteis.Log("ProcessaPreDevAvaria", "Comando = " + sql);
                        // The rollback also undoes headers and items already written for earlier
                        // suppliers in this call.
                        bd.RollbackTransacao();
                        return "Erro ao inserir cabeçalho.";
                    }

                    // Scans all rows again for each supplier, comparing codfornec as text the same
                    // way the list was built.
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (dr["codfornec"].ToString() == fornecedor)
                        {
                            string proxNumSeq = "1";
                            try
                            {
                                // Sequence restarts for each header: the first item finds no rows
                                // and gets 1, the next gets 2.
                                proxNumSeq = bd.ExecutaComando(string.Format("select max(numseq) + 1 from pcdevavariai where numtransvenda = {0}", proxNumTransvVenda)).Rows[0][0].ToString();
                            }
                            catch (Exception)
                            {
                            }
                            if (string.IsNullOrEmpty(proxNumSeq))
                            {
                                proxNumSeq = "1";
                            }

                            sql = @"insert into pcdevavariai (numtransvenda, codprod, qtavaria, codfilial, numseq)
                                                  values ({0},{1},{2},'{3}',{4})";
                            // Replacing a comma with a dot lets a quantity like "2,5" pass
                            // SqlSeguro.Numero as 2.5; any other non-numeric value is inserted as
                            // NULL.
                            sql = string.Format(sql, proxNumTransvVenda, SqlSeguro.Numero(dr["codprod"].ToString()), SqlSeguro.Numero(dr["qtpredev"].ToString().Replace(",", ".")), SqlSeguro.Texto(codfilial), proxNumSeq);

                            Uteis.Log("ProcessaPreDevAvaria", "[Item] Comando = " + sql);

                            bd.ExecutaComandoNonQuery(sql);
                        }
                    }
                }

                // Commit happens only after every supplier header and all of its items were
                // written.
                bd.FinalizarTransacao();
                return "OK";
            }
            else
            {
                return "Nenhum item a processar.";
            }
        }
    }

    public class Produto
    {
        /// <summary>
        /// Page numbers of 1 or less all return rows 1 to 1000; numCarga 3 gives rows 2001 to 3000.
        /// </summary>
        public DataTable ConsultaProduto(string codfilial, int numCarga)
        {
            BancoDados bd = new BancoDados();

            string inicio = "1";
            string final = "1000";
            if (numCarga > 1)
            {
                inicio = ((numCarga * 1000) - 999).ToString();
                final = (numCarga * 1000).ToString();
            }

            // rownum is taken in the middle query over the finished inner query q, so numbering
            // follows that query's own order before the BETWEEN filter cuts the page.
            string sql =
                "SELECT  * FROM (SELECT  q.*, rownum rn  FROM (" +
                SQLProduto.ObterSQL_CARGA_PRODUTO(codfilial) +
                " ) q ) WHERE rn BETWEEN " + inicio + " and " + final + " ";
            Uteis.Log("ConsultaProduto", sql);
            DataTable dt = bd.ExecutaComando(sql);

            dt.TableName = "PRODUTO";
            return dt;
        }

        public DataTable ConsultaProduto(string codfilial)
        {
            BancoDados bd = new BancoDados();

            string sql = SQLProduto.ObterSQL_PRODUTO(codfilial);
            Uteis.Log("ConsultaProduto", sql);
            DataTable dt = bd.ExecutaComando(sql);

            dt.TableName = "PRODUTO";
            return dt;
        }

        /// <summary>
        /// Same paging as ConsultaProduto with blocks of 5000: numCarga 2 gives rows 5001 to 10000.
        /// </summary>
        public DataTable ConsultaPrecoAux(string codfilial, int numCarga)
        {
            BancoDados bd = new BancoDados();

            string inicio = "1";
            string final = "5000";
            if (numCarga > 1)
            {
                inicio = ((numCarga * 5000) - 4999).ToString();
                final = (numCarga * 5000).ToString();
            }

            string sql =
                "SELECT  * FROM (SELECT  q.*, rownum rn  FROM (" +
                SQLProduto.ObterSQL_PRECO_AUX(codfilial) +
                " ) q ) WHERE rn BETWEEN " + inicio + " and " + final + " ";

            Uteis.Log("ConsultaPrecoAux", sql);
            DataTable dt = bd.ExecutaComando(sql);

            dt.TableName = "PRECOAUX";
            return dt;
        }

        /// <summary>
        /// codfilial and codigo go to SQLProduto as received, without SqlSeguro here.
        /// </summary>
        public DataTable ConsultaProdutoCodigo(string codfilial, string codigo)
        {
            BancoDados bd = new BancoDados();

            string sql = SQLProduto.ObterSQL_PRODUTO(codfilial, codigo);
            Uteis.Log("ConsultaProdutoCodigo", sql);
            DataTable dt = bd.ExecutaComando(sql);

            dt.TableName = "PRODUTO";
            return dt;
        }

        public DataTable ConsultaProdutoCodAuxiliar(string codfilial, string codigo)
        {
            BancoDados bd = new BancoDados();

            string sql = SQLProduto.ObterSQL_PRODUTO_CODAUXILIAR(codfilial, codigo);
            Uteis.Log("ConsultaProdutoCodAuxiliar", sql);
            DataTable dt = bd.ExecutaComando(sql);

            dt.TableName = "PRODUTO";
            return dt;
        }

        public DataTable ConsultaProdutoCodigoAlteracao(string codfilial, string codigo)
        {
            BancoDados bd = new BancoDados();

            string sql = SQLProduto.ObterSQL_ALTERACAO_PRODUTO(codfilial, codigo);
            Uteis.Log("ConsultaProdutoCodigoAlteracao", sql);
            DataTable dt = bd.ExecutaComando(sql);

            dt.TableName = "PRODUTO";
            return dt;
        }

        public DataTable ConsultaProdutoSimples(string codfilial, string codigo)
        {
            BancoDados bd = new BancoDados();

            string sql = SQLProduto.ObterSQL_PRODUTO_BASICO(codfilial, codigo);
            Uteis.Log("ConsultaProdutoSimples", sql);
            DataTable dt = bd.ExecutaComando(sql);

            dt.TableName = "PRODUTO";
            return dt;
        }

        public DataTable ConsultaPrecoAuxCodigo(string codfilial, string codigo)
        {
            BancoDados bd = new BancoDados();

            // Placeholders appear out of order: {1} is the numeric codigo and {0} the quoted
            // branch code.
            string sql =
                "select * from mv_precos_aux where codauxiliar = {1} and codfilial = '{0}'";

            // Unlike the other Produto queries, this SQL is not logged.
            DataTable dt = bd.ExecutaComando(String.Format(sql, SqlSeguro.Texto(codfilial), SqlSeguro.Numero(codigo)));
            dt.TableName = "PRECOAUX";
            return dt;
        }
    }
}
