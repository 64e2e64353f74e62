/*
 * Exercises Processa on routines that take a table of rows and write one record per row:
 * packaging, receipt checks (Bonus and BonusPreEntrada), label requests, supplier damage
 * pre-returns and damage entries. Most replies follow the " N itens processados." pattern, with a
 * leading space. Numeric text that uses a comma as the decimal separator is expected to be stored
 * as a decimal.
 */
using System;
using System.Linq;
using Xunit;

namespace BrateVel.Tests
{
    public class ProcessaCadastroTests : TesteServico
    {
        /// <summary>
        /// Runs before each test; product 100 packs 12 units per box (qtunitcx) and product 200
        /// packs one.
        /// </summary>
        public ProcessaCadastroTests(Servico servico) : base(servico)
        {
            S.Inserir("pcprodut", new { codprod = 100, descricao = "ARROZ", qtunitcx = 12 });
            S.Inserir("pcprodut", new { codprod = 200, descricao = "FEIJAO", qtunitcx = 1 });
        }

        [Fact]
        public void EmbalagemNovaEConhecida()
        {
            // Barcode 7890 already exists, so the request mixes an update with an insert.
            S.Inserir("pcembalagem", new { codauxiliar = 7890, codprod = 100, codfilial = "1", embalagem = "UN", qtunit = 1 });
            var r = Processa("Embalagem", Tabela("CODAUXILIAR,CODPROD,EMBALAGEM,QTUNIT,QTMINGONDOLA,QTMAXGONDOLA",
                new object[] { 7892, 100, "FD6", 6, 1, 10 }, new object[] { 7890, 100, "UND", 2, 3, 30 }));
            Assert.Equal(" 2 itens processados.", r.Retorno);
            // Barcode 7890 is updated in place (UN to UND, qtunit 2, maximum 30) and 7892 is
            // inserted as FD6.
            Assert.Equal(new[] { "7890:UND:2:30", "7892:FD6:6:10" }, Linhas(S.Consulta("select codauxiliar, embalagem, qtunit, qtmaxgondola from pcembalagem")));
        }

        [Fact]
        public void ConferenciaDoBonus()
        {
            S.Inserir("pcbonusc", new { numbonus = 1, codfilial = "1" });
            S.Inserir("pcbonusi", new { numbonus = 1, codprod = 100, qtnf = 30 });
            S.Inserir("pcbonusi", new { numbonus = 1, codprod = 200, qtnf = 9, qtentrada = 4 });
            // Product 100 is counted in boxes and units with SOMARQT N; product 200 gives a plain
            // quantity with SOMARQT S.
            var r = Processa("Bonus", Tabela("numbonus,codprod,QTENTCX,QTENTUN,qtentrada,dtvalidade,SOMARQT",
                new object[] { 1, 100, 2, 3, "", "31/12/2027", "N" }, new object[] { 1, 200, "", "", 5, "30/06/2027", "S" }));

            Assert.Equal(" 2 itens processados.", r.Retorno);
            // Traced: product 100 becomes 2 boxes × 12 + 3 = 27, and product 200 adds 5 to the
            // stored 4, giving 9.
            Assert.Equal(new[] { "100:27", "200:9" }, Pares(S.Consulta("select codprod, qtentrada from pcbonusi"), "codprod", "qtentrada"));
            // The day-first date text is parsed into dtvalidade.
            Assert.Equal(new DateTime(2027, 12, 31), S.Valor("select dtvalidade from pcbonusi where codprod = 100"));
            // The receipt header records employee 10 and a date in datarm.
            Assert.Equal("10:1", string.Join(":", S.Consulta("select codfuncrm, count(datarm) from pcbonusc group by codfuncrm").Rows[0].ItemArray));
        }

        [Fact]
        public void ConferenciaEFechamentoDoBonusDePreEntrada()
        {
            S.Inserir("pcmovpreent", new { numbonus = 1, codprod = 100, qt = 10, qtconf = 3 });
            S.Inserir("pcmovpreent", new { numbonus = 1, codprod = 200, qt = 5, qtconf = 2 });
            // Receipt 2 is there to show that closing receipt 1 leaves it alone.
            S.Inserir("pcmovpreent", new { numbonus = 2, codprod = 100, qt = 1 });

            // "7,5" is read with a comma decimal, and -1 for product 200 is expected to clear
            // qtconf.
            var r = Processa("BonusPreEntrada", Tabela("qtentrada,numbonus,codprod,dtfimconf", new object[] { "7,5", 1, 100, "" }, new object[] { -1, 1, 200, "" }));
            Assert.Equal(" 2 itens processados.", r.Retorno);
            // Product 100 stores 7.5 and product 200 a null qtconf; both record employee 10.
            Assert.Equal(new[] { "100:7.5:10", "200::10" }, Linhas(S.Consulta("select codprod, qtconf, codfuncconf from pcmovpreent where numbonus = 1")));

            // With codigo FechaBonus the table is null, and the receipt number and closing date
            // travel in codigo2 and codigo3.
            Assert.Equal(" 1 processado.", Processa("BonusPreEntrada", null, codigo: "FechaBonus", codigo2: "1", codigo3: "20/12/2026").Retorno);
            // Only receipt 1 gets dtfimconf; receipt 2 stays empty.
            Assert.Equal(new[] { "1:2026-12-20", "2:" }, Linhas(S.Consulta("select numbonus, max(date_format(dtfimconf, '%Y-%m-%d')) d from pcmovpreent group by numbonus")));
        }

