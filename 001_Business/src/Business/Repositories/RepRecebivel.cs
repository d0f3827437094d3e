/*
 * Queries and validates Recebivel records, reaching payment, charge, user and beneficiary data
 * through the linked Pagamento. GetRecebivelByFiltro builds a query step by step, adds a condition
 * only for filter fields that are set, and returns the query without running it. The other methods
 * look up the receivable of one payment or validate one receivable.
 */
using System;
using System.Linq;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities.Financeiro;
using TNValidate;

namespace Business
{
    /// <summary>
    /// Repositório de manipulação de Recebiveis (Conta a receber)
    /// </summary>
    public class RepRecebivel : GenericRepository<Recebivel>
    {
        /// <summary>
        /// One Validator per repository, shared by every IsInvalid call on it.
        /// </summary>
        private Validator Validator;

        public RepRecebivel(SgunEntities context) : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public IQueryable<Recebivel> GetRecebivelByFiltro(RecebivelFiltro filtro)
        {
            // Unlike the payment filter, no Ativo condition is applied here, so every receivable
            // starts as a candidate.
            var recebivel = GetAll();

            // Payment-date bounds are inclusive and apply only when both are set. With
            // DataPagamentoFinal at DateTime.MinValue, the range is ignored even when the start is
            // set.
            if (filtro.DataPagamentoInicio != DateTime.MinValue)
            {
                if (filtro.DataPagamentoFinal != DateTime.MinValue)
                {
                    recebivel = recebivel.Where(r => r.DataPagamento >= filtro.DataPagamentoInicio && r.DataPagamento <= filtro.DataPagamentoFinal);
                }
            }

            if (filtro.CobrancaId > 0)
            {
                recebivel = recebivel.Where(r => r.Pagamento.Cobranca.Id == filtro.CobrancaId);
            }

            // Only Cartao or Boleto adds a condition on the payment's type, and other values leave
            // it unfiltered. The same holds below for TipoAssociacao with Individual or
            // Patrocinadora.
            if (filtro.OpcaoPagamento == OpcaoPagamento.Cartao)
            {
                recebivel = recebivel.Where(r => (int)r.Pagamento.OpcaoPagamento == (int)filtro.OpcaoPagamento);
            }

            if (filtro.OpcaoPagamento == OpcaoPagamento.Boleto)
            {
                recebivel = recebivel.Where(r => (int)r.Pagamento.OpcaoPagamento == (int)filtro.OpcaoPagamento);
            }

            if (!string.IsNullOrEmpty(filtro.DescricaoCobranca))
            {
                recebivel = recebivel.Where(r => r.Pagamento.Cobranca.DescricaoCobranca == filtro.DescricaoCobranca);
            }

            // AplicacaoId, CategoriaAssociado and NumeroAfiliacaoBeneficiarioCartao count as unset
            // at zero or below.
            if (filtro.AplicacaoId > 0)
            {
                recebivel = recebivel.Where(r => r.Pagamento.Cobranca.AplicacaoId == filtro.AplicacaoId);
            }

            if (filtro.CategoriaAssociado > 0)
            {
                recebivel = recebivel.Where(r => r.Pagamento.Cobranca.UsuarioCobranca.CategoriaAssociado == filtro.CategoriaAssociado);
            }

            if (!string.IsNullOrEmpty(filtro.LoginUsuario))
            {
                recebivel = recebivel.Where(r => r.Pagamento.Cobranca.UsuarioCobranca.LoginUsuario == filtro.LoginUsuario);
            }

            if (filtro.TipoAssociacao == TipoAssociacao.Individual || filtro.TipoAssociacao == TipoAssociacao.Patrocinadora)
            {
                recebivel = recebivel.Where(r => (int)r.Pagamento.Cobranca.UsuarioCobranca.TipoAssociacao == (int)filtro.TipoAssociacao);
            }

            // Beneficiary conditions go through the Cartao and Boleto query extensions with the
            // context, and each one narrows the same query further.
            if (filtro.NumeroAfiliacaoBeneficiarioCartao > 0)
            {
                recebivel = recebivel.Cartao(_context, x => x.BeneficiarioCartao.NumeroAfiliacao == filtro.NumeroAfiliacaoBeneficiarioCartao);
            }

            if (!string.IsNullOrEmpty(filtro.AgenciaBeneficiarioBoleto))
            {
                recebivel = recebivel.Boleto(_context, x => x.BeneficiarioBoleto.Agencia == filtro.AgenciaBeneficiarioBoleto);
            }

            if (!string.IsNullOrEmpty(filtro.ContaCorrenteBeneficiarioBoleto))
            {
                recebivel = recebivel.Boleto(_context, x => x.BeneficiarioBoleto.ContaCorrente == filtro.ContaCorrenteBeneficiarioBoleto);
            }

            return recebivel;
        }

        public override bool IsInvalid(Recebivel recebivel)
        {
            Validator.That(recebivel.DataPagamento, "DataPagamento").IsNotMinMaxValue();
            // TipoBaixa is compared as an int, so an enum member whose value is 0 counts as
            // missing.
            Validator.That((int)recebivel.TipoBaixa, "TipoBaixa").Not().IsZero();

            // Messages are copied into UError, and the result is read from UError.HasErrors(), not
            // from the Validator.
            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

        public Recebivel GetRecebivelByPagamentoId(int pagamentoId)
        {
            // When one payment has several receivables, First returns just one of them.
            return First(x => x.Pagamento.Id == pagamentoId);
        }

        public bool HasRecebivelByPagamentoId(int pagamentoId)
        {
            // Reports true whenever Single gives a non-null result for the payment id.
            if (Single(p => p.Pagamento.Id == pagamentoId) != null)
            {
                return true;
            }

            return false;
        }
    }
}
