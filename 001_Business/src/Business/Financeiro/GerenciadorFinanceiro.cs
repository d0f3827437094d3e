/*
 * Manages charges (Cobranca) and their payments. GerenciadorFinanceiro writes transaction logs,
 * settles a charge by creating or updating the Recebivel on its Pagamento, and builds boleto and
 * card helpers around services created with Activator. PagamentoBoleto sits on
 * GerenciadorPagamento, which holds the shared UnitOfWork and the charge. Its constructor may swap
 * the charge's payment for a new Boleto, and Processar then sends that boleto to a bank service or
 * a PagSeguro service, chosen by the beneficiary. Only after Processar succeeds can the matching
 * Retorno property be read. Most failures go into the shared UError list instead of being thrown,
 * and boolean results mean UError held no error at the moment of return.
 */
using Business.Financeiro.ServicosBoleto;
using Business.Financeiro.ServicosCartao;
using Business.Utils;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using System;
using System.Linq;
using System.ServiceModel;

namespace Business.Financeiro
{
    /// <summary>
    /// Bound to one UnitOfWork. Instance methods use that unit's repositories, and the static
    /// wrappers build a short-lived instance around a unit the caller passes in.
    /// </summary>
    public class GerenciadorFinanceiro
    {
        private readonly UnitOfWork _unit;
        public GerenciadorFinanceiro(UnitOfWork unit)
        {
            _unit = unit;
        }

        /// <summary>
        /// Looks up the application by appId only to pass its Nome on. With the default appId the
        /// INSCRICAO application is used.
        /// </summary>
        public GerenciadorFinanceiroParaInscricao Para(Inscricao inscricao, Usuario user = null, int appId = (int)EnumAplicacao.INSCRICAO, string atendente = null)
        {
            var app = _unit.GetRepAplicacao().GetAplicacaoById(appId);
            return new GerenciadorFinanceiroParaInscricao(_unit,inscricao,user,appId,app.Nome,atendente);
        }

        /// <summary>
        /// Same as the inscription overload, but the default application is ECARTEIRA.
        /// </summary>
        public GerenciadorFinanceiroParaAnuidade Para(AnuidadeGerada anuidade, Usuario user = null, int appId = (int) EnumAplicacao.ECARTEIRA, string atendente = null)
        {
            var app = _unit.GetRepAplicacao().GetAplicacaoById(appId);
            return new GerenciadorFinanceiroParaAnuidade(_unit, anuidade, user, appId, app.Nome, atendente);
        }

        #region CreateAndFinish

        /// <summary>
        /// Static shortcut that records the log with the BOLETO payment option.
        /// </summary>
        public static bool AddLogBoleto(int cobrancaId, int codigo, string descricao, string urlProcessamento = "")
        {
            return AddLog(cobrancaId, codigo, descricao, OpcaoPagamento.BOLETO, urlProcessamento);
        }

        /// <summary>
        /// Static shortcut that records the log with the CartaoCredito option.
        /// </summary>
        public static bool AddLogCartao(int cobrancaId, int codigo, string descricao, OpcaoPagamento opcaoPagamento = OpcaoPagamento.MULTIPLA, string urlProcessamento = "")
        {
            return AddLog(cobrancaId,codigo,descricao, OpcaoPagamento.CartaoCredito, urlProcessamento);
        }


        public static bool AddLog(int cobrancaId, int codigo, string descricao, string urlProcessamento = "")
        {
            return AddLog(cobrancaId, codigo, descricao, OpcaoPagamento.MULTIPLA, urlProcessamento);
        }

        /// <summary>
        /// Opens its own UnitOfWork and disposes it at the end of the using block, so the log is
        /// written apart from any unit the caller holds. The result is read from UError afterwards,
        /// so an error added earlier anywhere also makes this return false.
        /// </summary>
        private static bool AddLog(int cobrancaId, int codigo, string descricao, OpcaoPagamento opcaoPagamento = OpcaoPagamento.MULTIPLA, string urlProcessamento = "")
        {
            using (var unit = new UnitOfWork())
            {
                var manager = new GerenciadorFinanceiro(unit);
                manager.CreateLog(cobrancaId, codigo, descricao, opcaoPagamento, urlProcessamento);
            }
            return !UError.HasErrors();
        }


