/*
 * Gives one shared Entity Framework context and hands out repository and domain objects built on
 * it. Each getter creates its object the first time it is called and returns that same object
 * afterwards. Because every repository and domain gets the same `_context`, changes made through
 * any of them are written together by one `SaveChanges` call. The `Usuario` property finds the
 * caller from the headers of the current WCF web request and keeps the result. `Dispose` releases
 * the repositories and domains that were created, then the context, and `Return` runs a function
 * against the instance and disposes it afterwards.
 */
using Business.Domain;
using Data;
using System;

namespace Business
{
    /// <summary>
    /// Owns a single context and the objects built over it, so an instance is meant to be used for
    /// one batch of work and then disposed. The getters have no locking and the context is an
    /// Entity Framework context, which is not thread-safe, so an instance should be used by one
    /// thread at a time.
    /// </summary>
    public class UnitOfWork : IDisposable
    {
        /// <summary>
        /// The only context this class creates. Every getter below passes it to the object it
        /// builds, so all of them read and track entities in the same change tracker and share one
        /// identity map.
        /// </summary>
        private SgunEntities _context;


        //Repositorios
        private RepUsuario _repUsuario;
        /// <summary>
        /// Each repository field stays null until its getter is first called, and the null checks
        /// in Dispose depend on that to skip objects that were never built.
        /// </summary>
        private RepAplicacao _repAplicacao;
        private RepAssociados _repAssociado;
        private RepNaoAssociados _repNaoAssociado;
        private RepRelAssociado _repRelAssociado;
        private RepRelNaoAssociado _repRelNaoAssociado;
        private RepPerfilNavegacao _repPerfilNavegacao;
        private RepRecuperaSenha _repRecuperaSenha;
        private RepRegional _repRegional;
        private RepCidadeRegional _repCidadeRegional;
        private RepCobranca _repCobranca;
        private RepCobrancaErroSchedule _repCobrancaErroSchedule;
        private RepLogTransacao _repLogTransacao;
        private RepPagamento _repPagamento;
        private RepRecebivel _repRecebivel;
        private RepUsuarioCobranca _repUsuarioCobranca;
        private RepDetalheRemessaItau _repDetalheRemessaItau;
        private RepEvento _repEvento;
        private RepInscricao _repInscricao;
        private RepAnuidade _repAnuidade;
        private RepAnuidadeGerada _repAnuidadeGerada;
        private RepBeneficiarioBoleto _repBeneficiarioBoleto;
        private RepBeneficiarioCartao _repBeneficiarioCartao;        
        private RepAnuidadeCategoriaPrazo _repAnuidadeCategoriaprazo;
        private RepBeneficiariosBoletoAnuidade _repBeneficiarioBoletoAnuidade;
        private RepBeneficiariosCartaoAnuidade _repBeneficiarioCartaoAnuidade;
        private RepBeneficiariosBoletoEvento _repBeneficiariosBoletoEvento;
        private RepBeneficiariosCartaoEvento _repBeneficiariosCartaoEvento;
        private RepRepasseFebrasgoXml _repRepasseMelromexXml;
        private RepBeneficiarioBoletoInscricaoStatus _repBeneficiarioBoletoInscricaoStatus;
        private RepBeneficiarioBoletoAnuidadeGeradaStatus _repBeneficiarioBoletoAnuidadeGeradaStatus;
        private RepBeneficiarioCartaoInscricaoStatus _repBeneficiarioCartaoInscricaoStatus;
        private RepBeneficiarioCartaoAnuidadeGeradaStatus _repBeneficiarioCartaoAnuidadeGeradaStatus;
        private RepBoleto _repBoleto;
        private RepLocalEvento _repLocalEvento;        
        private RepCedenteBoleto _repCedenteBoleto;       
        private RepCedenteCartao _repCedenteCartao;
        private RepEnderecoCobranca _repEnderecoCobranca;
        private RepEnderecoEvento _repEnderecoEvento;
        private RepEndereco _repEndereco;

        //Dominios
        private CobrancaDomain _cobrancaDomain;
        /// <summary>
        /// Domain objects are cached the same way as the repositories and also receive the shared
        /// context, not a new one.
        /// </summary>
        private EventoDomain _eventoDomain;
        private UsuarioDomain _usuarioDomain;
        private BrindeDomain _brindeDomain;
        private RepProdutoBrinde _repProdutoBrinde;
        private AnuidadeDomain _anuidadeDomain;

        /// <summary>
        /// Filled lazily by GetRepEventoCategoriaPrazo and released in Dispose along with the
        /// domain objects.
        /// </summary>
        private RepEventoCategoriaPrazo _repEventoCategoriaPrazo;

