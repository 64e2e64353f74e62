/*
 * Seeds active employee 10 and inactive employee 11, who has a deletion date, both in branch 1 and
 * profile 9. The tests then check login, the user list and per-routine access answers from the
 * service.
 */
using System.Linq;
using Xunit;

namespace BrateVel.Tests
{
    public class UsuarioTests : TesteServico
    {
        public UsuarioTests(Servico servico) : base(servico)
        {
            S.Inserir("pcempr", new { matricula = 10, nome = "JOAO", codfilial = "1", usuariobd = "JOAO", senhabd = "segredo", codperfil = 9, situacao = "A" });
            S.Inserir("pcempr", new { matricula = 11, nome = "EX", codfilial = "1", usuariobd = "EX", senhabd = "x", codperfil = 9, situacao = "I", dt_exclusao = System.DateTime.Today });
        }

        [Fact]
        public void ValidaUsuarioESenha()
        {
            // Codigo carries the password and Matricula the user name; a match returns matricula,
            // name and branch joined by "#".
            Assert.Equal("10#JOAO#1", Recupera("Usuario", codigo: "segredo", matricula: "JOAO").Retorno);
            // A mixed-case user name still matches.
            Assert.Equal("10#JOAO#1", Recupera("Usuario", codigo: "segredo", matricula: "Joao").Retorno);
            Assert.Equal("", Recupera("Usuario", codigo: "errada", matricula: "JOAO").Retorno);
            // Employee 11 is refused even with the password stored for it.
            Assert.Equal("", Recupera("Usuario", codigo: "x", matricula: "EX").Retorno);
        }

        [Fact]
        public void ListaUsuariosAtivosDoPerfilDoColetor()
        {
            var t = Recupera("Usuario").Tabela;
            Assert.Equal("USUARIO", t.TableName);
            // Only active employee 10 is listed, with its stored password column returned as is.
            Assert.Equal(new[] { "10" }, Coluna(t, "MATRICULA"));
            Assert.Equal(new[] { "segredo" }, Coluna(t, "SENHABD"));
        }

        [Fact]
        public void AcessosDeUmUsuarioEDeTodos()
        {
            S.Inserir("pcrotinacoletor", new { codrotina = 1, descricao = "INVENTARIO", conexao = "S", nomeformulario = "frmInv" });
            S.Inserir("pcrotinacoletor", new { codrotina = 2, descricao = "BONUS", conexao = "S", nomeformulario = "frmBonus" });
            S.Inserir("pcacessocoletor", new { codusuario = 10, codrotina = 1, acesso = "S" });
            S.Inserir("pcacessocoletor", new { codusuario = 10, codrotina = 2, acesso = "N" });

            var um = Recupera("AcessoUsuario", matricula: "10").Tabela;
            Assert.Equal("USUARIO", um.TableName);
            // "S" becomes "Sim" and "N" becomes "Nao", in routine order 1 then 2.
            Assert.Equal(new[] { "Sim", "Nao" }, Coluna(um, "ACESSO"));

            var todos = Recupera("AcessoUsuario", codigo: "Todos").Tabela;
            Assert.Equal(new[] { "10", "10", "11", "11" }, Coluna(todos, "MATRICULA").OrderBy(m => m).ToArray());
            Assert.Equal(new[] { "Nao", "Nao", "Nao", "Sim" }, Coluna(todos, "ACESSO").OrderBy(m => m).ToArray());
        }
    }
}
