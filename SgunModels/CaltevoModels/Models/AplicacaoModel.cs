/*
 * Application data with live and test URLs, live and test token pairs stored as Guid values, and
 * its services as AplicacaoServicoModel entries.
 */
using System;
using System.Collections.Generic;

namespace CaltevoModels.Models
{
    public class AplicacaoModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Url { get; set; }
        public string TestUrl { get; set; }
        public Guid Token { get; set; }
        public Guid SecretToken { get; set; }
        public Guid TestToken { get; set; }
        public Guid TestSecretToken { get; set; }
        public List<AplicacaoServicoModel> Servicos { get; set; }
    }
}
