/*
 * One credit usage entry: id, amount, and destination, credit type and note as strings.
 */
namespace SgunModels.Models
{
    public class UsuarioCreditoUtilizadoModel
    {
        public int Id { get; set; }
        public decimal Valor { get; set; }
        public string Destino { get; set; }
        public string TipoCredito { get; set; }
        public string Observacao { get; set; }
    }
}
