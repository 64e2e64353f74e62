/*
 * Reads and updates receiving bonuses: pcbonusc holds the bonus headers and pcbonusi the product
 * items. Each method creates its own BancoDados and runs one parameterized query, or one series of
 * updates. It names the returned DataTable PCBONUSC or BONUS so the caller can tell the results
 * apart. The queries only see bonuses that are neither closed (dtfechamento) nor cancelled
 * (dtcancel). The list queries also require the bonus to be unclaimed or already claimed by the
 * given matricula. ProcessaBonus takes back a table shaped like the BONUS results, claims each
 * bonus for the matricula and writes the counted quantities for each product.
 */
using System;
using System.Data;
using System.Globalization;
using Oracle.DataAccess.Client;


namespace BrateVel
{
    public class Bonus
    {
        public DataTable RecuperaCabBonus(string codfilial, string matricula)
        {
            BancoDados BD = new BancoDados();
            // Builds one display label per open bonus. When obs is null, the label is the bonus
            // number, a space and the supplier name taken from the bonus's pcmov rows. Otherwise
            // it is the number, a hyphen and obs. Example: bonus 120 with obs "NF 55" gives
            // "120-NF 55". A bonus with a null codfuncrm is offered to any matricula.
            DataTable Retorno = BD.ExecutaComando(@"select numbonus || decode(obs,null, ' ' || (select distinct f.fornecedor from pcfornec f, pcmov m where f.codfornec = m.codfornec and m.numbonus = b.numbonus) ,'-'||obs) numbonus
                                                                from  pcbonusc b
                                                               where (b.codfuncrm is null or b.codfuncrm = :matricula)
                                                                 and b.dtfechamento is null
                                                                 and b.dtcancel is null
                                                                 and b.codfilial = :codfilial",
                                                  new OracleParameter("matricula", matricula),
                                                  new OracleParameter("codfilial", codfilial));
            Retorno.TableName = "PCBONUSC";
            return Retorno;
        }

        public DataTable RecuperaBonus(string codfilial, string matricula)
        {
            BancoDados BD = new BancoDados();
            // Returns one row per bonus and product. The join with pcembalagem gives one row per
            // package in the bonus's filial, and the group by with max() folds those rows back
            // into one. QTENTCX and QTENTUN are the constant -1 rather than the stored counts.
            // dtvalidade is today plus the product's prazoval in days, as DD/MM/YYYY: prazoval 30
            // gives the date 30 days ahead. Rows are sorted by bonus number, then product code.
            string Comando = @"select distinct
                                     pcbonusc.numbonus,
                                     pcbonusi.codprod,
                                     max(pcbonusi.qtnf) qtnf,
                                     -1 QTENTCX,
                                     -1 QTENTUN,
                                     max(pcbonusi.qtavaria) qtavaria,
                                     max(to_char(trunc(sysdate +  pcprodut.prazoval),'DD/MM/YYYY')) dtvalidade,
                                     max(pcbonusc.obs) obs1,
                                     pcprodut.qtunitcx
                                from pcbonusc, pcbonusi, pcprodut, pcembalagem
                               where (pcbonusc.codfuncrm is null or pcbonusc.codfuncrm = :matricula)
                                 and pcprodut.codprod = pcbonusi.codprod
                                 and pcbonusc.codfilial = pcembalagem.codfilial
                                 and pcbonusc.dtfechamento is null
                                 and pcbonusc.dtcancel is null
                                 and pcbonusc.codfilial = :codfilial
                                 and pcembalagem.codprod = pcprodut.codprod
                                 and pcbonusc.numbonus = pcbonusi.numbonus
                            group by pcbonusc.numbonus,
                                     pcbonusi.codprod,
                                     pcprodut.qtunitcx  
                            order by 1,2";

            DataTable Retorno = BD.ExecutaComando(Comando, new OracleParameter("matricula", matricula), new OracleParameter("codfilial", codfilial));
            Retorno.TableName = "BONUS";
            return Retorno;
        }

