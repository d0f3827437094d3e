/*
 * One answer row linked to an Aco by AcoId, with answer, NoAnswer text, question and test codes,
 * identifier and Quesito; SessionDateCreated is a string here, unlike the DateTime on Aco.
 */
namespace Data.Entities.Global
{
    public class AcoResultado
    {
        public int Id { get; set; }
        public int AcoId { get; set; }
        public string Resposta { get; set; }
        public string NoAnswer { get; set; }
        public string CodQuestao { get; set; }
        public string CodTeste { get; set; }
        public string Identificador { get; set; }
        public string Quesito { get; set; }
        public string SessionDateCreated { get; set; }
    }
}
