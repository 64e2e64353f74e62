/*
 * Reads employee and access data from pcempr and the collector routine tables. ValidaUsuarioSenha
 * checks a login against the password returned by the database function decrypt, and
 * RecuperaUsuario lists active profile-9 employees. The two RecuperaAcessoUsuario overloads list
 * each collector routine with a Sim/Nao access flag, either for one employee or for every
 * profile-9 employee. Every returned DataTable is named USUARIO.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Xml.Serialization;

namespace BrateVel
{
    public class Usuario
    {
        /// <summary>
        /// Returns 'matricula#nome#codfilial' from the first matching row, for example '42#X#1'. It
        /// returns an empty string when no record without dt_exclusao has that login and password.
        /// </summary>
        public string ValidaUsuarioSenha(string usuario, string senha)
        {
            string ret = "";

            BancoDados bd = new BancoDados();
            string comando = @"select e.matricula,
                                      e.nome,
                                      e.codfilial
                                 from pcempr e
                                where decrypt(e.senhabd, e.usuariobd) = '{0}'
                                  and upper(e.usuariobd) = upper('{1}')
                                  and e.dt_exclusao is null";

            // The password fills {0} and the login fills {1}. The login is compared
            // case-insensitively through upper, and the password exactly.
            comando = string.Format(comando, (senha ?? "").Replace("'", "''"), (usuario ?? "").Replace("'", "''"));
            DataTable tabela = bd.ExecutaComando(comando);
            if (tabela.Rows.Count > 0)
            {
                ret = tabela.Rows[0][0].ToString() + "#" + tabela.Rows[0][1].ToString() + "#" + tabela.Rows[0][2].ToString();
            }
            return ret;
        }

        public DataTable RecuperaUsuario()
        {
            BancoDados bd = new BancoDados();
            string comando = @"select e.matricula,
                                     e.nome,
                                     e.usuariobd,
                                     decrypt(e.senhabd, e.usuariobd) senhabd,
                                     e.codfilial
                                from pcempr e
                               where e.codperfil = 9 and
                                     e.situacao = 'A'";
            // Unlike the login check, this filters on situacao 'A' and not on dt_exclusao, and the
            // decrypted password comes back as column senhabd.
            DataTable tabela = bd.ExecutaComando(comando);
            Uteis.Log("RecuperaInformacao", "Comando: " + comando);
            // A DataTable without a TableName cannot be XML-serialized, and every method here
            // names its table USUARIO.
            tabela.TableName = "USUARIO";
            Uteis.Log("RecuperaInformacao", "Lista Recuperada...");
            return tabela;
        }

        public DataTable RecuperaAcessoUsuario(string matricula)
        {
            BancoDados bd = new BancoDados();
            string comando = @"select r.codrotina codigo,
                                      r.descricao nome,
                                      r.conexao,
                                      nvl((select decode(nvl(a.acesso, 'N'), 'N', 'Nao', 'Sim')
                                             from pcacessocoletor a
                                            where a.codusuario = {0}
                                              and a.codpermissao is null
                                              and a.codrotina = r.codrotina
                                              and a.codusuario in (select e.matricula
                                                                     from pcempr e
                                                                    where e.codperfil = 9)),'Nao') acesso,
                                      'Nao' senha,
                                      r.conexao,
                                      {0} matricula,
                                      r.nomeformulario
                                 from pcrotinacoletor r";
            // Only the digits of matricula are kept, so 'A-12 3' becomes 123, and that number
            // fills both the codusuario filter and the literal matricula column. A routine gets
            // 'Sim' only when this employee has profile 9 and a row with null codpermissao whose
            // acesso is neither null nor 'N'; otherwise it gets 'Nao'.
            DataTable tabela = bd.ExecutaComando(string.Format(comando, new string((matricula ?? "").Where(char.IsDigit).ToArray())));
            tabela.TableName = "USUARIO";
            return tabela;
        }

        public DataTable RecuperaAcessoUsuario()
        {
            BancoDados bd = new BancoDados();
            // Cross joins every routine with every profile-9 employee, so 10 routines and 3
            // employees give 30 rows. Here acesso is trimmed before the test, so ' N' also counts
            // as 'Nao'.
            string comando = @"select r.codrotina codigo,
                                      r.descricao nome,
                                      r.conexao,
                                      nvl((select decode(trim(a.acesso), 'N', 'Nao', null, 'Nao', 'Sim')
                                             from pcacessocoletor a
                                            where a.codusuario = e.matricula
                                              and a.codpermissao is null
                                              and a.codrotina = r.codrotina),'Nao') acesso,
                                      'Nao' senha,
                                      r.conexao,
                                      e.matricula,
                                      r.nomeformulario
                                 from pcrotinacoletor r, pcempr e
                                where e.codperfil = 9";
            DataTable tabela = bd.ExecutaComando(comando);
            tabela.TableName = "USUARIO";
            return tabela;
        }
    }
}
