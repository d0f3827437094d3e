/*
 * Version status for an application: id, a current flag, application id, version string and a
 * StatusApplication enum value.
 */
namespace SgunModels.Models
{
    public class STatusVersao
    {
        public int Id { get; set; }
        public bool Atual { get; set; }
        public int ApplicationId { get; set; }
        public string Version { get; set; }
        public SgunModels.Enums.StatusApplication StatusAPP { get; set; }
    }
}
