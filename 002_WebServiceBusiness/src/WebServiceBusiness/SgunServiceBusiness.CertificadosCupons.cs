/*
 * Gathers service operations for events, certificates, payment-beneficiary links, non-member
 * reports, coupons, user alignment, companions, extension vouchers and group permissions into the
 * SgunServiceBusiness partial class. Most methods create a fresh UnitOfWork and run a lambda
 * through Return. That lambda takes repositories from the unit and turns entities into models with
 * ConvertChilds, and its result becomes the method's result. The coupon methods and the voucher
 * lookups instead query the context exposed by dataContext. GetEventoComCodigoValidacao calls the
 * external Civer API through requestServices. The two per-instance members, dataContext and
 * requestServices, are the only state these methods share.
 */
using Business;
using Business.Utils;
using Civer;
using Data;
using Data.Entities;
using Dapper;
using Newtonsoft.Json;
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Exposes _context under a local name; getSomatorioCupom, getSomatorioLoteCriarCupom,
        /// BuscarCupomFiltrado and the two voucher lookups read through it instead of through a
        /// UnitOfWork's repositories.
        /// </summary>
        private SgunEntities dataContext { get { return _context; } }
        /// <summary>
        /// Created once per service instance; GetEventoComCodigoValidacao reaches the Civer API
        /// through it.
        /// </summary>
        private readonly RequestServices requestServices = new RequestServices();

        #region [ Eventos ]

        /// <summary>
        /// Resolves the user from the login, loads the events eligible for certificate issuing, and
        /// maps each event by hand so its inscriptions and works can be narrowed to this user
        /// before conversion.
        /// </summary>
        public List<EventoModel> GetEventoListParaEmissaoCertificado(string loginUsuario)
        {
            return new UnitOfWork().Return(unit =>
            {
                RepEvento repEvento = unit.GetRepEvento();
                RepUsuario repUsuario = unit.GetRepUsuario();
                RepInscricao repInscricao = unit.GetRepInscricao();
                Usuario usuario = repUsuario.GetUsuarioByLogin(loginUsuario);
                // Bundles the user id, the login and a fixed StatusImpressaoCertificado of true,
                // so the repository is always asked for events whose certificate printing is
                // enabled.
                var model = new { usuarioId = usuario.Id, LoginUsuario = loginUsuario, StatusImpressaoCertificado = true };
                List<Data.Entities.Evento.Evento> listEvento = repEvento.GetListEventosParaEmissaoCertificado(model.usuarioId, model.LoginUsuario
                    , model.StatusImpressaoCertificado);

                List<EventoModel> listEventoModel = new List<EventoModel>();
                foreach (Data.Entities.Evento.Evento evento in listEvento)
                {
                    EventoModel ev = new EventoModel();
                    // Built once per event inside the loop, so each event adds its own inscription
                    // query; it matches the user through the UsuarioEvento login, not through the
                    // user id.
                    var inscricoes = repInscricao.Include("UsuarioEvento")
                        .Where(x => x.EventoId == evento.Id && x.UsuarioEvento.LoginUsuario == model.LoginUsuario);

                    ev.DataAtualizacao = evento.DataAtualizacao;
                    ev.DataCadastro = evento.DataCadastro;
                    ev.DataFinal = evento.DataFinal;
                    ev.DataFinalInscricoesInternet = evento.DataFinalInscricoesInternet;
                    ev.DataInicial = evento.DataInicial;
                    ev.DataInicialInscricoesInternet = evento.DataInicialInscricoesInternet;
                    ev.Descricao = evento.Descricao;
                    ev.Id = evento.Id;
                    ev.InscricaoNoLocal = evento.InscricaoNoLocal;
                    ev.EntregaCrachaEmCasa = evento.EntregaCrachaEmCasa;
                    ev.ValorSegundaViaCracha = evento.ValorSegundaViaCracha;
                    ev.DataLimiteEntregaCracha = evento.DataLimiteEntregaCracha;
                    // Converts only the inscriptions filtered above, not every inscription of the
                    // event.
                    ev.Inscricoes = inscricoes.ConvertChilds<List<InscricaoModel>>(unit);
                    ev.IsDeleted = evento.IsDeleted;
                    ev.LocalEvento = evento.LocalEvento.ConvertChilds<LocalEventoModel>(unit);
                    ev.LocalEventoId = evento.LocalEventoId;
                    ev.ModelosCertificado = evento.ModelosCertificado.ConvertChilds<List<ModeloCertificadoModel>>(unit);
                    ev.NumeroVagas = evento.NumeroVagas;
                    ev.PathImagemCertificado = evento.PathImagemCertificado;
                    ev.PontuacaoCna = evento.PontuacaoCna;
                    // Keeps a work when the user is its responsible party or when the login equals
                    // its presenter or author CPF. For example, with login 123 and user id 9, a
                    // work with ResponsavelId 4 and CpfAutor 123 is kept, and one with
                    // ResponsavelId 4 and both CPFs different is dropped.
                    ev.Trabalhos =
                        evento.Trabalhos.Where(
                            t =>
                                t.ResponsavelId == model.usuarioId ||
                                (t.CpfApresentador == model.LoginUsuario || t.CpfAutor == model.LoginUsuario))
                            .ConvertChilds<List<TrabalhoModel>>(unit);
                    listEventoModel.Add(ev);
                }

                return listEventoModel;
            });
        }

        /// <summary>
        /// Reads no local data: the event list comes from the Civer API for the login, and the user
        /// id is used only while building the view models.
        /// </summary>
        public List<EventosValidacaoCiverViewModel> GetEventoComCodigoValidacao(int usuarioId, string loginUsuario)
        {
            return this.requestServices.CiverApi.GetListCiverADM(loginUsuario).ToImCiverViewModel(usuarioId);
        }

        #endregion

        /// <summary>
        /// Finds every work whose author CPF equals model.Login and returns the distinct events
        /// those works belong to.
        /// </summary>
        public List<EventoModel> GetListEventoAutor(EventoModel model)
        {
            return new UnitOfWork().Return(unit =>
            {
                RepEvento repEvento = unit.GetRepEvento();

                var eventosTrabalho =
                    repEvento.GetAll().SelectMany(x => x.Trabalhos).Where(x => x.CpfAutor == model.Login);

                // ToList brings the matching works into memory first; Distinct with
                // EventoIdComparer then collapses events by Id. If works 3 and 8 both belong to
                // event 7, event 7 appears once, at the position of its first work.
                var eventos = eventosTrabalho.ToList().Select(x => x.Evento).Distinct(new EventoIdComparer()).ToList();

                return eventos.ConvertChilds<List<EventoModel>>(unit);
            });
        }

        /// <summary>
        /// Same steps as GetListEventoAutor, except that works are matched on the presenter CPF
        /// instead of the author CPF.
        /// </summary>
        public List<EventoModel> GetListEventoApresentador(EventoModel model)
        {
            return new UnitOfWork().Return(unit =>
            {
                RepEvento repEvento = unit.GetRepEvento();

                var eventosTrabalho =
                 repEvento.GetAll().SelectMany(x => x.Trabalhos).Where(x => x.CpfApresentador == model.Login);

                var eventos = eventosTrabalho.ToList().Select(x => x.Evento).Distinct(new EventoIdComparer()).ToList();

                return eventos.ConvertChilds<List<EventoModel>>(unit);
            });
        }

        #region [ Certificados ]
        /// <param name="listaEventoId">Lista de ids de evento para pesquisa</param>
        /// <param name="modelFake">LoginUsuario e StatusImpressaoCertificado</param>
        public List<CertificadoModel> GetCertificadoModelListByListaEvento(List<int> listaEventoId, string LoginUsuario, bool statusImpresacaoCertificado)
        {
            // The anonymous object only groups the arguments before they are passed to the
            // repository; it is not stored anywhere.
            var modelFake = new { ListaEventoId = listaEventoId, LoginUsuario = LoginUsuario, StatusImpressaoCertificado = statusImpresacaoCertificado };
            return new UnitOfWork().Return(unit =>
            {
                // ToList materializes the repository result before ConvertChilds, which here is
                // called without the unit.
                return unit.GetRepInscricao().GetListCertificadosByListEvento(modelFake.ListaEventoId, modelFake.LoginUsuario, modelFake.StatusImpressaoCertificado).ToList()
                    .ConvertChilds<List<CertificadoModel>>();
            });
        }

        /// <param name="modelFake">EventoId, LoginUsuario e StatusImpressaoCertificado</param>
        public List<CertificadoModel> GetCertificadoModelListByEventoId(int EventoId, string LoginUsuario, bool statusImpresacaoCertificado)
        {
            var modelFake = new { EventoId = EventoId, LoginUsuario = LoginUsuario, StatusImpressaoCertificado = statusImpresacaoCertificado };
            return new UnitOfWork().Return(unit =>
            {
                // Same pattern as GetCertificadoModelListByListaEvento, but filtered by a single
                // event id.
                return unit.GetRepInscricao().GetListCertificadosByEventoId(modelFake.EventoId, modelFake.LoginUsuario, modelFake.StatusImpressaoCertificado).ToList()
                    .ConvertChilds<List<CertificadoModel>>();
            });
        }


        #endregion
        /*
        public string UpdateBeneficiariosEvento(int EventoId, int BeneficiarioBoletoId, int BeneficiarioCartaoId, int Parcelas, int Desconto)
        {
            var model = new { EventoId = EventoId, BeneficiarioBoletoId = BeneficiarioBoletoId, BeneficiarioCartaoId = BeneficiarioCartaoId, Parcelas = Parcelas, Desconto = Desconto };
            return new UnitOfWork().Return(unit =>
            {
                return unit.GetEventoDomain().UpdateBeneficiariosEvento(model.EventoId, model.BeneficiarioBoletoId, model.BeneficiarioCartaoId, model.Parcelas, model.Desconto);
            });
        }
        */

        #region [ Anuidade ]
        public string BeneficiariosBoletoAnuidadeSave(int anuidadeId, int beneficiarioBoletoId)
        {
            var model = new { anuidadeId = anuidadeId, beneficiarioBoletoId = beneficiarioBoletoId };
            return new UnitOfWork().Return(unit =>
            {
                // Passes the arguments straight to the repository and returns its string result
                // unchanged.
                return unit.GetRepBeneficiariosBoletoAnuidade().BeneficiariosBoletoAnuidadeSave(model.anuidadeId, model.beneficiarioBoletoId);
            });
        }


        public string BeneficiariosBoletoEventoSave(int eventoId, int beneficiarioBoletoId)
        {
            var model = new { eventoId = eventoId, beneficiarioBoletoId = beneficiarioBoletoId };
            return new UnitOfWork().Return(unit =>
            {
                // Apart from the repository used, the boleto event save differs from the card
                // event save only in its fixed third argument, 0 here and 1 there.
                return unit.GetRepBeneficiariosBoletoEvento().BeneficiariosBoletoEventoSave(model.eventoId, model.beneficiarioBoletoId, 0);
            });
        }

        public string BeneficiariosCartaoAnuidadeSave(int anuidadeId, int beneficiarioCartaoId)
        {
            var model = new { anuidadeId = anuidadeId, beneficiarioCartaoId = beneficiarioCartaoId };
            return new UnitOfWork().Return(unit =>
            {
                return unit.GetRepBeneficiariosCartaoAnuidade().BeneficiariosCartaoAnuidadeSave(model.anuidadeId, model.beneficiarioCartaoId);
            });
        }

        public string BeneficiariosCartaoEventoSave(int eventoId, int beneficiarioCartaoId)
        {
            var model = new { eventoId = eventoId, beneficiarioCartaoId = beneficiarioCartaoId };
            return new UnitOfWork().Return(unit =>
            {
                // Fixed third argument 1, as opposed to 0 in BeneficiariosBoletoEventoSave.
                return unit.GetRepBeneficiariosCartaoEvento().BeneficiariosCartaoEventoSave(model.eventoId, model.beneficiarioCartaoId, 1);
            });
        }

        public string BeneficiarioBoletoAnuidadeGeradaStatusSave(int anuidadeGeradaId, int beneficiarioBoletoAnuidadeId)
        {
            var model = new { anuidadeGeradaId = anuidadeGeradaId, beneficiarioBoletoAnuidadeId = beneficiarioBoletoAnuidadeId };
            return new UnitOfWork().Return(unit =>
            {
                // Delegates directly to the repository and returns its string result as is.
                return unit.GetRepBeneficiarioBoletoAnuidadeGeradaStatus().BeneficiarioBoletoAnuidadeGeradaStatusSave(model.anuidadeGeradaId, model.beneficiarioBoletoAnuidadeId);
            });
        }

        public string BeneficiarioCartaoAnuidadeGeradaStatusSave(int anuidadeGeradaId, int beneficiarioCartaoAnuidadeId)
        {
            var model = new { anuidadeGeradaId = anuidadeGeradaId, beneficiarioCartaoAnuidadeId = beneficiarioCartaoAnuidadeId };
            return new UnitOfWork().Return(unit =>
            {
                return unit.GetRepBeneficiarioCartaoAnuidadeGeradaStatus().BeneficiarioCartaoAnuidadeGeradaStatusSave(model.anuidadeGeradaId, model.beneficiarioCartaoAnuidadeId);
            });
        }


        public string BeneficiarioBoletoInscricaoStatusSave(int InscricaoId, int beneficiarioBoletoEventoId)
        {
            var model = new { InscricaoId = InscricaoId, beneficiarioBoletoEventoId = beneficiarioBoletoEventoId };
            return new UnitOfWork().Return(unit =>
            {
                var repo = unit.GetRepBeneficiarioBoletoInscricaoStatus();
                // Unlike the card variant, this one loads the inscription with its includes and
                // hands the entity, plus a fixed true, to the repository. The card variant passes
                // only the id.
                Data.Entities.Evento.Inscricao inscricao = unit.GetRepInscricao().GetInscricaoByIdWithInclude(model.InscricaoId);
                return repo.BeneficiarioBoletoInscricaoStatusSave(inscricao, model.beneficiarioBoletoEventoId, true);
            });
        }

        public string BeneficiarioCartaoInscricaoStatusSave(int InscricaoId, int beneficiarioCartaoEventoId)
        {
            var model = new { InscricaoId = InscricaoId, beneficiarioCartaoEventoId = beneficiarioCartaoEventoId };
            return new UnitOfWork().Return(unit =>
            {
                // Gives the repository only the ids; any loading of the inscription happens inside
                // it.
                return unit.GetRepBeneficiarioCartaoInscricaoStatus().BeneficiarioCartaoInscricaoStatusSave(model.InscricaoId,model.beneficiarioCartaoEventoId);
            });
        }
        #endregion

        #region [ RelNaoAssociado ]
        /// <summary>
        /// The list holds the ids of the users to report on. Each user gets a delinquency flag, the
        /// specialty of their open non-member record and their observations.
        /// </summary>
        public List<UsuarioModel> GetListUsuariosNaoAssociados(List<int> model)
        {
            return new UnitOfWork().Return(unit =>
            {
                RepUsuario repUsuario = unit.GetRepUsuario();
                RepCobranca repCobranca = unit.GetRepCobranca();
                RepRelNaoAssociado repNaoAssociado = unit.GetRepRelNaoAssociados();
                RepUsuarioObservacao repObservacoes = unit.GetRepUsuarioObservacao();

                List<UsuarioModel> usuarios = repUsuario
                    .GetUsersByListId(model)
                    .ConvertChilds<List<UsuarioModel>>(unit);

                // Each user adds its own IsAdimplente call and separate specialty and observation
                // queries, so the query count grows with the number of ids.
                usuarios.ForEach(x =>
                {
                    x.IsAdimplente = this.IsAdimplente(x.Id);
                    // The open record, with a null DataFim, is looked up twice: once to test for
                    // null and once to read Especialidade. When no open record is found, the field
                    // becomes an empty string.
                    x.Especialidade = repNaoAssociado.First(r => r.UsuarioId == x.Id && r.DataFim == null) != null ? repNaoAssociado.First(r => r.UsuarioId == x.Id && r.DataFim == null).Especialidade : "";
                    // Copies only the text and the user id of each observation.
                    x.Observacoes = repObservacoes
                        .Where(o => o.UsuarioId == x.Id)
                        .Select(o => new UsuarioObservacaoModel()
                        {
                            Observacao = o.Observacao,
                            UsuarioId = o.UsuarioId
                        }).ToList();
                });
                return usuarios;
            });
        }
        #endregion

        #region [Valor de Cupons]
        /// <summary>
        /// Calcula o somatorio de cupons para o evento na atualizacao de cupons.
        /// </summary>
        /// <param name="idEvento"> id do evento que esta sendo editado.</param>
        /// <param name="idLote">lote selecionado do evento.</param>
        public int getSomatorioCupom(int idEvento, int idLote)
        {
            // Counts rows rather than summing values: each negotiated coupon of the event whose
            // participant lot points to idLote adds one. For example, three such coupons for event
            // 5 in lot 2 give 3. Select does not remove rows, so the count equals the number of
            // matching coupons.
            int valorSomado = this.dataContext.SgunCupomNegociado
                .Include(f => f.ParticipanteLoteCupom)
                .Where(a => a.EventoId == idEvento && a.ParticipanteLoteCupom.LoteCupomId == idLote)
                .Select(f => f.ParticipanteLoteCupomId).Count();

            return valorSomado;
        }

        /// <summary>
        /// Calcula o somatorio de cupons (pelo lote) para o evento na criacao de cupons
        /// </summary>
        /// <param name="idEvento"> Id do evento que esta sendo criado.</param>
        /// <param name="idLote">Id do lote selecionado do evento.</param>
        public int getSomatorioLoteCriarCupom(int idEvento, int idLote)
        {
            // Uses the same filter and count as getSomatorioCupom, so both return the same number
            // for the same event and lot.
            int valorSomado = this.dataContext.SgunCupomNegociado
                .Include(f => f.ParticipanteLoteCupom)
                .Where(a => a.EventoId == idEvento
                  && a.ParticipanteLoteCupom.LoteCupomId == idLote)
                .Select(f => f.ParticipanteLoteCupomId).Count();

            return valorSomado;
        }
        #endregion

        #region [Buscar Cupom]

        /// <summary>
        /// Busca os cupom para visualizar a opcao de cupom ativo na pesquisa de cupom.
        /// </summary>
        /// <param name="model">Filtro de pesquisa</param>
        public SgunModels.Models.ListModelWithFilter<SgunModels.Models.CupomFiltroModel> BuscarCupomFiltrado(SgunModels.Models.ListModelWithFilter<SgunModels.Models.CupomFiltroModel> model)
        {
            // Loads every negotiated coupon into memory and keeps those whose lot has not ended.
            // The incoming model only carries the result back: its List is overwritten.
            List<CupomFiltroModel> CuponsFiltrados = new List<CupomFiltroModel>();
            List<SgunCupomNegociado> cupons = this.dataContext.SgunCupomNegociado.ToList();
            DateTime dateSearch = DateTime.Now;

            foreach (SgunCupomNegociado cupModel in cupons)
            {
                CupomFiltroModel filtro = new CupomFiltroModel();
                // TimeSpan.Days truncates toward zero. A lot ending tomorrow at 00:00, checked
                // today at 18:00, is 6 hours away and gives 0 days.
                int diasRestantes = (cupModel.ParticipanteLoteCupom.LoteCupom.DataFinal - dateSearch).Days;

                // Formatting Now with "d" and parsing it back gives today's date at midnight, so a
                // lot ending today at 00:00 is still kept and one that ended yesterday is dropped.
                // Checked at 10:00, that lot has diasRestantes (-10h).Days, which is 0.
                if (cupModel.ParticipanteLoteCupom.LoteCupom.DataFinal >= Convert.ToDateTime(DateTime.Now.ToString("d")))
                {
                    // Walks from the event's lots to the lot matching the coupon, then to the
                    // participant entry matching the coupon. Cupom_Id therefore ends up equal to
                    // the coupon's ParticipanteLoteCupomId, and NomeLote comes from that same
                    // entry.
                    filtro.Cupom_Id = cupModel.Evento.LotesCupons.FirstOrDefault(f => f.Id == cupModel.ParticipanteLoteCupom.LoteCupomId).ParticipantesLotesCupons.FirstOrDefault(f => f.Id == cupModel.ParticipanteLoteCupomId).Id;
                    filtro.NomeLote = cupModel.Evento.LotesCupons.FirstOrDefault(f => f.Id == cupModel.ParticipanteLoteCupom.LoteCupomId).ParticipantesLotesCupons.FirstOrDefault(f => f.Id == cupModel.ParticipanteLoteCupomId).NomeLote;
                    filtro.DiasRestantes = diasRestantes;

                    // Resolves to the id of the lot the coupon's participant entry belongs to.
                    filtro.LoteCupom_Id = cupModel.Evento.LotesCupons.FirstOrDefault(f => f.Id == cupModel.ParticipanteLoteCupom.LoteCupomId).Id;
                    filtro.UsuarioParticipante = cupModel.Participante.Nome;
                    filtro.LoginParticipante = cupModel.Participante.Login;
                    filtro.DataFinalLoteDetalhe = cupModel.ParticipanteLoteCupom.LoteCupom.DataFinal.ToString("d");
                    filtro.DataInicialLoteDetalhe = cupModel.ParticipanteLoteCupom.LoteCupom.DataInicial.ToString("d");
                    filtro.QuantidadeLote = cupModel.ParticipanteLoteCupom.LoteCupom.Quantidade;
                    filtro.NomeUsuario = cupModel.Usuario.Nome;
                    filtro.LoginUsuario = cupModel.Usuario.Login;
                    filtro.IdEvento = cupModel.Evento.Id;
                    filtro.DescricaoEvento = cupModel.Evento.Descricao;
                    // Formats the lot end date with the current culture and parses it back,
                    // keeping the date and time down to whole seconds.
                    filtro.DataTimeVencido = Convert.ToDateTime(cupModel.ParticipanteLoteCupom.LoteCupom.DataFinal.ToString());
                    CuponsFiltrados.Add(filtro);
                }
            };

            model.List = CuponsFiltrados;
            return model;
        }
        #endregion

        #region[Novo Responsavel-Cupom]
        /// <summary>
        /// Teste com o Usuario que executar o processo de inserir novo responsavel nos Cupons.
        /// </summary>
        public int returnCCIdUsuario()
        {
            // Reads the CCIdUsuario app setting. A missing key yields null, which Convert.ToInt32
            // turns into 0, and a non-numeric value throws FormatException.
            int Id = Convert.ToInt32(ConfigurationManager.AppSettings["CCIdUsuario"]);
            return Id;
        }
        #endregion

        #region [ Alinhamento ]

        /// <summary>
        /// The filter model is not read; every user from the department dictionaries is returned.
        /// Each user gets a delinquency flag, and the billing email and every address email are
        /// replaced by the output of CryptoDataUtil.Criptografar.
        /// </summary>
        public List<UsuarioModel> GetAlinhamentoModelList(AlinhamentoPageFilterModel model)
        {
            return new UnitOfWork().Return(unit =>
            {
                var listUsuarios = unit.GetRepUsuario().GetDictionariesDepartamentosUsuarios().ConvertChilds<List<UsuarioModel>>(unit);

                listUsuarios.ForEach(item =>
                {
                    item.IsAdimplente = this.IsAdimplente(item.Id);

                    // A user without an Email object is skipped here, and its address emails are
                    // still processed below.
                    if (item.Email != null)
                        item.Email.EmailEnvioCobranca = CryptoDataUtil.Criptografar(item.Email.EmailEnvioCobranca);

                    if (item.Enderecos.Count > 0)
                        item.Enderecos.ForEach(x => x.Email = CryptoDataUtil.Criptografar(x.Email));
                });
                return listUsuarios;

            });
        }



        #endregion

        #region [ Acompanhante ]
        /// <summary>
        /// Counts companions through their inscription, so only companions whose inscription
        /// belongs to eventoId are included.
        /// </summary>
        public int CountAcompanhantes(int eventoId)
        {
            var model = new { eventoId = eventoId };
            return new UnitOfWork().Return(unit =>
            {
                RepAcompanhante repAcompanhantes = unit.GetRepAcompanhante();

                return repAcompanhantes
                .Where(a => a.Inscricao.EventoId == model.eventoId)
                .Count();

            });
        }
        #endregion

        #region Grupo Usuário - Vale Prorrogação

        public int? GetExisteValePorInscricao(int inscricaoId)
        {
            return new UnitOfWork()
            .Return(unit =>
            {
                // Returns the Id of the first voucher linked to the inscription, or null when none
                // exists because of the null-conditional access. The lookup goes through
                // dataContext, not through the unit.
                return this.dataContext.GuSgunValeProrrogacoes.FirstOrDefault(x
                => x.InscricaoId == inscricaoId)?.Id;
            });
        }

        public GuSgunValeProrrogacaoModel GetDetalheValePorInscricao(int valeId)
        {
            return new UnitOfWork()
            .Return(unit =>
            {
                // Looks the voucher up by its own Id, even though the method name says per
                // inscription. When no voucher matches, ConvertChilds receives null.
                return this.dataContext.GuSgunValeProrrogacoes.FirstOrDefault(x
                => x.Id == valeId).ConvertChilds<GuSgunValeProrrogacaoModel>(unit);
            });
        }

        #endregion


        #region [ Permissão Grupo Usuario ]
        public bool HasPermissionGrupoUsuario(int usuarioId, string permissao)
        {
            // True when at least one row exists linking the user, through their user group, to a
            // special permission whose Identificador equals permissao. The chain runs from screen
            // to special permission to group association to group user. The user id and the
            // permission are bound as @p0 and @p1.
            return new UnitOfWork().Return(unit => unit.GetContext().Database.SqlQuery<int>("SELECT 1 from SgunTelaSistema tela\n                JOIN SgunPermissaoEspecial pe ON pe.TelaSistemaId = tela.Id\n                JOIN GuSgunAssociacaoGrupoPermissao gp ON gp.PermissaoEspecialId = pe.Id\n                JOIN GuUsuario u ON u.GrupoUsuarioId = gp.GrupoUsuarioId\n                WHERE u.UsuarioId = @p0 AND pe.Identificador = @p1", usuarioId, permissao).Any());
        }
        #endregion

        /// <summary>
        /// Get Usuário Administradores de Cupom
        /// </summary>
        public List<UsuarioModel> GetAdministradoresCupom(UserFilterModel model)
        {
            return new UnitOfWork().Return(unit =>
            {
                // Selects coupon administrators by id, responsible login and checkbox state, then
                // applies the same delinquency flag and email replacement as
                // GetAlinhamentoModelList.
                var listUsuarios = unit.GetRepUsuario().GetAdministradoresCupomAll(model.Id, model.LoginResponsavel, model.ResponsavelChecked)
                    .ConvertChilds<List<UsuarioModel>>(unit);

                listUsuarios.ForEach(item =>
                {
                    item.IsAdimplente = this.IsAdimplente(item.Id);

                    if (item.Email != null)
                        item.Email.EmailEnvioCobranca = CryptoDataUtil.Criptografar(item.Email.EmailEnvioCobranca);

                    if (item.Enderecos.Count > 0)
                        item.Enderecos.ForEach(x => x.Email = CryptoDataUtil.Criptografar(x.Email));
                });
                return listUsuarios;

            });
        }

        /// <summary>
        /// Treats two events as equal when their Ids match, so Distinct can merge event instances
        /// reached through different works.
        /// </summary>
        private class EventoIdComparer : IEqualityComparer<Data.Entities.Evento.Evento>
        {
            public bool Equals(Data.Entities.Evento.Evento x, Data.Entities.Evento.Evento y)
            {
                // The null-conditional access makes two nulls equal (both sides are null int?) and
                // a null never equal to a real event.
                return x?.Id == y?.Id;
            }

            public int GetHashCode(Data.Entities.Evento.Evento obj)
            {
                // Hashes by Id, with 0 for null, so equal events always share a hash. An event
                // with Id 0 also hashes to 0, but Equals still tells it apart from null.
                return obj == null ? 0 : obj.Id;
            }
        }
    }
}
