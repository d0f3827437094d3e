/*
 * Builds boleto and card payment objects for one generated annuity and keeps its charge record in
 * step. The boleto, card and charge paths all read the annuity's category deadline list, filtered
 * by the payer's category and sorted by date, to pick a price tier and, for boletos, a due date.
 * The card paths first call GetOrCreateCobranca, which either creates a charge, saves it and links
 * its token to the annuity, or loads the charge already linked by that token. The payer snapshot
 * and user are built lazily on first read and then cached. Failures while creating or
 * recalculating a charge are passed to UError.AddMessage instead of being thrown.
 */
using Business.Financeiro;
using Business.Financeiro.ServicosBoleto;
using Business.Financeiro.ServicosCartao;
using Business.Utils;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using System;
using System.Linq;

namespace Business.Financeiro
{
    public class GerenciadorFinanceiroParaAnuidade
    {

        /// <summary>
        /// Caller's unit of work, used for every update and save except the insert of a new charge,
        /// which runs in its own unit.
        /// </summary>
        private readonly UnitOfWork _unit;
        private AnuidadeGerada _anuidade;
        private Usuario _user;
        protected UsuarioCobranca _userCobranca;
        /// <summary>
        /// Falls back to the annuity's own user when the constructor got none, and caches it.
        /// </summary>
        public Usuario Usuario { get { return _user ?? (_user = _anuidade.Usuario); } }
        /// <summary>
        /// Built once from Usuario on first read; GetOrCreateCobranca assigns it to each charge it
        /// creates.
        /// </summary>
        public UsuarioCobranca UsuarioCobranca { get { return _userCobranca ?? (_userCobranca = CreateUsuarioCobranca()); } }

        /// <summary>
        /// Defaults that the constructor overwrites; they are stamped on new charges as AplicacaoId
        /// and OrigemCobranca.
        /// </summary>
        private readonly int APP_ANUIDADE_ID = 1;
        private readonly string APP_ANUIDADE_NOME = "Anuidade";

        /// <summary>
        /// Copied onto new charges only when non-empty.
        /// </summary>
        public string _atendente { get; set; }


        public GerenciadorFinanceiroParaAnuidade(UnitOfWork unit, AnuidadeGerada inscricao, Usuario user = null, int appId = 1,
                                                string appNome = "Anuidade", string atendente = null)
        {
            _anuidade = inscricao;
            _user = user;
            _unit = unit;
            APP_ANUIDADE_ID = appId;
            APP_ANUIDADE_NOME = appNome;

            // A null or empty attendant leaves the property null, so new charges get no attendant.
            if (!String.IsNullOrEmpty(atendente))
            {
                _atendente = atendente;
            }
        }

        /// <summary>
        /// Uses the charge already attached to the annuity and creates T through its parameterless
        /// constructor, as every overload here does.
        /// </summary>
        public PagamentoBoleto ComBoleto<T>() where T : IBancoService
        {
            Cobranca cobranca = _anuidade.Cobranca;
            CedenteBoleto cedente = GenerateCedenteBoleto();
            BeneficiarioBoleto beneficiario = _anuidade.BeneficiariosBoletoAnuidade.BeneficiarioBoleto;
            // Keeps a manually edited charge as it is; otherwise CalculateValueBoleto overwrites
            // its values and saves them before the payment is built.
            if (!cobranca.ManuallyEdited)
                CalculateValueBoleto(cobranca);
            T servico = Activator.CreateInstance<T>();
            return new PagamentoBoleto(_unit, cobranca, cedente, beneficiario, servico);
        }

