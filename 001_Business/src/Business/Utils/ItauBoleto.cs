/*
 * Builds bank payment slips for a charge (Cobranca) and wraps each in an IBancoBoleto that can
 * emit a CNAB400 remittance line and an HTML page. Itau.GerarBoleto picks the path from
 * BeneficiarioBoleto.CobrancaRegistrada. The registered path encrypts payer and charge data with
 * Itaucripto and returns a page that posts it to the bank's hosted page. The unregistered path
 * renders the slip locally with BoletoNet's BoletoBancario. Both paths share CreateBoletoNet and
 * CreateSacado, so a change to those affects both kinds of slip.
 */
using BoletoNet;
using Data.Entities.Financeiro;
using System;
using System.Configuration;


namespace Business.Utils
{
    /// <summary>
    /// Slip rendered locally; the boleto and BoletoBancario arrive already validated and with the
    /// nosso numero formatted by GerarBoletoSemRegistro.
    /// </summary>
    public class ItauBoletoSemRegistro : IBancoBoleto
    {
        private BoletoNet.Boleto _boleto;
        private BoletoBancario _boletoBancario;

        internal ItauBoletoSemRegistro(BoletoNet.Boleto boleto, BoletoBancario boletoBancario)
        {
            _boleto = boleto;
            _boletoBancario = boletoBancario;
        }
        
        /// <summary>
        /// Asks the boleto's own Banco to format the CNAB400 detail record, passing the literal 2
        /// as the second argument for every slip.
        /// </summary>
        public string CreateLinhaRemessa()
        {
            return _boleto.Banco.GerarDetalheRemessa(_boleto, 2, TipoArquivo.CNAB400);

        }

        /// <summary>
        /// MontaHtml writes image references under the relative path, and Replace prefixes them
        /// with the UrlPath app setting so the page still loads images when served elsewhere; if
        /// the setting is absent, the null concatenates as empty and the paths stay relative.
        /// </summary>
        public string GenerateHtml()
        {
            return _boletoBancario.MontaHtml("/Arquivos/Boletos/", "001", true)
                .Replace("/Arquivos/Boletos/",ConfigurationManager.AppSettings["UrlPath"] + "/Arquivos/Boletos/");
        }
    }

    /// <summary>
    /// Slip registered through the bank's page; the HTML only carries the encrypted payload, while
    /// the remittance line still comes from the BoletoNet boleto.
    /// </summary>
    public class ItauBoletoComRegistro : IBancoBoleto
    {
        private BoletoNet.Boleto _boleto;
        private string _dados;
        private string _url;

        internal ItauBoletoComRegistro(BoletoNet.Boleto boleto, string dadosCriptografados, string url)
        {
            _boleto = boleto;
            _dados = dadosCriptografados;
            _url = url;
        }

        public string CreateLinhaRemessa()
        {
            return _boleto.Banco.GerarDetalheRemessa(_boleto, 2, TipoArquivo.CNAB400);
        }

        public string GenerateHtml()
        {
            // The page submits itself from script on load, posting the encrypted string as the
            // hidden DC field; the form action is the same address that Itau.URL returns.
            return @"<html><head></head>
                        <body>
                            <h1>Carregando...</h1>
                            <form action='https://shopline.itau.com.br/shopline/shopline.aspx' method='post' name='form1'>
	                            <input type='hidden' name='DC' value='" + _dados + @"'>
                            </form>
                        </body>
                        <script>
                            document.form1.submit(); 
                       </script>
                    </html>";
        }
    }


    public class Itau : IBancoService
    {
        public string URL
        {
            get { return "https://shopline.itau.com.br/shopline/shopline.aspx"; }
        }

        public string CODIGO
        {
            get { return "341"; }
        }

