using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Business.Utils;
using Business.Repositories;
using Data.Entities.Financeiro;
using Data;
using Data.Entities.Evento;

using TNValidate;
using LinqKit;

namespace Business
{
    /// <summary>
    /// Repository for the recipients allowed to use a cupom.
    /// </summary>
    public class RepDestinatarioCupom : GenericRepository<DestinatarioCupom>
    {
        TNValidate.Validator Validator;

        public RepDestinatarioCupom(SgunEntities context)
            : base(context)
        {
            Validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);
        }

        /// <summary>
        /// Busca a lista de cliente de cupom pelo codigo do cupom
        /// </summary>
        /// <param name="codigoCupom"></param>
        /// <returns></returns>
        public IQueryable<DestinatarioCupom> GetDestinatarioCupomByCodigoCupom(string codigoCupom)
        {
            // Filters by code alone, so recipients of same-coded cupons in different eventos are
            // all returned.
            return Where(x => x.Cupom.CodigoIdentificador == codigoCupom);
        }

        /// <summary>
        /// Remove uma lista de destinatários de cupom
        /// </summary>
        /// <param name="listIds"></param>
        /// <returns></returns>
        public string DestinatarioCupomRemove(IEnumerable<int> listIds)
        {
            try
            {
                var obj = Where(x => listIds.Contains(x.Id));

                obj.ForEach(Delete);

                SaveChanges();

                return UMessage.SendSuccess("Lista de Destinatários do Cupom removida com sucesso");

            }
            catch (Exception e)
            {
                return UMessage.SendMessage(e.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Verifica a validade do destinatário do cupom
        /// </summary>
        /// <param name="destinatarioCupom"></param>
        /// <returns>True(está com erro), False (está ok)</returns>
        public override bool IsInvalid(DestinatarioCupom destinatarioCupom)
        {
            // The recipient must point to an existing cupom id. Zero or negative ids are rejected.
            Validator.That(destinatarioCupom.CupomId, "CupomId").IsGreaterThan(0);
            Validator.That(destinatarioCupom.LoginUsuario, "LoginUsuario").Not().IsEmpty("CPF, CNPJ ou Passaporte do destinatário é obrigatório.");


            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => { UError.AddMessage(error.ValidationMessage); });
            }

            // Returns the state of UError, including any messages that were already there.
            return UError.HasErrors();
        }




    }
}
