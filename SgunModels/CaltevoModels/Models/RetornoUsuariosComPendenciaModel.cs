/*
 * Wraps a list of ListaResidentePendenteModel entries.
 */
using System.Collections.Generic;
using SgunModels.Models;

namespace CaltevoModels.Models
{
    public class RetornoUsuariosComPendenciaModel
    {
        public List<ListaResidentePendenteModel> Usuarios { get; set; }
    }
}
