/*
 * Checks the read queries served through Recupera. Each test seeds rows with S.Inserir, asks for a
 * named dataset, and compares the returned table name and column values. It then checks what the
 * read changed in the database, since the Cotacao and Configuracoes reads are expected to write as
 * well. Seeded rows mostly belong to employee 10 and branch 1, and rows for other employees or
 * branches are there to be filtered out.
 */
using System;
using Xunit;

namespace BrateVel.Tests
{
    public class LeituraDiversaTests : TesteServico
    {
        public LeituraDiversaTests(Servico servico) : base(servico) { }

        [Fact]
        public void CotacoesDoFuncionarioSaoMarcadas()
        {
            S.Inserir("pccotac", new { numpesquisa = 1, codprod = 100, codfilial = "1", descricaopesq = "PESQUISA COLETOR 1", tipo = "D", codfuncgera = 10 });
            // Survey 2 already has situacao DC, so it must not be listed even though it belongs to
            // the same employee.
            S.Inserir("pccotac", new { numpesquisa = 2, codprod = 100, codfilial = "1", descricaopesq = "CONCLUIDA", tipo = "D", codfuncgera = 10, situacao = "DC" });
            // Both surveys get one item and one competitor row, so only the situacao difference
            // decides which one is returned.
            foreach (var n in new[] { 1, 2 })
            {
                S.Inserir("pccotai", new { numpesquisa = n, codconcor = 3, codprod = 100, codauxiliar = 7890, codfunclanc = 10 });
                S.Inserir("pccotap", new { numpesquisa = n, codconcor = 3, codfunccad = 10 });
            }

            var t = Recupera("Cotacao").Tabela;
            Assert.Equal("PESQUISA", t.TableName);
            // Only survey 1 comes back, with descricaopesq exposed as DESCRICAO.
            Assert.Equal(new[] { "1:PESQUISA COLETOR 1" }, Pares(t, "NUMPESQUISA", "DESCRICAO"));
            // Reading sets situacao X on the returned survey and leaves survey 2 at DC.
            Assert.Equal(new[] { "1:X", "2:DC" }, Pares(S.Consulta("select numpesquisa, situacao from pccotac"), "numpesquisa", "situacao"));
        }

        [Fact]
        public void ConfiguracoesDaFilial()
        {
            S.Inserir("pcconsum", new { numregiaopadrao = 1, proxnumpesquisa = 7, proxnuminventrot = 1 });
            // Each entry is split on the colon into nome and valor for branch 1.
            foreach (var p in new[] { "ORDEMSEPARACAOPEDIDO:S", "PERCDIVFECHACONFCARREG:5", "TIPOSEPARACAOCONFERENCIA:Pedido", "CONFERENCIACEGAPEDIDO:S",
                                      "CONFERENCIACEGACARGA:N", "SEPARACAOUNITARIA:N", "CONFERENCIAUNITARIA:S", "ERPRETAGUARDA:ERP1", "UTILIZACONFERENCIA:S" })
                S.Inserir("pcparametrorf", new { nome = p.Split(':')[0], valor = p.Split(':')[1], codfilial = "1" });
            // A different value for branch 2 checks that parameters are read per branch.
            S.Inserir("pcparametrorf", new { nome = "UTILIZACONFERENCIA", valor = "N", codfilial = "2" });
            S.Inserir("pcparamfilial", new { nome = "FIL_TIPOPRECIFICACAO", valor = "P", codfilial = "1" });
            S.Inserir("pcparamfilial", new { nome = "FIL_CONGELARESTOQUEINVENT", valor = "S", codfilial = "1" });

            var t = Recupera("Configuracoes").Tabela;
            Assert.Equal("CONFIGURACOES", t.TableName);
            var r = t.Rows[0];
            // The single row mixes pcconsum, pcparametrorf and pcparamfilial values as strings in
            // a fixed column order; the leading 7 is proxnumpesquisa.
            Assert.Equal(new object[] { "7", "S", "5", "S", "S", "ERP1", "Pedido", "N", "S", "P", "S" }, r.ItemArray);
            // Reading the configuration consumes the next survey number: 7 is returned and
            // pcconsum moves to 8.
            Assert.Equal(8, Convert.ToInt32(S.Valor("select proxnumpesquisa from pcconsum")));
            Assert.Equal("N", Recupera("Configuracoes", filial: "2").Tabela.Rows[0]["UTILIZACONFERENCIA"]);
        }

        [Fact]
        public void AbastecimentosAbertosDoFuncionario()
        {
            S.Inserir("pcprodut", new { codprod = 100, descricao = "ARROZ", embalagem = "UN", codfilial = "1" });
            // Movement 1 is open for employee 10; movement 2 is already closed by dtbaixa and
            // movement 3 belongs to employee 11, so both must be filtered out.
            S.Inserir("pcmovloja", new { codmovloja = 1, codfilial = "1", tipo = "R", codfunexpedicao = 10, localabastecimento = "G" });
            S.Inserir("pcmovloja", new { codmovloja = 2, codfilial = "1", tipo = "R", codfunexpedicao = 10, dtbaixa = DateTime.Today });
            S.Inserir("pcmovloja", new { codmovloja = 3, codfilial = "1", tipo = "R", codfunexpedicao = 11 });
            // Only movement 1 has an item still at qtregistrada 0; the others are registered in
            // full, 6 of 6.
            foreach (var m in new[] { 1, 2, 3 }) S.Inserir("pcmovlojaitem", new { codmovloja = m, codprod = 100, qtlancamento = 6, qtregistrada = m == 1 ? 0 : 6, motivo = "VENCIDO" });

            var t = Recupera("Abastecimento").Tabela;
            Assert.Equal("ABASTECIMENTO", t.TableName);
            // Movement 1 is listed with ABASTECIDO N because its item has nothing registered yet.
            Assert.Equal(new[] { "1:N" }, Pares(t, "CODMOVLOJA", "ABASTECIDO"));

            // The product query takes product 100 and a one-column table of movement codes; the
            // stored code G is expected back as the word Gondola.
            var produto = Recupera("ConsultarAbastecimentoProduto", codigo: "100", tabela: Tabela("CODMOVLOJA", new object[] { 1 })).Tabela;
            Assert.Equal(new[] { "1:Gondola" }, Pares(produto, "CODMOVLOJA", "LOCALABASTECIMENTO"));

            // With no USALOCALARMAZENAGEM row, the query returns no rows at all.
            Assert.Empty(Recupera("UsaLocalArmazenagem").Tabela.Rows);
            // The parameter row is keyed to branch 99 and has no valor, yet it is found and VALOR
            // comes back as N.
            S.Inserir("pcparamfilial", new { nome = "USALOCALARMAZENAGEM", codfilial = "99" });
            var parametro = Recupera("UsaLocalArmazenagem").Tabela;
            Assert.Equal("USALOCALARMAZENAGEM", parametro.TableName);
            Assert.Equal(new[] { "N" }, Coluna(parametro, "VALOR"));
        }
    }
}
