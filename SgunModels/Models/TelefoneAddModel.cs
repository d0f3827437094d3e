/*
 * Adds a list of phone entries to the user given by UserID.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class TelefoneAddModel
    {
        public int UserID { get; set; }
        public List<TelefoneModel> Telefones { get; set; }
    }
}
