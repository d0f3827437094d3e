/*
 * Sends credit-card charges to a card processor over HTTP as XML wrapped in a SOAP envelope, and
 * reads the XML reply. Both charge methods copy card and billing data into a request object and
 * turn it into a string through ConvertToXmlString. They then rewrite the declared encoding and
 * namespace by plain text replacement and hand the result to Post, which returns the raw reply
 * body. FazerPagamento maps that reply onto a Resposta, while GetAuthorized only parses it.
 * Validate is a separate pre-check over string inputs and shares only the brand list with the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Data.Entities.Financeiro;

namespace Business.Utils
{
    public class URede
    {
        /// <summary>
        /// Lowercase brand names accepted by Validate; the brand argument is lowercased before
        /// lookup, so "VISA" matches.
        /// </summary>
        private readonly List<string> _cartoesValidos = new List<string>() { "visa", "mastercard", "diners", "discover", "elo", "amex" };

        /// <summary>
        /// Fixed endpoint used only by GetAuthorized; FazerPagamento posts to the beneficiary's own
        /// processing URL instead.
        /// </summary>
        private const string TEST_URL = "https://scommerce.userede.com.br/Beta/wsTransaction"; 

        public void GetAuthorized(Data.Entities.Financeiro.Cobranca cobranca, int codSeguranca, Data.Entities.Global.BeneficiarioCartao beneficiarioCartao,
                                 Data.Entities.Financeiro.CedenteCartao cedenteCartao)
        {
            var ano = cedenteCartao.DataVencimentoCartao.Year.ToString();
            var mes = cedenteCartao.DataVencimentoCartao.Month.ToString("00");
            var bandeira = cedenteCartao.Bandeira.ToString().ToLower();
            var cartao = cedenteCartao.NumeroCartao;
            var indCodSeguranca = cedenteCartao.IndicadorCodigoSeguranca;
            var pedido = cobranca.Id;
            var valor = cobranca.ValorLiquido;

            // Numeric fields are padded: a month of 3 becomes "03" and a security code of 7
            // becomes "007". The total uses invariant culture, so 10.5 is sent as "10.5" whatever
            // the server locale.
            GetAuthorized transacao = new GetAuthorized()
            {
                Total = valor.ToString(CultureInfo.InvariantCulture),
                Transacao = Convert.ToInt32(TipoTransacao.AVista).ToString("00"),
                Parcelas = cedenteCartao.Parcela.ToString(),
                Filiacao = beneficiarioCartao.NumeroAfiliacao.ToString(),
                NumPedido = pedido.ToString(),
                NRCartao = cartao,
                CVC2 = codSeguranca.ToString("000"),
                Ano = ano,
                Mes = mes,
                Portador = cedenteCartao.NomePortador
            };

            var xml = ConvertToXmlString(transacao);

            xml = xml.Replace("utf-16", "ISO-8859-1");
            // Swaps the serializer's xsi/xsd declaration pair, wherever it appears in exactly this
            // text, for a default namespace so the elements fall in the service's namespace.
            xml = xml.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "xmlns=\"http://scommerce.redecard.com.br\"");

            var response = Post(TEST_URL, xml);

            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            // With no resolver, loading the reply will not fetch external DTDs or entities it
            // references.
            xmlDocument.XmlResolver = null;

            using (var reader = new StringReader(response))
            {
                // Load throws XmlException if the reply is not well-formed XML.
                xmlDocument.Load(reader);
            }
        }


        /// <summary>
        /// Charges the card and reports the outcome. PagamentoFeito is set only when the service
        /// reports transaction status "6", and the error code and message are filled when the reply
        /// holds an erro element.
        /// </summary>
        public Resposta FazerPagamento(Data.Entities.Financeiro.Cobranca cobranca, int codSeguranca, Data.Entities.Global.BeneficiarioCartao beneficiarioCartao,
                                       Data.Entities.Financeiro.CedenteCartao cedenteCartao)
        {
            Resposta resposta = new Resposta();

            var ano = cedenteCartao.DataVencimentoCartao.Year.ToString();
            var mes = cedenteCartao.DataVencimentoCartao.Month.ToString("mm");
            var bandeira = cedenteCartao.Bandeira.ToString().ToLower();
            var cartao = cedenteCartao.NumeroCartao;
            var indCodSeguranca = (int)cedenteCartao.IndicadorCodigoSeguranca;
            var pedido = cobranca.Id;
            var valor = cobranca.ValorLiquido;
            // Expiry as year then month, e.g. March 2027 gives "202703".
            var validade = cedenteCartao.DataVencimentoCartao.ToString("yyyyMM");

            // The amount is sent in hundredths as an integer: 12.34 becomes "1234".
            // Convert.ToInt32 rounds half to even, so 12.345 becomes 1234.
            var transacao = new RequisicaoTransacao
            {
                Autorizar = "3",
                Capturar = "true",
                UrlRetorno = "",
                DadosPortador = new DadosPortador
                {
                    Indicador = indCodSeguranca.ToString(),
                    Numero = cartao,
                    Validade = validade,
                    CodigoSeguranca = codSeguranca.ToString(),
                    Nome = cedenteCartao.NomePortador,

                },
                FormaPagamento = new FormaPagamento
                {
                    Bandeira = bandeira,
                    Parcelas = cedenteCartao.Parcela.ToString(),
                    Produto = "1"
                },
                DadosPedido = new DadosPedido
                {
                    Data = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                    Numero = pedido.ToString(CultureInfo.InvariantCulture),
                    Valor = Convert.ToInt32((valor * 100)).ToString(CultureInfo.InvariantCulture),
                    Moeda = "986",
                    Linguagem = "PT",
                },
                DadosEc = new DadosEc
                {
                    Numero = beneficiarioCartao.NumeroAfiliacao.ToString(),
                    Chave = beneficiarioCartao.ChaveAcesso
                }

            };

            var xml = ConvertToXmlString(transacao);

            xml = xml.Replace("utf-16", "ISO-8859-1");
            xml = xml.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "xmlns=\"http://ecommerce.redecard.com.br\"");

            var url = beneficiarioCartao.UrlProcessamento;
            // The XML goes out as a mensagem form field, though Post labels the body text/xml.
            var parameters = "mensagem=" + xml;
            var responseXml = Post(url, parameters);

            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            xmlDocument.XmlResolver = null;

            using (var reader = new StringReader(responseXml))
            {
                xmlDocument.Load(reader);
                // The XmlNodeList indexer yields null when no erro element exists, which selects
                // the success branch.
                var erro = xmlDocument.GetElementsByTagName("erro")[0];

                if (erro != null)
                {
                    resposta.Descricao = erro["mensagem"].InnerText;
                    // Convert.ToInt32 throws FormatException if the code text is not an integer.
                    resposta.Codigo = Convert.ToInt32(erro["codigo"].InnerText);
                }
                else
                {
                    var transacoes = xmlDocument.GetElementsByTagName("transacao");
                    // Only the first transacao element is read.
                    resposta.Tid = transacoes[0]["tid"].InnerText;
                    resposta.UrlRetorno = beneficiarioCartao.UrlProcessamento;
                    // Any status other than "6" leaves PagamentoFeito at its default and sets no
                    // description.
                    switch (transacoes[0]["status"].InnerText)
                    {
                        case "6":
                            resposta.PagamentoFeito = true;
                            resposta.Descricao = "Compra efetuada com sucesso.";
                            break;

                    }
                }
            }

            return resposta;
        }

        /// <summary>
        /// Serializes by the runtime type of the argument, strips the UTF-16 declaration that a
        /// StringWriter produces, and embeds the rest in a SOAP Body under a utf-8 declaration.
        /// </summary>
        string ConvertToXmlString<T>(T transacao)
        {
            System.Xml.Serialization.XmlSerializer xsSubmit = new System.Xml.Serialization.XmlSerializer(transacao.GetType());

            var sw = new StringWriter();

            xsSubmit.Serialize(sw, transacao);

            var soapEnvelopeXml = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>{sw.ToString().Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "")}</soap:Body></soap:Envelope>";

            return soapEnvelopeXml;
        }

        /// <summary>
        /// Returns true only if every check passes, stopping at the first failure. The date is
        /// parsed as "01/month/year" in the current culture, so "05" and "2026" mean 1 May in a
        /// day-first culture but 5 January in a month-first one.
        /// </summary>
        public bool Validate(string validarAno, string validarMes, string bandeira, string cartao, string valor)
        {
            var validado = DateTime.TryParse($"01/{validarMes}/{validarAno}", out DateTime validade) && validade != DateTime.MinValue;

            // The card number must be all digits, fit in a long (up to 19 digits) and be above
            // zero.
            if (validado) validado = long.TryParse(cartao, out long cartaoValor) && cartaoValor > 0;

            if (validado) validado = !string.IsNullOrEmpty(bandeira) && _cartoesValidos.Contains(bandeira.ToLower());

            // The amount is parsed under the current culture and must be positive.
            if (validado) validado = decimal.TryParse(valor, out decimal valorConvertido) && valorConvertido > 0;

            return validado;
        }

        /// <summary>
        /// Posts the string as UTF-8 bytes and returns the whole reply body. A non-success HTTP
        /// status surfaces as a WebException from GetResponse.
        /// </summary>
        public string Post(string url, string parameters)
        {
            var curReq = WebRequest.Create(url);
            curReq.ContentType = "text/xml; charset=utf-8";
            curReq.Method = "POST";
            var stuff = Encoding.UTF8.GetBytes(parameters);
            // ContentLength counts bytes, so it is taken from the encoded array rather than the
            // string length.
            curReq.ContentLength = stuff.Length;
            using (var stream = curReq.GetRequestStream())
            {
                stream.Write(stuff, 0, stuff.Length);
            }
            using (var curResp = curReq.GetResponse())
            using (var responseStream = curResp.GetResponseStream())
            {
                // Reads in 256-byte chunks until Read returns 0, decoding each chunk with the
                // process default encoding.
                var resp = new byte[256];
                var read = responseStream.Read(resp, 0, 256);
                var stringBuilder = new StringBuilder("");

                while (read != 0)
                {
                    stringBuilder.Append(Encoding.Default.GetString(resp, 0, read));
                    read = responseStream.Read(resp, 0, 256);
                }
                return stringBuilder.ToString();
            }
        }
    }
}
