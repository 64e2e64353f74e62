using System;
using System.Data;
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

                DataTable result = conn.ExecutaComando(string.Format("select count(1) cont from PCIMPRETIQCOLETOR where codauxiliar = {0} and codfunc = {1}", row["CODAUXILIAR"].ToString(), matricula));

                if (Convert.ToInt32(result.Rows[0]["cont"]) == 0)

                {
                    comando = @"insert into PCIMPRETIQCOLETOR (codauxiliar,codfunc,qtemissaoetiq) values ({0}, {1}, 1)";
                }
                else

                {
                    comando = @"update PCIMPRETIQCOLETOR set qtemissaoetiq = nvl(qtemissaoetiq,0) + 1 where codauxiliar = {0} and codfunc = {1}";
                }
                Uteis.Log("ProcessaEtiqueta", string.Format(comando, row["CODAUXILIAR"].ToString(), matricula));
                conn.ExecutaComando(string.Format(comando, row["CODAUXILIAR"].ToString(), matricula));

                count++;

            }


            retorno = retorno + " " + count.ToString() + " itens processados.";
            Uteis.Log("ProcessaEtiqueta", retorno);
            return retorno;
        }
    }
}