        //**** Mobile ****
        private RepTelefone _repTelefone;
        /// <summary>
        /// The repositories in this group follow the same lazy pattern as those above: null until
        /// first requested, then reused for the life of the unit of work.
        /// </summary>
        private RepFormacao _repFormacao;
        private RepEmail _repEmail;
        private RepFaculdade _repFaculdade;
        private RepCartao _repCartao;
        private RepCnab _repCnab;
        private RepNotificacao _repNotificacao;
        private RepCupom _repCupom;
        private RepUsuarioEvento _repUsuarioEvento;
        private RepUsuarioLiberadoEvento _repUsuarioLiberadoEvento;
        private RepInstituicaoResidencia _repInstituicaoResidencia;
        private RepDestinatarioCupom _repDestinatarioCupom;
        private RepEmpresaCaderno _repEmpresaCaderno;
        private RepProtocoloCaderno _repProtocoloCaderno;
        private RepDoacao _repDoacao;
        private RepDoacaoLaboratorio _repDoacaoLaboratorio;
        private RepModeloCertificado _repModeloCertificado;
        private RepCargoUsuario _repCargoUsuario;
        private RepCargo _repCargo;
        private RepUsuarioMobile _repUsuarioMobile;
        private RepUsuarioObservacao _repUsuarioObservacao;
        private RepObservacoesLidas _repObservacaoesLidas;
        private RepUsuarioCredito _repUsuarioCredito;
        private RepUsuarioCreditoUtilizado _repUsuarioCreditoUtilizado;
        private RepAcompanhante _repAcompanhante;
        private RepLocalEventoMultiplo _repLocalEventoMultiplo;
        private RepEventoApcInscricao _repEventoApcInscricao;
        private RepTrabalho _repTrabalho;
        private RepHtmlContent _repHtmlContent;
        private RepImportTipoSanguineo _repImportTipoSanguineo;
        private RepAco _repAco;
        private RepAcoResultado _repAcoResultado;
        private RepEDISTeste _repEDISTeste;
        private RepImportacaoEstoque _repImportacaoEstoque;
        private RepEstoqueProduto _repEstoqueProduto;
        private RepImportaAnuidade _repImportaAnuidade;

        /// <summary>
        /// Creating the context here means a unit of work never shares its context with another
        /// unit of work; each `new UnitOfWork()` or `Create()` opens a separate change tracker.
        /// </summary>
        public UnitOfWork()
        {
            // SgunEntities is the context type every repository and domain below is built on.
            _context = new SgunEntities();
            // The logger is a lambda that ignores its string, so SQL and other messages passed to
            // Database.Log are dropped rather than written anywhere.
            _context.Database.Log = s => { }; // Desabilita o envio de mensagem do framework Entity
        }

        /// <summary>
        /// Static factory that does the same as the constructor. It reads well when chained with
        /// Return, for example `UnitOfWork.Create().Return(u =&gt; u.GetRepEvento())`, which builds
        /// the unit of work, runs the lambda and disposes it in a single expression.
        /// </summary>
        public static UnitOfWork Create()
        {
            return new UnitOfWork();
        }

        /// <summary>
        /// Cache for the Usuario property. It is set only when a lookup succeeds, so while it is
        /// null each read of Usuario tries the lookup again.
        /// </summary>
        private Data.Entities.Usuario _usuario;

        /// <summary>
        /// Returns the user tied to the current web request, or null when there is no WCF web
        /// operation context or when either header is missing or empty.
        /// </summary>
        public Data.Entities.Usuario Usuario
        {
            get
            {
                // WebOperationContext.Current is null outside a WCF web operation, for example in
                // a scheduled job or a console host, so in those cases the property returns
                // whatever is cached, normally null.
                if (_usuario == null && System.ServiceModel.Web.WebOperationContext.Current != null)
                {
                    // Header lookup on the incoming request collection returns null for a header
                    // that was not sent. The IsNullOrEmpty checks below treat a missing header and
                    // an empty one the same way.
                    var headers = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers;
                    // Both values are needed together, so a request carrying only one of them
                    // leaves the user null.
                    if (!string.IsNullOrEmpty(headers["guid"]) && !string.IsNullOrEmpty(headers["us_cookie"]))
                    {
                        // This takes two steps through the same cached repository. GetCookie
                        // resolves the guid and cookie pair to a record whose Id is then passed to
                        // GetUsuarioById. The user is loaded through the shared context, so edits
                        // to it are saved by SaveChanges.
                        _usuario = GetRepUsuario().GetUsuarioById(GetRepUsuario().GetCookie(headers["guid"], headers["us_cookie"]).Id);
                    }
                }
                // Once a user has been found, later reads return the same object without looking
                // at the headers again, even if the request changes.
                return _usuario;
            }
        }

        #region GetChamadasRepositori
        /// <summary>
        /// Exposes the shared context to callers that need direct queries. The repositories depend
        /// on it, so a caller should not dispose it. Dispose here does that. Changes made through
        /// it are committed by SaveChanges like any other.
        /// </summary>
        public SgunEntities GetContext()
        {
            return _context;
        }


        //*************************************************************************************************************************
        //* Repositorios
        //*************************************************************************************************************************

        public RepUsuario GetRepUsuario()
        {
            // The null-coalescing assignment builds the repository only on the first call. For
            // example, two calls in a row return the same RepUsuario, which is why the Usuario
            // property can call this method twice in one expression without creating two objects.
            _repUsuario = _repUsuario ?? new RepUsuario(_context);
            return _repUsuario;
        }

