// STAND-IN, not Oracle's ODP.NET: a replacement for Oracle.DataAccess.dll holding only the members
// that the project calls. Every command is handed on to MariaDB through MySqlConnector, in
// sql_mode 'ORACLE,EMPTY_STRING_IS_NULL', after OracleSql has adapted the few Oracle constructs
// that MariaDB lacks. The Oracle descriptor "(HOST=h)(PORT=p)(SERVICE_NAME=s) User Id=u;
// Password=pw;" names the MariaDB server h:p, database s, user u and password pw.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType { Varchar2, Decimal, Double, Date, Int16, Int32 }

    public class OracleConnection : IDisposable
    {
        internal readonly MySqlConnection Inner;
        internal OracleTransaction Ativa;

        public OracleConnection(string connectionString)
        {
            string Valor(string padrao) => Regex.Match(connectionString, padrao, RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            Inner = new MySqlConnection(new MySqlConnectionStringBuilder
            {
                Server = Valor(@"\(HOST=([^)]*)\)"),
                Port = uint.Parse(Valor(@"\(PORT=([^)]*)\)")),
                Database = Valor(@"\(SERVICE_NAME=([^)]*)\)"),
                UserID = Valor(@"User Id=([^;]*)"),
                Password = Valor(@"Password=([^;]*)"),
                AllowUserVariables = true,
                SslMode = MySqlSslMode.None,
                CharacterSet = "utf8mb4"
            }.ConnectionString);
        }

        public ConnectionState State => Inner.State;

        public void Open()
        {
            Inner.Open();
            using (var cmd = new MySqlCommand("SET SESSION sql_mode='ORACLE,EMPTY_STRING_IS_NULL'", Inner)) cmd.ExecuteNonQuery();
        }

        public void Close()
        {
            Ativa?.Fim();
            Inner.Close();
        }

        public void Dispose() => Close();

        public OracleCommand CreateCommand() => new OracleCommand(null, this);

        public OracleTransaction BeginTransaction(IsolationLevel nivel) => Ativa = new OracleTransaction(this, Inner.BeginTransaction(nivel));
    }

    public class OracleTransaction
    {
        internal readonly MySqlTransaction Inner;

        internal OracleTransaction(OracleConnection conexao, MySqlTransaction transacao)
        {
            Connection = conexao;
            Inner = transacao;
        }

        /// <summary>Null once the transaction is committed or rolled back.</summary>
        public OracleConnection Connection { get; private set; }

        public void Commit() { Inner.Commit(); Fim(); }

        public void Rollback() { Inner.Rollback(); Fim(); }

        internal void Fim()
        {
            if (Connection != null) Connection.Ativa = null;
            Connection = null;
        }
    }

    public class OracleParameter
    {
        public OracleParameter(string nome, object valor)
        {
            ParameterName = nome;
            Value = valor;
        }

        /// <summary>
        /// In this stub ParameterName is readable only inside this assembly and fixed at
        /// construction; in ODP.NET it is a public property that can also be set.
        /// </summary>
        internal string ParameterName { get; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public object Value { get; set; }
    }

    public class OracleParameterCollection
    {
        internal readonly List<OracleParameter> Lista = new List<OracleParameter>();

        public void AddRange(OracleParameter[] parametros) => Lista.AddRange(parametros);

        public OracleParameter Add(string nome, OracleDbType tipo) => Add(nome, tipo, 0);

        /// <summary>
        /// This stub ignores the type and size, and the parameter starts with a null value. ODP.NET
        /// sets OracleDbType and Size on the parameter it creates.
        /// </summary>
        public OracleParameter Add(string nome, OracleDbType tipo, int tamanho)
        {
            var p = new OracleParameter(nome, null);
            Lista.Add(p);
            return p;
        }

        public OracleParameter this[string nome] =>
            Lista.Find(p => string.Equals(p.ParameterName.TrimStart(':'), nome, StringComparison.OrdinalIgnoreCase))
            ?? throw new IndexOutOfRangeException("Parâmetro não encontrado: " + nome);
    }

    public class OracleCommand : IDisposable
    {
        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        // As in ODP.NET, a command runs in its connection's open transaction, whatever is set here.
        public OracleTransaction Transaction { get; set; }
        public OracleConnection Connection { get; set; }
        public bool BindByName { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        /// <summary>
        /// Disposing does nothing in this stub, unlike ODP.NET, whose command releases its
        /// resources.
        /// </summary>
        public void Dispose() { }

        public int ExecuteNonQuery()
        {
            // ALTER SESSION statements are not sent to the server in this stub and give 0; ODP.NET
            // runs them.
            if (Regex.IsMatch(CommandText, @"^\s*ALTER\s+SESSION\b", RegexOptions.IgnoreCase)) return 0;
            if (CommandType == CommandType.StoredProcedure) return ExecutaProcedure();
            using (var cmd = Prepara()) return cmd.ExecuteNonQuery();
        }

        /// <summary>The adapted text, with each :name bound by name or, without BindByName, by position.</summary>
        internal MySqlCommand Prepara()
        {
            var nomes = new List<string>();
            var cmd = new MySqlCommand(OracleSql.Adapta(CommandText, nomes), Connection.Inner, Connection.Ativa?.Inner);
            for (int i = 0; i < nomes.Count; i++)
            {
                var p = BindByName ? Parameters[nomes[i]] : Parameters.Lista[i];
                cmd.Parameters.AddWithValue("@b" + i, p.Value ?? DBNull.Value);
            }
            return cmd;
        }

        // CALL of the routine with the inputs and outputs in their order; the return value is not bound.
        int ExecutaProcedure()
        {
            using (var cmd = new MySqlCommand { Connection = Connection.Inner, Transaction = Connection.Ativa?.Inner })
            {
                var argumentos = new List<string>();
                // In this stub an InputOutput parameter is passed only as an input and its Value
                // is not read back, whereas ODP.NET updates it after the call.
                foreach (var p in Parameters.Lista.Where(p => p.Direction != ParameterDirection.ReturnValue))
                {
                    string nome = p.Direction == ParameterDirection.Output ? "@saida_" + p.ParameterName : "@b" + argumentos.Count;
                    if (p.Direction != ParameterDirection.Output) cmd.Parameters.AddWithValue(nome, p.Value ?? DBNull.Value);
                    argumentos.Add(nome);
                }
                cmd.CommandText = "CALL " + CommandText + "(" + string.Join(", ", argumentos) + ")";
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                foreach (var p in Parameters.Lista.Where(p => p.Direction == ParameterDirection.Output))
                {
                    cmd.CommandText = "SELECT @saida_" + p.ParameterName;
                    p.Value = cmd.ExecuteScalar();
                }
                return -1;
            }
        }
    }

    public class OracleDataAdapter
    {
        readonly OracleCommand comando;

        public OracleDataAdapter(OracleCommand command) => comando = command;

        /// <summary>
        /// Runs any statement; a query's columns come back named in upper case and its numbers as
        /// decimals without trailing zeros, as Oracle gives them.
        /// </summary>
        public int Fill(DataTable tabela)
        {
            var lido = new DataTable();
            using (var cmd = comando.Prepara()) new MySqlDataAdapter(cmd).Fill(lido);
            foreach (DataColumn c in lido.Columns)
                tabela.Columns.Add(c.ColumnName.ToUpperInvariant(), Numerica(c.DataType) ? typeof(decimal) : c.DataType);
            foreach (DataRow linha in lido.Rows)
                tabela.Rows.Add(linha.ItemArray.Select(v => v is DBNull || !Numerica(v.GetType()) ? v : Convert.ToDecimal(v) / 1.000000000000000000000000000000000m).ToArray());
            return lido.Rows.Count;
        }

        static bool Numerica(Type t) => t == typeof(decimal) || t == typeof(double) || t == typeof(float) || t == typeof(long)
            || t == typeof(int) || t == typeof(short) || t == typeof(sbyte) || t == typeof(ulong) || t == typeof(uint) || t == typeof(ushort) || t == typeof(byte);
    }

    /// <summary>
    /// Rewrites the Oracle constructs that MariaDB's Oracle mode lacks: (+) outer joins, TRUNC,
    /// TO_DATE, TO_NUMBER, TO_CHAR of a number, SYSTIMESTAMP, SYSDATE + days, two-argument
    /// REGEXP_REPLACE, and :name binds. String literals are never touched.
    /// </summary>
    internal static class OracleSql
    {
        const char Marca = '\u0001';

        public static string Adapta(string sql, List<string> binds)
        {
            sql = Troca(sql, @"\(\s*\+\s*\)", m => Marca.ToString());
            sql = Juncoes(sql);
            // With one argument this stub makes DATE of it, so TRUNC of a plain number is not cut
            // to an integer as Oracle does.
            sql = Chamada(sql, "TRUNC", a => a.Count == 1 ? "DATE(" + a[0] + ")" : "TRUNCATE(" + a[0] + "," + a[1] + ")");
            // Only the six listed format elements are mapped; any other Oracle format element
            // reaches STR_TO_DATE unchanged.
            sql = Chamada(sql, "TO_DATE", a => "STR_TO_DATE(" + a[0] + "," + Regex.Replace(a[1], "YYYY|HH24|DD|MM|MI|SS", f => Formatos[f.Value.ToUpperInvariant()], RegexOptions.IgnoreCase) + ")");
            // Oracle's TO_NUMBER keeps the value's full precision, but this cast keeps only 10
            // decimal places.
            sql = Chamada(sql, "TO_NUMBER", a => "CAST(" + a[0] + " AS DECIMAL(38,10))");
            sql = Chamada(sql, "TO_CHAR", a => a.Count == 1 ? "CAST(" + a[0] + " AS CHAR)" : null);
            sql = Chamada(sql, "REGEXP_REPLACE", a => a.Count == 2 ? "REGEXP_REPLACE(" + a[0] + "," + a[1] + ",'')" : null);
            sql = Troca(sql, @"\bSYSTIMESTAMP\b", m => "NOW(6)");
            sql = Troca(sql, @"\bSYSDATE\s*\+\s*([\w.]+)", m => "(SYSDATE + INTERVAL " + m.Groups[1].Value + " DAY)");
            return Troca(sql, @"(?<![\w:]):(\w+)", m => { binds.Add(m.Groups[1].Value); return "@b" + (binds.Count - 1); });
        }

        static readonly Dictionary<string, string> Formatos = new Dictionary<string, string>
        {
            { "YYYY", "%Y" }, { "HH24", "%H" }, { "DD", "%d" }, { "MM", "%m" }, { "MI", "%i" }, { "SS", "%s" }
        };

        /// <summary>
        /// The text with its string literals blanked out and, with soTopo, everything between
        /// parentheses too, so that what is found in it stands at the same place in the text.
        /// </summary>
        static string Mascara(string s, bool soTopo)
        {
            var m = s.ToCharArray();
            bool aspas = false;
            int nivel = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\'') aspas = !aspas;
                if (aspas || c == '\'') { m[i] = ' '; continue; }
                if (c == ')') nivel--;
                if (soTopo && (nivel > 0 || c == '(' || c == ')')) m[i] = ' ';
                if (c == '(') nivel++;
            }
            return new string(m);
        }

        static string Troca(string sql, string padrao, Func<Match, string> troca)
        {
            var sb = new StringBuilder();
            int ultimo = 0;
            foreach (Match m in Regex.Matches(Mascara(sql, false), padrao, RegexOptions.IgnoreCase))
            {
                sb.Append(sql, ultimo, m.Index - ultimo).Append(troca(m));
                ultimo = m.Index + m.Length;
            }
            return sb.Append(sql, ultimo, sql.Length - ultimo).ToString();
        }

        /// <summary>Each call of the function, innermost first, replaced by what troca makes of its arguments (null keeps it).</summary>
        static string Chamada(string sql, string nome, Func<List<string>, string> troca)
        {
            var achados = Regex.Matches(Mascara(sql, false), @"(?<![\w.])" + nome + @"\s*\(", RegexOptions.IgnoreCase);
            for (int k = achados.Count - 1; k >= 0; k--)
            {
                string m = Mascara(sql, false);
                int inicio = achados[k].Index, i = inicio + achados[k].Length, arg = i, nivel = 0;
                var argumentos = new List<string>();
                for (; nivel > 0 || m[i] != ')'; i++)
                {
                    if (m[i] == '(') nivel++;
                    else if (m[i] == ')') nivel--;
                    else if (m[i] == ',' && nivel == 0) { argumentos.Add(sql.Substring(arg, i - arg)); arg = i + 1; }
                }
                argumentos.Add(sql.Substring(arg, i - arg));
                string novo = troca(argumentos);
                if (novo != null) sql = sql.Substring(0, inicio) + novo + sql.Substring(i + 1);
            }
            return sql;
        }

        /// <summary>
        /// A query whose WHERE marks a table's columns with (+) gets that table as a LEFT JOIN on
        /// those predicates, after the other tables: FROM (a, b) LEFT JOIN c ON ... WHERE rest.
        /// </summary>
        static string Juncoes(string s)
        {
            if (s.IndexOf(Marca) < 0) return s;
            string m = Mascara(s, false);
            var sb = new StringBuilder();
            int nivel = 0, abre = 0, ultimo = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (m[i] == '(' && nivel++ == 0) abre = i + 1;
                else if (m[i] == ')' && --nivel == 0)
                {
                    sb.Append(s, ultimo, abre - ultimo).Append(Juncoes(s.Substring(abre, i - abre)));
                    ultimo = i;
                }
            }
            s = sb.Append(s, ultimo, s.Length - ultimo).ToString();

            string t = Mascara(s, true);
            int marca = t.IndexOf(Marca);
            if (marca < 0) return s;
            int where = Regex.Matches(t.Substring(0, marca), @"\bWHERE\b", RegexOptions.IgnoreCase).Cast<Match>().Last().Index;
            int from = Regex.Matches(t.Substring(0, where), @"\bFROM\b", RegexOptions.IgnoreCase).Cast<Match>().Last().Index;
            var final = Regex.Match(t.Substring(where), @"\b(GROUP\s+BY|ORDER\s+BY|HAVING|UNION)\b", RegexOptions.IgnoreCase);
            int fim = final.Success ? where + final.Index : s.Length;

            var tabelas = Partes(s, t, from + 4, where, ",");
            var predicados = Partes(s, t, where + 5, fim, @"\bAND\b");
            for (int i = 0; i < predicados.Count - 1; i++)
                if (Regex.IsMatch(Mascara(predicados[i], true), @"\bBETWEEN\b", RegexOptions.IgnoreCase))
                {
                    predicados[i] += " AND " + predicados[i + 1];
                    predicados.RemoveAt(i + 1);
                }

            var opcionais = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            var resto = new List<string>();
            foreach (var p in predicados)
            {
                var tabela = Regex.Match(p, @"(\w+)\s*\.\s*\w+\s*" + Marca);
                if (!tabela.Success) { resto.Add(p.Trim()); continue; }
                if (!opcionais.ContainsKey(tabela.Groups[1].Value)) opcionais[tabela.Groups[1].Value] = new List<string>();
                opcionais[tabela.Groups[1].Value].Add(p.Replace(Marca.ToString(), "").Trim());
            }

            var fixas = new List<string>();
            var juncoes = new StringBuilder();
            foreach (var item in tabelas.Select(x => x.Trim()))
            {
                if (opcionais.TryGetValue(Regex.Match(item, @"(\w+)$").Groups[1].Value, out var on))
                    juncoes.Append(" LEFT JOIN ").Append(item).Append(" ON ").Append(string.Join(" AND ", on));
                else
                    fixas.Add(item);
            }
            return s.Substring(0, from) + "FROM (" + string.Join(", ", fixas) + ")" + juncoes
                + (resto.Count > 0 ? " WHERE " + string.Join(" AND ", resto) : "") + " " + s.Substring(fim);
        }

        static List<string> Partes(string s, string t, int inicio, int fim, string separador)
        {
            var partes = new List<string>();
            int de = inicio;
            foreach (Match m in Regex.Matches(t.Substring(inicio, fim - inicio), separador, RegexOptions.IgnoreCase))
            {
                partes.Add(s.Substring(de, inicio + m.Index - de));
                de = inicio + m.Index + m.Length;
            }
            partes.Add(s.Substring(de, fim - de));
            return partes;
        }
    }
}
