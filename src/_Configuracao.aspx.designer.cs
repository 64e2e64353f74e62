namespace BrateVel
{
    public partial class _Configuracao
    {
        protected global::System.Web.UI.WebControls.BulletedList ListaErro;
        protected global::System.Web.UI.WebControls.Label EnderecoLabel;
        protected global::System.Web.UI.WebControls.TextBox Endereco;
        protected global::System.Web.UI.WebControls.Label PortaLabel;
        protected global::System.Web.UI.WebControls.TextBox Porta;
        protected global::System.Web.UI.WebControls.Label ServicoLabel;
        protected global::System.Web.UI.WebControls.TextBox Servico;
        protected global::System.Web.UI.WebControls.Label UsuarioLabel;
        protected global::System.Web.UI.WebControls.TextBox Usuario;
        protected global::System.Web.UI.WebControls.Label SenhaLabel;
        protected global::System.Web.UI.WebControls.TextBox Senha;
        protected global::System.Web.UI.WebControls.Label ConfirmaSenhaLabel;
        protected global::System.Web.UI.WebControls.TextBox ConfirmaSenha;
        protected global::System.Web.UI.WebControls.Label lblDivisor;
        protected global::System.Web.UI.WebControls.TextBox Divisor;
        protected global::System.Web.UI.WebControls.Button btnConfirmar;
    }
}
