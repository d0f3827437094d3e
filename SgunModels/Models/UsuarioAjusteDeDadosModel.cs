/*
 * Groups a user's registrations and annual fees as two lists of AjusteDeDadosModel.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class UsuarioAjusteDeDadosModel
    {
        /// <summary>
        /// Both lists start empty so callers can Add without null checks, though the setters can
        /// still replace them with null.
        /// </summary>
        public UsuarioAjusteDeDadosModel()
        {
            Inscricoes = new List<AjusteDeDadosModel>();
            Anuidades = new List<AjusteDeDadosModel>();
        }

        public List<AjusteDeDadosModel> Inscricoes { get; set; }
        public List<AjusteDeDadosModel> Anuidades { get; set; }
    }
}