        public bool CreateLogBoleto(int cobrancaId, int codigo, string descricao, string urlProcessamento = "")
        {
            return CreateLog(cobrancaId, codigo, descricao, OpcaoPagamento.BOLETO, urlProcessamento);
        }

        public bool CreateLogCartao(int cobrancaId, int codigo, string descricao, OpcaoPagamento opcaoPagamento = OpcaoPagamento.MULTIPLA,string urlProcessamento = "")
        {
            return CreateLog(cobrancaId, codigo, descricao, OpcaoPagamento.CartaoCredito, urlProcessamento);
        }


        public bool CreateLog(int cobrancaId, int codigo, string descricao, string urlProcessamento = "")
        {
            return CreateLog(cobrancaId, codigo, descricao, OpcaoPagamento.MULTIPLA, urlProcessamento);
        }

        /// <summary>
        /// A cobrancaId of 0 adds an error message instead of throwing. Exceptions while saving are
        /// caught and turned into messages. The return value reflects every error in UError,
        /// including ones added before this call.
        /// </summary>
        private bool CreateLog(int cobrancaId, int codigo, string descricao, OpcaoPagamento opcaoPagamento = OpcaoPagamento.MULTIPLA, string urlProcessamento = "")
        {
            if (cobrancaId == 0)
            {
                UError.AddMessage("É necessário informar a cobrança para ser gerada uma transação.");
            }
            else
            {
                try
                {
                    var log = new LogTransacao
                    {
                        CobrancaId = cobrancaId,
                        Codigo = codigo,
                        DataCadastro = DateTime.Now,
                        DescricaoTransacao = descricao,
                        OpcaoPagamento = opcaoPagamento,
                        UrlProcessamento = urlProcessamento,
                    };
                    RepLogTransacao rep = _unit.GetRepLogTransacao();
                    rep.Add(log);
                    rep.SaveChanges();
                }
                catch (Exception ex)
                {
                    UError.AddMessage(ex.Message);
                }
            }
            return !UError.HasErrors();
        }
        #endregion

        #region FinishCobranca
        /// <summary>
        /// Static wrapper for the manual settlement that uses the charge's own discount and net
        /// value.
        /// </summary>
        public static void FinalizarCobranca(UnitOfWork unit, Cobranca cobranca, string obs)
        {
            var manager = new GerenciadorFinanceiro(unit);
            manager.FinalizarCobranca(cobranca,obs);
        }


        /// <summary>
        /// Settles through the payment's charge as MANUAL, at the current time, with that charge's
        /// ValorDesconto and ValorLiquido.
        /// </summary>
        public static void FinalizarCobranca(UnitOfWork unit, Pagamento pagamento, string obs)
        {
            var cob = pagamento.Cobranca;
            var manager = new GerenciadorFinanceiro(unit);
            
            manager.FinalizarCobranca(pagamento, TipoBaixa.MANUAL, cob.ValorDesconto, cob.ValorLiquido, DateTime.Now, obs);
        }


        /// <summary>
        /// Marks the charge Paga and fills its payment's Recebivel with the current time, the
        /// charge's discount and net value, and MANUAL. An existing Recebivel is reused. The charge
        /// must already have a Pagamento. This overload only calls Update and never SaveChanges, so
        /// a later SaveChanges on the same unit persists it, as GerarPagamento does after DarBaixa.
        /// </summary>
        public void FinalizarCobranca(Cobranca cobranca, string obs)
        {
            var rep = (RepPagamento)_unit.GetRepPagamento();
            cobranca.StatusCobranca = StatusCobranca.Paga;
            var pag = cobranca.Pagamento;
            if (pag.Recebivel == null)
            {
                pag.Recebivel = new Recebivel(pag)
                {
                    DataPagamento = DateTime.Now,
                    Desconto = cobranca.ValorDesconto,
                    ValorPago = cobranca.ValorLiquido,
                    TipoBaixa = TipoBaixa.MANUAL,
                    Observacao = obs
                };

            }else
            {
                pag.Recebivel.DataPagamento = DateTime.Now;
                pag.Recebivel.Desconto = cobranca.ValorDesconto;
                pag.Recebivel.ValorPago = cobranca.ValorLiquido;
                pag.Recebivel.TipoBaixa = TipoBaixa.MANUAL;
                pag.Recebivel.Observacao = obs;
            }
            rep.Update(pag);
        }


