/*
 * Returns the history row with the given Codigo that has the highest Id, or null when none
 * matches, so a repeated code resolves to a single row.
 */
using System.Linq;
using Business.Repositories;
using Data;
using Data.Entities;

namespace Business
{
    public class RepUsuarioAtendimentoHistorico : GenericRepository<UsuarioAtendimentoHistorico>
    {
        public RepUsuarioAtendimentoHistorico(SgunEntities context)
            : base(context)
        { }

        public UsuarioAtendimentoHistorico GetUsuarioEmAtendimentoByCodigo(string codigo)
        {
            return Where(x => x.Codigo == codigo).OrderByDescending(x => x.Id).FirstOrDefault();
        }
    }
}
