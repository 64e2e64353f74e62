/*
 * Gives a checker the orders assigned to them in pcpedc.codfuncconf whose checkout is not
 * finalized, limited to items that are not cancelled and have a positive quantity. RecuperaPedidos
 * returns item lines and also stamps the checkout start on the orders it returns;
 * RecuperaPedidosCab returns one line per order. The two product lookups filter by code and by
 * order or load (numcar). They try the code as an auxiliary code first and, only when that finds
 * nothing, as a product code.
 */
using System.Collections.Generic;
using System.Data;
using Oracle.DataAccess.Client;

namespace BrateVel
{
    public class Conferencia
    {
        public DataTable RecuperaPedidos(string matricula)
        {
            BancoDados BD = new BancoDados();
            // Returns one row per item. numcar 0 comes back as an empty string, and any other
            // value as text.
            string Comando = @" select c.numped, 
                                       decode(c.numcar, 0, '', to_char(c.numcar)) numcar,
                                       i.codprod,
                                       i.codauxiliar,
                                       i.qt
                                  from pcpedc c, pcpedi i
                                 where c.codfuncconf = :matricula
                                   and c.dtfinalcheckout is null
                                   and i.dtcancel is null
                                    and nvl(i.qt,0) > 0
                                   and c.numped = i.numped";

            DataTable dt = BD.ExecutaComando(Comando, new OracleParameter("matricula", matricula));

            // The start update runs once per item row, not once per order, so an order with three
            // items is stamped three times. No condition checks an existing dtinicialcheckout, so
            // every call overwrites the start time with the current sysdate.
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                // numped is written into the text directly, taken from the rows just read.
                string AtualizaInicio = string.Format(@"update pcpedc set dtinicialcheckout = sysdate where numped = {0}", dr["numped"].ToString());

                BD.ExecutaComandoNonQuery(AtualizaInicio);
            }

            dt.TableName = "PEDIDOS";
            return dt;
        }

        public DataTable RecuperaPedidosCab(string matricula)
        {
            BancoDados BD = new BancoDados();
            // distinct collapses the item join to one row per order, and only orders with at least
            // one valid item appear.
            string Comando = @" select distinct c.numped, 
                                       decode(c.numcar, 0, '', to_char(c.numcar)) numcar
                                  from pcpedc c, pcpedi i
                                 where c.codfuncconf = :matricula
                                   and c.dtfinalcheckout is null
                                    and i.dtcancel is null
                                    and nvl(i.qt,0) > 0
                                   and c.numped = i.numped";

            DataTable dt = BD.ExecutaComando(Comando, new OracleParameter("matricula", matricula));

            dt.TableName = "PEDIDOSCAB";
            return dt;
        }

        public DataTable RecuperaPedidosProdPed(string matricula, string codigo, string numped)
        {
            BancoDados BD = new BancoDados();
            // Items join pcembalagem on codauxiliar within the order's filial. An item whose
            // auxiliary code has no package row there is never returned, by either pass.
            string Comando = @" select i.codprod, i.codauxiliar, i.qt, p.descricao produto, e.embalagem
                                  from pcpedc c, pcpedi i, pcprodut p, pcembalagem e
                                 where c.codfuncconf = :matricula
                                   and c.dtfinalcheckout is null
                                   and c.numped = i.numped
                                   and p.codprod = i.codprod
                                   and e.codauxiliar = i.codauxiliar
                                   and e.codfilial = c.codfilial
                                   and i.dtcancel is null
                                    and nvl(i.qt,0) > 0";
            List<OracleParameter> parametros = new List<OracleParameter> { new OracleParameter("matricula", matricula) };

            // An empty codigo or numped adds no condition, so with both empty every open item of
            // the matricula is returned.
            if (!string.IsNullOrEmpty(codigo))
            {
                Comando += " and i.codauxiliar = :codigo";
                parametros.Add(new OracleParameter("codigo", codigo));
            }

            if (!string.IsNullOrEmpty(numped))
            {
                Comando += " and c.numped = :numped";
                parametros.Add(new OracleParameter("numped", numped));
            }

            DataTable dt = BD.ExecutaComando(Comando, parametros.ToArray());

            // When the auxiliary code finds no row, the query is rebuilt with the same filters but
            // with codigo compared to codprod. Example: a scanned barcode matches the first pass,
            // while a typed product code such as 1234 finds nothing there and matches here. With
            // an empty codigo, the second query equals the first and simply runs again.
            if (dt.Rows.Count == 0)
            {
                Comando = @" select i.codprod, i.codauxiliar, i.qt, p.descricao produto, e.embalagem
                                  from pcpedc c, pcpedi i, pcprodut p, pcembalagem e
                                 where c.codfuncconf = :matricula
                                   and c.dtfinalcheckout is null
                                   and c.numped = i.numped
                                   and p.codprod = i.codprod
                                   and e.codauxiliar = i.codauxiliar
                                   and e.codfilial = c.codfilial
                                   and i.dtcancel is null
                                    and nvl(i.qt,0) > 0";
                // The parameter list is rebuilt rather than reused, because it must match the
                // placeholders of the new statement.
                parametros = new List<OracleParameter> { new OracleParameter("matricula", matricula) };
                if (!string.IsNullOrEmpty(codigo))
                {
                    Comando += " and i.codprod = :codigo";
                    parametros.Add(new OracleParameter("codigo", codigo));
                }

                if (!string.IsNullOrEmpty(numped))
                {
                    Comando += " and c.numped = :numped";
                    parametros.Add(new OracleParameter("numped", numped));
                }
                dt = BD.ExecutaComando(Comando, parametros.ToArray());
            }

            dt.TableName = "PEDIDOSPRODPED";
            return dt;
        }

