/*
 * Handles store restocking requests kept in the Oracle tables PCMOVLOJA (header) and PCMOVLOJAITEM
 * (items). ProcessaAbastecimentoProduto creates requests, with one header for each storage
 * location and that location's items under it. RecuperaAbastecimentos lists an employee's open
 * requests with an abastecido flag. ProcessaAbastecimento takes that table back with confirmed
 * rows marked 'C', registers their quantities, raises front-of-store stock in PCEST and closes a
 * request once no item is pending. Each method builds its own BancoDados and never starts a
 * transaction, so every statement opens, runs and closes its own connection and stays in place
 * even when a later one fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using Oracle.DataAccess.Client;

namespace BrateVel
{
    public class Abastecimento
    {
        /// <summary>
        /// Held while ProcessaAbastecimentoProduto takes MAX+1 codes and inserts their requests, so
        /// that two calls at once never take the same code.
        /// </summary>
        private static readonly object TravaCodigo = new object();

        /// <summary>
        /// Returns one row per item of each request of type 'R' that is not yet closed (DTBAIXA
        /// null) for the branch and expedition employee. codmotivo comes back empty for the caller
        /// to fill. abastecido is 'N' when QTREGISTRADA is null or 0 and 'S' otherwise.
        /// ProcessaAbastecimento reads these same columns back.
        /// </summary>
        public DataTable RecuperaAbastecimentos(String codfilial, string matricula)
        {
            BancoDados bd = new BancoDados();

            string sql = @"select m.codmovloja, i.codprod, i.qtlancamento, i.qtregistrada, '' codmotivo,
                                      decode(nvl(i.qtregistrada,0),0,'N','S') abastecido
                                 from PCMOVLOJA m, PCMOVLOJAITEM i
                                where m.tipo = 'R'
                                  and m.dtbaixa is null
                                  and m.codmovloja = i.codmovloja
                                  and m.codfilial = :codfilial
                                  and m.codfunexpedicao = :matricula";
            DataTable dtRetorno = bd.ExecutaComando(sql,
                                                    new OracleParameter("codfilial", codfilial),
                                                    new OracleParameter("matricula", matricula));
            dtRetorno.TableName = "ABASTECIMENTO";
            return dtRetorno;
        }

        /// <summary>
        /// Expects rows shaped as RecuperaAbastecimentos returns them, with abastecido set to 'C'
        /// on each confirmed item. Returns "OK" followed by one "ERRO#code#step#" segment per
        /// failure; for example, "OKERRO#15#Itens nao confimados#" means request 15 still has an
        /// unconfirmed row. An exception outside the inner catches replaces the whole text with
        /// "ERRO##" and its message, and the steps already run remain in the database.
        /// </summary>
        public String ProcessaAbastecimento(String codfilial, string matricula, System.Data.DataTable dt)
        {
            String retorno = "OK";
            BancoDados bd = new BancoDados();

            //BUSCA O CODMOVLOJA
            List<String> codigos = new List<String>();
            try
            {
                // Collects distinct request codes in the order they first appear; an empty table
                // yields none and the result stays "OK".
                foreach (DataRow dr in dt.Rows)
                {
                    if (!codigos.Contains(dr["codmovloja"].ToString()))
                    {
                        codigos.Add(dr["codmovloja"].ToString());
                    }
                }

                foreach (String cod in codigos)
                {
                    // A request is handled only if every one of its rows in the table is 'C'. A
                    // single row still 'S' or 'N' skips the whole request and writes nothing for
                    // it.
                    int pendentes = dt.Select(String.Format("codmovloja = {0} and abastecido <> 'C'", cod)).Length;
                    if (pendentes > 0)
                    {
                        retorno += "ERRO#" + cod +"#Itens nao confimados#"; 
                    }
                    else
                    {
                        //ATUALIZA PCMOVLOJAITEM
                        foreach (DataRow dr in dt.Rows)
                        {
                            if (dr["codmovloja"].ToString() == cod && dr["abastecido"].ToString() == "C")
                            {

                                Double qtd = 0;
                                Double anterior = 0;
                                try
                                {
                                    // Reads front-of-store stock before it is increased below, so
                                    // the item row keeps the quantity as it was before restocking,
                                    // and the quantity this item already registered when the
                                    // request is sent again. If a read fails, the value stays 0
                                    // and processing of that row goes on.
                                    qtd = Convert.ToDouble(bd.ExecutaComando("select nvl(qtfrenteloja,0) qtfrenteloja from pcest where codprod = :codprod and codfilial = :codfilial",
                                                                             new OracleParameter("codprod", dr["CODPROD"].ToString()),
                                                                             new OracleParameter("codfilial", codfilial)).Rows[0]["qtfrenteloja"].ToString());
                                    anterior = Convert.ToDouble(bd.ExecutaComando("select nvl(qtregistrada,0) qtregistrada from pcmovlojaitem where codmovloja = :codmovloja and codprod = :codprod",
                                                                                  new OracleParameter("codmovloja", cod),
                                                                                  new OracleParameter("codprod", dr["CODPROD"].ToString())).Rows[0]["qtregistrada"].ToString());
                                }
                                catch (Exception)
                                {
                                    retorno += "ERRO#" + cod + "#qtFrenteLoja#"; 
                                }

                                string motivo = "";
                                // With no motivo code, motivo stays empty. With a code, the text
                                // comes from PCTABDEV entries of type 'CS'; a code with no match
                                // makes Rows[0] throw, which is recorded as a motivo error and
                                // leaves motivo empty.
                                if (!String.IsNullOrEmpty(dr["CODMOTIVO"].ToString()))
                                {
                                    try
                                    {
                                        motivo = bd.ExecutaComando(@"SELECT MOTIVO
                                                                                 FROM PCTABDEV
                                                                                WHERE TIPO = 'CS'
                                                                                  AND CODDEVOL = :coddevol
                                                                             ORDER BY CODDEVOL", 
                                                                   new OracleParameter("coddevol", dr["CODMOTIVO"].ToString())).Rows[0]["MOTIVO"].ToString();
                                    }
                                    catch (Exception)
                                    {
                                        retorno += "ERRO#" + cod + "#motivo#"; 
                                    }
                                }

                                // QTFRENTELOJAATUAL is the stock as the update of PCEST below leaves
                                // it: the old stock plus what this call adds.
                                string sql = @"update pcmovlojaitem
                                                  set QTFRENTELOJAANT = :qtd,
                                                      QTFRENTELOJAATUAL = :qtd + :qtregistrada - :anterior,
                                                      QTREGISTRADA = :qtregistrada,
                                                      CODFUNCAD = :matricula,
                                                      DTCADASTRO = sysdate,
                                                      MOTIVO = :motivo
                                                where codmovloja = :codmovloja
                                                  and codprod = :codprod";

                                try
                                {
                                    // Example: stock 10, earlier registration 0 and new
                                    // QTREGISTRADA 5 give QTFRENTELOJAANT 10 and QTFRENTELOJAATUAL
                                    // 15. A failure here is recorded and the stock update below
                                    // still runs.
                                    bd.ExecutaComando(sql,
                                                      new OracleParameter("qtd", qtd),
                                                      new OracleParameter("qtregistrada", dr["QTREGISTRADA"]),
                                                      new OracleParameter("anterior", anterior),
                                                      new OracleParameter("matricula", matricula),
                                                      new OracleParameter("motivo", motivo),
                                                      new OracleParameter("codmovloja", cod),
                                                      new OracleParameter("codprod", dr["CODPROD"]));
                                }
                                catch (Exception)
                                {
                                    retorno += "ERRO#" + cod + "#comando#";
                                }

                                // Adds only what was not registered before, so sending the same
                                // confirmed row again does not add its quantity a second time.
                                sql = "update pcest set qtfrenteloja = qtfrenteloja + :qtregistrada - :anterior where codprod = :codprod and codfilial = :codfilial";
                                try
                                {
                                    // With stock 10 and 5 registered for the first time, stock
                                    // becomes 15. Sending 5 again reads anterior 5 and leaves 15,
                                    // while sending 7 adds 2.
                                    bd.ExecutaComando(sql,
                                                      new OracleParameter("qtregistrada", dr["QTREGISTRADA"]),
                                                      new OracleParameter("anterior", anterior),
                                                      new OracleParameter("codprod", dr["CODPROD"]),
                                                      new OracleParameter("codfilial", codfilial));
                                }
                                catch (Exception)
                                {
                                    retorno += "ERRO#" + cod + "#PCEST#"; 
                                }
                            }
                        }

                        //BAIXA CASO NAO HAJA PENDENCIA
                        int pendente = 0;
                        try
                        {
                            // Counts this request's items in the database, not just the rows sent,
                            // that have neither a registered quantity nor a motivo; either one
                            // marks an item done. If this query fails, pendente stays 0 and the
                            // request is closed below.
                            pendente = Convert.ToInt32(bd.ExecutaComando("select count(1) cont from pcmovlojaitem where codmovloja = :codmovloja and nvl(qtregistrada,0) = 0 and motivo is null",
                                                                         new OracleParameter("codmovloja", cod)).Rows[0]["cont"].ToString());
                        }
                        catch (Exception)
                        {
                             
                        }
                        
                        if (pendente == 0)
                        {
                            // Setting DTBAIXA removes the request from what RecuperaAbastecimentos
                            // lists. This update has no catch of its own, so a failure goes to the
                            // outer catch and the remaining codes are not processed.
                            bd.ExecutaComando("update pcmovloja set CODFUNBAIXA = :matricula, DTBAIXA = sysdate where codmovloja = :codmovloja",
                                              new OracleParameter("matricula", matricula),
                                              new OracleParameter("codmovloja", cod));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retorno = "ERRO##" + ex.Message;
            }
            return retorno;
        }

        /// <summary>
        /// Creates requests from rows carrying CODPROD, QTD, LOCALABASTECIMENTO and
        /// CODLOCALARMAZENAGEM. It adds a CODIMP column to the caller's table, so a table that
        /// already has one makes Columns.Add throw before the lock is taken. Returns "OK" whenever
        /// it completes; any failure is rethrown after the lock is released, and requests already
        /// inserted stay.
        /// </summary>
        public string ProcessaAbastecimentoProduto(String codfilial, string matricula, System.Data.DataTable dt)
        {
            String retorno = "OK";
            int codmovloja = 0;
            BancoDados bd = new BancoDados();
            String log = "";
            String codauxiliar = "";

            dt.Columns.Add("CODIMP", typeof(int));

            // The lock is taken before the try so that finally releases it only once it is held.
            // It covers the whole method, including the per-row lookups, so concurrent calls in
            // this process run one after another.
            System.Threading.Monitor.Enter(TravaCodigo);
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // The parameter is queried again for every row. When it is on and the location
                    // has no row in PCLOCALARMAZENAGEM, CODIMP stays DBNull, which the inserts
                    // turn into "0".
                    if (USALOCALARMAZENAGEM())
                    {
                        DataTable codImp = ConsultarCodImpressora(codfilial, Convert.ToInt32(dr["CODLOCALARMAZENAGEM"].ToString()));

                        if (codImp.Rows.Count > 0)
                        {
                            dr["CODIMP"] = codImp.Rows[0]["CODIMP"];
                        }
                    }
                    else
                    {
                        dr["CODIMP"] = "0";
                    }
                }

                // Sorting puts each location's rows next to each other, and the grouping below
                // relies on this: a new header starts only when the location differs from the
                // previous row. ToTable returns a new table, so later reads use it.
                DataView dataView = dt.DefaultView;
                dataView.Sort = "CODLOCALARMAZENAGEM ASC";
                dt = dataView.ToTable();

                // Example: locations 3, 1, 3 sort to 1, 3, 3, giving header N for location 1 with
                // one item and header N+1 for location 3 with two items.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (i == 0)
                    {
                        // The next code is MAX+1 read at this moment, under TravaCodigo, so no other
                        // call reads it before this request is inserted. Every change of location
                        // reads it again; this works because the previous request is inserted by then.
                        codmovloja = Convert.ToInt32(bd.ExecutaComando("SELECT NVL(MAX (codmovloja),0) + 1 codmovloja from pcmovloja").Rows[0]["codmovloja"].ToString());
                        Uteis.Log("ProcessaAbastecimentoProduto", codmovloja.ToString());
                    }
                    else if (dt.Rows[i]["CODLOCALARMAZENAGEM"].ToString() != dt.Rows[i - 1]["CODLOCALARMAZENAGEM"].ToString())
                    {
                        codmovloja = Convert.ToInt32(bd.ExecutaComando("SELECT NVL(MAX (codmovloja),0) + 1 codmovloja from pcmovloja").Rows[0]["codmovloja"].ToString());
                    }

                    
                    Produto prod = new Produto();
                    // Rows[0] throws when the product lookup returns no rows, which aborts the
                    // call and keeps the earlier inserts.
                    DataTable codAux = prod.ConsultaProdutoCodigo(codfilial, dt.Rows[i]["CODPROD"].ToString());
                    codauxiliar = codAux.Rows[0]["CODAUXILIAR"].ToString();

                    string sql;

                    if (i == 0)
                    {
                        // The header takes LOCALABASTECIMENTO, location and printer from the first
                        // row of its group. Routine 6101 and type 'R' are fixed; 'R' is the type
                        // RecuperaAbastecimentos filters on.
                        sql = @"INSERT INTO PCMOVLOJA
                                    (CODMOVLOJA, CODFILIAL, TIPO, DTCADASTRO, CODFUNCAD, LOCALABASTECIMENTO, CODROTINA, CODLOCALARMAZENAGEM, CODIMP)
                                    VALUES
                                    (:codmovloja, :codfilial, 'R', sysdate, :matricula, :localabastecimento, 6101, :codlocalarmazenagem, :codimp)";
                        Uteis.Log("Insert pcmovloja i == 0", String.Join(" | ", sql, codmovloja, codfilial, matricula, dt.Rows[i]["LOCALABASTECIMENTO"].ToString(), dt.Rows[i]["CODLOCALARMAZENAGEM"].ToString(), dt.Rows[i]["CODIMP"].ToString()));
                        bd.ExecutaComando(sql,
                                          new OracleParameter("codmovloja", codmovloja),
                                          new OracleParameter("codfilial", codfilial),
                                          new OracleParameter("matricula", matricula),
                                          new OracleParameter("localabastecimento", dt.Rows[i]["LOCALABASTECIMENTO"].ToString()),
                                          new OracleParameter("codlocalarmazenagem", dt.Rows[i]["CODLOCALARMAZENAGEM"].ToString()),
                                          new OracleParameter("codimp", (String.IsNullOrEmpty(dt.Rows[i]["CODIMP"].ToString()) ? "0" : dt.Rows[i]["CODIMP"].ToString())));
                    }
                    else
                    {
                        if (dt.Rows[i]["CODLOCALARMAZENAGEM"].ToString() != dt.Rows[i - 1]["CODLOCALARMAZENAGEM"].ToString())
                        {
                            // This is the same header insert, made for the first row of each later
                            // location group.
                            sql = @"INSERT INTO PCMOVLOJA
                                    (CODMOVLOJA, CODFILIAL, TIPO, DTCADASTRO, CODFUNCAD, LOCALABASTECIMENTO, CODROTINA, CODLOCALARMAZENAGEM, CODIMP)
                                    VALUES
                                    (:codmovloja, :codfilial, 'R', sysdate, :matricula, :localabastecimento, 6101, :codlocalarmazenagem, :codimp)";
                            Uteis.Log("Insert pcmovloja i < 0", String.Join(" | ", sql, codmovloja, codfilial, matricula, dt.Rows[i]["LOCALABASTECIMENTO"].ToString(), dt.Rows[i]["CODLOCALARMAZENAGEM"].ToString(), dt.Rows[i]["CODIMP"].ToString()));
                            bd.ExecutaComando(sql,
                                              new OracleParameter("codmovloja", codmovloja),
                                              new OracleParameter("codfilial", codfilial),
                                              new OracleParameter("matricula", matricula),
                                              new OracleParameter("localabastecimento", dt.Rows[i]["LOCALABASTECIMENTO"].ToString()),
                                              new OracleParameter("codlocalarmazenagem", dt.Rows[i]["CODLOCALARMAZENAGEM"].ToString()),
                                              new OracleParameter("codimp", (String.IsNullOrEmpty(dt.Rows[i]["CODIMP"].ToString()) ? "0" : dt.Rows[i]["CODIMP"].ToString())));
                        }
                    }

                    // Each row becomes one item of the current header. A product repeated within
                    // one location gives two item rows with the same CODMOVLOJA and CODPROD, and
                    // the item updates in ProcessaAbastecimento, which key on those two, would
                    // match both. QTD is bound as text, so Oracle reads it with the ',' decimal
                    // separator that ExecutaComando sets for the session.
                    sql = @"INSERT INTO PCMOVLOJAITEM
                                (CODMOVLOJA, CODPROD, CODAUXILIAR, QTLANCAMENTO, CODFUNCAD, DTCADASTRO)
                                VALUES
                                (:codmovloja, :codprod, :codauxiliar, :qtd, :matricula, sysdate)";
                    
                    Uteis.Log("Insert pcmovlojaitem", String.Join(" | ", sql, codmovloja, dt.Rows[i]["CODPROD"].ToString(), codauxiliar, dt.Rows[i]["QTD"].ToString(), matricula));
                    bd.ExecutaComando(sql,
                                      new OracleParameter("codmovloja", codmovloja),
                                      new OracleParameter("codprod", dt.Rows[i]["CODPROD"].ToString()),
                                      new OracleParameter("codauxiliar", codauxiliar),
                                      new OracleParameter("qtd", dt.Rows[i]["QTD"].ToString()),
                                      new OracleParameter("matricula", matricula));

                    log += " CODPROD: " + dt.Rows[i]["CODPROD"].ToString() + " CODAUXILIAR: " + codauxiliar + " QUANTIDADE: " + dt.Rows[i]["QTD"].ToString() + System.Environment.NewLine + "  ";
                }

                // Written once, after all inserts; a failure part way leaves this summary
                // unwritten.
                Uteis.Log("Quantidade de Itens Inseridos", log);


            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                System.Threading.Monitor.Exit(TravaCodigo);
            }

            return retorno;
        }

        /// <summary>
        /// Reads only the first row of dataTable, for its CODMOVLOJA, so an empty table throws.
        /// Returns the product's item in that request with description, motivo, requested quantity
        /// and packaging. The restocking place is spelled out from 'G' or 'C', and any other code
        /// gives null.
        /// </summary>
        public DataTable ConsultarAbastecimento(String codFilial, String codProd, System.Data.DataTable dataTable)
        {
            BancoDados bd = new BancoDados();
            DataRow dr = dataTable.Rows[0];

            string sql = @"SELECT PCPRODUT.CODPROD, PCPRODUT.DESCRICAO, PCMOVLOJA.CODMOVLOJA, 
                             DECODE(PCMOVLOJA.LOCALABASTECIMENTO, 'G', 'Gondola', 'C', 'Cliente') LOCALABASTECIMENTO, 
                             PCMOVLOJAITEM.MOTIVO, PCMOVLOJAITEM.QTLANCAMENTO, PCPRODUT.EMBALAGEM
                             FROM PCMOVLOJAITEM, PCMOVLOJA, PCPRODUT
                             WHERE PCMOVLOJA.CODMOVLOJA = PCMOVLOJAITEM.CODMOVLOJA
                             AND PCPRODUT.CODPROD = PCMOVLOJAITEM.CODPROD
                             AND PCPRODUT.CODPROD = :codprod
                             AND PCPRODUT.CODFILIAL = :codfilial
                             AND PCMOVLOJA.CODMOVLOJA = :codmovloja";

            DataTable dtRetorno = bd.ExecutaComando(sql,
                                                    new OracleParameter("codprod", codProd),
                                                    new OracleParameter("codfilial", codFilial),
                                                    new OracleParameter("codmovloja", dr["CODMOVLOJA"].ToString()));
            dtRetorno.TableName = "ABASTECIMENTO";
            return dtRetorno;
        }

        public DataTable ConsultarParametroUsaLocalArmazenagem()
        {

            BancoDados bd = new BancoDados();

            // Reads the parameter for branch '99' whatever branch the caller works for; a null
            // value reads as 'N'.
            string sql = @"select nome, nvl(valor, 'N') valor, codfilial from pcparamfilial where nome = 'USALOCALARMAZENAGEM' and codfilial = '99'";
            DataTable dtRetorno = bd.ExecutaComando(sql);
            dtRetorno.TableName = "USALOCALARMAZENAGEM";
            return dtRetorno;
        }

        public bool USALOCALARMAZENAGEM()
        {
            DataTable dt = ConsultarParametroUsaLocalArmazenagem();

            // The setting is on only when a row exists and its value is exactly 'S'; no row or any
            // other value means off.
            if (dt.Rows.Count > 0 && dt.Rows[0]["VALOR"].ToString() == "S")
            {
                return true;
            }
            else 
            {
                return false;
            }       
        }

        public DataTable ConsultarCodImpressora(String codFilial, int codLocal)
        {
            BancoDados bd = new BancoDados();

            // A location without a printer gives CODIMP 0. A location that is not found gives no
            // rows, which the caller checks.
            String sql = @"SELECT NVL(CODIMPRESSORA,0) CODIMP, CODFILIAL, CODLOCAL FROM PCLOCALARMAZENAGEM WHERE CODFILIAL = :codfilial AND CODLOCAL = :codlocal";
            
            Uteis.Log("ConsultarCodImpressora", String.Join(" | ", sql, codFilial, codLocal));

            DataTable dtRetorno = bd.ExecutaComando(sql,
                                                    new OracleParameter("codfilial", codFilial),
                                                    new OracleParameter("codlocal", codLocal));
            dtRetorno.TableName = "PCLOCALARMAZENAGEM";

            return dtRetorno;
        }
    }
}
