using System;
using System.Linq;
using Xunit;

namespace BrateVel.Tests
{
    public class BonusTests : TesteServico
    {
        public BonusTests(Servico servico) : base(servico)
        {
            S.Inserir("pcfornec", new { codfornec = 5, fornecedor = "ACME" });
            S.Inserir("pcprodut", new { codprod = 100, descricao = "ARROZ tipo-1", embalagem = "FD-10", codauxiliar = 7890, qtunitcx = 12, prazoval = 30 });
            S.Inserir("pcprodut", new { codprod = 200, descricao = "FEIJAO", embalagem = "UN", codauxiliar = 7990, qtunitcx = 1, prazoval = 10 });
            S.Inserir("pcembalagem", new { codauxiliar = 7890, codprod = 100, codfilial = "1", embalagem = "UN", qtunit = 1 });
            S.Inserir("pcembalagem", new { codauxiliar = 7891, codprod = 100, codfilial = "1", embalagem = "CX12", qtunit = 12 });
            S.Inserir("pcembalagem", new { codauxiliar = 7990, codprod = 200, codfilial = "1", embalagem = "UN", qtunit = 1 });
        }

        [Fact]
        public void BonusDaFilialECabecalhos()
        {
            // Compared with bonus 1, bonus 2 has no items, codfuncrm 10 and an obs, bonus 3 has a
            // closing date, bonus 4 is in filial 2 and bonus 5 has codfuncrm 99.
            S.Inserir("pcbonusc", new { numbonus = 1, codfilial = "1" });
            S.Inserir("pcmov", new { numbonus = 1, codfornec = 5 });
            S.Inserir("pcbonusc", new { numbonus = 2, codfilial = "1", codfuncrm = 10, obs = "NF 99" });
            S.Inserir("pcbonusc", new { numbonus = 3, codfilial = "1", dtfechamento = DateTime.Today });
            S.Inserir("pcbonusc", new { numbonus = 4, codfilial = "2" });
            S.Inserir("pcbonusc", new { numbonus = 5, codfilial = "1", codfuncrm = 99 });
            foreach (var n in new[] { 1, 3, 4, 5 }) S.Inserir("pcbonusi", new { numbonus = n, codprod = 100, qtnf = 24 });

            // Only bonuses 1 and 2 are expected here. Each number is followed either by its
            // movement's supplier name (ACME, supplier 5) or by a dash and its obs.
            var cab = Recupera("Bonus", codigo: "Cabecalho").Tabela;
            Assert.Equal("PCBONUSC", cab.TableName);
            Assert.Equal(new[] { "1 ACME", "2-NF 99" }, Coluna(cab, "NUMBONUS").OrderBy(x => x));

            // Only bonus 1 is expected in the list, even though bonuses 3, 4 and 5 also have
            // items.
            var lista = Recupera("Bonus").Tabela;
            Assert.Equal("BONUS", lista.TableName);
            Assert.Equal(new[] { "1:100" }, Pares(lista, "NUMBONUS", "CODPROD"));
            // The expected DTVALIDADE is today plus product 100's prazoval of 30 days, written
            // dd/MM/yyyy.
            Assert.Equal(DateTime.Today.AddDays(30).ToString("dd/MM/yyyy"), Coluna(lista, "DTVALIDADE")[0]);
        }

