/*
 * Row shape for an import of blood typing results: requester and receiver CRM, and for each
 * attribute an integer code beside its text, such as CodAntiA with AntiA, plus creation and change
 * times.
 */
using System;

namespace Data.Entities.Global
{
    public class ImportTipoSanguineo
    {
        public int Id { get; set; }
        public string CrmSolicitante { get; set; }
        public string CrmRecepcao { get; set; }
        public int CodAboRec { get; set; }
        public string AboRec { get; set; }
        public int CodAboSol { get; set; }
        public string AboSol { get; set; }
        public int CodAntiA { get; set; }
        public string AntiA { get; set; }
        public int CodAntiB { get; set; }
        public string AntiB { get; set; }
        public int CodCategoriaPaciente { get; set; }
        public string CategoriaPaciente { get; set; }
        public int CodConclusao { get; set; }
        public string Conclusao { get; set; }
        public int CodFeatorRH { get; set; }
        public string FatorRH { get; set; }
        public int CodFeatorSol { get; set; }
        public string FeatorSol { get; set; }
        public int CodGravidez { get; set; }
        public string Gravidez { get; set; }
        /// <summary>
        /// CodPrecedencia is a string, unlike the other code fields, which are ints.
        /// </summary>
        public string CodPrecedencia { get; set; }
        public string Precedencia { get; set; }
        public int CodPrescricao { get; set; }
        public string Prescricao { get; set; }
        /// <summary>
        /// Both dates are non-nullable, so an unset one reads as DateTime.MinValue.
        /// </summary>
        public DateTime DataCadastro { get; set; }
        public DateTime DataAlteracao { get; set; }
    }
}
