/*
 * Charges a card through PagSeguro and checks card data locally. Pagar opens a session with
 * sandbox or production credentials, builds a credit card request with CreateCheckout and sends
 * it. It writes the returned link, reference and transaction code onto the charge and returns the
 * link, and the caller then saves the charge. On a PagSeguro service error each error is added to
 * UError and the result of UMessage.SendErrors is returned. Validate makes no service call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using Uol.PagSeguro.Domain;
using Uol.PagSeguro.Resources;
using Uol.PagSeguro.Service;
using Uol.PagSeguro.Exception;
using Uol.PagSeguro.Constants;
using Uol.PagSeguro.Domain.Direct;
using Business.Utils;

namespace Business.Financeiro.ServicosCartao
{
    public class PagSeguro : IPagSeguroCartao
    {
        /// <summary>
        /// Accepted brand names in lowercase; Validate lowercases the brand before looking it up.
        /// </summary>
        private readonly List<string> _cartoesValidos = new List<string>() { "visa", "mastercard", "diners", "discover", "elo", "amex" };

        public string Pagar(Cobranca cobranca, string codSeguranca, bool isSandbox, string hash, BeneficiarioCartao beneficiarioCartao, CedenteCartao cedenteCartao, decimal valorAReceber)
        {
            try
            {
                AccountCredentials credentials = PagSeguroConfiguration.Credentials(isSandbox);

                SessionService.CreateSession(credentials);

                var payment = CreateCheckout(cobranca, cedenteCartao, beneficiarioCartao, hash);

                Transaction transaction = TransactionService.CreateCheckout(credentials, payment);

                cobranca.LinkPagamentoPagSeguro = transaction.PaymentLink;
                cobranca.ReferencePagSeguro = transaction.Reference;
                cobranca.TransactionCode = transaction.Code;

                return transaction.PaymentLink;
            }
            catch (PagSeguroServiceException ex)
            {
                Console.WriteLine(ex.StatusCode);
                if (ex.StatusCode == HttpStatusCode.Unauthorized)
                    UError.AddMessage("Não autorizado: Verifique se as credenciais usadas na chamada para o webservice estão corretas.");

                foreach (ServiceError error in ex.Errors)
                {
                    UError.AddMessage(error.Message);
                }

                return UMessage.SendErrors();

            }
        }

        /// <summary>
        /// Builds the credit card request with one item for the net value, the reference "REF" plus
        /// the charge id, and the payer's address for both free shipping and billing. It also sets
        /// the holder from the card owner's data, the payer as sender with the caller's hash, and
        /// the card token.
        /// </summary>
        internal CreditCardCheckout CreateCheckout(Cobranca cobranca, CedenteCartao cedenteCartao, BeneficiarioCartao beneficiarioCartao, string hash)
        {
            CreditCardCheckout paymentRequest = new CreditCardCheckout();
            paymentRequest.PaymentMode = "default";
            paymentRequest.ReceiverEmail = beneficiarioCartao.EmailPagSeguro;
            paymentRequest.Currency = "BRL";
            paymentRequest.Items.Add(new Item(cobranca.Id.ToString(), cobranca.DescricaoCobranca, 1, cobranca.ValorLiquido));
            paymentRequest.Reference = "REF" + cobranca.Id.ToString();

            UsuarioCobranca usuarioCobranca = cobranca.UsuarioCobranca;
            EnderecoCobranca enderecoCobranca = usuarioCobranca.EnderecoCobranca;

            // Country falls back to "Brasil" and area code to "11" when empty; both values feed
            // the addresses and phones below.
            var pais = string.IsNullOrEmpty(enderecoCobranca.Pais) ? "Brasil" : enderecoCobranca.Pais;
            var dddTel = string.IsNullOrEmpty(usuarioCobranca.TelefoneDDD) ? "11" : usuarioCobranca.TelefoneDDD;

            paymentRequest.Shipping = new Shipping();
            paymentRequest.Shipping.ShippingType = 2;
            paymentRequest.Shipping.Cost = 0.00M;
            paymentRequest.Shipping.Address = new Address(
                pais,
                enderecoCobranca.Estado,
                enderecoCobranca.Cidade,
                enderecoCobranca.Bairro,
                enderecoCobranca.Cep,
                enderecoCobranca.Logradouro,
                enderecoCobranca.Numero.ToString(),
                enderecoCobranca.Complemento);

            paymentRequest.Billing = new Billing();
            paymentRequest.Billing.Address = new Address(
                pais,
                enderecoCobranca.Estado,
                enderecoCobranca.Cidade,
                enderecoCobranca.Bairro,
                enderecoCobranca.Cep,
                enderecoCobranca.Logradouro,
                enderecoCobranca.Numero.ToString(),
                enderecoCobranca.Complemento);

            // The holder's birth date goes through ToShortDateString, so its format follows the
            // current culture.
            paymentRequest.Holder = new Holder(cedenteCartao.NomePortador, new Phone(dddTel, usuarioCobranca.TelefoneNumero), new HolderDocument(Documents.GetDocumentByType("CPF"), cedenteCartao.CpfPortador), cedenteCartao.DataNascimentoPortador.ToShortDateString());

            string emailCobranca = beneficiarioCartao.IsSandbox ? "comprador-teste@sandbox.pagseguro.com.br" : usuarioCobranca.Email;

            paymentRequest.Sender = new Sender(usuarioCobranca.Nome, emailCobranca, new Phone(dddTel, usuarioCobranca.TelefoneNumero));
            paymentRequest.Sender.Hash = hash;
            // The sender document is always sent as a CPF here.
            SenderDocument senderDocument = new SenderDocument(Documents.GetDocumentByType("CPF"), usuarioCobranca.LoginUsuario);
            paymentRequest.Sender.Documents.Add(senderDocument);

            paymentRequest.Token = cedenteCartao.TokenCartao;
            // Per-installment value is the net value divided by Parcela, e.g. 100 over 3 gives
            // about 33.33; a Parcela of zero throws DivideByZeroException.
            decimal paymentValue = cobranca.ValorLiquido / cedenteCartao.Parcela;
            paymentRequest.Installment = new Installment(cedenteCartao.Parcela, paymentValue,Convert.ToByte(2));

            return paymentRequest;
        }

        /// <summary>
        /// Returns true only when every check passes, each running only if the previous one passed:
        /// a parseable expiry date, a positive card number, a listed brand and a positive amount.
        /// </summary>
        public bool Validate(string validarAno, string validarMes, string bandeira, string cartao, string valor)
        {
            DateTime data;
            long numeroCartao;
            decimal valorCobranca;

            // The text "01/month/year" is parsed with the current culture's date order, so the
            // month is read correctly only where the day comes first.
            bool dataCartao = DateTime.TryParse(string.Format("01/{0}/{1}", validarMes, validarAno), out data) && data != DateTime.MinValue;
            // Card numbers with spaces or dashes, or beyond the range of long, fail to parse.
            if (dataCartao) dataCartao = Int64.TryParse(cartao, out numeroCartao) && numeroCartao > 0;
            if (dataCartao) dataCartao = !string.IsNullOrEmpty(bandeira) && _cartoesValidos.Contains(bandeira.ToLower());
            // The amount text is parsed with the current culture, so it must use that culture's
            // decimal separator.
            if (dataCartao) dataCartao = decimal.TryParse(valor, out valorCobranca) && valorCobranca > 0;

            return dataCartao;
        }
    }
}