        /// <summary>
        /// Payer data always comes from UsuarioCobranca, unlike the encrypted registered data,
        /// which prefers UsuarioResponsavel. Logradouro is blanked and the whole street line goes
        /// into End instead, e.g. "Rua A, 10 - Apto 2", or "Rua A, 10" when Complemento is blank.
        /// CEP is only assigned when non-blank, so the library's default is kept otherwise.
        /// </summary>
        private BoletoNet.Sacado CreateSacado(Cobranca cobranca)
        {
            var usuario = cobranca.UsuarioCobranca;

            var sacado = new Sacado(usuario.LoginUsuario, usuario.Nome);
            sacado.Endereco.Logradouro = "";
            sacado.Endereco.Numero = usuario.EnderecoCobranca.Numero;
            sacado.Endereco.Complemento = usuario.EnderecoCobranca.Complemento;
            sacado.Endereco.Bairro = usuario.EnderecoCobranca.Bairro;
            sacado.Endereco.Cidade = usuario.EnderecoCobranca.Cidade;
            if (!string.IsNullOrWhiteSpace(usuario.EnderecoCobranca.Cep))
                sacado.Endereco.CEP = usuario.EnderecoCobranca.Cep;
            sacado.Endereco.UF = usuario.EnderecoCobranca.Estado;
            sacado.Endereco.Email = usuario.Email;

            if (!string.IsNullOrWhiteSpace(usuario.EnderecoCobranca.Complemento))
                sacado.Endereco.End = $"{usuario.EnderecoCobranca.Logradouro}, {usuario.EnderecoCobranca.Numero} - {usuario.EnderecoCobranca.Complemento}";
            else
                sacado.Endereco.End = $"{usuario.EnderecoCobranca.Logradouro}, {usuario.EnderecoCobranca.Numero}";

            sacado.Nome = usuario.Nome;
            
            return sacado;
        }

        /// <summary>
        /// Each payer field prefers UsuarioResponsavel when present and falls back to
        /// UsuarioCobranca, so a charge with a responsible user is registered under that user's
        /// name, document and address.
        /// </summary>
        private IBancoBoleto GerarBoletoComRegistro(Cobranca cobranca, Data.Entities.Financeiro.Boleto pagamento)
        {
            var cedente = pagamento.BeneficiarioBoleto;
            var cedenteBoleto = pagamento.CedenteBoleto;

            var codigoEmpresa = cedente.CodigoEmpresa;

            var chaveEmpresa = cedente.ChaveCriptografia;

            var identPedido = ((Pagamento)pagamento).Id.ToString();

            // ToString uses the current culture, so the decimal separator in the encrypted amount
            // depends on the server's culture settings.
            var valor = cobranca.ValorLiquido.ToString();
             
            var tpPessoa = "3";

            var nomeSacado = cobranca.UsuarioResponsavel != null ? cobranca.UsuarioResponsavel.Nome : cobranca.UsuarioCobranca.Nome;

            // The document type is "01" when the chosen login is exactly 11 characters long and
            // "02" for any other length, e.g. 14.
            var tpDocSacado = (cobranca.UsuarioResponsavel != null ?
                                cobranca.UsuarioResponsavel.LoginUsuario.Length == 11 ? "01" : "02" :
                                cobranca.UsuarioCobranca.LoginUsuario.Length == 11 ? "01" : "02");

            var dcDocSacado = (cobranca.UsuarioResponsavel != null ?
                                cobranca.UsuarioResponsavel.LoginUsuario : 
                                cobranca.UsuarioCobranca.LoginUsuario);

            var endSacado = (cobranca.UsuarioResponsavel != null ?
                                cobranca.UsuarioResponsavel.EnderecoCobranca.Logradouro : 
                                cobranca.UsuarioCobranca.EnderecoCobranca.Logradouro);

            var bairoSacado = (cobranca.UsuarioResponsavel != null ?
                                cobranca.UsuarioResponsavel.EnderecoCobranca.Bairro : 
                                cobranca.UsuarioCobranca.EnderecoCobranca.Bairro);

            var cepSacado = (cobranca.UsuarioResponsavel != null ?
                                cobranca.UsuarioResponsavel.EnderecoCobranca.Cep : 
                                cobranca.UsuarioCobranca.EnderecoCobranca.Cep);

            var numCep = cepSacado;

            var cidadeSacado = (cobranca.UsuarioResponsavel != null ?
                                cobranca.UsuarioResponsavel.EnderecoCobranca.Cidade : 
                                cobranca.UsuarioCobranca.EnderecoCobranca.Cidade);

            var estadoSacado = (cobranca.UsuarioResponsavel != null ?
                                cobranca.UsuarioResponsavel.EnderecoCobranca.Estado : 
                                cobranca.UsuarioCobranca.EnderecoCobranca.Estado);

            var vencimento = cedenteBoleto.DataVencimento;

            var vlDescontoAbatimento = "";  //Valor Desconto ou Valor de Abatimento total do título

            var msgLinha1 = cedenteBoleto.Instrucao1 ?? "";  //Instruções 1

            var msgLinha2 = cedenteBoleto.Instrucao2 ?? "";  // Instruções 2

            var msgLinha3 = cedenteBoleto.Instrucao3 ?? "";  // Instruções 3

            // The due date is sent as day, month and four-digit year with no separators; the
            // discount is always sent empty.
            var dadosCriptografados = new Itaucripto_NET.Itaucripto().GeraDados(codigoEmpresa, identPedido, valor, tpPessoa,
                chaveEmpresa, nomeSacado, tpDocSacado, dcDocSacado, endSacado, bairoSacado, numCep, cidadeSacado, estadoSacado,
                vencimento.ToString("ddMMyyyy"), vlDescontoAbatimento, msgLinha1, msgLinha2, msgLinha3);

            // CreateLinhaRemessa reads _boleto.Banco, and this path never builds a BoletoBancario,
            // so the bank must be set on the boleto here.
            var boletoNet = CreateBoletoNet(cobranca, pagamento);
            boletoNet.Banco = new Banco(Convert.ToInt32(CODIGO));

            BoletoNet.Sacado sacado = CreateSacado(cobranca);
            boletoNet.Sacado = sacado;
            
            return new ItauBoletoComRegistro(boletoNet, dadosCriptografados, URL);
        }

