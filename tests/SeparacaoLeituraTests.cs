/*
 * Seeds a department, a section, a customer and product 100 with packagings 7890 (1 unit) and 7891
 * (12 units). The tests then exercise the separation and checkout queries. Orders and loads are
 * filtered by position, assigned employee and cancellation or completion dates. The service also
 * stamps start dates on the rows it hands out, and the tests check these stamps with
 * count(column), which counts only non-null values per order.
 */
using System;
using Xunit;

namespace BrateVel.Tests
{
    public class SeparacaoLeituraTests : TesteServico
    {
        public SeparacaoLeituraTests(Servico servico) : base(servico)
        {
            S.Inserir("pcdepto", new { codepto = 1, descricao = "MERCEARIA" });
            S.Inserir("pcsecao", new { codsec = 1, descricao = "GRAOS" });
            S.Inserir("pcclient", new { codcli = 1, cliente = "CLIENTE" });
            S.Inserir("pcprodut", new { codprod = 100, descricao = "ARROZ", codepto = 1, codsec = 1, pesobruto = 1 });
            S.Inserir("pcembalagem", new { codauxiliar = 7890, codprod = 100, codfilial = "1", embalagem = "UN", qtunit = 1 });
            S.Inserir("pcembalagem", new { codauxiliar = 7891, codprod = 100, codfilial = "1", embalagem = "CX12", qtunit = 12 });
        }

        /// <summary>
        /// Each order gets a branch-1 header and one item of 6 units of product 100 with nothing
        /// separated yet. numcar defaults to 0 and codauxiliar to the unit barcode.
        /// </summary>
        void Pedido(int numped, string posicao, int codfuncsep, int codfuncconf = 0, int numcar = 0, string codauxiliar = "7890", DateTime? dtfinalcheckout = null)
        {
            S.Inserir("pcpedc", new { numped, numcar, codfilial = "1", codcli = 1, posicao, codfuncsep, codfuncconf, data = DateTime.Today, hora = 8, minuto = 0, dtfinalcheckout });
            S.Inserir("pcpedi", new { numped, codprod = 100, codauxiliar, numseq = 1, numcar, qt = 6, qtseparada = 0 });
        }

        [Fact]
        public void SeparacaoPorPedidoMarcaOInicio()
        {
            // Separation by order is switched on for branch 1.
            S.Inserir("pcparametrorf", new { nome = "TIPOSEPARACAOCONFERENCIA", valor = "Pedido", codfilial = "1" });
            // Only order 500 is in position L and assigned to separator 10, the matricula that
            // Recupera sends by default. Order 501 is in F and order 502 belongs to employee 99.
            Pedido(500, "L", 10);
            Pedido(501, "F", 10);
            Pedido(502, "L", 99);

            var t = Recupera("Separacaoconf").Tabela;
            Assert.Equal("SEPARACAOCONF", t.TableName);
            Assert.Equal(new[] { "500:Conferência não iniciada" }, Pares(t, "NUMPED", "SITUACAO"));
            // QTUNITEMB reads 12 even though the item was inserted with barcode 7890, whose qtunit
            // is 1.
            Assert.Equal(new[] { "12" }, Coluna(t, "QTUNITEMB"));
            // The separation start is stamped on order 500's header and item only, not on the
            // orders left out.
            Assert.Equal(new[] { "500:1", "501:0", "502:0" }, Pares(S.Consulta("select numped, count(dtinicialsep) n from pcpedc group by numped"), "numped", "n"));
            Assert.Equal(new[] { "500:1", "501:0", "502:0" }, Pares(S.Consulta("select numped, count(dtinicialsep) n from pcpedi group by numped"), "numped", "n"));
        }

        [Fact]
        public void SeparacaoPorCarregamento()
        {
            S.Inserir("pccarreg", new { numcar = 70 });
            S.Inserir("pccarregi", new { numcar = 70, codprod = 100, qt = 10, codfuncconf = 10 });
            // Load 71 is cancelled, so only load 70 with its 10 units comes back.
            S.Inserir("pccarreg", new { numcar = 71, dt_cancel = DateTime.Today });
            S.Inserir("pccarregi", new { numcar = 71, codprod = 100, qt = 4, codfuncconf = 10 });

            var t = Recupera("Separacaoconf").Tabela;
            Assert.Equal(new[] { "70:10" }, Pares(t, "NUMCAR", "QT"));
        }

        [Fact]
        public void PedidosParaConferencia()
        {
            Pedido(600, "L", 1, codfuncconf: 10);
            Pedido(601, "L", 1, codfuncconf: 10, numcar: 33, codauxiliar: "7891");
            // Order 602 already has dtfinalcheckout, so it is neither listed nor stamped.
            Pedido(602, "L", 1, codfuncconf: 10, dtfinalcheckout: DateTime.Today);

            var pedidos = Recupera("RecuperaPedidos").Tabela;
            Assert.Equal("PEDIDOS", pedidos.TableName);
            // Order 600 was inserted with numcar 0 but reads as empty text, which is what Coluna
            // gives for DBNull or an empty string.
            Assert.Equal(new[] { "600:", "601:33" }, Pares(pedidos, "NUMPED", "NUMCAR"));
            // Listing the orders stamps dtinicialcheckout on each order it returns.
            Assert.Equal(new[] { "600:1", "601:1", "602:0" }, Pares(S.Consulta("select numped, count(dtinicialcheckout) n from pcpedc group by numped"), "numped", "n"));

            var cab = Recupera("RecuperaPedidosCab").Tabela;
            Assert.Equal("PEDIDOSCAB", cab.TableName);
            Assert.Equal(new[] { "600:", "601:33" }, Pares(cab, "NUMPED", "NUMCAR"));

            var porPedido = Recupera("RecuperaPedidosProdPed", codigo: "7890", codigo2: "600").Tabela;
            Assert.Equal("PEDIDOSPRODPED", porPedido.TableName);
            Assert.Equal(new[] { "100:7890" }, Pares(porPedido, "CODPROD", "CODAUXILIAR"));
            // Product code 100 finds the same item as barcode 7890.
            Assert.Equal(new[] { "100:7890" }, Pares(Recupera("RecuperaPedidosProdPed", codigo: "100", codigo2: "600").Tabela, "CODPROD", "CODAUXILIAR"));

            var porCarga = Recupera("RecuperaPedidosProdCar", codigo2: "33").Tabela;
            Assert.Equal("PEDIDOSPRODCAR", porCarga.TableName);
            // Load 33 holds only order 601, whose item uses the box barcode 7891.
            Assert.Equal(new[] { "100:7891" }, Pares(porCarga, "CODPROD", "CODAUXILIAR"));
        }
    }
}
