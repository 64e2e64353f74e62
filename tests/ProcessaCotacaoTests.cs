/*
 * Tests the price-survey upload, which replies with the survey number while the rows are written
 * in the background. Progress is read back through the ValidaProcessamento call until it reports
 * Concluido. Branch 1 uses pricing type N and branch 2 type P, both with retail region 2, and
 * barcode 7890 maps to product 100. A separate Atualiza call updates the situacao of surveys
 * already handed out.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace BrateVel.Tests
{
    public class ProcessaCotacaoTests : TesteServico
    {
        public ProcessaCotacaoTests(Servico servico) : base(servico)
        {
            foreach (var f in new[] { "1", "2" })
            {
                S.Inserir("pcparamfilial", new { nome = "FIL_TIPOPRECIFICACAO", valor = f == "1" ? "N" : "P", codfilial = f });
                S.Inserir("pcparamfilial", new { nome = "NUMREGIAOPADRAOVAREJO", valor = "2", codfilial = f });
            }
            S.Inserir("pcprodut", new { codprod = 100, descricao = "ARROZ" });
            S.Inserir("pcembalagem", new { codauxiliar = 7890, codprod = 100, codfilial = "1", unidade = "UN", qtunit = 1 });
        }

        /// <summary>
        /// Asks for the processing state of the survey numbers passed in retorno; the replies seen
        /// here are Processando and Concluido.
        /// </summary>
        string Situacao(string pesquisas) => Processa("Cotacao", null, codigo: "ValidaProcessamento", retorno: pesquisas).Retorno;

        /// <summary>
        /// Polls every 200 ms for up to 60 seconds and returns either way; callers assert the final
        /// state themselves.
        /// </summary>
        void AguardarConclusao(string pesquisas)
        {
            var relogio = Stopwatch.StartNew();
            while (Situacao(pesquisas) != "Concluido" && relogio.Elapsed.TotalSeconds < 60) Thread.Sleep(200);
        }

        [Fact]
        public void PesquisaProcessadaEmSegundoPlano()
        {
            var precos = Tabela("NUMPESQUISA,CODAUXILIAR,CODCONCOR,PUNIT,PUNITATAC", new object[] { 9001, 7890, 3, "2.50", "2.30" });
            // While the lock on pccotap is held, the status must still read Processando, which
            // makes that state observable.
            using (S.Bloquear("pccotap"))
            {
                // The upload answers at once with the survey number.
                Assert.Equal("9001", Processa("Cotacao", precos).Retorno);
                Assert.Equal("Processando", Situacao("9001"));
            }
            // Leaving the using block releases the lock, so the background work can finish.
            AguardarConclusao("9001");
            Assert.Equal("Concluido", Situacao("9001"));

            Assert.Equal(new[] { "9001:3:10" }, Linhas(S.Consulta("select numpesquisa, codconcor, codfunccad from pccotap")));
            // A header is created from the product data, with type A, a generated description and
            // employee 10.
            Assert.Equal(new[] { "9001:100:ARROZ:UN:PESQUISA COLETOR 9001:7890:A:10" }, Linhas(S.Consulta("select numpesquisa, codprod, descricao, embalagem, descricaopesq, codauxiliar, tipo, codfuncgera from pccotac")));
            // The price text "2.50" is stored as 2.5, and the item carries branch 1.
            Assert.Equal(new[] { "9001:3:100:2.5:2.3:7890:1" }, Linhas(S.Consulta("select numpesquisa, codconcor, codprod, punit, punitatac, codauxiliar, codfilial from pccotai")));
            // Branch 1, with pricing type N, also writes pccota with the branch's region 2.
            Assert.Equal(new[] { "1:9001:3:100:2.5:2:10" }, Linhas(S.Consulta("select codcotacao, numpesquisa, codconc, codprod, punit, numregiao, codusur from pccota")));
        }

        [Fact]
        public void PrecificacaoPorPesquisaNaoGeraPccota()
        {
            // Branch 2 has pricing type P.
            Assert.Equal("9002", Processa("Cotacao", Tabela("NUMPESQUISA,CODAUXILIAR,CODCONCOR,PUNIT,PUNITATAC", new object[] { 9002, 7890, 3, "4", "3" }), filial: "2").Retorno);
            AguardarConclusao("9002");
            Assert.Equal(new[] { "9002:2" }, Linhas(S.Consulta("select numpesquisa, codfilial from pccotai")));
            // Pricing type P writes pccotai but no pccota row.
            Assert.Empty(S.Consulta("select * from pccota").Rows);
        }

        [Fact]
        public void FilialSemParametrosUsaARegiaoPadrao()
        {
            // Branch 3 has no pcparamfilial rows at all.
            Assert.Equal("9003", Processa("Cotacao", Tabela("NUMPESQUISA,CODAUXILIAR,CODCONCOR,PUNIT,PUNITATAC", new object[] { 9003, 7890, 3, "4", "3" }), filial: "3").Retorno);
            AguardarConclusao("9003");
            Assert.Equal("Concluido", Situacao("9003"));
            // Without a region parameter, pccota still gets a row, with region 1.
            Assert.Equal(new[] { "9003:3:1" }, Linhas(S.Consulta("select numpesquisa, codfilial, numregiao from pccota")));
        }

        [Fact]
        public void AtualizaSituacaoDasPesquisasBaixadas()
        {
            // Survey 9101 is marked X; survey 9102 has no situacao.
            S.Inserir("pccotac", new { numpesquisa = 9101, codprod = 100, situacao = "X" });
            S.Inserir("pccotac", new { numpesquisa = 9102, codprod = 100 });
            var r = Processa("Cotacao", Tabela("NUMPESQUISA", new object[] { 9101 }, new object[] { 9102 }), codigo: "Atualiza");
            Assert.Equal(" 2 itens processados.", r.Retorno);
            // Only the marked survey moves to DC; 9102 stays null even though both were listed.
            Assert.Equal(new[] { "9101:DC", "9102:" }, Linhas(S.Consulta("select numpesquisa, situacao from pccotac")));
        }
    }
}
