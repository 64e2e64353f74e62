/*
 * Looks up suppliers in pcfornec whose dtexclusao is null, either by exact code or by a fragment
 * of the name. The rows come back as a DataTable named FORNECEDOR, with punctuation stripped from
 * the name and ordered by the stored name.
 */
using System;
using System.Linq;
using System.Data;

namespace BrateVel
{
    public class Fornecedor
    {
        public DataTable RecuperaFornecedorPorCodigo(string codFornec)
        {
            Uteis.Log("RecuperaFornecedor", "Recuperando Fornecedor pelo CodFornec." + codFornec);

            // The pattern removes each punctuation mark together with any spaces before it, so
            // "ACME , LTDA." becomes "ACME LTDA".
            string sql = @"select codfornec,  regexp_replace(fornecedor, '( *[[:punct:]])', '') fornecedor from pcfornec where pcfornec.dtexclusao is null
                             and codfornec = {0}
                             order by pcfornec.fornecedor";
            // A null code produces "codfornec = NULL", which in SQL matches no rows.
            sql = String.Format(sql, Literal(codFornec));
            Uteis.Log("RecuperaFornecedorPorCodigo", "Comando = " + sql);
            BancoDados banco = new BancoDados();
            DataTable dtRetorno = banco.ExecutaComando(sql);
            dtRetorno.TableName = "FORNECEDOR";
            return dtRetorno;
        }

        public DataTable RecuperaFornecedorPorNome(string Nome)
        {
            Uteis.Log("RecuperaFornecedorPorNome", "Recuperando Fornecedor por Nome." + Nome);

            string sql = @"select codfornec,  regexp_replace(fornecedor, '( *[[:punct:]])', '') fornecedor from pcfornec where pcfornec.dtexclusao is null
                            and fornecedor like '%{0}%'
                            order by pcfornec.fornecedor";
            // A null name formats as empty, so the pattern becomes '%%' and returns every supplier
            // not marked as excluded.
            sql = String.Format(sql, Nome == null ? null : Nome.Replace("'", "''"));
            Uteis.Log("RecuperaFornecedorPorNome", "Comando = " + sql);
            BancoDados banco = new BancoDados();
            DataTable dtRetorno = banco.ExecutaComando(sql);
            dtRetorno.TableName = "FORNECEDOR";
            return dtRetorno;
        }

        private static string Literal(string valor)
        {
            return valor == null ? "NULL" : "'" + valor.Replace("'", "''") + "'";
        }
    }
}
