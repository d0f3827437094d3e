// Stand-in for the Boleto.Net library (namespace BoletoNet): the bank rules (Itaú, 341): nosso número, barcode, CNAB 400 remessa lines, CNAB 400 retorno detail.
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BoletoNet
{
    public class Banco
    {
        private static readonly int[] CarteirasEspeciais = { 106, 107, 122, 142, 143, 195, 196, 198 };
        private static readonly int[] CarteirasSemAgenciaConta = { 126, 131, 146, 150, 168 };

        /// <summary>
        /// Any code but 341 throws here, unlike Boleto.Net, whose Banco accepts the codes of many
        /// banks.
        /// </summary>
        public Banco(int codigo)
        {
            if (codigo != 341)
            {
                throw new Exception("Banco " + codigo + " não é atendido por este gerador de boletos (somente Itaú, 341).");
            }
            Codigo = codigo;
        }

        public int Codigo { get; private set; }

        internal string Digito
        {
            get
            {
                int digito = Calculos.Modulo11(Codigo.ToString("000"));
                return (digito >= 10 ? 0 : digito).ToString();
            }
        }

        public void FormataNossoNumero(Boleto boleto)
        {
            string carteira = Carteira(boleto);
            string nossoNumero = Calculos.Digitos(boleto.NossoNumero, 8, "Nosso número");
            boleto.NossoNumeroFormatado = carteira + "/" + nossoNumero + "-" + DigitoNossoNumero(boleto);
        }

        /// <summary>
        /// Only CNAB 400 is written and any other TipoArquivo throws, whereas Boleto.Net's Itaú
        /// rules also produce CNAB 240.
        /// </summary>
        public string GerarDetalheRemessa(Boleto boleto, int numeroRegistro, TipoArquivo tipoArquivo)
        {
            if (tipoArquivo != TipoArquivo.CNAB400)
            {
                throw new Exception("Tipo de arquivo de remessa não atendido: " + tipoArquivo);
            }
            Calcular(boleto);

            var cedente = boleto.Cedente;
            var sacado = boleto.Sacado;
            var endereco = sacado != null ? sacado.Endereco : null;
            string inscricaoCedente = Calculos.Digitos(cedente.CPFCNPJ, 14, "CPF/CNPJ do cedente");
            string inscricaoSacado = Calculos.Digitos(sacado != null ? sacado.CPFCNPJ : null, 14, "CPF/CNPJ do sacado");
            string instrucao1 = boleto.Instrucoes.Count > 0 ? boleto.Instrucoes[0].Codigo.ToString("00") : "00";
            string instrucao2 = boleto.Instrucoes.Count > 1 ? boleto.Instrucoes[1].Codigo.ToString("00") : "00";
            bool temDesconto = boleto.ValorDesconto > 0;

            var linha = new StringBuilder();
            linha.Append("1");
            linha.Append(TipoInscricao(cedente.CPFCNPJ));
            linha.Append(inscricaoCedente);
            linha.Append(Calculos.Digitos(cedente.Agencia, 4, "Agência"));
            linha.Append("00");
            linha.Append(Calculos.Digitos(cedente.Conta, 5, "Conta"));
            linha.Append(DigitoAgenciaConta(boleto));
            linha.Append(Texto("", 4));
            linha.Append("0000");
            linha.Append(Texto(boleto.NumeroDocumento, 25));
            linha.Append(Calculos.Digitos(boleto.NossoNumero, 8, "Nosso número"));
            linha.Append(new string('0', 13));
            linha.Append(Carteira(boleto));
            linha.Append(Texto("", 21));
            linha.Append("I");
            linha.Append("01");
            linha.Append(Texto(boleto.NumeroDocumento, 10));
            linha.Append(boleto.DataVencimento.ToString("ddMMyy", CultureInfo.InvariantCulture));
            linha.Append(Calculos.Valor(boleto.ValorBoleto, 13));
            linha.Append(Codigo.ToString("000"));
            linha.Append("00000");
            linha.Append(boleto.EspecieDocumento != null ? boleto.EspecieDocumento.Codigo : "01");
            linha.Append(boleto.Aceite == "A" || boleto.Aceite == "S" ? "A" : "N");
            linha.Append(boleto.DataDocumento.ToString("ddMMyy", CultureInfo.InvariantCulture));
            linha.Append(instrucao1);
            linha.Append(instrucao2);
            linha.Append(new string('0', 13));
            linha.Append(temDesconto ? boleto.DataVencimento.ToString("ddMMyy", CultureInfo.InvariantCulture) : "000000");
            linha.Append(temDesconto ? Calculos.Valor(boleto.ValorDesconto, 13) : new string('0', 13));
            linha.Append(new string('0', 13));
            linha.Append(new string('0', 13));
            linha.Append(TipoInscricao(sacado != null ? sacado.CPFCNPJ : null));
            linha.Append(inscricaoSacado);
            linha.Append(Texto(sacado != null ? sacado.Nome : null, 30));
            linha.Append(Texto("", 10));
            linha.Append(Texto(endereco != null ? endereco.End : null, 40));
            linha.Append(Texto(endereco != null ? endereco.Bairro : null, 12));
            linha.Append(Calculos.Digitos(endereco != null ? endereco.CEP : null, 8, "CEP"));
            linha.Append(Texto(endereco != null ? endereco.Cidade : null, 15));
            linha.Append(Texto(endereco != null ? endereco.UF : null, 2));
            linha.Append(Texto("", 30));
            linha.Append(Texto("", 4));
            linha.Append("000000");
            linha.Append("00");
            linha.Append(" ");
            linha.Append(numeroRegistro.ToString("000000"));

            if (linha.Length != 400)
            {
                throw new Exception("Linha de remessa com tamanho inválido: " + linha.Length);
            }
            return linha.ToString();
        }

        public string GerarHeaderRemessa(string numeroConvenio, Cedente cedente, TipoArquivo tipoArquivo, int numeroArquivoRemessa)
        {
            if (tipoArquivo != TipoArquivo.CNAB400)
            {
                throw new Exception("Tipo de arquivo de remessa não atendido: " + tipoArquivo);
            }
            string agencia = Calculos.Digitos(cedente.Agencia, 4, "Agência");
            string conta = Calculos.Digitos(cedente.Conta, 5, "Conta");

            var linha = new StringBuilder();
            linha.Append("0");
            linha.Append("1");
            linha.Append("REMESSA");
            linha.Append("01");
            linha.Append(Texto("COBRANCA", 15));
            linha.Append(agencia);
            linha.Append("00");
            linha.Append(conta);
            linha.Append(Calculos.Modulo10(agencia + conta));
            linha.Append(Texto("", 8));
            linha.Append(Texto(cedente.Nome, 30));
            linha.Append(Codigo.ToString("000"));
            linha.Append(Texto("BANCO ITAU SA", 15));
            linha.Append(DateTime.Now.ToString("ddMMyy", CultureInfo.InvariantCulture));
            linha.Append(Texto("", 294));
            linha.Append("000001");
            return linha.ToString();
        }

        public string GerarTrailerRemessa(int numeroRegistro, TipoArquivo tipoArquivo, Cedente cedente, decimal vltitulostotal)
        {
            if (tipoArquivo != TipoArquivo.CNAB400)
            {
                throw new Exception("Tipo de arquivo de remessa não atendido: " + tipoArquivo);
            }
            return "9" + Texto("", 393) + numeroRegistro.ToString("000000");
        }

        /// <summary>
        /// Only eight fields of the detail are read here, whereas Boleto.Net's reader fills more of
        /// DetalheRetorno from the record.
        /// </summary>
        public DetalheRetorno LerDetalheRetornoCNAB400(string registro)
        {
            if (registro == null || registro.Length < 1 || registro[0] != '1')
            {
                throw new Exception("Registro de detalhe do retorno CNAB 400 inválido.");
            }
            string linha = registro.PadRight(400);
            DateTime dataOcorrencia = DataRetorno(linha.Substring(110, 6));
            DateTime dataCredito = DataRetorno(linha.Substring(295, 6));

            return new DetalheRetorno
            {
                NumCarteira = linha.Substring(82, 3),
                NossoNumero = linha.Substring(85, 8),
                CodigoOcorrencia = NumeroRetorno(linha.Substring(108, 2)),
                ValorTitulo = ValorRetorno(linha.Substring(152, 13)),
                TarifaCobranca = ValorRetorno(linha.Substring(175, 13)),
                ValorPago = ValorRetorno(linha.Substring(253, 13)),
                DataCredito = dataCredito == DateTime.MinValue ? dataOcorrencia : dataCredito,
                NomeSacado = linha.Substring(324, 30).Trim()
            };
        }

        private static int NumeroRetorno(string campo)
        {
            int numero;
            return int.TryParse(campo.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out numero) ? numero : 0;
        }

        private static decimal ValorRetorno(string campo)
        {
            long centavos;
            return long.TryParse(campo.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out centavos) ? centavos / 100m : 0m;
        }

        private static DateTime DataRetorno(string campo)
        {
            DateTime data;
            return DateTime.TryParseExact(campo, "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out data) ? data : DateTime.MinValue;
        }

        internal void Calcular(Boleto boleto)
        {
            string carteira = Carteira(boleto);
            string nossoNumero = Calculos.Digitos(boleto.NossoNumero, 8, "Nosso número");
            string agencia = Calculos.Digitos(boleto.Cedente.Agencia, 4, "Agência");
            string conta = Calculos.Digitos(boleto.Cedente.Conta, 5, "Conta");

            string campoLivre = carteira + nossoNumero + DigitoNossoNumero(boleto) + agencia + conta + DigitoAgenciaConta(boleto) + "000";
            string semDigito = Codigo.ToString("000") + boleto.Moeda + Calculos.FatorVencimento(boleto.DataVencimento)
                + Calculos.Valor(boleto.ValorBoleto, 10) + campoLivre;
            int digito = Calculos.DigitoCodigoBarras(semDigito);

            boleto.CodigoBarra = semDigito.Substring(0, 4) + digito + semDigito.Substring(4);
            boleto.LinhaDigitavel = Calculos.LinhaDigitavel(boleto.CodigoBarra);
            boleto.NossoNumeroFormatado = carteira + "/" + nossoNumero + "-" + DigitoNossoNumero(boleto);
        }

        internal int DigitoNossoNumero(Boleto boleto)
        {
            string carteira = Carteira(boleto);
            string nossoNumero = Calculos.Digitos(boleto.NossoNumero, 8, "Nosso número");
            if (CarteirasSemAgenciaConta.Contains(int.Parse(carteira)))
            {
                return Calculos.Modulo10(carteira + nossoNumero);
            }
            return Calculos.Modulo10(Calculos.Digitos(boleto.Cedente.Agencia, 4, "Agência") + Calculos.Digitos(boleto.Cedente.Conta, 5, "Conta") + carteira + nossoNumero);
        }

        internal int DigitoAgenciaConta(Boleto boleto)
        {
            return Calculos.Modulo10(Calculos.Digitos(boleto.Cedente.Agencia, 4, "Agência") + Calculos.Digitos(boleto.Cedente.Conta, 5, "Conta"));
        }

        private static string Carteira(Boleto boleto)
        {
            string carteira = Calculos.Digitos(string.IsNullOrEmpty(boleto.Carteira) ? boleto.Cedente.Carteira : boleto.Carteira, 3, "Carteira");
            if (int.Parse(carteira) == 0)
            {
                throw new Exception("Carteira não informada.");
            }
            if (CarteirasEspeciais.Contains(int.Parse(carteira)))
            {
                throw new Exception("Carteira " + carteira + " não é atendida por este gerador de boletos.");
            }
            return carteira;
        }

        private static string TipoInscricao(string cpfCnpj)
        {
            int digitos = (cpfCnpj ?? string.Empty).Count(char.IsDigit);
            return digitos > 11 ? "02" : "01";
        }

        internal static string Texto(string valor, int tamanho)
        {
            string normalizado = (valor ?? string.Empty).Normalize(NormalizationForm.FormD);
            var texto = new StringBuilder();
            foreach (char c in normalizado)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }
                texto.Append(c < 32 || c > 126 ? ' ' : char.ToUpperInvariant(c));
            }
            string resultado = texto.ToString();
            return resultado.Length > tamanho ? resultado.Substring(0, tamanho) : resultado.PadRight(tamanho, ' ');
        }
    }
}
