/*
 * Status summary for a user: whether the data is up to date, which annual-fee and documentation
 * requirements apply, the documentation outcome with a rejection reason, and payment flags. Each
 * requirement flag is separate from its outcome flag, so a consumer compares pairs such as
 * RequerDocumentacao with EnviouDocumentacao.
 */
namespace SgunModels.Models
{
    public class UsuarioStatusModel
    {
        public int UsuarioId { get; set; }
        public string UsuarioLogin { get; set; }
        public bool Atualizado { get; set; }
        public bool RequerPagamentoAnuidade { get; set; }
        public bool RequerDocumentacao { get; set; }
        public bool DocumentacaoAprovada { get; set; }
        public bool DocumentacaoReprovada { get; set; }
        public string MotivoReprovacao { get; set; }
        public bool EnviouDocumentacao { get; set; }
        public bool PagouAnuidade { get; set; }
        public bool PagouFebrasgo { get; set; }
        public bool RequerValidacaoFebrasgo { get; set; }
        /// <summary>
        /// The Cadastro and Atual pairs let a consumer detect a change of association type or
        /// category by comparing them.
        /// </summary>
        public EnumGlobalModel.TipoAssociacao TipoCadastro { get; set; }
        public EnumGlobalModel.TipoAssociacao TipoAtual { get; set; }
        public int CategoriaCadastro { get; set; }
        public int CategoriaAtual { get; set; }
    }
}
