/*
 * Repository for boletos on a generic base: validation requires positive beneficiary and cedente
 * ids and copies validator messages into the shared UError list, and the lookups return the active
 * boleto for a charge id, charge token or barcode.
 */
using System;
using System.Linq;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities.Financeiro;
using TNValidate;

namespace Business
{
    public class RepBoleto : GenericRepository<Boleto>
    {
        private Validator Validator;

        public RepBoleto(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public void Delete(int id)
        {
            var boleto = Single(x => x.Id == id);
            base.Delete(boleto);
        }

        public override bool IsInvalid(Boleto pEntity)
        {
            Validator.That(pEntity.BeneficiarioBoletoId, "BeneficiarioBoletoId").IsGreaterThan(0);
            Validator.That(pEntity.CedenteBoletoId, "CedenteBoletoId").IsGreaterThan(0);

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(delegate(ValidatorResult error)
                {
                    UError.AddMessage(error.ValidationMessage);
                });
            }

            // The result reads UError, not just this validator, so errors added before this call
            // also mark the entity invalid.
            return UError.HasErrors();
        }

        public Boleto GetBoletoByCobrancaId(int cobrancaId)
        {                       
            // Loads DetalheRemessaItau with the boleto and yields null when no active one matches.
            return Include("DetalheRemessaItau").FirstOrDefault(x => x.Cobranca.Id == cobrancaId && x.Ativo);
        }

        public Boleto GetBoletoByCobrancaToken(string cobrancaToken)
        {
            return First(x => x.Cobranca.TokenCobranca == cobrancaToken && x.Ativo);
        }

        public Boleto GetBoletoByCodigoBarras(string codigoBarras)
        {
            // A null or empty barcode returns null without running a query.
            if (string.IsNullOrEmpty(codigoBarras))
            {
                return null;
            }

            return Where(x => x.CodigoBarra == codigoBarras && x.Ativo).FirstOrDefault();
        }
    }
}
