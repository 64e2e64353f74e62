/*
 * Tests order picking (Separacao) in per-order and per-load modes. Pedido seeds an order header
 * with its items, and PermissaoDeCorte turns on per-order mode and grants the cut permission. Each
 * test sends picked quantities and checks the order state, cuts written to pccortei with the
 * reserve reduced, full cancellations written to pcnfcan, and rollback on failure. Without the
 * permission, or with an empty picked quantity, nothing is expected to be cancelled.
 */
using System;
using System.Linq;
using System.Web.Services.Protocols;
using Xunit;

namespace BrateVel.Tests
{
    public class ProcessaSeparacaoTests : TesteServico
    {
        public ProcessaSeparacaoTests(Servico servico) : base(servico)
        {
            S.Inserir("pcprodut", new { codprod = 100, descricao = "ARROZ" });
        }

        /// <summary>
        /// Column layout of a picking row: order, load, product, ordered quantity, picked quantity,
        /// collected quantity and end-of-picking date.
        /// </summary>
        const string Colunas = "numped,NumCar,CodProd,qt,qtseparada,qtapanha,dtfinalsep";

        /// <summary>
        /// Each item array is read as barcode, units per package, quantity and sequence; every item
        /// is product 100 and not yet picked.
        /// </summary>
        void Pedido(int numped, params object[][] itens)
        {
            // The header values, total 60 and issuer 9, reappear in the cut and cancellation
            // records asserted later.
            S.Inserir("pcpedc", new { numped, numcar = 0, codfilial = "1", codcli = 1, posicao = "M", data = DateTime.Today, vltotal = 60, codusur = 2, codplpag = 1,
                                      codcob = "D", origemped = "T", condvenda = 1, totpeso = 6, totvolume = 1, codemitente = 9 });
            foreach (var i in itens)
                S.Inserir("pcpedi", new { numped, codprod = 100, codauxiliar = i[0], qtunitemb = i[1], qt = i[2], numseq = i[3], numcar = 0, codcli = 1, data = DateTime.Today,
                                          pvenda = 5, ptabela = 5, pbaserca = 5, qtseparada = 0 });
        }

        /// <summary>
        /// Sets per-order picking and grants user 10 access under routine 6109, control 5, which
        /// the cut and cancel tests depend on.
        /// </summary>
        void PermissaoDeCorte()
        {
            S.Inserir("pcparametrorf", new { nome = "TIPOSEPARACAOCONFERENCIA", valor = "Pedido", codfilial = "1" });
            S.Inserir("pccontroi", new { codusuario = 10, codrotina = 6109, codcontrole = 5, acesso = "S" });
        }

        [Fact]
        public void SeparacaoDoPedidoPelasEmbalagens()
        {
            S.Inserir("pcparametrorf", new { nome = "TIPOSEPARACAOCONFERENCIA", valor = "Pedido", codfilial = "1" });
            // Order 700 has one 12-unit box (barcode 7891) and 13 loose units (barcode 7890), 25
            // in all.
            Pedido(700, new object[] { 7891, 12, 12, 1 }, new object[] { 7890, 1, 13, 2 });

            // One row with 25 picked for product 100 covers both items.
            Assert.Equal("OK", Processa("Separacao", Tabela(Colunas, new object[] { 700, 0, 100, 25, 25, 25, "" })).Retorno);

            // The 25 units are split back over the items by package, 12 and 13, each with employee
            // 10 and with qtorig kept at the ordered quantity.
            Assert.Equal(new[] { "7890:13:13:10:13", "7891:12:12:10:12" }, Linhas(S.Consulta("select codauxiliar, qtseparada, qtapanha, codfuncsep, qtorig from pcpedi")));
            // Picking and checkout are both marked as started and finished by employee 10.
            Assert.Equal("10:10:1:1:1:1", Linhas(S.Consulta("select codfuncsep, codfuncconf, count(dtinicialsep), count(dtfinalsep), count(dtinicialcheckout), count(dtfinalcheckout) from pcpedc group by codfuncsep, codfuncconf"))[0]);
        }

