/*
 * Inserts or updates PCEMBALAGEM rows for one branch from a DataTable. VerificaEmbalagem counts
 * rows with that branch and CODAUXILIAR; zero leads to an INSERT, otherwise an UPDATE on the same
 * key, and both take the values built by Parametros. Each method opens its own BancoDados, and
 * ProcessaEmbalagem reports how many rows it handled.
 */
using System;
using System.Data;
using Oracle.DataAccess.Client;
using System.Diagnostics.CodeAnalysis;
using System.Web.Services;

namespace BrateVel
{
	public class Embalagem
	{
        /// <summary>
        /// Every row counts, whether inserted or updated, so an empty table returns " 0 itens
        /// processados.". There is no try here, so a database exception ends the loop and reaches
        /// the caller.
        /// </summary>
        public string ProcessaEmbalagem(string codfilial, DataTable dt)
        {
            BancoDados conn = new BancoDados();
            string retorno = "";
            string comando = "";
            int count = 0;

            foreach (DataRow row in dt.Rows)
            {
                //Se o registro ainda não existe na tabela PCEMBALAGEM
                if (VerificaEmbalagem(codfilial, row["CODAUXILIAR"].ToString()) == 0)

                {
                    Uteis.Log("ProcessaInformacao", "Inserindo nova embalagem, Cod. Auxiliar = " + row["CODAUXILIAR"].ToString());
                    //inserir na tabela PCEMBALAGEM
                    comando = @"insert into PCEMBALAGEM (CODAUXILIAR,CODPROD,EMBALAGEM,QTUNIT,CODFILIAL,QTMINGONDOLA,QTMAXGONDOLA) values (:codauxiliar,:codprod,:embalagem,:qtunit,:codfilial,:qtmingondola,:qtmaxgondola)";
                    Uteis.Log("ProcessaEmbalagem", comando);
                    conn.ExecutaComando(comando, Parametros(codfilial, row));
                }
                else
                {
                    Uteis.Log("ProcessaInformacao", "Atualizarndo embalagem, Cod. Auxiliar = " + row["CODAUXILIAR"].ToString());
                    comando = @"Update PCEMBALAGEM set " +
                                   " CODPROD = :codprod, " +
                                   " EMBALAGEM = :embalagem, " +
                                   " QTUNIT = :qtunit, " +
                                   "CODFILIAL = :codfilial, " +
                                   "QTMINGONDOLA = :qtmingondola, " +
                                   " QTMAXGONDOLA = :qtmaxgondola " +
                             " WHERE CODAUXILIAR = :codauxiliar " +
                                " AND CODFILIAL = :codfilial";
                    Uteis.Log("ProcessaEmbalagem", comando);
                    conn.ExecutaComando(comando, Parametros(codfilial, row));

                }

                count++;

            }


            retorno = retorno + " " + count.ToString() + " itens processados.";

            return retorno;
        }

        /// <summary>
        /// Returns the number of PCEMBALAGEM rows for the branch and CODAUXILIAR; ProcessaEmbalagem
        /// treats only 0 as absent.
        /// </summary>
        public int VerificaEmbalagem(string codfilial, string codauxiliar)

        {

            BancoDados conn = new BancoDados();

            string comando = @"select count(1) cont from pcembalagem where codfilial = :codfilial and codauxiliar = :codauxiliar";

            return Convert.ToInt32(conn.ExecutaComando(comando, new OracleParameter("codfilial", codfilial), new OracleParameter("codauxiliar", codauxiliar)).Rows[0]["cont"].ToString());
        }

        /// <summary>The packaging's values, as the insert and the update above take them.</summary>
        private static OracleParameter[] Parametros(string codfilial, DataRow row)
        {
            // Every value is passed as its ToString text, and codfilial comes from the argument
            // rather than from the row.
            return new[] { new OracleParameter("codauxiliar", row["CODAUXILIAR"].ToString()), new OracleParameter("codprod", row["CODPROD"].ToString()),
                           new OracleParameter("embalagem", row["EMBALAGEM"].ToString()), new OracleParameter("qtunit", row["QTUNIT"].ToString()),
                           new OracleParameter("codfilial", codfilial), new OracleParameter("qtmingondola", row["QTMINGONDOLA"].ToString()),
                           new OracleParameter("qtmaxgondola", row["QTMAXGONDOLA"].ToString()) };
        }
	}
}
