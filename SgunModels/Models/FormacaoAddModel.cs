/*
 * Pairs one user id with a list of FormacaoModel entries, which is null until set.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class FormacaoAddModel
    {
        public int UserID { get; set; }
        public List<FormacaoModel> Formacoes { get; set; }
    }
}
