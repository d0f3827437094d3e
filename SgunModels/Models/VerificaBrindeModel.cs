/*
 * Gift check request with a user string, the annual-fee year as a string and a list of gift
 * product ids.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class VerificaBrindeModel
    {
        public string Usuario { get; set; }
        public string AnoAnuidade { get; set; }
        public List<int> ProdutoBrindeId { get; set; }
    }
}
