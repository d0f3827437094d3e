/*
 * Reads, adds and updates products, following the same path for add and update. A string-returning
 * method calls the overridden Add or Update. That method validates, stamps the timestamps, hands
 * the entity to the base repository and saves. Problems land in UError, and the wrapper turns them
 * into an error or success text through UMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Entities.ManualEletronico;
using TNValidate;
using Business.Utils;
using Business.Repositories;


namespace Business
{
    public class RepProduto : GenericRepository<Produto>
    {
        #region Properties

        /// <summary>
        /// One Portuguese-language validator per instance, shared by every IsInvalid call.
        /// </summary>
        Validator Validator;

        #endregion

        #region Constructor

        public RepProduto(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        #endregion

        #region Business Methods

        public Produto GetProdutoById(int id)
        {
            return Single(x => x.Id == id);
        }

        public IList<Produto> GetListProduto()
        {
            // Goes straight to the context's Produto set and loads every product into memory.
            return _context.Produto.ToList();
        }

        public string AddProduto(Produto pEntity)
        {
            Add(pEntity);

            // The outcome of Add is known only through UError, because Add itself returns nothing.
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Produto adicionado com sucesso");
        }

        public override void Add(Produto pEntity)
        {
            // Because of the null test, IsInvalid is only reached with a real entity. A rejected
            // entity gets the generic message after any validator messages and is not saved.
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o Produto.");
                return;
            }

            try
            {
                pEntity.DataCadastro = DateTime.Now;
                // Both stamps come from separate DateTime.Now reads, so they can differ by a few
                // ticks.
                pEntity.DataAtualizacao = DateTime.Now;

                base.Add(pEntity);

                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public string UpdateProduto(Produto pEntity)
        {
            Update(pEntity);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Produto alterado com sucesso");
        }

        public override void Update(Produto pEntity)
        {
            // Update applies the same validation as Add, so a product that would be refused on
            // creation is also refused here.
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o Produto.");
                return;
            }

            try
            {
                // Only the update time changes on edit; DataCadastro keeps whatever value the
                // entity already carries.
                pEntity.DataAtualizacao = DateTime.Now;

                base.Update(pEntity);

                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public override bool IsInvalid(Produto pEntity)
        {
            Validator.That(pEntity.Descricao, nameof(pEntity.Descricao)).Not().IsEmpty("Deve ser informado a Descricao.");
            Validator.That(pEntity.Prazo,nameof(pEntity.Prazo)).IsNotMinMaxValue("Deve ser informado o prazo.");
            // The unit price must be strictly positive, so a price of 0 fails.
            Validator.That(pEntity.PrecoUnitario, nameof(pEntity.PrecoUnitario)).IsGreaterThan(0);
            Validator.That(pEntity.Unidade, nameof(pEntity.Unidade)).Not().IsEmpty("Deve ser informado a Unidade usada para este produto.");

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            // The result is UError.HasErrors(), so earlier messages in UError also count as
            // invalid.
            return UError.HasErrors();
        }
        #endregion
    }
}
