/*
 * Sets up and runs card payment of a charge (Cobranca). The constructors that take a charge call
 * GerarPagamento, which retires any earlier payment and attaches a fresh Cartao record. Processar
 * then charges the card through either a PagSeguro service or a generic card bank service. Most
 * failures are not thrown but added to UError, which each step checks before going on, so an error
 * raised during construction also makes Processar return false. An approved charge goes through
 * ProcessarRecebimentoCartao, which records the Recebivel, recomputes the net value and marks the
 * charge paid. ShouldSendEmail and SentEmail then let the confirmation email go out once.
 */
using System;
using System.Linq;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using Business.Utils;
using System.Globalization;
using Business.Financeiro.ServicosBoleto;
using Business.Financeiro.ServicosCartao;

namespace Business.Financeiro
{
    public class PagamentoCartao : GerenciadorPagamento
    {
        /// <summary>
        /// Each constructor sets at most one of the two services, and Processar chooses between
        /// them by _beneficiarioCartao.IsPagSeguro, so the beneficiary must match the service
        /// passed in.
        /// </summary>
        private readonly IBancoCartao _service;
        private readonly IPagSeguroCartao _servicePagSeguro;
        /// <summary>
        /// Sandbox flag and hash are only forwarded to the PagSeguro service.
        /// </summary>
        private readonly bool _isSandBox;
        private readonly string _hash;

        private BeneficiarioCartao _beneficiarioCartao { get; set; }
        private CedenteCartao _cedenteCartao { get; set; }
        private CaltevoModels.Models.CedenteCartaoModel _cedenteCartaoModel { get; set; }
        private string _codSeguranca { get; set; }
        private Cartao _pagamento { get; set; }
        /// <summary>
        /// Amount sent to the gateway and recorded as paid; it can differ from the charge's
        /// ValorLiquido.
        /// </summary>
        private decimal _valorAReceber { get; set; }

        /// <summary>
        /// Starts a new card payment for the charge. Because GerarPagamento runs here, constructing
        /// the object already writes to the database.
        /// </summary>
        public PagamentoCartao(UnitOfWork unit, Cobranca cobranca, CedenteCartao cedenteCartao, string codSeguranca, BeneficiarioCartao beneficiario, IBancoCartao service, decimal valorAReceber)
            : base(unit, cobranca)
        {
            _service = service;
            _beneficiarioCartao = beneficiario;
            _cedenteCartao = cedenteCartao;
            _codSeguranca = codSeguranca;
            // When GerarPagamento finds no error, it replaces this loaded record with a new
            // Cartao; the loaded one is kept only when the charge was already settled.
            _pagamento = _unit.GetRepCartao().GetCartaoByCobrancaId(_cobranca.Id);
            _valorAReceber = valorAReceber;
            GerarPagamento();
        }

        public PagamentoCartao(UnitOfWork unit, Cobranca cobranca, CedenteCartao cedenteCartao, string codSeguranca, BeneficiarioCartao beneficiario, IPagSeguroCartao service, decimal valorAReceber, bool isSandbox, string hash)
            : base(unit, cobranca)
        {
            _servicePagSeguro = service;
            _beneficiarioCartao = beneficiario;
            _cedenteCartao = cedenteCartao;
            _codSeguranca = codSeguranca;
            _pagamento = _unit.GetRepCartao().GetCartaoByCobrancaId(_cobranca.Id);
            _valorAReceber = valorAReceber;
            _isSandBox = isSandbox;
            _hash = hash;
            GerarPagamento();
        }

        /// <summary>
        /// Resumes an existing card payment without creating a new one; the amount to charge is the
        /// charge's current ValorLiquido.
        /// </summary>
        public PagamentoCartao(UnitOfWork unit, Cartao pagamento, CedenteCartao cedenteCartao, string codSeguranca, IBancoCartao service)
            : base(unit, pagamento.Cobranca)
        {
            _service = service;
            _beneficiarioCartao = pagamento.BeneficiarioCartao;
            _cedenteCartao = cedenteCartao;
            _codSeguranca = codSeguranca;
            _pagamento = pagamento;
            _valorAReceber = _cobranca.ValorLiquido;
        }

