/*
 * Pairs one user id with a list of EnderecoModel entries, which is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EnderecoAddModel
    {
        public int UserID { get; set; }
        public List<EnderecoModel> Enderecos { get; set; }
    }
}
