/*
 * Response wrapper with a timestamp, an error message, the paging window, a total count, a token
 * and a single TestesAcoModel result.
 */
using System;

namespace SgunModels.Models
{
    public class WSaudeResponse
    {
        public DateTime DataHora { get; set; }
        public string MsgErro { get; set; }
        public Paginacao Paginacao { get; set; }
        public int QtdTotal { get; set; }
        public string Token { get; set; }
        public TestesAcoModel RegisterArrayResults { get; set; }
    }
}
