/*
 * Serves the conferencing of pre-entry bonuses. pcnfentpreent holds the bonus headers and
 * pcmovpreent their product lines, whose qtconf and dtfimconf record the counted quantity and the
 * end of conferencing. The read methods show only lines of non-cancelled headers whose dtfimconf
 * is still null, in a table named BONUSPREENTRADA. A counted quantity of -1 marks a line not yet
 * counted: the queries produce it from a null qtconf, and the row-based ProcessaBonus turns it
 * back into null. Once a line gets a dtfimconf, either per item or for the whole bonus, it drops
 * out of every query here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Oracle.DataAccess.Client;

namespace BrateVel
{
    public class BonusPreEntrada
    {
        public DataTable RecuperaCabBonus(string codfilial)
        {
            BancoDados BD = new BancoDados();
            // Lists each bonus number with its header obs once, as long as at least one of its
            // lines is still open. distinct removes the repeats that come from several open lines.
            DataTable Retorno = BD.ExecutaComando(@"select distinct pcnfentpreent.numbonus, 
                                                                             pcnfentpreent.obs obs1
	                                                           from pcnfentpreent, pcmovpreent
                                                              where pcnfentpreent.numbonus = pcmovpreent.numbonus
                                                                and pcmovpreent.dtfimconf is null
                                                                and pcnfentpreent.dtcancel is null
                                                                and pcnfentpreent.codfilial = :codfilial", new OracleParameter("codfilial", codfilial));
            Retorno.TableName = "BONUSPREENTRADA";
            return Retorno;
        }

        public DataTable RecuperaBonus(string numbonus)
        {
            BancoDados BD = new BancoDados();
            // regexp_replace drops every character that is not an uppercase letter, digit or
            // space: "LEITE-1L" becomes "LEITE1L". qtentrada is qtconf, or -1 when nothing has
            // been counted yet. The final not-in subquery leaves out a whole bonus when any
            // product appears on more than one of its lines. That subquery counts all lines,
            // regardless of dtfimconf or numtransvenda.
            string Comando = @"select distinct
                                      pcmovpreent.numbonus,
                                      pcmovpreent.codprod,
                                      regexp_replace( pcprodut.descricao, '[^A-Z0-9 ]', '') descricao,
                                      pcprodut.codauxiliar,
                                      pcprodut.codauxiliar2,
                                      regexp_replace(pcprodut.embalagem, '[^A-Z0-9 ]', '') embalagem,
                                      pcprodut.qtunitcx,
                                      pcmovpreent.qt qtnf,
                                      nvl(pcmovpreent.qtconf, -1) qtentrada,
                                      regexp_replace(pcnfentpreent.obs, '[^A-Z0-9 ]', '')  obs1,
                                      pcmovpreent.dtfimconf
                                 from pcnfentpreent, pcmovpreent, pcprodut
                                where pcnfentpreent.numbonus = pcmovpreent.numbonus
                                  and pcmovpreent.codprod = pcprodut.codprod
                                  and pcnfentpreent.numtransent = pcmovpreent.numtransent
                                  and pcmovpreent.numbonus is not null
                                  and pcmovpreent.numtransvenda is null                                  
                                  and pcnfentpreent.dtcancel is null
                                  and pcmovpreent.dtfimconf is null
                                  and pcmovpreent.numbonus not in (select numbonus from (select count(*), numbonus, codprod
                                  from pcmovpreent 
                                  where numbonus is not null
                                  group by numbonus, codprod
                                  having count(*) > 1))";

            // With a null or empty numbonus no bonus filter is added, and open lines of every
            // bonus are returned, from any filial.
            if (!string.IsNullOrEmpty(numbonus))
            {
                // The number goes into the text as a quoted literal, with each single quote
                // doubled.
                Comando += string.Format(@" and pcnfentpreent.numbonus = '{0}'", numbonus.Replace("'", "''"));
            }
            Comando += " order by 1, 2";
            DataTable Retorno = BD.ExecutaComando(Comando);
            Retorno.TableName = "BONUSPREENTRADA";
            return Retorno;
        }

        public DataTable RecuperaBonusCodigo(string numbonus,string codigo)
        {
            BancoDados BD = new BancoDados();
            // Finds the open lines of one bonus whose product matches codigo by product code or by
            // either auxiliary code. Unlike RecuperaBonus, this query neither joins on numtransent
            // nor leaves out bonuses with repeated products. It can therefore return lines that
            // RecuperaBonus hides.
            string Comando = @"select distinct
                                      pcmovpreent.numbonus,
	                                  pcmovpreent.codprod,
                                      regexp_replace( pcprodut.descricao, '[^A-Z0-9 ]', '') descricao,
                                      pcprodut.codauxiliar,
                                      pcprodut.codauxiliar2,
                                      regexp_replace(pcprodut.embalagem, '[^A-Z0-9 ]', '') embalagem,
                                      pcprodut.qtunitcx,
	                                  pcmovpreent.qt qtnf,
	                                  nvl(pcmovpreent.qtconf, -1) qtentrada,
	                                  regexp_replace(pcnfentpreent.obs, '[^A-Z0-9 ]', '')  obs1,
                                      pcmovpreent.dtfimconf
                                 from pcnfentpreent, pcmovpreent, pcprodut
                                where pcnfentpreent.numbonus = pcmovpreent.numbonus
                                  and pcmovpreent.codprod = pcprodut.codprod
                                  and pcmovpreent.numbonus is not null
                                  and pcmovpreent.numtransvenda is null
                                  and pcnfentpreent.dtcancel is null
                                  and pcmovpreent.dtfimconf is null
                                  and pcnfentpreent.numbonus = :numbonus
                                  and (pcprodut.codprod = :codigo or pcprodut.codauxiliar = :codigo or pcprodut.codauxiliar2 = :codigo)
                             order by 1, 2";

            DataTable Retorno = BD.ExecutaComando(Comando, new OracleParameter("numbonus", numbonus), new OracleParameter("codigo", codigo));
            Retorno.TableName = "BONUSPREENTRADA";
            return Retorno;
        }

        public DataTable RecuperaDivergenciaBonus(string numbonus)
        {
            BancoDados BD = new BancoDados();
            // Lists products whose invoiced qt differs from the counted qtconf. A null qt is taken
            // as 0 and a null qtconf as -1, so a line never counted is always listed. Example: qt
            // 10 with qtconf 10 is left out; qt 10 with qtconf 8, or with qtconf null, is listed.
            string Comando = @"select distinct
	                                  pcmovpreent.codprod,
                                      regexp_replace( pcprodut.descricao, '[^A-Z0-9 ]', '') descricao,
                                      regexp_replace(pcprodut.embalagem, '[^A-Z0-9 ]', '') embalagem
                                 from pcnfentpreent, pcmovpreent, pcprodut
                                where pcnfentpreent.numbonus = pcmovpreent.numbonus
                                  and pcmovpreent.codprod = pcprodut.codprod
                                  and pcmovpreent.numtransvenda is null
                                  and pcnfentpreent.dtcancel is null
                                  and pcmovpreent.dtfimconf is null
                                  and nvl(pcmovpreent.qt, 0) <> nvl(pcmovpreent.qtconf, -1)
                                  and pcnfentpreent.numbonus = :numbonus
                             order by 1, 2";

            DataTable Retorno = BD.ExecutaComando(Comando, new OracleParameter("numbonus", numbonus));
            Retorno.TableName = "BONUSPREENTRADA";
            return Retorno;
        }

        /// <summary>
        /// Closes the whole bonus at once by stamping dtfimconf, parsed as dd/mm/yyyy, on every
        /// line of numbonus, counted or not. The returned text is a space, the number and "
        /// processado.".
        /// </summary>
        public string ProcessaBonus(string numbonus, string codfilial, string dtfimconf)
        {
            BancoDados BD = new BancoDados();
            string Retorno = "";
            string comando = @"update pcmovpreent set dtfimconf = to_date(:dtfimconf, 'dd/mm/yyyy') where numbonus = :numbonus";
            BD.ExecutaComando(comando, new OracleParameter("dtfimconf", dtfimconf), new OracleParameter("numbonus", numbonus));

            Retorno = Retorno + " " + numbonus + " processado.";
            return Retorno;
        }

        public string ProcessaBonus(DataTable dt, string matricula, string codfilial)
        {
            BancoDados BD = new BancoDados();
            string Retorno = "";
            string Comando = "";
            int qt = 0;

            foreach (DataRow dr in dt.Rows)
            {
                // A qtentrada of "-1", the marker the queries give an uncounted line, resets
                // qtconf to null and leaves dtfimconf alone, so the line stays open. Any other
                // value stores the count, the matricula and the row's dtfimconf, and that closes
                // the line.
                if (dr["qtentrada"].ToString() == "-1")
                    Comando = "update pcmovpreent set qtconf = null, codfuncconf = :matricula where numbonus = :numbonus and codprod = :codprod";
                else
                    Comando = "update pcmovpreent set qtconf = :qtentrada, codfuncconf = :matricula, dtfimconf = to_date(:dtfimconf, 'dd/mm/yyyy') where numbonus = :numbonus and codprod = :codprod";

                // Only the placeholders present in the chosen statement get parameters; the -1
                // statement has neither qtentrada nor dtfimconf.
                var parametros = new List<OracleParameter> { new OracleParameter("matricula", matricula), new OracleParameter("numbonus", dr["numbonus"].ToString()), new OracleParameter("codprod", dr["codprod"].ToString()) };
                if (dr["qtentrada"].ToString() != "-1")
                {
                    // Commas become dots before the invariant-culture parse, so "2,5" gives 2.5.
                    // An empty value is not "-1", so it reaches this parse and throws
                    // FormatException.
                    parametros.Add(new OracleParameter("qtentrada", Convert.ToDecimal(dr["qtentrada"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture)));
                    parametros.Add(new OracleParameter("dtfimconf", dr["dtfimconf"].ToString()));
                }
                BD.ExecutaComando(Comando, parametros.ToArray());
                qt++;
                // The log entry is written after the update, so a row whose update throws is not
                // logged.
                Uteis.Log("ProcessaBonusPreEntrada", Comando + " - " + dr["numbonus"].ToString() + " - " + dr["codprod"].ToString());
            }
            Retorno = Retorno + " " + qt.ToString() + " itens processados.";
            return Retorno;
        }
    }
}
