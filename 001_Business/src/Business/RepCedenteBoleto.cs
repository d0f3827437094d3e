/*
 * Builds, validates, stores and looks up CedenteBoleto payment-slip records. Errors are collected
 * as messages in the shared UError object rather than thrown, so callers must check UError after
 * each call. For an Anuidade, the deadline list is sorted by date. The latest deadline sets the
 * full price and the due date, and each earlier deadline becomes an instruction line showing its
 * discount. The slip is saved as soon as it is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities.Anuidade;
using Data.Entities.Financeiro;
using TNValidate;

namespace Business
{
    public class RepCedenteBoleto : GenericRepository<CedenteBoleto>
    {
        /// <summary>
        /// Created once per repository instance, so every validation call reuses it; its messages
        /// are in Portuguese.
        /// </summary>
        private readonly Validator validator;

        public RepCedenteBoleto(SgunEntities context) : base(context)
        {
            validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        /// <summary>
        /// Only DataVencimento is checked. The return value is UError.HasErrors(), so messages
        /// already in UError make the entity count as invalid even when this check passes.
        /// </summary>
        public override bool IsInvalid(CedenteBoleto pEntity)
        {
            validator.That(pEntity.DataVencimento, "DataVencimento").IsNotMinMaxValue();

            if (!validator.HasErrors()) return UError.HasErrors();
            // Copies each validator message into UError so callers read every error from one
            // place.
            validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            return UError.HasErrors();
        }

        public void AddRefCedenteBoleto(ref CedenteBoleto pEntity, bool saveChanges = true)
        {
            // A null entity adds a message and returns without touching the context.
            if (pEntity == null)
            {
                UError.AddMessage("É obrigatório informar o cedente do boleto.");
                return;
            }

            // Any exception from Add or SaveChanges becomes a UError message instead of reaching
            // the caller. With saveChanges false, the entity is only added and the caller must
            // save later.
            try
            {
                Add(pEntity);

                if (saveChanges)
                {
                    SaveChanges();
                }
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public CedenteBoleto CreateCedenteBoletoForAnuidade(Anuidade anuidade, List<AnuidadeCategoriaPrazo> categoriasPrazos, decimal anuidadeValorLiquido = 0)
        {
            // Sorting by Prazo ascending puts the latest deadline last, which the ordered variant
            // relies on.
            var anuidadePrazoList = categoriasPrazos.OrderBy(x => x.Prazo).ToList();
            return CreateCedenteBoletoForAnuidadeOrdened(anuidade, anuidadePrazoList, anuidadeValorLiquido);
        }

        /// <summary>
        /// Assumes prazos is already sorted by Prazo ascending. An empty list makes Last() throw
        /// InvalidOperationException before anything is saved.
        /// </summary>
        public CedenteBoleto CreateCedenteBoletoForAnuidadeOrdened(Anuidade anuidade, List<AnuidadeCategoriaPrazo> prazos, decimal anuidadeValorLiquido = 0)
        {
            var prazosCount = prazos.Count;
            // The latest deadline's ValorGarnezo is treated as the full price that each earlier
            // deadline's discount is measured against.
            var valorGarnezo = prazos.Last().ValorGarnezo;

            // The due date is the last deadline if its date is still after today. Otherwise it is
            // today plus the number of days in the "cobrancaAvulsaDias" setting, which must parse
            // as an int or Convert throws.
            var cedenteBoleto = new CedenteBoleto
            {
                DataVencimento = prazos.Last().Prazo.Date > DateTime.Today
                    ? prazos.Last().Prazo
                    : DateTime.Today.AddDays(Convert.ToInt32(UAppSettings.GetSetting("cobrancaAvulsaDias")))
            };

            // Example: full price 500 and net 450 give desconto 50. A deadline priced 400 then
            // shows a discount of 100 (500 - 400) and a charge of 350 (400 - 50).
            var desconto = valorGarnezo - anuidadeValorLiquido;

            // Dependendo da quantidade de prazos 

            #region Instrução para Prazo unico

            if (prazosCount == 1)
            {
                // With one deadline there is no discount to show, so only the validity year line
                // is set.
                cedenteBoleto.Instrucao1 = "A vigência desta anuidade é de 01/01/" + anuidade.AnoAnuidade + " até 31/12/" + anuidade.AnoAnuidade + ".";
                cedenteBoleto.Instrucao2 = string.Empty;
                cedenteBoleto.Instrucao3 = string.Empty;
                cedenteBoleto.Instrucao4 = string.Empty;
            }

            #endregion

            #region Instrução para Prazo Duplo

            if (prazosCount == 2)
            {
                // Each earlier deadline gets one line, in date order, and the validity line goes
                // in the slot after the last discount line.
                cedenteBoleto.Instrucao1 = string.Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", prazos[0].Prazo.ToShortDateString(), (valorGarnezo - prazos[0].ValorGarnezo).ToString("N"), (prazos[0].ValorGarnezo - desconto).ToString("N"));
                cedenteBoleto.Instrucao2 = "A vigência desta anuidade é de 01/01/" + anuidade.AnoAnuidade + " até 31/12/" + anuidade.AnoAnuidade + ".";
                cedenteBoleto.Instrucao3 = string.Empty;
                cedenteBoleto.Instrucao4 = string.Empty;
            }

            #endregion

            #region Instrução para Prazo Triplo

            // Three deadlines give two discount lines plus the validity line.
            if (prazosCount == 3)
            {
                cedenteBoleto.Instrucao1 = string.Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", prazos[0].Prazo.ToShortDateString(), (valorGarnezo - prazos[0].ValorGarnezo).ToString("N"), (prazos[0].ValorGarnezo - desconto).ToString("N"));
                cedenteBoleto.Instrucao2 = string.Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", prazos[1].Prazo.ToShortDateString(), (valorGarnezo - prazos[1].ValorGarnezo).ToString("N"), (prazos[1].ValorGarnezo - desconto).ToString("N"));
                cedenteBoleto.Instrucao3 = "A vigência desta anuidade é de 01/01/" + anuidade.AnoAnuidade + " até 31/12/" + anuidade.AnoAnuidade + ".";
                cedenteBoleto.Instrucao4 = string.Empty;
            }

            #endregion

            #region Instrução para Prazo Quadruplo

            // Four deadlines fill all four slots: three discount lines and then the validity line.
            if (prazosCount == 4)
            {
                cedenteBoleto.Instrucao1 = string.Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", prazos[0].Prazo.ToShortDateString(), (valorGarnezo - prazos[0].ValorGarnezo).ToString("N"), (prazos[0].ValorGarnezo - desconto).ToString("N"));
                cedenteBoleto.Instrucao2 = string.Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", prazos[1].Prazo.ToShortDateString(), (valorGarnezo - prazos[1].ValorGarnezo).ToString("N"), (prazos[1].ValorGarnezo - desconto).ToString("N"));
                cedenteBoleto.Instrucao3 = string.Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", prazos[2].Prazo.ToShortDateString(), (valorGarnezo - prazos[2].ValorGarnezo).ToString("N"), (prazos[2].ValorGarnezo - desconto).ToString("N"));
                cedenteBoleto.Instrucao4 = "A vigência desta anuidade é de 01/01/" + anuidade.AnoAnuidade + " até 31/12/" + anuidade.AnoAnuidade + ".";
            }

            #endregion

            #region Instrução para Prazo Quintuplo

            // With five deadlines the four slots hold discount lines for the first four, so no
            // validity line is written. With more than five, no branch runs and the Instrucao
            // fields keep their initial values.
            if (prazosCount == 5)
            {
                cedenteBoleto.Instrucao1 = string.Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", prazos[0].Prazo.ToShortDateString(), (valorGarnezo - prazos[0].ValorGarnezo).ToString("N"), (prazos[0].ValorGarnezo - desconto).ToString("N"));
                cedenteBoleto.Instrucao2 = string.Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", prazos[1].Prazo.ToShortDateString(), (valorGarnezo - prazos[1].ValorGarnezo).ToString("N"), (prazos[1].ValorGarnezo - desconto).ToString("N"));
                cedenteBoleto.Instrucao3 = string.Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", prazos[2].Prazo.ToShortDateString(), (valorGarnezo - prazos[2].ValorGarnezo).ToString("N"), (prazos[2].ValorGarnezo - desconto).ToString("N"));
                cedenteBoleto.Instrucao4 = string.Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", prazos[3].Prazo.ToShortDateString(), (valorGarnezo - prazos[3].ValorGarnezo).ToString("N"), (prazos[3].ValorGarnezo - desconto).ToString("N"));
            }

            #endregion

            // Saves immediately. A failure only adds a UError message, and the unsaved object is
            // still returned.
            AddRefCedenteBoleto(ref cedenteBoleto);

            return cedenteBoleto;
        }

        public CedenteBoleto GetCedenteBoletoById(int cedenteBoletoId)
        {
            // The lookup is delegated to the base repository's Single, matching on Id.
            return Single(x => x.Id == cedenteBoletoId);
        }
    }
}
