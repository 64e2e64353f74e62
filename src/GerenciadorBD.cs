using System;
using System.Collections.Generic;
using System.Web;
using Oracle.DataAccess.Client;
using System.Data;
using System.Configuration;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace BrateVel
{
    /// <summary>
    /// Each instance holds at most one connection. Without a transaction it is closed after every
    /// command; inside a transaction it stays open until the transaction is committed or rolled
    /// back.
    /// </summary>
    public class BancoDados
    {
        OracleConnection conexaoBD = null;
        OracleTransaction transacao;
        string StringConexao = null;

        private OracleConnection GetConnection()
        {
            String strConexao = System.Configuration.ConfigurationManager.ConnectionStrings["Conex"].ConnectionString;
            // The configured string is stored encrypted by the configuration page, with
            // Criptografia's key, and must be decrypted with the same class before it can be used.
            // A value that is not Base64 makes Convert.FromBase64String throw here.
            StringConexao = Criptografia.Descriptografar(strConexao, true);
            return new OracleConnection(StringConexao);
        }

        // metodo para iniciar uma transacao no banco de dados 
        public void IniciarTransacao()
        {
            try
            {
                if (conexaoBD == null)
                {
                    conexaoBD = GetConnection();
                    // The connection is opened explicitly, because BeginTransaction needs an open
                    // connection.
                    if (conexaoBD.State != ConnectionState.Open) conexaoBD.Open();
                    //Verifica se a conexão está Aberta, se não estiver a mesma será aberta atraves do método OpenConnection()
                    transacao = conexaoBD.BeginTransaction(IsolationLevel.ReadCommitted);

                    //Defini a variavel transacao com 'Transaction' => transacao Aberta
                }
                else
                {
                    if (!this.TransacaoAberta)
                    {
                        //Verifica se a mesma encontra-se aberta neste objeto de conexão, Caso ocorra e forem feitas estas operações será aberta outra transacao para este objeto não ocorrendo erro , Exception
                        transacao = conexaoBD.BeginTransaction(IsolationLevel.ReadCommitted);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Netodo para Finalizar a transacao
        public void FinalizarTransacao()
        {
            try
            {
                if (conexaoBD != null && conexaoBD.State == ConnectionState.Open)
                {
                    if (this.TransacaoAberta)
                    {
                        //Verifica se a mesma encontra-se aberta neste objeto de conexão
                        transacao.Commit();
                        //Executa o comando 'Commit' para efetivar as operações em banco de Dados
                    }
                }
                // The connection is closed even when no transaction was open.
                FecharConexao();
            }
            catch (Exception e)
            {
                // A failed commit also closes the connection, and its error is kept as the inner one.
                FecharConexao();
                throw new Exception("Erro ao Finalizar Transação!", e);
                //Exceção caso ocorra erro durante a execução dos comandos ou não exista comandos Transaction para efetivar
            }
        }

        //Metodo para Desfazer as operações feitas
        public void RollbackTransacao()
        {//Metodo para desfazer as alteraçoes ou seja Rolback(Cancela) ou seja nenhuma operação e concretizada
            try
            {
                if (conexaoBD != null && conexaoBD.State == ConnectionState.Open)
                {
                    if (this.TransacaoAberta)
                    {
                        transacao.Rollback();
                    }
                    FecharConexao();
                }
            }
            catch (Exception)
            {
                throw new Exception("Não existe Transação ativa!");
            }
        }

        // Metodo para verificar se existe alguma transacao ativa
        public bool TransacaoAberta
        {
            get
            {
                // False when no transaction was started, or the last one has ended.
                return transacao != null && transacao.Connection != null;
            }
        }

        // Fecha conexao caso exista aberta no objeto de Conexao 
        public void FecharConexao()
        {
            if (conexaoBD != null)
            {
                conexaoBD.Close();
                conexaoBD = null;
            }
            // The transaction ends with its connection, so later commands run on their own again.
            transacao = null;
        }

        public DataTable ExecutaComando(string comando)
        {
            return ExecutaComando(comando, new OracleParameter[0]);
        }

        public DataTable ExecutaComando(string comando, params OracleParameter[] parametros)
        {
            if (conexaoBD == null) conexaoBD = GetConnection();
            OracleConnection conexao = conexaoBD;
            if (conexao.State != ConnectionState.Open) conexao.Open();

            OracleCommand command = conexao.CreateCommand();
            if (transacao != null) command.Transaction = transacao;
            DataTable dt = new DataTable();
            // Runs before every command so that the session uses comma as the decimal mark and dot
            // as the group separator. Numbers that are converted to text in SQL depend on this
            // setting.
            command.CommandText = "ALTER SESSION SET NLS_NUMERIC_CHARACTERS=',.'";
            command.CommandType = CommandType.Text;
            command.ExecuteNonQuery();
            command.CommandText = comando;
            command.CommandType = CommandType.Text;
            // Parameters are matched by name, so a name used twice in the SQL, such as
            // :qtregistrada, needs only one OracleParameter.
            command.BindByName = true;
            if (parametros != null) command.Parameters.AddRange(parametros);
            try
            {
                OracleDataAdapter da = new OracleDataAdapter(command);
                da.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                Uteis.Log("ProcessaSeparacao", "ERRO AO EXECUTAR: " + ex.Message + System.Environment.NewLine + "Comando: " + command.CommandText);
                if (conexao.State == ConnectionState.Open)
                {
                    conexao.Close();
                }
                command.Dispose();
                conexao.Dispose();
                FecharConexao();
                throw ex;
            }
            finally
            {
                // Without a transaction, the connection is closed and released after every call,
                // so each command commits on its own.
                if (transacao == null)
                {
                    if (conexao.State == ConnectionState.Open)
                    {
                        conexao.Close();
                    }

                    command.Dispose();
                    conexao.Dispose();
                    FecharConexao();
                }
                else
                {
                    command.Dispose();
                }
            }

        }

        /// <summary>
        /// Runs SQL without parameters and returns nothing.
        /// </summary>
        public void ExecutaComandoNonQuery(string comando)
        {
            if (conexaoBD == null) conexaoBD = GetConnection();
            OracleConnection conexao = conexaoBD;
            if (conexao.State != ConnectionState.Open) conexao.Open();
            OracleCommand command = conexao.CreateCommand();
            if (transacao != null) command.Transaction = transacao;
            command.Connection = conexao;
            command.CommandText = "ALTER SESSION SET NLS_NUMERIC_CHARACTERS=',.'";
            command.CommandType = CommandType.Text;
            command.ExecuteNonQuery();
            command.CommandText = comando;

            command.CommandType = CommandType.Text;
            try
            {
                command.Connection = conexao;
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Uteis.Log("ProcessaSeparacao", "ERRO AO EXECUTAR: " + ex.Message + System.Environment.NewLine + "Comando: " + command.CommandText);
                if (conexao.State == ConnectionState.Open)
                {
                    conexao.Close();
                }
                command.Dispose();
                conexao.Dispose();
                FecharConexao();
                throw ex;
            }
            finally
            {
                if (transacao == null)
                {
                    if (conexao.State == ConnectionState.Open)
                    {
                        conexao.Close();
                    }
                    command.Dispose();
                    conexao.Dispose();
                    FecharConexao();
                }
                else
                {
                    command.Dispose();
                }
            }

        }

        public static String Descriptografar(String texto, Boolean usaHash)
        {
            byte[] TDESKey;

            byte[] tempBytes = Convert.FromBase64String(texto);

            // When usaHash is true, the key is the 16-byte MD5 of the key text, which is a valid
            // TripleDES key length.
            if (usaHash)
            {
                MD5CryptoServiceProvider tempHash = new MD5CryptoServiceProvider();
                TDESKey = tempHash.ComputeHash(System.Text.Encoding.UTF8.GetBytes("CHAVE_CRIPTOGRAFIA"));
                tempHash.Clear();
            }
            else
                TDESKey = System.Text.Encoding.UTF8.GetBytes("CHAVE_CRIPTOGRAFIA");

            TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
            tripleDes.Key = TDESKey;
            // ECB mode uses no IV, so the same plain text always gives the same cipher text.
            tripleDes.Mode = CipherMode.ECB;
            tripleDes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tripleDes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(tempBytes, 0, tempBytes.Length);
            tripleDes.Clear();

            return System.Text.Encoding.UTF8.GetString(resultArray);
        }

        public Dictionary<string, string> ExecutaProcedure(string nomeProc, List<ParamProcedure> parametros)
        {
            if (conexaoBD == null) conexaoBD = GetConnection();
            OracleConnection conexao = conexaoBD;
            // The connection is opened in the try below, after the values are converted, so a value
            // that does not convert leaves no connection open.
            OracleCommand command = new OracleCommand(nomeProc, conexao);
            if (transacao != null) command.Transaction = transacao;
            command.CommandType = CommandType.StoredProcedure;

            foreach (ParamProcedure param in parametros)
            {
                if (param.direcao == ParameterDirection.Output)
                {
                    // Output values are limited to 2000 characters.
                    OracleParameter outputParam = command.Parameters.Add(param.nome, param.tipo, 2000);
                    outputParam.Direction = System.Data.ParameterDirection.Output;
                }
                else if (param.direcao == ParameterDirection.ReturnValue)
                {
                    OracleParameter outputParam = command.Parameters.Add(param.nome, param.tipo, 2000);
                    outputParam.Direction = System.Data.ParameterDirection.ReturnValue;
                }
                else
                {
                    if (param.tipo == OracleDbType.Double || param.tipo == OracleDbType.Decimal)
                    {
                        command.Parameters.Add(param.nome, param.tipo).Value = Convert.ToDecimal(param.valor);
                    }
                    else if (param.tipo == OracleDbType.Date)
                    {
                        // Date values must be in the exact format dd/MM/yyyy HH:mm:ss; anything
                        // else makes ParseExact throw.
                        DateTime dtReal = DateTime.ParseExact(param.valor, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        command.Parameters.Add(param.nome, param.tipo).Value = dtReal;
                    }
                    else if (param.tipo == OracleDbType.Int16 || param.tipo == OracleDbType.Int32)
                    {
                        command.Parameters.Add(param.nome, param.tipo).Value = Convert.ToInt32(param.valor);
                    }
                    else
                    {
                        command.Parameters.Add(param.nome, param.tipo).Value = param.valor;
                    }

                }

            }
            Dictionary<String, String> itens = new Dictionary<string, string>();

            try
            {
                if (conexao.State != ConnectionState.Open) conexao.Open();
                command.Connection = conexao;
                command.ExecuteNonQuery();

                foreach (ParamProcedure param in parametros)
                {
                    if (param.direcao == ParameterDirection.Output)
                    {
                        // Only Output values are returned; ReturnValue parameters are bound but
                        // not read back.
                        itens.Add(param.nome, command.Parameters[param.nome].Value.ToString());
                        Uteis.Log("ExecutaProcedure", string.Format("Retorno {0} || {1}: ", param.nome, command.Parameters[param.nome].Value.ToString()));
                    }
                }

                return itens;
            }
            catch (Exception ex)
            {
                Uteis.Log("ExecutaProcedure", string.Format("Erro ao executar Procedure, {0}", ex.Message));
                if (conexao.State == ConnectionState.Open)
                {
                    conexao.Close();
                }
                command.Dispose();
                conexao.Dispose();
                FecharConexao();
                throw ex;
            }
            finally
            {
                if (transacao == null)
                {
                    if (conexao.State == ConnectionState.Open)
                    {
                        conexao.Close();
                    }

                    command.Dispose();
                    conexao.Dispose();
                    FecharConexao();
                }
                else
                {
                    command.Dispose();
                }
            }

        }

        /// <summary>
        /// Overwrites the "Conex" entry in web.config. The divisor argument is not used. The value
        /// must already be encrypted, because GetConnection decrypts it.
        /// </summary>
        public void gravarConexao(String comando, String divisor)
        {
            System.Configuration.Configuration config = WebConfigurationManager.OpenWebConfiguration("~");
            ConnectionStringsSection section = config.ConnectionStrings;
            section.ConnectionStrings["Conex"].ConnectionString = comando;
            config.Save();
            // As IIS does on a change of web.config, the application restarts, so the next request
            // reads the saved connection; some hosts do not restart it by themselves.
            HttpRuntime.UnloadAppDomain();
        }


    }

    /// <summary>
    /// Describes a single stored procedure parameter. Its value is text and is converted according
    /// to its type in ExecutaProcedure.
    /// </summary>
    public class ParamProcedure
    {
        public string nome { get; set; }
        public string valor { get; set; }
        public OracleDbType tipo { get; set; }
        public ParameterDirection direcao { get; set; }

    }
}
