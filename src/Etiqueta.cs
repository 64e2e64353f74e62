/*
 * Counts label emissions in PCIMPRETIQCOLETOR per CODAUXILIAR and user. For each input row it
 * inserts a row with qtemissaoetiq 1 or, if one exists, adds 1, and it returns how many rows it
 * handled.
 */
using System;
using System.Data;
using Oracle.DataAccess.Client;
using System.Diagnostics.CodeAnalysis;

namespace BrateVel
{
    public class Etiqueta
    {
        public string ProcessaEtiqueta(DataTable dt, string matricula)
        {

            BancoDados conn = new BancoDados();
            string retorno = "";
            string comando = "";
            int count = 0;

            foreach (DataRow row in dt.Rows)

            {

                DataTable result = conn.ExecutaComando("select count(1) cont from PCIMPRETIQCOLETOR where codauxiliar = :codauxiliar and codfunc = :matricula", new OracleParameter("codauxiliar", row["CODAUXILIAR"].ToString()), new OracleParameter("matricula", matricula));

                if (Convert.ToInt32(result.Rows[0]["cont"]) == 0)

                {
                    comando = @"insert into PCIMPRETIQCOLETOR (codauxiliar,codfunc,qtemissaoetiq) values (:codauxiliar, :matricula, 1)";
                }
                else

                {
                    // nvl treats an empty counter as 0, so it becomes 1. A CODAUXILIAR listed
                    // twice in one call is inserted first and then raised to 2.
                    comando = @"update PCIMPRETIQCOLETOR set qtemissaoetiq = nvl(qtemissaoetiq,0) + 1 where codauxiliar = :codauxiliar and codfunc = :matricula";
                }
                Uteis.Log("ProcessaEtiqueta", comando + " - " + row["CODAUXILIAR"].ToString() + " - " + matricula);
                conn.ExecutaComando(comando, new OracleParameter("codauxiliar", row["CODAUXILIAR"].ToString()), new OracleParameter("matricula", matricula));

                count++;

            }


            retorno = retorno + " " + count.ToString() + " itens processados.";
            Uteis.Log("ProcessaEtiqueta", retorno);
            return retorno;
        }
    }
}
