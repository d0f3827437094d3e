/*
 * Social profile update for a user, sent by a logged-in user, with four profile link strings, each
 * matched by an IsPublic flag. The flags are bools, so an omitted one arrives false.
 */
namespace SgunModels.Models
{
    public class UpdateSocialModel
    {
        public int UsuarioId { get; set; }
        public int UsuarioLogadoId { get; set; }
        public string Facebook { get; set; }
        public string Twitter { get; set; }
        public string Lattes { get; set; }
        public string Linkedin { get; set; }
        public bool IsPublicFacebook { get; set; }
        public bool IsPublicTwitter { get; set; }
        public bool IsPublicLattes { get; set; }
        public bool IsPublicLinkedin { get; set; }
    }
}
