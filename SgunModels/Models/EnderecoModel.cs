/*
 * Holds one address entirely as text, so Numero and Cep keep leading zeros and letters, and
 * nothing validates any field.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EnderecoModel
    {
        public int Id { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string Pais { get; set; }
        public string Cep { get; set; }
        public string Tipo { get; set; }
        /// <summary>
        /// DeCobranca and IsPublic are independent flags, and nothing here stops several addresses
        /// in one list from each having DeCobranca set.
        /// </summary>
        public bool DeCobranca { get; set; }
        public bool IsPublic { get; set; }
        public string Email { get; set; }
    }
}
