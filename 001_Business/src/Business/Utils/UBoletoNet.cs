/*
 * Boleto work for one bank through the BoletoNet library. GerarBoletoItau returns a boleto's HTML
 * and records its remessa detail line on the payment. GerarArquivoRemessaCnab400Itau later gathers
 * the lines recorded on one day into a CNAB400 remessa file. LerArquivoRetornoCnab400Itau parses a
 * returned CNAB400 file. Errors are reported through UError with an empty result.
 */
using BoletoNet;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Business.Utils
{
    public class UBoletoNet
    {
        private const string PastaRemessa = "Arquivos/Remessa/";

        public string GerarBoletoItau(Cobranca cobranca, BeneficiarioBoleto beneficiarioBoleto, CedenteBoleto cedenteBoleto)
        {
            try
            {
                var pagamento = cobranca.Pagamento as Data.Entities.Financeiro.Boleto;
                if (pagamento == null)
                {
                    UError.AddMessage("A cobrança não possui um pagamento por boleto.");
                    return string.Empty;
                }
                // A beneficiary or cedente already set on the payment is kept; the arguments only
                // fill gaps.
                if (pagamento.BeneficiarioBoleto == null)
                {
                    pagamento.BeneficiarioBoleto = beneficiarioBoleto;
                }
                if (pagamento.CedenteBoleto == null)
                {
                    pagamento.CedenteBoleto = cedenteBoleto;
                }

                var boleto = new Itau().GerarBoleto(cobranca, pagamento);
                if (boleto == null)
                {
                    return string.Empty;
                }

                var linhaRemessa = boleto.CreateLinhaRemessa();
                if (pagamento.DetalheRemessaItau == null)
                {
                    pagamento.DetalheRemessaItau = new List<DetalheRemessaItau>();
                }
                // An identical line is not stored twice, so generating the same boleto again does
                // not repeat it in the remessa. This method does not save the change.
                if (!pagamento.DetalheRemessaItau.Any(x => x.DetalheRemessa == linhaRemessa))
                {
                    pagamento.DetalheRemessaItau.Add(new DetalheRemessaItau
                    {
                        DataCobranca = DateTime.Now,
                        DetalheRemessa = linhaRemessa
                    });
                }

                return boleto.GenerateHtml();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
                return string.Empty;
            }
        }

        public List<DetalheRetorno> LerArquivoRetornoCnab400Itau(Stream arquivo)
        {
            var retorno = new ArquivoRetornoCNAB400();
            retorno.LerArquivoRetorno(new Banco(341), arquivo);
            return retorno.ListaDetalhe;
        }

        public void GerarArquivoRemessaCnab400Itau(BeneficiarioBoleto beneficiarioBoleto, DateTime dataRemessa)
        {
            var inicio = dataRemessa.Date;
            var fim = inicio.AddDays(1);

            // A separate UnitOfWork is used, so only detail lines already saved to the database
            // are read.
            using (var unit = new UnitOfWork())
            {
                var boletos = unit.GetRepBoleto().Where(x => x.BeneficiarioBoletoId == beneficiarioBoleto.Id && x.Ativo);
                // Only lines dated within the day that belong to active boletos of this
                // beneficiary are taken, in Id order. Each is paired with its charge's gross value
                // for the trailer total.
                var detalhes = (from d in unit.GetRepDetalheRemessaItau().Where(x => x.DataCobranca >= inicio && x.DataCobranca < fim)
                                join b in boletos on d.PagamentoId equals b.Id
                                orderby d.Id
                                select new { d.DetalheRemessa, b.Cobranca.ValorBruto }).ToList();

                if (detalhes.Count == 0)
                {
                    UError.AddMessage("Não há boletos para a remessa de " + inicio.ToString("dd/MM/yyyy") + ".");
                    return;
                }

                var banco = new Banco(341);
                var cedente = new Cedente(beneficiarioBoleto.CpfCnpj, beneficiarioBoleto.NomeTitular,
                    beneficiarioBoleto.Agencia.LeftZeros(4), beneficiarioBoleto.ContaCorrente.LeftZeros(5), beneficiarioBoleto.DigitoContaCorrente);

                var arquivo = new StringBuilder();
                arquivo.Append(banco.GerarHeaderRemessa("0", cedente, TipoArquivo.CNAB400, 1)).Append("\r\n");
                // The header is record 1, so with three details they get 000002 to 000004 and the
                // trailer gets 5.
                var registro = 1;
                foreach (var detalhe in detalhes)
                {
                    registro++;
                    // Each stored line is padded or cut to 394 characters, and the six-digit
                    // sequence completes it to exactly 400.
                    var linha = detalhe.DetalheRemessa.PadRight(400).Substring(0, 394) + registro.ToString("000000");
                    arquivo.Append(linha).Append("\r\n");
                }
                registro++;
                arquivo.Append(banco.GerarTrailerRemessa(registro, TipoArquivo.CNAB400, cedente, detalhes.Sum(x => x.ValorBruto))).Append("\r\n");

                Directory.CreateDirectory(PastaRemessa);
                // The name is CB, the day as ddMMyy, the agency padded to 4 digits and the account
                // to 5, plus .REM. A second run for the same day and account overwrites the file.
                var nomeArquivo = string.Format("CB{0}{1}{2}.REM", inicio.ToString("ddMMyy"), beneficiarioBoleto.Agencia.LeftZeros(4), beneficiarioBoleto.ContaCorrente.LeftZeros(5));
                File.WriteAllText(Path.Combine(PastaRemessa, nomeArquivo), arquivo.ToString(), Encoding.GetEncoding(28591));
            }
        }
    }
}
