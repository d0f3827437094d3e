/*
 * Boleto beneficiary account record. It holds the bank code, agency, account and check digit,
 * wallet, species, holder CPF/CNPJ and name, registered-billing and PagSeguro flags, a company
 * code and a key string.
 */
namespace SgunModels.Models
{
    public class BeneficiarioBoletoModel
    {
        public int Id { get; set; }
        public string CodigoBanco { get; set; }
        public string Agencia { get; set; }
        public string ContaCorrente { get; set; }
        public string DigitoContaCorrente { get; set; }
        /// <summary>
        /// Carteira is an int here, while BeneficiariosBoletoEventoModel stores its own Carteira as
        /// a string.
        /// </summary>
        public int Carteira { get; set; }
        public string Especie { get; set; }
        public string CpfCnpj { get; set; }
        public string NomeTitular { get; set; }
        public bool CobrancaRegistrada { get; set; }
        public bool IsPagSeguro { get; set; }
        public bool IsSandbox { get; set; }
        public string EmailPagSeguro { get; set; }
        public string CodigoEmpresa { get; set; }
        public string ChaveCriptografia { get; set; }
    }
}
