/*
 * Web-service entry points for event administration: removing one of an event's several addresses,
 * creating and looking up discount coupons, adding and removing per-category price deadlines,
 * removing boleto and card beneficiaries, reading registrations with their charge status,
 * validating a coupon, opting into home delivery of a badge and counting credential pickups. Every
 * method runs its body through Execute with an operation name and its input, and the callback gets
 * a unit from which repositories and domain objects are taken. Failures are collected in UError
 * and turned into the response by UMessage.SendErrors, so several methods call a domain operation
 * first and then decide success only by checking UError.HasErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business;
using Business.Domain;
using Business.Utils;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using SgunModels.Models;
using Inscricao = Data.Entities.Evento.Inscricao;

namespace WebServiceBusiness
{
    //EF
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Takes the id of a LocalEventoMultiplo and deletes it only when the event keeps at least
        /// one other address and no registration uses this one. It then re-syncs the event's main
        /// place and slot count from the addresses left.
        /// </summary>
        public string RemoveEnderecoEvento(int model)
        {
            return Execute("RemoveEnderecoEvento", model, unit =>
            {
                RepLocalEventoMultiplo rep = unit.GetRepLocalEventoMultiplo();
                LocalEventoMultiplo local = rep.GetById(model);

                // An unknown id gets the same message as an event with a single address.
                if (local == null)
                {
                    UError.AddMessage("Local inválido. É necessário salvar mais de um endereço para poder remover.");
                    return UMessage.SendErrors();
                }

                RepEvento repEvento = unit.GetRepEvento();
                Evento evento = repEvento.GetEventoByIdWithoutInscricao(local.EventoId);
                // Refuses when this is the event's only address, so an event is not left without
                // any.
                if (evento.EnderecosMultiplos.Count() == 1)
                {
                    UError.AddMessage("Local inválido. É necessário salvar mais de um endereço para poder remover.");
                    return UMessage.SendErrors();
                }

                // Refuses when any registration is tied to this address.
                if (local.Inscricoes.Count() > 0)
                {
                    UError.AddMessage("Não é possível excluir. Esse endereço já possui inscrições.");
                    return UMessage.SendErrors();
                }

                try
                {
                    RepEnderecoEvento repEndVento = unit.GetRepEnderecoEvento();
                    // The address record is deleted before the location that owns it.
                    repEndVento.Delete(local.EnderecoEvento);
                    rep.Delete(local);

                    // The event is read again after the deletes, and its first remaining address
                    // is copied field by field into the main LocalEvento, so the event's primary
                    // place stays one of its listed addresses.
                    evento = repEvento.GetEventoByIdWithoutInscricao(local.EventoId);
                    LocalEventoMultiplo primeiroEnd = evento.EnderecosMultiplos.FirstOrDefault();
                    if (primeiroEnd != null)
                    {
                        evento.LocalEvento.Nome = primeiroEnd.Nome;
                        evento.LocalEvento.TelefoneContato = primeiroEnd.TelefoneContato;

                        evento.LocalEvento.EnderecoEvento.Bairro = primeiroEnd.EnderecoEvento.Bairro;
                        evento.LocalEvento.EnderecoEvento.Cep = primeiroEnd.EnderecoEvento.Cep;
                        evento.LocalEvento.EnderecoEvento.Cidade = primeiroEnd.EnderecoEvento.Cidade;
                        evento.LocalEvento.EnderecoEvento.Complemento = primeiroEnd.EnderecoEvento.Complemento;
                        evento.LocalEvento.EnderecoEvento.Estado = primeiroEnd.EnderecoEvento.Estado;
                        evento.LocalEvento.EnderecoEvento.Logradouro = primeiroEnd.EnderecoEvento.Logradouro;
                        evento.LocalEvento.EnderecoEvento.Numero = primeiroEnd.EnderecoEvento.Numero;
                        evento.LocalEvento.EnderecoEvento.Pais = primeiroEnd.EnderecoEvento.Pais;
                    }

                    // Total slots become the sum over the remaining addresses; for example,
                    // remaining addresses with 30 and 20 slots give NumeroVagas 50.
                    evento.NumeroVagas = evento.EnderecosMultiplos.Select(x => x.NumeroVagas).Sum();

                    repEvento.Update(evento);

                    // Changes are saved through each of the three repositories in turn: event
                    // first, then address, then location.
                    repEvento.SaveChanges();
                    repEndVento.SaveChanges();
                    rep.SaveChanges();

                    return UMessage.SendSuccess("Endereço removido com sucesso");
                }
                catch (Exception e)
                {
                    // An exception is returned as a plain message through SendMessage, not added
                    // to UError.
                    return UMessage.SendMessage(e.Message);
                }

            });
        }

        /// <summary>
        /// Converts every incoming coupon model to a Cupom entity and returns whatever response
        /// string the domain's CupomAdd builds for the loaded event.
        /// </summary>
        public string AddCupom(CupomAddModel model)
        {
            return Execute("AddCupom", model, unit =>
            {
                RepEvento repEvento = unit.GetRepEvento();
                EventoDomain eventoDomain = unit.GetEventoDomain();

                var evento = repEvento.GetEventoById(model.EventoId);

                IEnumerable<Cupom> cupons = model.Cupons.Select(ServiceUtils.ConvertChilds<Cupom>);

                return eventoDomain.CupomAdd(evento, cupons);
            });
        }

        /// <summary>
        /// The domain call returns nothing here; the outcome is read from UError afterwards.
        /// </summary>
        public string SaveCupom(CupomModel model)
        {
            return Execute("SaveCupom", model, unit =>
            {
                EventoDomain eventoDomain = unit.GetEventoDomain();

                Cupom cupom = ServiceUtils.ConvertChilds<Cupom>(model);

                eventoDomain.SaveCupom(cupom);

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("Cupom salvo com sucesso");
                }

                return UMessage.SendErrors();
            });
        }

        /// <summary>
        /// Same flow as SaveCupom, but it goes through the domain's SaveLoteCupom and reports a
        /// batch success message.
        /// </summary>
        public string SaveLoteCupom(CupomModel model)
        {
            return Execute("SaveLoteCupom", model, unit =>
            {
                EventoDomain eventoDomain = unit.GetEventoDomain();

                Cupom cupom = ServiceUtils.ConvertChilds<Cupom>(model);

                eventoDomain.SaveLoteCupom(cupom);

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("Cupons gerados com sucesso");
                }

                return UMessage.SendErrors();
            });
        }

        /// <summary>
        /// Same flow again, going through GenerateLoteCupom; its success text matches
        /// SaveLoteCupom's.
        /// </summary>
        public string GenerateLoteCupom(CupomModel model)
        {
            return Execute("GenerateLoteCupom", model, unit =>
            {
                EventoDomain eventoDomain = unit.GetEventoDomain();

                Cupom cupom = ServiceUtils.ConvertChilds<Cupom>(model);

                eventoDomain.GenerateLoteCupom(cupom);

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("Cupons gerados com sucesso");
                }

                return UMessage.SendErrors();
            });
        }

        /// <summary>
        /// When conversion yields null, such as for an unknown id, an empty CupomModel is returned
        /// instead of null.
        /// </summary>
        public CupomModel GetCupomById(int model)
        {
            return Execute("GetCupomById", model, unit =>
            {
                return ServiceUtils.ConvertChilds<CupomModel>(unit.GetRepCupom().GetCupomById(model), unit, true) ?? new CupomModel();
            });
        }

        /// <summary>
        /// Looks the coupon up by its code and, like the id lookup, falls back to an empty
        /// CupomModel.
        /// </summary>
        public CupomModel GetCupomByCode(string model)
        {
            return Execute("GetCupomByCode", model, unit =>
            {
                return ServiceUtils.ConvertChilds<CupomModel>(unit.GetRepCupom().GetCupomByCode(model), unit, true) ?? new CupomModel();
            });
        }

        /// <summary>
        /// Filters by the model's CodigoIdentificador and EventoId only; unlike the single lookups,
        /// there is no fallback when conversion yields null.
        /// </summary>
        public List<CupomModel> GetCupomByLote(CupomModel model)
        {
            return Execute("GetCupomByLote", model, unit =>
            {
                return ServiceUtils.ConvertChilds<List<CupomModel>>(unit.GetRepCupom().GetCupomByLote(model.CodigoIdentificador, model.EventoId), unit, true);
            });
        }

        public string GenerateCodigoCupom()
        {
            return Execute("GenerateCodigoCupom", null, unit =>
            {
                // Asks the coupon repository for a code of length 10 and returns it wrapped as a
                // success message.
                return UMessage.SendSuccess(unit.GetRepCupom().GenerateCodigo(10)).ToString();
            });
        }

        /// <summary>
        /// Converts each incoming deadline model to an entity and hands the whole set to the domain
        /// together with the event, returning the domain's response.
        /// </summary>
        public string AddEventoCategoriaPrazo(EventoCategoriaPrazoAddModel model)
        {
            return Execute("AddEventoCategoriaPrazo", model, unit =>
            {
                RepEvento repEvento = unit.GetRepEvento();
                EventoDomain eventoDomain = unit.GetEventoDomain();

                var evento = repEvento.GetEventoById(model.EventoId);

                IEnumerable<EventoCategoriaPrazo> categoriasPrazosList =
                    model.EventoCategoriaPrazos.Select(ServiceUtils.ConvertChilds<EventoCategoriaPrazo>);

                return eventoDomain.EventoCategoriaPrazoAdd(evento, categoriasPrazosList);
            });
        }

        /// <summary>
        /// Builds one EventoCategoriaPrazo per category, all with the model's Valor and Prazo and
        /// GanhaAnuidade false, and adds them to the event one at a time.
        /// </summary>
        public string AddGroupEventoCategoriaPrazo(GroupEventoCategoriaPrazoAddModel model)
        {
            return Execute("AddGroupEventoCategoriaPrazo", model, unit =>
            {
                RepEvento repEvento = unit.GetRepEvento();
                var evento = repEvento.GetEventoById(model.EventoId);

                var eventoCategoriaPrazos = new List<EventoCategoriaPrazo>();

                RepAssociados repAssociado = unit.GetAssociados();
                RepNaoAssociados repNaoAssociado = unit.GetNaoAssociados();

                EventoDomain eventoDomain = unit.GetEventoDomain();

                // With explicit codes, each code packs a type digit and an id together. With none,
                // every associado and non-associado category from the repositories is used.
                if (model.CategoriesCodes.Any())
                {
                    foreach (int code in model.CategoriesCodes)
                    {
                        // The first decimal digit is the type and the remaining digits are the id;
                        // for example, code 2157 gives type 2 and id 157.
                        var type = Convert.ToInt32(code.ToString().Substring(0, 1));
                        var id = Convert.ToInt32(code.ToString().Substring(1));

                        // Only the Associado value picks the associado repository; any other
                        // leading digit goes to the non-associado one.
                        if (type == (int)TipoAssociacaoE.Associado)
                        {
                            repAssociado.GetAssociadoNameById(id);
                        }
                        else
                        {
                            repNaoAssociado.GetAssociadoNameById(id);
                        }

                        eventoCategoriaPrazos.Add(new EventoCategoriaPrazo()
                        {
                            TipoAssociacao = (TipoAssociacaoE)type,
                            EventoId = model.EventoId,
                            Valor = model.Valor,
                            Prazo = model.Prazo,
                            GanhaAnuidade = false,
                            Categoria = id
                        });
                    }
                }
                else
                {
                    new CaltevoServiceBusiness(_test).GetCompleteListNaoAssociadosAndAssociados();

                    // Every associado gets an entry typed Associado and every non-associado an
                    // entry typed NaoAssociado, with the category set to its Id.
                    foreach (Associado associado in repAssociado.GetAll())
                    {
                        eventoCategoriaPrazos.Add(new EventoCategoriaPrazo()
                        {
                            TipoAssociacao = TipoAssociacaoE.Associado,
                            EventoId = model.EventoId,
                            Valor = model.Valor,
                            Prazo = model.Prazo,
                            GanhaAnuidade = false,
                            Categoria = associado.Id
                        });
                    }

                    foreach (NaoAssociado associado in repNaoAssociado.GetAll())
                    {
                        eventoCategoriaPrazos.Add(new EventoCategoriaPrazo()
                        {
                            TipoAssociacao = TipoAssociacaoE.NaoAssociado,
                            EventoId = model.EventoId,
                            Valor = model.Valor,
                            Prazo = model.Prazo,
                            GanhaAnuidade = false,
                            Categoria = associado.Id
                        });
                    }
                }

                // Entries are passed to the domain one by one through the single-entry overload,
                // and the method then returns the fixed success message.
                foreach (var eventoCategoriaPrazo in eventoCategoriaPrazos)
                {
                    eventoDomain.EventoCategoriaPrazoAdd(evento, eventoCategoriaPrazo);
                }

                return UMessage.SendSuccess("Lista de CategoriaPrazo adicionadas com sucesso");
            });
        }

        public string RemoveEventoCategoriaPrazo(IEnumerable<int> model)
        {
            return Execute("RemoveEventoCategoriaPrazo", model, unit =>
            {
                // The repository removes the deadlines with the given ids and builds the response
                // itself.
                return unit.GetRepEventoCategoriaPrazo().EventoCategoriaPrazoRemove(model);
            });
        }

        public string RemoveBeneficiarioBoletoEvento(IEnumerable<int> model)
        {
            return Execute("RemoveBeneficiarioBoletoEvento", model, unit =>
            {
                // Removal of the given beneficiary ids and the response text both come from the
                // repository.
                return unit.GetRepBeneficiariosBoletoEvento().BeneficiariosBoletoEventoRemove(model);
            });
        }

        public string RemoveBeneficiarioCartaoEvento(IEnumerable<int> model)
        {
            return Execute("RemoveBeneficiarioCartaoEvento", model, unit =>
            {
                // Same pattern for card beneficiaries: the repository removes the ids and forms
                // the reply.
                return unit.GetRepBeneficiariosCartaoEvento().BeneficiarioCartaoEventoRemove(model);
            });
        }

        public List<UsuarioModel> GetUsuariosWithInscricoesPaga(int model)
        {
            return Execute("GetUsuariosWithInscricoesPaga", model, unit =>
            {
                // The billing domain selects the users with paid registrations for the given id,
                // and the result is converted to UsuarioModel with the unit passed to the
                // conversion.
                return
                    ServiceUtils.ConvertChilds<List<UsuarioModel>>(
                        unit.GetCobrancaDomain().GetUsuariosWithInscricoesPagas(model), unit, true);
            });
        }

        public List<UsuarioModel> GetAssociadosWithInscricoesPaga(int model)
        {
            return Execute("GetAssociadosWithInscricoesPaga", model, unit =>
            {
                // Same as the previous query, but through the domain's associado variant.
                return
                    ServiceUtils.ConvertChilds<List<UsuarioModel>>(
                        unit.GetCobrancaDomain().GetAssociadosWithInscricoesPagas(model), unit, true);
            });
        }

        public List<InscricaoModel> GetInscricoesByEvento(int model)
        {
            return Execute("GetInscricoesByEvento", model, unit =>
            {
                // Converts the Inscricoes collection of the event with this id.
                return ServiceUtils.ConvertChilds<List<InscricaoModel>>(unit.GetRepEvento().GetEventoById(model).Inscricoes, unit, true);
            });
        }

        public InscricaoModel GetInscricaoByUsuarioAndEvento(EventoUsuarioModel model)
        {
            return Execute("GetInscricaoByUsuarioAndEvento", model, unit =>
            {
                var repInscricao = unit.GetRepInscricao();
                var repCobranca = unit.GetRepCobranca();
                // Finds the registration for the given login and event; null is returned when
                // there is none.
                var inscricao = repInscricao.GetInscricaoByUsuario(model.Login, model.EventoId);

                if (inscricao != null)
                {
                    var returnModel = ServiceUtils.ConvertChilds<InscricaoModel>(inscricao, unit, true);
                    // The charge status is looked up only when the registration has a charge
                    // token; 0 is used when no charge matches that token.
                    if (!string.IsNullOrWhiteSpace(inscricao.TokenCobranca))
                    {
                        var cobranca = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);
                        returnModel.StatusCobranca = cobranca == null ? 0 : (int)cobranca.StatusCobranca;
                    }

                    return returnModel;
                }

                return null;
            });
        }

        public List<InscricaoModel> GetInscricoesByLoginUsuario(string model)
        {
            return Execute("GetInscricoesByLoginUsuario", model, unit =>
            {
                var repInscricao = unit.GetRepInscricao();
                var repCobranca = unit.GetRepCobranca();
                // Returns null rather than an empty list when the login has no registrations.
                var inscricoes = repInscricao.GetInscricaoByUsuario(model);

                if (inscricoes.Any())
                {
                    var returnModel = ServiceUtils.ConvertChilds<List<InscricaoModel>>(inscricoes, unit, true);

                    // Each converted registration that has a token gets its status from its
                    // charge, with 0 when none is found.
                    foreach (var inscricao in returnModel.Where(x => !string.IsNullOrWhiteSpace(x.TokenCobranca)))
                    {
                        var cobranca = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);
                        inscricao.StatusCobranca = cobranca == null ? 0 : (int)cobranca.StatusCobranca;
                    }

                    return returnModel;
                }

                return null;
            });
        }

        public string ValidaCupom(ValidaCupomModel model)
        {
            return Execute("ValidaCupom", model, unit =>
            {
                EventoDomain eventoDomain = unit.GetEventoDomain();

                // An EventoId of 0 falls back to the event whose id is in the EventoLiberadoAPC
                // setting. If that event is not found, the Id of a new Evento is used.
                if (model.EventoId == 0)
                {
                    model.EventoId = (unit.GetRepEvento().GetEventoById(Convert.ToInt32(UAppSettings.GetSetting("EventoLiberadoAPC"))) ?? new Evento()).Id;
                }

                // A null coupon means the domain rejected it, and SendErrors reports the messages
                // it left in UError.
                Cupom cupom = eventoDomain.GetValidCupom(model.UsuarioId, model.EventoId, model.CodCupom);

                if (cupom == null)
                    return UMessage.SendErrors();

                // On success the response carries the coupon's DescontoPorPorcentagem value.
                return UMessage.SendSuccess(cupom.DescontoPorPorcentagem);
            });
        }

        public bool ReceberCrachaEmCasaForInscricaoId(ReceberCrachaModel model)
        {
            return Execute("ReceberCrachaEmCasaForInscricaoId", model, unit =>
            {
                var repInscricao = unit.GetRepInscricao();
                var repUsuario = unit.GetRepUsuario();
                var inscricao = repInscricao.GetInscricaoById(model.InscricaoId);
                // An empty login is passed when the registration is missing, so no member is read
                // from null. The check below still rejects that case.
                var usuario = repUsuario.GetUsuarioByLogin(inscricao == null ? "" : inscricao.UsuarioEvento.LoginUsuario);

                // The caller's UsuarioId must match the user who owns the registration.
                if (inscricao != null && usuario != null && model.UsuarioId == usuario.Id)
                {
                    // The option can be set only once, only when the event offers home delivery,
                    // and only up to and including the limit date. A limit equal to DateTime.Today
                    // still passes. Every other case returns false.
                    if (!inscricao.ReceberCrachaEmCasa.HasValue && inscricao.Evento.EntregaCrachaEmCasa && (inscricao.Evento.DataLimiteEntregaCracha >= DateTime.Today))
                    {
                        inscricao.ReceberCrachaEmCasa = true;
                        repInscricao.Update(inscricao);
                        repInscricao.SaveChanges();
                        return true;
                    }
                }

                return false;
            });
        }

        public string UpdateCredenciaisRetiradas(UpdateCredenciaisModel model)
        {
            return Execute("UpdateCredenciaisRetiradas", model, unit =>
            {
                try
                {
                    var repInscricao = unit.GetRepInscricao();
                    // Each listed registration has its pickup count raised by one, so an id listed
                    // twice is counted twice.
                    model.InscricoesIds.ForEach(x =>
                    {
                        Inscricao inscricao = repInscricao.First(i => i.Id == x);
                        inscricao.CredenciaisRetiradas += 1;
                        repInscricao.Update(inscricao);
                    });

                    // Changes are saved once, after every id has been processed, so an exception
                    // inside the loop leaves this call without saving.
                    repInscricao.SaveChanges();
                }
                catch (Exception e)
                {
                    // Any exception from the lookups or the save becomes a UError message, and the
                    // response is then the error list.
                    UError.AddMessage(e.Message);
                }

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("Retirada de credenciais atualizada com Sucesso!");
                }

                return UMessage.SendErrors();
            });
        }
    }
}
