/*
 * Charges a card through a payment gateway and checks card input. FazerPagamento fills a
 * RequisicaoTransacao from the charge, card and merchant data, serializes it with
 * ConvertReqTransacaoToXmlString, edits the XML header and root attributes as text, sends it with
 * Post as a form field, and reads the reply XML into a Resposta. Validate is a separate check of
 * expiry, card number, brand and amount strings that the payment path does not call.
 */
using Data.Entities.Financeiro;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Business.Utils
{
    public class UCielo
    {
        /// <summary>
        /// Brand names are lowercase because Validate lowercases its input before the lookup.
        /// </summary>
        private readonly List<string> _cartoesValidos = new List<string> { "visa", "mastercard", "diners", "discover", "elo", "amex" };
        /// <summary>
        /// Returns a Resposta in every reply case; PagamentoFeito is set to true only when the
        /// reply's transaction status is "6".
        /// </summary>
        public Resposta FazerPagamento(Cobranca cobranca, string codSeguranca, Data.Entities.Global.BeneficiarioCartao beneficiarioCartao, CedenteCartao cedenteCartao)
        {
            Resposta resposta = new Resposta();

            // The brand is sent as the enum member name in lowercase, matching the forms kept in
            // _cartoesValidos.
            var bandeira = cedenteCartao.Bandeira.ToString().ToLower();
            var cartao = cedenteCartao.NumeroCartao;
            // The indicator is sent as the enum's numeric value, not its name.
            string indCodSeg = ((int)cedenteCartao.IndicadorCodigoSeguranca).ToString();
            var pedido = cobranca.Id;
            // The amount is later sent in cents as an integer: 12.34 becomes "1234";
            // Convert.ToInt32 rounds any fraction of a cent.
            var valorTotal = cobranca.ValorLiquido;
            // Expiry goes out as year then month, six digits.
            var dataValid = cedenteCartao.DataVencimentoCartao.ToString("yyyyMM");

            //##########Preenchendo envio da requisicao de acordo com o layout disponibilizado pela cielo
            var transacao = new RequisicaoTransacao
            {
                Autorizar = "3",
                Capturar = "true",
                UrlRetorno = "",
                DadosPortador = new DadosPortador
                {
                    Indicador = indCodSeg,
                    Numero = cartao,
                    Validade = dataValid,
                    CodigoSeguranca = codSeguranca.ToString(),
                    Nome = cedenteCartao.NomePortador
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
                    Valor = Convert.ToInt32(valorTotal * 100).ToString(CultureInfo.InvariantCulture),
                    Moeda = "986",
                    Linguagem = "PT"
                },
                DadosEc = new DadosEc
                {
                    Numero = beneficiarioCartao.NumeroAfiliacao.ToString(),
                    Chave = beneficiarioCartao.ChaveAcesso
                }
            };

            //############Convertendo em string o objeto transacao
            string mensagem =
                ConvertReqTransacaoToXmlString(transacao);
            //########## Trocando UTF-16 do XML por ISO-8859-1
            mensagem = mensagem.Replace("utf-16", "ISO-8859-1");
            //########## Trocando o xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" e xmlns:xsd="http://www.w3.org/2001/XMLSchema" pela versao e id da requisicao
            mensagem = mensagem.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "versao=\"1.2.0\" id=\"" + pedido + "-" + DateTime.Now.ToString().Replace('/', '-').Replace(':', '-').Replace(' ', '_') + "\" ");

            //##############Recebe uma string com a resposta independente se o pagamento foi confirmado ou não
            string respostaPagamentoCielo = this.Post(beneficiarioCartao.UrlProcessamento, "mensagem=" + mensagem);

            //############Resposta da cielo 
            XmlDocument retornoRequisicao = new XmlDocument();
            // With no resolver, loading the reply cannot fetch external DTDs or entities.
            retornoRequisicao.XmlResolver = null;
            using (TextReader tr = new StringReader(respostaPagamentoCielo))
            {
                retornoRequisicao.Load(tr);

                // An "erro" element anywhere in the reply ends the call early with its code and
                // message, leaving Tid and PagamentoFeito unset.
                XmlNode no = retornoRequisicao.GetElementsByTagName("erro")[0];
                if (no != null)
                {
                    resposta.Descricao = no["mensagem"].InnerText;
                    // A non-numeric code makes Convert.ToInt32 throw a FormatException out of this
                    // method.
                    resposta.Codigo = Convert.ToInt32(no["codigo"].InnerText);
                    return resposta;
                }
                XmlNodeList nodeList = retornoRequisicao.GetElementsByTagName("transacao");
                // Only the first "transacao" element is read.
                resposta.Tid = nodeList[0]["tid"].InnerText;
                resposta.UrlRetorno = beneficiarioCartao.UrlProcessamento;

                // Any other status still returns the Tid and UrlRetorno, but this method sets no
                // description for it.
                if (nodeList[0]["status"].InnerText == "6")
                {
                    resposta.PagamentoFeito = true;
                    resposta.Descricao = "Compra efetuada com sucesso.";
                }
            }
            return resposta;
        }

        /// <summary>
        /// StringWriter reports UTF-16, so the serializer's declaration says utf-16; FazerPagamento
        /// rewrites that text afterwards.
        /// </summary>
        public string ConvertReqTransacaoToXmlString(RequisicaoTransacao transacao)
        {
            var aserializer = new XmlSerializer(transacao.GetType());
            var sw = new StringWriter();
            aserializer.Serialize(sw, transacao);
            return sw.ToString();
        }

        /// <summary>
        /// Each check runs only if the previous one passed, so the first failure decides the
        /// result.
        /// </summary>
        public bool Validate(string validarAno, string validarMes, string bandeira, string cartao, string valor)
        {
            DateTime dateVal;
            long cartaoVal;
            decimal valVal;

            // Builds "01/month/year" and parses it with the current culture, so the day and month
            // order follows the thread's settings.
            bool res = DateTime.TryParse(string.Format("01/{0}/{1}", validarMes, validarAno), out dateVal) && dateVal != DateTime.MinValue;

            if (res)
            {
                // The number must parse as a positive long, so spaces or dashes in it make it
                // invalid.
                res = long.TryParse(cartao, out cartaoVal) && cartaoVal > 0;
            }

            if (res)
            {
                res = !string.IsNullOrEmpty(bandeira) && _cartoesValidos.Contains(bandeira.ToLower());
            }
            if (res)
            {
                res = (decimal.TryParse(valor, out valVal) && valVal > 0);
            }

            return res;
        }

        /// <summary>
        /// Sends parameters as an urlencoded POST body and returns the whole response body as text.
        /// </summary>
        public string Post(string url, string parameters)
        {

            var requisicao = WebRequest.Create(url);

            requisicao.ContentType = "application/x-www-form-urlencoded";
            requisicao.Method = "POST";
            // ContentLength must be set from the byte count before the request stream is opened.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(parameters);
            requisicao.ContentLength = bytes.Length;
            Stream os = requisicao.GetRequestStream();
            os.Write(bytes, 0, bytes.Length);
            os.Close();

            // The response is read in 256-byte chunks until Read returns 0, and each chunk is
            // decoded with Encoding.Default.
            var buffer = new Byte[256];
            using (WebResponse resposta = requisicao.GetResponse())
            using (Stream stream = resposta.GetResponseStream())
            {
                int rlength = stream.Read(buffer, 0, 256);
                StringBuilder result = new StringBuilder("");
                while (rlength != 0)
                {
                    result.Append(Encoding.Default.GetString(buffer, 0, rlength));
                    rlength = stream.Read(buffer, 0, 256);
                }
                return result.ToString();
            }
        }
    }
}
