/*
 * Queries user observations, the notes that one user records about another. Two methods project
 * each note into an anonymous object that carries the subject's name and the author's name and
 * photo URL. The other methods return whole entities or a count. All of them read through the
 * inherited GetAll and First on the shared context.
 */
using System.Collections.Generic;
using System.Linq;
using Business.Repositories;
using Data;
using Data.Entities;
using TNValidate;
using SgunModels.Models;
using System.Configuration;
using System;


namespace Business
{
    public class RepUsuarioObservacao : GenericRepository<UsuarioObservacao>
    {

        public RepUsuarioObservacao(SgunEntities context)
            : base(context)
        { }

        public UsuarioObservacao GetById(int idObs)
        {
            return First(x => x.Id == idObs);
        }

        public IQueryable<Object> GetListObservacoes()
        {
            // The photo URL is the UrlPath app setting followed by the author's stored PathFoto.
            var path = System.Configuration.ConfigurationManager.AppSettings["UrlPath"];

            // Notes are sorted newest change first before projecting, across all users.
            return GetAll().OrderByDescending(o => o.DataAlteracao)
                           .Select(x => new
                           {
                               x.Id,
                               x.Observacao,
                               x.DataCadastro,
                               x.DataAlteracao,
                               x.UsuarioId,
                               UsuarioNome = x.Usuario.Nome,
                               UsuarioCadastroNome = x.UsuarioCadastro.Nome,
                               x.UsuarioCadastroId,
                               UsuarioCadastroFoto = path + x.UsuarioCadastro.PathFoto
                           });
        }

        public IQueryable<Object> GetListObservacoesUser(int idUser)
        {
            var path = System.Configuration.ConfigurationManager.AppSettings["UrlPath"];

            // This method filters to one subject and projects first, then sorts by the projected
            // DataAlteracao. The result has the same shape and order as GetListObservacoes, but
            // for one user only.
            return GetAll().Where(x => x.UsuarioId == idUser)
                           .Select(x => new
                           {
                               x.Id,
                               x.Observacao,
                               x.DataCadastro,
                               x.DataAlteracao,
                               x.UsuarioId,
                               UsuarioNome = x.Usuario.Nome,
                               UsuarioCadastroNome = x.UsuarioCadastro.Nome,
                               x.UsuarioCadastroId,
                               UsuarioCadastroFoto = path + x.UsuarioCadastro.PathFoto
                           })
                           .OrderByDescending(o => o.DataAlteracao);
        }

        public List<UsuarioObservacao> GetListObservacoesByUser(int usuarioCadastroId, int idUser)
        {
            // Returns the notes on idUser written by anyone other than usuarioCadastroId. The
            // results are loaded into a List at once, so later changes to the context do not
            // affect them.
            return GetAll().Where(x => x.UsuarioCadastroId != usuarioCadastroId && x.UsuarioId == idUser).ToList();
        }

        public int CountObservacoesByUser(int idUser)
        {
            // Counts every note about idUser, whoever wrote it.
            return GetAll().Where(x => x.UsuarioId == idUser).Count();
        }
    }
}