        /// <summary>
        /// PagSeguro variant: no recalculation, the beneficiary is the first active one in the
        /// annuity's list, and the hash is passed through.
        /// </summary>
        public PagamentoBoleto ComBoleto<T>(string hash) where T : IPagSeguroService
        {
            Cobranca cobranca = _anuidade.Cobranca;
            CedenteBoleto cedente = GenerateCedenteBoleto();
            T servico = Activator.CreateInstance<T>();
            return new PagamentoBoleto(_unit, cobranca, cedente,
                                        _anuidade.Anuidade.BeneficiariosBoletoAnuidade.Where(x => x.StatusAtivo).FirstOrDefault().BeneficiarioBoleto,
                                        servico, hash);
        }

        /// <summary>
        /// Método que retorna pagamento com os valores manuais
        /// </summary>
        public PagamentoCartao ComCartao<T>(CedenteCartao cedenteCartao, string codSeguranca, decimal? valorAReceber = null)
                                            where T : IBancoCartao
        {
            // Deferred query, so it is evaluated again at each use below; the sort puts the
            // earliest deadline first.
            var prazos = _anuidade.Anuidade.AnuidadeCategoriaPrazos.
                        Where(x => x.CategoriaAssociado == _anuidade.
                        Cobranca.UsuarioCobranca.CategoriaAssociado).OrderBy(x => x.Prazo);
            // The latest deadline, whose price becomes ValorBruto if a new charge has to be
            // created.
            AnuidadeCategoriaPrazo prazoAtual = prazos.LastOrDefault();
            Cobranca cobranca = GetOrCreateCobranca(prazoAtual);
            if (!valorAReceber.HasValue)
            {
                var dataAtual = DateTime.Today;
                // Picks the earliest deadline not yet passed; with deadlines 10 and 40 days away,
                // the 10-day tier is used. First throws when every deadline is in the past.
                AnuidadeCategoriaPrazo prazo = prazos.First(x => x.Prazo >= dataAtual);
                // Amount sent to the card service when the caller gives none: tier price 500,
                // credit 50 and discount 20 give 430.
                valorAReceber = prazo.ValorGarnezo - cobranca.ValorCredito - cobranca.ValorDesconto;
            }

            cobranca.ValorLiquido = cobranca.ValorBruto - cobranca.ValorCredito - cobranca.ValorDesconto;
            cobranca.ValorDesconto = cobranca.ValorBruto - cobranca.ValorLiquido;
            T servico = Activator.CreateInstance<T>();
            return new PagamentoCartao(_unit, cobranca, cedenteCartao, codSeguranca,
                _anuidade.Anuidade.BeneficiariosCartaoAnuidade.Where(x => x.StatusAtivo).FirstOrDefault().BeneficiarioCartao,
                servico, valorAReceber.Value);
        }

        /// <summary>
        /// Método que retorna pagamento com os valores e segurança
        /// </summary>
        public PagamentoCartao ComCartao<T>(bool isSandbox, string hashPagSeguro, CedenteCartao cedenteCartao,
                                    string codSeguranca, decimal? valorAReceber = null)
            where T : IPagSeguroCartao
        {
            // Same steps as the other card overload, but it also passes the sandbox flag and the
            // PagSeguro hash to PagamentoCartao.
            var prazos = _anuidade.Anuidade.AnuidadeCategoriaPrazos.
                        Where(x => x.CategoriaAssociado == _anuidade.
                        Cobranca.UsuarioCobranca.CategoriaAssociado).OrderBy(x => x.Prazo);
            AnuidadeCategoriaPrazo prazoAtual = prazos.LastOrDefault();
            Cobranca cobranca = GetOrCreateCobranca(prazoAtual);
            if (!valorAReceber.HasValue)
            {
                var dataAtual = DateTime.Today;
                AnuidadeCategoriaPrazo prazo = prazos.First(x => x.Prazo >= dataAtual);
                valorAReceber = prazo.ValorGarnezo - cobranca.ValorCredito - cobranca.ValorDesconto;
            }

            cobranca.ValorLiquido = cobranca.ValorBruto - cobranca.ValorCredito - cobranca.ValorDesconto;
            cobranca.ValorDesconto = cobranca.ValorBruto - cobranca.ValorLiquido;
            T servico = Activator.CreateInstance<T>();
            return new PagamentoCartao(_unit, cobranca, cedenteCartao, codSeguranca,
                _anuidade.Anuidade.BeneficiariosCartaoAnuidade.Where(x => x.StatusAtivo).FirstOrDefault().BeneficiarioCartao,
                    servico, valorAReceber.Value, isSandbox, hashPagSeguro);
        }


