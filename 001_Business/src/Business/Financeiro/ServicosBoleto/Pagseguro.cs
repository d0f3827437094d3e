/*
 * Creates PagSeguro boleto checkouts for a charge. GerarBoleto opens a session with sandbox or
 * production credentials, builds the request through CreateCheckout, and sends it. It then writes
 * the returned link, reference and transaction code onto the charge, which the caller has to save.
 * A charge that already has both values and is not open reuses its stored link with no service
 * call, and service errors turn into UError messages and a null result.
 */
using System;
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

namespace Business.Financeiro.ServicosBoleto
{
    public class Pagseguro : IPagSeguroService
    {
        public IPagSeguroBoleto GerarBoleto(Cobranca cobranca, Boleto pagamento, bool isSandbox, string hash)
        {
            try
            {
                // A new checkout is made when either stored value is empty or the status is
                // Aberta, so an open charge gets a fresh link on every call.
                if (string.IsNullOrEmpty(cobranca.ReferencePagSeguro) || string.IsNullOrEmpty(cobranca.LinkPagamentoPagSeguro) || cobranca.StatusCobranca == StatusCobranca.Aberta)
                {
                    AccountCredentials credentials = PagSeguroConfiguration.Credentials(isSandbox);

                    SessionService.CreateSession(credentials);

                    var boleto = CreateCheckout(cobranca, pagamento.BeneficiarioBoleto, hash);

                    Transaction transaction = TransactionService.CreateCheckout(credentials, boleto);

                    cobranca.LinkPagamentoPagSeguro = transaction.PaymentLink;
                    cobranca.ReferencePagSeguro = transaction.Reference;
                    cobranca.TransactionCode = transaction.Code;


                    return new BoletoPagseguro(transaction.PaymentLink);
                }
                else return new BoletoPagseguro(cobranca.LinkPagamentoPagSeguro);
            }
            catch (PagSeguroServiceException ex)
            {
                Console.WriteLine(ex.StatusCode);
                // An unauthorised status adds a credentials message on top of the per-error
                // messages below.
                if (ex.StatusCode == HttpStatusCode.Unauthorized)
                    UError.AddMessage("Não autorizado: Verifique se as credenciais usadas na chamada para o webservice estão corretas.");
                
                string msg = string.Empty;

                // Each service error becomes one message; errors about the sender phone or email
                // are replaced with a text asking for the charge's data to be changed.
                foreach (ServiceError error in ex.Errors)
                {
                    msg = string.Empty;
                    if (error.Message.Contains("sender phone"))
                    {
                        msg = "O campo Telefone da Cobrança está inválido. <br/ ><br />Solicite a alteração para a Garnezo.";
                    }
                    else if (error.Message.Contains("sender email"))
                    {
                        msg = "O campo Email da Cobrança está inválido. <br /><br />Solicite a alteração para a Garnezo.";
                    }
                    else
                    {
                        msg = error.Message;
                    }

                    UError.AddMessage(msg);
                }

                return null;
            }
        }

        /// <summary>
        /// Builds the boleto request with one item for the whole net value, the reference "REF"
        /// plus the charge id, free shipping to the payer's address, and the payer as sender with
        /// the caller's hash.
        /// </summary>
        public BoletoCheckout CreateCheckout(Cobranca cobranca, BeneficiarioBoleto beneficiario, string hash)
        {
            BoletoCheckout paymentRequest = new BoletoCheckout();
            paymentRequest.PaymentMode = "default";
            paymentRequest.ReceiverEmail = beneficiario.EmailPagSeguro;
            paymentRequest.Currency = "BRL";
            // Descriptions longer than 80 characters are cut to their first 80; shorter ones pass
            // unchanged.
            string descricao = cobranca.DescricaoCobranca.Length > 80 ? cobranca.DescricaoCobranca.Substring(0, 80) : cobranca.DescricaoCobranca;
            paymentRequest.Items.Add(new Item(cobranca.Id.ToString(), descricao, 1, cobranca.ValorLiquido));
            paymentRequest.Reference = "REF" + cobranca.Id.ToString();

            UsuarioCobranca usuarioCobranca = cobranca.UsuarioCobranca;
            EnderecoCobranca enderecoCobranca = usuarioCobranca.EnderecoCobranca;
            
            paymentRequest.Shipping = new Shipping();
            paymentRequest.Shipping.ShippingType = 2;
            paymentRequest.Shipping.Cost = 0.00M;
            // An empty country falls back to "Brasil".
            paymentRequest.Shipping.Address = new Address(
                string.IsNullOrEmpty(enderecoCobranca.Pais) ? "Brasil" : enderecoCobranca.Pais,
                enderecoCobranca.Estado,
                enderecoCobranca.Cidade,
                enderecoCobranca.Bairro,
                enderecoCobranca.Cep,
                enderecoCobranca.Logradouro,
                enderecoCobranca.Numero.ToString(),
                enderecoCobranca.Complemento);

            // Sandbox beneficiaries send a fixed test buyer email instead of the payer's.
            string emailCobranca = beneficiario.IsSandbox ? "comprador-teste@sandbox.pagseguro.com.br" : usuarioCobranca.Email;

            // An empty area code falls back to "11".
            paymentRequest.Sender = new Sender(usuarioCobranca.Nome, emailCobranca, new Phone(string.IsNullOrEmpty(usuarioCobranca.TelefoneDDD) ? "11" : usuarioCobranca.TelefoneDDD, usuarioCobranca.TelefoneNumero));
            paymentRequest.Sender.Hash = hash;
            // A login longer than 13 characters is sent as a CNPJ and any other as a CPF, e.g. 11
            // digits give a CPF and 14 digits a CNPJ.
            var documentoUsuario = usuarioCobranca.LoginUsuario.Length > 13 ? new SenderDocument(Documents.GetDocumentByType("CNPJ"), usuarioCobranca.LoginUsuario) : new SenderDocument(Documents.GetDocumentByType("CPF"), usuarioCobranca.LoginUsuario);
            paymentRequest.Sender.Documents.Add(documentoUsuario);

            return paymentRequest;
        }
    }
}
