/*
 * Repository for Evento entities that loads events with different sets of related data, filters
 * and lists them, soft-deletes, validates and saves them, and decides whether a user is up to date
 * or has approved documents. Saving flows UpdateEvento → Update → IsInvalid → base.Update →
 * SaveChanges. Validation and save failures are not thrown; they are written to UError, and
 * UpdateEvento turns that state into a message string. The Validator field is shared by every
 * IsInvalid call on the same instance. The user checks read only the user's current association
 * links, those whose DataFim is empty.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Security;
using System.Xml;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities;
using Data.Entities.Evento;
using TNValidate;

namespace Business
{
    public class RepEvento : GenericRepository<Evento>
    {
        #region Constantes

        /// <summary>
        /// Created once in the constructor with Portuguese messages and reused by IsInvalid for
        /// every event this repository validates.
        /// </summary>
        private Validator Validator;

        #endregion


        #region Construtor

        /// <summary>
        /// The context goes to the base repository; DeleteEvento also reads _context.Evento
        /// directly.
        /// </summary>
        public RepEvento(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        #endregion


        #region Métodos

        public Evento GetEventoById(int eventoId)
        {
            return First(x => x.Id == eventoId);
        }

        public Evento GetEventoApcById(int eventoId)
        {
            // Eager-loads the Apc's Atividades and each activity's Inscritos in the same query, so
            // callers can walk the whole tree without further loads.
            return Include("Apc.Atividades", "Apc.Atividades.Inscritos")
                .First(x => x.Id == eventoId);
        }

        public Evento GetEventoByIdWithIncludes(int eventoId)
        {
            // Single rather than First: an Id that matches no event throws instead of picking one.
            return Include(
                              "Inscricoes",
                              "Cupons",
                              "CategoriaPrazoEvento",
                              "LocalEvento",
                              "LocalEvento.EnderecoEvento",
                              "Inscricoes.UsuarioEvento",
                              "BeneficiariosBoletoEvento",
                              "BeneficiariosCartaoEvento",
                              "ModelosCertificado",
                              "EnderecosMultiplos.EnderecoEvento",
                              "EnderecosMultiplos.Inscricoes")
                .Single(x => x.Id == eventoId);
        }

        public Evento GetEventoByIdWithIncludeMateriais(int eventoId)
        {
            return Include("Materiais")
                .First(x => x.Id == eventoId);
        }

        public Evento GetEventoByIdForDuplicate(int eventoId)
        {
            // Loads what is needed to copy an event. Inscricoes and Cupons are left out, so a copy
            // starts with neither.
            var evento = Include(
                                    "Apc",
                                    "CategoriaPrazoEvento",
                                    "LocalEvento",
                                    "LocalEvento.EnderecoEvento",
                                    "BeneficiariosBoletoEvento",
                                    "BeneficiariosCartaoEvento",
                                    "ModelosCertificado",
                                    "EnderecosMultiplos.EnderecoEvento")
                .FirstOrDefault(x => x.Id == eventoId);

            // Both beneficiary lists are filtered in memory after loading, so the returned event
            // carries only entries with StatusAtivo set.
            evento.BeneficiariosBoletoEvento = evento.BeneficiariosBoletoEvento.Where(x => x.StatusAtivo).ToList();
            evento.BeneficiariosCartaoEvento = evento.BeneficiariosCartaoEvento.Where(x => x.StatusAtivo).ToList();

            return evento;
        }

        public Evento GetEventoByIdWithoutInscricao(int eventoId)
        {
            var evento = Include(
                                    "Apc",
                                    "UsuariosLiberados",
                                    "CategoriaPrazoEvento",
                                    "LocalEvento",
                                    "LocalEvento.EnderecoEvento",
                                    "Inscricoes.UsuarioEvento",
                                    "BeneficiariosBoletoEvento",
                                    "BeneficiariosCartaoEvento",
                                    "ModelosCertificado",
                                    "EnderecosMultiplos.EnderecoEvento",
                                    "EnderecosMultiplos.Inscricoes")
                .Single(x => x.Id == eventoId);

            // Deadline categories are reordered by Prazo, ascending, so callers can read them in
            // order.
            evento.CategoriaPrazoEvento = evento.CategoriaPrazoEvento.OrderBy(x => x.Prazo).ToList();
            evento.BeneficiariosBoletoEvento = evento.BeneficiariosBoletoEvento.Where(x => x.StatusAtivo).ToList();
            evento.BeneficiariosCartaoEvento = evento.BeneficiariosCartaoEvento.Where(x => x.StatusAtivo).ToList();

            return evento;
        }

        public Evento GetEventoByIdManualEletronico(int eventoId)
        {
            return Single(x => x.Id == eventoId);
        }

        public IQueryable<Evento> GetEventoByFilter(EventoFiltro filtro)
        {
            // Each criterion below adds one Where only when its filter value is set, so set
            // criteria combine with AND and an empty filter returns every event from GetAll.
            // Nothing runs until the caller enumerates the query.
            var resultado = GetAll();

            if (!string.IsNullOrEmpty(filtro.LoginUsuario))
            {
                resultado = resultado.Where(e => e.Inscricoes.Any(i => i.UsuarioEvento.LoginUsuario == filtro.LoginUsuario));
            }

            if (!string.IsNullOrEmpty(filtro.Descricao))
            {
                resultado = resultado.Where(e => e.Descricao == filtro.Descricao);
            }

            // The range applies only when the start is on or after 2000-01-01, which treats a
            // default DateTime as not set, and the end is not before the start. Only DataInicial
            // is tested, inclusive at both ends. With an end holding a midnight time, events
            // starting later that same day fall outside.
            if (filtro.DataInicioEvento >= new DateTime(2000, 1, 1) &&
                filtro.DataFinalEvento >= filtro.DataInicioEvento)
            {
                resultado = resultado.Where(c => c.DataInicial >= filtro.DataInicioEvento && c.DataInicial <= filtro.DataFinalEvento);
            }

            if (!string.IsNullOrEmpty(filtro.AgenciaBoleto))
            {
                resultado = resultado.Where(e => e.BeneficiariosBoletoEvento.Any(b => b.BeneficiarioBoleto.Agencia == filtro.AgenciaBoleto));
            }

            if (!string.IsNullOrEmpty(filtro.ContaCorrenteBoleto))
            {
                resultado = resultado.Where(e => e.BeneficiariosBoletoEvento.Any(b => b.BeneficiarioBoleto.ContaCorrente == filtro.ContaCorrenteBoleto));
            }

            // Zero or a negative number means no card filter.
            if (filtro.NumeroAfiliacaoCartao > 0)
            {
                resultado = resultado.Where(e => e.BeneficiariosCartaoEvento.Any(b => b.BeneficiarioCartao.NumeroAfiliacao == filtro.NumeroAfiliacaoCartao));
            }

            if (!string.IsNullOrEmpty(filtro.CodigoCupom))
            {
                resultado = resultado.Where(e => e.Cupons.Any(b => b.CodigoIdentificador == filtro.CodigoCupom));
            }

            if (!string.IsNullOrEmpty(filtro.NomeLocal))
            {
                resultado = resultado.Where(e => e.LocalEvento.Nome == filtro.NomeLocal);
            }

            return resultado;
        }

        /// <summary>
        /// Soft delete: the row stays and is only flagged IsDeleted. Failures come back as message
        /// strings, never as exceptions; an id of zero or less returns the fault message without
        /// touching the database.
        /// </summary>
        public string DeleteEvento(int eventoId)
        {
            if (eventoId <= 0)
            {
                return UMessage.SendMessage("É obrigatório informar o Id do evento.", UMessageType.Fault);
            }

            try
            {
                // First throws when no event has this id; the catch below turns that into an error
                // message.
                var evento = _context.Evento.First(p => p.Id == eventoId);
                evento.IsDeleted = true;
                evento.DataAtualizacao = DateTime.Now;

                // UpdateEvento runs validation through Update and saves there; the message it
                // returns is not used here.
                UpdateEvento(evento);

                SaveChanges();
                return UMessage.SendSuccess("Evento excluído com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// DbEntityValidationException is rethrown so the caller sees the entity errors. Any other
        /// exception is recorded in UError and swallowed, so callers must check UError to know
        /// whether the add failed.
        /// </summary>
        public override void Add(Evento pEntity)
        {
            try
            {
                base.Add(pEntity);
                this.SaveChanges();
            }
            catch (DbEntityValidationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// Turns the UError state left by Update into either the collected errors or the success
        /// message.
        /// </summary>
        public string UpdateEvento(Evento evento)
        {
            this.Update(evento);

            return UError.HasErrors() ? UMessage.SendErrors() : UMessage.SendSuccess("Evento alterado com sucesso");
        }
        public override void Update(Evento pEntity)
        {
            // The || short-circuits, so IsInvalid never sees a null entity. Either case records
            // the same message and returns without saving.
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o evento.");
                return;
            }

            try
            {
                // Set before base.Update so the new timestamp is saved in the same SaveChanges.
                pEntity.DataAtualizacao = DateTime.Now;

                base.Update(pEntity);

                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public List<Evento> GetEventosComPontuacaoCna()
        {
            // Events whose PontuacaoCna is zero or negative are excluded. ToList runs the query at
            // once.
            return Where(x => x.PontuacaoCna > 0).ToList();
        }

        public List<Evento> GetListEventosParaEmissaoCertificado(int usuarioId, string loginUsuario, bool statusImpressaoCertificado)
        {
            // An event qualifies if the login has an inscription with presence confirmed, or the
            // login equals a paper's CpfAutor or CpfApresentador, or the user id is the paper's
            // ResponsavelId. Only the first two parameters enter the query.
            return Include("LocalEvento.EnderecoEvento")
                .Where(ev => ev.Inscricoes.Any(insc => insc.UsuarioEvento.LoginUsuario == loginUsuario && insc.PresencaEvento == true) || 
                    (ev.Trabalhos.Any(t => t.CpfAutor == loginUsuario || t.CpfApresentador == loginUsuario || t.ResponsavelId == usuarioId)))
                .ToList();
        }

        public List<Evento> GetListEventosParaInscricao()
        {
            // The time is read once so both bounds compare against the same instant. The window is
            // inclusive, and deleted or hidden events are left out.
            var dataAtual = DateTime.Now;

            return Include("LocalEvento.EnderecoEvento")
                .Where(ev => !ev.IsDeleted && !ev.IsHidden && ev.DataInicialInscricoesInternet <= dataAtual && ev.DataFinalInscricoesInternet >= dataAtual)
                .ToList();
        }

        public IQueryable<Evento> GetListEventosAbertos()
        {
            // Date only, so an event whose DataFinal is today stays listed for the whole day. The
            // query is returned unexecuted so callers can add conditions.
            var dataAtual = DateTime.Now.Date;

            return Include("LocalEvento.EnderecoEvento", "CategoriaPrazoEvento", "EnderecosMultiplos.EnderecoEvento", "Materiais", "RequerInscricaoEvento")
                .Where(ev => ev.DataFinal >= dataAtual);
        }

        public IQueryable<Evento> GetEventosComInscricoesAbertas()
        {
            var agora = DateTime.Now;

            // Same inscription window as GetListEventosParaInscricao, but hidden events are kept
            // and the query is returned unexecuted.
            return Where(ev => !ev.IsDeleted && ev.DataInicialInscricoesInternet <= agora && ev.DataFinalInscricoesInternet >= agora);
        }

        public override bool IsInvalid(Evento evento)
        {
            #region Datas eventos

            // The four main dates go through IsNotMinMaxValue, so a DateTime left at its default
            // fails validation.
            Validator.That(evento.DataInicial, "DataInicial").IsNotMinMaxValue();
            Validator.That(evento.DataFinal, "DataFinal").IsNotMinMaxValue();
            Validator.That(evento.DataInicialInscricoesInternet, "DataInicialInscricoesInternet").IsNotMinMaxValue();
            Validator.That(evento.DataFinalInscricoesInternet, "DataFinalInscricoesInternet").IsNotMinMaxValue();

            // Optional dates left at DateTime.MinValue are rewritten to null on the passed entity.
            // An unset form value is then stored as empty and is not rejected.
            if (evento.DataLimiteManualEletronico != null && (evento.DataLimiteManualEletronico == DateTime.MinValue))
            {
                evento.DataLimiteManualEletronico = null;
            }

            if (evento.DataLimiteEntregaCracha != null && (evento.DataLimiteEntregaCracha == DateTime.MinValue))
            {
                evento.DataLimiteEntregaCracha = null;
            }

            #endregion

            Validator.That(evento.Descricao, "DescricaoEvento")
                .Not().IsEmpty("O nome do evento é obrigatório.");

            // Validator messages are copied into UError. The method then answers from
            // UError.HasErrors, not from the validator alone.
            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

        #region MELROMEX

        public bool IsAdimplenteMelromex(string login)
        {
            try
            {
                // The login is placed in the cpf element after SecurityElement.Escape, so
                // characters such as & or < cannot break the XML envelope.
                var request = string.Format(@"<s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">
                                <s:Body>
                                    <consultaAdiplente xmlns=""http://tempuri.org/"">
                                        <cpf>{0}</cpf>
                                    </consultaAdiplente>
                                </s:Body>
                            </s:Envelope>", SecurityElement.Escape(login));

                var resultado = "";

                using (var httpClient = new WebClient())
                {
                    httpClient.Headers.Add("Content-Type", "text/xml;charset=utf-8");
                    httpClient.Headers.Add("SOAPAction", "\"http://tempuri.org/consultaAdiplentePortType/ConsultaCep\"");

                    var response = httpClient.UploadString("http://consulta.example/webservices/adiplente.php", request);
                    var doc = new XmlDocument();
                    doc.LoadXml(response);
                    // InnerText of the whole document joins the text of every node. The check
                    // below needs that joined text to equal "Q" exactly.
                    resultado = doc.InnerText;
                }

                return resultado == "Q";
            }
            catch (Exception)
            {
                // Network errors, malformed XML or any other exception all count as false.
                return false;
            }
        }

        public bool IsDocOK(Usuario user)
        {
            // Only links without DataFim count as current; the overload below decides.
            var userAssociado = user.RelUsuarioAssociado.FirstOrDefault(x => (!x.DataFim.HasValue));

            var userNaoAssociado = user.RelUsuarioNaoAssociado.FirstOrDefault(x => (!x.DataFim.HasValue));

            return IsDocOK(userAssociado, userNaoAssociado);
        }

        /// <summary>
        /// An associate link takes precedence over a non-associate one. A document must be Aprovado
        /// only when RequerDocumento is set, and a user with neither link passes.
        /// </summary>
        public bool IsDocOK(RelUsuarioAssociado associado, RelUsuarioNaoAssociado nassociado)
        {
            var docOK = true;

            if(associado != null)
            {
                docOK = associado.Associado.RequerDocumento ? associado.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Aprovado : true;
            }
            else if(nassociado != null)
            {
                docOK = nassociado.NaoAssociado.RequerDocumento ? nassociado.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Aprovado : true;
            }

            return docOK;
        }

        /// <summary>
        /// Stricter than IsDocOK: an existing link must have ValidacaoGarnezo set to Aprovado
        /// whatever RequerDocumento says. With neither link the result is still true.
        /// </summary>
        public bool IsDocSgeOK(RelUsuarioAssociado associado, RelUsuarioNaoAssociado nassociado)
        {
            var docOK = true;

            if (associado != null)
            {
                docOK = associado.ValidacaoGarnezo.HasValue && associado.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Aprovado;
            }
            else if (nassociado != null)
            {
                docOK = nassociado.ValidacaoGarnezo.HasValue && nassociado.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Aprovado;
            }

            return docOK;
        }

        #endregion

        /// <summary>
        /// A user with no current link of either kind is never adimplente.
        /// </summary>
        public bool IsAdimplente(Usuario user, int eventoId)
        {
            int[] associadosObrigadoAnuidade = new int[] { (int)AssociadoEnum.MelromexUrogin, (int)AssociadoEnum.MelromexUrology };
            var currentYear = DateTime.Now.Year;
            var adimplente = false;

            var userAssociado = user.RelUsuarioAssociado.FirstOrDefault(x => (!x.DataFim.HasValue));
            var userNaoAssociado = user.RelUsuarioNaoAssociado.FirstOrDefault(x => (!x.DataFim.HasValue));
            

            if (userAssociado != null)
            {
                // Current associates of the two listed kinds pass without any annuity check.
                if (associadosObrigadoAnuidade.Contains(userAssociado.AssociadoId))
                    adimplente = true;
                else
                    adimplente = user.Anuidades.Any(x =>
                    {
                        // Other associates need a current-year annuity whose Cobranca has a
                        // Pagamento with a Recebivel. Associate id 1 then passes on payment alone.
                        // For example, AssociadoId 5 with a paid current-year annuity but
                        // validation not Aprovado gives false.
                        if (x.Anuidade.AnoAnuidade == currentYear && x.Cobranca.Pagamento != null && x.Cobranca.Pagamento.Recebivel != null)
                        {
                            if (user.RelUsuarioAssociado.First(y => (!y.DataFim.HasValue)).AssociadoId != 1)
                            {
                                return user.RelUsuarioAssociado.First(y => (!y.DataFim.HasValue)).ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Aprovado;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    });

            }
            else if (userNaoAssociado != null)
            {
                var ano = DateTime.Now.Year;
                // True only when the user has a UsuarioAnos entry for the current year with
                // LiberacaoEventos set; no entry gives false.
                bool liberadorAno = user.UsuarioAnos.FirstOrDefault(u => u.Ano == ano) != null ? user.UsuarioAnos.FirstOrDefault(u => u.Ano == ano).LiberacaoEventos : false;

                if (userNaoAssociado.NaoAssociadoId == (int)NaoAssociadoEnum.NaoAssociadoMelromex
                    || userNaoAssociado.NaoAssociadoId == (int)NaoAssociadoEnum.Nutricionista)
                {
                    // These two kinds pass when this event was released to the user, which needs
                    // an eventoId above zero, or when events are released for the year.
                    adimplente = (eventoId > 0 && user.EventosLiberados.Any(x => x.EventoId == eventoId)) || liberadorAno;
                }
                else if (userNaoAssociado.NaoAssociado.Id == (int)NaoAssociadoEnum.Estudante ||
                        userNaoAssociado.NaoAssociadoId > 9 && userNaoAssociado.NaoAssociadoId < 14)
                {
                    // Estudante and non-associate ids 10 through 13 need both a non-blank document
                    // path and approved validation. Any other non-associate kind passes.
                    adimplente = !string.IsNullOrWhiteSpace(userNaoAssociado.PathDocumentoComprobatorio)
                        && userNaoAssociado.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Aprovado;
                }
                else
                {
                    adimplente = true;
                }
            }

            return adimplente;
        }


        public List<Evento> GetEventosPagosByUsuario(Usuario usuario)
        {
            // Matches events with any inscription whose user login equals the user's Login; ToList
            // runs the query at once.
            return Where(ev => ev.Inscricoes.Any(insc => insc.UsuarioEvento.LoginUsuario == usuario.Login)).ToList();
        }

        public List<Evento> GetEventosPagosByUsuario(string usuarioLogin)
        {
            // Same query as the overload above, taking the login directly.
            return Where(ev => ev.Inscricoes.Any(insc => insc.UsuarioEvento.LoginUsuario == usuarioLogin)).ToList();
        }

        #endregion
    }
}