        /// <summary>
        /// Static wrapper that forwards every argument to the instance overload taking a Cobranca.
        /// </summary>
        public static void FinalizarCobranca(UnitOfWork unit, Cobranca cobranca, TipoBaixa tipo, decimal desconto, decimal valor, DateTime data, string obs = null, OpcaoPagamento? opcao = null, string atendente = null)
        {
            var manager = new GerenciadorFinanceiro(unit);
            manager.FinalizarCobranca(cobranca, tipo, desconto, valor, data, obs, opcao, atendente);
        }

        public static void FinalizarCobranca(UnitOfWork unit, Pagamento pag, TipoBaixa tipo, decimal desconto, decimal valor, DateTime data, string obs)
        {
            var manager = new GerenciadorFinanceiro(unit);
            manager.FinalizarCobranca(pag,tipo, desconto, valor, data, obs);
        }

        /// <summary>
        /// Throws when the charge has no Pagamento, then hands over to the Pagamento overload.
        /// </summary>
        public void FinalizarCobranca(Cobranca cobranca, TipoBaixa tipo, decimal desconto, decimal valor, DateTime data, string obs, OpcaoPagamento? opcao = null, string atendente = null)
        {
            var pag = cobranca.Pagamento;
            if (pag == null)
            {
                throw new Exception("Não existe um pagamento ativo para esta cobrança");
            }
            FinalizarCobranca(pag, tipo, desconto, valor, data, obs, opcao, atendente);
        }

        /// <summary>
        /// Core settlement. For MANUAL, the charge's ValorDesconto and ValorLiquido are overwritten
        /// with the arguments, and the Recebivel discount is forced to zero. For AUTOMATICO, a zero
        /// or missing discount is derived as net value minus amount paid. Example: net 100, paid
        /// 90, desconto 0 gives a recorded discount of 10. With desconto 5 passed in, 5 is kept.
        /// With paid 0, the discount becomes the whole net value.
        /// </summary>
        public void FinalizarCobranca(Pagamento pag, TipoBaixa tipo, decimal desconto, decimal valor, DateTime data, string obs, OpcaoPagamento? opcao = null, string atendente = null)
        {
            var rep = (RepPagamento)_unit.GetRepPagamento();
		
            if (opcao.HasValue)
            {
                pag.OpcaoPagamento = opcao.Value;
                
            }
            if (tipo == TipoBaixa.MANUAL)
            {
                pag.Cobranca.ValorDesconto = desconto;
                pag.Cobranca.ValorLiquido = valor;
            }

            if (!string.IsNullOrEmpty(atendente))
            {
                pag.Cobranca.Atendente = atendente;
            }
            // A zero payment under AUTOMATICO also zeroes the discount first, so the next check
            // always recomputes it from the charge.
            if (tipo == TipoBaixa.MANUAL || (tipo == TipoBaixa.AUTOMATICO && valor == 0))
            {
                desconto = decimal.Zero;
            }
            if (desconto == decimal.Zero && tipo == TipoBaixa.AUTOMATICO)
            {
                desconto = CalculaDescontoRecebivel(pag.Cobranca.ValorLiquido, valor);
            }

            // A charge that is already paid and has a Recebivel is updated in place. In every
            // other case, including paid without a Recebivel, the charge is marked Paga and a new
            // Recebivel is assigned.
            if (pag.Cobranca.StatusCobranca == StatusCobranca.Paga && pag.Recebivel != null)
            {
                var rec = pag.Recebivel;
                rec.DataPagamento = data;
                rec.Desconto = desconto;
                rec.ValorPago = valor;
                rec.TipoBaixa = tipo;
                rec.Observacao = obs;
                _unit.GetRepRecebivel().Update(rec);
            }
            else
            {
                pag.Cobranca.StatusCobranca = StatusCobranca.Paga;
                pag.Recebivel = new Recebivel(pag)
                {
                    DataPagamento = data,
                    Desconto = desconto,
                    ValorPago = valor,
                    TipoBaixa = tipo,
                    Observacao = obs
                };
                _unit.GetRepPagamento().Update(pag);
            }
            // One SaveChanges on the shared unit commits the status, the charge figures and the
            // Recebivel together.
            _unit.GetRepCobranca().SaveChanges();
        }

