/*
 * Records damaged stock. For each row of the incoming table, the code checks the product's
 * available stock, adds the reported quantity to the indemnified and blocked stock, and inserts a
 * damage record. Row values, the registration and the branch are written into SQL text with single
 * quotes doubled. All statements run through one database helper created per call. The first row
 * whose quantity exceeds available stock stops the loop and its message is returned; otherwise an
 * empty string is returned.
 */
using System;
using System.Linq;
using System.Data;

namespace BrateVel
{
    public class Avaria
    {
        /// <summary>
        /// The table must have CODPROD, QTAVARIA, CODFORNEC and CODMOTIVOAVARIA columns.
        /// </summary>
        public string ProcessaAvaria(DataTable dt, string matricula, string codfilial)
        {
            Uteis.Log("ProcessaAvaria", "Iniciando processamento de avarias...");
            Uteis.Log("ProcessaAvaria", "Qtde registros a processar : " + dt.Rows.Count.ToString());
            BancoDados banco = new BancoDados();
            string retorno = "";
            int qtdInseridos = 0;
            // The SQL templates already put quotes around the branch, so here only its quotes are
            // doubled; a null branch formats as an empty string and becomes ''.
            string filialSql = codfilial == null ? null : codfilial.Replace("'", "''");
            foreach (DataRow row in dt.Rows)
            {
                Uteis.Log("ProcessaAvaria", "Procesando Codprod = " + row["CODPROD"].ToString() + " QT = " + row["QTAVARIA"].ToString());


                // Literal adds quotes, so the product code reaches the SQL as a string literal
                // such as '123' rather than a bare number.
                string codprodSql = Literal(row["CODPROD"].ToString());
                string codfornecSql = Literal(row["CODFORNEC"].ToString());
                string codmotivoSql = Literal(row["CODMOTIVOAVARIA"].ToString());
                string matriculaSql = Literal(matricula);

                string sql = @"select pkg_Estoque.estoque_disponivel({0}, '{1}', '', SYSDATE) ESTOQUE from dual";
                DataTable dtEstoque = banco.ExecutaComando(String.Format(sql, codprodSql, filialSql));

                System.Globalization.NumberFormatInfo format = new System.Globalization.NumberFormatInfo();
                format.NumberDecimalSeparator = ",";
                format.NumberGroupSeparator = ".";

                // Only the first result row is read, and its text is parsed with the current
                // thread culture, unlike the quantity below.
                decimal eD = Convert.ToDecimal(dtEstoque.Rows[0]["ESTOQUE"].ToString());
                // Dots become commas before parsing with a comma decimal separator, so "2.5"
                // becomes "2,5" and parses as 2.5; "2,5" passes through unchanged.
                decimal pk = Convert.ToDecimal(row["QTAVARIA"].ToString().Replace(".", ","), format);
                // The SQL text needs a dot as the decimal separator, so 2.5 is written as "2.5"
                // whatever the process culture is.
                string qtAvariaSql = pk.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // This returns at once, so later rows are not processed and the final count is not
                // logged.
                if (pk > eD)
                {
                    Uteis.Log("ProcessaAvaria", String.Format("A quantidade de Estoque Disponivel {0} é menor que a quantidade Avariada {1} Informada!", eD.ToString(), pk.ToString()));
                    return String.Format("A Qtd de Estoque Disponivel ({0}) é menor que a qtd de Avaria Informada! ERRO", eD.ToString());
                }

         
                // The same quantity is added to both qtindeniz and qtbloqueada, with NVL treating
                // null as zero, so a null column ends up holding the quantity; qtestger only has a
                // null replaced by 0.
                string updateEstoque = @"UPDATE pcest
                                       SET qtindeniz = NVL (qtindeniz, 0) + {0},
                                           qtbloqueada = NVL (qtbloqueada, 0) + {0},
                                           qtestger = NVL (qtestger, 0),
                                           motivobloqestoque = 'BLOQUEADO POR AJUSTE AVARIA - MYMIXMOBILE'
                                     WHERE codprod = {1}
                                     AND codfilial = '{2}'";

                // The logged text is formatted from the same template and arguments as the command
                // executed next.
                Uteis.Log("ProcessaAvaria", String.Format(updateEstoque, qtAvariaSql, codprodSql, filialSql));
                banco.ExecutaComando(String.Format(updateEstoque, qtAvariaSql, codprodSql, filialSql) );


                // Both qt and qtoriginal receive the damaged quantity, and codavaria takes the
                // sequence's next value, giving each inserted row its own key.
                string insertPcProdAvaria = @"INSERT INTO pcprodavaria
                                            (codfilial, codprod, codfornec, DATA, codmotivoavaria, qt,
                                                numlote, obs, codfunclanc, rotinalanc, estacao,
                                                qtoriginal, codavaria)
                                        VALUES('{0}', {1}, {2}, sysdate, {3}, {4},
                                                NULL, NULL, {5}, 'MYMIXMOBILE', 'MYMIXMOBILE',
                                                {6}, dfseq_pcprodavaria.NEXTVAL)";

                Uteis.Log("ProcessaAvaria", String.Format(insertPcProdAvaria
                                                        , filialSql
                                                        , codprodSql
                                                        , codfornecSql
                                                        , codmotivoSql
                                                        , qtAvariaSql
                                                        , matriculaSql
                                                        , qtAvariaSql
                                                        ));


                banco.ExecutaComando(String.Format(insertPcProdAvaria
                                                        , filialSql
                                                        , codprodSql
                                                        , codfornecSql
                                                        , codmotivoSql
                                                        , qtAvariaSql
                                                        , matriculaSql
                                                        , qtAvariaSql
                                                        ));
                // Only rows that passed the stock check and reached the insert are counted.
                qtdInseridos++;
            }
            Uteis.Log("ProcessaAvaria", "Qtde registros inseridos: " + qtdInseridos.ToString());
            return retorno;
        }

        /// <summary>
        /// Builds an SQL string literal by doubling quotes, so O'Neil becomes 'O''Neil'; null
        /// becomes the unquoted keyword NULL.
        /// </summary>
        private static string Literal(string valor)
        {
            return valor == null ? "NULL" : "'" + valor.Replace("'", "''") + "'";
        }

    }
}
