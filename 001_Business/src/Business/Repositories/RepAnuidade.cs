/*
 * Keeps annuity (Anuidade) records: lookups by id and year, adding with validation, updating, and
 * finding the latest annuity that applies to today. Add and Update save at once and record any
 * failure in UError instead of throwing. IsInvalid combines the null check, the TNValidate rules
 * and the beneficiary check into one result, read from UError.HasErrors.
 * GetLastAnuidadeByCurrentYear reads a day and month from app settings as the point where the next
 * year's annuity takes over.
 */
using System;
using Data;
using Data.Entities.Anuidade;
using System.Linq;
using Business.Repositories;
using TNValidate;
using System.Collections.Generic;
using Business.Utils;

namespace Business
{
    public class RepAnuidade : GenericRepository<Anuidade>
    {
        /// <summary>
        /// One validator per repository instance, reused by every call to IsInvalid and
        /// ValidateUpdate.
        /// </summary>
        TNValidate.Validator Validator;

        public RepAnuidade(SgunEntities context)
            : base(context)
        {
            Validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);
        }

        public Anuidade GetAnuidadeById(int id)
        {
            return Single(x => x.Id == id);
        }

        /// <summary>
        /// Recuperar a descrição da Anuidade
        /// </summary>
        /// <param name="id">Id da Anuidade</param>
        /// <returns>Descrição da Anuidade</returns>
        public string GetDescricaoAnuidadeById(int id)
        {
            return Single(x => x.Id == id).Descricao;
        }

        public string AddAnuidade(Anuidade anuidade)
        {
            try
            {
                Add(anuidade);
            }
            catch (Exception err)
            {
                // Only exceptions that escape Add land here, because Add records its own save
                // errors in UError.
                return UMessage.SendMessage(err.Message, UMessageType.Error);
            }

            return UMessage.SendSuccess("Anuidade adicionada com sucesso.");
        }

        public override void Add(Anuidade pEntity)
        {
            // Invalid input is recorded in UError by IsInvalid, so nothing is added and the caller
            // gets no exception.
            if (IsInvalid(pEntity)) return;

            try
            {
                base.Add(pEntity);
                // Saves at once, so each Add is its own database write.
                SaveChanges();
            }
            catch (Exception err)
            {
                UError.AddMessage("Ocorreu um erro inesperado: " + err.Message);
            }
        }

        public override void Update(Anuidade pEntity)
        {
            try
            {
                base.Update(pEntity);
                SaveChanges();
            }
            catch (Exception err)
            {
                UError.AddMessage(err.Message);
            }
        }

        public override bool IsInvalid(Anuidade pEntity)
        {
            // A null entity returns before the field rules run, since they would dereference it.
            if (pEntity == null)
            {
                UError.AddMessage("A anuidade é inválida.");
                return true;
            }

            Validator.That(pEntity.Descricao, "Descricao")
                .Not().IsEmpty("Deve ser informado a descrição da Anuidade.");

            Validator.That(pEntity.AnoAnuidade, "AnoAnuidade")
                .IsGreaterThan(1900, "Ano da Anuidade inválido.");

            // A null collection skips this check. An empty one is rejected, and so is one whose
            // first item has no id above zero. Only the first item is inspected.
            if (pEntity.BeneficiariosBoletoAnuidade != null)
            {
                if (pEntity.BeneficiariosBoletoAnuidade.Count == 0)
                {
                    UError.AddMessage("O preenchimento do campo \"Beneficiário Boleto\" é obrigatório.");
                }
                else if (pEntity.BeneficiariosBoletoAnuidade.First().BeneficiarioBoletoId <= 0)
                {
                    UError.AddMessage("O preenchimento do campo \"Beneficiário Boleto\" é obrigatório.");
                }
            }

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach((error) =>
                {
                    UError.AddMessage(error.ValidationMessage);
                });
            }

            // The result is UError's state, not only this entity's, so messages recorded earlier
            // in UError also make this return true.
            return UError.HasErrors();
        }

        public bool ValidateUpdate(Anuidade pEntity)
        {
            // Queues the id check on the shared validator before IsInvalid, so a zero Id shows up
            // in the same result as the field rules.
            Validator.That(pEntity.Id, "Id")
                .Not().IsZero("O ID da anuidade é inválido.");

            return IsInvalid(pEntity);
        }

        /// <summary>
        /// Buscar a última anuidade cadastrado até o ano corrente
        /// </summary>
        /// <returns>Anuidade</returns>
        public Anuidade GetLastAnuidadeByCurrentYear()
        {
            // The settings must form a valid day and month for the current year, or the DateTime
            // constructor throws.
            int dia = Convert.ToInt32(UAppSettings.GetSetting("DataAnuidadeDia"));
            int mes = Convert.ToInt32(UAppSettings.GetSetting("DataAnuidadeMes"));
            DateTime data = new DateTime(DateTime.Now.Year, mes, dia);

            // If today is on or before the cutoff, the previous year still counts. With a cutoff
            // of month 3, day 31 and today in month 2 of year Y, currentYear is Y−1. In month 4 it
            // is Y.
            int currentYear = DateTime.Now.Date <= data ? DateTime.Now.Year - 1 : DateTime.Now.Year;

            // Returns the highest AnoAnuidade not after currentYear, or null if every annuity is
            // later.
            return GetAll().Where(x => x.AnoAnuidade <= currentYear)
                .OrderByDescending(x => x.AnoAnuidade).FirstOrDefault();
        }

        /// <summary>
        /// Recuperar a anuidade pelo ano
        /// </summary>
        /// <param name="year">Ano da anuidade</param>
        /// <returns>Anuidade</returns>
        public Anuidade GetByYear(int year)
        {
            // Returns null when no annuity has that year. If several match, one of them is
            // returned.
            return GetAll().Where(x => x.AnoAnuidade == year).FirstOrDefault();
        }

        public Anuidade GetLastAnuidade()
        {
            return GetAll().OrderByDescending(x => x.AnoAnuidade).FirstOrDefault();
        }

        public List<int> GetListAnoAnuidade()
        {
            // Each year appears once, in no guaranteed order.
            return GetAll().Select(x => x.AnoAnuidade).Distinct().ToList();
        }
    }
}