        /// <summary>
        /// Example: net 100 and paid 90 gives 10; net 100 and paid 120 gives 0, so overpayment
        /// never produces a negative discount.
        /// </summary>
        private decimal CalculaDescontoRecebivel(decimal valorLiquidoCobranca, decimal valorPago)
        {
            if (valorLiquidoCobranca >= valorPago)
            {
                return valorLiquidoCobranca - valorPago;
            }
            return decimal.Zero;
        }

        #endregion

        /// <summary>
        /// T is built through its public parameterless constructor; without one, Activator throws.
        /// The PagamentoBoleto constructor may already create a new Boleto before Processar is
        /// called.
        /// </summary>
        public PagamentoBoleto ComBoleto<T>(Boleto pagamento) where T: IBancoService
        {
            var banco = (IBancoService)System.Activator.CreateInstance(typeof(T));
            return new PagamentoBoleto(_unit,pagamento, banco);
        }

        /// <summary>
        /// The sandbox flag actually used is read from the boleto's BeneficiarioBoleto in the
        /// constructor, and the hash is kept for Processar.
        /// </summary>
        public PagamentoBoleto ComBoleto<T>(Boleto pagamento, bool isSandBox, string hash) where T: IPagSeguroService
        {
            var banco = (IPagSeguroService)System.Activator.CreateInstance(typeof(T));
            return new PagamentoBoleto(_unit, pagamento, banco,hash);
        }

        /// <summary>
        /// Builds the card helper around a bank card service created from T, plus the cedente and
        /// security code.
        /// </summary>
        public PagamentoCartao ComCartao<T>(Cartao pagamento, CedenteCartao cedenteCartao, string codSeguranca) where T: IBancoCartao
        {
            var banco = (IBancoCartao)System.Activator.CreateInstance(typeof(T));
            return new PagamentoCartao(_unit, pagamento, cedenteCartao, codSeguranca, banco);
        }

        /// <summary>
        /// PagSeguro card variant: the service created from T is passed on with the sandbox flag
        /// and hash.
        /// </summary>
        public PagamentoCartao ComCartao<T>(Cartao pagamento, CedenteCartao cedenteCartao, string codSeguranca, bool isSandbox, string hash) where T : IPagSeguroCartao
        {
            var banco = (IPagSeguroCartao)System.Activator.CreateInstance(typeof(T));
            return new PagamentoCartao(_unit, pagamento, cedenteCartao, codSeguranca, banco, isSandbox, hash);
        }

        /// <summary>
        /// Builds the card helper from the unit, the card and the sandbox flag alone, without
        /// creating a service instance.
        /// </summary>
        public PagamentoCartao ComCartao<T>(Cartao pagamento, bool isSandBox) where T : IPagSeguroCartao
        {
            return new PagamentoCartao(_unit,pagamento,isSandBox);
        }

        /// <summary>
        /// Builds the card helper from the unit and the card alone.
        /// </summary>
        public PagamentoCartao ComCartao<T>(Cartao pagamento) where T: IBancoCartao
        {
            return  new PagamentoCartao(_unit,pagamento);
        }

    }

    /// <summary>
    /// Result of a boleto generation. Html is filled for bank boletos, Url for both kinds.
    /// </summary>
    public class RetornoPagamento
    {
        public string Url { get; set; }
        public String Html { get; set; }

        public RetornoPagamento() { }
    }    

    #region Cobrancas

