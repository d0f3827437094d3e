/*
 * Stores and queries the remittance detail lines of RepDetalheRemessaItau, each holding a payment
 * id, a charge date and the detail text. Lookups go by charge day with the time ignored, by
 * payment id, or by payment plus exact detail text, which tells whether a line was already
 * produced. AddDetalheRemessaItau checks its own arguments, collects the problems in UError and
 * returns a UMessage string. IsInvalid supplies the validator check that the generic repository
 * declares.
 */
using Data;
using Business.Repositories;
using Business.Utils;
using System;
using System.Data.Entity;
using System.Linq;
using TNValidate;
using LinqKit;
using Data.Entities.Financeiro;

namespace Business
{
    public class RepDetalheRemessaItau : GenericRepository<DetalheRemessaItau>
    {
        TNValidate.Validator Validator;
        public RepDetalheRemessaItau(SgunEntities context)
           : base(context)
        {
            Validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);
        }

        public IQueryable<DetalheRemessaItau> GetListByDataCobranca(DateTime dataCobranca)
        {
            // Both sides are reduced to the date, so a charge at any time on the given day
            // matches.
            var data = dataCobranca.Date;
            // DbFunctions.TruncateTime runs in the database, dropping the stored time before the
            // comparison.
            return Where(x => DbFunctions.TruncateTime(x.DataCobranca) == data);
        }

        /// <summary>
        /// Busca um detalhe da remessa pelo id do pagamento
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DetalheRemessaItau GetByPagamentoId(int id)
        {
            return Single(x => x.PagamentoId == id);
        }

        public bool HasDetalheGerado(int pagamentoId, string detalhe)
        {
            // True when a detail with exactly this text already exists for the payment.
            return Single(x => x.PagamentoId == pagamentoId && x.DetalheRemessa == detalhe) != null;
        }

        
        /// <summary>
        /// Adiciona um detalhe da remessa
        /// </summary>
        /// <param name="pagamentoId"></param>
        /// <param name="dataCobranca"></param>
        /// <param name="detalheRemessa"></param>
        /// <returns></returns>
        public string AddDetalheRemessaItau(int pagamentoId, DateTime dataCobranca, string detalheRemessa)
        {
            // All three checks run before returning, so every argument problem is reported
            // together. A null detalheRemessa is not caught by the empty-string test.
            if (pagamentoId <= 0)
            {
                UError.AddMessage("PagamentoId inválido.");
            }

            // Dates on or before the year-2000 cutoff are rejected, which covers an unset
            // DateTime.
            if (dataCobranca.Date <= new DateTime(2000, 01, 01))
            {
                UError.AddMessage("DataCobranca inválida.");
            }

            if (detalheRemessa == string.Empty)
            {
                UError.AddMessage("detalhes de remessa vazio.");
            }

            if (UError.HasErrors())
                return UMessage.SendErrors(); ;

            try
            {
                // The entity is built from the arguments checked above; IsInvalid is not called on
                // this path.
                var newDetalhe = new DetalheRemessaItau();
                newDetalhe.PagamentoId = pagamentoId;
                newDetalhe.DataCobranca = dataCobranca;
                newDetalhe.DetalheRemessa = detalheRemessa;
                Add(newDetalhe);
                SaveChanges();
                return UMessage.SendSuccess("Detalhe da remessa adicionado com sucesso");
            }
            catch (Exception e)
            {
                // Exceptions from Add or SaveChanges are returned as an Error message.
                return UMessage.SendMessage(e.Message, UMessageType.Error);
            }
        }


        /// <summary>
        /// Verifica a validade do detalhe da remessa
        /// </summary>
        /// <param name="detalhe"></param>
        /// <returns>Falso (tudo ok), True(está inválido)</returns>
        public override bool IsInvalid(DetalheRemessaItau detalhe)
        {
            // Requires a charge date that is not a DateTime min or max value and a nonzero payment
            // id.
            Validator.That(detalhe.DataCobranca, "DataCobranca").IsNotMinMaxValue();
            Validator.That(detalhe.PagamentoId, "PagamentoId").Not().IsZero();


            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => { UError.AddMessage(error.ValidationMessage); });
            }

            return UError.HasErrors();
        }
    }
}
