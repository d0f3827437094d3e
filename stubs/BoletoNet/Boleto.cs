// Stand-in for the Boleto.Net library (namespace BoletoNet): the bank slip and its computed barcode and typed line.
using System;
using System.Collections.Generic;

namespace BoletoNet
{
    public class Boleto
    {
        public Boleto(DateTime dataVencimento, decimal valorBoleto, string carteira, string nossoNumero, Cedente cedente)
        {
            DataVencimento = dataVencimento;
            ValorBoleto = valorBoleto;
            Carteira = carteira;
            NossoNumero = nossoNumero;
            Cedente = cedente;
            Moeda = 9;
            Instrucoes = new List<IInstrucao>();
        }

        public DateTime DataVencimento { get; set; }
        public decimal ValorBoleto { get; set; }
        public string Carteira { get; set; }
        public string NossoNumero { get; set; }
        public Cedente Cedente { get; set; }
        public Sacado Sacado { get; set; }
        public Banco Banco { get; set; }
        public IEspecieDocumento EspecieDocumento { get; set; }
        public string NumeroDocumento { get; set; }
        public string Aceite { get; set; }
        public DateTime DataProcessamento { get; set; }
        public DateTime DataDocumento { get; set; }
        public int Moeda { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorCobrado { get; set; }
        public IList<IInstrucao> Instrucoes { get; set; }

        /// <summary>
        /// The barcode and typed line are internal strings here. In Boleto.Net, CodigoBarra is a
        /// public object that carries both the code and its typed line.
        /// </summary>
        internal string CodigoBarra { get; set; }
        internal string LinhaDigitavel { get; set; }
        internal string NossoNumeroFormatado { get; set; }

        public void Valida()
        {
            if (Banco == null)
            {
                throw new Exception("Banco não informado.");
            }
            if (Cedente == null)
            {
                throw new Exception("Cedente não informado.");
            }
            if (ValorBoleto < 0)
            {
                throw new Exception("Valor do boleto inválido.");
            }
            Banco.Calcular(this);
        }
    }

    public class Cedente
    {
        public Cedente(string cpfCnpj, string nome, string agencia, string conta, string digitoConta)
        {
            CPFCNPJ = cpfCnpj;
            Nome = nome;
            Agencia = agencia;
            Conta = conta;
            DigitoConta = digitoConta;
        }

        public int Codigo { get; set; }
        public string Carteira { get; set; }

        /// <summary>
        /// These are internal here, so code outside the stub cannot read them. In Boleto.Net the
        /// cedente's CPF/CNPJ and name are public properties.
        /// </summary>
        internal string CPFCNPJ { get; set; }
        internal string Nome { get; set; }
        internal string Agencia { get; set; }
        internal string Conta { get; set; }
        internal string DigitoConta { get; set; }
    }

    public class Sacado
    {
        public Sacado(string cpfCnpj, string nome)
        {
            CPFCNPJ = cpfCnpj;
            Nome = nome;
            Endereco = new EnderecoSacado();
        }

        public string Nome { get; set; }
        public EnderecoSacado Endereco { get; set; }

        /// <summary>
        /// This is internal here. In Boleto.Net the sacado's CPF/CNPJ is public.
        /// </summary>
        internal string CPFCNPJ { get; set; }
    }

    public class EnderecoSacado
    {
        public string End { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string CEP { get; set; }
        public string UF { get; set; }
        public string Email { get; set; }
    }

    public interface IEspecieDocumento
    {
        string Codigo { get; }
        string Sigla { get; }
    }

    public class EspecieDocumento_Itau : IEspecieDocumento
    {
        private static readonly Dictionary<int, string> Siglas = new Dictionary<int, string>
        {
            { 1, "DM" }, { 2, "NP" }, { 3, "NS" }, { 4, "ME" }, { 5, "RC" }, { 6, "CT" }, { 7, "CS" },
            { 8, "DS" }, { 9, "LC" }, { 13, "ND" }, { 15, "DD" }, { 16, "EC" }, { 17, "PS" }, { 99, "DV" }
        };

        public EspecieDocumento_Itau(string codigo)
        {
            int numero;
            if (!int.TryParse(codigo, out numero) || !Siglas.ContainsKey(numero))
            {
                throw new Exception("Espécie de documento inválida para o Itaú: " + codigo);
            }
            Codigo = numero.ToString("00");
            Sigla = Siglas[numero];
        }

        public string Codigo { get; private set; }
        public string Sigla { get; private set; }
    }

    public interface IInstrucao
    {
        int Codigo { get; }
        string Descricao { get; }
    }

    public class Instrucao_Itau : IInstrucao
    {
        public Instrucao_Itau(int codigo)
        {
            Codigo = codigo;
        }

        public int Codigo { get; private set; }
        public string Descricao { get; set; }
    }

    public enum TipoArquivo
    {
        CNAB400 = 1
    }

    public class DetalheRetorno
    {
        public int CodigoOcorrencia { get; set; }
        public string NossoNumero { get; set; }
        public string NumCarteira { get; set; }
        public string NomeSacado { get; set; }
        public decimal ValorTitulo { get; set; }
        public decimal ValorPago { get; set; }
        public decimal TarifaCobranca { get; set; }
        public DateTime DataCredito { get; set; }
    }
}
