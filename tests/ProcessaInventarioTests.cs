/*
 * Tests inventory creation and count entry through Processa. Codigo Novo takes its number from
 * pcconsum.proxnuminventrot, copies current stock into the count rows and advances the counter. It
 * refuses the whole request with a SoapException when a product already sits in another inventory.
 * Without codigo, each row's TIPO picks store counting in pcmovlojaitem or general counting by
 * location in pcinventrot.
 */
using System;
using System.Linq;
using System.Web.Services.Protocols;
using Xunit;

namespace BrateVel.Tests
{
    public class ProcessaInventarioTests : TesteServico
    {
        /// <summary>
        /// Product 200 already belongs to inventory 5 at locations 7 and 8; this blocks it from new
        /// inventories and gives the count tests their target rows.
        /// </summary>
        public ProcessaInventarioTests(Servico servico) : base(servico)
        {
            S.Inserir("pcconsum", new { numregiaopadrao = 1, proxnumpesquisa = 1, proxnuminventrot = 40 });
            S.Inserir("pcest", new { codprod = 100, codfilial = "1", qtestger = 50, qtreserv = 2, qtindeniz = 1 });
            S.Inserir("pcest", new { codprod = 200, codfilial = "1", qtestger = 30, qtreserv = 1, qtindeniz = 0 });
            S.Inserir("pcinventrot", new { numinvent = 5, codfilial = "1", codprod = 200, codlocal = "7", nome = "GERAL", qt1 = 1 });
            S.Inserir("pcinventrot", new { numinvent = 5, codfilial = "1", codprod = 200, codlocal = "8", nome = "GERAL", qt1 = 0 });
        }

        /// <summary>
        /// Column layout of a count row: type, inventory code, product, location, up to three
        /// counts and three damage counts.
        /// </summary>
        const string Colunas = "TIPO,CODINVENTARIO,CODPROD,CODLOCAL,QTREGISTRADA,QTREGISTRADA2,QTREGISTRADA3,QTAVARIA1,QTAVARIA2,QTAVARIA3";

        [Fact]
        public void NovoInventarioComOEstoqueAtual()
        {
            // The apostrophe in the name checks that the text is stored intact.
            var r = Processa("Inventario", Tabela("CODPROD,QT,NOME,QTAVARIA", new object[] { 100, 7, "CONTAGEM D'AGUA", "" }), codigo: "Novo");
            Assert.Equal("", r.Retorno ?? "");
            // The row snapshots stock from pcest (50 general, 2 reserved, 1 indemnified) and
            // records employee 10, with inventavaria N for the empty QTAVARIA.
            Assert.Equal(new[] { "40:100:7:CONTAGEM D'AGUA:50:2:1:10:N" },
                Linhas(S.Consulta("select numinvent, codprod, qt1, nome, qtestger, qtreserv1, qtindeniz1, codfuncmontagem, inventavaria from pcinventrot where numinvent = 40")));
            // The counter moves from 40 to 41.
            Assert.Equal(41, Convert.ToInt32(S.Valor("select proxnuminventrot from pcconsum")));
        }

        [Fact]
        public void ProdutoEmInventarioAbertoERecusado()
        {
            // Product 100 is free but product 200 is not, so the request fails as a whole.
            var erro = Assert.Throws<SoapException>(() => Processa("Inventario", Tabela("CODPROD,QT,NOME,QTAVARIA", new object[] { 100, 3, "", "" }, new object[] { 200, 3, "", "" }), codigo: "Novo"));
            Assert.Contains("Produto 200 em outro inventario.", erro.Message);
            // Nothing from the refused request remains, not even product 100, and the counter
            // stays at 40.
            Assert.Empty(S.Consulta("select * from pcinventrot where numinvent = 40").Rows);
            Assert.Equal(40, Convert.ToInt32(S.Valor("select proxnuminventrot from pcconsum")));
        }

        [Fact]
        public void InventariosSimultaneosTomamNumerosDiferentes()
        {
            Func<int, Dados> novo = codprod => new Dados { Nome = "Inventario", Codigo = "Novo", CodFilial = "1", Matricula = "10",
                                                           Tabela = Tabela("CODPROD,QT,NOME,QTAVARIA", new object[] { codprod, 1, "A", "" }) };

            // Products 100 and 300 are both free, so both requests should succeed.
            AoMesmoTempo("pcconsum", novo(100), novo(300));

            // The two inventories get 40 and 41, which leaves the counter at 42.
            Assert.Equal(new[] { "40", "41" }, Linhas(S.Consulta("select numinvent from pcinventrot where codprod <> 200")));
            Assert.Equal(42, Convert.ToInt32(S.Valor("select proxnuminventrot from pcconsum")));
        }

        [Fact]
        public void ContagensDaLojaEGeralPorEndereco()
        {
            // The store item starts with 2 registered.
            S.Inserir("pcmovlojaitem", new { codmovloja = 1, codprod = 100, qtregistrada = 2 });
            var r = Processa("Inventario", Tabela(Colunas,
                new object[] { "Loja", 1, 100, 0, 3, 0, 0, 0, 0, 0 },
                new object[] { "Geral", 5, 200, 7, 4, 0, 0, 1, 0, 0 }));

            // Each inventory adds its own processed line before the item total.
            Assert.Equal("Inventário 1 (Loja) processado.Inventário 5 (Geral) processado. 2 itens processados.", r.Retorno);
            // The store count adds to what was registered, 2 + 3 = 5, and records employee 10.
            Assert.Equal("5:10", Linhas(S.Consulta("select qtregistrada, codfuncad from pcmovlojaitem")).Single());
            // Location 7 gets qt1 = 4 counted + 1 damaged = 5, snapshots stock 30 and reserve 1,
            // and flags alteroucontagem S. Location 8 was not sent, so it keeps qt1 0 and the rest
            // empty.
            Assert.Equal(new[] { "7:5:30:1:1:S", "8:0::::" }, Linhas(S.Consulta("select codlocal, qt1, qtestger1, qtreserv1, qtavaria1, alteroucontagem from pcinventrot where numinvent = 5")));
        }

        [Fact]
        public void ContagemDaLojaDeSeisAlgarismosOuZerada()
        {
            S.Inserir("pcmovlojaitem", new { codmovloja = 1, codprod = 100, qtregistrada = 2 });
            S.Inserir("pcmovlojaitem", new { codmovloja = 1, codprod = 200 });
            // A six-digit count for product 100 and a zero count for product 200.
            var r = Processa("Inventario", Tabela(Colunas,
                new object[] { "Loja", 1, 100, 0, 123456, 0, 0, 0, 0, 0 },
                new object[] { "Loja", 1, 200, 0, 0, 0, 0, 0, 0, 0 }));

            // Only one inventory line appears, since both rows share store inventory 1.
            Assert.Equal("Inventário 1 (Loja) processado. 2 itens processados.", r.Retorno);
            // The sum 2 + 123456 = 123458 is stored in full; the zero count leaves qtregistrada
            // null but still records employee 10.
            Assert.Equal(new[] { "100:123458:10", "200::10" }, Linhas(S.Consulta("select codprod, qtregistrada, codfuncad from pcmovlojaitem")));
        }
    }
}
