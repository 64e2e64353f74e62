/*
 * Exposes a SOAP web service whose two main entry points route each request by a name string
 * inside a Dados envelope. RecuperaInformacao reads data and returns it as a table or a single
 * text value. ProcessaInformacao passes a table of changes to a handler class and returns the
 * handler's reply text. Every request first copies the caller's branch and registration codes into
 * static Uteis fields and writes log lines, while the constructor prepares the log folder and the
 * request timeout. Handler errors are logged and rethrown as a new exception, and quotation
 * processing runs on a background thread tracked in a static dictionary that later calls poll.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Xml.Serialization;

namespace BrateVel
{
    /// <summary>
    /// Descrição resumida de CyroNex
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class CyroNex : System.Web.Services.WebService
    {
        /// <summary>
        /// Runs for each service instance before any web method, so the log folder exists and
        /// Uteis.path is set before the first Log call of the request.
        /// </summary>
        public CyroNex()
        {
            // Resolves the application-relative "~/Log" folder to a physical disk path under the
            // site root.
            var Indir = Context.Request.MapPath(VirtualPathUtility.ToAbsolute("~/Log"));
            // CreateDirectory does nothing when the folder already exists, so repeated
            // construction does not fail on an existing folder.
            Directory.CreateDirectory(Indir);
            // Trimming before appending keeps exactly one trailing backslash, e.g. both
            // "D:\site\Log\" and "D:\site\Log" become "D:\site\Log\".
            Uteis.path = Indir.TrimEnd('\\') + "\\";
            // The value is in seconds.
            Server.ScriptTimeout = 300;   // 5 minutos
        }

        /// <summary>
        /// Reports the assembly version of the mobile executable published at the site root, or "0"
        /// when it cannot be read.
        /// </summary>
        [WebMethod]
        public string VersaoExecutavel()
        {
            // Physical site root, to which the executable's file name is appended directly.
            var pathMobile = HttpContext.Current.Server.MapPath("~/");
            // A missing file gives "0" without any attempt to read it.
            if (File.Exists(pathMobile + "CyroNexMobile.exe"))
            {
                try
                {
                    // GetAssemblyName reads the version from the file's assembly metadata; a file
                    // that is not a .NET assembly throws, which lands in the catch below.
                    return System.Reflection.AssemblyName.GetAssemblyName(pathMobile + "CyroNexMobile.exe").Version.ToString();
                }
                catch (Exception)
                {
                    // Any read failure is reported as "0", the same value as a missing file, so a
                    // caller cannot tell the two cases apart.
                    return "0";
                }
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        /// Returns the fixed service version string that both dispatchers also write to the log
        /// when they start.
        /// </summary>
        [WebMethod]
        public string VersaoWebService()
        {
            return "30.0.1.8";
        }

        /// <summary>
        /// Returns 30 days; the id argument plays no part in the result.
        /// </summary>
        [WebMethod]
        public int DiasLicenca(string id)
        {
            return 30;
        }

        /// <summary>
        /// Checks database access by counting rows in pcclient and returning the count; a failed
        /// query throws out of the method, since there is no catch here.
        /// </summary>
        [WebMethod]
        public int TestaBancoDados()
        {            
            // Clears the static branch and registration values left by any earlier request before
            // logging.
            Uteis.codfilial = "";
            Uteis.matricula = "";
            Uteis.Log("TestaBancoDados", "Testando banco de dados...");
            var bd = new BancoDados();
            // The query aliases the count as cont, and row 0 is read because an aggregate with no
            // grouping returns exactly one row, e.g. 1250 clients gives 1250.
            var count = Convert.ToInt32(bd.ExecutaComando("select count(1) cont from pcclient").Rows[0]["cont"].ToString());
            Uteis.Log("TestaBancoDados", "Banco de dados OK!");
            return count;
        }

        /// <summary>
        /// Read-side dispatcher: Nome picks the handler, Codigo and Codigo2 select a variant or
        /// carry keys, and the answer goes into result.Tabela as a DataTable or into result.Retorno
        /// as text. A Nome that matches no branch, or a branch whose test on Codigo fails, returns
        /// an empty Dados.
        /// </summary>
        [WebMethod]
        public Dados RecuperaInformacao(Dados dados)
        {
            // Copied into static Uteis fields before the first log line of this request.
            Uteis.codfilial = dados.CodFilial;
            Uteis.matricula = dados.Matricula;
            // Fresh envelope for the answer; any field no branch sets stays at its default.
            var result = new Dados();

            Uteis.Log("RecuperaInformacao", "Iniciando recuperação de informações...");
            Uteis.Log("Versão do WebService", VersaoWebService());

            try
            {
                Uteis.Log("RecuperaInformacao", "Dados.Nome = " + dados.Nome);

                // This test stands apart from the else-if chain that follows, so a "Usuario"
                // request is also compared against every later name before returning, matching
                // none of them.
                if (dados.Nome == "Usuario")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando usuários...");

                    // A non-empty Codigo is passed as the password, and the validation result
                    // comes back as text in Retorno rather than as a table.
                    if (!String.IsNullOrEmpty(dados.Codigo))
                    {
                        Uteis.Log("RecuperaInformacao", "Validando usuário/senha. Usuário = " + dados.Matricula);
                        var Usuario = new Usuario();
                        result.Retorno = Usuario.ValidaUsuarioSenha(dados.Matricula, dados.Codigo);
                    }
                    else
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando lista de usuários...");
                        var Usuario = new Usuario();
                        result.Tabela = Usuario.RecuperaUsuario();
                        Uteis.Log("RecuperaInformacao", "Lista Recuperada...");
                    }
                    
                }

                if (dados.Nome == "AcessoUsuario")
                {
                    if (!String.IsNullOrEmpty(dados.Codigo) && dados.Codigo == "Todos")
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando controle de acesso de todos usuários...");
                        var Usuario = new Usuario();
                        result.Tabela = Usuario.RecuperaAcessoUsuario();
                    }
                    else
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando controle de acesso dos usuários...");
                        var Usuario = new Usuario();
                        result.Tabela = Usuario.RecuperaAcessoUsuario(dados.Matricula);
                    }
                } 

                else if (dados.Nome == "Produto")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando produtos...");

                    var Produto = new Produto();

                    // An empty Codigo means a general listing, and Codigo2 must then hold an
                    // integer, or int.Parse throws and the catch below rethrows it.
                    if (String.IsNullOrEmpty(dados.Codigo))
                    {
                        Uteis.Log("RecuperaInformacao", "Consulta geral de produtos...");

                        result.Tabela = Produto.ConsultaProduto(dados.CodFilial, int.Parse(dados.Codigo2));
                        // DataTable.ToString gives the table name, so this line logs the name and
                        // not the rows.
                        Uteis.Log("RetornoInformacao ", result.Tabela.ToString());
                    }
                    else
                    {
                        Uteis.Log("RecuperaInformacao", "Consulta por código produtos. Código = " + dados.Codigo);
                        result.Tabela = Produto.ConsultaProdutoCodigo(dados.CodFilial, dados.Codigo);
                    }
                }
                else if (dados.Nome == "Produto_CodAuxiliar")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando produtos...");

                    var Produto = new Produto();

                    Uteis.Log("RecuperaInformacao", "Consulta por CodAuxiliar produtos. CodAuxiliar = " + dados.Codigo);
                    result.Tabela = Produto.ConsultaProdutoCodAuxiliar(dados.CodFilial, dados.Codigo);
                }
                else if (dados.Nome == "ProdutoAlteracao")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando produtos alteração...");

                    var Produto = new Produto();

                    // With an empty Codigo this branch sets nothing and the caller gets an empty
                    // result.
                    if (!String.IsNullOrEmpty(dados.Codigo))
                    {
                        Uteis.Log("RecuperaInformacao", "Consulta por código produtos alteração. Código = " + dados.Codigo);
                        result.Tabela = Produto.ConsultaProdutoCodigoAlteracao(dados.CodFilial, dados.Codigo);
                    }
                }
                else if (dados.Nome == "PrecoAux")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando preços auxiliares...");

                    var Produto = new Produto();

                    // Same split as Produto: an empty Codigo needs an integer in Codigo2,
                    // otherwise Codigo is the product code.
                    if (String.IsNullOrEmpty(dados.Codigo))
                    {
                        Uteis.Log("RecuperaInformacao", "Consulta geral de preços auxiliares...");

                        result.Tabela = Produto.ConsultaPrecoAux(dados.CodFilial, int.Parse(dados.Codigo2));
                    }
                    else
                    {
                        Uteis.Log("RecuperaInformacao", "Consulta preço aux por código produtos. Código = " + dados.Codigo);
                        result.Tabela = Produto.ConsultaPrecoAuxCodigo(dados.CodFilial, dados.Codigo);
                    }
                }

                else if (dados.Nome == "Embalagem")
                {
                    Uteis.Log("RecuperaInformacao", "Verificando embalagem. Códauxiliar = " + dados.Codigo);
                    var Embalagem = new Embalagem();
                    // The verification result is turned into text so that it fits in Retorno.
                    result.Retorno = Embalagem.VerificaEmbalagem(dados.CodFilial, dados.Codigo).ToString();
                }

                else if (dados.Nome == "CodEndereco")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando código do endereço...");

                    var Inventario = new Inventario();

                    // Only a non-empty Codigo triggers the lookup, the reverse of the branches
                    // that list everything on an empty Codigo.
                    if (!String.IsNullOrEmpty(dados.Codigo))
                    {
                        Uteis.Log("RecuperaInformacao", "Consulta geral de endereços...");
                        result.Tabela = Inventario.RecuperaCodEndereco(dados.CodFilial, dados.Codigo);
                    }
                }

                else if (dados.Nome == "Endereco")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando endereços...");

                    var Endereco = new Endereco();

                    // Only the empty-Codigo listing exists here; a non-empty Codigo returns
                    // nothing.
                    if (String.IsNullOrEmpty(dados.Codigo))
                    {
                        Uteis.Log("RecuperaInformacao", "Consulta geral de endereços...");

                        result.Tabela = Endereco.RecuperaEnderecoSemProd(dados.CodFilial);
                    }
                }
                else if (dados.Nome == "EnderecoProd")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando endereços de produtos...");

                    var Inventario = new Inventario();

                    // An empty Codigo lists every address for the branch; otherwise Codigo is the
                    // product and Codigo2 the inventory number, as the log line shows.
                    if (String.IsNullOrEmpty(dados.Codigo))
                    {
                        Uteis.Log("RecuperaInformacao", "Consulta de endereços com produto...");

                        result.Tabela = Inventario.RecuperaEndereco(dados.CodFilial);
                    }
                    else
                    {
                        Uteis.Log("RecuperaInformacao", "Consulta endereços por código produto. Código = " + dados.Codigo + " Numinvent = " + dados.Codigo2);
                        result.Tabela = Inventario.RecuperaEnderecoProd(dados.CodFilial, dados.Codigo, dados.Codigo2);
                    }
                }

                else if (dados.Nome == "Inventario")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando informações de inventário >> " + dados.Codigo);

                    var Inventario = new Inventario();

                    // Codigo chooses the query: empty lists inventories, the Cab values fetch
                    // headers by branch and registration, and the Item and Emb values fetch items
                    // and packaging by the key in Codigo2. An unrecognised Codigo sets nothing.
                    if (String.IsNullOrEmpty(dados.Codigo))
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando lista de inventários...");
                        result.Tabela = Inventario.RecuperaInventario(dados.CodFilial, dados.Matricula);
                    }
                    else if (dados.Codigo == "CabLoja")
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando Cabeçalho Inventario Loja...");
                        result.Tabela = Inventario.RecuperaInventarioCabLoja(dados.CodFilial, dados.Matricula);
                    }
                    else if (dados.Codigo == "ItemLoja")
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando Itens Inventario Loja...");
                        result.Tabela = Inventario.RecuperaInventarioItemLoja(dados.Codigo2);
                    }
                    else if (dados.Codigo == "EmbLoja")
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando Embalagens Inventario Loja...");
                        result.Tabela = Inventario.RecuperaInventarioEmbLoja(dados.Codigo2);
                    }
                    else if (dados.Codigo == "CabGer")
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando Cabeçalho Inventario Geral...");
                        result.Tabela = Inventario.RecuperaInventarioCabGer(dados.CodFilial, dados.Matricula);
                    }
                    else if (dados.Codigo == "ItemGer")
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando Itens Inventario Geral...");
                        result.Tabela = Inventario.RecuperaInventarioItemGer(dados.Codigo2);
                    }
                    else if (dados.Codigo == "EmbGer")
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando Embalagens Inventario Geral...");
                        result.Tabela = Inventario.RecuperaInventarioEmbGer(dados.Codigo2, dados.Matricula);
                    }
                }
                else if (dados.Nome == "ProdInventOnline")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando Produto Inventario Geral...");
                    var Inventario = new Inventario();
                    result.Tabela = Inventario.RecuperaProdutoInventarioOnline(dados.Codigo, dados.Codigo2);
                }
                else if (dados.Nome == "ProdInventLojaOnline")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando Produto Inventario Loja...");
                    var Inventario = new Inventario();
                    result.Tabela = Inventario.RecuperaProdutoInventarioLojaOnline(dados.Codigo, dados.Codigo2);
                }

                else if (dados.Nome == "Cotacao")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando lista de cotações...");
                    // The constructor takes the table, registration and branch used for
                    // processing; only the listing is needed here, so all three are null.
                    var Cotacao = new Cotacao(null, null, null);
                    result.Tabela = Cotacao.RecuperaCotacao(dados.Matricula, dados.CodFilial);
                }

                else if (dados.Nome == "Configuracoes")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando configurações...");
                    var Config = new Configuracoes();
                    result.Tabela = Config.RecuperaConfiguracoes(dados.CodFilial);
                }

                else if (dados.Nome == "Concorrente")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando lista de concorrentes...");
                    var Concorrente = new Concorrente();
                    result.Tabela = Concorrente.RecuperaConcorrentes();
                }

                else if (dados.Nome == "Bonus")
                {
                    var Bonus = new Bonus();

                    if (String.IsNullOrEmpty(dados.Codigo))
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando lista de bonus...");
                        result.Tabela = Bonus.RecuperaBonus(dados.CodFilial, dados.Matricula);
                    }
                    else
                    {
                        // Codigo names the query: "Divergencia" and "Cabecalho" are keywords, and
                        // any other value is a code searched within the bonus given in Codigo2.
                        if (dados.Codigo == "Divergencia")
                        {
                            Uteis.Log("RecuperaInformacao", "Recuperando divenrgência de bonus. Bonus = " + dados.Codigo2);
                            result.Tabela = Bonus.RecuperaDivergenciaBonus(dados.CodFilial, dados.Matricula, dados.Codigo2);
                        }
                        else if (dados.Codigo == "Cabecalho")
                        {
                            Uteis.Log("RecuperaInformacao", "Recuperando cabeçalhos de bonus.. Filial: " + dados.CodFilial + " Matricula: " + dados.Matricula);
                            result.Tabela = Bonus.RecuperaCabBonus(dados.CodFilial, dados.Matricula);
                        }
                        else
                        {
                            Uteis.Log("RecuperaInformacao", "Consultando bonus por código. Bonus = " + dados.Codigo2 + " Código = " + dados.Codigo);
                            result.Tabela = Bonus.RecuperaBonusCodigo(dados.Codigo2, dados.Codigo);
                        }
                    }
                }

                else if (dados.Nome == "BonusPreEntrada")
                {
                    var Bonus = new BonusPreEntrada();

                    // Same layout as the Bonus branch, but the list and divergence queries take
                    // only Codigo2 and the header query only the branch.
                    if (String.IsNullOrEmpty(dados.Codigo))
                    {
                        Uteis.Log("RecuperaInformacao", "Recuperando lista de bonus pré-entrada...");
                        result.Tabela = Bonus.RecuperaBonus(dados.Codigo2);
                    }
                    else
                    {
                        if (dados.Codigo == "Divergencia")
                        {
                            Uteis.Log("RecuperaInformacao", "Recuperando divenrgência de bonus pré-entrada. Bonus = " + dados.Codigo2);
                            result.Tabela = Bonus.RecuperaDivergenciaBonus(dados.Codigo2);
                        }
                        else if (dados.Codigo == "Cabecalho")
                        {
                            Uteis.Log("RecuperaInformacao", "Recuperando cabeçalhos de bonus pré-entrada.. Filial: " + dados.CodFilial + " Matricula: " + dados.Matricula);
                            result.Tabela = Bonus.RecuperaCabBonus(dados.CodFilial);
                        }
                        else
                        {
                            Uteis.Log("RecuperaInformacao", "Consultando bonus por código pré-entrada. Bonus = " + dados.Codigo2 + " Código = " + dados.Codigo);
                            result.Tabela = Bonus.RecuperaBonusCodigo(dados.Codigo2, dados.Codigo);
                        }
                    }
                }

                else if (dados.Nome == "Bonus_Descricao")
                {
                    var Bonus = new Bonus();

                    Uteis.Log("RecuperaInformacao", "Consultando bonus por descrição. Bonus = " + dados.Codigo2 + " Descrição = " + dados.Codigo);
                    result.Tabela = Bonus.RecuperaBonusDescricao(dados.Codigo2, dados.Codigo);
                }

                else if (dados.Nome == "Motivo")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando lista de motivos...");
                    var Motivo = new Motivo();
                    result.Tabela = Motivo.RecuperaMotivos();
                }

                else if (dados.Nome == "MotivoAvaria")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando lista de motivos de avaria...");
                    var Motivo = new Motivo();
                    result.Tabela = Motivo.RecuperaMotivosAvaria();
                }

                else if (dados.Nome == "Abastecimento")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando lista de abastecimentos...");
                    var Abastecimento = new Abastecimento();
                    result.Tabela = Abastecimento.RecuperaAbastecimentos(dados.CodFilial, dados.Matricula);
                }

                else if (dados.Nome == "Separacaoconf")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando lista de separações e conferência...");
                    var SeparacaoConf = new SeparacaoConf();
                    result.Tabela = SeparacaoConf.RecuperaSeparacaoConf(dados.CodFilial, dados.Matricula);
                }

                else if (dados.Nome == "NovoInvet")
                {
                    var Inventario = new Inventario();
                    Uteis.Log("RecuperaInformacao", "Verificando se existe um produto no inventario...");
                    result.Tabela = Inventario.RecuperaProdutoInventario(dados.Codigo, dados.Codigo2);
                }

                else if (dados.Nome == "PreDevAvaria")
                {
                    var PreDevAvaria = new PreDevAvaria();
                    Uteis.Log("RecuperaInformacao", "Verificando se existe produto para pré-devolução avaria...");
                    // An empty Codigo lists by branch; a Codigo narrows the same query through its
                    // two-argument overload.
                    if (String.IsNullOrEmpty(dados.Codigo))
                    {
                        result.Tabela = PreDevAvaria.RecuperaPreDevAvaria(dados.CodFilial);
                    }
                    else
                    {
                        result.Tabela = PreDevAvaria.RecuperaPreDevAvaria(dados.CodFilial, dados.Codigo);
                    }
                }

                else if (dados.Nome == "PreDevAvariaFornec")
                {
                    var Produto = new PreDevAvaria();
                    Uteis.Log("RecuperaInformacao", "Recuperando lista de fornecedores para pré-devolução avaria...");
                    result.Tabela = Produto.RecuperaPreDevAvariaFornec(dados.CodFilial);
                }

                else if (dados.Nome == "PreDevAvariaProd")
                {
                    var Produto = new PreDevAvaria();
                    Uteis.Log("RecuperaInformacao", "Recuperando o produto para pré-devolução avaria...");
                    result.Tabela = Produto.RecuperaPreDevAvariaProd(dados.CodFilial, dados.Codigo, dados.Codigo2);
                }

                else if (dados.Nome == "RecuperaPedidos")
                {
                    var Conferencia = new Conferencia();
                    Uteis.Log("RecuperaInformacao", "Recuperando os pedidos/carregamentos para conferências...");
                    result.Tabela = Conferencia.RecuperaPedidos(dados.Matricula);
                }
                else if (dados.Nome == "RecuperaPedidosCab")
                {
                    var Conferencia = new Conferencia();
                    Uteis.Log("RecuperaInformacao", "Recuperando os cabeçalhos pedidos/carregamentos para conferências...");
                    result.Tabela = Conferencia.RecuperaPedidosCab(dados.Matricula);
                }
                else if (dados.Nome == "RecuperaPedidosProdPed")
                {
                    var Conferencia = new Conferencia();
                    Uteis.Log("RecuperaInformacao", "Recuperando os produtos pedidos para conferências...");
                    result.Tabela = Conferencia.RecuperaPedidosProdPed(dados.Matricula, dados.Codigo, dados.Codigo2);
                }
                else if (dados.Nome == "RecuperaPedidosProdCar")
                {
                    var Conferencia = new Conferencia();
                    Uteis.Log("RecuperaInformacao", "Recuperando os produtos carregamentos para conferências...");
                    result.Tabela = Conferencia.RecuperaPedidosProdCar(dados.Matricula, dados.Codigo, dados.Codigo2);
                }

                else if (dados.Nome == "RecuperaLocais")
                {
                    var Inventario = new Inventario();
                    Uteis.Log("RecuperaLocais", "Recuperando os locais...");
                    result.Tabela = Inventario.RecuperaLocais();
                }

                else if (dados.Nome == "ConsultarProduto")
                {
                    Uteis.Log("RecuperaInformacao", "consultando produto...");

                    var Produto = new Produto();

                    if ((!String.IsNullOrEmpty(dados.Codigo)))
                    {
                        Uteis.Log("RecuperaInformacao", "Consultar Produtos...");
                        result.Tabela = Produto.ConsultaProdutoSimples(dados.CodFilial, dados.Codigo);
                    }
                }
                else if (dados.Nome == "ConsultarAbastecimentoProduto")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando abastecimento produto...");
                    var Abastecimento = new Abastecimento();
                    // This branch passes the request's own Tabela into the query, unlike the other
                    // read branches.
                    result.Tabela = Abastecimento.ConsultarAbastecimento(dados.CodFilial, dados.Codigo, dados.Tabela);
                }
                else if (dados.Nome == "UsaLocalArmazenagem")
                {
                    Uteis.Log("RecuperaInformacao", "Recuperando parametro usaLocalArmazenagem...");
                    var Abastecimento = new Abastecimento();
                    result.Tabela = Abastecimento.ConsultarParametroUsaLocalArmazenagem();
                }
                else if (dados.Nome == "Fornecedor")
                {
                    Uteis.Log("ProcessaInformacao", "Processando Fornecedor...");
                    // A name in Codigo2 takes precedence over a code in Codigo; with both empty,
                    // nothing is returned.
                    if (!String.IsNullOrEmpty(dados.Codigo2))
                    {
                        var Fornecedor = new Fornecedor();
                        result.Tabela = Fornecedor.RecuperaFornecedorPorNome(dados.Codigo2);
                    }
                    else if (!String.IsNullOrEmpty(dados.Codigo))
                    {
                        var Fornecedor = new Fornecedor();
                        result.Tabela = Fornecedor.RecuperaFornecedorPorCodigo(dados.Codigo);
                    }
                }
            }
            catch (Exception ex)
            {
                // The trace is captured as text because the exception thrown below is new and
                // would otherwise carry only its own trace.
                string messageBack = ex.Message + Environment.NewLine + ex.StackTrace;
                // ex.ToString adds the exception type and any inner exceptions to what is logged.
                var sExMsg = ex == null ? string.Empty : ex.ToString();
                Uteis.Log("ProcessaInformacao", String.Format("ex {0} {1}", sExMsg, Environment.NewLine));
                Uteis.Log("RecuperaInformacao", "Erro ao processar!");
                Uteis.Log("RecuperaInformacao", messageBack);
                // The new exception carries only text, the message and the original trace joined
                // by a newline; the original exception type and inner exception do not reach the
                // SOAP client.
                throw new Exception(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Reached only when no handler threw.
            return result;
        }

        /// <summary>
        /// Write-side dispatcher: Nome chooses a handler that receives the rows in dados.Tabela,
        /// usually with registration and branch, and the handler's reply goes into result.Retorno.
        /// An unknown Nome returns an empty Dados.
        /// </summary>
        [WebMethod]
        public Dados ProcessaInformacao(Dados dados)
        {
            Uteis.codfilial = dados.CodFilial;
            Uteis.matricula = dados.Matricula;
            Uteis.Log("ProcessaInformacao", "Iniciando processamento de informações...");
            Uteis.Log("Versão do WebService", VersaoWebService());
            var result = new Dados();

            try
            {
                Uteis.Log("ProcessaInformacao", "Dados.Nome = " + dados.Nome);

                if (dados.Nome == "Embalagem")
                {
                    Uteis.Log("ProcessaInformacao", "Processando embalagem...");
                    var Embalagem = new Embalagem();
                    result.Retorno = Embalagem.ProcessaEmbalagem(dados.CodFilial, dados.Tabela);
                }

                else if (dados.Nome == "Bonus")
                {
                    Uteis.Log("ProcessaInformacao", "Processando bonus...");
                    var Bonus = new Bonus();
                    result.Retorno = Bonus.ProcessaBonus(dados.Tabela, dados.Matricula, dados.CodFilial);
                }

                else if (dados.Nome == "BonusPreEntrada")
                {
                    Uteis.Log("ProcessaInformacao", "Processando bonus...");
                    var Bonus = new BonusPreEntrada();
                    // With Codigo "FechaBonus" the overload taking Codigo2, branch and Codigo3 is
                    // called instead of the table-based one.
                    if (dados.Codigo == "FechaBonus")
                        result.Retorno = Bonus.ProcessaBonus(dados.Codigo2, dados.CodFilial, dados.Codigo3);
                    else
                        result.Retorno = Bonus.ProcessaBonus(dados.Tabela, dados.Matricula, dados.CodFilial);
                }

                else if (dados.Nome == "Inventario")
                {
                    Uteis.Log("ProcessaInformacao", "Processando inventario...");
                    var Inv = new Inventario();
                    // "Novo" creates an inventory from the rows; any other Codigo, including
                    // empty, goes to processing of an existing one.
                    if (dados.Codigo == "Novo")
                    {
                        Uteis.Log("ProcessaInformacao", "Criando novo inventario...");
                        result.Retorno = Inv.CriaNovoInventario(dados.Tabela, dados.Matricula, dados.CodFilial);
                    }
                    else
                    {
                        Uteis.Log("ProcessaInformacao", "Processando inventario existente...");
                        result.Retorno = Inv.ProcessaInventario(dados.Tabela, dados.Matricula, dados.CodFilial);
                    }
                }

                else if (dados.Nome == "Cotacao")
                {
                    Uteis.Log("ProcessaInformacao", "Iniciando processamento cotação...");
                    // ProcessaCotacao is started below with no argument, so the data it works on
                    // has to come in through this constructor.
                    var Cotacao = new Cotacao(dados.Tabela, dados.Matricula, dados.CodFilial);
                    if (dados.Codigo == "Atualiza")
                    {
                        Uteis.Log("ProcessaInformacao", "Atualizando status cotação...");
                        result.Retorno = Cotacao.AtualizaStatusCotacao(dados.Tabela);
                    }
                    else if (dados.Codigo == "ValidaProcessamento")
                    {
                        Uteis.Log("ProcessaInformacao", "Validando processamento...");

                        // Starts as "Concluido" and is overwritten by each listed entry whose
                        // status is "Processando" or "Erro", so the last such entry decides: for
                        // "10,11" with 10 in Erro and 11 in Processando, the answer is
                        // "Processando".
                        string statusRetorno = "Concluido";

                        // Retorno carries the comma-separated search numbers that the start branch
                        // below returned; a number not in the dictionary makes the indexer throw,
                        // which ends in the catch.
                        foreach (string NumPesquisa in dados.Retorno.Split(','))
                        {
                            Identificacao id = ListaStatusProcessamento.ListaProcessamento[NumPesquisa];

                            Uteis.Log("ProcessaInformacao", "Validando Status: " + id.Status + "Identificação: " + id.ID);

                            if (id.Status == "Processando")
                            {
                                statusRetorno = "Processando";
                            }

                            if (id.Status == "Erro")
                            {
                                statusRetorno = "Erro";
                            }

                        }

                        result.Retorno = statusRetorno;
                    }
                    else
                    {
                        // Stays null until the first new search number is registered, so if every
                        // row's number is already tracked, Retorno comes back null.
                        string valorRetorno = null;
                        foreach (DataRow row in dados.Tabela.Rows)
                        {
                            Identificacao id = new Identificacao();

                            // The lookup uses the static dictionary shared by all requests; a
                            // number already present keeps its existing entry and status and is
                            // not added again.
                            if (ListaStatusProcessamento.ListaProcessamento.Count > 0)
                            {
                                // The key is the string form of the NUMPESQUISA column value.
                                if (ListaStatusProcessamento.ListaProcessamento.ContainsKey(row["NUMPESQUISA"].ToString()))
                                {
                                    id = ListaStatusProcessamento.ListaProcessamento[row["NUMPESQUISA"].ToString()];
                                }
                            }

                            // A fresh Identificacao has a null ID, which marks a number that was
                            // not found in the dictionary.
                            if (id.ID == null)
                            {
                                id = new Identificacao();

                                id.Status = "Processando";
                                id.ID = row["NUMPESQUISA"].ToString();

                                // Commas go only between numbers, e.g. rows 5, 7 and 9 with 7
                                // already tracked give "5,9".
                                if (valorRetorno != null) { valorRetorno += ","; }

                                valorRetorno += row["NUMPESQUISA"].ToString();

                                // The number is registered as Processando before the thread
                                // starts, so a ValidaProcessamento call can find it right away.
                                ListaStatusProcessamento.ListaProcessamento.Add(row["NUMPESQUISA"].ToString(), id);
                            }


                        }

                        // The thread starts after every row is registered, and the method returns
                        // without waiting for it; progress is read later through
                        // ValidaProcessamento.
                        System.Threading.Thread thProcessaCot = new System.Threading.Thread(Cotacao.ProcessaCotacao);
                        thProcessaCot.Start();
                        result.Retorno = valorRetorno;
                        Uteis.Log("ProcessaInformacao", string.Format("retorno Pesquisa: {0}", valorRetorno));
                    }
                }

                else if (dados.Nome == "Etiqueta")
                {
                    Uteis.Log("ProcessaInformacao", "Processando etiqueta...");
                    var Etiqueta = new Etiqueta();
                    result.Retorno = Etiqueta.ProcessaEtiqueta(dados.Tabela, dados.Matricula);
                }

                else if (dados.Nome == "Abastecimento")
                {
                    Uteis.Log("ProcessaInformacao", "Processando abastecimento...");
                    var Abastecimento = new Abastecimento();
                    result.Retorno = Abastecimento.ProcessaAbastecimento(dados.CodFilial, dados.Matricula, dados.Tabela);
                }

                else if (dados.Nome == "Separacao")
                {
                    Uteis.Log("ProcessaInformacao", "Processando separacao...");
                    var SeparacaoConf = new SeparacaoConf();
                    result.Retorno = SeparacaoConf.ProcessaSeparacao(dados.CodFilial, dados.Matricula, dados.Tabela);
                }

                else if (dados.Nome == "PreDevAvaria")
                {
                    Uteis.Log("ProcessaInformacao", "Processando pré-devolução de avaria...");
                    var PreDevAvaria = new PreDevAvaria();
                    result.Retorno = PreDevAvaria.ProcessaPreDevAvaria(dados.CodFilial, dados.Matricula, dados.Tabela);
                }

                else if (dados.Nome == "AbastecimentoProduto")
                {
                    Uteis.Log("ProcessaInformacao", "Processando abastecimento produto...");
                    var AbastecimentoProduto = new Abastecimento();
                    result.Retorno = AbastecimentoProduto.ProcessaAbastecimentoProduto(dados.CodFilial, dados.Matricula, dados.Tabela);
                }

                else if (dados.Nome == "Avaria")
                {
                    Uteis.Log("ProcessaInformacao", "Processando avarias...");
                    var Avaria = new Avaria();
                    result.Retorno = Avaria.ProcessaAvaria(dados.Tabela, dados.Matricula, dados.CodFilial);
                }
            }
            catch (Exception ex)
            {
                // Same log-and-rethrow pattern as RecuperaInformacao, without logging ex.ToString.
                string messageBack = ex.Message + Environment.NewLine + ex.StackTrace;
                Uteis.Log("ProcessaInformacao", "Erro ao processar!");
                Uteis.Log("ProcessaInformacao", messageBack);
                throw new Exception(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Holds a table with registration and branch codes in private fields that only its
        /// constructor sets.
        /// </summary>
        public class ThreadParametros
        {
            private DataTable dt;
            private String matricula;
            private String codfilial;

            public ThreadParametros(DataTable _dt, String _matricula, String _codfilial)
            {
                this.dt = _dt;
                this.matricula = _matricula;
                this.codfilial = _codfilial;

            }
            
        }
    }
}
