/*
 * Holds two separate lists, one of AssociadoModel and one of NaoAssociadoModel.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AssociadosNaoAssociadosModel
    {
        public List<AssociadoModel> Associados { get; set; }
        public List<NaoAssociadoModel> NaoAssociados { get; set; }
    }
}
