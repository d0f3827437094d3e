/*
 * Plain string record pairing an Inscricao and Associado with an Anuidade and a Brinde.
 */
namespace Business
{
    public class BrindeDireito
    {
        public string Inscricao { get; set; }
        public string Associado { get; set; }
        public string Anuidade { get; set; }
        public string Brinde { get; set; }
    }
}
