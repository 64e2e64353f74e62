/*
 * Builds an isolated environment for the tests and tears it down afterwards. It creates a uniquely
 * named MariaDB database loaded from a schema script, and a temporary copy of the web root whose
 * Web.config connection points at that database. It then runs the site through host.sh on two
 * loopback ports. One Servico is shared as the xUnit fixture of the "Servico" collection, and
 * TesteServico empties every table before each test and talks to the site through a SOAP proxy.
 * Helpers open a new unpooled connection per call for inserts, queries and locks, and Dispose
 * stops the host, drops the database and deletes the copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Linq;
using BrateVel;
using MySqlConnector;
using Xunit;

namespace BrateVel.Tests
{
    /// <summary>
    /// A fresh database made from the stand-in schema, and a copy of the web root served by
    /// host.sh on free loopback ports, its Conex pointing at that database.
    /// </summary>
    public sealed class Servico : IDisposable
    {
        /// <summary>
        /// Resolved once per process by walking up from the test binaries to the folder that holds
        /// host.sh.
        /// </summary>
        public static readonly string Repositorio = AcharRepositorio();
        /// <summary>
        /// The port, user and password come from DB_PORT, DB_USER and DB_PASSWORD, with built-in
        /// defaults when these are unset.
        /// </summary>
        public static readonly string Porta = Environment.GetEnvironmentVariable("DB_PORT") ?? "3306";
        static readonly string Usuario = Environment.GetEnvironmentVariable("DB_USER") ?? "brate";
        static readonly string Senha = Environment.GetEnvironmentVariable("DB_PASSWORD") ?? "brate";

        /// <summary>
        /// An 8-hex-digit suffix from a new GUID gives each fixture its own database, named
        /// "teste_" plus those eight characters.
        /// </summary>
        public readonly string Banco = "teste_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly string Raiz = Path.Combine(Path.GetTempPath(), "brate-web-" + Guid.NewGuid().ToString("N"));
        public readonly string Url;
        readonly Process host;
        /// <summary>
        /// Base table names are read once after the schema loads, and Limpar deletes from each of
        /// them.
        /// </summary>
        readonly string[] tabelas;

        public Servico()
        {
            // The database is created and the schema loaded through the mariadb command line,
            // since the script is fed in by shell redirection.
            Mariadb("-e \"CREATE DATABASE " + Banco + "\"");
            Mariadb(Banco + " < '" + Path.Combine(Repositorio, "stubs", "erp-schema.sql") + "'");
            // Only BASE TABLE rows are kept, so views never become targets of Limpar's deletes.
            tabelas = Consulta("select table_name from information_schema.tables where table_schema = database() and table_type = 'BASE TABLE'")
                .Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();

            // The copy is made before GravarConexao, which edits only the copy's Web.config.
            Copiar(Path.Combine(Repositorio, "src"), Raiz);
            GravarConexao(Descritor(Banco, Usuario, Senha));

            // Two OS-assigned loopback ports, one for HTTP and one passed to host.sh as the
            // FastCGI port.
            int http = PortaLivre(), fastcgi = PortaLivre();
            Url = "http://127.0.0.1:" + http + "/";
            // host.sh receives the web root, the HTTP port and the FastCGI port in that order; the
            // single quotes keep paths with spaces intact.
            host = Process.Start(new ProcessStartInfo("bash", string.Format("'{0}' '{1}' {2} {3}", Path.Combine(Repositorio, "host.sh"), Raiz, http, fastcgi)) { UseShellExecute = false });
            // Polls up to 120 times at 500 ms, about 60 seconds, until the service page answers
            // 200. Get returns 0 while nothing is listening yet.
            for (int i = 0; i < 120 && Get("BrateVel.asmx") != HttpStatusCode.OK; i++) Thread.Sleep(500);
        }

        public static string Descritor(string banco, string usuario, string senha) => string.Format(
            "Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST=127.0.0.1)(PORT={0})))(CONNECT_DATA=(SERVICE_NAME={1}))); User Id={2}; Password={3};",
            Porta, banco, usuario, senha);

        public string WebConfig => Path.Combine(Raiz, "Web.config");

        /// <summary>
        /// The value is still encrypted; Criptografia.Descriptografar turns it back into a
        /// descriptor.
        /// </summary>
        public string Conexao => XDocument.Load(WebConfig).Descendants("add").First(e => (string)e.Attribute("name") == "Conex").Attribute("connectionString").Value;

        public void GravarConexao(string descritor)
        {
            var config = XDocument.Load(WebConfig);
            // First throws when Web.config has no add element named Conex. Otherwise its
            // connectionString is replaced by the encrypted descriptor.
            config.Descendants("add").First(e => (string)e.Attribute("name") == "Conex").SetAttributeValue("connectionString", Criptografia.Criptografar(descritor, true));
            config.Save(WebConfig);
        }

        /// <summary>
        /// Each call builds a new proxy, so the two requests in AoMesmoTempo never share one.
        /// </summary>
        public CyroNexCliente Cliente() => new CyroNexCliente(Url + "BrateVel.asmx");

        /// <summary>Empties every table, so that each test sees only the rows it puts in.</summary>
        public void Limpar() => Executar(string.Join(";", tabelas.Select(t => "delete from " + t)));

        public void Inserir(string tabela, object linha)
        {
            var colunas = linha.GetType().GetProperties();
            Executar(string.Format("insert into {0} ({1}) values ({2})", tabela, string.Join(",", colunas.Select(c => c.Name)),
                string.Join(",", colunas.Select((c, i) => "@p" + i))), colunas.Select(c => c.GetValue(linha)).ToArray());
        }

        public void Executar(string sql, params object[] valores)
        {
            // Each statement opens and closes its own connection, so no session state carries over
            // between calls.
            using (var conexao = Abrir())
            using (var cmd = Comando(conexao, sql, valores)) cmd.ExecuteNonQuery();
        }

        public DataTable Consulta(string sql, params object[] valores)
        {
            var tabela = new DataTable();
            using (var conexao = Abrir())
            using (var cmd = Comando(conexao, sql, valores)) new MySqlDataAdapter(cmd).Fill(tabela);
            // Decimals without trailing zeros, as the service answers them: 27.000000 reads 27.
            foreach (DataRow linha in tabela.Rows)
                foreach (DataColumn c in tabela.Columns)
                    if (linha[c] is decimal d) linha[c] = d / 1.000000000000000000000000000000000m;
            return tabela;
        }

        public object Valor(string sql, params object[] valores)
        {
            using (var conexao = Abrir())
            using (var cmd = Comando(conexao, sql, valores)) return cmd.ExecuteScalar();
        }

        /// <summary>Holds a write lock on the table, so that the service waits for it, until disposed.</summary>
        public IDisposable Bloquear(string tabela)
        {
            var conexao = Abrir();
            // LOCK TABLES belongs to this session, so it lasts exactly as long as this connection
            // stays open.
            using (var cmd = Comando(conexao, "LOCK TABLES " + tabela + " WRITE", new object[0])) cmd.ExecuteNonQuery();
            // The open connection itself is the handle. Disposing it closes the session, which
            // releases the lock, so callers must dispose it.
            return conexao;
        }

        public HttpStatusCode Get(string caminho)
        {
            try
            {
                using (var resposta = (HttpWebResponse)WebRequest.Create(Url + caminho).GetResponse()) return resposta.StatusCode;
            }
            catch (WebException e) when (e.Response != null) { return ((HttpWebResponse)e.Response).StatusCode; }
            catch (WebException) { return 0; }
        }

        public void Dispose()
        {
            // Sends SIGTERM through kill, then waits up to 10 seconds for the bash process before
            // dropping the database and deleting the folder.
            Process.Start("kill", "-TERM " + host.Id).WaitForExit();
            host.WaitForExit(10000);
            Mariadb("-e \"DROP DATABASE " + Banco + "\"");
            Directory.Delete(Raiz, true);
        }

        MySqlConnection Abrir()
        {
            // Pooling=false makes disposing close the server session, which is what ends a lock
            // taken by Bloquear.
            var conexao = new MySqlConnection(string.Format("Server=127.0.0.1;Port={0};Database={1};User ID={2};Password={3};SslMode=None;Pooling=false", Porta, Banco, Usuario, Senha));
            conexao.Open();
            return conexao;
        }

        static MySqlCommand Comando(MySqlConnection conexao, string sql, object[] valores)
        {
            var cmd = new MySqlCommand(sql, conexao);
            // The @p0, @p1… names match the placeholders that Inserir writes; a null value is
            // bound as DBNull.
            for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
            return cmd;
        }

        static void Mariadb(string argumentos)
        {
            // Double quotes in the arguments are escaped so they survive inside the outer bash -c
            // "…" quoting.
            var p = Process.Start(new ProcessStartInfo("bash", "-c \"mariadb -h127.0.0.1 -P" + Porta + " -u" + Usuario + " -p" + Senha + " " + argumentos.Replace("\"", "\\\"") + "\"") { UseShellExecute = false });
            p.WaitForExit();
            // A nonzero exit stops the caller, and the message includes the arguments that failed.
            if (p.ExitCode != 0) throw new InvalidOperationException("mariadb " + argumentos);
        }

        static int PortaLivre()
        {
            // Binding to port 0 lets the OS pick a free port, which is read and then released for
            // host.sh to use.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        static void Copiar(string de, string para)
        {
            Directory.CreateDirectory(para);
            foreach (var arquivo in Directory.GetFiles(de)) File.Copy(arquivo, Path.Combine(para, Path.GetFileName(arquivo)));
            // Folders named obj are skipped at every level of the recursion.
            foreach (var pasta in Directory.GetDirectories(de).Where(d => Path.GetFileName(d) != "obj"))
                Copiar(pasta, Path.Combine(para, Path.GetFileName(pasta)));
        }

        static string AcharRepositorio()
        {
            var pasta = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(pasta.FullName, "host.sh"))) pasta = pasta.Parent;
            return pasta.FullName;
        }
    }

    /// <summary>
    /// xUnit builds one Servico for every class in this collection and does not run those classes
    /// in parallel, so only one test uses the database at a time.
    /// </summary>
    [CollectionDefinition("Servico")]
    public class ColecaoServico : ICollectionFixture<Servico> { }

    /// <summary>Base of the tests: one shared service, emptied before each test.</summary>
    [Collection("Servico")]
    public abstract class TesteServico
    {
        protected readonly Servico S;
        protected readonly CyroNexCliente Cliente;

        /// <summary>
        /// xUnit makes a new instance for each test, so Limpar runs before every test, ahead of any
        /// seeding in derived constructors.
        /// </summary>
        protected TesteServico(Servico servico)
        {
            S = servico;
            S.Limpar();
            Cliente = S.Cliente();
        }

        /// <summary>
        /// The branch defaults to "1" and the matricula to "10", which the seeded data is built
        /// around.
        /// </summary>
        protected Dados Recupera(string nome, string codigo = null, string codigo2 = null, string filial = "1", string matricula = "10", DataTable tabela = null) =>
            Cliente.RecuperaInformacao(new Dados { Nome = nome, Codigo = codigo, Codigo2 = codigo2, CodFilial = filial, Matricula = matricula, Tabela = tabela });

        protected Dados Processa(string nome, DataTable tabela, string codigo = null, string codigo2 = null, string codigo3 = null, string filial = "1", string matricula = "10", string retorno = null) =>
            Cliente.ProcessaInformacao(new Dados { Nome = nome, Codigo = codigo, Codigo2 = codigo2, Codigo3 = codigo3, CodFilial = filial, Matricula = matricula, Tabela = tabela, Retorno = retorno });

        /// <summary>Sends the two requests at once while the table is locked, so that both reach it together.</summary>
        protected Dados[] AoMesmoTempo(string tabela, Dados a, Dados b)
        {
            System.Threading.Tasks.Task<Dados> ta, tb;
            using (S.Bloquear(tabela))
            {
                // Both requests start while the table is locked, so they block on it; the 2-second
                // sleep gives them time to get there before the lock is released.
                ta = System.Threading.Tasks.Task.Run(() => S.Cliente().ProcessaInformacao(a));
                tb = System.Threading.Tasks.Task.Run(() => S.Cliente().ProcessaInformacao(b));
                Thread.Sleep(2000);
            }
            // Result waits for each request, which can only finish once the using block has
            // released the lock.
            return new[] { ta.Result, tb.Result };
        }

        /// <summary>One column of a table, each value as invariant text.</summary>
        protected static string[] Coluna(DataTable t, string coluna) =>
            t.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[coluna], System.Globalization.CultureInfo.InvariantCulture)).ToArray();

        /// <summary>Two columns of a table, each row as "a:b", sorted.</summary>
        protected static string[] Pares(DataTable t, string a, string b) =>
            Coluna(t, a).Zip(Coluna(t, b), (x, y) => x + ":" + y).OrderBy(x => x).ToArray();

        /// <summary>Each row as its values joined by ":", sorted.</summary>
        protected static string[] Linhas(DataTable t) =>
            t.Rows.Cast<DataRow>().Select(r => string.Join(":", r.ItemArray.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))).OrderBy(x => x).ToArray();

        /// <summary>A table named T with the given columns (all text, as the device sends them) and rows.</summary>
        protected static DataTable Tabela(string colunas, params object[][] linhas)
        {
            var t = new DataTable("T");
            foreach (var c in colunas.Split(',')) t.Columns.Add(c.Trim());
            // Every value becomes invariant text and null becomes DBNull. For example, Tabela("A,
            // B", new object[] { 1.5m, null }) gives columns A and B holding "1.5" and DBNull.
            foreach (var l in linhas) t.Rows.Add(l.Select(v => v == null ? (object)DBNull.Value : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray());
            return t;
        }
    }

    /// <summary>A small SOAP proxy for BrateVel.asmx, sending and receiving the project's own Dados.</summary>
    [WebServiceBinding(Name = "CyroNexSoap", Namespace = "http://tempuri.org/")]
    public class CyroNexCliente : SoapHttpClientProtocol
    {
        public CyroNexCliente(string url)
        {
            Url = url;
            // The timeout is 300000 ms, that is 5 minutes, so slow or lock-blocked requests are
            // not cut short.
            Timeout = 300000;
        }

        [SoapDocumentMethod("http://tempuri.org/VersaoExecutavel")]
        public string VersaoExecutavel() => (string)Invoke("VersaoExecutavel", new object[0])[0];

        [SoapDocumentMethod("http://tempuri.org/VersaoWebService")]
        public string VersaoWebService() => (string)Invoke("VersaoWebService", new object[0])[0];

        [SoapDocumentMethod("http://tempuri.org/DiasLicenca")]
        public int DiasLicenca(string id) => (int)Invoke("DiasLicenca", new object[] { id })[0];

        [SoapDocumentMethod("http://tempuri.org/TestaBancoDados")]
        public int TestaBancoDados() => (int)Invoke("TestaBancoDados", new object[0])[0];

        /// <summary>
        /// Dados is both the request and the reply; Invoke returns the reply as the first element
        /// of an object array.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/RecuperaInformacao")]
        public Dados RecuperaInformacao(Dados dados) => (Dados)Invoke("RecuperaInformacao", new object[] { dados })[0];

        [SoapDocumentMethod("http://tempuri.org/ProcessaInformacao")]
        public Dados ProcessaInformacao(Dados dados) => (Dados)Invoke("ProcessaInformacao", new object[] { dados })[0];
    }
}