        public DataTable RecuperaBonusCodigo(string numbonus,string codigo)
        {
            BancoDados BD = new BancoDados();
            // Looks up a product inside one open bonus by its package auxiliary code or by its
            // product code. Each matching package of the bonus's filial gives a row, so one
            // product can come back several times with different codauxiliar, qtunit and
            // EMBALAGEM. Unlike RecuperaBonus, this query returns the stored QTENTCX and QTENTUN.
            // When the package has no name, EMBALAGEM falls back to unidade, a hyphen and qtunit,
            // e.g. CX-12.
            string Comando = @"select distinct
                                     pcbonusc.numbonus,
                                     pcbonusi.codprod,
                                     pcprodut.descricao,
                                     pcbonusi.qtnf,
                                     pcbonusi.QTENTCX, 
                                     pcbonusi.QTENTUN, 
                                     to_char(trunc(sysdate +  pcprodut.prazoval),'DD/MM/YYYY') dtvalidade,
                                     pcembalagem.codauxiliar,
                                     pcembalagem.qtunit,
                                     nvl(pcembalagem.embalagem,(pcembalagem.unidade ||'-'|| pcembalagem.qtunit)) EMBALAGEM,
                                     pcprodut.qtunitcx
                                 from pcbonusc, pcbonusi, pcprodut, pcembalagem
                                 where pcprodut.codprod = pcbonusi.codprod
                                 and pcbonusc.codfilial = pcembalagem.codfilial
                                 and pcbonusc.dtfechamento is null
                                 and pcbonusc.dtcancel is null
                                 and pcbonusc.numbonus = :numbonus
                                 and pcembalagem.codprod = pcprodut.codprod
                                 and pcbonusc.numbonus = pcbonusi.numbonus
                                 and (pcembalagem.codauxiliar = :codigo or pcembalagem.codprod = :codigo)";

            // The log entry uses the ProcessaBonus tag rather than this method's name, and it is
            // written before the query runs.
            Uteis.Log("ProcessaBonus", Comando + " - " + numbonus + " - " + codigo);
            DataTable Retorno = BD.ExecutaComando(Comando, new OracleParameter("numbonus", numbonus), new OracleParameter("codigo", codigo));
            Retorno.TableName = "BONUS";
            return Retorno;
        }

        public DataTable RecuperaBonusDescricao(string numbonus, string descricao)
        {
            BancoDados BD = new BancoDados();
            // Matches the description by substring: descricao "arroz" is upper-cased and becomes
            // like '%ARROZ%'. Packages are joined by product only, without the filial condition
            // used in RecuperaBonusCodigo. A product with packages in several filiais therefore
            // yields one row per package. The stored counted quantities are not returned here.
            string Comando = @"select distinct
                                     pcbonusc.numbonus,
                                     pcbonusi.codprod,
                                     pcprodut.descricao,
                                     pcbonusi.qtnf,
                                     to_char(trunc(sysdate +  pcprodut.prazoval),'DD/MM/YYYY') dtvalidade,
                                     pcembalagem.codauxiliar,
                                     pcembalagem.qtunit,
                                     nvl(pcembalagem.embalagem,(pcembalagem.unidade ||'-'|| pcembalagem.qtunit)) EMBALAGEM,
                                     pcprodut.qtunitcx
                                 from pcbonusc, pcbonusi, pcprodut, pcembalagem
                                 where pcprodut.codprod = pcbonusi.codprod
                                 and pcbonusc.dtfechamento is null
                                 and pcbonusc.dtcancel is null
                                 and pcbonusc.numbonus = :numbonus
                                 and pcembalagem.codprod = pcprodut.codprod
                                 and pcbonusc.numbonus = pcbonusi.numbonus
                                 and pcprodut.descricao like '%' || :descricao || '%'";

            // ToUpper is called before the query, so a null descricao throws
            // NullReferenceException. The log entry is written only after the query has returned.
            DataTable Retorno = BD.ExecutaComando(Comando, new OracleParameter("numbonus", numbonus), new OracleParameter("descricao", descricao.ToUpper()));
                Uteis.Log("RecuperaBonusDescricao", Comando + " - " + numbonus + " - " + descricao.ToUpper());

            Retorno.TableName = "BONUS";
            return Retorno;
        }

        public DataTable RecuperaDivergenciaBonus(string codfilial, string matricula, string numbonus)
        {
            BancoDados BD = new BancoDados();
            // Lists the products of one bonus whose invoiced qtnf differs from the counted total:
            // boxes times QTUNITCX plus loose units. A missing count is taken as 0 and a missing
            // QTUNITCX as 1. Example: qtnf 50, QTENTCX 4, QTUNITCX 12 and QTENTUN 2 give 48 + 2 =
            // 50, so the product is left out; with QTENTUN 1 the total is 49 and it is listed. An
            // item never counted totals 0, so it is listed whenever qtnf is not 0.
            string Comando = @"select distinct pcbonusi.codprod, pcprodut.descricao, pcprodut.qtunitcx
                                from pcbonusc, pcbonusi, pcprodut, pcembalagem
                               where (pcbonusc.codfuncrm is null or pcbonusc.codfuncrm = :matricula)
                                 and pcprodut.codprod = pcbonusi.codprod
                                 and pcbonusc.dtfechamento is null
                                 and pcbonusc.dtcancel is null
                                 and pcbonusc.codfilial = :codfilial
                                 and pcembalagem.codprod = pcprodut.codprod
                                 and pcbonusc.numbonus = pcbonusi.numbonus
                                 and nvl(pcbonusi.qtnf,0) <> ((nvl(pcbonusi.QTENTCX,0) * NVL(PCPRODUT.QTUNITCX,1)) + nvl(pcbonusi.QTENTUN,0))
                                 and pcbonusc.numbonus = :numbonus";

            DataTable Retorno = BD.ExecutaComando(Comando, new OracleParameter("codfilial", codfilial), new OracleParameter("matricula", matricula), new OracleParameter("numbonus", numbonus));
            Retorno.TableName = "BONUS";
            return Retorno;
        }

