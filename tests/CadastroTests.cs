/*
 * Checks the registry lookups for return and damage reasons, suppliers and damaged-goods
 * pre-returns against fixture rows. Suppliers 5 and 7 are active, and 6 has an exclusion date.
 */
using Xunit;

namespace BrateVel.Tests
{
    public class CadastroTests : TesteServico
    {
        public CadastroTests(Servico servico) : base(servico)
        {
            S.Inserir("pcfornec", new { codfornec = 5, fornecedor = "ACME, IND. LTDA." });
            S.Inserir("pcfornec", new { codfornec = 6, fornecedor = "ACME VELHA" , dtexclusao = System.DateTime.Today });
            S.Inserir("pcfornec", new { codfornec = 7, fornecedor = "BETA S/A" });
        }

        [Fact]
        public void MotivosDeDevolucaoEDeAvaria()
        {
            // Only the motive of tipo CS is expected under CODIGO; the one of tipo XX is left out.
            S.Inserir("pctabdev", new { coddevol = 2, motivo = "VENCIDO", tipo = "CS" });
            S.Inserir("pctabdev", new { coddevol = 1, motivo = "OUTRO TIPO", tipo = "XX" });
            S.Inserir("pcmotivoavaria", new { codmotivoavaria = 3, descricao = "QUEBRA" });

            var motivos = Recupera("Motivo").Tabela;
            Assert.Equal("MOTIVO", motivos.TableName);
            Assert.Equal(new[] { "2" }, Coluna(motivos, "CODIGO"));
            var avarias = Recupera("MotivoAvaria").Tabela;
            Assert.Equal("MOTIVOAVARIA", avarias.TableName);
            Assert.Equal(new[] { "QUEBRA" }, Coluna(avarias, "DESCRICAO"));
        }

        [Fact]
        public void FornecedorPorNomeEPorCodigo()
        {
            // Searching "ACME" matches suppliers 5 and 6 by name, but 6 has a dtexclusao and is
            // not expected. Names come back without punctuation, so "ACME, IND. LTDA." becomes
            // "ACME IND LTDA".
            var porNome = Recupera("Fornecedor", codigo2: "ACME").Tabela;
            Assert.Equal("FORNECEDOR", porNome.TableName);
            Assert.Equal(new[] { "ACME IND LTDA" }, Coluna(porNome, "FORNECEDOR"));
            Assert.Equal(new[] { "BETA SA" }, Coluna(Recupera("Fornecedor", codigo: "7").Tabela, "FORNECEDOR"));
            Assert.Empty(Recupera("Fornecedor", codigo: "6").Tabela.Rows);
        }

        [Fact]
        public void PreDevolucaoDeAvaria()
        {
            S.Inserir("pcprodut", new { codprod = 100, descricao = "ARROZ", codfornec = 5 });
            S.Inserir("pcprodut", new { codprod = 200, descricao = "FEIJAO", codfornec = 7 });
            // Product 200 has stock in filials 1 and 2. The expected QTINDENIZ of 2 is filial 1's
            // alone, not 9 or their sum of 11.
            S.Inserir("pcest", new { codprod = 100, codfilial = "1", qtindeniz = 4 });
            S.Inserir("pcest", new { codprod = 200, codfilial = "1", qtindeniz = 2 });
            S.Inserir("pcest", new { codprod = 200, codfilial = "2", qtindeniz = 9 });
            S.Inserir("pcembalagem", new { codauxiliar = 7891, codprod = 100, codfilial = "1", embalagem = "CX12", qtunit = 12 });
            S.Inserir("pcembalagem", new { codauxiliar = 7890, codprod = 100, codfilial = "1", embalagem = "UN", qtunit = 1 });

            var todos = Recupera("PreDevAvaria").Tabela;
            Assert.Equal("PREDEVAVARIA", todos.TableName);
            Assert.Equal(new[] { "100:4", "200:2" }, Pares(todos, "CODPROD", "QTINDENIZ"));
            // Here codigo is a supplier code: 7 gives only that supplier's product 200.
            Assert.Equal(new[] { "200:2" }, Pares(Recupera("PreDevAvaria", codigo: "7").Tabela, "CODPROD", "QTINDENIZ"));
            // Supplier 6 has an exclusion date and no product, and is not expected.
            Assert.Equal(new[] { "5:ACME IND LTDA", "7:BETA SA" }, Pares(Recupera("PreDevAvariaFornec").Tabela, "CODFORNEC", "FORNECEDOR"));

            // A product code gives its UN packaging of qtunit 1, and a barcode gives the packaging
            // it names. The table is named PREDEVAVARIAP, which differs from the lookup's name.
            var produto = Recupera("PreDevAvariaProd", codigo: "100").Tabela;
            Assert.Equal("PREDEVAVARIAP", produto.TableName);
            Assert.Equal(new[] { "100:UN" }, Pares(produto, "CODPROD", "EMBALAGEM"));
            Assert.Equal(new[] { "100:CX12" }, Pares(Recupera("PreDevAvariaProd", codigo: "7891").Tabela, "CODPROD", "EMBALAGEM"));
        }
    }
}
