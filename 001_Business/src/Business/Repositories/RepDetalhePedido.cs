/*
 * Stores order detail lines (DetalhePedido) that link an order to a product and a quantity. It
 * adds them with validation and a registration timestamp, and lists them by order or by exhibitor,
 * event and product description. AddDetalhePedido turns the outcome into a UMessage by checking
 * UError after Add, which reports failures there instead of throwing.
 */
using System;
using Data;
using Data.Entities.ManualEletronico;
using System.Linq;
using Business.Repositories;
using TNValidate;
using Business.Utils;

namespace Business
{
    public class RepDetalhePedido : GenericRepository<DetalhePedido>
    {
        TNValidate.Validator Validator;

        public RepDetalhePedido(SgunEntities context)
            : base(context)
        {
            Validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);
        }

        public DetalhePedido GetDetalhePedidoById(int id)
        {
            return Single(x => x.Id == id);
        }

        /// <summary>
        /// Recupera a lista de anuncios do pedido
        /// </summary>
        /// <param name="pedidoId">Id do Pedido</param>
        /// <returns>Lista de DetalhePedido</returns>
        public IQueryable<DetalhePedido> GetListDetalhePedido(int pedidoId)
        {
            return Where(x => x.PedidoId == pedidoId);
        }

        public IQueryable<DetalhePedido> GetListDetalhesCredenciaisCompradas(int expositorId, int eventoId, string nomeCredencial)
        {
            // Matches credentials bought for an exhibitor in an event whose product description
            // contains nomeCredencial as a substring.
            return Where(x => x.Pedido.Expositor.Id == expositorId && x.Pedido.Expositor.EventoId == eventoId && x.Produto.Descricao.Contains(nomeCredencial));
        }

        public string AddDetalhePedido(DetalhePedido pEntity)
        {
            Add(pEntity);

            // UError can hold messages from earlier calls, and those also produce the error
            // response.
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Detalhe do Pedido adicionado com sucesso");
        }

        public override void Add(DetalhePedido pEntity)
        {
            // Checking for null first keeps IsInvalid from dereferencing a null entity. A null
            // entity and one that fails validation both get the same message.
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o Detalhe do Pedido.");
                return;
            }

            try
            {
                // The registration time is set here, so any value the caller supplied is
                // overwritten.
                pEntity.DataCadastro = DateTime.Now;
                base.Add(pEntity);
                SaveChanges();
            }
            catch (Exception err)
            {
                UError.AddMessage(err.Message);
            }
        }

        public override bool IsInvalid(DetalhePedido pEntity)
        {
            // All three ids and quantities must be above zero. A quantity of 0 fails.
            Validator.That(pEntity.PedidoId, "PedidoId").IsGreaterThan(0);
            Validator.That(pEntity.ProdutoId, "ProdutoId").IsGreaterThan(0);
            Validator.That(pEntity.Quantidade, "Quantidade").IsGreaterThan(0);
            
            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach((error) => 
                {
                    UError.AddMessage(error.ValidationMessage);
                });
            }

            return UError.HasErrors();
        }
    }
}
