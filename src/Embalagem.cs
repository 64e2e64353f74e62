using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Web.Services;

namespace BrateVel
{
	public class Embalagem
	{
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
                    comando = @"insert into PCEMBALAGEM (CODAUXILIAR,CODPROD,EMBALAGEM,QTUNIT,CODFILIAL,QTMINGONDOLA,QTMAXGONDOLA) values ({0},{1},'{2}',{3},'{4}',{5},{6})";
                    comando = string.Format(comando, row["CODAUXILIAR"].ToString(), row["CODPROD"].ToString(), row["EMBALAGEM"].ToString(), row["QTUNIT"].ToString(), codfilial, row["QTMINGONDOLA"].ToString(), row["QTMAXGONDOLA"].ToString());
                    Uteis.Log("ProcessaEmbalagem", comando);
                    conn.ExecutaComando(comando);
                }
                else
                {
                    Uteis.Log("ProcessaInformacao", "Atualizarndo embalagem, Cod. Auxiliar = " + row["CODAUXILIAR"].ToString());
                    comando = @"Update PCEMBALAGEM set " +
                                   " CODPROD = {1}, " +
                                   " EMBALAGEM = '{2}', " +
                                   " QTUNIT = '{3}', " +
                                   "CODFILIAL = '{4}', " +
                                   "QTMINGONDOLA = '{5}', " +
                                   " QTMAXGONDOLA = '{6}' " +
                             " WHERE CODAUXILIAR = {0} " +
                                " AND CODPROD = {1} " +
                                " AND CODFILIAL = '" + codfilial + "'";
                    comando = string.Format(comando, row["CODAUXILIAR"].ToString(), row["CODPROD"].ToString(), row["EMBALAGEM"].ToString(), row["QTUNIT"].ToString(), codfilial, row["QTMINGONDOLA"].ToString(), row["QTMAXGONDOLA"].ToString());
                    Uteis.Log("ProcessaEmbalagem", comando);
                    conn.ExecutaComando(comando);

                }

                count++;

            }


            retorno = retorno + " " + count.ToString() + " itens processados.";

            return retorno;
        }

        public int VerificaEmbalagem(string codfilial, string codauxiliar)

        {

            BancoDados conn = new BancoDados();

            string comando1 = @"select count(1) cont from pcembalagem where codfilial = '{0}' and codauxiliar = {1}";

            return Convert.ToInt32(conn.ExecutaComando(string.Format(comando1, codfilial, codauxiliar)).Rows[0]["cont"].ToString());
        }
	}
}
