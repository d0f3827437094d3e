/*
 * Filter with an id, a responsible-party login and a checked flag.
 */
namespace SgunModels.Models
{
    public class UserFilterModel
    {
        public int Id { get; set; }
        public string LoginResponsavel { get; set; }
        public bool ResponsavelChecked { get; set; }
    }
}
