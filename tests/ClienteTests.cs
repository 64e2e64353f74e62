/*
 * Calls the CONSULTACLIENTE SOAP operation over HTTP for customers set up in each test and checks
 * the RETURNCUSTOMER it returns. Covered are the formatting of customer fields, credit limits per
 * collection type, and the not-found answer with its log. Every test has two collection types:
 * CART with convenio N and CONV with convenio S.
 */
using System.Linq;
using System.Web.Services;
using System.Web.Services.Protocols;
using Xunit;

namespace BrateVel.Tests
{
    public class ClienteTests : TesteServico
    {
        public ClienteTests(Servico servico) : base(servico)
        {
            S.Inserir("pccob", new { codcob = "CART", cartao = "N", convenio = "N" });
            S.Inserir("pccob", new { codcob = "CONV", cartao = "N", convenio = "S" });
        }

        /// <summary>
        /// The document is sent as digits only, with EMPCONV "N" and company and filial "1".
        /// </summary>
        RETURNCUSTOMER Consulta(string cgc) => new IxverencaoItautecCliente(S.Url + "IxverencaoItautec.asmx").CONSULTACLIENTE(cgc, "N", "1", "1");

        [Fact]
        public void ClienteEncontradoPeloCnpjComLimiteDeCredito()
        {
            // The stored CNPJ keeps its punctuation, which the lookup by bare digits has to match.
            // Bairro and municipio are longer than the 15 and 20 characters expected back.
            S.Inserir("pcclient", new { codcli = 1, cgcent = "12.345.678/0001-90", cliente = "MERCADO UM", enderent = "RUA DAS FLORES 123", bairroent = "BAIRRO COMPRIDO DEMAIS",
                municent = "SAO JOSE DOS CAMPOS DO SUL", estent = "SP", cepent = "12345-678", tipofj = "J", ieent = "123.456.789", empresaconveniada = "N", bloqueio = "N" });
            S.Inserir("pclimcredcob", new { codcli = 1, codcob = "CART", limcred = 1000 });
            S.Inserir("pclimcredcob", new { codcli = 1, codcob = "CONV", limcred = 300 });
            S.Inserir("pcprest", new { codcli = 1, codcob = "CART", valor = 100 });
            S.Inserir("pcprest", new { codcli = 1, codcob = "CART", valor = 50, dtpag = System.DateTime.Today });
            S.Inserir("pcpedc", new { numped = 1, codcli = 1, posicao = "L", vlatend = 200 });
            S.Inserir("pcpedc", new { numped = 2, codcli = 1, posicao = "F", vlatend = 999 });

            var r = Consulta("12345678000190");

            Assert.Equal(0, r.RETORNO.CODIGO);
            var c = r.CUSTOMER;
            // Expected formatting: bairro cut to 15 characters and municipio to 20, keeping its
            // trailing space. CEP comes back as the number 12345678 and the state registration
            // without dots. TIPO is "00" for tipofj J and LIBCOMPRA is "S" for bloqueio N.
            Assert.Equal(new object[] { "12345678000190", "MERCADO UM", "RUA DAS FLORES 123", "BAIRRO COMPRIDO", "SAO JOSE DOS CAMPOS ", "SP", 12345678, "123456789", "00", "S" },
                         new object[] { c.CGC, c.NOME, c.ENDERECO, c.BAIRRO, c.MUNICIPIO, c.ESTADO, c.CEP, c.INSCREST, c.TIPO, c.LIBCOMPRA });
            // 70000 matches 100 × (1000 − 100 − 200): the CART limit less the unpaid CART
            // installment and the order in position L. The paid installment, the order in position
            // F and the CONV limit are left out.
            Assert.Equal(70000f, c.LIMITECREDITO);
        }

        [Fact]
        public void ClienteSemCepEEncontrado()
        {
            S.Inserir("pcclient", new { codcli = 3, cgcent = "111.222.333-44", cliente = "SEM CEP", tipofj = "F", bloqueio = "N" });

            var r = Consulta("11122233344");

            Assert.Equal(0, r.RETORNO.CODIGO);
            Assert.Equal("SEM CEP:0", r.CUSTOMER.NOME + ":" + r.CUSTOMER.CEP);
        }

        [Fact]
        public void ClienteDeEmpresaConveniadaTemLimiteDoPeriodo()
        {
            S.Inserir("pcclient", new { codcli = 2, cgcent = "987.654.321-00", cliente = "FUNCIONARIO", cepent = "1000-000", tipofj = "F", ieent = "ISENTO", empresaconveniada = "S", bloqueio = "S" });
            S.Inserir("pclimcredcob", new { codcli = 2, codcob = "CONV", limcred = 500 });
            S.Inserir("pcprest", new { codcli = 2, codcob = "CONV", valor = 120 });
            S.Inserir("pcpedc", new { numped = 3, codcli = 2, posicao = "M", vlatend = 80 });

            var c = Consulta("98765432100").CUSTOMER;

            // With empresaconveniada S, tipofj F gives TIPO "02", ISENTO gives an empty INSCREST
            // and bloqueio S gives LIBCOMPRA N. The CONV limit of 500 shows as LIMITEPERIODO
            // 50000, and 500 − 120 − 80 = 300 shows as SALDOPERIODO 30000; LIMITECREDITO is 0.
            Assert.Equal(new object[] { "02", "", "N", 0f, 50000f, 30000f }, new object[] { c.TIPO, c.INSCREST, c.LIBCOMPRA, c.LIMITECREDITO, c.LIMITEPERIODO, c.SALDOPERIODO });
        }

        [Fact]
        public void CnpjDesconhecidoEOLogSoDaUltimaChamada()
        {
            // A customer with codcliprinc set is expected as TIPO "01".
            S.Inserir("pcclient", new { codcli = 3, cgcent = "11.111.111/0001-11", cliente = "OUTRO", cepent = "1", codcliprinc = 1 });
            Assert.Equal("01", Consulta("11111111000111").CUSTOMER.TIPO);

            var r = Consulta("00000000000000");

            Assert.Equal(19, r.RETORNO.CODIGO);
            Assert.Equal("Registro não encontrado", r.RETORNO.DESCRICAO);
            // temp_log is expected to hold the failed call's CNPJ and not the earlier successful
            // one's.
            var log = S.Consulta("select temp_log from temp_log").Rows.Cast<System.Data.DataRow>().Select(l => l[0].ToString()).ToList();
            Assert.Contains(log, l => l.Contains("cgccli=00000000000000"));
            Assert.DoesNotContain(log, l => l.Contains("11111111000111"));
        }
    }

    [WebServiceBinding(Name = "IxverencaoItautecSoap", Namespace = "http://tempuri.org/")]
    public class IxverencaoItautecCliente : SoapHttpClientProtocol
    {
        public IxverencaoItautecCliente(string url) => Url = url;

        /// <summary>
        /// Invoke returns the response's output values, and element 0 is the operation's result.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/CONSULTACLIENTE")]
        public RETURNCUSTOMER CONSULTACLIENTE(string CGCCLI, string EMPCONV, string CODEMPRESA, string CODFILIAL) =>
            (RETURNCUSTOMER)Invoke("CONSULTACLIENTE", new object[] { CGCCLI, EMPCONV, CODEMPRESA, CODFILIAL })[0];
    }
}
