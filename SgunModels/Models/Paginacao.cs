/*
 * Two paging integers, a start position and a record count, with no range checks.
 */
namespace SgunModels.Models
{
    public class Paginacao
    {
        public int ContagemInicio { get; set; }
        public int ContagemQtdRegistros { get; set; }
    }
}
