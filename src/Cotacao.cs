/*
 * Turns each row of a DataTable with NUMPESQUISA, CODAUXILIAR, CODCONCOR, PUNIT and PUNITATAC
 * columns into a PESQUISA, looks up its product by CODAUXILIAR, and writes PCCOTAP, PCCOTAC,
 * PCCOTAI and PCCOTA in that order through the shared conn. Each write first counts rows on its
 * key. Zero means insert; otherwise PCCOTAI and PCCOTA are updated, while PCCOTAP and PCCOTAC are
 * left as they are. Afterwards each numPesquisa written gets status "Concluido", or "Erro" if
 * anything threw. RecuperaCotacao returns type 'D' rows and flags them 'X', and
 * AtualizaStatusCotacao then moves 'X' to 'DC'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Data;
using Oracle.DataAccess.Client;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace BrateVel
{
    public class Cotacao
    {

            /// <summary>
            /// Input rows, each with NUMPESQUISA, CODAUXILIAR, CODCONCOR, PUNIT and PUNITATAC.
            /// ProcessaCotacao parses them and ExtrairTabela writes them out, so both expect those
            /// columns.
            /// </summary>
            public DataTable dt { get; set; }
            public string Matricula { get; set; }
            public string CodFilial { get; set; }
            public decimal NumPesquisa { get; set; }
            public List<PCEMBALAGEM> ListaEmbalagens;
            
            /// <summary>
            /// One connection object shared by all private write helpers of an instance.
            /// AtualizaStatusCotacao and RecuperaCotacao create their own local BancoDados instead.
            /// </summary>
            BancoDados conn = new BancoDados();
            string retorno = "";
            /// <summary>
            /// Item counter used in the log and in retorno. ProcessaCotacao does not reset it, so a
            /// second call on the same instance continues from the previous total. For example, 3
            /// rows and then 5 rows log items 0 to 2 and then 3 to 7, and the second call appends "
            /// 8 itens processados.".
            /// </summary>
            private int count = 0;
            /// <summary>
            /// Parsed rows of dt. ProcessaCotacao replaces it with a new list at the start of each
            /// call, so CarregarPesquisa always fills it from empty.
            /// </summary>
            public List<PESQUISA> ListaPesquisa = new List<PESQUISA>();
            /// <summary>
            /// Distinct numPesquisa values as strings, in first-seen order. They are the keys used
            /// to set ListaStatusProcessamento once the loop ends or fails.
            /// </summary>
            public List<string> ListaNumPesquisa = new List<string>();

            /// <summary>
            /// Only stores its arguments; nothing touches the database until ProcessaCotacao or
            /// another method is called.
            /// </summary>
            public Cotacao(DataTable _dt, string matricula, string codfilial) 
            {
                dt = _dt;
                Matricula = matricula;
                CodFilial = codfilial;

            }

            /// <summary>
            /// A failure in any helper stops the loop at that row, writes the message and stack
            /// trace to the log, and throws a generic exception to the caller.
            /// </summary>
            public void ProcessaCotacao()
            {
                NumPesquisa = 0;
                try
                {
                ListaPesquisa = new List<PESQUISA>();

                    // CarregarPesquisa parses every row before any write, so a malformed value in
                    // any row aborts the run before any table is written.
                    int quantidade = CarregarPesquisa(dt);

                    Uteis.Log("ProcessaInformacao", "Quantidade de Registros para o processamento*: " + quantidade.ToString());
                    // Cleared so that status changes cover only this call. A number is added only
                    // after all four writes for one of its rows succeed, so on failure the catch
                    // marks only numbers that already had a completed row.
                    ListaNumPesquisa.Clear();
                    foreach (PESQUISA p in ListaPesquisa)
                    {
                        Uteis.Log("ProcessaInformacao", "INICIO - processamento de importação");

                    Uteis.Log("ProcessaInformacao", string.Format("NumPesquisa: {0} CodAuxiliar: {1} CodConcor: {2} Punit: {3} PuniAtac: {4}",
                        p.numPesquisa, p.codAuxiliar, p.codConcor, p.punit, p.punitAtac));
                        // ConsultarEmbalagem returns a new object even when no row matches. With
                        // several matches, the fields come from the last row read.
                        PCEMBALAGEM e = ConsultarEmbalagem(p);

                        if (e == null) {
                            Uteis.Log("ProcessaInformacao", "Não foi encontrado o produto.");
                        }

                        //Gerar PCCOTAP
                        GerarPCCOTAP(p, Matricula);
                        //Gerar PCCOTAC
                        GerarPCCOTAC(p, e, Matricula, CodFilial);
                        //Gerar PCOTAI
                        GerarPCCOTAI(p, e, Matricula, CodFilial);
                        //Gerar/Atualizar PCCOTA
                        GerarPCCOTA(p, e, Matricula, CodFilial);

                        // count is zero-based here, so the first row logs ITEM: 0.
                        Uteis.Log("ProcessaInformacao", $"Processando ________________________________________________ ITEM: {count} codauxiliar: {p.codAuxiliar} ");
                        Uteis.Log("ProcessaInformacao", "FIM    - processamento de importação");
                        // IndexOf keeps the list free of duplicates: rows with numPesquisa 10, 10,
                        // 11 leave "10" and "11".
                        if (ListaNumPesquisa.IndexOf(p.numPesquisa.ToString()) < 0)
                        {
                            ListaNumPesquisa.Add(p.numPesquisa.ToString());
                        }
                        count++;
                    }

                    foreach (string numPesquisa in ListaNumPesquisa)
                    {
                        // Statuses change only after every row is written. The lookup uses the
                        // same ToString form of numPesquisa as the list entries.
                        Identificacao id = ListaStatusProcessamento.ListaProcessamento[numPesquisa];
                        id.Status = "Concluido";
                    }

                    Uteis.Log("ProcessaInformacao", "## Processamento da cotação realizado com sucesso! ##");

                    // Appends text such as " 3 itens processados." to the retorno field;
                    // ProcessaCotacao itself returns nothing.
                    retorno = retorno + " " + count.ToString() + " itens processados.";
                }
                catch (Exception err)
                {
                    // Every number already in the list is set to "Erro", including numbers whose
                    // rows were all written before the failing row.
                    foreach (string numPesquisa in ListaNumPesquisa)
                    {
                        Identificacao id = ListaStatusProcessamento.ListaProcessamento[numPesquisa];
                        id.Status = "Erro";
                    }

                    Uteis.Log("ProcessaInformacao", $"Erro no metodo ProcessaCotacao - {err.Message}");
                    Uteis.Log("ProcessaInformacao", $"Erro no metodo StackTrace - {err.StackTrace}");
                    // Only err.Message and the stack trace reach the log. The thrown exception
                    // carries a fixed text and does not include the original as an inner
                    // exception.
                    throw new Exception("Erro ao ProcessaCotacao");
                }
            }

            /// <summary>
            /// Writes PCCOTA only when the branch's FIL_TIPOPRECIFICACAO is not "P". The row is
            /// keyed by numPesquisa, codProd and codConcor. It is inserted with a CODCOTACAO from
            /// DFSEQ_PCCOTA, or else updated with new PUNIT, PUNITATAC, user and date.
            /// </summary>
            private void GerarPCCOTA(PESQUISA pesquisa, PCEMBALAGEM embalagem, string matricula, string codfilial)
            {
                try
                {
                    Uteis.Log("ProcessaInformacao", "INICIO - Inserindo tabela PCCOTA");

                    string _comando;

                    // An unset parameter comes back as "", which is not "P", so branches without
                    // FIL_TIPOPRECIFICACAO still get PCCOTA rows.
                    string tipoPrecificacao       = ValidarParametros("FIL_TIPOPRECIFICACAO", codfilial);
                    string regiaoPadraoVarejo     = ValidarParametros("NUMREGIAOPADRAOVAREJO", codfilial);

                    //Apenas o tipoprecificacao for igual configuração que está na CONSTRA761, e diferente de “P”;
                    if (!tipoPrecificacao.Equals("P"))
                    {
                        Uteis.Log("ProcessaInformacao", "TIPO DE PRECIFICAÇÃO : " + tipoPrecificacao);
                        DataTable dt = conn.ExecutaComando($"SELECT COUNT(1) CONT FROM PCCOTA WHERE NUMPESQUISA = {pesquisa.numPesquisa} AND CODPROD = {embalagem.codProd} AND CODCONC = {pesquisa.codConcor}");

                        // :matricula appears in both statements; :codfilial is added only for the
                        // INSERT, since only its text contains it.
                        List<OracleParameter> parametros = new List<OracleParameter> { new OracleParameter("matricula", matricula) };
                        //Se o registro ainda não existe na tabela PCCOTA
                        if (Convert.ToInt32(dt.Rows[0]["CONT"]) == 0)

                        {
                            Uteis.Log("ProcessaInformacao", "Insere PCCOTA...");
                            parametros.Add(new OracleParameter("codfilial", codfilial));
                            // Format slots: {0} numPesquisa, {1} codConcor, {2} codProd, {3}
                            // PUNIT, {4} PUNITATAC and {7} region. Slots {5} and {6} receive
                            // matricula and codfilial, but the text binds those as :matricula and
                            // :codfilial instead.
                            _comando = @"INSERT INTO PCCOTA 
                                     (CODCOTACAO, NUMPESQUISA, CODCONC, CODPROD, PUNIT, PUNITATAC, CODUSUR, DATA, DATADOC, CODFILIAL, NUMREGIAO, CODPLPAG) 
                                     VALUES(DFSEQ_PCCOTA.NEXTVAL, {0}, {1}, {2}, {3}, {4}, :matricula, trunc(sysdate), trunc(sysdate), :codfilial, {7}, 1)";
                        }
                        else
                        {
                            Uteis.Log("ProcessaInformacao", "O Registro PCCOTA já existe no Servidor, será feita a Atualização!");
                            Uteis.Log("ProcessaInformacao", "INICIO - Atualizando PCCOTA");
                            _comando = @"UPDATE PCCOTA SET 
                                                       PUNIT =  {3},
                                                       DATA = SYSDATE,
                                                       CODUSUR = :matricula,
                                                       PUNITATAC =  {4}
                                                   WHERE NUMPESQUISA = '{0}'
                                                   AND CODCONC = {1}
                                                   AND CODPROD = {2}";
                        }

                        if (pesquisa.punitAtac.ToString().Replace(",", ".") != "")
                        {
                            // decimal.ToString follows the current culture, so under a
                            // comma-decimal culture 12.5m becomes "12,5". Turning the comma into a
                            // dot gives "12.5", which the SQL text reads as one number, whereas
                            // "12,5" inside VALUES would read as two values. If more than one dot
                            // remains, the last character is cut off.
                            string argumento = pesquisa.punitAtac.ToString().Replace(",", ".").Replace("..", ".");
                            int contPontos = argumento.Split('.').Length - 1;
                            if (contPontos > 1)
                            {
                                argumento = argumento.Substring(0, argumento.Length - 1);
                            }

                            // Empty PUNITATAC text becomes NULL, and an empty
                            // NUMREGIAOPADRAOVAREJO becomes region 1. PUNIT gets the same
                            // comma-to-dot treatment.
                            _comando = string.Format(_comando, pesquisa.numPesquisa, pesquisa.codConcor, embalagem.codProd, pesquisa.punit.ToString().Replace(",", ".").Replace("..", "."), string.IsNullOrEmpty(argumento) ? "NULL" : argumento, matricula, codfilial, string.IsNullOrEmpty(regiaoPadraoVarejo) ? "1" : regiaoPadraoVarejo);

                            Uteis.Log("ProcessaInformacao", "comando= " + _comando);
                            conn.ExecutaComando(_comando, parametros.ToArray());
                            Uteis.Log("ProcessaInformacao", "FIM    - Atualizando PCCOTA");

                        }
                    }
                    Uteis.Log("ProcessaInformacao", "FIM    - Inserindo tabela PCCOTA");


                }
                catch (Exception ex)
                {
                    // Each helper rethrows with its own prefix plus the inner message, so the log
                    // written by ProcessaCotacao shows which table failed.
                    string msgError = "Falha ao gerar a tabela PCCOTA " + Environment.NewLine + "Retorno: " + Environment.NewLine + ex.Message;

                    throw new Exception(msgError);
                }

            }

            /// <summary>
            /// Reads VALOR from PCPARAMFILIAL for a name and branch, both bound as parameters. If
            /// several rows match, the first one returned is used.
            /// </summary>
            private string ValidarParametros(string parametro, string codfilial)
            {
                try
                {
                    Uteis.Log("ProcessaInformacao", "INICIO - Validando parametro: " + parametro);

                    DataTable dt = conn.ExecutaComando("SELECT VALOR FROM PCPARAMFILIAL WHERE NOME = :parametro AND CODFILIAL = :codfilial", new OracleParameter("parametro", parametro), new OracleParameter("codfilial", codfilial));

                    Uteis.Log("ProcessaInformacao", "FIM    - Validando parametro: " + parametro);

                    // A branch without the parameter gets an empty value, which the caller replaces by its default.
                    return dt.Rows.Count > 0 ? dt.Rows[0]["VALOR"].ToString() : "";
                }

                catch (Exception ex)
                {
                    string msgError = "Falha validar Parametros" + Environment.NewLine + "Retorno: " + Environment.NewLine + ex.Message;

                    throw new Exception(msgError);
                }
            }


            /// <summary>
            /// Keeps one PCCOTAI row per numPesquisa, codProd and codConcor. A new key is inserted
            /// with PUNIT, PUNITATAC, CODAUXILIAR and the product description; an existing one gets
            /// new prices, user and date.
            /// </summary>
            private void GerarPCCOTAI(PESQUISA pesquisa, PCEMBALAGEM embalagem, string matricula, string codfilial)
            {

                try

                {
                    Uteis.Log("ProcessaInformacao", "INICIO - INSERINDO TABELA PCCOTAI");

                    string comandoBuscaItens = $"SELECT COUNT(1) CONT FROM PCCOTAI WHERE NUMPESQUISA = {pesquisa.numPesquisa} AND CODPROD = {embalagem.codProd} AND CODCONCOR = {pesquisa.codConcor}";
                    DataTable dt = conn.ExecutaComando(comandoBuscaItens);

                    //Se o registro ainda não existe na tabela PCCOTAI
                    if (Convert.ToInt32(dt.Rows[0]["CONT"]) == 0)

                    {
                        Uteis.Log("ProcessaInformacao", "Insere PCCOTAI...");

                        //inserir na tabela PCCOTAI                            
                        string _comando = @"INSERT INTO PCCOTAI(NUMPESQUISA, CODCONCOR, CODPROD, PUNIT, DATALANC, CODFUNCLANC, DESCRICAO, CODAUXILIAR, CODFILIAL, PUNITATAC) 
                                                 VALUES({0},{1},{2},{3},TRUNC(SYSDATE),:matricula,'{5}',{6},:codfilial,{8})";
                        // A PUNIT of zero or less skips the insert, so no PCCOTAI row is created.
                        // The update branch has no such test and overwrites an existing row
                        // whatever the value.
                        if (pesquisa.punit > 0)
                        {
                            string argumento = pesquisa.punitAtac.ToString().Replace(",", ".").Replace("..", ".");
                            int contPontos = argumento.Split('.').Length - 1;
                            if (contPontos > 1)
                            {
                                argumento = argumento.Substring(0, argumento.Length - 1);
                            }

                            // Slots: {0} numPesquisa, {1} codConcor, {2} codProd, {3} PUNIT, {6}
                            // CODAUXILIAR and {8} PUNITATAC or NULL. {5} is the description with
                            // apostrophes removed, because it sits inside quotes. {4} and {7} are
                            // not used by the text, which binds :matricula and :codfilial.
                            _comando = string.Format(_comando,
                                                   pesquisa.numPesquisa,
                                                   pesquisa.codConcor,
                                                   embalagem.codProd,
                                                   pesquisa.punit.ToString().Replace(",", ".").Replace("..", "."),
                                                   matricula,
                                                   embalagem.descricao.Replace("'", ""),
                                                   pesquisa.codAuxiliar,
                                                   codfilial,
                                                   string.IsNullOrEmpty(argumento) ? "NULL" : argumento
                                                   );
                            Uteis.Log("ProcessaInformacao", "comando= " + _comando);

                            conn.ExecutaComando(_comando, new OracleParameter("matricula", matricula), new OracleParameter("codfilial", codfilial));

                        }

                    }
                    else
                    {
                        Uteis.Log("ProcessaInformacao", "O Registro PCCOTAI já existe no Servidor, será feita a Atualização!");
                        Uteis.Log("ProcessaInformacao", "INICIO - Atualizando PCCOTAI");
                        string _comandoUpdate = @"UPDATE PCCOTAI SET PUNIT =  {3}, 
                                             DATALANC = SYSDATE,
                                             CODFUNCLANC = :matricula,
                                             PUNITATAC =  {5}
                                       WHERE NUMPESQUISA = {0}
                                          AND CODCONCOR = '{1}'
                                          AND CODPROD = {2}";

                        if (pesquisa.punit.ToString().Replace(",", ".") != "")
                        {
                            string argumento = pesquisa.punitAtac.ToString().Replace(",", ".").Replace("..", ".");
                            int contPontos = argumento.Split('.').Length - 1;
                            if (contPontos > 1)
                            {
                                argumento = argumento.Substring(0, argumento.Length - 1);
                            }



                            // Here {3} is PUNIT and {5} is the PUNITATAC text. {4} receives
                            // matricula, but the text binds :matricula instead.
                            _comandoUpdate = string.Format(_comandoUpdate,
                                                       pesquisa.numPesquisa,
                                                       pesquisa.codConcor,
                                                       embalagem.codProd,
                                                       pesquisa.punit.ToString().Replace(",", ".").Replace("..", "."),
                                                       matricula,
                                                       argumento
                                                       );
                            Uteis.Log("ProcessaInformacao", "comando UPDATE= " + _comandoUpdate);

                            conn.ExecutaComando(_comandoUpdate, new OracleParameter("matricula", matricula));
                            Uteis.Log("ProcessaInformacao", "Executou o comando...");
                            Uteis.Log("ProcessaInformacao", "FIM   - Atualizando PCCOTAI");

                        }
                    }

                    Uteis.Log("ProcessaInformacao", "FIM    - INSERINDO TABELA PCCOTAI");
                }
                catch (Exception ex)

                {
                    string msgError = "Falha ao Inserir a tabela PCCOTAI " + Environment.NewLine + "Retorno: " + Environment.NewLine + ex.Message;

                    throw new Exception(msgError);
                }

            }

            /// <summary>
            /// Writes the PCCOTAC row for numPesquisa and codProd once, with TIPO 'A'. An existing
            /// row is left unchanged, so later rows for the same product with another codConcor add
            /// nothing here.
            /// </summary>
            private void GerarPCCOTAC(PESQUISA pesquisa, PCEMBALAGEM embalagem, string matricula, string codfilial)
            {
                try
                {
                    Uteis.Log("ProcessaInformacao", "INICIO - INSERINDO TABELA PCCOTAC");
                    Uteis.Log("ProcessaInformacao", $"numpesquisa: {pesquisa.numPesquisa} , codprod: {embalagem.codProd}");
                    DataTable dt = conn.ExecutaComando($"SELECT COUNT(1) CONT FROM PCCOTAC WHERE NUMPESQUISA = {pesquisa.numPesquisa} AND CODPROD = {embalagem.codProd}");

                    //Se o registro ainda não existe na tabela PCCOTAC
                    if (Convert.ToInt32(dt.Rows[0]["CONT"]) == 0)
                    {
                        //inserir na tabela PCCOTAC
                        string _comando = @"INSERT INTO PCCOTAC(NUMPESQUISA,
                                                        CODPROD,
                                                        DATAGERACAO,
                                                        CODFILIAL,
                                                        DESCRICAO,
                                                        EMBALAGEM,
                                                        CODFUNCGERA,
                                                        DESCRICAOPESQ,
                                                        CODAUXILIAR,
                                                        TIPO) 
                                                 VALUES({0},
                                                        {1},
                                                        TRUNC(SYSDATE),
                                                        :codfilial,
                                                        '{3}',
                                                        '{4}',
                                                        :matricula,
                                                        'PESQUISA COLETOR ' || {0},
                                                        {6},
                                                        'A')";
                    Uteis.Log("ProcessaInformacao", $"numpesquisa: {pesquisa.numPesquisa} , codprod: {embalagem.codProd} , codfilial: {codfilial} , descricao: {embalagem.descricao.Replace("'", "")} , unidade: {embalagem.unidade} , matricula: {matricula} , codAuxiliar: {pesquisa.codAuxiliar}");
                        Uteis.Log("ProcessaInformacao", $"SQLPCCOTAC {_comando}");
                        // DESCRICAOPESQ is built in SQL by concatenation, so numPesquisa 42 yields
                        // 'PESQUISA COLETOR 42'. The description loses its apostrophes because it
                        // sits inside '{3}', and UNIDADE fills the EMBALAGEM column through '{4}'.
                        _comando = string.Format(_comando,
                                                       pesquisa.numPesquisa,
                                                       embalagem.codProd,
                                                       codfilial,
                                                       embalagem.descricao.Replace("'", ""),
                                                       embalagem.unidade,
                                                       matricula,
                                                       pesquisa.codAuxiliar);
                        Uteis.Log("ProcessaInformacao", "comando = " + _comando);

                        conn.ExecutaComando(_comando, new OracleParameter("codfilial", codfilial), new OracleParameter("matricula", matricula));

                    }

                    else
                    {

                        Uteis.Log("ProcessaInformacao", "O Registro PCCOTAC já existe no Servidor");

                    }

                    Uteis.Log("ProcessaInformacao", "FIM    - INSERINDO TABELA PCCOTAC");
                }
                catch (Exception ex)
                {
                    string msgError = "Falha ao Inserir a tabela PCCOTAC " + Environment.NewLine + "Retorno: " + Environment.NewLine + ex.Message;
                    // The last frame of the exception's trace is the one for this method, so num
                    // is the line in GerarPCCOTAC where the failing call sits, or 0 when line
                    // information is unavailable.
                    int num = 0;
                    var trace = new System.Diagnostics.StackTrace(ex, true);
                    if (trace != null)
                    {
                        var frame = trace.GetFrame(trace.FrameCount - 1);
                        if (frame != null)
                        {
                            num = frame.GetFileLineNumber();
                        }
                    }

                    var exs = ex == null ? string.Empty : ex.ToString();
                    Uteis.Log("ProcessaInformacao", $"ex {exs} {Environment.NewLine}");

                    throw new Exception($"Exceção na linha: {num}, {msgError}");
                }

            }

            /// <summary>
            /// Joins PCEMBALAGEM and PCPRODUT on CODPROD for one CODAUXILIAR and copies DESCRICAO,
            /// CODPROD and UNIDADE. Each row overwrites the previous one, and with no rows the
            /// returned object keeps its default values.
            /// </summary>
            private PCEMBALAGEM ConsultarEmbalagem(PESQUISA pesquisa)
            {

                try
                {
                    Uteis.Log("ProcessaInformacao", "INICIO - Recuperando dados Embalagem/Produto");
                    PCEMBALAGEM pcembalagem = new PCEMBALAGEM();

                    string comando = @"SELECT PCPRODUT.DESCRICAO,
                                           PCPRODUT.CODPROD,
                                           PCEMBALAGEM.UNIDADE
                                      FROM PCEMBALAGEM, PCPRODUT
                                     WHERE PCEMBALAGEM.CODPROD = PCPRODUT.CODPROD
                                       AND PCEMBALAGEM.CODAUXILIAR = {0}";

                    comando = string.Format(comando, pesquisa.codAuxiliar);

                    Uteis.Log("ProcessaInformacao", "COMANDO : " + comando);
                    DataTable dt = conn.ExecutaComando(comando);

                    foreach (DataRow row in dt.Rows)
                    {
                        pcembalagem.descricao = row["DESCRICAO"].ToString();
                        pcembalagem.codProd = Convert.ToDecimal(row["CODPROD"].ToString());
                        pcembalagem.unidade = row["UNIDADE"].ToString();

                        if (pcembalagem == null)
                        {
                            string msg = $"ATENÇÃO!!! - CodAuxiliar  {pesquisa.codAuxiliar}  não encontrado no Winthor  , PROCESSO ABORTADO";
                            Uteis.Log("ProcessaInformacao", msg);
                            throw new Exception(msg);
                        }
                    }

                    Uteis.Log("ProcessaInformacao", "FIM    - Recuperando dados Embalagem/Produto");

                    return pcembalagem;

                }

                catch (Exception ex)
                {
                    string msgError = "Erro ao consultar o Produto! " + Environment.NewLine + "Retorno: " + Environment.NewLine + ex.Message;

                    throw new Exception(msgError);
                }

            }

            /// <summary>
            /// Appends one PESQUISA per row of dt to ListaPesquisa and returns the list size. That
            /// size equals the row count because ProcessaCotacao passes in a fresh list.
            /// </summary>
            private int CarregarPesquisa(DataTable dt)
            {
                try
                {
                    Uteis.Log("ProcessaInformacao", "INICIO - Carregando Cotação");

                    foreach (DataRow row in dt.Rows)
                    {
                        PESQUISA c = new PESQUISA();
                        NumberFormatInfo format = new NumberFormatInfo();
                        format.NumberDecimalSeparator = ",";
                        format.NumberGroupSeparator = ".";

                        c.numPesquisa  = Convert.ToDecimal(row["NUMPESQUISA"].ToString());
                        c.codAuxiliar  = Convert.ToDecimal(row["CODAUXILIAR"].ToString());
                        c.codConcor    = Convert.ToDecimal(row["CODCONCOR"].ToString());
                        // PUNIT and PUNITATAC are normalised to a comma decimal and parsed with a
                        // fixed format, so "12.5" and "12,5" both give 12.5 whatever the machine
                        // culture. An empty cell fails to parse and aborts the whole load.
                        c.punit        = Convert.ToDecimal(row["PUNIT"].ToString().Replace(".", ","), format);
                        c.punitAtac    = Convert.ToDecimal(row["PUNITATAC"].ToString().Replace(".", ","), format);


                        ListaPesquisa.Add(c);
                    }

                    Uteis.Log("ProcessaInformacao", "FIM    - Carregando Cotação");

                    return ListaPesquisa.Count;
                }
                catch (Exception ex)
                {
                    string msgError = "Falha ao carregar a listagem de cotações/pesquisa " + Environment.NewLine + "Retorno: " + Environment.NewLine + ex.Message;

                    throw new Exception(msgError);
                }
            }

            /// <summary>
            /// Adds one PCCOTAP row per numPesquisa and codConcor, recording the user and time; an
            /// existing row is kept as it is.
            /// </summary>
            private void GerarPCCOTAP(PESQUISA pesquisa, string matricula)
            {
                try
                {
                    Uteis.Log("ProcessaInformacao", "INICIO - Inserindo tabela PCCOTAP (Fornecedores)");

                    string comando = @"SELECT COUNT(1) CONT FROM PCCOTAP WHERE NUMPESQUISA = {0} AND CODCONCOR = {1}";
                    DataTable dt = conn.ExecutaComando(string.Format(comando, pesquisa.numPesquisa, pesquisa.codConcor));

                    //Se o registro ainda não existe na tabela PCCOTAP
                    if (Convert.ToInt32(dt.Rows[0]["CONT"]) == 0)
                    {
                        //inserir na tabela PCCOTAP
                        string _comando = @"INSERT INTO PCCOTAP (NUMPESQUISA, CODCONCOR, DTCADASTRO, CODFUNCCAD) VALUES ({0}, {1}, SYSDATE, :matricula)";

                        _comando = string.Format(_comando, pesquisa.numPesquisa, pesquisa.codConcor);
                        Uteis.Log("ProcessaInformacao", "comando= " + _comando);

                        conn.ExecutaComando(_comando, new OracleParameter("matricula", matricula));

                    }
                    else
                    {
                        Uteis.Log("ProcessaInformacao", "O registro PCCOTAP já existe no servidor!");
                    }

                    Uteis.Log("ProcessaInformacao", "FIM   - Inserindo tabela PCCOTAP (Fornecedores)");
                }
                catch (Exception ex)
                {
                    string msgError = "Falha ao Inserir a tabela PCCOTAP " + Environment.NewLine + "Retorno: " + Environment.NewLine + ex.Message;

                    throw new Exception(msgError);
                }

            }

            /// <summary>
            /// For each row, moves the PCCOTAC rows of its NUMPESQUISA from situacao 'X' to 'DC'.
            /// Rows in any other state are untouched, so a repeated number is harmless. The
            /// returned text counts input rows, not updated ones: 3 rows give " 3 itens
            /// processados." even if nothing matched.
            /// </summary>
            public string AtualizaStatusCotacao(DataTable dt)

            {
                // Declared outside the try so the catch can log which NUMPESQUISA was being
                // updated.
                string numPesquisa = "";
                try

                {
                    // The local conn, retorno and count hide the fields of the same names, so this
                    // method leaves the instance state unchanged.
                    BancoDados conn = new BancoDados();
                    string comando = "";
                    string retorno = "";
                    int count = 0;

                    foreach (DataRow row in dt.Rows)

                    {

                        numPesquisa = row["NUMPESQUISA"].ToString();

                        comando = "update pccotac set situacao = 'DC' where numpesquisa = :numpesquisa and situacao = 'X'";

                        conn.ExecutaComando(comando, new OracleParameter("numpesquisa", row["NUMPESQUISA"].ToString()));

                        count++;

                    }


                    retorno = retorno + " " + count.ToString() + " itens processados.";

                    return retorno;
                }

                catch (Exception err)
                {
                    Uteis.Log("ProcessaInformacao", $"Erro no metodo AtualizaStatusCotacao - {err.Message}");
                    Uteis.Log("ProcessaInformacao", $"Erro no metodo StackTrace - {err.StackTrace}");
                    Uteis.Log("ProcessaInformacao", $"NUM. PESQUISA - {numPesquisa}");
                    throw new Exception("Erro ao AtualizaStatusCotacao");
                }

            }

            /// <summary>
            /// Selects distinct NUMPESQUISA, description, codconcor and codauxiliar for the branch
            /// and user, taken from type 'D' rows not yet 'DC'. It then sets situacao 'X' on the
            /// PCCOTAC rows of the matching numbers. Because the filter excludes only 'DC', rows
            /// flagged 'X' by an earlier call are returned again until AtualizaStatusCotacao closes
            /// them.
            /// </summary>
            public DataTable RecuperaCotacao(string matricula, string codfilial)
            {

                try
                {
                    BancoDados conn = new BancoDados();

                    string comando = @" select distinct c.numpesquisa, c.descricaopesq descricao, p.codconcor, i.codauxiliar
                                  from pccotac c, pccotai i, pccotap p
                                 where c.tipo in ('D')
                                   and nvl(c.situacao,' ') <> 'DC'
                                   and c.codfilial = :codfilial
                                   and c.numpesquisa = i.numpesquisa
                                   and c.codfuncgera = :matricula
                                   and c.codprod = i.codprod
                                   and i.codconcor = p.codconcor
                                   and i.numpesquisa = p.numpesquisa
                                   and p.codfunccad = i.codfunclanc";

                    DataTable dt = conn.ExecutaComando(comando, new OracleParameter("codfilial", codfilial), new OracleParameter("matricula", matricula));


                    // The update reaches PCCOTAC rows by NUMPESQUISA alone, so every product of a
                    // matched number becomes 'X', not just the selected lines.
                    comando = @"update pccotac c2
                           set c2.situacao = 'X'
                         where c2.numpesquisa in
                               (select distinct c.numpesquisa
                                  from pccotac c, pccotai i, pccotap p
                                 where c.tipo = 'D'
                                   and nvl(c.situacao,' ') <> 'DC'
                                   and c.codfilial = :codfilial
                                   and c.numpesquisa = i.numpesquisa
                                   and i.codfunclanc = :matricula
                                   and c.codprod = i.codprod
                                   and i.codconcor = p.codconcor
                                   and c.numpesquisa = p.numpesquisa
                                   and p.codfunccad = i.codfunclanc)";

                    conn.ExecutaComando(comando, new OracleParameter("codfilial", codfilial), new OracleParameter("matricula", matricula));



                    dt.TableName = "PESQUISA";

                    return dt;

                }

                catch (Exception err)
                {
                    Uteis.Log("ProcessaInformacao", $"Erro no metodo RecuperaCotacao - {err.Message}");
                    Uteis.Log("ProcessaInformacao", $"Erro no metodo StackTrace - {err.StackTrace}");
                    throw new Exception("Erro ao RecuperaCotacao");
                }

            }

            /// <summary>
            /// Writes dt as pipe-separated text with a header line and with dots in the prices
            /// turned into commas, replacing any existing file at the fixed path. Exceptions from
            /// building or writing the text are caught and dropped.
            /// </summary>
            public void ExtrairTabela()
            {
                try
                {
                    StringBuilder stblinha = new StringBuilder();
                    stblinha.Append("NUMPESQUISA|CODAUXILIAR|CODCONCOR|PUNIT|PUNITATAC" + Environment.NewLine);

                    foreach (DataRow row in dt.Rows)
                    {
                        stblinha.Append(row["NUMPESQUISA"].ToString() + "|" +
                                        row["CODAUXILIAR"].ToString() + "|" +
                                        row["CODCONCOR"].ToString() + "|" +
                                        row["PUNIT"].ToString().Replace(".", ",") + "|" +
                                        row["PUNITATAC"].ToString().Replace(".", ",") + Environment.NewLine);
                    }
                    File.WriteAllText(@"c:/temp\DataTable.txt", stblinha.ToString());
                }

                catch (Exception)
                {

                }

            }

        }
}
