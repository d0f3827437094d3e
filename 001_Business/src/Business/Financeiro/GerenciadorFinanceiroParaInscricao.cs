/*
 * Builds the charge (Cobranca) for one event registration (Inscricao), prices it from the event's
 * deadline categories, and wraps it in a boleto or card payment object. Each ComBoleto or
 * ComCartao overload first calls GetOrCreateCobranca. That method either creates and stores a new
 * charge and writes its token onto the registration, or loads the charge already linked by that
 * token. The price is then derived from the deadline categories that match the registration's
 * association type and category, minus the coupon percentage. The methods share the injected
 * UnitOfWork and registration, plus a lazily loaded user and billing user.
 */
using System;
using System.Linq;
using Business.Financeiro.ServicosBoleto;
using Business.Financeiro.ServicosCartao;
using Business.Utils;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Data.Entities.Global;

namespace Business.Financeiro
{
    public class GerenciadorFinanceiroParaInscricao
    {
        private readonly UnitOfWork _unit;
        private readonly Inscricao _inscricao;
        private Usuario _user;
        /// <summary>
        /// The constructor's appId argument replaces this default; both stamp new charges as
        /// AplicacaoId.
        /// </summary>
        private readonly int APP_EVENTO_ID = 5;
        private readonly string APP_EVENTO_NOME = "Eventos";
        protected UsuarioCobranca _userCobranca;



        /// <summary>
        /// Loaded on first access by the registration's login through a separate UnitOfWork rather
        /// than _unit, then cached. A user passed to the constructor skips the lookup.
        /// </summary>
        public Usuario Usuario => _user ?? (_user = new UnitOfWork().GetRepUsuario().GetUsuarioByLogin(_inscricao.UsuarioEvento.LoginUsuario));

        /// <summary>
        /// Built once on first access. Only a newly created charge reads it.
        /// </summary>
        public UsuarioCobranca UsuarioCobranca => _userCobranca ?? (_userCobranca = CreateUsuarioCobranca());

        /// <summary>
        /// When set, GetOrCreateCobranca copies it onto the charge in both of its branches. For
        /// on-site registration events, an attendant on the charge changes the boleto due date and
        /// whether pricing applies.
        /// </summary>
        public string _atendente { get; set; }

        public GerenciadorFinanceiroParaInscricao(UnitOfWork unit, Inscricao inscricao, Usuario user = null, int appId = 5, string appNome = "Eventos", string atendente = null)
        {
            _inscricao = inscricao;
            _user = user;
            _unit = unit;
            APP_EVENTO_ID = appId;
            APP_EVENTO_NOME = appNome;
            // A null or empty attendant leaves the property unset, so an attendant stored on an
            // existing charge is kept.
            if (!string.IsNullOrEmpty(atendente))
            {
                _atendente = atendente;
            }
        }

        /// <summary>
        /// The charge is re-priced unless it was edited by hand, then the due date is worked out.
        /// The event needs an active boleto beneficiary, and the first active one is used. T is
        /// built through Activator, so it needs a public parameterless constructor.
        /// </summary>
        public PagamentoBoleto ComBoleto<T>() where T : IBancoService
        {
            var cobranca = GetOrCreateCobranca();

            var beneficiarioBoleto = _inscricao.Evento.BeneficiariosBoletoEvento.FirstOrDefault(x => x.StatusAtivo).BeneficiarioBoleto;
            if (!cobranca.ManuallyEdited)
            {
                CalculateValueBoleto(cobranca);
            }
            // If no deadline applies, this records a message in UError and returns null, and that
            // null goes into PagamentoBoleto as it is.
            var cedenteBoleto = GenerateCedenteBoleto(cobranca);
            var serviceBanco = (T)Activator.CreateInstance(typeof(T));
            return new PagamentoBoleto(_unit, cobranca, cedenteBoleto, beneficiarioBoleto, serviceBanco);
        }

        /// <summary>
        /// Follows the same steps as the bank overload and also passes the hash on to
        /// PagamentoBoleto.
        /// </summary>
        public PagamentoBoleto ComBoleto<T>(string hash) where T : IPagSeguroService
        {
            var cobranca = GetOrCreateCobranca();
            if (!cobranca.ManuallyEdited)
            {
                CalculateValueBoleto(cobranca);
            }
            var cedenteBoleto = GenerateCedenteBoleto(cobranca);
            var serviceBanco = (T)Activator.CreateInstance(typeof(T));
            var beneficiarioBoleto = _inscricao.Evento.BeneficiariosBoletoEvento.FirstOrDefault(x => x.StatusAtivo).BeneficiarioBoleto;
            return new PagamentoBoleto(_unit, cobranca, cedenteBoleto, beneficiarioBoleto, serviceBanco, hash);
        }

