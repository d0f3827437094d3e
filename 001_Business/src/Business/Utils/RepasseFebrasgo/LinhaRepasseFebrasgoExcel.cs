/*
 * Plain data row holding a person's name, login, CRM number and email, plus a payment date, a
 * decimal amount and a fee description; [Serializable] lets serializers that require the attribute
 * copy it.
 */
using System;

namespace Business.Utils.RepasseFebrasgo
{
    [Serializable]
    public class LinhaRepasseFebrasgoExcel
    {
        public String Nome { get; set; }
        public String LoginUsuario { get; set; }
        public String NumCrm { get; set; }
        public String Email { get; set; }
        public DateTime DataPagamento { get; set; }
        public Decimal ValorRepasse { get; set; }
        public String DescricaoAnuidade { get; set; }
    }
}
