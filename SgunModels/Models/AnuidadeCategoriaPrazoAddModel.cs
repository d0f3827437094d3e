/*
 * Wraps one annuity id with a list of AnuidadeCategoriaPrazoModel category-deadline entries.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AnuidadeCategoriaPrazoAddModel
    {
        public int AnuidadeId { get; set; }
        public List<AnuidadeCategoriaPrazoModel> ListCategoriaPrazo { get; set; }
    }
}
