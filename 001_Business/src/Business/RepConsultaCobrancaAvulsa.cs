/*
 * Lists the standalone charges of one user. These are the charges that pass the caller's filter,
 * belong to the user's login, and are tied neither to a generated annuity nor to an event
 * registration token.
 */
using System.Collections.Generic;
using System.Linq;
using Business.Utils;
using SgunModels.Models;

namespace Business
{
    public class RepConsultaCobrancaAvulsa
    {
        private readonly UnitOfWork _unit;

        public RepConsultaCobrancaAvulsa(UnitOfWork unit)
        {
            _unit = unit;
        }

        public List<CobrancaListaModel> GetBuscaCobrancaAvulsa(BuscaAvancadaCobrancaFiltroModel filtro)
        {
            var usuario = _unit.GetRepUsuario().GetUsuarioById(filtro.UsuarioId);
            // An unknown UsuarioId yields an empty list rather than an error.
            if (usuario == null)
            {
                return new List<CobrancaListaModel>();
            }

            // This stays a query, not a list, so the Contains below becomes a subquery inside the
            // single database query.
            var tokensInscricao = _unit.GetRepInscricao().Where(x => x.UsuarioEvento.LoginUsuario == usuario.Login && x.TokenCobranca != null).Select(x => x.TokenCobranca);

            return _unit.GetRepCobranca().GetCobrancaByFilter(filtro)
                .Where(x => x.UsuarioCobranca.LoginUsuario == usuario.Login && !x.AnuidadeGeradas.Any() && !tokensInscricao.Contains(x.TokenCobranca))
                .ToList()
                .ConvertChilds<List<CobrancaListaModel>>();
        }
    }
}
