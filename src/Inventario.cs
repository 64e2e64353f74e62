/*
 * Reads and writes inventory-counting data in an Oracle database for the collector. The Recupera*
 * methods run bound-parameter queries and return DataTables with fixed TableName values. These
 * cover store counts (PCMOVLOJA and PCMOVLOJAITEM, typed 'Loja'), general inventories
 * (PCINVENTROT, typed 'Geral') and addresses from PCENDERECO. ProcessaInventario takes counted
 * rows back and adds their quantities to the stored counts row by row, gathering one message per
 * inventory into the string it returns. CriaNovoInventario takes the next inventory number from
 * PCCONSUM and inserts the new inventory's rows inside one transaction. Each method builds its own
 * BancoDados, and the collector's quantity texts are parsed by Quantidade.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Oracle.DataAccess.Client;
using System.Data;

namespace BrateVel
{
    /// <summary>
    /// Has no fields, so calls share no state and can be made in any order.
    /// </summary>
    public class Inventario
    {
        /// <summary>
        /// A quantity sent by the collector, read as the SQL read it when it was written unquoted:
        /// '.' is the decimal mark, and any other text throws FormatException.
        /// </summary>
        private static decimal Quantidade(string valor)
        {
            // NumberStyles.Float admits surrounding white space, a leading sign, a decimal point
            // and an exponent, but no thousands separator. So " 12.5 " gives 12.5, "1e2" gives
            // 100, and "1,250" or an empty text throws.
            return decimal.Parse(valor, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Finds the active address whose parts, joined with '-', equal descricao: deposito 1, rua
        /// 2, predio 3, nivel 4 and apto 5 match "1-2-3-4-5". An address with no product or with
        /// situacao 'I' never matches, and the whole joined text must be equal, so a partial
        /// descricao returns an empty table.
        /// </summary>
        public DataTable RecuperaCodEndereco(string codfilial, string descricao)
        {
            Uteis.Log("ProcessaInventario", "Recuperando o código do endereço para a descricao " + descricao + "...");
            string comando = @"select e.codendereco codlocal,
                                      e.codprod,
                                      e.deposito,
                                      e.rua,
                                      e.predio,
                                      e.nivel,
                                      e.apto,
                                      e.tipoender,
                                      e.tipopal
                                 from pcendereco e
                                where e.codprod is not null
                                  and e.situacao <> 'I' 
                                  and e.codfilial = :codfilial
                                  and e.deposito || '-' || e.rua || '-' || e.predio || '-' || e.nivel || '-' || e.apto = :descricao";

            Uteis.Log("ProcessaInventario", "Comando = " + comando);

            BancoDados bd = new BancoDados();
            // Both values are bound, not spliced into the text, so descricao is compared exactly
            // as passed.
            DataTable dt = bd.ExecutaComando(comando, new OracleParameter("codfilial", codfilial), new OracleParameter("descricao", descricao));
            dt.TableName = "ENDERECO";
            return dt;
        }

        /// <summary>
        /// Returns every active address of the branch, including those with no product, unlike
        /// RecuperaCodEndereco. The constant empty nome column gives it the same columns as
        /// RecuperaEnderecoProd, and all three address queries name their table ENDERECO.
        /// </summary>
        public DataTable RecuperaEndereco(string codfilial)
        {
            string comando = @"select e.codendereco codlocal,
                                      e.codprod,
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
            
            Uteis.Log("ProcessaInventario", "Recuperando os endereços...");
            
            BancoDados bd = new BancoDados();
            DataTable dt = bd.ExecutaComando(comando, new OracleParameter("codfilial", codfilial));
            dt.TableName = "ENDERECO";
            return dt;
        }

        /// <summary>
        /// Returns the active addresses of one product that are also locations of that product in
        /// inventory numinvent, joining PCINVENTROT.codlocal to PCENDERECO.codendereco. Cancelled
        /// inventory entries are left out, and an address listed by several matching inventory
        /// entries appears once per entry.
        /// </summary>
        public DataTable RecuperaEnderecoProd(string codfilial, string codprod, string numinvent)
        {
            string comando = @"select e.codendereco codlocal,
                                      e.codprod,
                                      e.deposito,
                                      e.rua,
                                      e.predio,
                                      e.nivel,
                                      e.apto,
                                      e.tipoender,
                                      e.tipopal,
                                      '' nome
                                 from pcendereco e, pcinventrot i
                                where e.codprod is not null
                                  and e.situacao <> 'I'
                                  and e.codfilial = :codfilial
                                  and e.codprod = :codprod
                                  and i.codprod = e.codprod
                                  and i.codlocal = e.codendereco
                                  and i.numinvent = :numinvent
                                  AND i.DTCANCEL IS NULL";
            
            Uteis.Log("ProcessaInventario", "Recuperando os endereços do produto " + codprod + "...");
            
            BancoDados bd = new BancoDados();
            DataTable dt = bd.ExecutaComando(comando, new OracleParameter("codfilial", codfilial), new OracleParameter("codprod", codprod), new OracleParameter("numinvent", numinvent));
            dt.TableName = "ENDERECO";
            return dt;
        }

        /// <summary>
        /// Builds one list of pending work for a collector from open store movements and open
        /// general inventories of the branch. Each must be assigned to matricula or to no one; a
        /// null assignee matches every collector.
        /// </summary>
        public DataTable RecuperaInventario(string codfilial, string matricula)
        {
            Uteis.Log ("ProcessaInventario", "Recuperando os dados dos inventarios...");
            Uteis.Log ("ProcessaInventario", "Codfilial = " + codfilial + " | Matricula = " + matricula);

            BancoDados bd = new BancoDados();
            // In the store part the row number is partitioned by product alone and ordered by
            // packaging QTUNIT, so with RNK = 1 each product appears once, carrying its smallest
            // packaging. The inner joins drop any product that lacks a packaging or a PCEST row
            // for the movement's branch.
            string comando = @"SELECT *
                                FROM (SELECT L.CODMOVLOJA ID,
                                            P.CODPROD,
                                            0 CODLOCAL,
                                           0 QTREGISTRADA,
                                            0 QTREGISTRADA2,
                                            0 QTREGISTRADA3, 
                                            0 QTAVARIA1,
                                            0 QTAVARIA2,
                                            0 QTAVARIA3,                 
                                            'Loja' TIPO,
                                            'Nao' CONTADO,
                                            '' NOME,
                                            (ROW_NUMBER() OVER(PARTITION BY P.CODPROD ORDER BY E.QTUNIT)) AS RNK
                                        FROM PCMOVLOJAITEM I,
                                            PCPRODUT      P,
                                            PCEMBALAGEM   E,
                                           PCMOVLOJA     L,
                                            PCEST         EST
                                        WHERE I.CODMOVLOJA = L.CODMOVLOJA
                                        AND L.CODFILIAL = :codfilial
                                        AND L.TIPO = 'I'                                      
                                       AND (( L.CODFUNEXPEDICAO = :matricula) OR ( L.CODFUNEXPEDICAO IS NULL))
                                        AND L.DTBAIXA is null
                                        AND I.CODPROD = P.CODPROD
                                        AND E.CODPROD = P.CODPROD
                                        AND EST.CODPROD = P.CODPROD
                                        AND EST.CODFILIAL = L.CODFILIAL)
                                WHERE RNK = 1
                              union all
                             SELECT I.NUMINVENT ID,
                                     P.CODPROD,
                                     TO_NUMBER(I.CODLOCAL) CODLOCAL,
                                    0 QTREGISTRADA,
                                     0 QTREGISTRADA2,
                                     0 QTREGISTRADA3,
                                     0 QTAVARIA1,
                                     0 QTAVARIA2,
                                     0 QTAVARIA3, 
                                     'Geral' TIPOINVENTARIO,
                                    'Nao' CONTADO,
                                     I.NOME,
                                     1 as RNK
                                 FROM PCINVENTROT I, PCPRODUT P
                                 WHERE I.DTATUALIZACAO IS NULL
                                 AND P.CODPROD = I.CODPROD
                                 AND I.DTATUALIZACAO is null
                                 AND I.DTCANCEL is null
                                 AND I.CODFILIAL = :codfilial
                                 AND ((I.CODFUNCMONTAGEM = :matricula) OR (I.CODFUNCMONTAGEM IS NULL))
                             GROUP BY I.NUMINVENT,
                                      P.CODPROD,
                                      I.CODLOCAL,
                                      I.NOME
                              order by 1,2,3";
            
            // In the UNION ALL the first SELECT names the columns, so general rows come back with
            // 'Geral' under TIPO rather than TIPOINVENTARIO. Their text codlocal goes through
            // TO_NUMBER to match the store rows' numeric 0, so it must hold digits. GROUP BY folds
            // repeated inventory, product, location and name rows, and order by 1,2,3 sorts by ID,
            // CODPROD and CODLOCAL.
            DataTable dt = bd.ExecutaComando(comando, new OracleParameter("codfilial", codfilial), new OracleParameter("matricula", matricula));
            dt.TableName = "INVENTARIO";
            Uteis.Log("ProcessaInventario", "Número de registros= " + dt.Rows.Count.ToString());
            return dt;
        }



        /// <summary>
        /// Lists open store counting movements (tipo 'I', no dtbaixa) of the branch. Unlike
        /// RecuperaInventario, a movement with no assigned collector is not returned here, because
        /// a null codfunexpedicao never equals :matricula.
        /// </summary>
        public DataTable RecuperaInventarioCabLoja(string codfilial, string matricula)
        {
            BancoDados bd = new BancoDados();

            DataTable dt = bd.ExecutaComando(@"select m.codmovloja, m.dtcadastro 
                                                               from pcmovloja m 
                                                              where m.codfilial = :codfilial 
                                                                and m.tipo = 'I' 
                                                                and m.dtbaixa is null
                                                                and m.codfunexpedicao = :matricula", new OracleParameter("codfilial", codfilial), new OracleParameter("matricula", matricula));
            dt.TableName = "PCMOVLOJA";
            return dt;
        }

        /// <summary>
        /// Returns one row per product of movement codmovloja, with the smallest-QTUNIT packaging
        /// as in RecuperaInventario. GREATEST(NVL(x,0),0) turns a null or negative stock into 0, so
        /// -3 gives 0 and 7 stays 7. The count columns start at 0 and CONTADO at 'Nao'.
        /// </summary>
        public DataTable RecuperaInventarioItemLoja(string codmovloja)
        {
            BancoDados bd = new BancoDados();

            DataTable dt = bd.ExecutaComando(@"SELECT *
                                                       FROM (SELECT L.CODMOVLOJA ID,
                                                                    P.CODPROD,
                                                                    P.DESCRICAO,
                                                                    E.UNIDADE,
                                                                    E.CODAUXILIAR,
                                                                    E.QTUNIT,
                                                                    GREATEST(NVL(EST.QTESTGER,0), 0) QTESTGER,
                                                                    GREATEST(NVL(EST.QTFRENTELOJA,0), 0) QTFRENTELOJA,
                                                                    0 QTREGISTRADA,
                                                                    0 QTREGISTRADA2,
                                                                    0 QTREGISTRADA3,
                                                                    'Nao' CONTADO,
                                                                    'Loja' TIPOINVENTARIO,
                                                                    (ROW_NUMBER() OVER(PARTITION BY P.CODPROD ORDER BY E.QTUNIT)) AS RNK
                                                                FROM PCMOVLOJAITEM I,
                                                                    PCPRODUT      P,
                                                                    PCEMBALAGEM   E,
                                                                    PCMOVLOJA     L,
                                                                    PCEST         EST
                                                                WHERE I.CODMOVLOJA = L.CODMOVLOJA
                                                                AND L.CODMOVLOJA = :codmovloja
                                                                AND I.CODPROD = P.CODPROD
                                                                AND E.CODPROD = P.CODPROD
                                                                AND EST.CODPROD = P.CODPROD
                                                                AND EST.CODFILIAL = L.CODFILIAL)
                                                        WHERE RNK = 1", new OracleParameter("codmovloja", codmovloja));
            dt.TableName = "ITENS";
            return dt;
        }

        /// <summary>
        /// Lists every barcode of every packaging of the movement's products, sorted by product and
        /// barcode, whereas ITENS carries only the smallest packaging's barcode.
        /// </summary>
        public DataTable RecuperaInventarioEmbLoja(string codmovloja)
        {
            BancoDados bd = new BancoDados();

            DataTable dt = bd.ExecutaComando(@"select i.codprod,
                                                                    e.codauxiliar
                                                               from pcmovlojaitem i, pcmovloja l, pcembalagem e
                                                              where i.codmovloja = l.codmovloja
                                                                and e.codprod = i.codprod
                                                                and l.codmovloja = :codmovloja
                                                           order by i.codprod, e.codauxiliar", new OracleParameter("codmovloja", codmovloja));
            dt.TableName = "ITENS_EMB";
            return dt;
        }

        /// <summary>
        /// Headers of the branch's open general inventories (not applied, not cancelled) assigned
        /// to matricula or to no one. GROUP BY yields one row per distinct NUMINVENT and NOME pair,
        /// so an inventory whose entries carry different names appears once per name.
        /// </summary>
        public DataTable RecuperaInventarioCabGer(string codfilial, string matricula)
        {
            BancoDados bd = new BancoDados();

            DataTable dt = bd.ExecutaComando(@"SELECT I.NUMINVENT, I.NOME
                                                               FROM PCINVENTROT I
                                                              WHERE I.DTATUALIZACAO IS NULL
                                                                AND I.CODFILIAL = :codfilial
                                                                AND ((I.CODFUNCMONTAGEM = :matricula) OR (I.CODFUNCMONTAGEM IS NULL))
                                                                AND I.DTCANCEL is null
                                                             GROUP BY I.NUMINVENT, I.NOME
                                                             ORDER BY I.NUMINVENT", new OracleParameter("codfilial", codfilial), new OracleParameter("matricula", matricula));
            dt.TableName = "PCINVENTROT_CAB";
            Uteis.Log("ProcessaInventario", "RecuperaInventarioCabGer = " + dt.Rows.Count.ToString());
            return dt;
        }

        /// <summary>
        /// Items of one open general inventory, one row per product and location. PCEMBALAGEM and
        /// PCEST act only as filters for the inventory's branch: a product without a packaging or a
        /// stock row there is left out, and GROUP BY folds the extra rows that several packagings
        /// produce.
        /// </summary>
        public DataTable RecuperaInventarioItemGer(string numinvent)
        {
            BancoDados bd = new BancoDados();
                
            DataTable dt = bd.ExecutaComando(@"SELECT I.NUMINVENT ID,
                                                                    P.CODPROD,
                                                                    I.CODLOCAL,
                                                                    0 QTREGISTRADA,
                                                                    0 QTREGISTRADA2,
                                                                    0 QTREGISTRADA3,
                                                                    0 QTAVARIA1,
                                                                    0 QTAVARIA2,
                                                                    0 QTAVARIA3,
                                                                    'Geral' TIPOINVENTARIO,
                                                                    'Nao' CONTADO
                                                                FROM PCINVENTROT I, PCPRODUT P, PCEMBALAGEM E, PCEST EST
                                                                WHERE I.DTATUALIZACAO IS NULL
                                                                AND P.CODPROD = I.CODPROD
                                                                AND E.CODPROD = P.CODPROD
                                                                AND E.CODFILIAL = I.CODFILIAL
                                                                AND EST.CODPROD = P.CODPROD
                                                                AND EST.CODFILIAL = I.CODFILIAL
                                                                AND I.DTATUALIZACAO is null
                                                                AND I.DTCANCEL is null
                                                                AND I.NUMINVENT = :numinvent
                                                           GROUP BY I.NUMINVENT,
                                                                    P.CODPROD,
                                                                    I.CODLOCAL", new OracleParameter("numinvent", numinvent));
            dt.TableName = "PCINVENTROT_IT";
            return dt;
        }

        /// <summary>
        /// Looks up a typed or scanned code inside general inventory numinvent, matching either the
        /// product code or a packaging barcode of the inventory's branch. A product code returns
        /// every packaging of that branch, and with no GROUP BY a product at several locations
        /// repeats each row. An empty table means the code is not in the open inventory.
        /// </summary>
        public DataTable RecuperaProdutoInventarioOnline(string numinvent, string codigo)
        {
            BancoDados bd = new BancoDados();
            
            DataTable dt = bd.ExecutaComando(@"SELECT   P.CODPROD
                                                                    , P.DESCRICAO
                                                                    , E.QTUNIT
                                                                    , E.EMBALAGEM
                                                                FROM PCINVENTROT I, PCPRODUT P, PCEMBALAGEM E
                                                                WHERE I.DTATUALIZACAO IS NULL
                                                                AND P.CODPROD = I.CODPROD
                                                                AND E.CODPROD = P.CODPROD
                                                                AND E.CODFILIAL = I.CODFILIAL
                                                                AND I.DTCANCEL is null
                                                                AND I.NUMINVENT = :numinvent
                                                                AND (   (P.CODPROD = :codigo)
                                                                    OR (E.CODAUXILIAR = :codigo))
                                                            ", new OracleParameter("numinvent", numinvent), new OracleParameter("codigo", codigo));
            dt.TableName = "PCINVENTROT_P";
            return dt;
        }
        /// <summary>
        /// Same lookup for a store movement, but the packaging is not filtered by branch and rows
        /// are sorted by product and barcode. The table name PCINVENTROT_P is the same one the
        /// general lookup uses.
        /// </summary>
        public DataTable RecuperaProdutoInventarioLojaOnline(string codmovloja, string codigo)
        {
            BancoDados bd = new BancoDados();

            DataTable dt = bd.ExecutaComando(@"SELECT   I.CODPROD
                                                                    , E.CODAUXILIAR
                                                                    , P.descricao
                                                                    , E.qtunit
                                                                    , E.EMBALAGEM
                                                                FROM PCMOVLOJA L, PCMOVLOJAITEM I, PCPRODUT P, PCEMBALAGEM E
                                                                WHERE L.CODMOVLOJA = I.CODMOVLOJA
                                                                    AND E.CODPROD = I.CODPROD
                                                                    AND E.CODPROD = P.CODPROD
                                                                    AND L.CODMOVLOJA = :codmovloja
                                                                    AND (   (I.CODPROD = :codigo)
                                                                    OR (E.CODAUXILIAR = :codigo))
                                                            ORDER BY I.CODPROD, E.CODAUXILIAR  ", new OracleParameter("codmovloja", codmovloja), new OracleParameter("codigo", codigo));
            dt.TableName = "PCINVENTROT_P";
            return dt;
        }


        /// <summary>
        /// Every barcode of every product in the inventory, skipping cancelled entries. Applied
        /// entries and the packaging's branch are not filtered, and a product listed at several
        /// locations repeats its barcodes once per location.
        /// </summary>
        public DataTable RecuperaInventarioEmbGer(string numinvent, string matricula)
        {
            BancoDados bd = new BancoDados();


            DataTable dt = bd.ExecutaComando(@"select i.codprod,
                                                                    e.codauxiliar
                                                               from pcinventrot i , pcembalagem e
                                                              where e.codprod = i.codprod
                                                                and i.numinvent = :numinvent
                                                                and i.dtcancel is null
                                                           order by i.codprod, e.codauxiliar", new OracleParameter("numinvent", numinvent));
            dt.TableName = "ITENS_EMB";
            return dt;
        }

        /// <summary>
        /// Returns the number of each open, uncancelled general inventory in the branch that holds
        /// product codigo, one row per inventory entry. An inventory listing the product at several
        /// locations repeats its number, and codigo is compared with codprod only, not with
        /// barcodes.
        /// </summary>
        public DataTable RecuperaProdutoInventario(string codfilial, string codigo)
        {
            BancoDados bd = new BancoDados();


            DataTable dt = bd.ExecutaComando(@"select numinvent 
                                                                from pcinventrot
                                                            where codfilial = :codfilial 
                                                             and codprod = :codigo
                                                             and dtatualizacao is null
                                                             and dtcancel is null", new OracleParameter("codfilial", codfilial), new OracleParameter("codigo", codigo));
            dt.TableName = "ITENS_EMB";
            return dt;
        }


        /// <summary>
        /// Applies a table of counted rows sent back by the collector; each row needs TIPO,
        /// CODINVENTARIO, CODPROD, CODLOCAL and the six quantity columns. TIPO 'Loja' adds to
        /// PCMOVLOJAITEM, and any other value is handled as a general inventory row in PCINVENTROT.
        /// Each row runs its own statements with no transaction opened here, and a failing row is
        /// caught and reported so the loop goes on.
        /// </summary>
        public string ProcessaInventario(DataTable dt, string matricula, string codfilial)
        {
            Uteis.Log("ProcessaInventario", "Iniciando processamento de inventarios...");
            Uteis.Log("ProcessaInventario", "Qtde registros a processar = " + dt.Rows.Count.ToString());

            BancoDados bd = new BancoDados();
            // Gathers one status or error line per inventory and type; the Contains tests below
            // keep repeats out.
            string retorno = "";
            string comando = "";
            string tipoinventario = "";
            string numinvent = "";
            // Counts rows whose update statement ran without throwing, whatever number of database
            // rows it changed.
            int Qtde = 0;

            Uteis.Log("ProcessaInventario", "Qtde registros a processar = " + dt.Rows.Count.ToString());
            foreach (DataRow dr in dt.Rows)
            {
                tipoinventario = dr["TIPO"].ToString();
                numinvent = dr["CODINVENTARIO"].ToString();
                Uteis.Log("ProcessaInventario", "Procesando inventario = " + numinvent + " tipo = " + tipoinventario + " produto = " + dr["CODPROD"].ToString() + " codlocal = " + dr["CODLOCAL"].ToString());
                // The trimmed texts are what Quantidade parses into bound values, while the tests
                // below read the untrimmed column values.
                string valor1 = dr["QTREGISTRADA"].ToString().Trim();
                string valor2 = dr["QTREGISTRADA2"].ToString().Trim();
                string valor3 = dr["QTREGISTRADA3"].ToString().Trim();
                string valor1avaria = dr["QTAVARIA1"].ToString().Trim();
                string valor2avaria = dr["QTAVARIA2"].ToString().Trim();
                string valor3avaria = dr["QTAVARIA3"].ToString().Trim();
                Uteis.Log("ProcessaInventario", ">>>>> Quantidades enviadas pelo Coletor");
                Uteis.Log("ProcessaInventario", "Qtde 1 = " + valor1);
                Uteis.Log("ProcessaInventario", "Qtde 2 = " + valor2);
                Uteis.Log("ProcessaInventario", "Qtde 3  = " + valor3);
                Uteis.Log("ProcessaInventario", "Qtde avaria 1  = " + valor1avaria);
                Uteis.Log("ProcessaInventario", "Qtde avaria 2 = " + valor2avaria);
                Uteis.Log("ProcessaInventario", "Qtde avaria 3 = " + valor3avaria);

                //Se for Loja
                if (tipoinventario == "Loja")
                {
                    Uteis.Log("ProcessaInventario", ">>> Inventário Loja");
                    // {0} is replaced by the SET clause built below, so any other brace added to
                    // this text would have to be doubled for String.Format.
                    comando = @"update pcmovlojaitem i
                                       {0}, 
                                       i.codfuncad = :matricula,
                                       i.dtcadastro = sysdate
                                 where i.codprod = :codprod
                                   and i.codmovloja = :numinvent";
                    try
                    {
                        string setqt = "";
                        // Quantity parameters are added only together with the SET pieces that use
                        // them, so each bind name in the final statement has exactly one
                        // parameter.
                        List<OracleParameter> parametros = new List<OracleParameter> { new OracleParameter("matricula", matricula), new OracleParameter("codprod", dr["CODPROD"].ToString()), new OracleParameter("numinvent", numinvent) };

                        // Verifica se tem quantidade 1, 2 ou 3 a ser enviada para ser atualizada no campo CONTAGEM-1, 2, 3
                        if ((Convert.ToDouble(dr["QTREGISTRADA"]) > 0 && dr["QTREGISTRADA"].ToString().Length <= 6)
                            || (Convert.ToDouble(dr["QTREGISTRADA2"]) > 0 && dr["QTREGISTRADA2"].ToString().Length <= 6)
                            || (Convert.ToDouble(dr["QTREGISTRADA3"]) > 0 && dr["QTREGISTRADA3"].ToString().Length <= 6))
                        {
                            // The count is added to the stored value, and nvl makes a null stored
                            // count start from 0, so null plus 5 gives 5.
                            if (Convert.ToDouble(dr["QTREGISTRADA"]) > 0 && dr["QTREGISTRADA"].ToString().Length <= 6)
                            {
                                setqt = "set i.qtregistrada = nvl(i.qtregistrada,0) + :valor1";
                                parametros.Add(new OracleParameter("valor1", Quantidade(valor1)));
                            }

                            if (Convert.ToDouble(dr["QTREGISTRADA2"]) > 0 && dr["QTREGISTRADA2"].ToString().Length <= 6)
                            {
                                parametros.Add(new OracleParameter("valor2", Quantidade(valor2)));
                                // The first piece opens with 'set' and later ones start with a
                                // comma. With only counts 2 and 3 the clause is "set
                                // i.qtregistrada2 = nvl(i.qtregistrada2,0) + :valor2
                                // ,i.qtregistrada3 = nvl(i.qtregistrada3,0) + :valor3".
                                if (string.IsNullOrEmpty(setqt))
                                {
                                    setqt = "set i.qtregistrada2 = nvl(i.qtregistrada2,0) + :valor2";
                                }
                                else
                                {
                                    setqt = setqt + " ,i.qtregistrada2 = nvl(i.qtregistrada2,0) + :valor2";
                                }
                            }

                            if (Convert.ToDouble(dr["QTREGISTRADA3"]) > 0 && dr["QTREGISTRADA3"].ToString().Length <= 6)
                            {
                                parametros.Add(new OracleParameter("valor3", Quantidade(valor3)));
                                if (string.IsNullOrEmpty(setqt))
                                {
                                    setqt = "set i.qtregistrada3 = nvl(i.qtregistrada3,0) + :valor3";
                                }
                                else
                                {
                                    setqt = setqt + " ,i.qtregistrada3 = nvl(i.qtregistrada3,0) + :valor3";
                                }
                            }
                        }

                        // A count with no quantity to add changes none, but still records who counted
                        // and when.
                        if (string.IsNullOrEmpty(setqt)) setqt = "set i.qtregistrada = i.qtregistrada";

                        // Only fixed clause text from the pieces above is spliced into the
                        // statement; every quantity stays a bound parameter.
                        string comandoInventario = String.Format(comando, setqt);
                        Uteis.Log("ProcessaInventario","Comando = " + comandoInventario);
                        bd.ExecutaComando(comandoInventario, parametros.ToArray());
                        Qtde++;
                    }
                    catch (Exception ex)
                    {
                        // The same message for the same inventory and type is kept once, so many
                        // failing rows of one inventory give one line per distinct error text.
                        string mensagem = "Erro ao atualizar inventário " + numinvent + "(" + tipoinventario + "): " + ex.Message;
                        if (!retorno.Contains(mensagem))
                        {
                            retorno += "Erro ao atualizar inventário " + numinvent + "(" + tipoinventario + "): " + ex.Message + "\r\n";
                        }
                        string exception = ex.Message + Environment.NewLine + ex.StackTrace;
                        Uteis.Log("ProcessaInformacao", "Erro ao processar inventario loja!");
                        Uteis.Log("ProcessaInventario", exception);
                    }
                }
                // Se for geral
                else
                {
                    // Set when CODLOCAL is positive; it selects the update limited to that
                    // location and the extra codlocal parameter.
                    bool IsEnderecado = false;
                    Uteis.Log("ProcessaInventario", ">>> Inventário Geral");
                    // The whole row is inside the try, so a cancelled inventory or a bad location is
                    // reported for that row and the other rows are still processed.
                    try
                    {
                        // Verifica se o numero de inventário está sendo cancelado
                        comando = @"select 1 dtcancel from pcinventrot where numinvent = :numinvent and dtcancel is null";
                        // Any uncancelled entry for numinvent is enough. If none is left, the row
                        // fails with the exception below and no stock or update query runs for it.
                        if (bd.ExecutaComando(comando, new OracleParameter("numinvent", numinvent)).Rows.Count == 0)
                        {
                            throw new Exception("Inventário cancelado ou sem itens.");
                        }


                        // CODLOCAL must be integer text: "0" selects the update of every location
                        // of the product in the inventory, and "15" only location 15. An empty or
                        // non-integer value throws FormatException, which the catch reports for
                        // this row.
                        if (Convert.ToInt32(dr["CODLOCAL"].ToString()) > 0)
                        {
                            comando = @"update pcinventrot i
                                               {0}
                                             where i.codprod = :codprod
                                               and i.numinvent = :numinvent
                                               and i.codfilial = :codfilial
                                               and i.codlocal = :codlocal";
                            Uteis.Log("Update endereco", comando);
                            IsEnderecado = true;
                        }
                        else
                        {
                            // Without a location this statement changes the product's entries at
                            // every location of the inventory, so the same quantity is added to
                            // each of them.
                            comando = @"update pcinventrot i
                                               {0}
                                             where i.codprod = :codprod
                                               and i.numinvent = :numinvent
                                               and i.codfilial = :codfilial";
                        }
                        Uteis.Log("ProcessaInventario","> Endereçamento = " + IsEnderecado.ToString());
                        // Snapshot of the branch's stock for this product. Its first row is read
                        // unconditionally by the log lines before the update, so a product with no
                        // PCEST row in the branch always ends in the catch.
                        DataTable estoque = bd.ExecutaComando(@"SELECT QTESTGER, QTRESERV, QTINDENIZ FROM PCEST WHERE CODPROD = :codprod AND CODFILIAL = :codfilial", new OracleParameter("codprod", dr["CODPROD"].ToString()), new OracleParameter("codfilial", codfilial));

                        string setqt = "";
                        List<OracleParameter> parametros = new List<OracleParameter> { new OracleParameter("codprod", dr["CODPROD"].ToString()), new OracleParameter("numinvent", numinvent), new OracleParameter("codfilial", codfilial) };
                        // Bound only for the addressed update, the one statement text that names
                        // :codlocal.
                        if (IsEnderecado) parametros.Add(new OracleParameter("codlocal", dr["CODLOCAL"].ToString()));
                        if (Convert.ToDouble(dr["QTREGISTRADA"]) > 0)
                        {
                            parametros.Add(new OracleParameter("valor1", Quantidade(valor1)));
                            // Count 1 records its date, adds the quantity, and copies the stock
                            // read above into QTESTGER1, QTRESERV1 and QTINDENIZ1. Those stock
                            // figures are written into the SQL text, and Replace turns a comma
                            // decimal mark into a dot so 12,5 reaches Oracle as 12.5.
                            setqt = String.Format(@"SET I.DATACONT1 = SYSDATE, I.QT1 = nvl(I.QT1,0) + :valor1, ALTEROUCONTAGEM = 'S', QTESTGER1 = {0}, QTRESERV1 = {1}, QTINDENIZ1 = {2}",
                                estoque.Rows[0]["QTESTGER"].ToString().Replace(",", "."),
                                estoque.Rows[0]["QTRESERV"].ToString().Replace(",", "."),
                                estoque.Rows[0]["QTINDENIZ"].ToString().Replace(",", "."));
                        }

                        if (Convert.ToDouble(dr["QTREGISTRADA2"]) > 0)
                        {
                            parametros.Add(new OracleParameter("valor2", Quantidade(valor2)));
                            if (string.IsNullOrEmpty(setqt))
                            {
                                // Only the piece that opens the SET clause assigns
                                // ALTEROUCONTAGEM; the appended forms leave it out because Oracle
                                // rejects a column assigned twice in one SET.
                                setqt = String.Format(@"SET I.DATACONT2 = SYSDATE, I.QT2 = nvl(I.QT2,0) + :valor2, ALTEROUCONTAGEM = 'S', QTESTGER2 = {0}, QTRESERV2 = {1}, QTINDENIZ2 = {2}",
                                    estoque.Rows[0]["QTESTGER"].ToString().Replace(",", "."),
                                    estoque.Rows[0]["QTRESERV"].ToString().Replace(",", "."),
                                    estoque.Rows[0]["QTINDENIZ"].ToString().Replace(",", "."));
                            }
                            else
                            {
                                // With counts 1 and 2 above zero, the clause sets DATACONT1, QT1,
                                // ALTEROUCONTAGEM and the stock columns ending in 1. It then
                                // appends DATACONT2, QT2 and the stock columns ending in 2, with
                                // valor1 and valor2 bound.
                                setqt += String.Format(@", I.DATACONT2 = SYSDATE, I.QT2 = nvl(I.QT2,0) + :valor2, QTESTGER2 = {0}, QTRESERV2 = {1}, QTINDENIZ2 = {2}",
                                    estoque.Rows[0]["QTESTGER"].ToString().Replace(",", "."),
                                    estoque.Rows[0]["QTRESERV"].ToString().Replace(",", "."),
                                    estoque.Rows[0]["QTINDENIZ"].ToString().Replace(",", "."));
                            }
                        }

                        if (Convert.ToDouble(dr["QTREGISTRADA3"]) > 0)
                        {
                            parametros.Add(new OracleParameter("valor3", Quantidade(valor3)));
                            if (string.IsNullOrEmpty(setqt))
                            {
                                setqt = String.Format(@"SET I.DATACONT3 = SYSDATE, I.QT3 = nvl(I.QT3,0) + :valor3, ALTEROUCONTAGEM = 'S', QTESTGER3 = {0}, QTRESERV3 = {1}, QTINDENIZ3 = {2}",
                                   estoque.Rows[0]["QTESTGER"].ToString().Replace(",", "."),
                                   estoque.Rows[0]["QTRESERV"].ToString().Replace(",", "."),
                                   estoque.Rows[0]["QTINDENIZ"].ToString().Replace(",", "."));
                            }
                            else
                            {
                                setqt += String.Format(@", I.DATACONT3 = SYSDATE, I.QT3 = nvl(I.QT3,0) + :valor3, QTESTGER3 = {0}, QTRESERV3 = {1}, QTINDENIZ3 = {2}",
                                  estoque.Rows[0]["QTESTGER"].ToString().Replace(",", "."),
                                  estoque.Rows[0]["QTRESERV"].ToString().Replace(",", "."),
                                  estoque.Rows[0]["QTINDENIZ"].ToString().Replace(",", "."));
                            }
                        }

                        // Damage quantities add to qtavaria1 to qtavaria3 with nvl like the
                        // counts, but record no date and no stock snapshot. Only when a damage
                        // piece opens the clause does it set ALTEROUCONTAGEM.
                        if (Convert.ToDouble(dr["QTAVARIA1"]) > 0)
                        {
                            parametros.Add(new OracleParameter("avaria1", Quantidade(valor1avaria)));
                            if (string.IsNullOrEmpty(setqt))
                            {
                                setqt = "set i.qtavaria1 = nvl(i.qtavaria1,0) + :avaria1, ALTEROUCONTAGEM = 'S' ";
                            }
                            else
                            {
                                setqt = setqt + ", i.qtavaria1 = nvl(i.qtavaria1,0) + :avaria1";
                            }
                        }

                        if (Convert.ToDouble(dr["QTAVARIA2"]) > 0)
                        {
                            parametros.Add(new OracleParameter("avaria2", Quantidade(valor2avaria)));
                            if (string.IsNullOrEmpty(setqt))
                            {
                                setqt = "set i.qtavaria2 = nvl(i.qtavaria2,0) + :avaria2, ALTEROUCONTAGEM = 'S' ";
                            }
                            else
                            {
                                setqt = setqt + ", i.qtavaria2 = nvl(i.qtavaria2,0) + :avaria2";
                            }
                        }

                        if (Convert.ToDouble(dr["QTAVARIA3"]) > 0)
                        {
                            parametros.Add(new OracleParameter("avaria3", Quantidade(valor3avaria)));
                            if (string.IsNullOrEmpty(setqt))
                            {
                                setqt = "set i.qtavaria3 = nvl(i.qtavaria3,0) + :avaria3, ALTEROUCONTAGEM = 'S' ";
                            }
                            else
                            {
                                setqt = setqt + " ,i.qtavaria3 = nvl(i.qtavaria3,0) + :avaria3";
                            }
                        }
                        // With no quantity to add, the row changes nothing.
                        if (string.IsNullOrEmpty(setqt)) setqt = "SET I.QT1 = I.QT1";
                        // Both branches below build the same statement text; they differ only in
                        // the query that reads the current quantities for the log.
                        string comandoInventario = "";
                        // Se produto endereçado, aplica o comando com código do local, caso contrário aplica sem o código do local.
                        if (IsEnderecado)
                        {
                            comandoInventario = String.Format(comando, setqt);

                            // Reads the stored entry before the update only to log its previous
                            // quantities; it changes nothing.
                            string queryLog = "select * from pcinventrot where codprod = :codprod and numinvent = :numinvent and codfilial = :codfilial and codlocal = :codlocal";
                            DataTable dtLog = bd.ExecutaComando(queryLog, 
                                new OracleParameter("codprod", dr["CODPROD"].ToString()),
                                new OracleParameter("numinvent", numinvent),
                                new OracleParameter("codfilial", codfilial),
                                new OracleParameter("codlocal", dr["CODLOCAL"].ToString()));

                            // A missing entry is only logged: the update below then matches no
                            // row, and the item is still counted in Qtde.
                            if (dtLog.Rows.Count == 0)
                            {
                                Uteis.Log("ProcessaInventario", "Registro de inventário não encontrado...");

                            }
                            else
                            {
                                Uteis.Log("ProcessaInventario", ">>>>> Quantidades anteriores");
                                Uteis.Log("ProcessaInventario", "Qtde 1 = " + dtLog.Rows[0]["QT1"].ToString());
                                Uteis.Log("ProcessaInventario", "Qtde 2 = " + dtLog.Rows[0]["QT2"].ToString());
                                Uteis.Log("ProcessaInventario", "Qtde 3  = " + dtLog.Rows[0]["QT3"].ToString());
                                Uteis.Log("ProcessaInventario", "Qtde avaria 1  = " + dtLog.Rows[0]["QTAVARIA1"].ToString());
                                Uteis.Log("ProcessaInventario", "Qtde avaria 2 = " + dtLog.Rows[0]["QTAVARIA2"].ToString());
                                Uteis.Log("ProcessaInventario", "Qtde avaria 3 = " + dtLog.Rows[0]["QTAVARIA3"].ToString());
                            }
                        }
                        else
                        {
                            // Without a location this query may return several entries, and only
                            // the first one's quantities are logged.
                            comandoInventario = String.Format(comando, setqt);

                            string queryLog = "select * from pcinventrot where codprod = :codprod and numinvent = :numinvent and codfilial = :codfilial";
                            DataTable dtLog = bd.ExecutaComando(queryLog,
                                new OracleParameter("codprod", dr["CODPROD"].ToString()),
                                new OracleParameter("numinvent", numinvent),
                                new OracleParameter("codfilial", codfilial));

                            if (dtLog.Rows.Count == 0)
                            {
                                Uteis.Log("ProcessaInventario", "Registro de inventário não encontrado...");

                            }
                            else
                            {
                                Uteis.Log("ProcessaInventario", ">>>>> Quantidades anteriores");
                                Uteis.Log("ProcessaInventario", "Qtde 1 = " + dtLog.Rows[0]["QT1"].ToString());
                                Uteis.Log("ProcessaInventario", "Qtde 2 = " + dtLog.Rows[0]["QT2"].ToString());
                                Uteis.Log("ProcessaInventario", "Qtde 3  = " + dtLog.Rows[0]["QT3"].ToString());
                                Uteis.Log("ProcessaInventario", "Qtde avaria 1  = " + dtLog.Rows[0]["QTAVARIA1"].ToString());
                                Uteis.Log("ProcessaInventario", "Qtde avaria 2 = " + dtLog.Rows[0]["QTAVARIA2"].ToString());
                                Uteis.Log("ProcessaInventario", "Qtde avaria 3 = " + dtLog.Rows[0]["QTAVARIA3"].ToString());
                            }
                        }
                        Uteis.Log("ProcessaInventario", "QtEstGer = " + estoque.Rows[0]["QTESTGER"].ToString());
                        Uteis.Log("ProcessaInventario", "QtReserv = " + estoque.Rows[0]["QTRESERV"].ToString());
                        Uteis.Log("ProcessaInventario", "QtIndeiz = " + estoque.Rows[0]["QTINDENIZ"].ToString());
                        Uteis.Log("ProcessaInventario", "Comando = " + comandoInventario);
                        // Runs the update with the parameters gathered above. Their number depends
                        // on which quantities were above zero and whether a location was given.
                        bd.ExecutaComando(comandoInventario, parametros.ToArray());
                        Qtde++;
                    }
                    catch (Exception ex)
                    {
                        // Same de-duplication as the store branch; the text includes
                        // tipoinventario, so store and general failures under the same number stay
                        // apart.
                        string mensagem = "Erro ao atualizar inventário " + numinvent + "(" + tipoinventario + "): " + ex.Message;
                        if (!retorno.Contains(mensagem))
                        {
                            retorno += "Erro ao atualizar inventário " + numinvent + "(" + tipoinventario + "): " + ex.Message + "\r\n";
                        }
                        string exception = ex.Message + Environment.NewLine + ex.StackTrace;
                        Uteis.Log("ProcessaInformacao", "Erro ao processar inventario loja/deposito!");
                        Uteis.Log("ProcessaInventario", exception);
                    }


                }
                // After each row, a 'processado' line is added once per inventory and type, and
                // only while no error is recorded for them. An error after that line was added
                // leaves both lines in retorno.
                string mstatus = "Inventário " + numinvent + " (" + tipoinventario + ") processado.";
                if (!retorno.Contains(mstatus) && !retorno.Contains("Erro ao atualizar inventário " + numinvent + "(" + tipoinventario))
                {
                    retorno += "Inventário " + numinvent + " (" + tipoinventario + ") processado.";
                    Uteis.Log("ProcessaInventario", "Inventário " + numinvent + " (" + tipoinventario + ") processado.");
                }
            }
            // Two successful rows of general inventory 40 give "Inventário 40 (Geral) processado.
            // 2 itens processados."
            retorno += " " + Qtde.ToString() + " itens processados.";
            Uteis.Log("ProcessaInventario", Qtde.ToString() + " itens processados.");
            return retorno;
        }

        /// <summary>
        /// Creates one general inventory from the rows in dt, each needing CODPROD, NOME, QT and
        /// QTAVARIA. Returns an empty string when every row is inserted and a 'Produto ... em
        /// inventário' message when an insert fails. Throws when an unnamed row's product is
        /// already in an open inventory of the branch, after RollbackTransacao in both failure
        /// cases.
        /// </summary>
        public string CriaNovoInventario(DataTable dt, string matricula, string codfilial)
        {
            Uteis.Log("CriaNovoInventario", "Qtde registros a processar: " + dt.Rows.Count.ToString());

            BancoDados bd = new BancoDados();
            string retorno = "";
            string comando = "";
            // numseq of the inserted rows: 1 for the first row of dt, then 2, 3 and so on.
            int seq = 1;
            int Qtde = 0;


            // The number is taken, with the row locked, in the same transaction as every insert, so
            // two devices never get the same number and a refused product leaves nothing behind.
            bd.IniciarTransacao();
            // The counter read here is this inventory's number and the update below advances it,
            // so a stored 120 makes this inventory 120 and leaves 121 for the next.
            string numinvent = bd.ExecutaComando("select c.proxnuminventrot from pcconsum c for update").Rows[0]["proxnuminventrot"].ToString();
            bd.ExecutaComando("update pcconsum set proxnuminventrot = nvl(proxnuminventrot,0) + 1");

            // codlocal is always '0', so the new inventory carries no location and
            // RecuperaInventario returns it with CODLOCAL 0. The single :qtestger parameter fills
            // both qtestger and qtestger1, and alteroucontagem is always 'S'.
            comando = @"insert into pcinventrot (numinvent,data,codfilial,codfuncmontagem,codlocal,qtestger,codprod,numseq,inventariasomenteavaria,inventavaria,qt1,nome,qtavaria1, alteroucontagem,qtestger1, qtreserv1 , qtindeniz1 )
                        values (                       :numinvent,trunc(sysdate),:codfilial,:matricula,'0',:qtestger,:codprod,:numseq,'N', :inventavaria,:qt,:nome,:qtavaria, 'S', :qtestger, :qtreserv,:qtindeniz)";

            foreach (DataRow dr in dt.Rows)
            {
                DataTable dtEstoque = null;
                DataTable dtVerificaInventario = null;
                try
                {
                    // A product with no PCEST row in the branch makes Rows[0] throw here, which
                    // lands in the catch and yields zero stock rather than a failure.
                    dtEstoque = bd.ExecutaComando(@"select nvl(qtestger,0) QTESTGER, NVL(qtreserv,0) QTRESERV, NVL(qtindeniz,0) QTINDENIZ from pcest where codprod = :codprod and codfilial = :codfilial", new OracleParameter("codprod", dr["CODPROD"].ToString()), new OracleParameter("codfilial", codfilial));
                    Uteis.Log("Estoque", "Estoque: QTESTGER: " + dtEstoque.Rows[0]["qtestger"].ToString().Replace(",", ".") + "QTRESERV: " + dtEstoque.Rows[0]["qtreserv"].ToString().Replace(",", ".") + "QTINDENIZ: " + dtEstoque.Rows[0]["qtindeniz"].ToString().Replace(",", "."));
                }
                catch (Exception)
                {
                    // The fallback uses upper-case column names while the insert reads lower-case
                    // ones. DataTable column lookup falls back to a case-insensitive match, so
                    // both tables work there.
                    dtEstoque = new DataTable();
                    dtEstoque.Columns.Add("QTESTGER");
                    dtEstoque.Columns.Add("QTRESERV");
                    dtEstoque.Columns.Add("QTINDENIZ");
                    DataRow dr1 = dtEstoque.NewRow();
                    dr1["QTESTGER"] = 0;
                    dr1["QTRESERV"] = 0;
                    dr1["QTINDENIZ"] = 0;
                    dtEstoque.Rows.Add(dr1);
                }

                // Only a row without a name is checked for its product already being in an open,
                // uncancelled inventory of the branch; a named row skips the check.
                if (string.IsNullOrEmpty(dr["NOME"].ToString()))
                {
                    string queryCount = @"select count(1) contador from pcinventrot where codprod = :codprod and codfilial = :codfilial and dtatualizacao is null and dtcancel is null";
                    dtVerificaInventario = bd.ExecutaComando(queryCount, new OracleParameter("codprod", dr["CODPROD"].ToString()), new OracleParameter("codfilial", codfilial));
                    Uteis.Log("Estoque", Convert.ToString(dtVerificaInventario.Rows[0]["contador"]));
                    if (Convert.ToDouble(dtVerificaInventario.Rows[0]["contador"]) != 0)
                    {
                        // RollbackTransacao is called before throwing, and the exception is raised
                        // outside any try in this method, so it reaches the caller.
                        bd.RollbackTransacao();
                        throw new Exception("Produto " + dr["CODPROD"].ToString() + " em outro inventario.");
                    }
                }



                try
                {
                    string qtd_avaria = dr["QTAVARIA"].ToString().Trim();
                    // A blank QTAVARIA gives inventavaria 'N' and a damage quantity of 0. Any
                    // other text, even "0", gives 'S' and is parsed by Quantidade.
                    string AlterouContagem = (dr["QTAVARIA"].ToString().Trim() == "") ? "N" : "S";

                    if (string.IsNullOrEmpty(qtd_avaria))
                    {
                        qtd_avaria = "0";
                    }
                    Uteis.Log("Inserido", comando + " - " + numinvent + " - " + dr["CODPROD"].ToString());
                    // Quantidade throws FormatException on an empty or comma-decimal QT. The catch
                    // below reports that with the same product message as any other insert
                    // failure.
                    bd.ExecutaComando(comando,
                        new OracleParameter("numinvent", numinvent),
                        new OracleParameter("codfilial", codfilial),
                        new OracleParameter("matricula", matricula),
                        new OracleParameter("qtestger", dtEstoque.Rows[0]["qtestger"]),
                        new OracleParameter("codprod", dr["CODPROD"].ToString()),
                        new OracleParameter("numseq", seq),
                        new OracleParameter("qt", Quantidade(dr["QT"].ToString().Trim())),
                        new OracleParameter("nome", dr["NOME"].ToString()),
                        new OracleParameter("qtavaria", Quantidade(qtd_avaria)),
                        new OracleParameter("inventavaria", AlterouContagem),
                        new OracleParameter("qtreserv", dtEstoque.Rows[0]["qtreserv"]),
                        new OracleParameter("qtindeniz", dtEstoque.Rows[0]["qtindeniz"]));
                    Qtde++;
                }
                catch (Exception ex)
                {
                    Uteis.Log("CriaNovoInventario - Erro ao inserir", ex.Message);
                    // Stops at the first failing row, so later rows are not tried and the inserted
                    // count is not logged.
                    bd.RollbackTransacao();
                    return String.Format("Produto {0} em inventário", dr["CODPROD"].ToString());
                }
                // seq advances only after a successful insert, since a failure has already
                // returned.
                seq++;
            }
            // Reached only when every row was inserted; with an empty dt, only the counter update
            // runs before this call.
            bd.FinalizarTransacao();
            Uteis.Log("CriaNovoInventario", "Qtde registros a inseridos: " + Qtde.ToString());
            retorno = "";
            return retorno;
        }

        /// <summary>
        /// Returns the whole PCINVENTMAPA table, unfiltered by branch, under the name MAPA.
        /// </summary>
        public DataTable RecuperaLocais()
        {
            BancoDados bd = new BancoDados();
            DataTable dt = bd.ExecutaComando(@"select * from PCINVENTMAPA");
            dt.TableName = "MAPA";
            return dt;
        }
    }
}
