// Stand-in for the Febrasgo web-service client: an associate as the Febrasgo API describes it.
namespace Febrasgo
{
    public class Associated
    {
        public string cpf_cnpj { get; set; }

        public string category { get; set; }
    }
}
