/*
 * Loads one EDISTeste by Id through the repository's First and converts it to a TesteInfantilModel
 * through ConvertChilds.
 */
using System.Linq;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities.Global;
using SgunModels.Models;

namespace Business
{
    public class RepEDISTeste : GenericRepository<EDISTeste>
    {
        public RepEDISTeste(SgunEntities context)
            : base(context)
        {
        }

        public TesteInfantilModel CarregarTesteEInfantil(int id)
        {
            return First(x => x.Id == id).ConvertChilds<TesteInfantilModel>();
        }
    }
}
