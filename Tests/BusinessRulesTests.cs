/*
 * Checks two Business rules directly, without the host: address validation, whose messages collect
 * in the static UError list, and the Itau slip generator, which is given an in-memory charge and
 * payee.
 */
using System;
using Business;
using Business.Utils;
using Data.Entities;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using Xunit;

namespace Tests
{
    // Rules of the Business layer that the operations rest on.
    public class BusinessRulesTests
    {
        [Fact]
        public void AddressMissingRequiredFieldsIsReportedThroughUError()
        {
            using (var unit = new UnitOfWork())
            {
                var repEndereco = unit.GetRepEndereco();
                // UError is static, so it is cleared before each check to compare only that
                // check's messages.
                UError.ClearMessages();

                // Cep and Cidade are missing, and the messages come in that order, Cep first.
                Assert.True(repEndereco.IsInvalid(new Endereco { Numero = "10", Bairro = "Centro", Estado = "SP" }));
                Assert.Equal(new[] { "O Cep do endereço é obrigatória.", "A cidade do endereço é obrigatória." }, UError.Messages);

                UError.ClearMessages();
                Assert.False(repEndereco.IsInvalid(new Endereco { Numero = "10", Cep = "01001000", Bairro = "Centro", Cidade = "São Paulo", Estado = "SP" }));
                Assert.Empty(UError.Messages);
            }
        }

        private static Boleto ItauSlip(string codigoBanco)
        {
            // The charge is built in memory only. Its Id, 12345678, is the slip number expected in
            // the check below.
            var cobranca = new Cobranca
            {
                Id = 12345678,
                ValorBruto = 150m,
                ValorLiquido = 150m,
                DataCadastro = new DateTime(2026, 3, 2),
                UsuarioCobranca = new UsuarioCobranca { LoginUsuario = "12345678909", Nome = "Ana Souza", EnderecoCobranca = new EnderecoCobranca { Logradouro = "Rua A", Numero = "1", Bairro = "Centro", Cidade = "São Paulo", Estado = "SP", Cep = "01001000" } }
            };
            return new Boleto(cobranca)
            {
                BeneficiarioBoleto = new BeneficiarioBoleto { CodigoBanco = codigoBanco, Agencia = "0057", ContaCorrente = "12345", DigitoContaCorrente = "7", Carteira = 110, CpfCnpj = "11222333000181", NomeTitular = "Associação" },
                CedenteBoleto = new CedenteBoleto { DataVencimento = new DateTime(2026, 3, 31) }
            };
        }

        [Fact]
        public void ItauSlipCarriesTheChargeNumberWithItsCheckDigitAndRefusesAnotherBank()
        {
            var slip = ItauSlip("341");

            // Itaú's published example: agência 0057, conta 12345, carteira 110, nosso número 12345678 -> DAC 8.
            var html = new Itau().GerarBoleto(slip.Cobranca, slip).GenerateHtml();
            Assert.Contains("110/12345678-8", html);

            var other = ItauSlip("237");
            // A payee with bank code 237 is refused. Assert.Throws requires exactly Exception, so
            // an exception of a derived type would fail this check.
            Assert.Throws<Exception>(() => new Itau().GerarBoleto(other.Cobranca, other));
        }
    }
}
