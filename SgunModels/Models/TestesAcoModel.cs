/*
 * One test result record with CPF and name, start and end times, an error message, location, and
 * score, time, answer and question fields. Score, Tempo and SessionDateCreated are strings while
 * the start and end times are DateTime, so any number or date parsing happens outside this class.
 */
using System;

namespace SgunModels.Models
{
    public class TestesAcoModel
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public string CPF { get; set; }
        public string Nome { get; set; }
        public DateTime DataHoraInicioTeste { get; set; }
        public DateTime DataHoraTerminoTeste { get; set; }
        public string MensagemErro { get; set; }
        public string LocalTeste { get; set; }
        public string Score { get; set; }
        public string Tempo { get; set; }
        public string Resposta { get; set; }
        public string NoAnswer { get; set; }
        public string CodQuestao { get; set; }
        public string CodTeste { get; set; }
        public string Identificador { get; set; }
        public string Quesito { get; set; }
        public string SessionDateCreated { get; set; }
    }
}
