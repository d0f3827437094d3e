/*
 * Manages orders: lookups by exhibitor CNPJ, by exhibitor and event, or by a range of registration
 * days, plus guarded insert, update and cancel. Add and Update do not throw to the caller. They
 * record problems in the shared UError collection, and AddPedido and CancelarPedido read that
 * collection afterwards to build a UMessage reply. AddPedido validates the order and each of its
 * items through RepDetalhePedido before delegating to Add, which validates again, stamps the
 * registration time and saves.
 */
using Business.Repositories;
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using TNValidate;
using Data.Entities;
using Business.Utils;
using Data.Entities.ManualEletronico;

namespace Business
{
    public class RepPedido : GenericRepository<Pedido>
    {
        /// <summary>
        /// Created once per repository with Portuguese messages; IsInvalid copies its results into
        /// UError.
        /// </summary>
        private Validator Validator;

        public RepPedido(Data.SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        #region PUBLICS

        public Pedido GetPedidoById(int id)
        {
            return this.Single(x => x.Id == id);
        }

        public IQueryable<Pedido> GetListPedido(string cnpjExpeditor)
        {
            return Where(x => x.Expositor.CnpjExpositor == cnpjExpeditor);
        }

        public IQueryable<Pedido> GetListPedido(string cnpjExpeditor, int eventoId)
        {
            return Where(x => x.Expositor.CnpjExpositor == cnpjExpeditor && x.Expositor.EventoId == eventoId);
        }

        public IQueryable<Pedido> GetListPedido(int expositorId, int eventoId)
        {
            return Where(x => x.Expositor.Id == expositorId && x.Expositor.EventoId == eventoId);
        }

        public IQueryable<Pedido> GetListPedido(DateTime dataInicial, DateTime dataFinal)
        {
            // Both bounds are reduced to midnight and each stored DataCadastro is truncated inside
            // the query, so the range covers whole days inclusively. An order saved late on the
            // final day still matches, which a plain comparison against dataFinal at midnight
            // would miss.
            var inicio = dataInicial.Date;
            var fim = dataFinal.Date;
            return Where(x => DbFunctions.TruncateTime(x.DataCadastro) >= inicio && DbFunctions.TruncateTime(x.DataCadastro) <= fim);
        }

        public override void Add(Pedido pEntity)
        {
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o Pedido.");
                return;
            }

            // At least one beneficiary, boleto or card, must be set; an id of 0 counts as not
            // informed.
            if (pEntity.BeneficiarioBoletoId == 0 && pEntity.BeneficiarioCartaoId == 0)
            {
                UError.AddMessage("É obrigatório informar o Beneficiário do Cartão ou do Boleto.");
                return;
            }

            try
            {
                // Registration time is set here, overwriting any value the caller supplied, and
                // the save follows at once; a database failure becomes a UError message instead of
                // an exception.
                pEntity.DataCadastro = DateTime.Now;
                base.Add(pEntity);
                this.SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public string CancelarPedido(Pedido pEntity)
        {
            // The flag is set on the passed entity before Update, so if Update rejects it the
            // in-memory object still shows Cancelado true without having been saved.
            pEntity.Cancelado = true;

            Update(pEntity);

            if (UError.HasErrors())
                return UMessage.SendErrors();

            return UMessage.SendSuccess("Pedido cancelado com sucesso");
        }

        public override void Update(Pedido pEntity)
        {
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o Pedido.");
                return;
            }

            if (pEntity.BeneficiarioBoletoId == 0 && pEntity.BeneficiarioCartaoId == 0)
            {
                UError.AddMessage("É obrigatório informar o Beneficiário do Cartão ou do Boleto.");
                return;
            }

            try
            {
                base.Update(pEntity);
                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public string AddPedido(Pedido pedido)
        {
            if (pedido == null || IsInvalid(pedido))
                return UMessage.SendMessage("Dados do pedido inválidos.", UMessageType.Fault);

            var repDetalhePedido = new RepDetalhePedido(_context);

            if (pedido.DetalhesPedido == null)
                return UMessage.SendMessage("Não foram informados os itens do pedido.", UMessageType.Fault);

            // Every item is checked with its own repository's rules before anything is saved; the
            // first invalid item stops the call and names its product description in the reply.
            foreach (var detalhePedido in pedido.DetalhesPedido)
            {
                if (repDetalhePedido.IsInvalid(detalhePedido))
                    return UMessage.SendMessage(
                        string.Format("O item do pedido com a descrição {0} está incorreto.", detalhePedido.Produto.Descricao),
                        UMessageType.Fault);
            }


            try
            {
                // Add repeats the order validation and reports failures through UError rather than
                // throwing, so the HasErrors check below is what detects a rejected or failed
                // save.
                Add(pedido);

                if (UError.HasErrors())
                    return UMessage.SendErrors();

                return UMessage.SendSuccess("Pedido adicionado com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        public override bool IsInvalid(Pedido pEntity)
        {
            // The only rule here is that ExpositorId must be positive; the result reflects every
            // message in UError, including ones recorded before this call.
            Validator.That(pEntity.ExpositorId, "ExpositorId").IsGreaterThan(0);

            if (Validator.HasErrors())
                Validator.ValidatorResults.ToList().ForEach(error => { UError.AddMessage(error.ValidationMessage); });

            return Business.Utils.UError.HasErrors();
        }

        #endregion
    }
}