        public DataTable RecuperaPedidosProdCar(string matricula, string codigo, string numcar)
        {
            BancoDados BD = new BancoDados();
            // This is the same two-pass lookup as RecuperaPedidosProdPed, but filtered by load
            // number numcar instead of order number.
            string Comando = @" select i.codprod, i.codauxiliar, i.qt, p.descricao produto, e.embalagem
                                  from pcpedc c, pcpedi i, pcprodut p, pcembalagem e
                                 where c.codfuncconf = :matricula
                                   and c.dtfinalcheckout is null
                                   and c.numped = i.numped
                                   and p.codprod = i.codprod
                                   and e.codauxiliar = i.codauxiliar
                                   and e.codfilial = c.codfilial
                                   and i.dtcancel is null
                                    and nvl(i.qt,0) > 0";
            List<OracleParameter> parametros = new List<OracleParameter> { new OracleParameter("matricula", matricula) };

            if (!string.IsNullOrEmpty(codigo))
            {
                Comando += " and i.codauxiliar = :codigo";
                parametros.Add(new OracleParameter("codigo", codigo));
            }

            // numcar is bound as a string and compared with c.numcar; an empty value leaves the
            // load filter off.
            if (!string.IsNullOrEmpty(numcar))
            {
                Comando += " and c.numcar = :numcar";
                parametros.Add(new OracleParameter("numcar", numcar));
            }

            DataTable dt = BD.ExecutaComando(Comando, parametros.ToArray());

            if (dt.Rows.Count == 0)
            {
                Comando = @" select i.codprod, i.codauxiliar, i.qt, p.descricao produto, e.embalagem
                                  from pcpedc c, pcpedi i, pcprodut p, pcembalagem e
                                 where c.codfuncconf = :matricula
                                   and c.dtfinalcheckout is null
                                   and c.numped = i.numped
                                   and p.codprod = i.codprod
                                   and e.codauxiliar = i.codauxiliar
                                   and e.codfilial = c.codfilial
                                   and i.dtcancel is null
                                    and nvl(i.qt,0) > 0";
                parametros = new List<OracleParameter> { new OracleParameter("matricula", matricula) };
                if (!string.IsNullOrEmpty(codigo))
                {
                    Comando += " and i.codprod = :codigo";
                    parametros.Add(new OracleParameter("codigo", codigo));
                }

                if (!string.IsNullOrEmpty(numcar))
                {
                    Comando += " and c.numcar = :numcar";
                    parametros.Add(new OracleParameter("numcar", numcar));
                }
                dt = BD.ExecutaComando(Comando, parametros.ToArray());
            }

            dt.TableName = "PEDIDOSPRODCAR";
            return dt;
        }
    }
}
