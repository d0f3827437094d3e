// Stand-in for the Boleto.Net library (namespace BoletoNet): the printable slip (HTML, with the barcode drawn as Interleaved 2 of 5 bars).
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace BoletoNet
{
    public class BoletoBancario
    {
        private static readonly string[] Padroes = { "00110", "10001", "01001", "11000", "00101", "10100", "01100", "00011", "10010", "01010" };

        private short _codigoBanco;
        private Boleto _boleto;
        private string _barras;

        /// <summary>
        /// A code other than 341 throws through the Banco constructor, whereas Boleto.Net's
        /// BoletoBancario accepts other banks.
        /// </summary>
        public short CodigoBanco
        {
            get { return _codigoBanco; }
            set
            {
                _codigoBanco = value;
                Banco = new Banco(value);
                if (_boleto != null)
                {
                    _boleto.Banco = Banco;
                }
            }
        }

        public Banco Banco { get; private set; }

        public Boleto Boleto
        {
            get { return _boleto; }
            set
            {
                _boleto = value;
                if (_boleto != null && Banco != null)
                {
                    _boleto.Banco = Banco;
                }
            }
        }

        public void GeraImagemCodigoBarras(Boleto boleto)
        {
            if (boleto.Banco == null)
            {
                boleto.Banco = Banco;
            }
            boleto.Valida();
            _barras = Barras(boleto.CodigoBarra);
        }

        /// <summary>
        /// urlImagens is ignored and the bars are drawn as inline spans, whereas Boleto.Net uses
        /// that URL to point its page at image files.
        /// </summary>
        public string MontaHtml(string urlImagens, string identificador, bool reciboSacado)
        {
            if (_boleto == null)
            {
                throw new Exception("Boleto não informado.");
            }
            _boleto.Valida();
            if (_barras == null)
            {
                _barras = Barras(_boleto.CodigoBarra);
            }

            var b = _boleto;
            var cedente = b.Cedente;
            var sacado = b.Sacado;
            var endereco = sacado != null ? sacado.Endereco : null;
            string bancoDv = Banco.Codigo.ToString("000") + "-" + Banco.Digito;
            string agenciaConta = cedente.Agencia + "/" + cedente.Conta + "-" + cedente.DigitoConta;
            string instrucoes = string.Join("<br/>", b.Instrucoes.Where(i => !string.IsNullOrWhiteSpace(i.Descricao)).Select(i => H(i.Descricao)));
            string enderecoSacado = endereco == null ? string.Empty
                : H(endereco.End) + "<br/>" + H(endereco.Bairro) + " - " + H(endereco.CEP) + " - " + H(endereco.Cidade) + "/" + H(endereco.UF);

            var html = new StringBuilder();
            html.Append("<div class=\"boleto\" id=\"boleto-").Append(H(identificador)).Append("\" style=\"font-family:Arial,sans-serif;font-size:11px;width:680px\">");
            if (reciboSacado)
            {
                html.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=\"width:100%;border-collapse:collapse\">");
                html.Append("<tr><td colspan=\"2\"><b>Banco Itaú S.A. | ").Append(bancoDv).Append("</b> &nbsp; Recibo do Sacado</td></tr>");
                html.Append(Linha("Cedente", H(cedente.Nome), "Agência/Código do Cedente", H(agenciaConta)));
                html.Append(Linha("Sacado", H(sacado != null ? sacado.Nome : string.Empty), "Nosso Número", H(b.NossoNumeroFormatado)));
                html.Append(Linha("Número do Documento", H(b.NumeroDocumento), "Vencimento", b.DataVencimento.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)));
                html.Append(Linha("Valor do Documento", Moeda(b.ValorBoleto), "Valor Cobrado", Moeda(b.ValorCobrado)));
                html.Append("</table><hr style=\"border-top:1px dashed #000\"/>");
            }
            html.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=\"width:100%;border-collapse:collapse\">");
            html.Append("<tr><td colspan=\"2\"><b>Banco Itaú S.A. | ").Append(bancoDv).Append(" | <span class=\"linha-digitavel\">")
                .Append(b.LinhaDigitavel).Append("</span></b></td></tr>");
            html.Append(Linha("Local de Pagamento", "Até o vencimento, pagável em qualquer banco", "Vencimento", b.DataVencimento.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)));
            html.Append(Linha("Cedente", H(cedente.Nome) + " - " + H(cedente.CPFCNPJ), "Agência/Código do Cedente", H(agenciaConta)));
            html.Append(Linha("Data do Documento", b.DataDocumento.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + " &nbsp; Nº do Documento: " + H(b.NumeroDocumento)
                + " &nbsp; Espécie Doc.: " + H(b.EspecieDocumento != null ? b.EspecieDocumento.Sigla : string.Empty) + " &nbsp; Aceite: " + H(b.Aceite)
                + " &nbsp; Data Processamento: " + b.DataProcessamento.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), "Nosso Número", H(b.NossoNumeroFormatado)));
            html.Append(Linha("Carteira", H(b.Carteira) + " &nbsp; Espécie: R$", "(=) Valor do Documento", Moeda(b.ValorBoleto)));
            html.Append(Linha("Instruções (texto de responsabilidade do cedente)", instrucoes, "(-) Desconto / Abatimento", Moeda(b.ValorDesconto)));
            html.Append(Linha("", "", "(=) Valor Cobrado", Moeda(b.ValorCobrado)));
            html.Append(Linha("Sacado", H(sacado != null ? sacado.Nome : string.Empty) + " - " + H(sacado != null ? sacado.CPFCNPJ : string.Empty) + "<br/>" + enderecoSacado, "", ""));
            html.Append("</table>");
            html.Append("<div class=\"codigo-barras\" title=\"").Append(b.CodigoBarra).Append("\" style=\"margin-top:8px;height:50px;white-space:nowrap\">").Append(_barras).Append("</div>");
            html.Append("</div>");
            return html.ToString();
        }

        private static string Linha(string rotulo1, string valor1, string rotulo2, string valor2)
        {
            return "<tr><td style=\"width:70%\"><small>" + rotulo1 + "</small><br/>" + valor1 + "</td><td><small>" + rotulo2 + "</small><br/>" + valor2 + "</td></tr>";
        }

        private static string H(string texto)
        {
            return WebUtility.HtmlEncode(texto ?? string.Empty);
        }

        private static string Moeda(decimal valor)
        {
            return valor.ToString("N2", new CultureInfo("pt-BR"));
        }

        private static string Barras(string codigo)
        {
            var modulos = new StringBuilder("0000");
            for (int i = 0; i < codigo.Length; i += 2)
            {
                string barras = Padroes[codigo[i] - '0'];
                string espacos = Padroes[codigo[i + 1] - '0'];
                for (int j = 0; j < 5; j++)
                {
                    modulos.Append(barras[j]).Append(espacos[j]);
                }
            }
            modulos.Append("100");

            var html = new StringBuilder();
            for (int i = 0; i < modulos.Length; i++)
            {
                string cor = i % 2 == 0 ? "#000" : "#fff";
                int largura = modulos[i] == '1' ? 3 : 1;
                html.Append("<span style=\"display:inline-block;height:50px;width:").Append(largura).Append("px;background:").Append(cor).Append("\"></span>");
            }
            return html.ToString();
        }
    }
}