    /// <summary>
    /// Shared base for payment helpers. Only the unit is validated here; the charge may be null and
    /// is set later by derived constructors.
    /// </summary>
    public abstract class GerenciadorPagamento
    {
        protected readonly UnitOfWork _unit;
        protected Cobranca _cobranca;

        /// <summary>
        /// Returns true when UError holds no error once processing ends.
        /// </summary>
        public abstract bool Processar();

        public GerenciadorPagamento(UnitOfWork unit, Cobranca cobranca)
        {
            _unit = unit;
            _cobranca = cobranca;
            if (_unit == null)
            {
                throw new Exception("Parametros inválidos para criação de um pagamento");
            }
        }
    }

    /// <summary>
    /// Boleto payment for one charge. It is created with either a bank service or a PagSeguro
    /// service. Processar uses the one that matches the beneficiary's IsPagSeguro flag.
    /// </summary>
    public class PagamentoBoleto : GerenciadorPagamento
    {
        private readonly IBancoService _service;
        private readonly IPagSeguroService _servicePagSeguro;
        /// <summary>
        /// Readable only after a bank Processar has succeeded. The HTML is generated again on each
        /// read.
        /// </summary>
        public RetornoPagamento RetornoPagamento
        {
            get
            {
                if (_boleto == null)
                {
                    throw new Exception("É necessário realizar a chamada ao método Processar para gerar o retorno.");   
                }
                return new RetornoPagamento()
                {
                    Html = _boleto.GenerateHtml(),
                    Url = _service.URL
                };
            }
        }

        /// <summary>
        /// PagSeguro result: only the link is returned, and Html stays null.
        /// </summary>
        public RetornoPagamento RetornoPagamentoPagSeguro
        {
            get
            {
                if (_boletoPagSeguro == null)
                {
                    throw new Exception("É necessário realizar a chamada ao método Processar para gerar o retorno.");
                }
                return new RetornoPagamento()
                {
                    Html = null,
                    Url = _boletoPagSeguro.GetLink()
                };
            }
        }

        private readonly bool _isSandBox;
        private readonly string _hash;

        private CedenteBoleto _cedenteBoleto;
        private BeneficiarioBoleto _beneficiarioBoleto;
        private IBancoBoleto _boleto;
        private IPagSeguroBoleto _boletoPagSeguro;
        /// <summary>
        /// Boleto being charged. GerarPagamento replaces it with a new one.
        /// </summary>
        private Boleto _pagamento;

        /// <summary>
        /// Loads the current boleto only if the charge has a payment. A new payment is generated
        /// when there is no boleto or when the cedente's due date is today or later. Example: a due
        /// date of yesterday keeps the existing boleto, while today regenerates it.
        /// </summary>
        public PagamentoBoleto(UnitOfWork unit, Cobranca cobranca, CedenteBoleto cedenteBoleto, BeneficiarioBoleto beneficiario, IBancoService service)
            : base(unit, cobranca)
        {
            _service = service;
            _beneficiarioBoleto = beneficiario;
            _cedenteBoleto = cedenteBoleto;

            if (_cobranca.Pagamento != null)
            {
                _pagamento = _unit.GetRepBoleto().GetBoletoByCobrancaId(_cobranca.Id);
            }
            if (_pagamento == null || (_pagamento != null && _cedenteBoleto != null && _cedenteBoleto.DataVencimento >= DateTime.Now.Date)) {
                GerarPagamento();
            }

        }

        /// <summary>
        /// Takes the charge, beneficiary and cedente from the given boleto. An existing boleto is
        /// regenerated only when its cedente is set and the due date is today or later.
        /// </summary>
        public PagamentoBoleto(UnitOfWork unit, Boleto pagamento, IBancoService service)
            : base(unit, null)
        {
            _service = service;
            _pagamento = pagamento;
            if (pagamento != null)
            {
                _cobranca = pagamento.Cobranca;
                _beneficiarioBoleto = pagamento.BeneficiarioBoleto;
                _cedenteBoleto = pagamento.CedenteBoleto;

                if ((_pagamento != null && _cedenteBoleto != null) && _cedenteBoleto.DataVencimento >= DateTime.Now.Date)
                {
                    GerarPagamento();
                }
            }
            else 
            {
                GerarPagamento();
            }
        }