        /// <summary>
        /// A caller-supplied amount is used as given. Otherwise the amount comes from the earliest
        /// matching category whose deadline is today or later. First throws
        /// InvalidOperationException when there is none.
        /// </summary>
        public PagamentoCartao ComCartao<T>(CedenteCartao cedenteCartao, string codSeguranca, decimal? valorAReceber = null) where T : IBancoCartao
        {
            var cobranca = GetOrCreateCobranca();

            if (valorAReceber == null)
            {
                var cat =
                _inscricao.Evento.CategoriaPrazoEvento.Where(x => x.TipoAssociacao == _inscricao.TipoAssociacao && x.Categoria == _inscricao.CategoriaAssociado)
                    .OrderBy(x => x.Prazo).First(x => x.Prazo >= DateTime.Today);
                // Resets the net value to gross minus credit, dropping any earlier discount. For
                // example, gross 200 and credit 50 give 150. This method itself does not save the
                // charge.
                cobranca.ValorLiquido = cobranca.ValorBruto - cobranca.ValorCredito;
                valorAReceber = CalculaValorAPagar(cat.Valor, cobranca.ValorLiquido);
            }


            var beneficiarioCartao = _inscricao.Evento.BeneficiariosCartaoEvento.FirstOrDefault(x => x.StatusAtivo).BeneficiarioCartao;
            var serviceBanco = (T)Activator.CreateInstance(typeof(T));
            return new PagamentoCartao(_unit, cobranca, cedenteCartao, codSeguranca, beneficiarioCartao, serviceBanco, valorAReceber.Value);
        }

        /// <summary>
        /// Prices the amount the same way as the other card overload and also forwards the sandbox
        /// flag and the hash.
        /// </summary>
        public PagamentoCartao ComCartao<T>(bool isSandbox, string hashPagSeguro, CedenteCartao cedenteCartao, string codSeguranca, decimal? valorAReceber = null) where T : IPagSeguroCartao
        {
            var cobranca = GetOrCreateCobranca();

            if (valorAReceber == null)
            {
                var cat =
                _inscricao.Evento.CategoriaPrazoEvento.Where(x => x.TipoAssociacao == _inscricao.TipoAssociacao && x.Categoria == _inscricao.CategoriaAssociado)
                    .OrderBy(x => x.Prazo).First(x => x.Prazo >= DateTime.Today);
                cobranca.ValorLiquido = cobranca.ValorBruto - cobranca.ValorCredito;
                valorAReceber = CalculaValorAPagar(cat.Valor, cobranca.ValorLiquido);
            }



            var beneficiarioCartao = _inscricao.Evento.BeneficiariosCartaoEvento.FirstOrDefault(x => x.StatusAtivo).BeneficiarioCartao;
            var serviceBanco = (T)Activator.CreateInstance(typeof(T));
            return new PagamentoCartao(_unit, cobranca, cedenteCartao, codSeguranca, beneficiarioCartao, serviceBanco, valorAReceber.Value, isSandbox, hashPagSeguro);
        }

