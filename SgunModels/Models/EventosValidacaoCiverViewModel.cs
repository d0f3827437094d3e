/*
 * Declares no members, so an instance carries no data beyond its type.
 */
namespace SgunModels.Models
{
    public class EventosValidacaoCiverViewModel
    {
    }
}
