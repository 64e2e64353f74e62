/*
 * Seeds one product in branch 1 with a unit packaging and a 12-unit box, plus a branch-2 packaging
 * of the same barcode, a supplier, stock and a tax row. The tests then call the service's product
 * queries by name through Recupera and check the returned table name and chosen columns. Some
 * tests add rows of their own before querying. Results are compared as sorted "a:b" strings
 * through Pares, so the order of rows from the service does not matter.
 */
using System;
using Xunit;

namespace BrateVel.Tests
{
    public class ProdutoTests : TesteServico
    {
        /// <summary>
        /// The base constructor runs first and empties every table, so Semear always fills a clean
        /// database for each test.
        /// </summary>
        public ProdutoTests(Servico servico) : base(servico) => Semear(S);

        /// <summary>Product 100 in branch 1 with packagings 7890 (UN) and 7891 (CX12), priced, stocked and taxed.</summary>
        public static void Semear(Servico S)
        {
            S.Inserir("pcconsum", new { numregiaopadrao = 1, proxnumpesquisa = 1, proxnuminventrot = 1 });
            S.Inserir("pcfilial", new { codigo = "1", numregiaopadrao = 1 });
            S.Inserir("pcparamfilial", new { nome = "NUMREGIAOPADRAOVAREJO", valor = "1", codfilial = "1" });
            S.Inserir("pcfornec", new { codfornec = 5, fornecedor = "ACME, LTDA." });
            S.Inserir("pcprodut", new { codprod = 100, descricao = "ARROZ", embalagem = "UN", unidade = "UN", codfornec = 5, codncmex = "1006", codauxiliar = 7890 });
            S.Inserir("pcprodfilial", new { codprod = 100, codfilial = "1", qtminimaatacado = 10, foralinha = "N", revenda = "S", codlocalarmazenagem = 3 });
            // Stock is 120 in total with 12 reserved and 0 blocked; ConsultaSimplesDeProduto
            // expects 108, which is 120 − 12 − 0.
            S.Inserir("pcest", new { codprod = 100, codfilial = "1", qtestger = 120, qtreserv = 12, qtbloqueada = 0, qtfrenteloja = 24 });
            S.Inserir("pcembalagem", new { codauxiliar = 7890, codprod = 100, codfilial = "1", embalagem = "UN", unidade = "UN", qtunit = 1, pvenda = 5, pvendaatac = 4.5m, ptabela = 5, excluido = "N" });
            S.Inserir("pcembalagem", new { codauxiliar = 7891, codprod = 100, codfilial = "1", embalagem = "CX12", unidade = "CX", qtunit = 12, pvenda = 55, pvendaatac = 50, ptabela = 60, excluido = "N" });
            // Barcode 7890 is repeated for branch 2 at price 9, and no expectation below ever
            // shows 9 in a branch-1 result.
            S.Inserir("pcembalagem", new { codauxiliar = 7890, codprod = 100, codfilial = "2", embalagem = "UN", qtunit = 1, pvenda = 9, excluido = "N" });
            // The only tax row is for branch 99 with NCM 1006, yet IMPOSTOPF is expected to read 7
            // on a branch-1 request.
            S.Inserir("pctribncmfilial", new { codfilial = "99", codncm = "1006", percentfisica = 7, percentjuridica = 12 });
        }

        [Fact]
        public void ProdutoPorCodigoOuCodigoDeBarras()
        {
            // This branch-2 product row is added only in this test, and 7891 must still answer
            // with its branch-1 prices.
            S.Inserir("pcprodfilial", new { codprod = 100, codfilial = "2", qtminimaatacado = 20, foralinha = "N", revenda = "S" });
            var t = Recupera("Produto", codigo: "7891").Tabela;
            Assert.Equal("PRODUTO", t.TableName);
            Assert.Equal(new[] { "7891:55" }, Pares(t, "CODAUXILIAR", "PVENDA"));
            // The supplier name is expected without the comma and period that the seed stores.
            Assert.Equal(new object[] { "7891", "50", "10", "7", "ACME LTDA" },
                         new object[] { Coluna(t, "CODAUXILIARCX")[0], Coluna(t, "PVENDAATAC")[0], Coluna(t, "ESTOQUE")[0], Coluna(t, "IMPOSTOPF")[0], Coluna(t, "FORNECEDOR")[0] });

            // Product code 100 returns both branch-1 packagings, at 5 and 55, and never the
            // branch-2 price 9.
            Assert.Equal(new[] { "7890:5", "7891:55" }, Pares(Recupera("Produto", codigo: "100").Tabela, "CODAUXILIAR", "PVENDA"));
            Assert.Equal(new[] { "7890:5" }, Pares(Recupera("Produto_CodAuxiliar", codigo: "7890").Tabela, "CODAUXILIAR", "PVENDA"));
            // The product code given where a barcode is expected finds no rows.
            Assert.Empty(Recupera("Produto_CodAuxiliar", codigo: "100").Tabela.Rows);
        }

