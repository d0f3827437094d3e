/*
 * Reads and validates Pagamento records on top of GenericRepository. Lookups by id, by charge id
 * or by charge token each return one record, and GetPagamentoByFilter narrows the active payments
 * step by step from a filter object, then hands the query back for the caller to run. IsInvalid
 * copies Validator messages into UError and takes its answer from UError.
 * GerarArquivoRemessaCnab400Itau hands remittance generation to UBoletoNet.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using TNValidate;

namespace Business
{
    public class RepPagamento : GenericRepository<Pagamento>
    {
        /// <summary>
        /// Created once per repository and reused by every IsInvalid call on it, unlike the
        /// repositories that create a Validator per call.
        /// </summary>
        private Validator Validator;

        public RepPagamento(SgunEntities context) : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public Pagamento GetPagamentoAtivoByTokenCobranca(string tokenCobranca)
        {
            // Both the input and the stored token are lowered, so the match ignores case. An empty
            // token skips the lowering, which would leave it unchanged anyway.
            if (tokenCobranca != string.Empty)
            {
                tokenCobranca = tokenCobranca.ToLower();
            }

            // Only a payment flagged Ativo matches, so an inactive payment with the same token is
            // not returned.
            return Single(x => x.Cobranca.TokenCobranca.ToLower() == tokenCobranca && x.Ativo == true);
        }

        public Pagamento GetPagamentoById(int pagamentoId)
        {
            return Single(x => x.Id == pagamentoId);
        }

        public Pagamento GetPagamentoAtivoByCobrancaId(int cobrancaId)
        {
            return Single(x => x.Cobranca.Id == cobrancaId && x.Ativo == true);
        }

        public IQueryable<Pagamento> GetPagamentoByFilter(PagamentoFiltro filtro)
        {
            // Each later step adds a Where to this query. Because it stays an IQueryable, nothing
            // runs until the caller enumerates it. Inactive payments are always excluded.
            var pagamento = GetAll();
            pagamento = pagamento.Where(pag => pag.Ativo == true);

            if (filtro.CobrancaId > 0)
            {
                pagamento = pagamento.Where(pag => pag.Cobranca.Id == filtro.CobrancaId);
            }

            // The transaction-date range applies only when both ends are set, and both bounds are
            // inclusive. For example, a start date with DataTransacaoFinal left at
            // DateTime.MinValue adds no date condition at all.
            if (filtro.DataTransacaoInicio != DateTime.MinValue)
            {
                if (filtro.DataTransacaoFinal != DateTime.MinValue)
                {
                    pagamento = pagamento.Where(pag => pag.DataTransacao >= filtro.DataTransacaoInicio && pag.DataTransacao <= filtro.DataTransacaoFinal);
                }
            }

            // Only Cartao or Boleto adds a payment-type condition; any other OpcaoPagamento value
            // leaves the type unfiltered.
            if (filtro.OpcaoPagamento == OpcaoPagamento.Cartao)
            {
                pagamento = pagamento.Where(pag => (int)pag.OpcaoPagamento == (int)filtro.OpcaoPagamento);
            }

            if (filtro.OpcaoPagamento == OpcaoPagamento.Boleto)
            {
                pagamento = pagamento.Where(pag => (int)pag.OpcaoPagamento == (int)filtro.OpcaoPagamento);
            }

            if (!string.IsNullOrEmpty(filtro.DescricaoCobranca))
            {
                pagamento = pagamento.Where(pag => pag.Cobranca.DescricaoCobranca == filtro.DescricaoCobranca);
            }

            if (!string.IsNullOrEmpty(filtro.OrigemCobranca))
            {
                pagamento = pagamento.Where(pag => pag.Cobranca.OrigemCobranca == filtro.OrigemCobranca);
            }

            // Same pattern: only Individual or Patrocinadora narrows by association type, and the
            // enums are compared as ints.
            if (filtro.TipoAssociacao == TipoAssociacao.Individual || filtro.TipoAssociacao == TipoAssociacao.Patrocinadora)
            {
                pagamento = pagamento.Where(pag => (int)pag.Cobranca.UsuarioCobranca.TipoAssociacao == (int)filtro.TipoAssociacao);
            }

            if (filtro.CategoriaAssociado > 0)
            {
                pagamento = pagamento.Where(pag => pag.Cobranca.UsuarioCobranca.CategoriaAssociado == filtro.CategoriaAssociado);
            }

            if (!string.IsNullOrEmpty(filtro.LoginUsuario))
            {
                pagamento = pagamento.Where(pag => pag.Cobranca.UsuarioCobranca.LoginUsuario == filtro.LoginUsuario);
            }

            // Payment dates come from the linked Recebivel and, as with transaction dates, need
            // both ends set.
            if (filtro.DataPagamentoInicial != DateTime.MinValue)
            {
                if (filtro.DataPagamentoFinal != DateTime.MinValue)
                {
                    pagamento = pagamento.Where(pag => pag.Recebivel.DataPagamento >= filtro.DataPagamentoInicial && pag.Recebivel.DataPagamento <= filtro.DataPagamentoFinal);
                }
            }

            // The beneficiary filters go through the Boleto and Cartao query extensions, which are
            // given the context and a condition on the bank-slip or card side. Each filter that is
            // set narrows the same query further.
            if (!string.IsNullOrEmpty(filtro.AgenciaBeneficiarioBoleto))
            {
                pagamento = pagamento.Boleto(_context, x => x.BeneficiarioBoleto.Agencia == filtro.AgenciaBeneficiarioBoleto);
            }

            if (!string.IsNullOrEmpty(filtro.ContaCorrenteBeneficiarioBoleto))
            {
                pagamento = pagamento.Boleto(_context, x => x.BeneficiarioBoleto.ContaCorrente == filtro.ContaCorrenteBeneficiarioBoleto);
            }

            if (filtro.NumeroAfiliacaoBeneficiarioCartao > 0)
            {
                pagamento = pagamento.Cartao(_context, x => x.BeneficiarioCartao.NumeroAfiliacao == filtro.NumeroAfiliacaoBeneficiarioCartao);
            }

            return pagamento;
        }

        public void GerarArquivoRemessaCnab400Itau(BeneficiarioBoleto beneficiarioBoleto, DateTime dataRemessa)
        {
            // A new UBoletoNet is created for each call, and the repository's context plays no
            // part in the remittance.
            var uBoletoNet = new UBoletoNet();
            uBoletoNet.GerarArquivoRemessaCnab400Itau(beneficiarioBoleto, dataRemessa);
        }

        public override bool IsInvalid(Pagamento pagamento)
        {
            // DataTransacao is the only field checked.
            Validator.That(pagamento.DataTransacao, "DataTransacao")
                .IsNotMinMaxValue();

            // The result is whatever UError.HasErrors() reports after the copy, not the
            // Validator's own state.
            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }
    }
}