        [Fact]
        public void CorteDoItemSeparadoAMenos()
        {
            PermissaoDeCorte();
            // The reserve starts at 10, so the cut's effect on it can be traced.
            S.Inserir("pcest", new { codprod = 100, codfilial = "1", qtreserv = 10 });
            Pedido(701, new object[] { 7890, 1, 10, 1 });

            // Picking 6 of 10 leaves 4 to cut.
            Assert.Equal("OK", Processa("Separacao", Tabela(Colunas, new object[] { 701, 0, 100, 10, 6, 6, "" })).Retorno);

            // The item's qt drops to 6, while qtorig keeps the original 10.
            Assert.Equal("6:6:10", Linhas(S.Consulta("select qt, qtseparada, qtorig from pcpedi"))[0]);
            // The cut records 6 picked, 4 cut and 10 original, with employee 10, issuer 9 from the
            // header, sequence 1 and routine 6109.
            Assert.Equal("100:6:4:10:701:10:9:1:6109", Linhas(S.Consulta("select codprod, qtseparada, qtcortada, qtorig, numped, codfunc, codemitenteped, numseq, codrotina from pccortei"))[0]);
            // The reserve falls by the cut amount: 10 - 4 = 6.
            Assert.Equal(6, Convert.ToInt32(S.Valor("select qtreserv from pcest")));
            // A partial pick is cut, not cancelled.
            Assert.Empty(S.Consulta("select * from pcnfcan").Rows);
        }

        [Fact]
        public void PedidoSemNadaSeparadoECancelado()
        {
            PermissaoDeCorte();
            Pedido(702, new object[] { 7890, 1, 5, 1 });

            // Nothing is picked for the only item.
            Assert.Equal("OK", Processa("Separacao", Tabela(Colunas, new object[] { 702, 0, 100, 5, 0, 0, "" })).Retorno);

            // With nothing picked, the whole order is cancelled, copying the customer and total
            // from the header along with the fixed reason text.
            Assert.Equal("702:10:60:1:CORTE TOTAL NA CONFERÊNCIA:6109", Linhas(S.Consulta("select numped, codfunccanc, vltotal, codcli, motivo, codrotina from pcnfcan"))[0]);
            // The cancelled item keeps its full quantity of 5.
            Assert.Equal("702:100:5:7890:1", Linhas(S.Consulta("select numped, codprod, qt, codauxiliar, numseq from pcnfcanitem"))[0]);
            // A cancellation writes no cut rows.
            Assert.Empty(S.Consulta("select * from pccortei").Rows);
        }

        [Fact]
        public void FalhaDesfazTudo()
        {
            PermissaoDeCorte();
            Pedido(703, new object[] { 7890, 1, 5, 1 });
            Pedido(704, new object[] { 7890, 1, 5, 1 });

            // Order 703 is valid, but order 704 has the non-numeric load value "x", which makes
            // the request throw.
            var erro = Assert.Throws<SoapException>(() => Processa("Separacao", Tabela(Colunas, new object[] { 703, 0, 100, 5, 5, 5, "" }, new object[] { 704, "x", 100, 5, 5, 5, "" })));

            Assert.Contains("Falha ao realizar o Processamento da Separação!", erro.Message);
            // Order 703 is untouched too, so the whole request is undone, not just the failing
            // row.
            Assert.Equal(new[] { "703:0::", "704:0::" }, Linhas(S.Consulta("select i.numped, i.qtseparada, c.codfuncsep, c.dtfinalcheckout from pcpedi i, pcpedc c where i.numped = c.numped")));
        }