        [Fact]
        public void CargaDeProdutosComOfertaVigente()
        {
            // Offer 1 runs from yesterday to tomorrow and lowers 7890 to 4.
            S.Inserir("pcofertaprogramadac", new { codoferta = 1, codfilial = "1", dtinicial = DateTime.Today.AddDays(-1), dtfinal = DateTime.Today.AddDays(1) });
            S.Inserir("pcofertaprogramadai", new { codoferta = 1, codfilial = "1", codauxiliar = 7890, vloferta = 4 });
            // Offer 2 covers the same days but carries dtcancel, so 7891 keeps its list price of
            // 55 instead of 1.
            S.Inserir("pcofertaprogramadac", new { codoferta = 2, codfilial = "1", dtinicial = DateTime.Today.AddDays(-1), dtfinal = DateTime.Today.AddDays(1), dtcancel = DateTime.Today });
            S.Inserir("pcofertaprogramadai", new { codoferta = 2, codfilial = "1", codauxiliar = 7891, vloferta = 1 });

            var carga = Recupera("Produto", codigo2: "1").Tabela;
            Assert.Equal("PRODUTO", carga.TableName);
            Assert.Equal(new[] { "7890:4", "7891:55" }, Pares(carga, "CODAUXILIAR", "PVENDA"));
            // In this test branch 2 has a packaging row but no pcprodfilial row, and the load for
            // "2" comes back empty.
            Assert.Empty(Recupera("Produto", codigo2: "2").Tabela.Rows);
            Assert.Equal(new[] { "7890:4" }, Pares(Recupera("ProdutoAlteracao", codigo: "7890").Tabela, "CODAUXILIAR", "PVENDA"));
        }

        [Fact]
        public void ConsultaSimplesDeProduto()
        {
            var t = Recupera("ConsultarProduto", codigo: "7891").Tabela;
            Assert.Equal("PRODUTO", t.TableName);
            Assert.Equal(new[] { "100:108" }, Pares(t, "CODPROD", "ESTOQUEDISPONIVEL"));
            // Branch 2 has no 7891 packaging and no stock rows, so the same barcode finds nothing
            // there.
            Assert.Empty(Recupera("ConsultarProduto", codigo: "7891", filial: "2").Tabela.Rows);
        }

        [Fact]
        public void PrecosAuxiliares()
        {
            S.Inserir("pcparamfilial", new { nome = "FIL_PRECOPOREMBALAGEM", valor = "S", codfilial = "1" });
            // This sets qtminimaatacado to 1 × 2 = 2 for the unit packaging and to 12 × 2 = 24 for
            // the box.
            S.Executar("update pcembalagem set qtminimaatacado = qtunit * 2");
            var t = Recupera("PrecoAux", codigo2: "1").Tabela;
            Assert.Equal("PRECOAUX", t.TableName);
            Assert.Equal(new[] { "7890:5", "7891:55" }, Pares(t, "CODAUXILIAR", "PVENDA"));
            // Both rows point their box columns at the CX12 packaging, so each row reads 7891 at
            // 55.
            Assert.Equal(new[] { "7891:55", "7891:55" }, Pares(t, "CODAUXILIARCX", "PVENDACX"));
            // Both rows carry the box's 24, not the unit packaging's 2.
            Assert.Equal(new[] { "7890:24", "7891:24" }, Pares(t, "CODAUXILIAR", "QTMINATACCX"));

            var codigo = Recupera("PrecoAux", codigo: "7890").Tabela;
            Assert.Equal("PRECOAUX", codigo.TableName);
            // The result holds one row per branch with barcode 7890; only branch 1 at 5 is
            // expected.
            Assert.Equal(new[] { "1:5" }, Pares(codigo, "CODFILIAL", "PVENDA"));
        }

        [Fact]
        public void VerificaEmbalagem()
        {
            // The result is "1" when the barcode exists in the request's branch and "0" for branch
            // 2, which holds only 7890.
            Assert.Equal("1", Recupera("Embalagem", codigo: "7891").Retorno);
            Assert.Equal("0", Recupera("Embalagem", codigo: "7891", filial: "2").Retorno);
        }
    }
}
