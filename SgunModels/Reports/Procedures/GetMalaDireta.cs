/*
 * Holds one report row of a person's identity, membership, address and contact data; each
 * property's Description attribute carries the Portuguese label to show for it.
 */
using System.ComponentModel;

namespace SgunModels.Reports.Procedures
{
    public class GetMalaDireta
    {
        [Description("Nome")]
        public string Nome { get; set; }

        [Description("CPF")]
        public string CPF { get; set; }

        [Description("TEGO")]
        public string TEGO { get; set; }

        [Description("RG")]
        public string RG { get; set; }

        [Description("Sexo")]
        public string Sexo { get; set; }

        /// <summary>
        /// Kept as a string, so the birth date arrives already formatted and no date parsing or
        /// culture applies here.
        /// </summary>
        [Description("Data de Nascimento")]
        public string DataNascimento { get; set; }

        /// <summary>
        /// Associou, Associado, Inativo and EnderecoValido are also text rather than booleans, so
        /// whatever wording they hold is passed on unchanged.
        /// </summary>
        [Description("Associou")]
        public string Associou { get; set; }

        [Description("Associado")]
        public string Associado { get; set; }

        [Description("Categoria")]
        public string Categoria { get; set; }

        [Description("Especialidade")]
        public string Especialidade { get; set; }

        [Description("Endereco Válido")]
        public string EnderecoValido { get; set; }

        /// <summary>
        /// The address is split into street, number, complement, district, city, state and CEP,
        /// while CidadeResidencial and EstadoResidencial hold a separate city and state.
        /// </summary>
        [Description("Endereco")]
        public string Endereco { get; set; }

        [Description("Numero")]
        public string Numero { get; set; }

        [Description("Complemento")]
        public string Complemento { get; set; }

        [Description("Bairro")]
        public string Bairro { get; set; }

        [Description("Cidade")]
        public string Cidade { get; set; }

        [Description("Estado")]
        public string Estado { get; set; }

        [Description("CEP")]
        public string CEP { get; set; }

        [Description("Cidade Residencial")]
        public string CidadeResidencial { get; set; }

        [Description("Estado Residencial")]
        public string EstadoResidencial { get; set; }

        [Description("Regional")]
        public string Regional { get; set; }

        [Description("Telefone")]
        public string Telefone { get; set; }

        [Description("Email")]
        public string Email { get; set; }

        [Description("Inativo")]
        public string Inativo { get; set; }

        [Description("Status")]
        public string Status { get; set; }

        /// <summary>
        /// The mobile number is split into area code and number, while Telefone above holds a
        /// single value.
        /// </summary>
        [Description("DDD Celular")]
        public string DDDCelular { get; set; }

        [Description("Número Celular")]
        public string NumeroCelular { get; set; }
    }
}
