/*
 * Returns the open row (DataFim null) with the given Codigo that has the highest Id, or null when
 * no open row matches. Closed rows are never returned.
 */
using System.Linq;
using Business.Repositories;
using Data;
using Data.Entities;

namespace Business
{
    public class RepUsuarioEmAtendimento : GenericRepository<UsuarioEmAtendimento>
    {
        public RepUsuarioEmAtendimento(SgunEntities context)
            : base(context)
        { }

        public UsuarioEmAtendimento GetUsuarioEmAtendimentoByCodigo(string codigo)
        {
            return Where(x => x.Codigo == codigo && x.DataFim == null).OrderByDescending(x => x.Id).FirstOrDefault();
        }
    }
}
