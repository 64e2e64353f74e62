/*
 * Serves a picking and checking flow against an Oracle database through BancoDados.
 * RecuperaSeparacaoConf reads the open work of one employee at one branch and stamps the start of
 * picking. ProcessaSeparacao takes that table back with picked quantities filled in and records
 * them. A per-branch value in pcparametrorf picks, in both methods, between working by order
 * (pcpedc/pcpedi) and by load (pccarreg/pccarregi). On the order path, inside one transaction,
 * picked amounts are spread over an item's packaging lines and the order header gets its times;
 * then, depending on the user's cut permission, RealizarCortePedido lowers quantities, records
 * cuts and calls AlterarReservaPedido, or InserePCNFCAN_PCNFCANITEM records a full cancellation.
 * The Codfunc field carries the checker code from each cut line to the reserve call that follows
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Oracle.DataAccess.Client;

namespace BrateVel
{
    /// <summary>
    /// Reads and writes picking and checking data for one employee at one branch. Every value
    /// placed in SQL text goes through NumeroSql or TextoSql first, or comes from a column the
    /// database returned; the picked quantities are bound as parameters.
    /// </summary>
    public class SeparacaoConf
    {
        /// <summary>
        /// Checker code of the cut line being handled. RealizarCortePedido writes it just before
        /// calling AlterarReservaPedido, which sends it as pnCODFUNC; that write and this
        /// initializer are its only assignments. As an instance field it keeps the last value
        /// across calls on the same object and starts as an empty string.
        /// </summary>
        private string Codfunc = "";

        /// <summary>
        /// Checks that valor parses as a number with invariant culture and returns it unchanged, so
        /// the caller's own text goes into the SQL, not a normalized form. NumberStyles.Float
        /// allows surrounding spaces, a leading sign, a dot as decimal point and an exponent, but
        /// no thousands separator: "12" and "-1.5" pass, while "1,5", "" and null throw
        /// FormatException.
        /// </summary>
        private static string NumeroSql(string valor)
        {
            decimal numero;
            if (valor == null || !decimal.TryParse(valor, NumberStyles.Float, CultureInfo.InvariantCulture, out numero))
                throw new FormatException(string.Format("Valor numérico inválido: {0}", valor));
            // The parsed decimal is discarded; only the successful parse matters.
            return valor;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, for example
        /// D'Agua becomes D''Agua. Null becomes an empty string rather than an exception.
        /// </summary>
        private static string TextoSql(string valor)
        {
            return (valor ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Returns the SEPARACAOCONF table of open work for employee matricula at branch codfilial,
        /// then stamps dtinicialsep with the database time on the matching orders and their items.
        /// The branch setting decides whether rows are order items or load items; both queries
        /// return the columns ProcessaSeparacao reads, such as NUMPED, NUMCAR, CODPROD, QT,
        /// QTSEPARADA, QTAPANHA and DTFINALSEP. A non-numeric matricula throws FormatException
        /// before any query runs.
        /// </summary>
        public System.Data.DataTable RecuperaSeparacaoConf(string codfilial, string matricula)
        {
            // Both arguments are cleaned first because they are formatted into every statement
            // below: the branch as quoted text, the employee code as a bare number.
            codfilial = TextoSql(codfilial);
            matricula = NumeroSql(matricula);
            BancoDados bd = new BancoDados();
            // Stays empty when the branch has no TIPOSEPARACAOCONFERENCIA row, which sends the
            // method to the load query.
            string TipoSeparacao = "";
            string commandexecute1 = @"select valor from pcparametrorf where nome = 'TIPOSEPARACAOCONFERENCIA' and codfilial = '{0}'";
            System.Data.DataTable dt1 = bd.ExecutaComando(string.Format(commandexecute1, codfilial));
            // Only the first row is used if the branch has more than one.
            if (dt1.Rows.Count > 0)
            {
                // Upper-cased here so that any casing of "Pedido" selects the order query, as in
                // ProcessaSeparacao.
                TipoSeparacao = dt1.Rows[0]["VALOR"].ToString().ToUpper();
            }

            Uteis.Log("RecuperaSeparacaoConf", "Recuperando separações e conferência...");
            string sCommandSelect;
            DataTable dt;
            if (TipoSeparacao.ToUpper() == "PEDIDO")
            {
                
                // Order items the employee is assigned to as picker or as checker, in positions L
                // or M, whose order has not finished picking. QTAPANHA and the four date columns
                // come back as 0 or empty text for the client to fill in. Joining pcembalagem on
                // codauxiliar and branch yields one row per matching packaging record, and the
                // outer join to the UTILIZACONFERENCIAPEDIDOBALCAO setting lets nvl fall back to
                // 'N' for a branch without it, so the checkout conditions of SITUACAO do not apply
                // there.
                sCommandSelect = @" select c.numped,
                                       c.numcar,
                                       i.codauxiliar,
                                       i.codprod,
                                       d.descricao departamento,
                                       s.descricao secao,
                                       p.pesobruto * i.qt peso,
                                       i.qt,
                                       (select max(m.qtunit)
                                        from pcembalagem m
                                        where m.codprod = i.codprod and
                                              m.codfilial = c.codfilial) qtunitemb,
                                       i.qtseparada,
                                       0 qtapanha,
                                       '' dtinicialsep,
                                       '' dtfinalsep,
                                       '' dtinicialconf,
                                       '' dtfinalconf,
                                       c.codfuncsep,
                                       c.codfuncconf,
                                       CASE
                                         WHEN c.codfuncsep is null THEN
                                          'Conferência não atribuída'
                                         WHEN c.dtinicialsep is null THEN
                                          'Conferência não iniciada'
                                         WHEN c.dtfinalsep is null THEN
                                          'Conferência em andamento'
                                         WHEN c.codfuncconf is null and nvl(param.valor, 'N') = 'S' THEN
                                          'Conferência não atribuída'
                                         WHEN c.dtinicialcheckout is null and nvl(param.valor, 'N') = 'S' THEN
                                          'Conferência não iniciada'
                                         WHEN c.dtfinalcheckout is null and nvl(param.valor, 'N') = 'S' THEN
                                          'Conferência em andamento'
                                         ELSE
                                          CASE
                                            WHEN (i.qt) <> (i.qtseparada) THEN
                                             'Conferência Pendente'
                                            WHEN (i.qt) <> (i.qtapanha) and nvl(param.valor, 'N') = 'S' THEN
                                             'Conferência Pendente'
                                            ELSE
                                             'Aguardando Faturamento'
                                          END
                                       END SITUACAO,
                                       TO_NUMBER(ROW_NUMBER()
                                                 OVER(PARTITION BY i.codauxiliar ORDER BY c.data,
                                                      c.hora,
                                                      c.minuto)) AS PRIORIDADE,
                                       p.descricao,
                                       e.embalagem
                                  from pcpedc c,
                                       pcpedi i,
                                       pcprodut p,
                                       pcdepto d,
                                       pcsecao s,
                                       pcclient cl,
                                       pcembalagem e,
                                       (select CODFILIAL, VALOR
                                          from pcparamfilial
                                         where nome = 'UTILIZACONFERENCIAPEDIDOBALCAO') PARAM
                                 where c.numped = i.numped
                                   and c.posicao in ('L', 'M')
                                   and p.codprod = i.codprod
                                   and p.codepto = d.codepto
                                   and p.codsec = s.codsec
                                   and c.codcli = cl.codcli
                                   and c.codfilial = param.codfilial(+)
                                   and (c.codfuncsep = {1} or c.codfuncconf = {1})
                                   and e.codauxiliar = i.codauxiliar
                                   and e.codfilial = c.codfilial
                                   and c.dtfinalsep is null 
                                   and c.codfilial = '{0}'";

                // SITUACAO takes the first CASE branch that matches; for example an order with
                // codfuncsep and dtinicialsep set and dtfinalsep still null reads 'Conferência em
                // andamento'. PRIORIDADE numbers the rows sharing a codauxiliar by order date,
                // hour and minute, so the oldest order for that code gets 1.
                Uteis.Log("RecuperaSeparacaoConf", string.Format(sCommandSelect, codfilial, matricula));
                dt = bd.ExecutaComando(string.Format(sCommandSelect, codfilial, matricula));
                // Both branches give the table the same name, so the caller sees SEPARACAOCONF
                // whichever query ran.
                dt.TableName = "SEPARACAOCONF";
            }
            else
            {
                // Load items whose check is assigned to the employee and not yet finished, on
                // loads that are not cancelled. The branch plays no part in this filter, only
                // matricula. Constant columns (numped 0, peso 0, prioridade 1, a fixed SITUACAO
                // and empty dates) give these rows the same names the order query returns, and
                // codfuncconf is repeated as codfuncsep.
                sCommandSelect = @"SELECT   0 numped,
                                     null codauxiliar,
                                     pccarreg.numcar,
                                     pccarregi.codprod,
                                     pccarregi.qt,
                                     0 qtapanha,
                                     pccarregi.qtseparada,
                                     pccarregi.codfuncconf,
                                     pcprodut.descricao,
                                     d.descricao departamento,
                                     s.descricao secao,
                                     pcprodut.embalagem,
                                     'Conferência não iniciada' AS situacao,
                                     0 peso,
                                    1 prioridade,
                                      '' dtinicialsep,
                                       '' dtfinalsep,
                                       '' dtinicialconf,
                                       '' dtfinalconf,
                                    pccarregi.codfuncconf,
                                    pccarregi.codfuncconf codfuncsep
                              FROM   pccarregi,
                                     pccarreg,
                                     pcprodut,
                                      pcdepto d,
                                      pcsecao s
                             WHERE       pccarregi.codfuncconf = {0}
                                     AND pccarregi.numcar = pccarreg.numcar
                                     AND pcprodut.codprod = pccarregi.codprod
                                     AND pccarreg.dt_cancel IS NULL
                                     AND pccarregi.dtfimconf IS NULL
                                     and pcprodut.codepto = d.codepto
                                     and pcprodut.codsec = s.codsec         ";
                // Only matricula is passed, since this statement has a single placeholder.
                Uteis.Log("RecuperaSeparacaoConf", string.Format(sCommandSelect, matricula));
                dt = bd.ExecutaComando(string.Format(sCommandSelect, matricula));
                dt.TableName = "SEPARACAOCONF";
            }

            // A new BancoDados is created for each update, and no IniciarTransacao is called in
            // this method.
            bd = new BancoDados();
            // Runs after the read on both paths. It sets dtinicialsep to now on every order of
            // this employee and branch in position L or M whose picking or checkout is still open,
            // so each call to this method replaces the earlier stamp. The filter repeats the order
            // query's joins without pcembalagem, so an order matches even when its items have no
            // packaging record.
            string commandExecute = @"update pcpedc
                           set dtinicialsep = sysdate
                         where numped in (select distinct c.numped
                                            from pcpedc c,
                                                 pcpedi i,
                                                 pcprodut p,
                                                 pcdepto d,
                                                 pcsecao s,
                                                 pcclient cl,
                                                 (select CODFILIAL, VALOR
                                                    from pcparamfilial
                                                   where nome = 'UTILIZACONFERENCIAPEDIDOBALCAO') PARAM
                                           where c.numped = i.numped
                                             and c.posicao in ('L', 'M')
                                             and p.codprod = i.codprod
                                             and p.codepto = d.codepto
                                             and p.codsec = s.codsec
                                             and c.codcli = cl.codcli
                                             and c.codfilial = param.codfilial(+)
                                             and (c.codfuncsep = {1} or c.codfuncconf = {1})
                                             and c.codfilial = '{0}'
                                             and (c.codfuncsep is null or c.dtfinalsep is null)
                                             and (c.codfuncconf is null or c.dtfinalcheckout is null))";
            // Placeholder {0} is the branch and {1} the employee, in both update statements.
            commandExecute = string.Format(commandExecute, codfilial, matricula);
            Uteis.Log("RecuperaSeparacaoConf", commandExecute);
            bd.ExecutaComandoNonQuery(commandExecute);

            bd = new BancoDados();
            // The same order filter applied to pcpedi, so every item line of those orders gets the
            // same dtinicialsep. ProcessaSeparacao later reads the earliest item start per order
            // back into the header.
            string commandExecute2 = @"update pcpedi
                           set dtinicialsep = sysdate
                         where numped in (select distinct c.numped
                                            from pcpedc c,
                                                 pcpedi i,
                                                 pcprodut p,
                                                 pcdepto d,
                                                 pcsecao s,
                                                 pcclient cl,
                                                 (select CODFILIAL, VALOR
                                                    from pcparamfilial
                                                   where nome = 'UTILIZACONFERENCIAPEDIDOBALCAO') PARAM
                                           where c.numped = i.numped
                                             and c.posicao in ('L', 'M')
                                             and p.codprod = i.codprod
                                             and p.codepto = d.codepto
                                             and p.codsec = s.codsec
                                             and c.codcli = cl.codcli
                                             and c.codfilial = param.codfilial(+)
                                             and (c.codfuncsep = {1} or c.codfuncconf = {1})
                                             and c.codfilial = '{0}'
                                             and (c.codfuncsep is null or c.dtfinalsep is null)
                                             and (c.codfuncconf is null or c.dtfinalcheckout is null))";
            commandExecute2 = string.Format(commandExecute2, codfilial, matricula);
            Uteis.Log("RecuperaSeparacaoConf", commandExecute2);
            bd.ExecutaComando(commandExecute2);

            // Returns the rows read before the two updates.
            return dt;
        }

        /// <summary>
        /// Records the picked quantities in dt, which has the columns RecuperaSeparacaoConf
        /// returns, for employee matricula at branch codfilial. All database work shares bd and one
        /// transaction. Any exception, whether a bad number caught by NumeroSql, a missing or
        /// invalid cut procedure, or a failure in the cut or cancellation helpers, rolls everything
        /// back and is replaced by one generic exception without the original message. Returns "OK"
        /// on success.
        /// </summary>
        public string ProcessaSeparacao(string codfilial, string matricula, DataTable dt)
        {
            BancoDados bd = new BancoDados();
            string TipoSeparacao = "";
            // Last order handled; empty until the first order is finished.
            string pvnumped = "";
            // Ordenação dos valores pelo coluna NUMPED
            dt.DefaultView.Sort = "NUMPED";
            // ToTable copies the rows into a new table in the view's sort order, so the caller's
            // table keeps its own order and the grouping below meets each order's rows in
            // sequence.
            dt = dt.DefaultView.ToTable();

            try
            {
                // Started before the parameter read, so every statement below, reads included,
                // runs through bd after the transaction has begun.
                bd.IniciarTransacao();

                // Cleaned inside the try, so a non-numeric matricula also ends in rollback and the
                // generic failure message.
                codfilial = TextoSql(codfilial);
                matricula = NumeroSql(matricula);

                string commandexecute1 = @"select valor from pcparametrorf where nome = 'TIPOSEPARACAOCONFERENCIA' and codfilial = '{0}'";
                System.Data.DataTable dt1 = bd.ExecutaComando(string.Format(commandexecute1, codfilial));
                if (dt1.Rows.Count > 0)
                {
                    // Unlike RecuperaSeparacaoConf, the raw value is kept here; the comparison
                    // below upper-cases it instead.
                    TipoSeparacao = dt1.Rows[0]["VALOR"].ToString();
                }

                // Any casing of "Pedido" takes the order path, as in RecuperaSeparacaoConf; a
                // missing parameter or any other text falls into the load path.
                if (TipoSeparacao.ToUpper() == "PEDIDO")
                {
                    Uteis.Log("ProcessaSeparacao", "Processando separações...");
                    Uteis.Log("ProcessaSeparacao", "Qtde registros a processar = " + dt.Rows.Count.ToString());
                    string sCommandExecute = "";
                    // Flags per order, set again for each one below. bRealizaCorte becomes true as
                    // soon as any item is partly picked by a user allowed to cut. bInserirNotaCanc
                    // stays true only if the user is allowed to cut and every processed item was
                    // picked as zero.
                    bool bPossuiPermissaoCorte = false;
                    bool bRealizaCorte = false;
                    bool bInserirNotaCanc= true;

                    // Reads the user's access flag for one control of routine 6109. matricula has
                    // passed NumeroSql, so it is formatted as a bare number.
                    sCommandExecute = 
                            @"select acesso from pccontroi where codrotina = 6109 and codcontrole = 5 and codusuario = {0}";
                    Uteis.Log("ProcessaSeparacao", @"select acesso from pccontroi where codrotina = 6109 and codcontrole = 5 and codusuario = {0}");

                    DataTable dtAcesso = bd.ExecutaComando(string.Format(sCommandExecute, matricula));
                    Uteis.Log("ProcessaSeparacao", sCommandExecute + " - " + matricula);
                    Uteis.Log("ProcessaSeparacao", "Validação de acesso");
                    // Only the exact value "S" grants cut permission; a missing row, an empty
                    // column or a lowercase "s" counts as none.
                    if (dtAcesso.Rows.Count > 0 && dtAcesso.Rows[0]["acesso"].ToString() == "S")
                    {
                        Uteis.Log("ProcessaSeparacao", "Verificando procedure de corte...");
                        // Before cut permission is granted, the procedure P_PC_LANCAMENTO_CORTE
                        // must exist among the current user's objects with status VALID, and only
                        // that exact text passes. Otherwise the whole call stops with rollback,
                        // even for orders that would need no cut.
                        sCommandExecute = @"select status from user_objects o where o.object_name = 'P_PC_LANCAMENTO_CORTE' and o.object_type = 'PROCEDURE'";
                        DataTable procedure = bd.ExecutaComando(sCommandExecute);

                        if (procedure.Rows.Count == 0)
                        {
                            Uteis.Log("ProcessaSeparacao", "Procedure de corte não encontrada!");
                            throw new System.Exception("Procedure de corte não encontrada!");
                        }
                        else
                        {
                            if (procedure.Rows[0]["status"].ToString() != "VALID")
                            {
                                Uteis.Log("ProcessaSeparacao", "Procedure de corte inválida!");
                                throw new System.Exception("Procedure de corte inválida!");
                            }
                        }

                        Uteis.Log("ProcessaSeparacao", "Usuário tem permissão de corte...");
                        bPossuiPermissaoCorte = true;
                    }
                    else
                    {
                        Uteis.Log("ProcessaSeparacao", "Usuário sem permissão de corte...");
                    }

                    Uteis.Log("ProcessaSeparacao", "foreach (DataRow item2 in dt.Rows)");

                    // Alimenta o Dictionary com os itens do pedido
                    Dictionary<string, DataTable> listPedidos = new Dictionary<string, DataTable>();
                    // Groups the sorted rows by order number. Each group is a Clone of dt, with
                    // the same columns and no rows, that receives its rows through ImportRow, so
                    // work on a group never changes dt.
                    foreach (DataRow item in dt.Rows)
                    {
                        if (listPedidos.ContainsKey(item["numped"].ToString()))
                        {
                            listPedidos[item["numped"].ToString()].ImportRow(item);
                        }
                        else
                        {
                            listPedidos.Add(item["numped"].ToString(), dt.Clone());
                            listPedidos[item["numped"].ToString()].ImportRow(item);
                        }
                    }

                    foreach (var key in listPedidos.Keys)
                    {
                        // Dictionary keys are unique, so this check is always true here. Each order
                        // is cut or cancelled on its own, before the next one.
                        if (pvnumped == "" || pvnumped != key)
                        {
                            // Reset for each order: no cut yet, and a full cancellation stays
                            // possible only for a user with cut permission.
                            bRealizaCorte = false;
                            bInserirNotaCanc = bPossuiPermissaoCorte;
                            // The return value is not kept; the call throws FormatException when
                            // the order number is not numeric, for instance an empty NUMPED,
                            // because key is formatted unquoted into the statements that follow.
                            NumeroSql(key);
                            Uteis.Log("ProcessaSeparacao", "Pedido= " + key + "############");
                            sCommandExecute = string.Format(@"select codauxiliar from pcpedi where numped = {0} and numcar = {1}", key, NumeroSql(listPedidos[key].Rows[0]["NumCar"].ToString()));

                            Uteis.Log("ProcessaSeparacao", "Consultando Codauxiliar do pedido");
                            Uteis.Log("ProcessaSeparacao", "comando: " + sCommandExecute);
                            Uteis.Log("ProcessaSeparacao", "Qt. registros pedido= " + listPedidos[key].Rows.Count.ToString());

                            // Rows of one order are handled in the order they had after the sort.
                            foreach (DataRow drItemPedido in listPedidos[key].Rows)
                            {
                                Uteis.Log("ProcessaSeparacao", "qtseparada vazio= " + (string.IsNullOrEmpty(drItemPedido["qtseparada"].ToString()) ? "S" : "N"));
                                Uteis.Log("ProcessaSeparacao", "qtapanha vazio= " + (string.IsNullOrEmpty(drItemPedido["qtapanha"].ToString()) ? "S" : "N"));

                                // A row with both qtseparada and qtapanha empty is skipped
                                // entirely: its item is not updated and the order's cut and
                                // cancellation flags stay as they were.
                                if (!string.IsNullOrEmpty(drItemPedido["qtseparada"].ToString()) || !string.IsNullOrEmpty(drItemPedido["qtapanha"].ToString()))
                                {
                                    Uteis.Log("ProcessaSeparacao", "qtseparada= " + drItemPedido["qtseparada"].ToString());
                                    Uteis.Log("ProcessaSeparacao", "qtapanha= " + drItemPedido["qtapanha"].ToString());

                                    // qtseparada wins when the client filled it; otherwise
                                    // qtapanha is used. qtorigem keeps that starting amount for
                                    // the cut check, while qtseparada is reduced as it is spread
                                    // over the lines below.
                                    string qtseparada = "";
                                    if (string.IsNullOrEmpty(drItemPedido["qtseparada"].ToString()))
                                    {
                                        qtseparada = drItemPedido["qtapanha"].ToString();
                                    }
                                    else
                                    {
                                        qtseparada = drItemPedido["qtseparada"].ToString();
                                    }
                                    string qtorigem = qtseparada;

                                    Uteis.Log("ProcessaSeparacao", "qt= " + qtseparada);

                                    // Distribui a quantidade separada entre as embalagens do item, das maiores para as menores
                                    sCommandExecute = @"select pcpedi.numped, pcpedi.codprod, pcpedi.codauxiliar, pcpedi.qt, pcpedi.Qtunitemb
                                                from pcpedi
                                                where pcpedi.numped = {0} and
                                                      pcpedi.codprod = {1}
                                                order by pcpedi.Qtunitemb desc";
                                    // Loads every line of this order for the product, largest unit
                                    // per packaging first. Example with 25 picked over lines with
                                    // Qtunitemb 12 (Qt 24), 6 (Qt 6) and 1 (Qt 3): the first gets
                                    // trunc(25/12) = 2 packs, 24 units, leaving 1; the second gets
                                    // trunc(1/6) = 0 and is not last, so it is skipped; the last
                                    // takes the remaining 1.
                                    DataTable dtQtunit = bd.ExecutaComando(string.Format(sCommandExecute, key, NumeroSql(drItemPedido["CodProd"].ToString())));
                                    // One-based position in dtQtunit, used to recognise the last
                                    // line.
                                    int intRowCount = 1;
                                    foreach (DataRow itensEmbalagem in dtQtunit.Rows)
                                    {
                                        // QtPedido, the line's ordered quantity, is only used to
                                        // cap lines that are not the last.
                                        double QtUnitemb = System.Convert.ToDouble(itensEmbalagem["Qtunitemb"].ToString());
                                        double QtPedido = System.Convert.ToDouble(itensEmbalagem["Qt"].ToString());
                                        // Whole packs of this size that fit in what is left;
                                        // Truncate drops the fraction, so 11 left against a unit
                                        // of 12 gives 0.
                                        int embalagem = System.Convert.ToInt32(Math.Truncate(System.Convert.ToDouble(qtseparada) / QtUnitemb));
                                        // A line is written when at least one full pack fits, or
                                        // when it is the last line and something is still left.
                                        // When nothing was picked, qtseparada is 0, no line
                                        // qualifies and no pcpedi line of this product is updated.
                                        if (embalagem > 0 || (intRowCount == dtQtunit.Rows.Count && System.Convert.ToDouble(qtseparada) > 0))
                                        {
                                            double qtseparadaitem = 0;
                                            // The last line is not compared with its own Qt: with
                                            // 5 left and a Qt of 3, qtseparada 5 is written there.
                                            if (intRowCount == dtQtunit.Rows.Count)
                                            {
                                                //se for a ultima embalagem, alimenta com tudo q sobrou pois nao tem mais embalagem
                                                qtseparadaitem = (System.Convert.ToDouble(qtseparada));
                                            }
                                            else
                                            {
                                                // With 30 left, Qtunitemb 12 and Qt 12, two packs
                                                // give 24, the check below lowers it to 12, and 18
                                                // is carried on to the smaller units.
                                                qtseparadaitem = QtUnitemb * embalagem;
                                                // Verificação foi adicionada para inserir a quantidade igual a quantidade do pedido
                                                //caso a quantidade da embalagem for excedente, ele insere a partir da quantidade do pedido
                                                if (QtPedido < qtseparadaitem) qtseparadaitem = QtPedido;
                                            }

                                            Uteis.Log("ProcessaSeparacao", "Processando itens...");

                                            // Sets both picker and checker to matricula and writes
                                            // the same amount into qtseparada and qtapanha of the
                                            // one line matched by order, product and codauxiliar.
                                            sCommandExecute = @"update pcpedi set codfuncsep = :matricula,
                                                              codfuncconf = :matricula,
                                                              dtinicialsep = NVL(TO_DATE(:dtfinalsep,'DD/MM/YYYY HH24:MI:SS'), sysdate),  
                                                              dtfinalsep = NVL(TO_DATE(:dtfinalsep,'DD/MM/YYYY HH24:MI:SS'), sysdate),
                                                              qtseparada = :qtseparada, 
                                                              dataconf = sysdate,
                                                              qtapanha = :qtseparada 
                                                        where numped = :numped
                                                          and codprod = :codprod
                                                          and codauxiliar = :codauxiliar";
                                            // Keeps the client's dtfinalsep when sent, which must
                                            // match DD/MM/YYYY HH24:MI:SS. Otherwise the database
                                            // time is used. The same value becomes both the start
                                            // and the end of item picking.
                                            Uteis.Log("ProcessaSeparacao", sCommandExecute);
                                            // Each matched line gets the amount computed for it;
                                            // the client's dtfinalsep text is the same for every
                                            // line of this item.
                                            bd.ExecutaComando(sCommandExecute
                                                              , new OracleParameter("matricula", matricula)
                                                              , new OracleParameter("dtfinalsep", drItemPedido["dtfinalsep"].ToString())
                                                              , new OracleParameter("qtseparada", qtseparadaitem)
                                                              , new OracleParameter("numped", itensEmbalagem["numped"].ToString())
                                                              , new OracleParameter("codprod", itensEmbalagem["codprod"].ToString())
                                                              , new OracleParameter("codauxiliar", itensEmbalagem["codauxiliar"].ToString()));
                                            qtseparada = Convert.ToString(System.Convert.ToDouble(qtseparada) - qtseparadaitem);
                                        }
                                        // Counts every line, written or skipped, so the last-line
                                        // test stays correct.
                                        intRowCount++;
                                    }
                                    Uteis.Log("ProcessaSeparacao", "Validação de Permissão de corte e se possui quantidade a ser cortada!");

                                    //Caso possuir permissão de corte, e quando a quantidade foi alterada realiza o corte
                                    if (bPossuiPermissaoCorte && System.Convert.ToDecimal(qtorigem) != System.Convert.ToDecimal(drItemPedido["qt"].ToString()))
                                    {
                                        Uteis.Log("ProcessaSeparacao", "Possui Permissão para corte!");
                                        // The full picked amount is compared with the row's qt
                                        // from the client table. An item picked as 0 only logs
                                        // here and leaves bInserirNotaCanc as it was; any other
                                        // difference marks the order for a cut. For example, qt 5
                                        // picked as 3 sets bRealizaCorte, while qt 5 picked as 0
                                        // keeps a cancellation possible.
                                        if (System.Convert.ToDecimal(qtorigem) == 0)
                                        {
                                            Uteis.Log("ProcessaSeparacao", "A quantidade separada é igual a : 0, o pedido será cancelado!");
                                        }
                                        else
                                        {
                                            Uteis.Log("ProcessaSeparacao", "o Item possui quantidade a ser cortada! o corte será realizado!");
                                            bInserirNotaCanc = false;
                                            bRealizaCorte = true;
                                        }
                                    }
                                    else
                                    {
                                        // No permission, or the picked amount equals the ordered
                                        // one, rules out a full cancellation for this order.
                                        // Example with items of qt 5 and 3 picked as 0 and 3: the
                                        // second item lands here and the first only logs, so
                                        // neither a cut nor a cancellation follows.
                                        bInserirNotaCanc = false;
                                    }

                                }
                            }

                            // Runs after the item updates so it sees the times just written. It
                            // reads the earliest item start, counting a null start as now, and the
                            // latest item end of the order, each with its hour and minute as
                            // two-digit text.
                            DataTable dtResultSep = bd.ExecutaComando(string.Format(@"select dtinicialsep,
                                                                             dtfinalsep,
                                                                             TO_CHAR(dtinicialsep,'HH24') horainicialsep,
                                                                             TO_CHAR(dtinicialsep,'MI') minutoinicialsep,
                                                                             TO_CHAR(dtfinalsep,'HH24') horafinalsep,
                                                                             TO_CHAR(dtfinalsep,'MI') minutofinalsep
                                                                        from (select min(nvl(dtinicialsep, sysdate)) dtinicialsep, 
                                                                                     max(dtfinalsep) dtfinalsep
                                                                                from pcpedi
                                                                               where numped = {0})", key));

                            // The header gets picker and checker, the start date, the separate
                            // hour and minute fields, and both checkout stamps as now; the end
                            // date goes in through the next update. The date text read back must
                            // match DD/MM/YYYY HH24:MI:SS for TO_DATE to accept it.
                            sCommandExecute = @"update pcpedc set codfuncsep = {0},
                                                    dtinicialsep = TO_DATE('{1}','DD/MM/YYYY HH24:MI:SS'),                                                    
                                                    horainicialsep = '{3}',
                                                    minutoinicialsep = '{4}',
                                                    horafinalsep = '{5}',
                                                    minutofinalsep = '{6}',
                                                    dtfinalcheckout = sysdate,
                                                    dtinicialcheckout = sysdate,
                                                    codfuncconf = {0}
                                            where numped = {7}";

                            bd.ExecutaComandoNonQuery(string.Format(sCommandExecute, matricula, dtResultSep.Rows[0]["dtinicialsep"].ToString(),dtResultSep.Rows[0]["dtfinalsep"].ToString()
                                                                        ,dtResultSep.Rows[0]["horainicialsep"].ToString(),dtResultSep.Rows[0]["minutoinicialsep"].ToString()
                                                                        ,dtResultSep.Rows[0]["horafinalsep"].ToString(),dtResultSep.Rows[0]["minutofinalsep"].ToString(), key));

                            // pvnumped carries the order number into the cut, cancellation and
                            // QTORIG steps below.
                            pvnumped = key;
                            Uteis.Log("ProcessaSeparacao", sCommandExecute);

                            // Written after the header update, from the latest item end in
                            // dtResultSep; when no item of the order has an end date, the text is
                            // empty.
                            sCommandExecute = @"update pcpedc set 
                                dtfinalsep = TO_DATE('{0}', 'DD/MM/YYYY HH24:MI:SS')
                               where numped = {1}";

                            bd.ExecutaComandoNonQuery(string.Format(sCommandExecute, dtResultSep.Rows[0]["dtfinalsep"].ToString(), key));

                            Uteis.Log("ProcessaSeparacao", sCommandExecute);

                            // Chamada do Procedimento de corte
                            if (bRealizaCorte)
                            {
                                // RealizarCortePedido reads pcpedi back, so it must come after the
                                // item updates above; it sees the qtseparada each packaging line
                                // received, not the client's total.
                                RealizarCortePedido(pvnumped, bd);
                            }
                            else
                            {
                                if (bInserirNotaCanc)
                                {
                                    // Runs in the same transaction through bd; a failure there
                                    // reaches the catch below and undoes the picking of every
                                    // order in this call.
                                    InserePCNFCAN_PCNFCANITEM(pvnumped, bd, matricula);
                                }
                            }
                            // Fills QTORIG only for lines still without it; lines cut just above
                            // already got QTORIG = QT before their QT changed, so their original
                            // value is kept.
                            sCommandExecute = string.Format(@"UPDATE PCPEDI SET QTORIG = QT
                                                                WHERE NUMPED = {0}
                                                                  AND QTORIG IS NULL", pvnumped);
                            Uteis.Log("ProcessaSeparacao", sCommandExecute);
                            bd.ExecutaComandoNonQuery(sCommandExecute);
                        }
                    }
                    Uteis.Log("ProcessaSeparacao", "Fim do processamento #######");
                    bd.FinalizarTransacao();
                }
                else
                {
                    // Load path: each row updates one load item with the client's qtapanha, not
                    // qtseparada, and marks every order of that load as picked and checked now.
                    Uteis.Log("ProcessaSeparacao", "Separação por CARREGAMENTO...");
                    foreach (DataRow item in dt.Rows)
                    {
                        // NUMCAR, CODPROD and the picked amount all go in unquoted, so each passes
                        // NumeroSql first. The comma replacement turns "1,5" into "1.5", which
                        // passes; "1.234,5" becomes "1.234.5" and fails, ending in rollback.
                        string sCommandExecute = "UPDATE PCCARREGI SET QTSEPARADA = {0}, DTFIMCONF = SYSDATE WHERE NUMCAR = {1} AND CODPROD = {2}";
                        //substitui possiveis virgulas por '.' evitar filha de formato no oracle
                        sCommandExecute = string.Format(sCommandExecute, NumeroSql(item["qtapanha"].ToString().Replace(",", ".")), NumeroSql(item["numcar"].ToString()), NumeroSql(item["codprod"].ToString()));
                        Uteis.Log("ProcessaSeparacao", sCommandExecute);
                        bd.ExecutaComandoNonQuery(sCommandExecute);

                        sCommandExecute = @"update pcpedc set 
                                    dtinicialsep = sysdate,
                                    dtfinalsep = sysdate,
                                    dtinicialcheckout = sysdate,
                                    dtfinalcheckout = sysdate
                               where numcar = {0}";
                        // Runs once per row, so a load with several items stamps its orders again
                        // for each of them, and the last stamp remains.
                        bd.ExecutaComandoNonQuery(string.Format(sCommandExecute, NumeroSql(item["numcar"].ToString())));
                    }
                }
                Uteis.Log("ProcessaSeparacao", "Fim do processamento...");
                bd.FinalizarTransacao();
                return "OK";
            }
            catch (System.Exception)
            {
                // Undoes the statements run through bd since IniciarTransacao, including those
                // issued by the helper methods.
                bd.RollbackTransacao();
                throw new System.Exception("Falha ao realizar o Processamento da Separação!");
            }
        }


        // Inserir cabeçalho e item da nota de cancelamento
        private bool InserePCNFCAN_PCNFCANITEM(string numped, BancoDados bd, string matricula)
        {
            // Records a total cancellation of order numped: one PCNFCAN header built from pcpedc
            // and one PCNFCANITEM per pcpedi line, with matricula as the cancelling employee.
            // Values read back are formatted into the inserts; decimal amounts get commas turned
            // into dots, and dates and times travel as text that TO_DATE parses with the given
            // masks. If the order is not found, Rows[0] throws and the cancellation exception
            // below is raised; otherwise it returns true.
            try
            {
                //Capa da nota de cancelamento (Cabeçalho)
                string sCommandExecute = string.Format(@"
                                                          SELECT
                                                             PCPEDC.DATA   DATA,
                                                             SYSDATE DT,
                                                             PCPEDC.VLTOTAL,
                                                             PCPEDC.CODCLI,
                                                             'CORTE TOTAL NA CONFERÊNCIA' MOTIVO,
                                                             PCPEDC.NUMPED,
                                                             PCPEDC.NUMCAR,
                                                             '6109' ROTINA,
                                                             'CORTE TOTAL DO PEDIDO' DESCRICAO,
                                                             NVL(PCPEDC.CODUSUR,0) CODUSUR, 
                                                             NVL(PCPEDC.NUMORCA,0) NUMORCA,
                                                             NVL(PCPEDC.NUMORCAFILIAL,0) NUMORCAFILIAL,
                                                             NVL(PCPEDC.NUMPEDRCA,0) NUMPEDRCA,
                                                             PCPEDC.CODPLPAG,
                                                             PCPEDC.CODCOB,
                                                             PCPEDC.CODFILIAL,
                                                             PCPEDC.ORIGEMPED,
                                                             NVL(PCPEDC.CONDVENDA,0) CONDVENDA,
                                                             PCPEDC.TOTPESO,
                                                             NVL(PCPEDC.TOTVOLUME,0) TOTVOLUME,
                                                             TO_CHAR(systimestamp, 'hh24:mi:ss') HORACANC,
                                                             NVL(PCPEDC.NUMPEDCLI ,0) NUMPEDCLI
                                                          FROM
                                                             PCPEDC 
                                                          WHERE
                                                             NUMPED = {0}
                                                       ", numped);
                DataTable dtPCNFCANCAB = bd.ExecutaComando(sCommandExecute);
                // Text values such as MOTIVO, ROTINA, DESCRICAO, CODCOB and ORIGEMPED are quoted,
                // numbers go in bare, and HORACANC, read as hh24:mi:ss, is parsed back with the
                // matching mask.
                sCommandExecute = string.Format(@"
                                    INSERT INTO PCNFCAN (DATAEMISSAO, CODFUNCCANC, DATACANC, VLTOTAL, CODCLI, MOTIVO, NUMPED, NUMCAR, CODROTINA, 
                                                DESCRICAO, CODUSUR, NUMORCA, NUMORCAFILIAL, NUMPEDRCA, CODPLPAG, CODCOB, CODFILIAL, ORIGEMPED, 
                                                CONDVENDA, TOTPESO, TOTVOLUME, HORACANC, NUMPEDCLI) VALUES (
                                     to_date('{0}', 'DD/MM/YYYY HH24:MI:SS'), {1}, sysdate , {3}, {4}, '{5}', {6}, {7}, '{8}', '{9}', {10}, {11}, {12}, {13},  
                                    {14}, '{15}', {16}, '{17}', {18}, {19}, {20}, TO_DATE('{21}', 'HH24:MI:SS'), {22}) ", dtPCNFCANCAB.Rows[0]["DATA"].ToString(),
                                                                                                                                 matricula,
                                                                                                                                 dtPCNFCANCAB.Rows[0]["DT"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["VLTOTAL"].ToString().Replace(",", "."),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["CODCLI"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["MOTIVO"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["NUMPED"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["NUMCAR"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["ROTINA"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["DESCRICAO"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["CODUSUR"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["NUMORCA"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["NUMORCAFILIAL"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["NUMPEDRCA"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["CODPLPAG"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["CODCOB"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["CODFILIAL"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["ORIGEMPED"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["CONDVENDA"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["TOTPESO"].ToString().Replace(",", "."),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["TOTVOLUME"].ToString().Replace(",", "."),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["HORACANC"].ToString(),
                                                                                                                                 dtPCNFCANCAB.Rows[0]["NUMPEDCLI"].ToString());
                bd.ExecutaComando(sCommandExecute);

                //Itens da nota de cancelamento
                sCommandExecute = string.Format(@"SELECT
                                        TRUNC(PCPEDI.DATA) DATA,
                                        sysdate,
                                        PCPEDI.CODPROD,
                                        PCPEDI.QT,
                                        PCPEDI.PVENDA,
                                        PCPEDI.PTABELA,
                                        PCPEDI.NUMSEQ,
                                        PCPEDI.CODCLI,
                                        'CORTE TOTAL NA CONFERÊNCIA' MOTIVO,
                                        PCPEDI.NUMPED,
                                        PCPEDI.NUMCAR,
                                        PCPEDI.PBASERCA,
                                        to_char(systimestamp, 'hh24:mi:ss') HORACANC,
                                        PCPEDI.CODAUXILIAR 
                                     FROM
                                        PCPEDI 
                                     WHERE
                                        PCPEDI.NUMPED = {0}", numped);
                DataTable dtPCNFCANITEM = bd.ExecutaComando(sCommandExecute);
                // One insert per order line, whatever its quantity; DESCRICAO receives the same
                // text as MOTIVO.
                foreach (DataRow drPCNFCANITEM in dtPCNFCANITEM.Rows)
                {
                    // Each line's DATA was truncated to midnight in the select, and its text is
                    // parsed with the full date-time mask.
                    sCommandExecute = string.Format(@" 
                                       INSERT INTO PCNFCANITEM (DATAEMISSAO, CODFUNCCANC, DATACANC, CODPROD, QT, PVENDA, PTABELA, NUMSEQ, CODCLI, MOTIVO, NUMPED, 
                                       NUMCAR, DESCRICAO, PBASERCA, HORACANC, CODAUXILIAR)
                                            VALUES ( to_date('{0}', 'DD/MM/YYYY HH24:MI:SS'), {1}, SYSDATE, {2}, {3}, {4}, {5}, {6}, {7}, '{8}', {9}, {10}, '{11}', {12}, TO_DATE('{13}', 'HH24:MI:SS'), {14})",
                                                    drPCNFCANITEM["DATA"].ToString(),
                                                    matricula,
                                                    drPCNFCANITEM["CODPROD"].ToString(),
                                                    drPCNFCANITEM["QT"].ToString(),
                                                    drPCNFCANITEM["PVENDA"].ToString().Replace(",", "."),
                                                    drPCNFCANITEM["PTABELA"].ToString().Replace(",", "."),
                                                    drPCNFCANITEM["NUMSEQ"].ToString(),
                                                    drPCNFCANITEM["CODCLI"].ToString(),
                                                    drPCNFCANITEM["MOTIVO"].ToString(),
                                                    drPCNFCANITEM["NUMPED"].ToString(),
                                                    drPCNFCANITEM["NUMCAR"].ToString(),
                                                    drPCNFCANITEM["MOTIVO"].ToString(),
                                                    drPCNFCANITEM["PBASERCA"].ToString().Replace(",", "."),
                                                    drPCNFCANITEM["HORACANC"].ToString(),
                                                    drPCNFCANITEM["CODAUXILIAR"].ToString());
                    bd.ExecutaComando(sCommandExecute);
                }
                Uteis.Log("ProcessaSeparacao", "Cancelamento Total do pedido realizado- Corte Total" + numped);

            }
            catch (System.Exception)
            {
                // The original exception is replaced by one naming the order, and
                // ProcessaSeparacao then replaces that with its generic message.
                throw new System.Exception(string.Format("Falha ao realizar o Cancelamento do Pedido: {0}", numped));
            }
            return true;

        }

        /// <summary>
        /// Realiza o corte do pedido caso a quantidade separada seja diferente da quantidade no pedido
        /// </summary>
        /// <param name="numped">numero do pedido</param>
        /// <returns></returns>
        private bool RealizarCortePedido(string numped, BancoDados bd)
        {
            // Needs the item updates of ProcessaSeparacao already applied in the same transaction.
            // For each line whose qt differs from qtseparada and is above zero, it lowers QT to
            // the picked amount, records a PCCORTEI row and adjusts the stock reserve, in that
            // order per line.
            try
            {
                Uteis.Log("ProcessaSeparacao", "Inicio do processo de corte de pedido, numpedido: !" + numped);

                // QTCORTADA is qt minus qtseparada with nulls as 0, so qt 10 picked as 7 gives 3;
                // if more was picked than ordered, it comes out negative. CODFILIAL falls back to
                // the order's branch when the line has no pickup branch, and lines with a qt of 0
                // or null are left out.
                string sCommandExecute = string.Format(@" SELECT PCPEDI.CODPROD CODPROD,
                                                           PCPRODUT.DESCRICAO,
                                                           PCPEDI.NUMLOTE,
                                                           PCPEDC.NUMCAR,
                                                           NVL(PCPEDI.QT, 0) QT,
                                                           NVL(PCPEDI.QTSEPARADA, 0) QTSEPARADA,
                                                           PCPEDC.NUMPED,
                                                           NVL(PCPEDI.CODFILIALRETIRA, PCPEDC.CODFILIAL) CODFILIAL,
                                                           PCPEDI.CODFUNCSEP,
                                                           NVL(PCPEDI.QTFALTA, 0) QTFALTA,
                                                           ( NVL(PCPEDI.QT, 0) - NVL (PCPEDI.QTSEPARADA, 0))  QTCORTADA,
                                                           PCPEDC.POSICAO,
                                                           PCPEDC.CODUSUR,
                                                           PCPEDI.CODFUNCCONF,
                                                           PCPEDI.PVENDA,
                                                           PCPEDI.PTABELA,
                                                           PCPEDC.CONDVENDA,
                                                           PCPEDC.CODCLI,
                                                           PCPEDI.NUMSEQ
                                                      FROM PCPEDI, PCPEDC, PCPRODUT
                                                     WHERE PCPEDI.NUMPED = {0}
                                                       AND NVL(PCPEDI.QT, 0) <> NVL(PCPEDI.QTSEPARADA, 0)
                                                       AND PCPEDI.NUMPED = PCPEDC.NUMPED
                                                       AND PCPEDI.CODPROD = PCPRODUT.CODPROD
                                                       AND NVL(PCPEDI.QT, 0) > 0
                                                      ", numped);

                Uteis.Log("ProcessaSeparacao", "Comando de busca de itens para o corte: " + sCommandExecute);
                DataTable dt = bd.ExecutaComando(sCommandExecute);
                Uteis.Log("ProcessaSeparacao", "Comando Executado!");
                Uteis.Log("ProcessaSeparacao", "Quantidade de registros retornados: " + dt.Rows.Count.ToString());

                // Each line is altered, recorded and has its reserve adjusted before the next one
                // starts, so a failure partway leaves earlier lines altered inside the transaction
                // until it is rolled back.
                foreach (DataRow drCortePedido in dt.Rows)
                {
                    Uteis.Log("ProcessaSeparacao", string.Format("Produto: {0} Numseq: {1}", drCortePedido["CODPROD"].ToString(), drCortePedido["NUMSEQ"].ToString()));

                    #region Alterar a Quantidade no pedido
                    // QTORIG keeps the quantity before the change: with qt 10 and qtseparada 7,
                    // the line ends with QTORIG 10 and QT 7. drCortePedido was read before this
                    // update, so its QT still holds 10 for the PCCORTEI insert.
                    string sCommandAlter = string.Format(@"UPDATE PCPEDI SET QTORIG = QT,
                                                              QT = {0}
                                                        WHERE NUMPED = {1}
                                                          AND CODPROD = {2}
                                                          AND NUMSEQ = {3}"
                                                          ,drCortePedido["QTSEPARADA"].ToString()
                                                          ,drCortePedido["NUMPED"].ToString()
                                                          ,drCortePedido["CODPROD"].ToString()
                                                          , drCortePedido["NUMSEQ"].ToString());
                    Uteis.Log("ProcessaSeparacao", "Comando de Alteração do Pedido: " + sCommandAlter);
                    bd.ExecutaComando(sCommandAlter);
                    Uteis.Log("ProcessaSeparacao", "Comando Executado!");
                    #endregion

                    #region Realizar a inserção na tabela de controle de cortes "PCCORTE"
                    Uteis.Log("ProcessaSeparacao", 
                        string.Format(@"Codprod: {0} QtSeparada: {1} QtCortada: {2} Condvenda: {3} Numcar: {4} Numped: {5} Codfuncsep: {6} Pvenda: {7}CodFilial: {8}QTorig: {9}QTFalta: {10}Codcli: {11}Codusur: {12}Codfuncconf: {13}Codfuncsep: {14}",
                                    drCortePedido["CODPROD"].ToString(), drCortePedido["QTSEPARADA"].ToString(), drCortePedido["QTCORTADA"].ToString(), drCortePedido["CONDVENDA"].ToString(), 
                                    drCortePedido["NUMCAR"].ToString(), drCortePedido["NUMPED"].ToString(), drCortePedido["CODFUNCSEP"].ToString(), drCortePedido["PVENDA"].ToString().Replace(",", "."), 
                                    drCortePedido["CODFILIAL"].ToString(), drCortePedido["QT"].ToString(), drCortePedido["QTFALTA"].ToString(), drCortePedido["CODCLI"].ToString(), 
                                    drCortePedido["CODUSUR"].ToString(), drCortePedido["CODFUNCCONF"].ToString(), drCortePedido["CODFUNCSEP"].ToString()));
                    
                        // Writes the cut record. QTORIG takes the pre-cut qt from the row read
                        // earlier, CODFUNC takes the picker, date, hour and minute come from the
                        // database clock, and CODEMITENTEPED is looked up from the order header.
                        // With qt 10 and 7 picked, the row holds QTSEPARADA 7, QTCORTADA 3 and
                        // QTORIG 10.
                        string sCommandInsert = string.Format(@"INSERT INTO PCCORTEI
                            (CODPROD,                                       
                             QTSEPARADA,                                    
                             QTCORTADA,                                     
                             CODROTINA,                                     
                             DATA,                                          
                             HORA,                                          
                             MINUTO,                                        
                             CONDVENDA,                                     
                             NUMCAR,                                        
                             NUMPED,                                        
                             CODFUNC,                                       
                             PVENDA,                                        
                             CODFILIAL,                                     
                             QTORIG,                                        
                             QTFALTA,                                       
                             CODCLI,                                        
                             CODUSUR,                                       
                             CODFUNCCONF,                                   
                             CODFUNCSEP,                                    
                             DTFINALCHECKOUT,                               
                             CODEMITENTEPED ,
                             NUMSEQ
                             ) VALUES (
                            {0} ,                                                   
                            {1},                                                                         
                            {2},                                                    
                            '6109',                                                 
                            SYSDATE,                                                
                            TO_NUMBER(TO_CHAR(SYSDATE, 'HH24'), '99'),              
                            TO_NUMBER(TO_CHAR(SYSDATE, 'MI'), '99'),                
                            {3},                                                    
                            {4},                                                    
                            {5},                                                    
                            {6},                                                    
                            {7},                                                    
                            {8},                                                    
                            {9},                                                    
                            {10},                                                   
                            {11},                                                   
                            {12},                                                   
                            {13},                                                   
                            {14},                                                   
                            SYSDATE,                                                
                            (SELECT CODEMITENTE FROM PCPEDC WHERE NUMPED = {15}),
                            {16})",
                                                    drCortePedido["CODPROD"].ToString(),
                                                    drCortePedido["QTSEPARADA"].ToString(),
                                                    drCortePedido["QTCORTADA"].ToString(),
                                                    drCortePedido["CONDVENDA"].ToString(),
                                                    drCortePedido["NUMCAR"].ToString(),
                                                    drCortePedido["NUMPED"].ToString(),
                                                    drCortePedido["CODFUNCSEP"].ToString(),
                                                    drCortePedido["PVENDA"].ToString().Replace(",", "."),
                                                    drCortePedido["CODFILIAL"].ToString(),
                                                    drCortePedido["QT"].ToString(),
                                                    drCortePedido["QTFALTA"].ToString(),
                                                    drCortePedido["CODCLI"].ToString(),
                                                    drCortePedido["CODUSUR"].ToString(),
                                                    drCortePedido["CODFUNCCONF"].ToString(),
                                                    drCortePedido["CODFUNCSEP"].ToString(),
                                                    numped,
                                                    drCortePedido["NUMSEQ"].ToString());
                    // Must be set before AlterarReservaPedido, which reads it as pnCODFUNC for
                    // this line.
                    Codfunc = drCortePedido["CODFUNCCONF"].ToString();

                    Uteis.Log("ProcessaSeparacao", "Comando de Inserção da tabela PCCORTE: " + sCommandInsert);
                    bd.ExecutaComandoNonQuery(sCommandInsert);                   
                    Uteis.Log("ProcessaSeparacao", "Comando Executado!");

                    #endregion
                    // Adjusts the reserve of this exact line (order, product and sequence) with
                    // operation "FQ"; CODPROD and NUMSEQ are parsed to decimal with the current
                    // culture first.
                    AlterarReservaPedido(numped, System.Convert.ToDecimal(drCortePedido["CODPROD"].ToString()), System.Convert.ToDecimal(drCortePedido["NUMSEQ"].ToString()), "FQ", bd);

                }
                Uteis.Log("ProcessaSeparacao", "FIM do processo de corte dos pedidos!");
            }
            catch (System.Exception)
            {
                // Any failure, including one from AlterarReservaPedido, becomes a message naming
                // only the order.
                throw new System.Exception(string.Format("Falha ao realizar o Corte do Pedido: {0}", numped));
            }
            return true;
        }

        /// <summary>
        /// Calls the stored procedure PKG_ESTOQUE.RESERVA_ALTERAR through the bd that
        /// ProcessaSeparacao passed down. It sends a Varchar2 return value, the order number,
        /// product, sequence, operation and employee as inputs, and a Varchar2 output message; the
        /// employee comes from the Codfunc field, so RealizarCortePedido must set it first.
        /// </summary>
        private void AlterarReservaPedido(string numped, decimal codprod, decimal numseq, string operacao, BancoDados bd)
        {
            try
            {
                Uteis.Log("ProcessaSeparacao", "Alteração da RESERVA do pedido!");

                // Cria AS propriedades que serão passadas como parâmetros para a procedure
                List<ParamProcedure> dadosProcedure = new List<ParamProcedure>();
                Uteis.Log("ProcessaSeparacao", "Executar Procedure");
                dadosProcedure.Add(new ParamProcedure() { nome = "retVal", direcao = System.Data.ParameterDirection.ReturnValue, tipo = OracleDbType.Varchar2 });
                dadosProcedure.Add(new ParamProcedure() { nome = "pnIDENTIFICADOR", direcao = System.Data.ParameterDirection.Input, tipo = OracleDbType.Varchar2, valor = numped }); // Numped
                // The decimal inputs are handed over as text from decimal.ToString, while Codfunc
                // is already text.
                dadosProcedure.Add(new ParamProcedure() { nome = "pnCODPROD", direcao = System.Data.ParameterDirection.Input, tipo = OracleDbType.Decimal, valor = codprod.ToString() }); // codprod
                dadosProcedure.Add(new ParamProcedure() { nome = "pnNUMSEQ", direcao = System.Data.ParameterDirection.Input, tipo = OracleDbType.Decimal, valor = numseq.ToString() }); // numseq
                dadosProcedure.Add(new ParamProcedure() { nome = "psOPERACAO", direcao = System.Data.ParameterDirection.Input, tipo = OracleDbType.Varchar2, valor = operacao });
                dadosProcedure.Add(new ParamProcedure() { nome = "psMSG_RETORNO", direcao = System.Data.ParameterDirection.Output, tipo = OracleDbType.Varchar2 }); // mensagem

                dadosProcedure.Add(new ParamProcedure() { nome = "pnCODFUNC", direcao = System.Data.ParameterDirection.Input, tipo = OracleDbType.Decimal, valor = Codfunc }); // funcionário
                Uteis.Log("ProcessaSeparacao", "Parametros: \r\n");
                foreach (ParamProcedure item in dadosProcedure)
                {
                    Uteis.Log("ProcessaSeparacao", string.Format(@"Nome: {0} Tipo: {1} Valor: {2}", item.nome, item.tipo, item.valor));
                }

                // Completes normally unless ExecutaProcedure throws; the returned dictionary is
                // only passed to the log.
                Dictionary<string, string> ret = bd.ExecutaProcedure("PKG_ESTOQUE.RESERVA_ALTERAR", dadosProcedure);

                Uteis.Log("ProcessaSeparacao", "Retorno: " + ret);

            }
            catch (System.Exception e)
            {
                // This message keeps the inner error text, though RealizarCortePedido replaces it
                // with its own.
                throw new System.Exception(string.Format(@"Falha ao alterar a reserva do pedido: {0} Erro : {1} ", numped, e.Message));
            }
        }
    }
}
