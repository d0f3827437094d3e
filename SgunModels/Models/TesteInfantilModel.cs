/*
 * Holds only an id.
 */
namespace SgunModels.Models
{
    public class TesteInfantilModel
    {
        public int Id { get; set; }
    }
}
