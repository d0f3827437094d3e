namespace SgunModels.Models
{
    public class EventoPontuacaoCnaModel
    {
    }
}
