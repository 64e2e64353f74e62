using System;
using System.Data;

namespace BrateVel
{
    public class BonusPreEntrada
    {
        public DataTable RecuperaCabBonus(string codfilial)
        {
            BancoDados BD = new BancoDados();
            DataTable Retorno = BD.ExecutaComando(string.Format(@"select distinct pcnfentpreent.numbonus, 
                                                                             pcnfentpreent.obs obs1
	                                                           from pcnfentpreent, pcmovpreent
                                                              where pcnfentpreent.numbonus = pcmovpreent.numbonus
                                                                and pcmovpreent.dtfimconf is null
                                                                and pcnfentpreent.dtcancel is null
                                                                and pcnfentpreent.codfilial = '{0}'", codfilial));
            Retorno.TableName = "BONUSPREENTRADA";
            return Retorno;
        }

        public DataTable RecuperaBonus(string numbonus)
        {
            BancoDados BD = new BancoDados();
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

            if (!string.IsNullOrEmpty(numbonus))
            {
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
                                  and pcnfentpreent.numbonus = '{0}'
                                  and (pcprodut.codprod = {1} or pcprodut.codauxiliar = {1} or pcprodut.codauxiliar2 = {1})
                             order by 1, 2";

            DataTable Retorno = BD.ExecutaComando(string.Format(Comando, numbonus, codigo));
            Retorno.TableName = "BONUSPREENTRADA";
            return Retorno;
        }

        public DataTable RecuperaDivergenciaBonus(string numbonus)
        {
            BancoDados BD = new BancoDados();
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
                                  and pcnfentpreent.numbonus = '{0}'
                             order by 1, 2";

            DataTable Retorno = BD.ExecutaComando(string.Format(Comando, numbonus));
            Retorno.TableName = "BONUSPREENTRADA";
            return Retorno;
        }

        public string ProcessaBonus(string numbonus, string codfilial, string dtfimconf)
        {
            BancoDados BD = new BancoDados();
            string Retorno = "";
            string comando = string.Format(@"update pcmovpreent set dtfimconf = to_date('{0}', 'dd/mm/yyyy') where numbonus = {1}", dtfimconf, numbonus);
            BD.ExecutaComando(comando);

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
                if (dr["qtentrada"].ToString() == "-1")
                    Comando = "update pcmovpreent set qtconf = null, codfuncconf = {1} where numbonus = {2} and codprod = {3}";
                else
                    Comando = "update pcmovpreent set qtconf = {0}, codfuncconf = {1}, dtfimconf = {4} where numbonus = {2} and codprod = {3}";

                string tmpdt = (string.IsNullOrEmpty(dr["dtfimconf"].ToString())) ? "null" : string.Format("to_date('{0}', 'dd/mm/yyyy')", dr["dtfimconf"].ToString());

                BD.ExecutaComando(string.Format(Comando, dr["qtentrada"].ToString(), matricula, dr["numbonus"].ToString(), dr["codprod"].ToString(), tmpdt));
                qt++;
                Uteis.Log("ProcessaBonusPreEntrada",string.Format(Comando, dr["qtentrada"].ToString(), matricula, dr["numbonus"].ToString(), dr["codprod"].ToString(), tmpdt));
            }
            Retorno = Retorno + " " + qt.ToString() + " itens processados.";
            return Retorno;
        }
    }
}
