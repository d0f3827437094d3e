/*
 * Stores deadline and price rows (AnuidadeCategoriaPrazo) for each annuity and member category. It
 * also checks that, within one annuity and category, a later deadline never has a lower Garnezo
 * value than an earlier one. The query methods return IQueryable, so filtering runs when the
 * caller enumerates. UpdateAnuidadeCategoriaPrazo reads the neighbouring deadlines straight from
 * the context before saving. It reports its outcome as a UMessage string, and so does the bulk
 * removal.
 */
using System;
using Data;
using Data.Entities.Anuidade;
using System.Linq;
using Business.Repositories;
using TNValidate;
using System.Collections.Generic;
using System.Data.Entity.SqlServer;
using Business.Utils;

namespace Business
{
    public class RepAnuidadeCategoriaPrazo : GenericRepository<AnuidadeCategoriaPrazo>
    {
        TNValidate.Validator Validator;

        public RepAnuidadeCategoriaPrazo(SgunEntities context)
            : base(context)
        {
            Validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);
        }

        public AnuidadeCategoriaPrazo GetAnuidadeCategoriaPrazoById(int id)
        {
            return Single(x => x.Id == id);
        }

        public override bool IsInvalid(AnuidadeCategoriaPrazo pEntity)
        {
            // No null check here, unlike the annuity repository, so a null entity throws when this
            // line runs.
            Validator.That(pEntity.AnuidadeId, "AnuidadeId").IsGreaterThan(0);
            Validator.That(pEntity.CategoriaAssociado, "CategoriaAssociado").IsGreaterThan(0);
            Validator.That(pEntity.Prazo, "Prazo").IsNotMinMaxValue();

            // Only this validator's messages are copied into UError. The result also reflects
            // anything recorded there before.
            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach((error) =>
                {
                    UError.AddMessage(error.ValidationMessage);
                });
            }

            return UError.HasErrors();
        }

        public IQueryable<AnuidadeCategoriaPrazo> GetListAnuidadeCategoriaPrazo(int categoria, int anuidadeId)
        {
            return Where(x => x.CategoriaAssociado == categoria && x.AnuidadeId == anuidadeId);
        }

        public IQueryable<AnuidadeCategoriaPrazo> GetListAnuidadeCategoriaPrazoByAnuidadeId(int anuidadeId)
        {
            return Where(x => x.AnuidadeId == anuidadeId);
        }

        public IQueryable<AnuidadeCategoriaPrazo> GetListAnuidadeCategoriaPrazoByAno(int ano)
        {
            return Where(x => x.Anuidade.AnoAnuidade == ano);
        }

        /// <summary>
        /// Alterar o prazo e o valor da anuidade
        /// </summary>
        /// <returns>Mensagem de resultado</returns>
        public string UpdateAnuidadeCategoriaPrazo(AnuidadeCategoriaPrazo pEntity)
        {
            if (pEntity == null)
            {
                return UMessage.SendMessage("É obrigatório informar a AnuidadeCategoriaPrazo.", UMessageType.Error);
            }

            // Nearest earlier deadline: DateDiff in days from the stored Prazo to the new Prazo is
            // positive, and descending order picks the closest. Rows on the same day are neither
            // earlier nor later.
            var prazoMaior = _context.AnuidadeCategoriaPrazo
                .Where(l => l.AnuidadeId == pEntity.AnuidadeId
                && l.CategoriaAssociado == pEntity.CategoriaAssociado
                && SqlFunctions.DateDiff("DAY", l.Prazo, pEntity.Prazo) > 0)
                .OrderByDescending(l => l.Prazo)
                .FirstOrDefault();

            // Nearest later deadline, chosen the same way in ascending order.
            var prazoMenor = _context.AnuidadeCategoriaPrazo
                .Where(l => l.AnuidadeId == pEntity.AnuidadeId
                && l.CategoriaAssociado == pEntity.CategoriaAssociado
                && SqlFunctions.DateDiff("DAY", l.Prazo, pEntity.Prazo) < 0)
                .OrderBy(l => l.Prazo)
                .FirstOrDefault();


            // The value must be strictly greater than the earlier neighbour's. With 100 before and
            // 200 after, 150 passes and 100 fails here. The row being edited is skipped as its own
            // neighbour, because its stored deadline can differ from the new one.
            if (prazoMaior != null && prazoMaior.ValorGarnezo >= pEntity.ValorGarnezo &&
                prazoMaior.Id != pEntity.Id)
            {
                return UMessage.SendMessage(string.Format("O valor Garnezo deve ser maior que R$ {0}.",
                    prazoMaior.ValorGarnezo.ToString("N")), UMessageType.Fault);
            }

            // The value must also be strictly below the later neighbour's. With 200 after, a value
            // of 200 fails here.
            if (prazoMenor != null && prazoMenor.ValorGarnezo <= pEntity.ValorGarnezo &&
                prazoMenor.Id != pEntity.Id)
            {
                return UMessage.SendMessage(string.Format("O valor Garnezo deve ser menor que R$ {0}.",
                    prazoMenor.ValorGarnezo.ToString("N")), UMessageType.Fault);
            }

            if (prazoMaior != null &&
                prazoMenor != null &&
                (prazoMaior.ValorGarnezo >= pEntity.ValorGarnezo && prazoMaior.Id != pEntity.Id ||
                    prazoMenor.ValorGarnezo <= pEntity.ValorGarnezo && prazoMenor.Id != pEntity.Id))
            {
                return UMessage.SendMessage(string.Format("O valor Garnezo deve estar entre R$ {0} e R$ {1}.",
                    prazoMaior.ValorGarnezo.ToString("N"), prazoMenor.ValorGarnezo.ToString("N")), UMessageType.Fault);
            }


            try
            {
                // Update and SaveChanges share one try, so a failure in either comes back as an
                // error message, not an exception.
                Update(pEntity);
                SaveChanges();
                return UMessage.SendSuccess("Categoria/Prazo da Anuidade alterada com sucesso");
            }
            catch (Exception err)
            {
                return UMessage.SendMessage(err.Message, UMessageType.Error);
            }
        }

        public string AnuidadeCategoriaPrazoRemove(IEnumerable<int> listIds)
        {
            try
            {
                // Ids with no matching row are ignored, and an empty list deletes nothing but
                // still reports success. All deletions go out in one SaveChanges.
                Where(x => listIds.Contains(x.Id)).ToList().ForEach(Delete);
                SaveChanges();
                return UMessage.SendSuccess("Categoria/Prazo removida com sucesso");
            }
            catch (Exception err)
            {
                return UMessage.SendMessage(err.Message, UMessageType.Error);
            }
        }
    }
}