        public RepUsuarioObservacao GetRepUsuarioObservacao()
        {
            // Same lazy pattern: the first call creates the repository over `_context`, and later
            // calls return that instance.
            _repUsuarioObservacao = _repUsuarioObservacao ?? new RepUsuarioObservacao(_context);
            return _repUsuarioObservacao;
        }

        public RepObservacoesLidas GetRepObservacoesLidas()
        {
            _repObservacaoesLidas = _repObservacaoesLidas ?? new RepObservacoesLidas(_context);
            return _repObservacaoesLidas;
        }

        public RepUsuarioCobranca GetRepUsuarioCobranca()
        {
            _repUsuarioCobranca = _repUsuarioCobranca ?? new RepUsuarioCobranca(_context);
            return _repUsuarioCobranca;
        }

        /// <summary>
        /// Every repository getter works the same way, so a repository holds whatever state it
        /// keeps for as long as this unit of work lives.
        /// </summary>
        public RepAplicacao GetRepAplicacao()
        {
            _repAplicacao = _repAplicacao ?? new RepAplicacao(_context);
            return _repAplicacao;
        }

        public RepRegional GetRepRegional()
        {
            _repRegional = _repRegional ?? new RepRegional(_context);
            return _repRegional;
        }

        public RepCidadeRegional GetRepCidadeRegional()
        {
            _repCidadeRegional = _repCidadeRegional ?? new RepCidadeRegional(_context);
            return _repCidadeRegional;
        }

        /// <summary>
        /// This getter and GetNaoAssociados have no Rep prefix in their names, but they build and
        /// cache their repositories the same way as the others.
        /// </summary>
        public RepAssociados GetAssociados()
        {
            _repAssociado = _repAssociado ?? new RepAssociados(_context);
            return _repAssociado;
        }

        public RepNaoAssociados GetNaoAssociados()
        {
            _repNaoAssociado = _repNaoAssociado ?? new RepNaoAssociados(_context);
            return _repNaoAssociado;
        }

        /// <summary>
        /// Returns a RepRelAssociado despite the plural method name. It is cached in
        /// `_repRelAssociado`.
        /// </summary>
        public RepRelAssociado GetRepRelAssociados()
        {
            _repRelAssociado = _repRelAssociado ?? new RepRelAssociado(_context);
            return _repRelAssociado;
        }

        public RepRecuperaSenha GetRepRecuperaSenha()
        {
            _repRecuperaSenha = _repRecuperaSenha ?? new RepRecuperaSenha(_context);
            return _repRecuperaSenha;
        }

        public RepRelNaoAssociado GetRepRelNaoAssociados()
        {
            _repRelNaoAssociado = _repRelNaoAssociado ?? new RepRelNaoAssociado(_context);
            return _repRelNaoAssociado;
        }

        public RepPerfilNavegacao GetRepPerfilNavegacao()
        {
            _repPerfilNavegacao = _repPerfilNavegacao ?? new RepPerfilNavegacao(_context);
            return _repPerfilNavegacao;
        }

        //***************************************************************
        //*Pagamento
        //***************************************************************

        public RepCobranca GetRepCobranca()
        {
            // The payment-related repositories below share the context with the user repositories,
            // so a change to a user and a change to a charge can be committed in one SaveChanges
            // call.
            _repCobranca = _repCobranca ?? new RepCobranca(_context);
            return _repCobranca;
        }

        public RepCobrancaErroSchedule GetRepCobrancaErroSchedule()
        {
            // Created over the same context as GetRepCobranca, so any rows it adds are written by
            // the same SaveChanges call as the charges themselves.
            _repCobrancaErroSchedule = _repCobrancaErroSchedule ?? new RepCobrancaErroSchedule(_context);
            return _repCobrancaErroSchedule;
        }

        public RepLogTransacao GetRepLogTransacao()
        {
            _repLogTransacao = _repLogTransacao ?? new RepLogTransacao(_context);
            return _repLogTransacao;
        }

        public RepPagamento GetRepPagamento()
        {
            // Cached like the other payment repositories, so repeated calls within one unit of
            // work return the same instance.
            _repPagamento = _repPagamento ?? new RepPagamento(_context);
            return _repPagamento;
        }

        public RepRecebivel GetRepRecebivel()
        {
            _repRecebivel = _repRecebivel ?? new RepRecebivel(_context);
            return _repRecebivel;
        }

        public RepDetalheRemessaItau GetRepDetalheRemessaItau()
        {
            _repDetalheRemessaItau = _repDetalheRemessaItau ?? new RepDetalheRemessaItau(_context);
            return _repDetalheRemessaItau;
        }

        //*****************************************************************
        //* Evento
        //*****************************************************************

        public RepEvento GetRepEvento()
        {
            // Event repositories also receive `_context`, so an event loaded here and a
            // registration loaded through GetRepInscricao refer to tracked entities in the same
            // context.
            _repEvento = _repEvento ?? new RepEvento(_context);
            return _repEvento;
        }

        public RepEventoApcInscricao GetRepEventoApcInscricao()
        {
            _repEventoApcInscricao = _repEventoApcInscricao ?? new RepEventoApcInscricao(_context);
            return _repEventoApcInscricao;
        }