        [Fact]
        public void ParametroEmMaiusculasEQuantidadeFracionadaSeparamPorPedido()
        {
            // A parameter value in capitals still selects per-order picking.
            S.Inserir("pcparametrorf", new { nome = "TIPOSEPARACAOCONFERENCIA", valor = "PEDIDO", codfilial = "1" });
            Pedido(705, new object[] { 7890, 1, 2, 1 });

            // "1,5" is read with a comma decimal.
            Assert.Equal("OK", Processa("Separacao", Tabela(Colunas, new object[] { 705, 0, 100, 2, "1,5", "1,5", "" })).Retorno);

            // Both quantities are stored as 1.5.
            Assert.Equal("1.5:1.5:10", Linhas(S.Consulta("select qtseparada, qtapanha, codfuncsep from pcpedi"))[0]);
        }

        [Fact]
        public void CadaPedidoECortadoOuCanceladoPorSi()
        {
            PermissaoDeCorte();
            Pedido(706, new object[] { 7890, 1, 10, 1 });
            Pedido(707, new object[] { 7890, 1, 8, 1 });
            Pedido(708, new object[] { 7890, 1, 5, 1 });

            // Three orders in one request: two partial picks and one with nothing picked.
            Assert.Equal("OK", Processa("Separacao", Tabela(Colunas, new object[] { 706, 0, 100, 10, 6, 6, "" }, new object[] { 707, 0, 100, 8, 3, 3, "" }, new object[] { 708, 0, 100, 5, 0, 0, "" })).Retorno);

            // Traced cuts: 10 - 6 = 4 for order 706 and 8 - 3 = 5 for order 707.
            Assert.Equal(new[] { "706:4", "707:5" }, Linhas(S.Consulta("select numped, qtcortada from pccortei")));
            // Order 708 keeps qt 5, because it is cancelled rather than cut.
            Assert.Equal(new[] { "706:6:10", "707:3:8", "708:5:5" }, Linhas(S.Consulta("select numped, qt, qtorig from pcpedi")));
            // Only order 708 is cancelled.
            Assert.Equal("708", Linhas(S.Consulta("select numped from pcnfcan")).Single());
        }

        [Fact]
        public void SemPermissaoNadaECanceladoENadaFalha()
        {
            // Per-order mode, but without the pccontroi grant.
            S.Inserir("pcparametrorf", new { nome = "TIPOSEPARACAOCONFERENCIA", valor = "Pedido", codfilial = "1" });
            Pedido(709, new object[] { 7890, 1, 5, 1 });

            // Empty picked and collected values are accepted with OK.
            Assert.Equal("OK", Processa("Separacao", Tabela(Colunas, new object[] { 709, 0, 100, 5, "", "", "" })).Retorno);
            // A table with columns but no rows is also answered with OK.
            Assert.Equal("OK", Processa("Separacao", Tabela(Colunas)).Retorno);

            // Without the grant, nothing is cancelled.
            Assert.Empty(S.Consulta("select * from pcnfcan").Rows);
        }

        [Fact]
        public void SeparacaoPorCarregamento()
        {
            // Load 80 carries 10 units of product 100; order 800 belongs to it and order 801 to
            // load 81.
            S.Inserir("pccarregi", new { numcar = 80, codprod = 100, qt = 10 });
            S.Inserir("pcpedc", new { numped = 800, numcar = 80, codfilial = "1" });
            S.Inserir("pcpedc", new { numped = 801, numcar = 81, codfilial = "1" });

            // Order number 0 with load 80 picks by load, with 9 units collected.
            Assert.Equal("OK", Processa("Separacao", Tabela("numped,numcar,codprod,qtapanha", new object[] { 0, 80, 100, 9 })).Retorno);

            // The load item stores 9 picked and gets dtfimconf.
            Assert.Equal("9:1", Linhas(S.Consulta("select qtseparada, count(dtfimconf) from pccarregi group by qtseparada"))[0]);
            // Only the order on load 80 gets its checkout finished.
            Assert.Equal(new[] { "800:1", "801:0" }, Linhas(S.Consulta("select numped, count(dtfinalcheckout) from pcpedc group by numped")));
        }
    }
}
