/*
 * Looks up the HTML content of an application by its Tipo, with one method per fixed type literal.
 * Both return queries, so callers can still filter, order or pick a row, and nothing limits the
 * result to one row.
 */
using System.Linq;
using Business.Repositories;
using Data;
using Data.Entities;

namespace Business
{
    public class RepHtmlContent : GenericRepository<HtmlContent>
    {
        public RepHtmlContent(SgunEntities context)
            : base(context)
        {
        }

        public IQueryable<HtmlContent> GetTermoDeUsoByApplicationId(int applicationId)
        {
            return Where(x => x.ApplicationId == applicationId && x.Tipo == "TermoDeUso");
        }

        public IQueryable<HtmlContent> GetPoliticaDePrivacidadeByApplicationId(int applicationId)
        {
            return Where(x => x.ApplicationId == applicationId && x.Tipo == "PoliticaDePrivacidade");
        }
    }
}