        public RepInscricao GetRepInscricao()
        {
            // Lazy creation: nothing is allocated for registrations unless the caller asks for
            // this repository.
            _repInscricao = _repInscricao ?? new RepInscricao(_context);
            return _repInscricao;
        }

        public RepAcompanhante GetRepAcompanhante()
        {
            _repAcompanhante = _repAcompanhante ?? new RepAcompanhante(_context);
            return _repAcompanhante;
        }

        //*********************************************************************
        //* Anuidade
        //*********************************************************************

        public RepAnuidade GetRepAnuidade()
        {
            // The annual-fee repositories follow the same pattern. A given repository is created
            // at most once per unit of work.
            _repAnuidade = _repAnuidade ?? new RepAnuidade(_context);
            return _repAnuidade;
        }

        public RepAnuidadeGerada GetRepAnuidadeGerada()
        {
            _repAnuidadeGerada = _repAnuidadeGerada ?? new RepAnuidadeGerada(_context);
            return _repAnuidadeGerada;
        }

        public RepBeneficiarioBoleto GetRepBeneficiarioBoleto()
        {
            _repBeneficiarioBoleto = _repBeneficiarioBoleto ?? new RepBeneficiarioBoleto(_context);
            return _repBeneficiarioBoleto;
        }

        public RepBeneficiarioCartao GetRepBeneficiarioCartao()
        {
            _repBeneficiarioCartao = _repBeneficiarioCartao ?? new RepBeneficiarioCartao(_context);
            return _repBeneficiarioCartao;
        }

        public RepBeneficiariosBoletoAnuidade GetRepBeneficiariosBoletoAnuidade()
        {
            _repBeneficiarioBoletoAnuidade = _repBeneficiarioBoletoAnuidade ?? new RepBeneficiariosBoletoAnuidade(_context);
            return _repBeneficiarioBoletoAnuidade;
        }

        public RepBeneficiariosCartaoAnuidade GetRepBeneficiariosCartaoAnuidade()
        {
            _repBeneficiarioCartaoAnuidade = _repBeneficiarioCartaoAnuidade ?? new RepBeneficiariosCartaoAnuidade(_context);
            return _repBeneficiarioCartaoAnuidade;
        }

        public RepBeneficiariosBoletoEvento GetRepBeneficiariosBoletoEvento()
        {
            _repBeneficiariosBoletoEvento = _repBeneficiariosBoletoEvento ?? new RepBeneficiariosBoletoEvento(_context);
            return _repBeneficiariosBoletoEvento;
        }

        public RepBeneficiariosCartaoEvento GetRepBeneficiariosCartaoEvento()
        {
            _repBeneficiariosCartaoEvento = _repBeneficiariosCartaoEvento ?? new RepBeneficiariosCartaoEvento(_context);
            return _repBeneficiariosCartaoEvento;
        }

        public RepAnuidadeCategoriaPrazo GetRepAnuidadeCategoriaPrazo()
        {
            _repAnuidadeCategoriaprazo = _repAnuidadeCategoriaprazo ?? new RepAnuidadeCategoriaPrazo(_context);
            return _repAnuidadeCategoriaprazo;
        }

        public RepRepasseFebrasgoXml GetRepRepasseFebrasgoXml()
        {
            // The cached field has a different name from the repository type, so Dispose refers to
            // it by that field name. Both refer to the same object.
            _repRepasseMelromexXml = _repRepasseMelromexXml ?? new RepRepasseFebrasgoXml(_context);
            return _repRepasseMelromexXml;
        }

        public RepBeneficiarioBoletoInscricaoStatus GetRepBeneficiarioBoletoInscricaoStatus()
        {
            _repBeneficiarioBoletoInscricaoStatus = _repBeneficiarioBoletoInscricaoStatus ?? new RepBeneficiarioBoletoInscricaoStatus(_context);
            return _repBeneficiarioBoletoInscricaoStatus;
        }

        public RepBeneficiarioBoletoAnuidadeGeradaStatus GetRepBeneficiarioBoletoAnuidadeGeradaStatus()
        {
            _repBeneficiarioBoletoAnuidadeGeradaStatus = _repBeneficiarioBoletoAnuidadeGeradaStatus ?? new RepBeneficiarioBoletoAnuidadeGeradaStatus(_context);
            return _repBeneficiarioBoletoAnuidadeGeradaStatus;
        }

        public RepBeneficiarioCartaoInscricaoStatus GetRepBeneficiarioCartaoInscricaoStatus()
        {
            _repBeneficiarioCartaoInscricaoStatus = _repBeneficiarioCartaoInscricaoStatus ?? new RepBeneficiarioCartaoInscricaoStatus(_context);
            return _repBeneficiarioCartaoInscricaoStatus;
        }

        public RepBeneficiarioCartaoAnuidadeGeradaStatus GetRepBeneficiarioCartaoAnuidadeGeradaStatus()
        {
            _repBeneficiarioCartaoAnuidadeGeradaStatus = _repBeneficiarioCartaoAnuidadeGeradaStatus ?? new RepBeneficiarioCartaoAnuidadeGeradaStatus(_context);
            return _repBeneficiarioCartaoAnuidadeGeradaStatus;
        }

