/*
 * Manages password-recovery records. IsInvalid requires a non-zero UsuarioId, SetExpired clears
 * Ativo and saves at once, and Get looks a record up by Id.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using Data.Entities;
using Data;
using TNValidate;
using Business.Utils;
using Business.Repositories;
using System.Data.Entity;

namespace Business
{
    public class RepRecuperaSenha : GenericRepository<RecuperaSenha>
    {
        public RepRecuperaSenha(SgunEntities context) : base(context)
        {
        }

        public override bool IsInvalid(RecuperaSenha pEntity)
        {
            var validator = new Validator(ValidationLanguageEnum.Portuguese);

            // The custom message replaces the default one when UsuarioId is zero.
            validator.That(pEntity.UsuarioId, "UsuarioId").Not().IsZero("O Id do usuário é inválido.");

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

        /// <summary>
        /// Muda o status do registro para expirado
        /// </summary>
        public void SetExpired(RecuperaSenha pEntity)
        {
            // A null argument is ignored rather than thrown on.
            if (pEntity == null) return;

            pEntity.Ativo = false;
            // Setting the entry state to Modified makes Entity Framework treat the whole record as
            // changed, even when this context was not tracking it. SaveChanges then writes it
            // straight away.
            _context.Entry(pEntity).State = EntityState.Modified;
            SaveChanges();
        }

        /// <summary>
        /// Recupera o RecuperaSenha com o respectivo Id informado.
        /// </summary>
        public RecuperaSenha Get(int id)
        {
            return Single(r => r.Id == id);
        }
    }
}
