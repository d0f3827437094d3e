/*
 * Phone update for a user, naming the logged-in actor, with new entries to add and ids of phones
 * to remove.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class TelefoneUpdateModel
    {
        public int UsuarioId { get; set; }
        public string UsuarioLogin { get; set; }
        public int UsuarioLogadoId { get; set; }
        public List<TelefoneModel> NovosTelefones { get; set; }
        public List<int> TelefonesRemovidos { get; set; }
    }
}
