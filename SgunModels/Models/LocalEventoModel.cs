/*
 * A place with an id, a name, a description and a contact phone; its address lives in the nested
 * EnderecoEvento, which is null until set.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class LocalEventoModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public string TelefoneContato { get; set; }
        public EnderecoEventoModel EnderecoEvento { get; set; }
    }
}
