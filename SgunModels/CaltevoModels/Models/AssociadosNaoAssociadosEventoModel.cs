/*
 * Members and non-members, each listed both overall and for an event, kept in four separate lists.
 */
using System.Collections.Generic;
using SgunModels.Models;

namespace CaltevoModels.Models
{
    public class AssociadosNaoAssociadosEventoModel
    {
        public List<AssociadoModel> Associados { get; set; }
        public List<NaoAssociadoModel> NaoAssociados { get; set; }
        public List<AssociadoModel> AssociadosEvento { get; set; }
        public List<NaoAssociadoModel> NaoAssociadosEvento { get; set; }
    }
}
