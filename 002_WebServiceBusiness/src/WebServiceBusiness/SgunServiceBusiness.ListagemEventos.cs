/*
 * Builds event models for the web service: a plain list of every event sorted by description, and
 * a list of open events with cupom lot prefixes, the users responsible for cupons, and a count of
 * registrants plus companions. Each method opens its own unit of work, and all repository reads
 * and deferred queries are evaluated before it is disposed.
 */
using BoletoNet;
using Business;
using Business.Repositories;
using Business.Utils;
using Dapper;
using Data;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SgunModels;
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        public List<EventoModel> GetEventos()
        {
            using (var unit = CreateUnitOfWork())
            {
                // Each entity is projected to a model and sorted by Descricao, and ToList runs the
                // query while the unit is still open.
                return unit.GetRepEvento().GetAll().Select(x => new EventoModel
                {
                    Id = x.Id,
                    DataInicial = x.DataInicial,
                    DataFinal = x.DataFinal,
                    DataInicialInscricoesInternet = x.DataInicialInscricoesInternet,
                    DataFinalInscricoesInternet = x.DataFinalInscricoesInternet,
                    DataLimiteManualEletronico = x.DataLimiteManualEletronico,
                    Descricao = x.Descricao
                }).OrderBy(x => x.Descricao).ToList();
            }
        }

        public List<EventoModel> GetEventosAbertos()
        {
            using (var unit = CreateUnitOfWork())
            {

                var repEvento = unit.GetRepEvento();
                var repInscricao = unit.GetRepInscricao();
                var repAcompanhantes = unit.GetRepAcompanhante();
                var eventos = repEvento.GetListEventosAbertos();

                // A lot prefix is the first four characters of a cupom code, deduplicated per
                // event. For example, codes "AB12X9" and "AB12Z0" yield the single lot "AB12".
                // Codes shorter than four characters make Substring throw.
                var siglas = eventos.Select(x => new
                {
                    x.Id,
                    Lotes = x.Cupons.Select(y => y.CodigoIdentificador.Substring(0, 4)).Distinct()
                });

                // Distinct compares anonymous objects by every property, so a user responsible for
                // several cupons of the same event appears once.
                var responsaveis = eventos.SelectMany(x =>
                                        x.Cupons.Where(y => y.ResponsavelCupomId.HasValue)
                                                .Select(y => new
                                                {
                                                    x.Id,
                                                    y.ResponsavelCupomId,
                                                    Nome = y.ResponsavelCupom.Nome,
                                                    Login = y.ResponsavelCupom.Login,
                                                })
                                    
                                    ).Distinct();

                var retorno = ServiceUtils.ConvertChilds<List<EventoModel>>(eventos, unit, true, new[] { "Cupom", "Evento", "Usuario.Cupoms" });

                retorno.ForEach(
                    x =>
                        {
                            x.LotesCupons = siglas.FirstOrDefault(y => y.Id == x.Id).Lotes.ToList();
                            // Keyed by responsible user id, with the value formatted as name,
                            // slash, login.
                            x.ResponsaveisCupons = responsaveis.Where(y => y.Id == x.Id).ToDictionary(y => y.ResponsavelCupomId.Value, y => y.Nome + "/" + y.Login);
                            // Registrations for the event plus companions whose registration
                            // belongs to it. For example, 10 registrations with 4 companions give
                            // 14.
                            x.NumInscritos = repInscricao.Where(i => i.EventoId == x.Id).Count() + 
                                             repAcompanhantes.Where(a => a.Inscricao.EventoId == x.Id).Count();
                        }
                     );

                return retorno;
            }
            
        }
    }
}