        public PagamentoCartao(UnitOfWork unit, Cartao pagamento, CedenteCartao cedenteCartao, string codSeguranca, IPagSeguroCartao service, bool isSandbox, string hash)
            : base(unit, pagamento.Cobranca)
        {
            _servicePagSeguro = service;
            _beneficiarioCartao = pagamento.BeneficiarioCartao;
            _cedenteCartao = cedenteCartao;
            _codSeguranca = codSeguranca;
            _isSandBox = isSandbox;
            _hash = hash;
        }

        /// <summary>
        /// Instances with only the beneficiary set, for DarBaixa, ShouldSendEmail and SentEmail.
        /// Processar needs the card data and a service, which these do not set.
        /// </summary>
        public PagamentoCartao(UnitOfWork unit, Cartao pagamento)
            : base(unit, pagamento.Cobranca)
        {
            _beneficiarioCartao = pagamento.BeneficiarioCartao;
        }

        public PagamentoCartao(UnitOfWork unit, Cartao pagamento, bool isSandbox)
            : base(unit, pagamento.Cobranca)
        {
            _beneficiarioCartao = pagamento.BeneficiarioCartao;
            _isSandBox = isSandbox;

        }

        private void GerarPagamento()
        {
            try
            {
                // A charge that already has a Recebivel or status Pago cannot be replaced.
                // Otherwise the previous payment is deactivated before the new one is built.
                Pagamento localPagamento = _cobranca.Pagamento;

                if (localPagamento != null)
                {
                    if (localPagamento.Recebivel != null || _cobranca.StatusCobranca == StatusCobranca.Pago)
                    {
                        UError.AddMessage("O pagamento desta cobrança já foi efetuado. Cobrança não poderá ser alterada.");
                    }
                    else
                    {
                        localPagamento.Ativo = false;
                        _unit.GetRepPagamento().Update(localPagamento);
                    }
                }

                // Skips all changes when the settled check above, or an earlier step, left a
                // message in UError.
                if (!UError.HasErrors())
                {
                    _pagamento = new Cartao(_cobranca)
                    {
                        Ativo = true,
                        BeneficiarioCartao = _beneficiarioCartao,
                        OpcaoPagamento = OpcaoPagamento.WebCartao,
                        CedenteCartao = _cedenteCartao,
                        DataTransacao = DateTime.Now,
                        Cobranca = _cobranca
                    };

                    // Removes what belonged to the previous payment: its Recebivel, then either
                    // its Itau remittance details and boleto assignor or the earlier card's
                    // CedenteCartao, and finally the old Pagamento row.
                    if (_cobranca.Pagamento != null)
                    {
                        if (_cobranca.Pagamento.Recebivel != null)
                        {
                            _unit.GetRepRecebivel().Delete(_cobranca.Pagamento.Recebivel);
                        }

                        Boleto boleto = _unit.GetRepBoleto().GetBoletoByCobrancaId(_cobranca.Id);
                        if (boleto != null && boleto.DetalheRemessaItau != null && boleto.DetalheRemessaItau.Count() > 0)
                        {
                            var repDetalheRemessaItau = _unit.GetRepDetalheRemessaItau();
                            boleto.DetalheRemessaItau.ToList().ForEach(repDetalheRemessaItau.Delete);
                            boleto.DetalheRemessaItau.ToList().ForEach(repDetalheRemessaItau.Delete);


                            if (boleto.CedenteBoleto != null)
                            {
                                _unit.GetRepCedenteBoleto().Delete(boleto.CedenteBoleto);
                            }
                        }
                        else
                        {
                            var cartao = _unit.GetRepCartao().GetCartaoByCobrancaId(_cobranca.Id);
                            if (cartao != null)
                            {
                                _unit.GetRepCedenteCartao().Delete(cartao.CedenteCartao);
                            }
                        }
                        _unit.GetRepPagamento().Delete(_cobranca.Pagamento);
                    }

                    // The charge is updated before the new payment is attached and again after its
                    // status is set.
                    _unit.GetRepCobranca().Update(_cobranca);
                    _cobranca.Pagamento = _pagamento;

                    // A zero-value charge is settled at once. Changes are saved before DarBaixa
                    // finalizes it, and every other charge is left waiting as
                    // payment-method-selected.
                    if (_cobranca.ValorLiquido == 0M)
                    {
                        _unit.GetRepCobranca().SaveChanges();
                        DarBaixa("Baixa automática devido o valor da cobranca ser R$0,00.");
                    }
                    else
                    {
                        _cobranca.StatusCobranca = StatusCobranca.FormaPagotoSelecionada;
                    }
                    _unit.GetRepCobranca().Update(_cobranca);
                    _unit.GetRepCobranca().SaveChanges();

                    if (!UError.HasErrors())
                    {
                        GerenciadorFinanceiro.AddLogCartao(_cobranca.Id, 0, "Log de solicitação de Pagamento adicionado com sucesso", OpcaoPagamento.Boleto, "");
                    }
                }
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public override bool Processar()
        {
            if (!UError.HasErrors())
            {
                // The PagSeguro path forwards the sandbox flag and hash. Its outcome is not
                // inspected here; the charge is only saved.
                if (_beneficiarioCartao.IsPagSeguro)
                {
                    _servicePagSeguro.Pagar(_cobranca, _codSeguranca, _isSandBox, _hash, _beneficiarioCartao, _cedenteCartao, _valorAReceber);
                    _unit.GetRepCobranca().SaveChanges();
                }
                else
                {
                    GerenciadorFinanceiro.AddLogCartao(_cobranca.Id, 0, "Log de solicitação de Pagamento adicionado com sucesso", OpcaoPagamento.Boleto, "");

                    // Expiry parts are invariant-culture strings without padding; for example,
                    // March 2027 gives "2027" and "3".
                    var validarAno = _cedenteCartao.DataVencimentoCartao.Year.ToString(CultureInfo.InvariantCulture);
                    var validarMes = _cedenteCartao.DataVencimentoCartao.Month.ToString(CultureInfo.InvariantCulture);

                    // The amount string comes from ValorLiquido.ToString() in the current culture,
                    // while the payment itself uses _valorAReceber.
                    bool validado = _service.Validate(validarAno, validarMes, _cedenteCartao.Bandeira.ToString(), _cedenteCartao.NumeroCartao, _cobranca.ValorLiquido.ToString());

                    if (!validado)
                    {
                        UError.AddMessage("Erro ao efetuar o pagamento, dados do cartão inválidos");
                    }
                    else
                    {
                        // A non-blank string from Pagar counts as approval and is stored as the
                        // card token by ProcessarRecebimentoCartao. A blank one marks the
                        // transaction not authorized.
                        var erro = _service.Pagar(_cobranca, _codSeguranca, _beneficiarioCartao, _cedenteCartao, _valorAReceber);
                        if (!string.IsNullOrWhiteSpace(erro))
                        {
                            ProcessarRecebimentoCartao(erro, _valorAReceber);
                        }
                        else
                        {
                            // On refusal the charge is reverted. The discount is cleared and the
                            // net value is recomputed as gross minus credit, so ValorBruto 100 and
                            // ValorCredito 5 give 95. The status goes back to
                            // payment-method-selected.
                            _pagamento.StatusTransacao = StatusTransacao.NaoAutorizada;
                            _unit.GetRepCartao().Update(_pagamento);
                            _cobranca.ValorDesconto = 0;
                            _cobranca.ValorLiquido = _cobranca.ValorBruto - _cobranca.ValorCredito;
                            _cobranca.StatusCobranca = StatusCobranca.FormaPagotoSelecionada;

                            _unit.GetRepCobranca().Update(_cobranca);
                            _unit.GetRepCartao().SaveChanges();
                            GerenciadorFinanceiro.AddLogCartao(_cobranca.Id, _pagamento.Id, erro, OpcaoPagamento.Boleto, "");
                        }
                    }
                }
            }
            // Reports false if any message is present, including ones added in the constructor.
            return !UError.HasErrors();
        }

        public void DarBaixa(string obs)
        {
            GerenciadorFinanceiro.FinalizarCobranca(_unit, _cobranca, obs);
        }

        /// <summary>
        /// Settles the charge manually with the given discount, amount, date and optional payment
        /// option.
        /// </summary>
        public void DarBaixaManual(decimal desconto, decimal valor, DateTime data, string obs, OpcaoPagamento? opcao = null)
        {
            GerenciadorFinanceiro.FinalizarCobranca(_unit, _cobranca, TipoBaixa.Manual, desconto, valor, data, obs, opcao);
        }

        /// <summary>
        /// The file argument is stored as the card's TokenCartao. Exceptions are caught and turned
        /// into a UError message and a false result.
        /// </summary>
        public bool ProcessarRecebimentoCartao(string file, decimal ValorPago)
        {
            try
            {
                // Reuses an existing Recebivel, so repeated calls update the same receipt instead
                // of adding another.
                if (_pagamento.Recebivel == null)
                {
                    _pagamento.Recebivel = new Recebivel(this._pagamento)
                    {
                        DataPagamento = _pagamento.DataTransacao,
                        ValorPago = ValorPago,
                        TipoBaixa = TipoBaixa.Automatica
                    };
                }
                else
                {
                    _pagamento.Recebivel.DataPagamento = _pagamento.DataTransacao;
                    _pagamento.Recebivel.ValorPago = ValorPago;
                    _pagamento.Recebivel.TipoBaixa = TipoBaixa.Automatica;
                }

                // Must run after ValorPago is set, because the receipt discount is derived from
                // it.
                AjustaValoresCobrancaRecebivel();

                _pagamento.TokenCartao = file;
                _pagamento.StatusTransacao = StatusTransacao.Autorizada;

                _unit.GetRepCartao().Update(_pagamento);
                _cobranca.StatusCobranca = StatusCobranca.Pago;
                _unit.GetRepCobranca().Update(_cobranca);
                _unit.GetRepCartao().SaveChanges();


                GerenciadorFinanceiro.AddLogCartao(_cobranca.Id, 0, "Log de Recebimento adicionado com sucesso", OpcaoPagamento.Boleto, "");
                return true;
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Net value is gross minus discount minus credit, and any shortfall of the paid amount
        /// becomes the receipt discount. For example, 100 - 10 - 5 = 85: paying 80 gives a discount
        /// of 5, while paying 90 gives 0.
        /// </summary>
        private void AjustaValoresCobrancaRecebivel()
        {
            decimal valorLiquidoCobranca = this._pagamento.Cobranca.ValorBruto - this._pagamento.Cobranca.ValorDesconto - this._pagamento.Cobranca.ValorCredito;
            this._pagamento.Cobranca.ValorLiquido = valorLiquidoCobranca;

            if (this._pagamento.Recebivel.ValorPago <= valorLiquidoCobranca)
            {
                this._pagamento.Recebivel.Desconto = valorLiquidoCobranca - this._pagamento.Recebivel.ValorPago;
            }
            else
            {
                this._pagamento.Recebivel.Desconto = 0;
            }
        }

        public bool ShouldSendEmail()
        {
            // Requires UsuarioCobranca to be loaded; a blank email means no confirmation is sent.
            return (_cobranca.StatusCobranca == StatusCobranca.Pago
                && !_cobranca.HasSentEmail
                && !string.IsNullOrWhiteSpace(_cobranca.UsuarioCobranca.Email));
        }

        /// <summary>
        /// Marca a cobrança para não receber confirmação de pagamento novamente.
        /// </summary>
        public void SentEmail()
        {
            // Saved immediately, so ShouldSendEmail returns false for this charge from now on.
            _cobranca.HasSentEmail = true;
            _unit.GetRepCobranca().Update(_cobranca);
            _unit.GetRepCobranca().SaveChanges();
        }
    }
}
