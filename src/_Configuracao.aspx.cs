/*
 * Lets an operator enter Oracle connection settings and a decimal divisor. btnConfirmar_Click runs
 * every check and lists all failures in ListaErro at once. Only when all pass does it build a
 * TNS-style connection string, encrypt it with Criptografia using the hashed key, store it with
 * the divisor through BancoDados.gravarConexao, and clear the form.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text.RegularExpressions;
using System.Data.OracleClient;

namespace BrateVel
{
    public partial class _Configuracao : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btnConfirmar_Click(object sender, EventArgs e)
        {
            var erro = false;
            ListaErro.Items.Clear();

            string stringDeConexao = "Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1})))(CONNECT_DATA=(SERVICE_NAME={2}))); User Id={3}; Password={4};";
            string regexDivisorDecimais = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
            Regex rx = new Regex(regexDivisorDecimais);

            if (Endereco.Text == "")
            {
                ListaErro.Items.Add("Informe o endereço de conexão.");
                erro = true;
                Endereco.Focus();
            }

            if (Porta.Text == "")
            {
                ListaErro.Items.Add("Informe o porta de conexão.");
                erro = true;
                Porta.Focus();
            }

            if (Servico.Text == "")
            {
                ListaErro.Items.Add("Informe o serviço<SID> de conexão.");
                erro = true;
                Servico.Focus();
            }

            if (Usuario.Text == "")
            {
                ListaErro.Items.Add("Informe o usuário da conexão.");
                erro = true;
                Usuario.Focus();
            }

            if (Senha.Text == "")
            {
                ListaErro.Items.Add("Informe o senha da conexão.");
                erro = true;
                Senha.Focus();
            }

            if (ConfirmaSenha.Text == "")
            {
                ListaErro.Items.Add("Informe a senha de confirmação.");
                erro = true;
                ConfirmaSenha.Focus();
            }

            // Runs after the empty checks, so a filled password with an empty confirmation lists
            // both messages. Two empty fields are equal and add no mismatch message.
            if (Senha.Text != ConfirmaSenha.Text)
            {
                ListaErro.Items.Add("A senha de confirmação não coincide.");
                erro = true;
                ConfirmaSenha.Focus();
            }

            if (!rx.IsMatch(Divisor.Text) && (Divisor.Text != "." && Divisor.Text != ","))
            {
                ListaErro.Items.Add("Divisor inválido, divisor pode ser apenas . ou , Atual: " + Divisor.Text);
                erro = true;
                Divisor.Focus();
            }

            if (!erro)
            {
                BancoDados bd = new BancoDados();
                // Fields are inserted raw in the order host, port, service, user, password. Host
                // db1, port 1521 and service SRV give (HOST=db1)(PORT=1521) and
                // (SERVICE_NAME=SRV).
                stringDeConexao = string.Format(stringDeConexao, new[] { Endereco.Text, Porta.Text, Servico.Text, Usuario.Text, Senha.Text});
                // Passing true selects the MD5-derived key, so reading this value back needs
                // Descriptografar with true as well.
                string stringCryp = Criptografia.Criptografar(stringDeConexao, true);
                bd.gravarConexao(stringCryp, Divisor.Text);
                LimparTodosCampos(this);
                ListaErro.Items.Add("Executado com sucesso!");
            }
        }

        /// <summary>
        /// Walks the control tree depth-first from the given control, emptying every TextBox and
        /// recursing only into non-TextBox controls that have children.
        /// </summary>
        public void LimparTodosCampos(Control controle)
        {
            foreach (Control c in controle.Controls)
            {
                if (c is TextBox)
                {
                    ((TextBox)c).Text = string.Empty;
                }
                else if (c.Controls.Count > 0)
                {
                    LimparTodosCampos(c);
                }
            }
        }

    }
}
