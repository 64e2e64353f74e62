using System;
using System.Data;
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
                                  and e.codfilial = '{0}' ";
            comando = string.Format(comando, codfilial);

            BancoDados conn = new BancoDados();
            DataTable dt = conn.ExecutaComando(comando);
            dt.TableName = "ENDERECO";

            return dt;
        }
        public string ProcessaEndereco(string codprod, string codlocal) {

            string comando = "select count(1) cont from pcendereco where codprod = {0} and codendereco = {1}";
            comando = string.Format(comando, codprod, codlocal);
            BancoDados conn = new BancoDados();
            DataTable dt = conn.ExecutaComando(comando);
            
            if (Convert.ToInt32(dt.Rows[0]["cont"].ToString()) == 0) {
            }
            return "";
        }
    }
}