        /// <summary>
        /// Each row of dt must carry numbonus, codprod, QTENTCX, QTENTUN, SOMARQT and dtvalidade as
        /// DD/MM/YYYY. It must also carry qtentrada when either the box count or the unit count is
        /// empty. Rows are applied one at a time with no grouping, so the count returned is a count
        /// of rows, not of products or bonuses.
        /// </summary>
        public string ProcessaBonus(DataTable dt, string matricula, string codfilial)
        {
            BancoDados BD = new BancoDados();
            string Retorno = "";
            string Comando = "";
            int qt = 0;

            foreach (DataRow dr in dt.Rows)
            {
                // The header claim runs for every row. A bonus with five items is therefore
                // updated five times, and datarm ends at the time of the last row.
                Comando = "update pcbonusc set codfuncrm = :matricula, datarm = sysdate where numbonus = :numbonus and codfilial = :codfilial";
                BD.ExecutaComando(Comando, new OracleParameter("matricula", matricula), new OracleParameter("numbonus", dr["numbonus"].ToString()), new OracleParameter("codfilial", codfilial));

                // The box/unit path is used only when both counts are present. If either is empty,
                // the row falls back to the single qtentrada value.
                if (dr["QTENTCX"].ToString() != "" && dr["QTENTUN"].ToString() != "")
                {
                    // SOMARQT "N" overwrites the stored counts. Any other value, including empty,
                    // adds to what is stored, and a null stored count is treated as 0. qtentrada
                    // becomes units plus boxes times the product's QTUNITCX: 2 boxes of 12 and 3
                    // units give 27, or add 27 in the adding case.
                    if (dr["SOMARQT"].ToString() == "N")
                    {
                        Comando = @"UPDATE pcbonusi
                                           SET   qtentcx = :qtentcx,
                                                 qtentun = :qtentun,
                                                 qtentrada = (:qtentun) + (:qtentcx * (SELECT QTUNITCX FROM PCPRODUT WHERE CODPROD = :codprod)),
                                                 dtvalidade = TO_DATE (:dtvalidade, 'DD/MM/YYYY')
                                         WHERE   numbonus = :numbonus AND codprod = :codprod";
                    }
                    else
                    {
                        Comando = @"UPDATE pcbonusi
                                           SET   qtentcx = NVL(qtentcx,0) + :qtentcx,
                                                 qtentun = NVL(qtentun,0) + :qtentun,
                                                 qtentrada = NVL(qtentrada,0) + (:qtentun) + (:qtentcx  * (SELECT QTUNITCX FROM PCPRODUT WHERE CODPROD = :codprod)),
                                                 dtvalidade = TO_DATE (:dtvalidade, 'DD/MM/YYYY')
                                         WHERE   numbonus = :numbonus AND codprod = :codprod";
                    }
                           Uteis.Log("ProcessaBonus", Comando + " - " + dr["numbonus"].ToString() + " - " + dr["codprod"].ToString());
                    // Commas are turned into dots and the text is parsed with the invariant
                    // culture, so "1,5" and "1.5" both become 1.5.
                    BD.ExecutaComando(Comando, new OracleParameter("qtentcx", Convert.ToDecimal(dr["QTENTCX"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture)),
                                               new OracleParameter("qtentun", Convert.ToDecimal(dr["QTENTUN"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture)),
                                               new OracleParameter("dtvalidade", dr["dtvalidade"].ToString()),
                                               new OracleParameter("numbonus", dr["numbonus"].ToString()),
                                               new OracleParameter("codprod", dr["codprod"].ToString()));
                    
                }
                else
                {
                    // This is the same replace-or-add choice as above, but on qtentrada alone;
                    // QTENTCX and QTENTUN are left untouched.
                    if (dr["SOMARQT"].ToString() == "N")
                        Comando = "update pcbonusi set qtentrada = :qtentrada, dtvalidade = to_date(:dtvalidade,'DD/MM/YYYY') where numbonus = :numbonus and codprod = :codprod";
                    else
                        Comando = "update pcbonusi set qtentrada = nvl(qtentrada,0) + :qtentrada, dtvalidade = to_date(:dtvalidade,'DD/MM/YYYY') where numbonus = :numbonus and codprod = :codprod";

                    Uteis.Log("ProcessaBonus", Comando + " - " + dr["numbonus"].ToString() + " - " + dr["codprod"].ToString());
                    // An empty or non-numeric qtentrada throws FormatException here, which stops
                    // the loop at that row.
                    BD.ExecutaComando(Comando, new OracleParameter("qtentrada", Convert.ToDecimal(dr["qtentrada"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture)),
                                               new OracleParameter("dtvalidade", dr["dtvalidade"].ToString()),
                                               new OracleParameter("numbonus", dr["numbonus"].ToString()),
                                               new OracleParameter("codprod", dr["codprod"].ToString()));
                }
                qt++;

            }
            // The result starts with a space: three rows give " 3 itens processados.", and an
            // empty table gives " 0 itens processados.".
            Retorno = Retorno + " " + qt.ToString() + " itens processados.";
            return Retorno;
        }
    }
}
