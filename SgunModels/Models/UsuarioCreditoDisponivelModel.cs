/*
 * A user's available credit, split into annual-fee and registration amounts.
 */
namespace SgunModels.Models
{
    public class UsuarioCreditoDisponivelModel
    {
        public decimal Anuidade { get; set; }
        public decimal Inscricao { get; set; }
    }
}
