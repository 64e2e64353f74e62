using System;
using System.Data;


namespace BrateVel
{
    public class Bonus
    {
        public DataTable RecuperaCabBonus(string codfilial, string matricula)
        {
            BancoDados BD = new BancoDados();
            DataTable Retorno = BD.ExecutaComando(string.Format(@"select numbonus || decode(obs,null, ' ' || (select distinct f.fornecedor from pcfornec f, pcmov m where f.codfornec = m.codfornec and m.numbonus = b.numbonus) ,'-'||obs) numbonus
                                                                from  pcbonusc b
                                                               where (b.codfuncrm is null or b.codfuncrm = {0})
                                                                 and b.dtfechamento is null
                                                                 and b.dtcancel is null
                                                                 and b.codfilial = '{1}'", matricula, codfilial));
            Retorno.TableName = "PCBONUSC";
            return Retorno;
        }

        public DataTable RecuperaBonus(string codfilial, string matricula)
        {
            BancoDados BD = new BancoDados();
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
                               where (pcbonusc.codfuncrm is null or pcbonusc.codfuncrm = '{1}')
                                 and pcprodut.codprod = pcbonusi.codprod
                                 and pcbonusc.codfilial = pcembalagem.codfilial
                                 and pcbonusc.dtfechamento is null
                                 and pcbonusc.dtcancel is null
                                 and pcbonusc.codfilial = '{0}'
                                 and pcembalagem.codprod = pcprodut.codprod
                                 and pcbonusc.numbonus = pcbonusi.numbonus
                            group by pcbonusc.numbonus,
                                     pcbonusi.codprod,
                                     pcprodut.qtunitcx  
                            order by 1,2";

            DataTable Retorno = BD.ExecutaComando(string.Format(Comando, codfilial, matricula));
            Retorno.TableName = "BONUS";
            return Retorno;
        }

        public DataTable RecuperaBonusCodigo(string numbonus,string codigo)
        {
            BancoDados BD = new BancoDados();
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
                                 and pcbonusc.numbonus = {0}
                                 and pcembalagem.codprod = pcprodut.codprod
                                 and pcbonusc.numbonus = pcbonusi.numbonus
                                 and (pcembalagem.codauxiliar = {1} or pcembalagem.codprod = {1})";

            Uteis.Log("ProcessaBonus", string.Format(Comando, numbonus, codigo));
            DataTable Retorno = BD.ExecutaComando(string.Format(Comando,numbonus,codigo));
            Retorno.TableName = "BONUS";
            return Retorno;
        }

        public DataTable RecuperaBonusDescricao(string numbonus, string descricao)
        {
            BancoDados BD = new BancoDados();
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
                                 and pcbonusc.numbonus = {0}
                                 and pcembalagem.codprod = pcprodut.codprod
                                 and pcbonusc.numbonus = pcbonusi.numbonus
                                 and pcprodut.descricao like '%{1}%'";

            DataTable Retorno = BD.ExecutaComando(string.Format(Comando, numbonus,descricao.ToUpper()));
                Uteis.Log("TETE", string.Format(Comando, numbonus,descricao.ToUpper()));

            Retorno.TableName = "BONUS";
            return Retorno;
        }

        public DataTable RecuperaDivergenciaBonus(string codfilial, string matricula, string numbonus)
        {
            BancoDados BD = new BancoDados();
            string Comando = @"select distinct pcbonusi.codprod, pcprodut.descricao, pcprodut.qtunitcx
                                from pcbonusc, pcbonusi, pcprodut, pcembalagem
                               where (pcbonusc.codfuncrm is null or pcbonusc.codfuncrm = {1})
                                 and pcprodut.codprod = pcbonusi.codprod
                                 and pcbonusc.dtfechamento is null
                                 and pcbonusc.dtcancel is null
                                 and pcbonusc.codfilial = '{0}'
                                 and pcembalagem.codprod = pcprodut.codprod
                                 and pcbonusc.numbonus = pcbonusi.numbonus
                                 and nvl(pcbonusi.qtnf,0) <> ((nvl(pcbonusi.QTENTCX,0) * NVL(PCPRODUT.QTUNITCX,1)) + nvl(pcbonusi.QTENTUN,0))
                                 and pcbonusc.numbonus = {2}";

            DataTable Retorno = BD.ExecutaComando(string.Format(Comando, codfilial, matricula, numbonus));
            Retorno.TableName = "BONUS";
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
                Comando = "update pcbonusc set codfuncrm = {0}, datarm = sysdate where numbonus = {1} and codfilial = '{2}'";
                BD.ExecutaComando(string.Format(Comando, matricula, dr["numbonus"].ToString(), codfilial));

                if (dr["QTENTCX"].ToString() != "" && dr["QTENTUN"].ToString() != "")
                {
                    if (dr["SOMARQT"].ToString() == "N")
                    {
                        Comando = @"UPDATE pcbonusi
                                           SET   qtentcx = {0},
                                                 qtentun = {1},
                                                 qtentrada = ({1}) + ({0} * (SELECT QTUNITCX FROM PCPRODUT WHERE CODPROD = {4})),
                                                 dtvalidade = TO_DATE ('{2}', 'DD/MM/YYYY')
                                         WHERE   numbonus = {3} AND codprod = {4}";
                    }
                    else
                    {
                        Comando = @"UPDATE pcbonusi
                                           SET   qtentcx = NVL(qtentcx,0) + {0},
                                                 qtentun = NVL(qtentun,0) + {1},
                                                 qtentrada = NVL(qtentrada,0) + ({1}) + ({0}  * (SELECT QTUNITCX FROM PCPRODUT WHERE CODPROD = {4})),
                                                 dtvalidade = TO_DATE ('{2}', 'DD/MM/YYYY')
                                         WHERE   numbonus = {3} AND codprod = {4}";
                    }
                           Uteis.Log("ProcessaBonus", string.Format(Comando, dr["QTENTCX"].ToString().Replace(',', '.'),
                                                                             dr["QTENTUN"].ToString().Replace(',', '.'),
                                                                             dr["dtvalidade"].ToString(),
                                                                             dr["numbonus"].ToString(),
                                                                             dr["codprod"].ToString()));
                    BD.ExecutaComando(string.Format(Comando, dr["QTENTCX"].ToString().Replace(',', '.'),
                                                             dr["QTENTUN"].ToString().Replace(',', '.'),
                                                             dr["dtvalidade"].ToString(),
                                                             dr["numbonus"].ToString(),
                                                             dr["codprod"].ToString()));
                    
                }
                else
                {
                    if (dr["SOMARQT"].ToString() == "N")
                        Comando = "update pcbonusi set qtentrada = {0}, dtvalidade = to_date('{1}','DD/MM/YYYY') where numbonus = {2} and codprod = {3}";
                    else
                        Comando = "update pcbonusi set qtentrada = nvl(qtentrada,0) + {0}, dtvalidade = to_date('{1}','DD/MM/YYYY') where numbonus = {2} and codprod = {3}";

                    Uteis.Log("ProcessaBonus", string.Format(Comando, dr["qtentrada"].ToString().Replace(',', '.'),dr["dtvalidade"].ToString(),dr["numbonus"].ToString(),dr["codprod"].ToString()));
                    BD.ExecutaComando(string.Format(Comando, dr["qtentrada"].ToString().Replace(',', '.'),
                                                             dr["dtvalidade"].ToString(),
                                                             dr["numbonus"].ToString(),
                                                             dr["codprod"].ToString()));
                }
                qt++;

            }
            Retorno = Retorno + " " + qt.ToString() + " itens processados.";
            return Retorno;
        }
    }
}