        [Fact]
        public void ItensDoBonusPorCodigoDescricaoEDivergencia()
        {
            S.Inserir("pcbonusc", new { numbonus = 1, codfilial = "1" });
            // Product 100 was invoiced 24 but entered as 1 box of qtunitcx 12 and 0 units, so 12.
            // Product 200 was invoiced 5 and entered as 5 units. Only 100 is expected from the
            // Divergencia lookup below.
            S.Inserir("pcbonusi", new { numbonus = 1, codprod = 100, qtnf = 24, qtentcx = 1, qtentun = 0 });
            S.Inserir("pcbonusi", new { numbonus = 1, codprod = 200, qtnf = 5, qtentcx = 0, qtentun = 5 });

            // A barcode gives only that packaging (7891), while a product code gives both
            // packagings of the product (100).
            Assert.Equal(new[] { "100:7891" }, Pares(Recupera("Bonus", codigo: "7891", codigo2: "1").Tabela, "CODPROD", "CODAUXILIAR"));
            Assert.Equal(new[] { "100:7890", "100:7891" }, Pares(Recupera("Bonus", codigo: "100", codigo2: "1").Tabela, "CODPROD", "CODAUXILIAR"));
            // Lower-case "arr" is expected to find "ARROZ tipo-1", so the description search
            // ignores case.
            Assert.Equal(new[] { "100:7890", "100:7891" }, Pares(Recupera("Bonus_Descricao", codigo: "arr", codigo2: "1").Tabela, "CODPROD", "CODAUXILIAR"));
            // Product 300 has an apostrophe in its description and is searched with one, so the
            // quote in the search text has to reach the query intact. It has qtnf 0 and no entered
            // quantities, and is not expected among the divergences.
            S.Inserir("pcprodut", new { codprod = 300, descricao = "COPO D'AGUA" });
            S.Inserir("pcembalagem", new { codauxiliar = 7300, codprod = 300, codfilial = "1", embalagem = "UN", qtunit = 1 });
            S.Inserir("pcbonusi", new { numbonus = 1, codprod = 300, qtnf = 0 });
            Assert.Equal(new[] { "300:7300" }, Pares(Recupera("Bonus_Descricao", codigo: "d'agua", codigo2: "1").Tabela, "CODPROD", "CODAUXILIAR"));
            Assert.Equal(new[] { "100" }, Coluna(Recupera("Bonus", codigo: "Divergencia", codigo2: "1").Tabela, "CODPROD"));
        }

        [Fact]
        public void BonusDePreEntrada()
        {
            // In bonus 1, product 100 has no qtconf and product 200 is conferred at its quantity
            // of 5. Bonus 2 is cancelled and repeats product 100.
            S.Inserir("pcnfentpreent", new { numbonus = 1, numtransent = 11, codfilial = "1", obs = "NF-123 ok" });
            S.Inserir("pcmovpreent", new { numbonus = 1, codprod = 100, qt = 10, numtransent = 11 });
            S.Inserir("pcmovpreent", new { numbonus = 1, codprod = 200, qt = 5, qtconf = 5, numtransent = 11 });
            S.Inserir("pcnfentpreent", new { numbonus = 2, numtransent = 22, codfilial = "1", dtcancel = DateTime.Today });
            S.Inserir("pcmovpreent", new { numbonus = 2, codprod = 100, qt = 3, numtransent = 22 });

            // Only bonus 1's header is expected, and its OBS1 keeps the obs as stored; the item
            // rows below give "NF123 " for the same obs.
            var cab = Recupera("BonusPreEntrada", codigo: "Cabecalho").Tabela;
            Assert.Equal("BONUSPREENTRADA", cab.TableName);
            Assert.Equal(new[] { "1:NF-123 ok" }, Pares(cab, "NUMBONUS", "OBS1"));

            var todos = Recupera("BonusPreEntrada", codigo2: "").Tabela;
            // Item texts come back with hyphens and lower-case letters gone: "ARROZ tipo-1"
            // becomes "ARROZ 1" and "NF-123 ok" becomes "NF123 ". Cancelled bonus 2's product 100
            // does not appear.
            Assert.Equal(new[] { "100:ARROZ 1", "200:FEIJAO" }, Pares(todos, "CODPROD", "DESCRICAO"));
            // A qtconf that was never set shows as -1 in QTENTRADA.
            Assert.Equal(new[] { "100:-1", "200:5" }, Pares(todos, "CODPROD", "QTENTRADA"));
            Assert.Equal(new[] { "NF123 " }, Coluna(todos, "OBS1").Distinct());
            Assert.Equal(2, Recupera("BonusPreEntrada", codigo2: "1").Tabela.Rows.Count);
            // Product 100 is expected as divergent, with 10 in the note and nothing conferred;
            // product 200 has 5 in the note and 5 conferred.
            Assert.Equal(new[] { "100" }, Coluna(Recupera("BonusPreEntrada", codigo: "Divergencia", codigo2: "1").Tabela, "CODPROD"));
            // Barcode 7890 finds product 100 in bonus 1 only, not in cancelled bonus 2.
            Assert.Equal(new[] { "1:100" }, Pares(Recupera("BonusPreEntrada", codigo: "7890", codigo2: "1").Tabela, "NUMBONUS", "CODPROD"));
        }
    }
}
