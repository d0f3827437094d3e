/*
 * Runs background jobs. AddTask starts each job on the thread pool, skips it when its deadline has
 * passed, clears UError messages and calls Execute. RecebimentoBoletoScheduleTask is one such job:
 * it finalizes a paid charge automatically in its own UnitOfWork and then removes the charge's
 * stored schedule errors.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Business.Financeiro;
using Business.Utils;
using Data.Entities.Financeiro;

namespace Business
{
    public abstract class ScheduleTask
    {
        /// <summary>
        /// The default value means no deadline. Any other value makes AddTask skip the job once the
        /// clock has passed it.
        /// </summary>
        public DateTime MaxDateTime { get; set; }

        public abstract void Execute();
    }

    public class AppScheduleService
    {
        public Task AddTask(ScheduleTask task)
        {
            return Task.Run(() =>
            {
                if (task.MaxDateTime != default(DateTime) && DateTime.Now > task.MaxDateTime)
                {
                    return;
                }

                // An exception from Execute is caught and dropped, so it does not fault the
                // returned Task. Clearing first keeps earlier messages from tripping the HasErrors
                // check a job makes.
                try
                {
                    UError.ClearMessages();
                    task.Execute();
                }
                catch (Exception)
                {
                }
            });
        }
    }

    public class RecebimentoBoletoScheduleTask : ScheduleTask
    {
        private readonly int _cobrancaId;

        public RecebimentoBoletoScheduleTask(int cobrancaId)
        {
            _cobrancaId = cobrancaId;
        }

        public override void Execute()
        {
            using (var unit = new UnitOfWork())
            {
                var cobranca = unit.GetRepCobranca().GetCobrancaById(_cobrancaId);

                // Discount, net value and payment date come from the charge itself, and a missing
                // payment date becomes now. A null charge would throw here when its fields are
                // read.
                GerenciadorFinanceiro.FinalizarCobranca(unit, cobranca, TipoBaixa.AUTOMATICO, cobranca.ValorDesconto, cobranca.ValorLiquido, cobranca.DataPagamento ?? DateTime.Now, "Recebimento processado");
                // On an error nothing below runs, so the schedule error rows for this charge stay
                // and no SaveChanges is made here.
                if (UError.HasErrors())
                {
                    return;
                }

                var repCobrancaErroSchedule = unit.GetRepCobrancaErroSchedule();
                repCobrancaErroSchedule.GetByCobrancaId(_cobrancaId).ToList().ForEach(repCobrancaErroSchedule.Delete);
                unit.SaveChanges();
            }
        }
    }
}