        public RepBoleto GetRepBoleto()
        {
            // The boleto repository is cached and released like the repositories above it.
            _repBoleto = _repBoleto ?? new RepBoleto(_context);
            return _repBoleto;
        }

        //*****************************

        public RepLocalEvento GetRepLocalEvento()
        {
            // The getters in this group also share `_context`. The address repositories below are
            // released in Dispose, just before the domain objects.
            _repLocalEvento = _repLocalEvento ?? new RepLocalEvento(_context);
            return _repLocalEvento;
        }

        public RepCedenteBoleto GetRepCedenteBoleto()
        {
            _repCedenteBoleto = _repCedenteBoleto ?? new RepCedenteBoleto(_context);
            return _repCedenteBoleto;
        }

        public RepCedenteCartao GetRepCedenteCartao()
        {
            _repCedenteCartao = _repCedenteCartao ?? new RepCedenteCartao(_context);
            return _repCedenteCartao;
        }

        public RepEnderecoCobranca GetRepEnderecoCobranca()
        {
            _repEnderecoCobranca = _repEnderecoCobranca ?? new RepEnderecoCobranca(_context);
            return _repEnderecoCobranca;
        }

        public RepEnderecoEvento GetRepEnderecoEvento()
        {
            _repEnderecoEvento = _repEnderecoEvento ?? new RepEnderecoEvento(_context);
            return _repEnderecoEvento;
        }

        public RepEndereco GetRepEndereco()
        {
            _repEndereco = _repEndereco ?? new RepEndereco(_context);
            return _repEndereco;
        }


        //*************************************************************************************************************************
        //* Dominios
        //*************************************************************************************************************************

        public CobrancaDomain GetCobrancaDomain()
        {
            // Domain objects take the context directly rather than this unit of work. A domain
            // works on the same tracked entities as the repositories, not through them.
            _cobrancaDomain = _cobrancaDomain ?? new CobrancaDomain(_context);
            return _cobrancaDomain;
        }

        public EventoDomain GetEventoDomain()
        {
            _eventoDomain = _eventoDomain ?? new EventoDomain(_context);
            return _eventoDomain;
        }

        public UsuarioDomain GetUsuarioDomain()
        {
            _usuarioDomain = _usuarioDomain ?? new UsuarioDomain(_context);
            return _usuarioDomain;
        }

        public BrindeDomain GetBrindeDomain()
        {
            // Built over the shared context like the other domain objects and kept for later
            // calls.
            _brindeDomain = _brindeDomain ?? new BrindeDomain(_context);
            return _brindeDomain;
        }

        public AnuidadeDomain GetAnuidadeDomain()
        {
            _anuidadeDomain = _anuidadeDomain ?? new AnuidadeDomain(_context);
            return _anuidadeDomain;
        }

        public RepProdutoBrinde GetRepProdutoBrinde()
        {
            // Declared among the domain fields, but it is a repository created over `_context`
            // like the others.
            _repProdutoBrinde = _repProdutoBrinde ?? new RepProdutoBrinde(_context);
            return _repProdutoBrinde;
        }

        public RepEventoCategoriaPrazo GetRepEventoCategoriaPrazo()
        {
            // Cached in the field declared just after the domain fields.
            _repEventoCategoriaPrazo = _repEventoCategoriaPrazo ?? new RepEventoCategoriaPrazo(_context);
            return _repEventoCategoriaPrazo;
        }

        //*************************************************************************************************************************
        //* MOBILE
        //*************************************************************************************************************************

        public RepTelefone GetRepTelefone()
        {
            // Start of the group the source labels MOBILE. The getters are identical in form to
            // the ones above and draw on the same context.
            _repTelefone = _repTelefone ?? new RepTelefone(_context);
            return _repTelefone;
        }

        public RepFormacao GetRepFormacao()
        {
            _repFormacao = _repFormacao ?? new RepFormacao(_context);
            return _repFormacao;
        }

        public RepEmail GetRepEmail()
        {
            _repEmail = _repEmail ?? new RepEmail(_context);
            return _repEmail;
        }

        public RepFaculdade GetRepFaculdade()
        {
            _repFaculdade = _repFaculdade ?? new RepFaculdade(_context);
            return _repFaculdade;
        }

        public RepCartao GetRepCartao()
        {
            _repCartao = _repCartao ?? new RepCartao(_context);
            return _repCartao;
        }

        public RepCnab GetRepCnab()
        {
            // Cached after the first call like every other getter here.
            _repCnab = _repCnab ?? new RepCnab(_context);
            return _repCnab;
        }

        public RepNotificacao GetRepNotificacao()
        {
            _repNotificacao = _repNotificacao ?? new RepNotificacao(_context);
            return _repNotificacao;
        }

        public RepCupom GetRepCupom()
        {
            _repCupom = _repCupom ?? new RepCupom(_context);
            return _repCupom;
        }

        public RepUsuarioEvento GetRepUsuarioEvento()
        {
            _repUsuarioEvento = _repUsuarioEvento ?? new RepUsuarioEvento(_context);
            return _repUsuarioEvento;
        }

        public RepUsuarioLiberadoEvento GetRepUsuarioLiberadoEvento()
        {
            _repUsuarioLiberadoEvento = _repUsuarioLiberadoEvento ?? new RepUsuarioLiberadoEvento(_context);
            return _repUsuarioLiberadoEvento;
        }

