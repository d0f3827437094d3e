/*
 * Holds a target user id and the UserLoggedName name, both set by the caller.
 */
namespace SgunModels.Models
{
    public class ZerarCreditosModel
    {
        public int UserId { get; set; }
        public string UserLoggedName { get; set; }
    }
}
