/*
 * Looks up users for the current congress event and returns a serialized response for each search.
 * Each method runs its work inside Execute with a unit of work. It takes the last id from the
 * "EventosCongressos" setting and finds that event when it starts in the current year. It then
 * runs a CPF or name query, depending on whether the term parses as a long, and builds the user
 * list for that event. The second method only returns users with an inscription on the event.
 * Messages collect in UError and are checked at the end, so any message added earlier turns the
 * result into the error response.
 */
using Business;
using Business.Utils;
using Data.Entities;
using System;
using System.Linq;
using System.Web;
using SgunModels;
using Newtonsoft.Json;
using Data.Entities.Evento;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        public string GetUsuariosSGEBySearch(string term)
        {
            return Execute(
                nameof(GetUsuariosSGEBySearch),
                term,
                (UnitOfWork unit) =>
                {
                    var serialized = string.Empty;

                    var repEvento = unit.GetRepEvento();

                    // The setting is a comma-separated list of ids, and only the last one is used,
                    // so "3,7,12" selects event 12. A non-numeric entry makes Convert.ToInt32
                    // throw.
                    var eventoId = UAppSettings.GetSetting("EventosCongressos")
                        .Split(',')
                        .Select(x => Convert.ToInt32(x))
                        .Last();

                    var ano = DateTime.Now.Year;

                    // The event matches only when its start date falls in the current calendar
                    // year.
                    var eventoVigente = repEvento.First(x => eventoId == x.Id && x.DataInicial.Year == ano);

                    if (eventoVigente == null)
                    {
                        UError.AddMessage("Não existe evento para o ano atual cadastrado no SGUn.");
                    }
                    else
                    {
                        //FILTROS
                        long cpf;
                        IQueryable<Usuario> consulta;
                        // A term made only of digits, such as "12345678901", goes to the CPF query
                        // with a limit of 30. Any other term, like "Maria", goes to the name query
                        // with a limit of 20.
                        if (long.TryParse(term, out cpf))
                        {
                            consulta = unit.GetRepUsuario().GetUsuariosByCpf(term, 30);
                        }
                        else
                        {
                            consulta = unit.GetRepUsuario().GetUsuariosByName(term, 20);
                        }

                        // The query goes to BuildUserList together with the matched event's id. An
                        // empty list becomes an error message rather than an empty success.
                        var Users = BuildUserList(consulta, unit, eventoVigente.Id);

                        if (Users.Any())
                        {
                            serialized = UMessage.SendSuccess(Users);
                        }
                        else
                        {
                            UError.AddMessage("Nenhum usuário encontrado.");
                        }
                    }

                    // This checks every message queued in UError, not only the ones added in this
                    // lambda.
                    if (UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }

                    return serialized;
                });
        }

        public string GetUsuariosInscritoSGEBySearch(string term)
        {
            return Execute(
                nameof(GetUsuariosSGEBySearch),
                term,
                (UnitOfWork unit) =>
                {
                    var serialized = string.Empty;

                    var repEvento = unit.GetRepEvento();
                    var repUsuario = unit.GetRepUsuario();

                    var eventoId = UAppSettings.GetSetting("EventosCongressos")
                        .Split(',')
                        .Select(x => Convert.ToInt32(x))
                        .Last();

                    var ano = DateTime.Now.Year;

                    var eventoVigente = repEvento.First(x => eventoId == x.Id && x.DataInicial.Year == ano);

                    // Inscriptions are filtered by the configured id, and the query is passed into
                    // the user searches below so only registered users are returned.
                    var Inscricoes = unit.GetRepInscricao().Where(x => x.EventoId == eventoId);

                    if (eventoVigente == null)
                    {
                        UError.AddMessage("Não existe evento para o ano atual cadastrado no SGUn.");
                    }
                    else
                    {
                        //FILTROS
                        long cpf;
                        IQueryable<Usuario> consulta;
                        // Unlike the method above, both branches here use the same limit of 30.
                        if (long.TryParse(term, out cpf))
                        {
                            consulta = repUsuario.GetUsuariosInscritoByCpf(term, 30, Inscricoes);
                        }
                        else
                        {
                            consulta = repUsuario.GetUsuarioInscritoByName(term, 30, Inscricoes);
                        }

                        var Users = BuildUserList(consulta, unit, eventoVigente.Id);

                        if (Users.Any())
                        {
                            serialized = UMessage.SendSuccess(Users);
                        }
                        else
                        {
                            UError.AddMessage("Nenhum usuário encontrado.");
                        }
                    }

                    if (UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }

                    return serialized;
                });
        }


     }
}
