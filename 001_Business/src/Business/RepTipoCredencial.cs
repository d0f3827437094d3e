/*
 * Repository for TipoCredencial that validates the description and saves immediately through the
 * shared context, recording failures in UError instead of throwing. AddTipoCredencial and
 * UpdateTipoCredencial wrap Add and Update and convert the UError state into a reply string.
 */
using System;
using System.Linq;
using Data;
using Business.Repositories;
using Data.Entities;
using Data.Entities.ManualEletronico;
using Business.Utils;

using TNValidate;
using TNValidate.Shared;

namespace Business
{
    public class RepTipoCredencial : GenericRepository<TipoCredencial>
    {
        Validator Validator;

        public RepTipoCredencial(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public TipoCredencial GetTipoCredencialById(int id)
        {
            return Single(x => x.Id == id);
        }

        /// <summary>
        /// Looks a type up by its description text, the same text RepCredenciado uses to match
        /// purchased credentials, so descriptions are expected to be unique.
        /// </summary>
        public Int32 GetIdByDescricaoCredencial(string descricao)
        {
            return Single(x => x.Descricao == descricao).Id;
        }

        public String AddTipoCredencial(TipoCredencial pEntity)
        {
            Add(pEntity);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("TipoCredencial adicionado com sucesso");
        }

        public override void Add(TipoCredencial pEntity)
        {
            // Unlike the Credenciado and Montadora repositories, no timestamps are set before
            // saving.
            if (pEntity == null || this.IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o objeto TipoCredencial.");
                return;
            }

            try
            {
                base.Add(pEntity);
                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public String UpdateTipoCredencial(TipoCredencial pEntity)
        {
            Update(pEntity);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("TipoCredencial alterado com sucesso");
        }

        public override void Update(TipoCredencial pEntity)
        {
            // Validation failures add their own messages first, then this generic one, and nothing
            // is saved.
            if (pEntity == null || this.IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o objeto TipoCredencial.");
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

        public override bool IsInvalid(TipoCredencial pEntity)
        {
            // Descricao is the only required field; an empty one blocks both Add and Update.
            Validator.That(pEntity.Descricao, "Descricao").Not().IsEmpty("Deve ser informado a descrição do Tipo da Credencial.");

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList()
                    .ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            // True whenever UError holds any message, so errors recorded before the call also make
            // the entity invalid.
            return UError.HasErrors();
        }

    }
}
