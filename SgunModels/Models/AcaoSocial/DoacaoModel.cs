/*
 * Donation record with the donor's name, CPF and email, an integer donation type, a nullable
 * regional delivery id and a pickup address object.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models.AcaoSocial
{
    public class DoacaoModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Cpf { get; set; }
        public string Email { get; set; }
        public int TipoDoacao { get; set; }
        public int? RegionalEntregaId { get; set; }
        public EnderecoRetiradaModel EnderecoRetirada { get; set; }
    }
}