        /// <summary>
        /// Only the unregistered path checks CodigoBanco against CODIGO; registered beneficiaries
        /// go straight to encryption.
        /// </summary>
        public IBancoBoleto GerarBoleto(Cobranca cobranca, Data.Entities.Financeiro.Boleto pagamento)
        {
            if (pagamento.BeneficiarioBoleto.CobrancaRegistrada)
                return GerarBoletoComRegistro(cobranca, pagamento);
            return GerarBoletoSemRegistro(cobranca, pagamento);
        }

        private IBancoBoleto GerarBoletoSemRegistro(Cobranca cobranca, Data.Entities.Financeiro.Boleto pagamento)
        {
            // This check sits outside the try, so a wrong bank code reaches the caller as an
            // exception, while later failures are logged and turned into null.
            if (pagamento.BeneficiarioBoleto.CodigoBanco != CODIGO)
                throw new Exception(pagamento.BeneficiarioBoleto.CodigoBanco + " Não é um código válido para boletos do itau.");

            try
            {
                var boleto = CreateBoletoNet(cobranca, pagamento);
                
                BoletoNet.Sacado sacado = CreateSacado(cobranca);
                boleto.Sacado = sacado;

                var boletoBancario = new BoletoBancario();
                boletoBancario.CodigoBanco = Convert.ToInt16(CODIGO);
                boletoBancario.Boleto = boleto;
                // The barcode image is generated before Valida and FormataNossoNumero; an
                // exception from any of these steps is caught below.
                boletoBancario.GeraImagemCodigoBarras(boleto);
                boletoBancario.Boleto.Valida();

                boletoBancario.Banco.FormataNossoNumero(boleto);

                return new ItauBoletoSemRegistro(boleto, boletoBancario);
            }
            catch (Exception ex)
            {
                // Callers get null with the message recorded in UError, so they must test the
                // result before calling GenerateHtml or CreateLinhaRemessa.
                UError.AddMessage(ex.Message);

                return null;
            }

        }