        [Fact]
        public void EtiquetaContaOsPedidos()
        {
            var t = Tabela("CODAUXILIAR", new object[] { 7890 });
            // The reply keeps the plural wording " 1 itens processados." even for a single row.
            Assert.Equal(" 1 itens processados.", Processa("Etiqueta", t).Retorno);
            Processa("Etiqueta", t);
            // Two identical requests leave one row for barcode 7890 and employee 10, with a count
            // of 2, instead of two rows.
            Assert.Equal("7890:10:2", Linhas(S.Consulta("select * from pcimpretiqcoletor")).Single());
        }

        [Fact]
        public void PreDevolucaoDeAvariaPorFornecedor()
        {
            // An empty table with the right columns is answered with this message and writes
            // nothing.
            Assert.Equal("Nenhum item a processar.", Processa("PreDevAvaria", Tabela("codfornec,codprod,qtpredev")).Retorno);
            // The existing document 10 sets the floor for the new numbers.
            S.Inserir("pcdevavariac", new { numtransvenda = 10, codfornec = 1, codfilial = "1" });

            // Two rows for supplier 5 and one for supplier 7.
            var r = Processa("PreDevAvaria", Tabela("codfornec,codprod,qtpredev", new object[] { 5, 100, "2,5" }, new object[] { 5, 200, 1 }, new object[] { 7, 300, 4 }));

            Assert.Equal("OK", r.Retorno);
            // One header is created per supplier, numbered after the highest existing one: 11 for
            // supplier 5 and 12 for supplier 7.
            Assert.Equal(new[] { "11:5", "12:7" }, Pares(S.Consulta("select numtransvenda, codfornec from pcdevavariac where numtransvenda > 10"), "numtransvenda", "codfornec"));
            // Items are numbered 1, 2 within each document, restarting at 1 for document 12; "2,5"
            // is stored as 2.5.
            Assert.Equal(new[] { "11:1:100:2.5", "11:2:200:1", "12:1:300:4" }, Linhas(S.Consulta("select numtransvenda, numseq, codprod, qtavaria from pcdevavariai")));
        }

        [Fact]
        public void PreDevolucoesSimultaneasTomamNumerosDiferentes()
        {
            Func<int, Dados> predev = codfornec => new Dados { Nome = "PreDevAvaria", CodFilial = "1", Matricula = "10", Tabela = Tabela("codfornec,codprod,qtpredev", new object[] { codfornec, 100, 1 }) };

            // Both pre-returns, run through AoMesmoTempo on pcdevavariac, must succeed.
            Assert.All(AoMesmoTempo("pcdevavariac", predev(5), predev(7)), r => Assert.Equal("OK", r.Retorno));

            // With no existing header, numbering starts at 1 and the two requests get 1 and 2.
            Assert.Equal(new[] { "1", "2" }, Linhas(S.Consulta("select numtransvenda from pcdevavariac")));
            Assert.Equal(new[] { "1:1", "2:1" }, Pares(S.Consulta("select numtransvenda, numseq from pcdevavariai"), "numtransvenda", "numseq"));
        }

        [Fact]
        public void AvariaBloqueiaOEstoqueDisponivel()
        {
            // The available figure 40 in the message matches 50 - 5 - 5, that is qtestger less
            // qtreserv and qtbloqueada.
            S.Inserir("pcest", new { codprod = 100, codfilial = "1", qtestger = 50, qtreserv = 5, qtbloqueada = 5 });
            var linha = Tabela("CODPROD,CODFORNEC,CODMOTIVOAVARIA,QTAVARIA", new object[] { 100, 5, 3, 41 });
            // Asking for 41 exceeds 40, so the reply carries the computed 40 and no damage row is
            // written.
            Assert.Equal("A Qtd de Estoque Disponivel (40) é menor que a qtd de Avaria Informada! ERRO", Processa("Avaria", linha).Retorno);
            Assert.Empty(S.Consulta("select * from pcprodavaria").Rows);

            // A valid entry is answered with an empty or null reply.
            Assert.Equal("", Processa("Avaria", Tabela("CODPROD,CODFORNEC,CODMOTIVOAVARIA,QTAVARIA", new object[] { 100, 5, 3, 3 })).Retorno ?? "");
            // Entering 3 sets qtindeniz to 3 and raises qtbloqueada from 5 to 8.
            Assert.Equal("3:8", Linhas(S.Consulta("select qtindeniz, qtbloqueada from pcest")).Single());
            // The damage record gets code 1 and employee 10.
            Assert.Equal("1:100:5:3:3:10", Linhas(S.Consulta("select codavaria, codprod, codfornec, codmotivoavaria, qt, codfunclanc from pcprodavaria")).Single());
        }
    }
}
