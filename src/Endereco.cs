/*
 * RecuperaEnderecoSemProd returns each distinct PCENDERECO row of a branch whose situacao is not
 * 'I', with codprod fixed at 0 and an empty nome, in a table named ENDERECO. ProcessaEndereco
 * counts the PCENDERECO rows for a codprod and codlocal and returns an empty string.
 */
using System;
using System.Data;
using Oracle.DataAccess.Client;
using System.Diagnostics.CodeAnalysis;
using System.Web.Services;

namespace BrateVel
{
	public class Endereco
	{
        public DataTable RecuperaEnderecoSemProd(string codfilial)
        {
            string comando = @"select distinct e.codendereco codlocal,
                                      0 codprod,
                                      e.deposito,
                                      e.rua,
                                      e.predio,
                                      e.nivel,
                                      e.apto,
                                      e.tipoender,
                                      e.tipopal,
                                      '' nome
                                 from pcendereco e
                                where e.situacao <> 'I' 
                                  and e.codfilial = :codfilial ";

            BancoDados conn = new BancoDados();
            // codfilial is bound as a parameter. A branch with no active addresses yields an empty
            // table that is still named ENDERECO.
            DataTable dt = conn.ExecutaComando(comando, new OracleParameter("codfilial", codfilial));
            dt.TableName = "ENDERECO";

            return dt;
        }
        public string ProcessaEndereco(string codprod, string codlocal) {

            string comando = "select count(1) cont from pcendereco where codprod = :codprod and codendereco = :codlocal";
            BancoDados conn = new BancoDados();
            DataTable dt = conn.ExecutaComando(comando, new OracleParameter("codprod", codprod), new OracleParameter("codlocal", codlocal));
            
            if (Convert.ToInt32(dt.Rows[0]["cont"].ToString()) == 0) {
            }
            return "";
        }
    }
}