        /// <summary>
        /// PagSeguro variant built from an existing boleto. The sandbox flag comes from its
        /// beneficiary, and the hash is stored for Processar.
        /// </summary>
        public PagamentoBoleto(UnitOfWork unit, Boleto pagamento, IPagSeguroService service, string hash)
            : base(unit, null)
        {
            _servicePagSeguro = service;
            _pagamento = pagamento;

            if (_pagamento == null)
            {
                GerarPagamento();
            }

            _isSandBox = pagamento.BeneficiarioBoleto.IsSandbox;
            _cobranca = pagamento.Cobranca;
            _beneficiarioBoleto = pagamento.BeneficiarioBoleto;
            _cedenteBoleto = pagamento.CedenteBoleto;
            _hash = hash;
        }

        /// <summary>
        /// Looks the boleto up by charge id and applies the same regeneration rule as the bank
        /// constructor.
        /// </summary>
        public PagamentoBoleto(UnitOfWork unit, Cobranca cobranca, CedenteBoleto cedenteBoleto, BeneficiarioBoleto beneficiario, IPagSeguroService service, string hash)
            : base(unit, null)
        {
            _servicePagSeguro = service;
            _beneficiarioBoleto = beneficiario;
            _cedenteBoleto = cedenteBoleto;
            _cobranca = cobranca;
            _pagamento = _unit.GetRepBoleto().GetBoletoByCobrancaId(_cobranca.Id);
            _hash = hash;
            _isSandBox = _beneficiarioBoleto.IsSandbox;

            // Midnight of the current day here is the same value as DateTime.Now.Date.
            if (_pagamento == null || (_pagamento != null && _cedenteBoleto != null && _cedenteBoleto.DataVencimento >= new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0)))
            {
                GerarPagamento();
            }
        }

        /// <summary>
        /// Does nothing when UError already holds errors, for example when regeneration in the
        /// constructor rejected an already paid charge.
        /// </summary>
        public override bool Processar()
        {
            if (!UError.HasErrors())
            {   
                if (_beneficiarioBoleto.IsPagSeguro)
                {
                    GeararBoletoPagSeguro();
                }
                else
                {
                    GerarBoleto();
                }
            }
            return !UError.HasErrors();
        }

        /// <summary>
        /// Replaces the charge's responsible-person snapshot. The current one is deleted, and when
        /// an id is given a new one is built from the user's data; a null id just removes it. Saves
        /// at the end.
        /// </summary>
        public void CreateOrEditResponsavel(int? responsavelId)
        {
            if (!UError.HasErrors())
            {
                if (_cobranca.UsuarioResponsavel != null)
                {
                    _unit.GetRepUsuarioCobranca().Delete(_cobranca.UsuarioResponsavel);
                }

                if (responsavelId != null)
                {
                    RepUsuario repUsuario = _unit.GetRepUsuario();
                    UsuarioCobranca usuarioCobranca = null;

                    Usuario usuario = repUsuario.GetUsuarioWithIncludes(responsavelId.Value);

                    // Uses the first phone and first email, or empty strings, and the billing
                    // address or an empty Endereco. TipoAssociacao is Associado when an
                    // association without DataFim exists. CategoriaAssociado takes the id from
                    // that open association, otherwise from the open non-associate relation.
                    usuarioCobranca = new UsuarioCobranca
                    {
                        LoginUsuario = usuario.Login,
                        Nome = usuario.Nome,
                        TelefoneNumero = usuario.Telefones.Any() ? usuario.Telefones.First().Numero : "",
                        TelefoneDDI = usuario.Telefones.Any() ? usuario.Telefones.First().TelefoneDDI : "",
                        TelefoneDDD = usuario.Telefones.Any() ? usuario.Telefones.First().TelefoneDDD : "",
                        Email = usuario.Emails.Any() ? usuario.Emails.First().Descricao : "",
                        EnderecoCobranca = (usuario.Enderecos.FirstOrDefault(x => x.DeCobranca) ?? new Endereco()).ConvertChilds<EnderecoCobranca>(),
                        TipoAssociacao = (usuario.RelUsuarioAssociado.FirstOrDefault(p => p.DataFim == null)) != null ? TipoAssociacao.Associado : TipoAssociacao.NaoAssociado,
                        CategoriaAssociado = (usuario.RelUsuarioAssociado.FirstOrDefault(p => p.DataFim == null)) != null ? (usuario.RelUsuarioAssociado.FirstOrDefault(p => p.DataFim == null).Associado.Id) : (usuario.RelUsuarioNaoAssociado.FirstOrDefault(p => p.DataFim == null).NaoAssociado.Id)
                    };
                    _cobranca.UsuarioResponsavel = usuarioCobranca;
                }
                
                _unit.GetRepCobranca().Update(_cobranca);
                _unit.GetRepCobranca().SaveChanges();

            }
           
        }

