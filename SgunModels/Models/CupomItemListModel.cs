namespace SgunModels.Models
{
    public class CupomItemListModel
    {
    }
}
