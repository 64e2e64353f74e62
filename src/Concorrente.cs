/*
 * Returns every active pcconcor row (ativo = 'S') with all its columns, in a DataTable named
 * CONCORRENTES.
 */
using System.Data;

namespace BrateVel
{
    public class Concorrente
    {
        public DataTable RecuperaConcorrentes()
        {
            BancoDados BD = new BancoDados();
            string Comando = "select * from pcconcor where ativo = 'S'";
            DataTable Retorno = BD.ExecutaComando(Comando);
            Retorno.TableName = "CONCORRENTES";
            return Retorno;
        }
    }
}