        public RepInstituicaoResidencia GetRepInstituicaoResidencia()
        {
            _repInstituicaoResidencia = _repInstituicaoResidencia ?? new RepInstituicaoResidencia(_context);
            return _repInstituicaoResidencia;
        }

        public RepDestinatarioCupom GetRepDestinatarioCupom()
        {
            _repDestinatarioCupom = _repDestinatarioCupom ?? new RepDestinatarioCupom(_context);
            return _repDestinatarioCupom;
        }

        public RepEmpresaCaderno GetRepEmpresaCaderno()
        {
            _repEmpresaCaderno = _repEmpresaCaderno ?? new RepEmpresaCaderno(_context);
            return _repEmpresaCaderno;
        }

        public RepProtocoloCaderno GetRepProtocoloCaderno()
        {
            _repProtocoloCaderno = _repProtocoloCaderno ?? new RepProtocoloCaderno(_context);
            return _repProtocoloCaderno;
        }

        public RepDoacao GetRepDoacao()
        {
            _repDoacao = _repDoacao ?? new RepDoacao(_context);
            return _repDoacao;
        }

        public RepDoacaoLaboratorio GetRepDoacaoLaboratorio()
        {
            _repDoacaoLaboratorio = _repDoacaoLaboratorio ?? new RepDoacaoLaboratorio(_context);
            return _repDoacaoLaboratorio;
        }

        public RepModeloCertificado GetRepModeloCertificado()
        {
            _repModeloCertificado = _repModeloCertificado ?? new RepModeloCertificado(_context);
            return _repModeloCertificado;
        }

        public RepCargoUsuario GetRepCargoUsuario()
        {
            _repCargoUsuario = _repCargoUsuario ?? new RepCargoUsuario(_context);
            return _repCargoUsuario;
        }

        public RepCargo GetRepCargo()
        {
            _repCargo = _repCargo ?? new RepCargo(_context);
            return _repCargo;
        }

        /// <summary>
        /// These three fields sit next to their getters rather than with the other fields. Each is
        /// null until its getter runs.
        /// </summary>
        private RepUsuarioEmAtendimento _repUsuarioEmAtendimento;
        private RepUsuarioAtendimentoHistorico _repUsuarioAtendimentoHistorico;
        private RepAtividadeLog _repAtividadeLog;

        public RepUsuarioEmAtendimento GetRepUsuarioEmAtendimento()
        {
            // Returns the same instance on every call after the first.
            _repUsuarioEmAtendimento = _repUsuarioEmAtendimento ?? new RepUsuarioEmAtendimento(_context);
            return _repUsuarioEmAtendimento;
        }

        public RepUsuarioAtendimentoHistorico GetRepUsuarioAtendimentoHistorico()
        {
            _repUsuarioAtendimentoHistorico = _repUsuarioAtendimentoHistorico ?? new RepUsuarioAtendimentoHistorico(_context);
            return _repUsuarioAtendimentoHistorico;
        }

        public RepAtividadeLog GetRepAtividadeLog()
        {
            _repAtividadeLog = _repAtividadeLog ?? new RepAtividadeLog(_context);
            return _repAtividadeLog;
        }

        public RepUsuarioMobile GetRepUsuarioMobile()
        {
            _repUsuarioMobile = _repUsuarioMobile ?? new RepUsuarioMobile(_context);
            return _repUsuarioMobile;
        }

        public RepUsuarioCredito GetRepUsuarioCredito()
        {
            _repUsuarioCredito = _repUsuarioCredito ?? new RepUsuarioCredito(_context);
            return _repUsuarioCredito;
        }

        public RepUsuarioCreditoUtilizado GetRepUsuarioCreditoUtilizado()
        {
            _repUsuarioCreditoUtilizado = _repUsuarioCreditoUtilizado ?? new RepUsuarioCreditoUtilizado(_context);
            return _repUsuarioCreditoUtilizado;
        }

        public RepLocalEventoMultiplo GetRepLocalEventoMultiplo()
        {
            _repLocalEventoMultiplo = _repLocalEventoMultiplo ?? new RepLocalEventoMultiplo(_context);
            return _repLocalEventoMultiplo;
        }

        public RepTrabalho GetRepTrabalho()
        {
            _repTrabalho = _repTrabalho ?? new RepTrabalho(_context);
            return _repTrabalho;
        }

        /// <summary>
        /// Built lazily over `_context`, and released in Dispose when it was created.
        /// </summary>
        public RepImportaAnuidade GetRepImportaAnuidade()
        {
            _repImportaAnuidade = _repImportaAnuidade ?? new RepImportaAnuidade(_context);
            return _repImportaAnuidade;
        }

        public RepHtmlContent GetRepHtmlContent()
        {
            _repHtmlContent = _repHtmlContent ?? new RepHtmlContent(_context);
            return _repHtmlContent;
        }

        public RepImportTipoSanguineo GetRepImportTipoSanguineo()
        {
            _repImportTipoSanguineo = _repImportTipoSanguineo ?? new RepImportTipoSanguineo(_context);
            return _repImportTipoSanguineo;
        }