        /// <summary>
        /// Agency and account pass through LeftZeros with widths 4 and 5; Codigo converts
        /// ContaCorrente with Convert.ToInt32, which throws on non-numeric text, and in the
        /// unregistered path that exception is logged and null is returned.
        /// </summary>
        private Cedente CreateCedente(Data.Entities.Financeiro.Boleto pagamento)
        {
            var beneficiario = pagamento.BeneficiarioBoleto;

            return new Cedente(
                beneficiario.CpfCnpj,
                beneficiario.NomeTitular,
                (beneficiario.Agencia).LeftZeros(4),
                (beneficiario.ContaCorrente).LeftZeros(5),
                beneficiario.DigitoContaCorrente.ToString())
            {
                Codigo = Convert.ToInt32(beneficiario.ContaCorrente),
                Carteira = beneficiario.Carteira.ToString()
            };

        }

        /// <summary>
        /// The cobranca Id is padded to 8 for the nosso numero and to 7 for the document number.
        /// ValorBoleto holds the gross value, and the discount is gross minus net, e.g. gross 100
        /// and net 90 give ValorDesconto 10 and ValorCobrado 90.
        /// </summary>
        private BoletoNet.Boleto CreateBoletoNet(Cobranca cobranca, Data.Entities.Financeiro.Boleto pagamento)
        {  
            var cedente = CreateCedente(pagamento);

            BoletoNet.Boleto boleto = new BoletoNet.Boleto(
                pagamento.CedenteBoleto.DataVencimento,
                cobranca.ValorBruto, 
                cedente.Carteira,
                cobranca.Id.LeftZeros(8),
                 cedente)
            {
                EspecieDocumento = new EspecieDocumento_Itau("1"),
                NumeroDocumento = cobranca.Id.LeftZeros(7),
                Aceite = "N",
                DataProcessamento = cobranca.DataCadastro,
                DataDocumento = cobranca.DataCadastro,
                Moeda = 9,
                ValorBoleto = cobranca.ValorBruto,
                ValorDesconto = cobranca.ValorBruto - cobranca.ValorLiquido,
                ValorCobrado = cobranca.ValorLiquido,
            };

            // Five instructions, all built with code 93: a fixed liability notice followed by
            // Instrucao1 to Instrucao4 of CedenteBoleto, any of which may be null here, unlike the
            // registered path, which replaces null with an empty string.
            Instrucao_Itau instrucao1 = new Instrucao_Itau(93)
            {
                Descricao = "Todas as informações deste boleto são de exclusiva responsabilidade do cedente."
            };
            Instrucao_Itau instrucao2 = new Instrucao_Itau(93)
            {
                Descricao = pagamento.CedenteBoleto.Instrucao1
            };
            Instrucao_Itau instrucao3 = new Instrucao_Itau(93)
            {
                Descricao = pagamento.CedenteBoleto.Instrucao2
            };
            Instrucao_Itau instrucao4 = new Instrucao_Itau(93)
            {
                Descricao = pagamento.CedenteBoleto.Instrucao3
            };
            Instrucao_Itau instrucao5 = new Instrucao_Itau(93)
            {
                Descricao = pagamento.CedenteBoleto.Instrucao4
            };

            boleto.Instrucoes.Add(instrucao1);
            boleto.Instrucoes.Add(instrucao2);
            boleto.Instrucoes.Add(instrucao3);
            boleto.Instrucoes.Add(instrucao4);
            boleto.Instrucoes.Add(instrucao5);

            // Reassigns the same padded Id already passed to the constructor, so both stay equal
            // as long as the two expressions match.
            boleto.NossoNumero = cobranca.Id.LeftZeros(8);

            return boleto;
        }

    }
}
