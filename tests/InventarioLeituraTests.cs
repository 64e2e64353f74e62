/*
 * Checks the inventory lookups for store movements and general inventories, their items,
 * packagings and storage addresses, against a fixture built again for each test. In it, store
 * movement 1 is open and movement 2 has a dtbaixa. General inventory 5 is live and 6 is cancelled.
 * Addresses 7 and 8 are active and 9 is inactive, with 8 holding no product. The lookups asserted
 * here expect the closed, cancelled and inactive rows to be missing.
 */
using System;
using Xunit;

namespace BrateVel.Tests
{
    public class InventarioLeituraTests : TesteServico
    {
        public InventarioLeituraTests(Servico servico) : base(servico)
        {
            S.Inserir("pcprodut", new { codprod = 100, descricao = "ARROZ" });
            S.Inserir("pcprodut", new { codprod = 200, descricao = "FEIJAO" });
            S.Inserir("pcembalagem", new { codauxiliar = 7890, codprod = 100, codfilial = "1", embalagem = "UN", unidade = "UN", qtunit = 1 });
            S.Inserir("pcembalagem", new { codauxiliar = 7891, codprod = 100, codfilial = "1", embalagem = "CX12", unidade = "CX", qtunit = 12 });
            S.Inserir("pcembalagem", new { codauxiliar = 7990, codprod = 200, codfilial = "1", embalagem = "UN", unidade = "UN", qtunit = 1 });
            // Product 100 has 50 in general stock and 5 at the store front; the item lookup below
            // expects 50.
            S.Inserir("pcest", new { codprod = 100, codfilial = "1", qtestger = 50, qtfrenteloja = 5 });
            S.Inserir("pcest", new { codprod = 200, codfilial = "1", qtestger = 30, qtfrenteloja = 0 });
            S.Inserir("pcmovloja", new { codmovloja = 1, codfilial = "1", tipo = "I", codfunexpedicao = 10, dtcadastro = DateTime.Today });
            S.Inserir("pcmovloja", new { codmovloja = 2, codfilial = "1", tipo = "I", codfunexpedicao = 10, dtcadastro = DateTime.Today, dtbaixa = DateTime.Today });
            S.Inserir("pcmovlojaitem", new { codmovloja = 1, codprod = 100 });
            S.Inserir("pcmovlojaitem", new { codmovloja = 2, codprod = 200 });
            S.Inserir("pcinventrot", new { numinvent = 5, codfilial = "1", codprod = 200, codlocal = "7", nome = "GERAL A", codfuncmontagem = 10 });
            S.Inserir("pcinventrot", new { numinvent = 6, codfilial = "1", codprod = 100, codlocal = "0", nome = "CANCELADO", dtcancel = DateTime.Today });
            S.Inserir("pcendereco", new { codendereco = 7, codprod = 200, codfilial = "1", deposito = 1, rua = 2, predio = 3, nivel = 4, apto = 5, situacao = "A" });
            S.Inserir("pcendereco", new { codendereco = 8, codfilial = "1", deposito = 1, rua = 2, predio = 3, nivel = 4, apto = 6, situacao = "A" });
            S.Inserir("pcendereco", new { codendereco = 9, codprod = 100, codfilial = "1", deposito = 9, rua = 9, predio = 9, nivel = 9, apto = 9, situacao = "I" });
        }

        [Fact]
        public void ListaDeInventariosDaLojaEGerais()
        {
            var t = Recupera("Inventario").Tabela;
            Assert.Equal("INVENTARIO", t.TableName);
            // Store movements come back as Loja rows with codlocal 0, and general inventories as
            // Geral rows with their own codlocal. Movement 2 and inventory 6 are missing.
            Assert.Equal(new[] { "1:Loja", "5:Geral" }, Pares(t, "ID", "TIPO"));
            Assert.Equal(new[] { "100:0", "200:7" }, Pares(t, "CODPROD", "CODLOCAL"));
        }

