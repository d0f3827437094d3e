/*
 * Handles card payment through a gateway over HTTP. Pagar builds a transaction request from the
 * charge, card holder data and merchant credentials, serializes it to XML with UCielo, posts it
 * and reads the reply. A successful call returns the transaction id; every failure adds a UError
 * message and returns an empty string. Validate passes straight to UCielo.
 */
using Data.Entities.Financeiro;
using Data.Entities.Global;
using System;
using System.Globalization;
using System.Xml;

namespace Business.Utils
{
    public class Cielo : IBancoCartao
    {
        private readonly UCielo _cielo = new UCielo();

        public string Pagar(Cobranca cobranca, string codSeguranca, BeneficiarioCartao beneficiarioCartao, CedenteCartao cedenteCartao, decimal valorAReceber)
        {
            try
            {
                // The amount goes in hundredths, so 12.34 becomes "1234". The card validity is
                // written year then month, and the order date is local time without an offset.
                var transacao = new RequisicaoTransacao
                {
                    Autorizar = "3",
                    Capturar = "true",
                    UrlRetorno = "",
                    DadosPortador = new DadosPortador
                    {
                        Indicador = cedenteCartao.IndicadorCodigoSeguranca.ToString(),
                        Numero = cedenteCartao.NumeroCartao,
                        Validade = cedenteCartao.DataVencimentoCartao.ToString("yyyyMM"),
                        CodigoSeguranca = codSeguranca,
                        Nome = cedenteCartao.NomePortador
                    },
                    FormaPagamento = new FormaPagamento
                    {
                        Bandeira = cedenteCartao.Bandeira.ToString().ToLower(),
                        Parcelas = cedenteCartao.Parcela.ToString(),
                        Produto = "1"
                    },
                    DadosPedido = new DadosPedido
                    {
                        Data = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                        Numero = cobranca.Id.ToString(CultureInfo.InvariantCulture),
                        Valor = Convert.ToInt32(valorAReceber * 100).ToString(CultureInfo.InvariantCulture),
                        Moeda = "986",
                        Linguagem = "PT"
                    },
                    DadosEc = new DadosEc
                    {
                        Numero = beneficiarioCartao.NumeroAfiliacao.ToString(),
                        Chave = beneficiarioCartao.ChaveAcesso
                    }
                };

                // The serializer's output is rewritten by plain text replacement. The encoding
                // name is swapped, and the two namespace declarations become a versao attribute
                // plus an id made of the charge Id, a hyphen and the current time. This only takes
                // effect when the serializer emits exactly these strings.
                var mensagem = _cielo.ConvertReqTransacaoToXmlString(transacao)
                    .Replace("utf-16", "ISO-8859-1")
                    .Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"",
                             "versao=\"1.2.0\" id=\"" + cobranca.Id + "-" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "\" ");

                var resposta = _cielo.Post(beneficiarioCartao.UrlProcessamento, "mensagem=" + mensagem);

                var documento = new XmlDocument();
                // No external resources are resolved while the reply is parsed.
                documento.XmlResolver = null;
                documento.LoadXml(resposta);

                // The XmlNodeList indexer gives null past the end, so a reply without an erro
                // element skips this branch. The message text falls back to the error code, then
                // to just "erro".
                var erro = documento.GetElementsByTagName("erro")[0];
                if (erro != null)
                {
                    UError.AddMessage("Pagamento não autorizado: " + (erro["mensagem"] != null ? erro["mensagem"].InnerText : "erro " + (erro["codigo"] != null ? erro["codigo"].InnerText : "")));
                    return string.Empty;
                }

                var retorno = documento.GetElementsByTagName("transacao")[0];
                // Only a transacao whose status text is "6" and that carries a tid counts as paid.
                // Any other reply is reported as not authorized.
                if (retorno != null && retorno["status"] != null && retorno["status"].InnerText == "6" && retorno["tid"] != null)
                {
                    return retorno["tid"].InnerText;
                }

                UError.AddMessage("Pagamento não autorizado pela operadora do cartão.");
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Failures while building, posting or parsing become a message instead of
                // propagating.
                UError.AddMessage("Não foi possível processar o pagamento com cartão: " + ex.Message);
                return string.Empty;
            }
        }

        public bool Validate(string validarAno, string validarMes, string bandeira, string cartao, string valor)
        {
            return _cielo.Validate(validarAno, validarMes, bandeira, cartao, valor);
        }
    }
}