        public RepAco GetRepAco()
        {
            _repAco = _repAco ?? new RepAco(_context);
            return _repAco;
        }

        public RepAcoResultado GetRepAcoResultado()
        {
            _repAcoResultado = _repAcoResultado ?? new RepAcoResultado(_context);
            return _repAcoResultado;
        }

        /// <summary>
        /// Same lazy pattern over the shared context.
        /// </summary>
        public RepEDISTeste GetRepEDISTeste()
        {
            _repEDISTeste = _repEDISTeste ?? new RepEDISTeste(_context);
            return _repEDISTeste;
        }

        public RepImportacaoEstoque GetRepImportacaoEstoque()
        {
            _repImportacaoEstoque = _repImportacaoEstoque ?? new RepImportacaoEstoque(_context);
            return _repImportacaoEstoque;
        }

        public RepEstoqueProduto GetRepEstoqueProduto()
        {
            _repEstoqueProduto = _repEstoqueProduto ?? new RepEstoqueProduto(_context);
            return _repEstoqueProduto;
        }
        #endregion


        #region Dispose

        /// <summary>
        /// Set to true on the first call to Dispose(bool), whichever way it was called, so later
        /// calls do nothing.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Public entry point of the standard dispose pattern. It releases the managed objects,
        /// then tells the GC that the finalizer no longer needs to run for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the cached repositories and domains named below, then the context. When called
        /// with false, from the finalizer, it touches no other object, because those objects may
        /// already have been finalized. It only records that disposal happened.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes a second Dispose call harmless. For example, a `using` block around
            // a Return call disposes twice, and the second pass does nothing.
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Each null check skips an object whose getter was never called, so disposing
                    // a unit of work that only used GetRepEvento releases just that repository and
                    // the context.
                    if (_repUsuario != null)
                    {
                        _repUsuario.Dispose();
                    }
                    if (_repAplicacao != null)
                    {
                        _repAplicacao.Dispose();
                    }
                    if (_repAssociado != null)
                    {
                        _repAssociado.Dispose();
                    }
                    if (_repNaoAssociado != null)
                    {
                        _repNaoAssociado.Dispose();
                    }
                    if (_repRelAssociado != null)
                    {
                        _repRelAssociado.Dispose();
                    }
                    if (_repRelNaoAssociado != null)
                    {
                        _repRelNaoAssociado.Dispose();
                    }
                    if (_repPerfilNavegacao != null)
                    {
                        _repPerfilNavegacao.Dispose();
                    }
                    if (_repCidadeRegional != null)
                    {
                        _repCidadeRegional.Dispose();
                    }
                    if (_repRecuperaSenha != null)
                    {
                        _repRecuperaSenha.Dispose();
                    }
                    if (_repLogTransacao != null)
                    {
                        _repLogTransacao.Dispose();
                    }
                    if (_repCobranca != null)
                    {
                        _repCobranca.Dispose();
                    }
                    if(_repRegional != null)
                    {
                        _repRegional.Dispose();
                    }
                    if (_repPagamento != null)
                    {
                        _repPagamento.Dispose();
                    }
                    if (_repRecebivel != null)
                    {
                        _repRecebivel.Dispose();
                    }
                    if (_repUsuarioCobranca != null)
                    {
                        _repUsuarioCobranca.Dispose();
                    }
                    if (_repDetalheRemessaItau != null)
                    {
                        _repDetalheRemessaItau.Dispose();
                    }
                    if (_repEvento != null)
                    {
                        _repEvento.Dispose();
                    }
                    if (_repInscricao != null)
                    {
                        _repInscricao.Dispose();
                    }
                    if (_repAnuidade != null)
                    {
                        _repAnuidade.Dispose();
                    }
                    if (_repAnuidadeGerada != null)
                    {
                        _repAnuidadeGerada.Dispose();
                    }
                    if (_repBeneficiarioBoleto != null)
                    {
                        _repBeneficiarioBoleto.Dispose();
                    }
                    if (_repBeneficiarioBoletoAnuidade != null)
                    {
                        _repBeneficiarioBoletoAnuidade.Dispose();
                    }
                    if (_repBeneficiarioCartaoAnuidade != null)
                    {
                        _repBeneficiarioCartaoAnuidade.Dispose();
                    }            
                    if (_repAnuidadeCategoriaprazo != null)
                    {
                        _repAnuidadeCategoriaprazo.Dispose();
                    }
                    if (_repBeneficiariosBoletoEvento != null)
                    {
                        _repBeneficiariosBoletoEvento.Dispose();
                    }
                    if (_repBeneficiariosCartaoEvento != null)
                    {
                        _repBeneficiariosCartaoEvento.Dispose();
                    }
                    // This is the field the repasse XML getter fills.
                    if (_repRepasseMelromexXml != null)
                    {
                        _repRepasseMelromexXml.Dispose();
                    }
                    if (_repBeneficiarioBoletoInscricaoStatus != null)
                    {
                        _repBeneficiarioBoletoInscricaoStatus.Dispose();
                    }
                    if (_repBeneficiarioBoletoAnuidadeGeradaStatus != null)
                    {
                        _repBeneficiarioBoletoAnuidadeGeradaStatus.Dispose();
                    }
                    if (_repBeneficiarioCartaoInscricaoStatus != null)
                    {
                        _repBeneficiarioCartaoInscricaoStatus.Dispose();
                    }
                    if (_repBeneficiarioCartaoAnuidadeGeradaStatus != null)
                    {
                        _repBeneficiarioCartaoAnuidadeGeradaStatus.Dispose();
                    }
                    if (_repBoleto != null)
                    {
                        _repBoleto.Dispose();
                    }
                    if (_repLocalEvento != null)
                    {
                        _repLocalEvento.Dispose();
                    }                    
                    if (_repCedenteBoleto != null)
                    {
                        _repCedenteBoleto.Dispose();
                    }                    
                    if (_repCedenteCartao != null)
                    {
                        _repCedenteCartao.Dispose();
                    }
                    if (_repEnderecoCobranca != null)
                    {
                        _repEnderecoCobranca.Dispose();
                    }
                    if (_repEnderecoEvento != null)
                    {
                        _repEnderecoEvento.Dispose();
                    }
                    if (_repEndereco != null)
                    {
                        _repEndereco.Dispose();
                    }
                    // The domain objects are released after the repositories and before the
                    // context they were built on.
                    if (_cobrancaDomain != null)
                    {
                        _cobrancaDomain.Dispose();
                    }
                    if (_eventoDomain != null)
                    {
                        _eventoDomain.Dispose();
                    }
                    if (_usuarioDomain != null)
                    {
                        _usuarioDomain.Dispose();
                    }
                    if (_anuidadeDomain != null)
                    {
                        _anuidadeDomain.Dispose();
                    }
                    if (_repEventoCategoriaPrazo != null)
                    {
                        _repEventoCategoriaPrazo.Dispose();
                    }
                    if (_repTelefone != null)
                    {
                        _repTelefone.Dispose();
                    }
                    if (_repFormacao != null)
                    {
                        _repFormacao.Dispose();
                    }
                    if (_repEmail != null)
                    {
                        _repEmail.Dispose();
                    }
                    if (_repCartao != null)
                    {
                        _repCartao.Dispose();
                    }
                    if (_repCnab != null)
                    {
                        _repCnab.Dispose();
                    }
                    if (_repNotificacao != null)
                    {
                        _repNotificacao.Dispose();
                    }
                    if (_repCupom != null)
                    {
                        _repCupom.Dispose();
                    }
                    if (_repUsuarioEvento != null)
                    {
                        _repUsuarioEvento.Dispose();
                    }
                    if (_repUsuarioLiberadoEvento != null)
                    {
                        _repUsuarioLiberadoEvento.Dispose();
                    }
                    if (_repInstituicaoResidencia != null)
                    {
                        _repInstituicaoResidencia.Dispose();
                    }
                    if (_repDestinatarioCupom != null)
                    {
                        _repDestinatarioCupom.Dispose();
                    }
                    if (_repEmpresaCaderno != null)
                    {
                        _repEmpresaCaderno.Dispose();
                    }
                    if (_repDoacao != null)
                    {
                        _repDoacao.Dispose();
                    }
                    if (_repDoacaoLaboratorio != null)
                    {
                        _repDoacaoLaboratorio.Dispose();
                    }
                    if (_repModeloCertificado != null)
                    {
                        _repModeloCertificado.Dispose();
                    }
                    if (_repCargoUsuario != null)
                    {
                        _repCargoUsuario.Dispose();
                    }
                    if (_repCargo != null)
                    {
                        _repCargo.Dispose();
                    }
                    if (_repUsuarioMobile != null)
                    {
                        _repUsuarioMobile.Dispose();
                    }