        /// <summary>
        /// Keeps only matching categories whose deadline is today or later, sorted by deadline, so
        /// the first one is the nearest deadline still open.
        /// </summary>
        private CedenteBoleto GenerateCedenteBoleto(Cobranca cobranca)
        {

            var cedenteBoleto = new CedenteBoleto();

            var hoje = DateTime.Today;
            var categorias =
                    _inscricao.Evento.CategoriaPrazoEvento.Where(x => x.TipoAssociacao == _inscricao.TipoAssociacao && x.Categoria == _inscricao.CategoriaAssociado && x.Prazo >= hoje)
                        .OrderBy(x => x.Prazo).ToList();

            if (categorias == null || categorias.Count == 0)
            {
                UError.AddMessage("O prazo para emissão do boleto expirou.");
                return null;
            }

            // For an on-site registration event without an attendant, a boleto needs at least two
            // remaining deadlines; with just one, none is issued.
            if (categorias.Count == 1 && _inscricao.Evento.InscricaoNoLocal && string.IsNullOrEmpty(cobranca.Atendente))
            {
                UError.AddMessage("O prazo para emissão do boleto expirou ou só existe uma categoria prazo para evento com inscrição no local");
                return null;
            }

            // An attendant at an on-site event issues a boleto that is due the same day.
            if (_inscricao.Evento.InscricaoNoLocal && !string.IsNullOrEmpty(cobranca.Atendente))
            {
                cedenteBoleto.DataVencimento = hoje;
            }
            else
            {
                var data3AFrente = hoje.AddDays(3);
                var dataCategoria = categorias.FirstOrDefault(x => x.Prazo >= hoje).Prazo;
                // The due date is the earlier of three days ahead and the nearest deadline. With
                // today as day 10, a deadline on day 11 gives day 11, and a deadline on day 20
                // gives day 13.
                var data = data3AFrente <= dataCategoria ? data3AFrente : dataCategoria;
                cedenteBoleto.DataVencimento = data;
            }

            var instrucao = cobranca.DescricaoCobranca;
            cedenteBoleto.Instrucao1 = instrucao.Length > 60 ? instrucao.Substring(0, 59) : instrucao;
            return cedenteBoleto;
        }
        /// <summary>
        /// Removes from the net value the part of the registration's gross not covered by the
        /// category price, then applies the coupon percentage. Gross 300 and category 200 leave
        /// 100; a net of 250 becomes 150; a 10% coupon then gives 135.00.
        /// </summary>
        private decimal CalculaValorAPagar(decimal valorCategoria, decimal liquidoCobranca)
        {
            var sobraDasCategorias = _inscricao.ValorBruto - valorCategoria;
            var valorSemAsCategorias = liquidoCobranca - sobraDasCategorias;
            var valor = CalculaCategoriaPorPorcentagemDesconto(valorSemAsCategorias, _inscricao.PorcentagemDescontoCupom);
            return valor;
        }
        private decimal CalculaCategoriaPorPorcentagemDesconto(decimal valorCategoria, decimal porcentagemDesconto)
        {
            // Math.Round on a decimal rounds midpoints to even. A 0% coupon only rounds the value,
            // and 100% gives 0.
            return Math.Round(valorCategoria - ((valorCategoria / 100) * porcentagemDesconto), 2);
        }
        private UsuarioCobranca CreateUsuarioCobranca()
        {
            var cobranca = new UsuarioCobranca()
            {
                LoginUsuario = Usuario.Login,
                Nome = Usuario.Nome
            };

            // The first phone and email are used, with empty strings when the user has none.
            cobranca.TelefoneNumero = Usuario.Telefones != null && Usuario.Telefones.Any() ? Usuario.Telefones.First().Numero : "";
            cobranca.TelefoneDDI = Usuario.Telefones != null && Usuario.Telefones.Any() ? Usuario.Telefones.First().TelefoneDDI : "";
            cobranca.TelefoneDDD = Usuario.Telefones != null && Usuario.Telefones.Any() ? Usuario.Telefones.First().TelefoneDDD : "";
            cobranca.Email = Usuario.Emails != null && Usuario.Emails.Any() ? Usuario.Emails.First().Descricao : "";

            // Uses the address marked DeCobranca, or a blank Endereco when there is no such
            // address or no addresses at all.
            var endereco = (Usuario.Enderecos != null && Usuario.Enderecos.Any()
                ? Usuario.Enderecos.FirstOrDefault(x => x.DeCobranca) ?? new Endereco()
                : new Endereco());
            cobranca.EnderecoCobranca = ServiceUtils.ConvertChilds<EnderecoCobranca>(endereco);

            // An open associate relation (no DataFim) makes the payer Profissional with that
            // AssociadoId. Otherwise the payer is Estudante, and an open non-associate relation
            // must exist to supply NaoAssociadoId.
            cobranca.TipoAssociacao = Usuario.RelUsuarioAssociado.FirstOrDefault(p => p.DataFim == null) != null ? TipoAssociacao.Profissional : TipoAssociacao.Estudante;
            cobranca.CategoriaAssociado = Usuario.RelUsuarioAssociado.FirstOrDefault(p => p.DataFim == null) != null ? Usuario.RelUsuarioAssociado.FirstOrDefault(p => p.DataFim == null).AssociadoId : Usuario.RelUsuarioNaoAssociado.FirstOrDefault(p => p.DataFim == null).NaoAssociadoId;

            return cobranca;
        }
        public Cobranca GetOrCreateCobranca()
        {
            Cobranca cobranca;
            // An empty token means the registration has no charge yet.
            if (string.IsNullOrEmpty(_inscricao.TokenCobranca))
            {
                cobranca = new Cobranca()
                {
                    UsuarioCobranca = UsuarioCobranca,
                    OrigemCobranca = APP_EVENTO_NOME,
                    AplicacaoId = APP_EVENTO_ID,
                    DescricaoCobranca = _inscricao.Evento.Descricao,
                    ValorBruto = _inscricao.ValorBruto,
                    ValorLiquido = _inscricao.ValorLiquido,
                    CodigoIdentificadorCupomDesconto = _inscricao.CodigoIdentificadorCupom,
                    Inativa = false,
                    DataCadastro = DateTime.Now,
                    DataAtualizacao = DateTime.Now,
                    StatusCobranca = StatusCobranca.Aguardando
                };

                if (!string.IsNullOrEmpty(_atendente))
                {
                    cobranca.Atendente = _atendente;
                }
                try
                {
                    // The new charge is saved through its own UnitOfWork so it has an Id for the
                    // log entry before the registration is touched.
                    using (var unit = new UnitOfWork())
                    {
                        var repCobranca = unit.GetRepCobranca();
                        repCobranca.Add(cobranca);
                        repCobranca.SaveChanges();

                        var ger = new GerenciadorFinanceiro(unit);
                        ger.CreateLog(cobranca.Id, 0, "Log de Adicionar Cobrança criado com sucesso", "");

                    }
                    // The token is read back from the saved charge and stored on the registration
                    // through _unit, which links later calls to this same charge.
                    _inscricao.TokenCobranca = cobranca.TokenCobranca;
                    _unit.GetRepInscricao().Update(_inscricao);
                }
                catch (Exception ex)
                {
                    // A failure here is only recorded. The charge is still returned even if it was
                    // never saved.
                    UError.AddMessage(ex.Message);
                }
            }
            else
            {
                // First throws if no stored charge carries the registration's token. A set
                // attendant overwrites the one stored on the charge.
                cobranca = _unit.GetRepCobranca().First(x => x.TokenCobranca == _inscricao.TokenCobranca);
                if (!string.IsNullOrEmpty(_atendente))
                {
                    cobranca.Atendente = _atendente;
                }
            }

            // Persists the registration update or the attendant change, since the existing charge
            // was loaded through _unit.
            _unit.SaveChanges();
            return cobranca;
        }
        private void CalculateValueBoleto(Cobranca cobranca)
        {
            try
            {
                // Pricing applies only when both the charge and the registration have a positive
                // net value. Otherwise the whole gross becomes discount.
                if (cobranca.ValorLiquido > 0 && _inscricao.ValorLiquido > 0)
                {
                    var hoje = DateTime.Today;
                    var categorias =
                        _inscricao.Evento.CategoriaPrazoEvento.Where(xx => xx.TipoAssociacao == _inscricao.TipoAssociacao && xx.Categoria == _inscricao.CategoriaAssociado && xx.Prazo >= hoje).OrderBy(x => x.Prazo).ToList();

                    // Every listed category is still open, so this picks the nearest one, and an
                    // empty list gives null. Outside on-site events a null category throws, and
                    // the catch records the message without saving.
                    var categoria = categorias.FirstOrDefault(x => x.Prazo >= hoje) ?? categorias.LastOrDefault();

                    if (_inscricao.Evento.InscricaoNoLocal)
                    {

                        // On-site events are priced only with more than one remaining deadline, or
                        // with exactly one when an attendant is set. Otherwise the charge keeps
                        // its values but is still saved.
                        if (categorias.Count > 1 || (categorias.Count == 1 && !string.IsNullOrEmpty(cobranca.Atendente)))
                        {
                            if (categoria != null)
                            {
                                cobranca.ValorLiquido = CalculaValorAPagar(categoria.Valor, _inscricao.ValorLiquido);

                                // The discount is whatever the gross exceeds net plus credit.
                                // Gross 300, net 135 and credit 0 give 165.
                                cobranca.ValorDesconto = cobranca.ValorBruto - cobranca.ValorLiquido - cobranca.ValorCredito;
                            }
                        }
                    }
                    else
                    {
                        cobranca.ValorLiquido = CalculaValorAPagar(categoria.Valor, _inscricao.ValorLiquido);
                        cobranca.ValorDesconto = cobranca.ValorBruto - cobranca.ValorLiquido - cobranca.ValorCredito;
                    }
                }
                else
                {
                    cobranca.ValorLiquido = 0;
                    cobranca.ValorDesconto = cobranca.ValorBruto - cobranca.ValorLiquido;
                }
                _unit.GetRepCobranca().Update(cobranca);
                _unit.SaveChanges();
                _unit.SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        private decimal GetDescontoBoleto()
        {
            // Percentage of the registration's gross taken from the first active boleto
            // beneficiary. Gross 300 with Desconto 5 gives 15, and no active beneficiary gives 0.
            var beneficiarioAtivo = _inscricao.Evento.BeneficiariosBoletoEvento.FirstOrDefault(x => x.StatusAtivo);
            if (beneficiarioAtivo != null)
                return (_inscricao.ValorBruto * (decimal)beneficiarioAtivo.Desconto / 100);
            return 0;
        }
    }
}