        [Fact]
        public void InventarioDaLoja()
        {
            var cab = Recupera("Inventario", codigo: "CabLoja").Tabela;
            Assert.Equal("PCMOVLOJA", cab.TableName);
            Assert.Equal(new[] { "1" }, Coluna(cab, "CODMOVLOJA"));
            // For movement 1, the item row carries product 100's unit packaging 7890, while the
            // packaging lookup gives both of its packagings.
            var itens = Recupera("Inventario", codigo: "ItemLoja", codigo2: "1").Tabela;
            Assert.Equal("ITENS", itens.TableName);
            Assert.Equal(new[] { "100:7890" }, Pares(itens, "CODPROD", "CODAUXILIAR"));
            Assert.Equal(new[] { "50" }, Coluna(itens, "QTESTGER"));
            Assert.Equal(new[] { "100:7890", "100:7891" }, Pares(Recupera("Inventario", codigo: "EmbLoja", codigo2: "1").Tabela, "CODPROD", "CODAUXILIAR"));
            // The online lookup with barcode 7891 returns that packaging, not the unit one.
            Assert.Equal(new[] { "100:7891" }, Pares(Recupera("ProdInventLojaOnline", codigo: "1", codigo2: "7891").Tabela, "CODPROD", "CODAUXILIAR"));
        }

        [Fact]
        public void InventarioGeral()
        {
            var cab = Recupera("Inventario", codigo: "CabGer").Tabela;
            Assert.Equal("PCINVENTROT_CAB", cab.TableName);
            Assert.Equal(new[] { "5:GERAL A" }, Pares(cab, "NUMINVENT", "NOME"));
            Assert.Equal(new[] { "200:7" }, Pares(Recupera("Inventario", codigo: "ItemGer", codigo2: "5").Tabela, "CODPROD", "CODLOCAL"));
            Assert.Equal(new[] { "200:7990" }, Pares(Recupera("Inventario", codigo: "EmbGer", codigo2: "5").Tabela, "CODPROD", "CODAUXILIAR"));
            Assert.Equal(new[] { "200" }, Coluna(Recupera("ProdInventOnline", codigo: "5", codigo2: "7990").Tabela, "CODPROD"));
            // Product 200 gives inventory 5. Product 100, whose only inventory 6 is cancelled,
            // gives no row.
            Assert.Equal(new[] { "5" }, Coluna(Recupera("NovoInvet", codigo: "1", codigo2: "200").Tabela, "NUMINVENT"));
            Assert.Empty(Recupera("NovoInvet", codigo: "1", codigo2: "100").Tabela.Rows);
        }

        [Fact]
        public void EnderecosELocais()
        {
            S.Inserir("pcinventmapa", new { codlocal = 1, descricao = "CORREDOR 1" });
            // The address is written deposito-rua-predio-nivel-apto, so 1-2-3-4-5 is address 7,
            // which holds product 200.
            Assert.Equal(new[] { "7:200" }, Pares(Recupera("CodEndereco", codigo: "1-2-3-4-5").Tabela, "CODLOCAL", "CODPROD"));
            var semProduto = Recupera("Endereco").Tabela;
            Assert.Equal("ENDERECO", semProduto.TableName);
            // Endereco expects CODPROD 0 on both active addresses, even though address 7 holds
            // product 200. EnderecoProd gives 200 for address 7 and an empty value for 8, which
            // has no product. Inactive address 9 is missing from both.
            Assert.Equal(new[] { "7:0", "8:0" }, Pares(semProduto, "CODLOCAL", "CODPROD"));
            Assert.Equal(new[] { "7:200", "8:" }, Pares(Recupera("EnderecoProd").Tabela, "CODLOCAL", "CODPROD"));
            // With product 200 given, only address 7 is left.
            Assert.Equal(new[] { "7:200" }, Pares(Recupera("EnderecoProd", codigo: "200", codigo2: "5").Tabela, "CODLOCAL", "CODPROD"));
            // The locations come from pcinventmapa, filled in this test only, under the table name
            // MAPA.
            var mapa = Recupera("RecuperaLocais").Tabela;
            Assert.Equal("MAPA", mapa.TableName);
            Assert.Equal(new[] { "CORREDOR 1" }, Coluna(mapa, "DESCRICAO"));
        }
    }
}