                    if(_repTrabalho != null)
                    {
                        _repTrabalho.Dispose();
                    }

                    if(_repImportaAnuidade != null)
                    {
                        _repImportaAnuidade.Dispose();
                    }

                    // The shared context is released last, after the objects that were built on it
                    // have been disposed.
                    _context.Dispose();
                }

                // Set outside the `disposing` branch so that a call from the finalizer also marks
                // the instance as disposed.
                isDisposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization. It
        /// passes false so that managed objects are left alone during finalization.
        /// </summary>
        ~UnitOfWork()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Realiza a persistência dos dados do contexto no banco de dados
        /// </summary>
        public int SaveChanges()
        {
            // Because every repository and domain shares `_context`, this single call writes every
            // pending change made through any of them. It returns the count that the context's
            // SaveChanges reports for the entries written. If the context throws, the exception
            // reaches the caller and the changes stay tracked.
            return _context.SaveChanges();
        }

        /// <summary>
        /// Runs `func` with this instance and disposes the instance when `func` returns or throws,
        /// so the unit of work cannot be used after Return. Results must be fully loaded inside
        /// `func`: a deferred query returned from it would run only after the context has been
        /// disposed. Call SaveChanges inside `func` if the work should be persisted.
        /// </summary>
        public T Return<T>(Func<UnitOfWork, T> func)
        {
            // `using (this)` calls Dispose in a finally block, so cleanup happens even when `func`
            // throws.
            using (this)
            {
                return func(this);
            }
        }
    }
}
