/*
 * Data-adjustment request between two user ids, a target and an incorrect one. Each id has its own
 * lists of registration and annual-fee ids, and any list may be null.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class SaveUsuarioAjusteDeDadosModel
    {
        public int UsuarioId { get; set; }
        public int UsuarioIdIncorrect { get; set; }
        public List<int> Inscricoes { get; set; }
        public List<int> Anuidades { get; set; }
        public List<int> InscricoesUserIncorrect { get; set; }
        public List<int> AnuidadesUserIncorrect { get; set; }
    }
}
