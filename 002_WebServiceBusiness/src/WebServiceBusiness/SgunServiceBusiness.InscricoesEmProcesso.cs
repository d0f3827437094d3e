/*
 * Selects, from a batch of users identified by GUID, those whose registration for one configured
 * event is not settled. Users count if they have no registration for it, a registration with no
 * charge token, or a token matching an unpaid charge. The three login lists are merged and mapped
 * back to the users' GUIDs.
 */
namespace WebServiceBusiness {
    using Business;
    using Business.Domain;
    using Business.Repositories;
    using Business.Utils;
    using Data.Entities;
    using Data.Entities.Evento;
    using Data.Entities.Financeiro;
    using Newtonsoft.Json;
    using SgunModels.Models;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net.Mail;
    using System.Runtime.CompilerServices;
    
    public partial class SgunServiceBusiness {
        /*
        public string UpdateInscricao(InscricaoModel model) {
            return this.Session<string>(delegate(UnitOfWork unit) {
                EventoDomain eventoDomain = unit.GetEventoDomain();
                Inscricao inscricao = ServiceUtils.ConvertChilds<Inscricao>(model);
                Evento evento = new Evento {
                    Id = model.Evento.Id,
                    DataAtualizacao = model.Evento.DataAtualizacao,
                    DataInicial = model.Evento.DataInicial,
                    DataFinal = model.Evento.DataFinal,
                    DataCadastro = model.Evento.DataCadastro,
                    Descricao = model.Evento.Descricao,
                    LocalEventoId = model.Evento.LocalEventoId,
                    DataLimiteManualEletronico = model.Evento.DataLimiteManualEletronico
                };
                Data.Entities.Evento.UsuarioEvento usuarioEvento = new Data.Entities.Evento.UsuarioEvento {
                    Id = model.UsuarioEvento.Id,
                    CategoriaAssociado = model.UsuarioEvento.CategoriaAssociado,
                    Crm = model.UsuarioEvento.Crm,
                    Nome = model.UsuarioEvento.Nome,
                    NomeCracha = model.UsuarioEvento.NomeCracha,
                    EnderecoEventoId = model.UsuarioEvento.EnderecoEventoId,
                    TelefoneNumero = model.UsuarioEvento.TelefoneNumero,
                    Email = model.UsuarioEvento.Email,
                    TipoAssociacao = model.UsuarioEvento.TipoAssociacao,
                    LoginUsuario = model.UsuarioEvento.LoginUsuario,
                    TelefoneDDI = model.UsuarioEvento.TelefoneDDI,
                    TelefoneDDD = model.UsuarioEvento.TelefoneDDD,
                    CrmUf = model.UsuarioEvento.CrmUf
                };
                inscricao.Evento = evento;
                inscricao.UsuarioEvento = usuarioEvento;
                return eventoDomain.UpdateInscricao(inscricao);
            });
        }
        */
        public List<Guid> RecuperarIncricoesEmProcessoECancelar(AtualizaInscricoesUsuariosModel model) {
            // The body runs inside Session with a UnitOfWork, and Session's value is returned.
            return this.Session<List<Guid>>(delegate(UnitOfWork unit) {
                // Each string must be a valid GUID format, because new Guid throws on anything
                // else, which aborts the whole call.
                Guid[] usuariosGuids = Array.ConvertAll(model.UsuariosGuids, id => new Guid(id));
                IQueryable<Usuario> usuarios = unit.GetRepUsuario().Where(x => usuariosGuids.Contains(x.Guid));
                // The event id comes from configuration, and Convert.ToInt32 throws if the setting
                // is not numeric.
                int congressoId = Convert.ToInt32(UAppSettings.GetSetting("EventoLiberadoAPC"));
                // This stays a deferred query, so the event filter sits inside Any and is
                // reapplied each time the later steps enumerate it.
                IQueryable<Inscricao> inscricoesPorCongressoEUsuario = unit.GetRepInscricao().Where(x => usuarios.Any(y => y.Login == x.UsuarioEvento.LoginUsuario && x.EventoId == congressoId));
                // These are logins of requested users with no registration for this event.
                List<string> usuariosSemTitulo = usuarios.Select(x => x.Login).Except(inscricoesPorCongressoEUsuario.Select(x => x.UsuarioEvento.LoginUsuario)).ToList();
                // A registration with a null token has no charge to check, so its owner is counted
                // as unsettled directly.
                List<string> usuariosComTokenNulo = inscricoesPorCongressoEUsuario.Where(x => x.TokenCobranca == null).Select(x => x.UsuarioEvento.LoginUsuario).ToList();
                IQueryable<Inscricao> inscricoesEmProcesso = inscricoesPorCongressoEUsuario.Where(x => x.TokenCobranca != null);
                // Tokens are lower-cased on both sides, so "ABC" matches "abc". Only charges not
                // marked Paga count, and the login is read from the charge's own user.
                List<string> usuariosComTokenCobrancaOk = unit.GetRepCobranca().Where(x => x.StatusCobranca != StatusCobranca.Paga && inscricoesEmProcesso.Any(y => y.TokenCobranca.ToLower() == x.TokenCobranca.ToLower())).Select(x => x.UsuarioCobranca.LoginUsuario).ToList();
                IEnumerable<string> usuariosLogin = (usuariosComTokenNulo).Concat(usuariosComTokenCobrancaOk);
                // One login may appear in more than one list, which is harmless because the next
                // step only tests membership.
                usuariosLogin = usuariosLogin.Concat(usuariosSemTitulo);
                // Going back through usuarios means only requested users are returned. For
                // example, users A, B and C, where A has no registration, B has a null token and
                // C's token matches a paid charge, yield the GUIDs of A and B.
                return usuarios.Where(x => usuariosLogin.Contains(x.Login)).Select(x => x.Guid).ToList();
            });
        }
    }
}