        /// <summary>
        /// Returns the charge linked to the annuity by token, creating and linking one first if no
        /// token is set.
        /// </summary>
        public Cobranca GetOrCreateCobranca(AnuidadeCategoriaPrazo categoriaPrazo)
        {
            Cobranca cobranca;
            if (String.IsNullOrEmpty(_anuidade.TokenCobranca))
            {
                cobranca = new Cobranca
                {
                    UsuarioCobranca = UsuarioCobranca,
                    OrigemCobranca = APP_ANUIDADE_NOME,
                    AplicacaoId = APP_ANUIDADE_ID,
                    DescricaoCobranca = _anuidade.Anuidade.Descricao,
                    ValorBruto = categoriaPrazo != null ? categoriaPrazo.ValorGarnezo : 0,
                    Inativa = false,
                    DataCadastro = DateTime.Now,
                    DataAtualizacao = DateTime.Now,
                    StatusCobranca = StatusCobranca.AguardandoPagamento,
                };

                if(!String.IsNullOrEmpty(_atendente)){
                    cobranca.Atendente = _atendente;
                }
                try
                {
                    // The new charge is committed in its own unit before the log entry refers to
                    // cobranca.Id.
                    using (var unit = new UnitOfWork())
                    {
                        var repCobranca = unit.GetRepCobranca();
                        repCobranca.Add(cobranca);
                        repCobranca.SaveChanges();
                        var gFin = new GerenciadorFinanceiro(unit);
                        gFin.CreateLog(cobranca.Id, 0, "Log de Adicionar Cobrança criado com sucesso", "");
                    }
                    // Stores the token on the annuity, so later calls load this charge instead of
                    // creating another.
                    _anuidade.TokenCobranca = cobranca.TokenCobranca;
                    //Atualizar anuidade
                    _unit.GetRepAnuidadeGerada().Update(_anuidade);
                }
                catch (Exception e)
                {
                    // The exception is not rethrown; the message is queued with UError and the
                    // method carries on.
                    UError.AddMessage(e.Message);
                }
            }
            else
            {
                // Looks up the linked charge through the caller's unit; First throws if no charge
                // has that token.
                cobranca = _unit.GetRepCobranca().First(x => x.TokenCobranca == _anuidade.TokenCobranca);
            }
            // Commits the annuity update on the caller's unit in both branches.
            _unit.SaveChanges();
            return cobranca;
        }


        /// <summary>
        /// Takes the category from the user's open associate link, which is the one without
        /// DataFim.
        /// </summary>
        private CedenteBoleto GenerateCedenteBoleto()
        {
            CedenteBoleto cedente = new CedenteBoleto();
            var dataAtual = DateTime.Today;
            var prazos = _anuidade.Anuidade.AnuidadeCategoriaPrazos.
                Where(x => x.CategoriaAssociado == _anuidade.
                Usuario.RelUsuarioAssociado.FirstOrDefault(y => !y.DataFim.HasValue).AssociadoId).OrderBy(x => x.Prazo).ToList();
            // Earliest deadline not yet passed, or else the last one. It is null only when the
            // category has no deadlines.
            var prazoAtual = prazos.FirstOrDefault(x => x.Prazo >= dataAtual) ?? prazos.LastOrDefault();
            if (prazoAtual == null)
            {
                Business.Utils.UError.AddMessage("O prazo para emissão do boleto expirou.");
                return null;
            }
            var vencimentoSolicitado = dataAtual.AddDays(3);
            // Due date is three days out, capped at the deadline. With the deadline 10 days away
            // it is today plus 3; with it 1 day away it is the deadline itself.
            var dataVencimento = vencimentoSolicitado <= prazoAtual.Prazo ? vencimentoSolicitado : prazoAtual.Prazo;
            cedente.DataVencimento = dataVencimento;
            var txt = _anuidade.Cobranca.DescricaoCobranca;
            // Shortens long charge descriptions to fit the boleto instruction line.
            cedente.Instrucao1 = (txt.Length > 60) ? txt.Substring(0, 59) : txt;
            return cedente;
        }


