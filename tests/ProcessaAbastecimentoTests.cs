/*
 * Covers the two write paths for shelf replenishment through Processa. Abastecimento confirms the
 * items of an existing pcmovloja movement and adds the registered quantities to qtfrenteloja in
 * pcest. AbastecimentoProduto creates new movements from product requests. The movement is
 * expected to close only when every item carries a quantity or a reason, and a resubmitted request
 * must not add stock twice. An unconfirmed item refuses the whole request, and concurrent requests
 * must take distinct codes.
 */
using System;
using System.Linq;
using Xunit;

namespace BrateVel.Tests
{
    public class ProcessaAbastecimentoTests : TesteServico
    {
        public ProcessaAbastecimentoTests(Servico servico) : base(servico) { }

        /// <summary>
        /// Column layout of the confirmation table: movement, confirmation flag (C or N), product,
        /// registered quantity, and a reason code that may be empty.
        /// </summary>
        const string Colunas = "codmovloja,abastecido,CODPROD,QTREGISTRADA,CODMOTIVO";

        [Fact]
        public void AbastecimentoConfirmadoAtualizaLojaEBaixa()
        {
            S.Inserir("pcest", new { codprod = 100, codfilial = "1", qtfrenteloja = 10 });
            S.Inserir("pcest", new { codprod = 200, codfilial = "1", qtfrenteloja = 0 });
            // Reason code 4 resolves to the text AVARIADO, which is written into the item.
            S.Inserir("pctabdev", new { coddevol = 4, motivo = "AVARIADO", tipo = "CS" });
            S.Inserir("pcmovloja", new { codmovloja = 1, codfilial = "1", tipo = "R", codfunexpedicao = 10 });
            S.Inserir("pcmovlojaitem", new { codmovloja = 1, codprod = 100, qtlancamento = 6 });
            S.Inserir("pcmovlojaitem", new { codmovloja = 1, codprod = 200, qtlancamento = 2 });

            // Product 100 confirms its full 6 units; product 200 confirms 0 with reason 4.
            var r = Processa("Abastecimento", Tabela(Colunas, new object[] { 1, "C", 100, 6, "" }, new object[] { 1, "C", 200, 0, 4 }));

            Assert.Equal("OK", r.Retorno);
            // Traced: product 100 goes from 10 before to 10 + 6 = 16 after, while product 200
            // stays at 0 and keeps only the reason text; each item records employee 10 in
            // codfuncad.
            Assert.Equal(new[] { "100:10:16:6::10", "200:0:0:0:AVARIADO:10" },
                Linhas(S.Consulta("select codprod, qtfrentelojaant, qtfrentelojaatual, qtregistrada, motivo, codfuncad from pcmovlojaitem")));
            Assert.Equal(16, Convert.ToInt32(S.Valor("select qtfrenteloja from pcest where codprod = 100")));
            // Exactly one movement exists, closed by employee 10 with dtbaixa set.
            Assert.Equal("10:1", Linhas(S.Consulta("select codfunbaixa, count(dtbaixa) from pcmovloja group by codfunbaixa")).Single());
        }

        [Fact]
        public void PedidoEnviadoDeNovoNaoSomaDuasVezes()
        {
            S.Inserir("pcest", new { codprod = 100, codfilial = "1", qtfrenteloja = 10 });
            S.Inserir("pcmovloja", new { codmovloja = 3, codfilial = "1", tipo = "R", codfunexpedicao = 10 });
            S.Inserir("pcmovlojaitem", new { codmovloja = 3, codprod = 100, qtlancamento = 6 });
            // Product 200 has no pcest row and will be sent with 0 units and no reason.
            S.Inserir("pcmovlojaitem", new { codmovloja = 3, codprod = 200, qtlancamento = 2 });
            var pedido = Tabela(Colunas, new object[] { 3, "C", 100, 6, "" }, new object[] { 3, "C", 200, 0, "" });

            Processa("Abastecimento", pedido);
            // After the first pass the movement is still open, because item 200 carries neither a
            // quantity nor a reason.
            Assert.Equal(":", Linhas(S.Consulta("select codfunbaixa, dtbaixa from pcmovloja")).Single());
            // The same table is sent again while the movement is still open.
            Processa("Abastecimento", pedido);

            // Stock stays at 16, so the second pass must not add the 6 units again.
            Assert.Equal(16, Convert.ToInt32(S.Valor("select qtfrenteloja from pcest where codprod = 100")));
            // The repeated pass records 16 as both the before and the after quantity, not 16 and
            // 22.
            Assert.Equal("16:16", Linhas(S.Consulta("select qtfrentelojaant, qtfrentelojaatual from pcmovlojaitem where codprod = 100")).Single());
        }

