/*
 * Supplies the client's settings as a one-row DataTable named CONFIGURACOES. Both overloads read
 * the next number from pcconsum.proxnumpesquisa and increment it in the table, so each call
 * consumes one number. The filial overload then reads pcparametrorf and pcparamfilial values for
 * the given filial into fixed columns, one query per setting. Which CONFERENCIACEGA parameter it
 * reads depends on TIPOSEPARACAOCONFERENCIA, which is read just before it.
 */
using System.Data;
using Oracle.DataAccess.Client;

namespace BrateVel
{
    public class Configuracoes
    {
        public DataTable RecuperaConfiguracoes()
        {
            BancoDados BD = new BancoDados();
            // The value is read before the increment, so the caller gets the current number: with
            // 41 stored, the result holds 41 and pcconsum is left at 42. The update has no where
            // clause and applies to every pcconsum row.
            string Comando = "select pcconsum.proxnumpesquisa from pcconsum";
            DataTable Retorno = BD.ExecutaComando(Comando);
            Comando = "update pcconsum set pcconsum.proxnumpesquisa = pcconsum.proxnumpesquisa + 1";
            BD.ExecutaComando(Comando);
            Retorno.TableName = "CONFIGURACOES";
            return Retorno;
        }
        public DataTable RecuperaConfiguracoes(string codfilial)
        {
            // All columns are untyped strings. A setting not found for the filial leaves its cell
            // DBNull, except UTILIZACONFERENCIA, which defaults to "N". The table returned holds
            // exactly one row.
            DataTable dt = new DataTable();
            dt.TableName = "CONFIGURACOES";
            dt.Columns.Add("PROXNUMPESQUISA");
            dt.Columns.Add("ORDEMSEPARACAOPEDIDO");
            dt.Columns.Add("PERCDIVFECHACONFCARREG");
            dt.Columns.Add("UTILIZACONFERENCIA");
            dt.Columns.Add("CONFERENCIACEGA");
            dt.Columns.Add("ERPRETAGUARDA");
            dt.Columns.Add("TIPOSEPARACAOCONFERENCIA");
            dt.Columns.Add("SEPARACAOUNITARIA");
            dt.Columns.Add("CONFERENCIAUNITARIA");
            dt.Columns.Add("TIPOPRECIFICACAO");
            dt.Columns.Add("CONGELARESTOQUEINVENT");
            System.Data.DataRow r = dt.NewRow();
            
            BancoDados BD = new BancoDados();

            string Comando = "select pcconsum.proxnumpesquisa from pcconsum";
            DataTable Retorno = BD.ExecutaComando(Comando);

            // The number is taken and incremented only when pcconsum has a row; otherwise
            // PROXNUMPESQUISA stays DBNull.
            if (Retorno.Rows.Count > 0)
            {
                Comando = "update pcconsum set pcconsum.proxnumpesquisa = pcconsum.proxnumpesquisa + 1";
                BD.ExecutaComando(Comando);
                r["PROXNUMPESQUISA"] = Retorno.Rows[0]["PROXNUMPESQUISA"].ToString();
            }

            Retorno = BD.ExecutaComando("select valor from pcparametrorf where nome = 'UTILIZACONFERENCIA' and codfilial = :codfilial", new OracleParameter("codfilial", codfilial));
            if (Retorno.Rows.Count > 0)
            {
                r["UTILIZACONFERENCIA"] = Retorno.Rows[0]["VALOR"].ToString();
            }
            else
                r["UTILIZACONFERENCIA"] = "N";

            Comando = "select valor from pcparametrorf where nome = 'ORDEMSEPARACAOPEDIDO' and codfilial = :codfilial";
            Retorno = BD.ExecutaComando(Comando, new OracleParameter("codfilial", codfilial));
            if (Retorno.Rows.Count > 0)
            {
                r["ORDEMSEPARACAOPEDIDO"] = Retorno.Rows[0]["VALOR"].ToString();
            }
            
            Comando = "select valor from pcparametrorf where nome = 'PERCDIVFECHACONFCARREG' and codfilial = :codfilial";
            Retorno = BD.ExecutaComando(Comando, new OracleParameter("codfilial", codfilial));
            if (Retorno.Rows.Count > 0)
            {
                r["PERCDIVFECHACONFCARREG"] = Retorno.Rows[0]["VALOR"].ToString();
            }

            // tmp keeps the separation type for the choice below and stays empty when the
            // parameter is missing.
            string tmp = "";
            Comando = "select valor from pcparametrorf where nome = 'TIPOSEPARACAOCONFERENCIA' and codfilial = :codfilial";
            Retorno = BD.ExecutaComando(Comando, new OracleParameter("codfilial", codfilial));
            if (Retorno.Rows.Count > 0)
            {
                r["TIPOSEPARACAOCONFERENCIA"] = Retorno.Rows[0]["VALOR"].ToString();
                tmp = Retorno.Rows[0]["VALOR"].ToString();
            }

            // Only the exact text "Pedido" selects CONFERENCIACEGAPEDIDO. Any other value,
            // including a missing parameter, reads CONFERENCIACEGACARGA.
            if (tmp == "Pedido")
            {
                Comando = "select valor from pcparametrorf where nome = 'CONFERENCIACEGAPEDIDO' and codfilial = :codfilial";
            }
            else {
                Comando = "select valor from pcparametrorf where nome = 'CONFERENCIACEGACARGA' and codfilial = :codfilial"; 
            }
            Retorno = BD.ExecutaComando(Comando, new OracleParameter("codfilial", codfilial));
            if (Retorno.Rows.Count > 0)
            {
                r["CONFERENCIACEGA"] = Retorno.Rows[0]["VALOR"].ToString();
            }

            Comando = "select valor from pcparametrorf where nome = 'SEPARACAOUNITARIA' and codfilial = :codfilial";
            Retorno = BD.ExecutaComando(Comando, new OracleParameter("codfilial", codfilial));
            if (Retorno.Rows.Count > 0)
            {
                r["SEPARACAOUNITARIA"] = Retorno.Rows[0]["VALOR"].ToString();
            }

            Comando = "select valor from pcparametrorf where nome = 'CONFERENCIAUNITARIA' and codfilial = :codfilial";
            Retorno = BD.ExecutaComando(Comando, new OracleParameter("codfilial", codfilial));
            if (Retorno.Rows.Count > 0)
            {
                r["CONFERENCIAUNITARIA"] = Retorno.Rows[0]["VALOR"].ToString();
            }

            Comando = "select valor from pcparametrorf where nome = 'ERPRETAGUARDA' and codfilial = :codfilial";
            Retorno = BD.ExecutaComando(Comando, new OracleParameter("codfilial", codfilial));
            if (Retorno.Rows.Count > 0)
            {
                r["ERPRETAGUARDA"] = Retorno.Rows[0]["VALOR"].ToString();
            }

            // TIPOPRECIFICACAO and CONGELARESTOQUEINVENT come from pcparamfilial rather than from
            // pcparametrorf.
            Comando = "select valor from pcparamfilial where nome = 'FIL_TIPOPRECIFICACAO' and codfilial = :codfilial";
            Retorno = BD.ExecutaComando(Comando, new OracleParameter("codfilial", codfilial));
            if (Retorno.Rows.Count > 0)
            {
                r["TIPOPRECIFICACAO"] = Retorno.Rows[0]["VALOR"].ToString();
            }

            // The name is matched by substring, so several parameters can match. The first row
            // returned is used, and the query sets no order.
            Comando = "select VALOR from pcparamfilial where nome like '%CONGELARESTOQUEINVENT%' and codfilial = :codfilial";
            Retorno = BD.ExecutaComando(Comando, new OracleParameter("codfilial", codfilial));
            if (Retorno.Rows.Count > 0)
            {
                r["CONGELARESTOQUEINVENT"] = Retorno.Rows[0]["VALOR"].ToString();
            }
            dt.Rows.Add(r);
            return dt;
        }

    }
}