        /// <summary>
        /// Takes a snapshot of the user for billing. It uses the first phone and email, or empty
        /// strings if there are none, and the address flagged DeCobranca, or an empty Endereco,
        /// converted by ConvertChilds.
        /// </summary>
        private UsuarioCobranca CreateUsuarioCobranca()
        {
            UsuarioCobranca userCobranca = new UsuarioCobranca
            {
                LoginUsuario = Usuario.Login,
                Nome = Usuario.Nome,
                TelefoneNumero = Usuario.Telefones != null && Usuario.Telefones.Any() ? Usuario.Telefones.First().Numero : "",
                TelefoneDDI = Usuario.Telefones != null && Usuario.Telefones.Any() ? Usuario.Telefones.First().TelefoneDDI : "",
                TelefoneDDD = Usuario.Telefones != null && Usuario.Telefones.Any() ? Usuario.Telefones.First().TelefoneDDD : "",
                Email = Usuario.Emails != null && Usuario.Emails.Any() ? Usuario.Emails.First().Descricao : "",
                EnderecoCobranca = ServiceUtils.ConvertChilds<EnderecoCobranca>(Usuario.Enderecos == null || !Usuario.Enderecos.Any()
                                                                                    ? new Endereco()
                                                                                    : Usuario.Enderecos.FirstOrDefault(x => x.DeCobranca) ?? new Endereco()),
                TipoAssociacao = Usuario.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? TipoAssociacao.Associado : TipoAssociacao.NaoAssociado,
                CategoriaAssociado = Usuario.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null
                                    ? Usuario.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue).AssociadoId
                                    : Usuario.RelUsuarioNaoAssociado.FirstOrDefault(p => !p.DataFim.HasValue).NaoAssociadoId,
            };
            return userCobranca;
        }

        /// <summary>
        /// Recomputes only charges with a positive net value; any other charge has its net value
        /// set to zero.
        /// </summary>
        private void CalculateValueBoleto(Cobranca cobranca)
        {
            try
            {
                if (cobranca.ValorLiquido > 0)
                {
                    var dataAtual = DateTime.Today;
                    var prazos = _anuidade.Anuidade.AnuidadeCategoriaPrazos.
                        Where(x => x.CategoriaAssociado == _anuidade.
                        Usuario.RelUsuarioAssociado.FirstOrDefault(y => !y.DataFim.HasValue).AssociadoId).OrderBy(x => x.Prazo).ToList();
                    var prazoAtual = prazos.FirstOrDefault(x => x.Prazo >= dataAtual) ?? prazos.LastOrDefault();

                    if (prazoAtual != null)
                    {
                        // Example: gross 600, tier price 500 and credit 100 give discount 100 and
                        // net 400.
                        cobranca.ValorLiquido = prazoAtual.ValorGarnezo;
                        cobranca.ValorDesconto = cobranca.ValorBruto - cobranca.ValorLiquido;
                        //Caps de valores
                        cobranca.ValorLiquido -= cobranca.ValorCredito;
                    }
                }
                else
                {
                    cobranca.ValorLiquido = 0;
                }
                // Saves in both branches, whether the net value was recomputed or zeroed.
                _unit.GetRepCobranca().Update(cobranca);
                _unit.SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }
    }
}
