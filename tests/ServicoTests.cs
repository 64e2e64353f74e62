/*
 * Checks the service's fixed answers (versions and license days), its client count and its list of
 * active competitors. It also tests the configuration page _Configuracao.aspx. That page's form is
 * posted back the way a browser would, and its validation messages are read from the page's li
 * items. The last test saves a new connection through the page and shows that the running service
 * then reads the database through it.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace BrateVel.Tests
{
    public class ServicoTests : TesteServico
    {
        public ServicoTests(Servico servico) : base(servico) { }

        [Fact]
        public void VersoesELicenca()
        {
            // Returns a fixed version string and 30 license days whatever id is passed.
            Assert.Equal("30.0.1.8", Cliente.VersaoWebService());
            Assert.Equal(30, Cliente.DiasLicenca("qualquer"));
            // The executable version reads "0" while no such file sits in the web root.
            Assert.Equal("0", Cliente.VersaoExecutavel());

            var exe = Path.Combine(S.Raiz, "CyroNexMobile.exe");
            // Any assembly will do; the xUnit one gives a known version to compare against.
            File.Copy(typeof(FactAttribute).Assembly.Location, exe);
            try
            {
                Assert.Equal(typeof(FactAttribute).Assembly.GetName().Version.ToString(), Cliente.VersaoExecutavel());
            }
            finally { File.Delete(exe); }
        }

        [Fact]
        public void TestaBancoDadosContaClientes()
        {
            S.Inserir("pcclient", new { codcli = 1, cliente = "UM" });
            S.Inserir("pcclient", new { codcli = 2, cliente = "DOIS" });
            Assert.Equal(2, Cliente.TestaBancoDados());
        }

        [Fact]
        public void ConcorrentesSoAtivos()
        {
            S.Inserir("pcconcor", new { codconcor = 1, concorrente = "ATIVO", ativo = "S" });
            S.Inserir("pcconcor", new { codconcor = 2, concorrente = "INATIVO", ativo = "N" });
            var t = Recupera("Concorrente").Tabela;
            Assert.Equal("CONCORRENTES", t.TableName);
            // The competitor with ativo "N" is left out.
            Assert.Equal(new[] { "ATIVO" }, t.Rows.Cast<System.Data.DataRow>().Select(r => r["CONCORRENTE"]));
        }

        [Fact]
        public void PaginaDeConfiguracaoValidaOsCampos()
        {
            // With every field empty, seven messages come back in form order, and the divisor
            // message ends with the empty current value.
            Assert.Equal(new[] { "Informe o endereço de conexão.", "Informe o porta de conexão.", "Informe o serviço<SID> de conexão.",
                                 "Informe o usuário da conexão.", "Informe o senha da conexão.", "Informe a senha de confirmação.",
                                 "Divisor inválido, divisor pode ser apenas . ou , Atual: " },
                         Configurar("", "", "", "", "", "", ""));
            // A mismatched confirmation yields only that one message.
            Assert.Equal(new[] { "A senha de confirmação não coincide." }, Configurar("127.0.0.1", "3306", "x", "u", "a", "b", ","));
            // The rejected divisor is echoed after "Atual: ".
            Assert.Equal(new[] { "Divisor inválido, divisor pode ser apenas . ou , Atual: ;" }, Configurar("127.0.0.1", "3306", "x", "u", "a", "a", ";"));
        }

        [Fact]
        public void PaginaDeConfiguracaoGravaConexaoUsadaPeloServico()
        {
            // A user of its own, so that the saved connection differs from the one the test host began with.
            string banco = S.Banco, porta = Servico.Porta, usuario = "pagina", senha = "senha-pagina";
            // IF NOT EXISTS lets repeated runs reuse the account, and GRANT limits it to this
            // test's database.
            S.Executar("CREATE USER IF NOT EXISTS 'pagina'@'127.0.0.1' IDENTIFIED BY 'senha-pagina'");
            S.Executar("GRANT ALL ON " + banco + ".* TO 'pagina'@'127.0.0.1'");
            S.Inserir("pcclient", new { codcli = 7, cliente = "SETE" });

            var pagina = Postar(new Dictionary<string, string> { { "Endereco", "127.0.0.1" }, { "Porta", porta }, { "Servico", banco },
                { "Usuario", usuario }, { "Senha", senha }, { "ConfirmaSenha", senha }, { "Divisor", "," } });

            Assert.Equal(new[] { "Executado com sucesso!" }, Mensagens(pagina));
            // After saving, the page must not echo the database name back in an input value.
            Assert.DoesNotContain("value=\"" + banco + "\"", pagina);
            Assert.Equal(Servico.Descritor(banco, usuario, senha), Criptografia.Descriptografar(S.Conexao, true));
            // One client was inserted above, so 1 shows that the service reads this database under
            // the newly saved account.
            Assert.Equal(1, Cliente.TestaBancoDados());
        }

        List<string> Configurar(string endereco, string porta, string servico, string usuario, string senha, string confirma, string divisor) =>
            Mensagens(Postar(new Dictionary<string, string> { { "Endereco", endereco }, { "Porta", porta }, { "Servico", servico },
                { "Usuario", usuario }, { "Senha", senha }, { "ConfirmaSenha", confirma }, { "Divisor", divisor } }));

        /// <summary>
        /// Takes the text of each li item in page order, HTML-decoded so accented messages compare
        /// as plain strings.
        /// </summary>
        static List<string> Mensagens(string pagina) => Regex.Matches(pagina, "<li>(.*?)</li>").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();

        string Postar(Dictionary<string, string> campos)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                var formulario = new NameValueCollection();
                string pagina = web.DownloadString(S.Url + "_Configuracao.aspx");
                // Hidden inputs, such as the page's postback state, are copied as served so the
                // post is accepted as a postback of that page.
                foreach (Match m in Regex.Matches(pagina, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                    formulario[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
                // Any input name with a "$" takes the part after it as the field key, so a name
                // ending in "$Porta" gets campos["Porta"]. Names with no entry, such as the submit
                // button, get "Confirmar".
                foreach (Match m in Regex.Matches(pagina, "name=\"([^\"]+\\$(\\w+))\""))
                    formulario[m.Groups[1].Value] = campos.TryGetValue(m.Groups[2].Value, out var v) ? v : "Confirmar";
                // UploadValues posts the form and returns the raw reply bytes, decoded here as
                // UTF-8.
                return Encoding.UTF8.GetString(web.UploadValues(S.Url + "_Configuracao.aspx", formulario));
            }
        }
    }
}
