<%@ Page Title="Configuração" Language="C#" MasterPageFile="~/Site.Master" CodeBehind="_Configuracao.aspx.cs" Inherits="BrateVel._Configuracao" %>
<asp:Content ID="Corpo" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Conexão com o banco de dados</h2>
    <asp:BulletedList ID="ListaErro" runat="server" />
    <p><asp:Label ID="EnderecoLabel" runat="server" AssociatedControlID="Endereco" Text="Endereço:" />
       <asp:TextBox ID="Endereco" runat="server" /></p>
    <p><asp:Label ID="PortaLabel" runat="server" AssociatedControlID="Porta" Text="Porta:" />
       <asp:TextBox ID="Porta" runat="server" /></p>
    <p><asp:Label ID="ServicoLabel" runat="server" AssociatedControlID="Servico" Text="Serviço:" />
       <asp:TextBox ID="Servico" runat="server" /></p>
    <p><asp:Label ID="UsuarioLabel" runat="server" AssociatedControlID="Usuario" Text="Usuário:" />
       <asp:TextBox ID="Usuario" runat="server" /></p>
    <p><asp:Label ID="SenhaLabel" runat="server" AssociatedControlID="Senha" Text="Senha:" />
       <asp:TextBox ID="Senha" runat="server" TextMode="Password" /></p>
    <p><asp:Label ID="ConfirmaSenhaLabel" runat="server" AssociatedControlID="ConfirmaSenha" Text="Confirmação da senha:" />
       <asp:TextBox ID="ConfirmaSenha" runat="server" TextMode="Password" /></p>
    <p><asp:Label ID="lblDivisor" runat="server" AssociatedControlID="Divisor" Text="Divisor decimal:" />
       <asp:TextBox ID="Divisor" runat="server" /></p>
    <asp:Button ID="btnConfirmar" runat="server" Text="Confirmar" OnClick="btnConfirmar_Click" />
</asp:Content>