        [Fact]
        public void AbastecimentoComItemNaoConfirmadoNaoGrava()
        {
            S.Inserir("pcmovloja", new { codmovloja = 2, codfilial = "1", tipo = "R", codfunexpedicao = 10 });
            S.Inserir("pcmovlojaitem", new { codmovloja = 2, codprod = 100, qtlancamento = 6 });

            // The second row is flagged N, meaning not confirmed, so the whole request is refused.
            var r = Processa("Abastecimento", Tabela(Colunas, new object[] { 2, "C", 100, 6, "" }, new object[] { 2, "N", 200, 1, "" }));

            // The reply starts with OK and carries an ERRO record delimited by #, naming movement
            // 2.
            Assert.Equal("OKERRO#2#Itens nao confimados#", r.Retorno);
            // Nothing was saved: the confirmed item 100 has no qtregistrada and the movement has
            // no dtbaixa.
            Assert.Equal(":", Linhas(S.Consulta("select qtregistrada, dtbaixa from pcmovlojaitem i, pcmovloja m where i.codmovloja = m.codmovloja")).Single());
        }

        [Fact]
        public void PedidoDeAbastecimentoPorLocalDeArmazenagem()
        {
            ProdutoTests.Semear(S);
            // Storage-location mode is switched on through the parameter row for branch 99.
            S.Inserir("pcparamfilial", new { nome = "USALOCALARMAZENAGEM", valor = "S", codfilial = "99" });
            // Location 3 has printer 77; location 1 has no pclocalarmazenagem row.
            S.Inserir("pclocalarmazenagem", new { codfilial = "1", codlocal = 3, codimpressora = 77 });

            // Two requests for the same product, with different areas and storage locations.
            var r = Processa("AbastecimentoProduto", Tabela("CODPROD,QTD,LOCALABASTECIMENTO,CODLOCALARMAZENAGEM", new object[] { 100, 5, "G", 3 }, new object[] { 100, 2, "C", 1 }));

            Assert.Equal("OK", r.Retorno);
            // Each row gets its own movement, and the C row becomes code 1 even though the G row
            // came first. Location 3 supplies printer 77, location 1 gets 0, and both carry
            // routine 6101 and employee 10.
            Assert.Equal(new[] { "1:1:R:C:1:0:6101:10", "2:1:R:G:3:77:6101:10" },
                Linhas(S.Consulta("select codmovloja, codfilial, tipo, localabastecimento, codlocalarmazenagem, codimp, codrotina, codfuncad from pcmovloja")));
            Assert.Equal(new[] { "1:100:2", "2:100:5" }, Linhas(S.Consulta("select codmovloja, codprod, qtlancamento from pcmovlojaitem")));
            // Either barcode is accepted for the items.
            Assert.All(Coluna(S.Consulta("select codauxiliar from pcmovlojaitem"), "codauxiliar"), c => Assert.Contains(c, new[] { "7890", "7891" }));
        }

        [Fact]
        public void PedidosSimultaneosTomamCodigosDiferentes()
        {
            ProdutoTests.Semear(S);
            // Builds a fresh Dados on each call, so the two requests share no table instance.
            Func<Dados> pedido = () => new Dados { Nome = "AbastecimentoProduto", CodFilial = "1", Matricula = "10",
                                                   Tabela = Tabela("CODPROD,QTD,LOCALABASTECIMENTO,CODLOCALARMAZENAGEM", new object[] { 100, 5, "G", 3 }) };

            // Both requests, run through AoMesmoTempo on pcmovloja, must succeed.
            Assert.All(AoMesmoTempo("pcmovloja", pedido(), pedido()), r => Assert.Equal("OK", r.Retorno));

            // The codes must be 1 and 2, with no duplicate and no gap, in both the header and the
            // item tables.
            Assert.Equal(new[] { "1", "2" }, Linhas(S.Consulta("select codmovloja from pcmovloja")));
            Assert.Equal(new[] { "1", "2" }, Linhas(S.Consulta("select codmovloja from pcmovlojaitem")));
        }
    }
}
