// Stand-in for the client of the outside Civer API (a server of another organisation): it is not called; every look-up answers "nothing found".
using System.Collections.Generic;
using System.Linq;
using SgunModels.Models;

namespace Civer
{
    public class RequestServices
    {
        public CiverApiClient CiverApi { get; } = new CiverApiClient();
    }

    public class CiverApiClient
    {
        public List<CiverADM> GetListCiverADM(string login)
        {
            return new List<CiverADM>();
        }
    }

    public class CiverADM
    {
    }

    public static class CiverExtensions
    {
        public static List<EventosValidacaoCiverViewModel> ToImCiverViewModel(this List<CiverADM> list, int usuarioId)
        {
            return list.Select(x => new EventosValidacaoCiverViewModel()).ToList();
        }
    }
}