        /// <summary>
        /// Regenerates the payment without the due-date check and returns this for chaining, as in
        /// GerarNovo().Processar().
        /// </summary>
        public PagamentoBoleto GerarNovo()
        {
            GerarPagamento();
            return this;
        }

        /// <summary>
        /// If the existing payment is unpaid it is deactivated; if it is settled, an error is added
        /// and nothing else happens. Otherwise the old Recebivel, Itau remittance details and
        /// payment are deleted and a new active Boleto is added and saved. A zero-value charge is
        /// then settled immediately; any other charge moves to EmProcessamento.
        /// </summary>
        private void GerarPagamento()
        {
            try
            {
                var pagAntigo = _cobranca.Pagamento;
                if (pagAntigo != null)
                {
                    // A payment counts as settled when it has a Recebivel or the charge is already
                    // Paga.
                    if (pagAntigo.Recebivel == null && _cobranca.StatusCobranca != StatusCobranca.Paga)
                    {
                        pagAntigo.Ativo = false;
                        _unit.GetRepPagamento().Update(pagAntigo);
                    }
                    else
                    {
                        UError.AddMessage("O pagamento desta cobrança já foi efetuado. Cobrança não poderá ser alterada.");
                    }
                }

                if (!UError.HasErrors())
                {
                    if (_cobranca.Pagamento != null)
                    {
                        if (_cobranca.Pagamento.Recebivel != null)
                        {
                            // The Recebivel and Itau remittance details are deleted before the
                            // payment they belong to.
                            _unit.GetRepRecebivel().Delete(_cobranca.Pagamento.Recebivel);
                        }
                        var boleto = _unit.GetRepBoleto().GetBoletoByCobrancaId(_cobranca.Id);
                        if (boleto != null && boleto.DetalheRemessaItau != null && boleto.DetalheRemessaItau.Count > 0)
                        {
                            var repDetalhesItau = _unit.GetRepDetalheRemessaItau();
                            boleto.DetalheRemessaItau.ToList().ForEach(repDetalhesItau.Delete);
                        }
                        
                        _unit.GetRepPagamento().Delete(_cobranca.Pagamento);
                    }

                    _pagamento = new Boleto(_cobranca)
                    {
                        Ativo = true,
                        BeneficiarioBoleto = _beneficiarioBoleto,
                        CedenteBoleto = _cedenteBoleto,
                        OpcaoPagamento = OpcaoPagamento.BOLETO,
                        DataTransacao = DateTime.Now
                    };
                    _unit.GetRepPagamento().Add(_pagamento);

                    // Saved before settlement because DarBaixa reads the new payment from
                    // _cobranca.Pagamento.
                    _cobranca.Pagamento = _pagamento;
                    _unit.GetRepCobranca().Update(_cobranca);
                    _unit.GetRepCobranca().SaveChanges();

                    if (_cobranca.ValorLiquido == decimal.Zero)
                    {
                        // Zero-value charges are closed at once as a MANUAL settlement dated now.
                        DarBaixa("Baixa automática devido o valor da cobranca ser R$0,00.");
                    }
                    else
                    {
                        //Em processamento
                        _cobranca.StatusCobranca = StatusCobranca.EmProcessamento;
                    }

                    _cobranca.DataAtualizacao = DateTime.Now;

                    // This second save also persists the Recebivel that DarBaixa built, since that
                    // overload does not save.
                    _unit.GetRepCobranca().Update(_cobranca);
                    _unit.GetRepCobranca().SaveChanges();
                    if (!UError.HasErrors())
                    {
                        // The log is written only when no error occurred, through a separate
                        // UnitOfWork.
                        GerenciadorFinanceiro.AddLogBoleto(_cobranca.Id, 0, "Log de solicitação de Pagamento adicionado com sucesso");
                    }
                }
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// Saves right after the bank service returns. If it throws, the message goes to UError and
        /// _boleto stays null, so RetornoPagamento then throws.
        /// </summary>
        private void GerarBoleto()
        {
            try
            {
                _boleto = _service.GerarBoleto(_cobranca, _pagamento);
                _unit.GetRepCobranca().SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }

        /// <summary>
        /// Same as GerarBoleto, but passes the beneficiary's sandbox flag and the stored hash to
        /// PagSeguro.
        /// </summary>
        private void GeararBoletoPagSeguro()
        {
            try
            {
                _boletoPagSeguro = _servicePagSeguro.GerarBoleto(_cobranca, _pagamento, _beneficiarioBoleto.IsSandbox, _hash);
                _unit.GetRepCobranca().SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }
         
        /// <summary>
        /// Manual settlement with the charge's own figures. It relies on a later SaveChanges on the
        /// same unit.
        /// </summary>
        public void DarBaixa(string obs)
        {
            GerenciadorFinanceiro.FinalizarCobranca(_unit, _cobranca, obs);
        }

        /// <summary>
        /// The values given overwrite the charge's discount and net value, and the Recebivel
        /// discount is recorded as zero.
        /// </summary>
        public void DarBaixaManual(decimal desconto, decimal valor, DateTime data, string obs, OpcaoPagamento? opcao = null, string atendente = null)
        {
            GerenciadorFinanceiro.FinalizarCobranca(_unit, _cobranca, TipoBaixa.MANUAL, desconto, valor, data, obs, opcao, atendente);
        }

        /// <summary>
        /// Automatic settlement. A zero discount is derived from the charge's net value minus
        /// valor.
        /// </summary>
        public void DarBaixaAutomatico(decimal desconto, decimal valor, DateTime data, string obs)
        {
            GerenciadorFinanceiro.FinalizarCobranca(_unit, _cobranca, TipoBaixa.AUTOMATICO, desconto, valor, data, obs);
        }

        /// <summary>
        /// Manual settlement that writes the charge's own discount and net value back onto it.
        /// </summary>
        public void DarBaixaManualValorTotal(DateTime data, string obs)
        {
            GerenciadorFinanceiro.FinalizarCobranca(_unit, _cobranca, TipoBaixa.MANUAL, _cobranca.ValorDesconto, _cobranca.ValorLiquido, data, obs);
        }

        /// <summary>
        /// Example: net 100 and discount 10 keep 10, while a zero discount becomes 100 - 100 = 0.
        /// </summary>
        public void DarBaixaAutomaticoValorTotal(DateTime data, string obs = null)
        {
            GerenciadorFinanceiro.FinalizarCobranca(_unit, _cobranca, TipoBaixa.AUTOMATICO, _cobranca.ValorDesconto, _cobranca.ValorLiquido, data, obs);
        }

        /// <summary>
        /// True only for a paid charge that has not been emailed and whose UsuarioCobranca has a
        /// non-blank email.
        /// </summary>
        public bool ShouldSendEmail()
        {
            return _cobranca.StatusCobranca == StatusCobranca.Paga && !_cobranca.HasSentEmail && !string.IsNullOrWhiteSpace(_cobranca.UsuarioCobranca.Email);                
        }

        /// <summary>
        /// Marks the charge as emailed and saves it, so ShouldSendEmail returns false from then on.
        /// </summary>
        public void SentEmail()
        {
            _cobranca.HasSentEmail = true;
            _unit.GetRepCobranca().Update(_cobranca);
            _unit.GetRepCobranca().SaveChanges();
        }
    }


    #endregion

}
