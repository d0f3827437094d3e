namespace SgunModels.Reports.Procedures
{
    // relatorio_adimplentes answers the columns of the mala direta.
    public class GetAdimplentes : GetMalaDireta
    {
    }
}
