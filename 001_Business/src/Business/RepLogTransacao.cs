/*
 * Records and queries transaction log entries (LogTransacao) tied to a cobrança. Three Add methods
 * build an entry stamped with the current time and return a UMessage string instead of throwing.
 * The cobrança and payment variants can defer SaveChanges, so the entry is committed together with
 * other pending changes, while the receipt variant always saves. GetLogTransacaoByFilter composes
 * an unexecuted query, and IsInvalid checks the cobrança id and date and reports failures via
 * UError.
 */
using System;
using System.Linq;
using System.Web;
using Business.Repositories;
using Data;
using TNValidate;
using TNValidate.ValidateBase;
using Business.Utils;
using Data.Entities.Financeiro;
using Data.Entities;

namespace Business
{
    public class RepLogTransacao : GenericRepository<LogTransacao>
    {
        private Validator Validator;

        #region construtor
        public RepLogTransacao(SgunEntities context) :base(context){

            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }
        #endregion

        #region Metodos
        public IQueryable<LogTransacao> GetLogTransacaoByFilter(LogTransacaoFiltro filtro)
        {
            var list = GetAll();

            // Only these two payment options narrow the query; any other value of OpcaoPagamento
            // leaves all options in.
            if (filtro.OpcaoPagamento == OpcaoPagamento.BoletoSantander || filtro.OpcaoPagamento == OpcaoPagamento.CartaoCreditoItau)
            {
                list = list.Where(log => log.OpcaoPagamento == filtro.OpcaoPagamento);
            }
            if (filtro.Codigo > 0)
            {
                list = list.Where(log => log.Codigo == filtro.Codigo);
            }
            // The date range applies only when both bounds are set and is inclusive at both ends;
            // with only a start date no date filter is used, and a final bound at midnight leaves
            // out entries from later that day.
            if (!filtro.DataCadastroInicio.Equals(DateTime.MinValue))
            {
                if (!filtro.DataCadastroFinal.Equals(DateTime.MinValue))
                {
                    list = list.Where(c => c.DataCadastro >= filtro.DataCadastroInicio && c.DataCadastro <= filtro.DataCadastroFinal);
                }
            }
            return list;
        }
        #endregion

        #region validacao
        public override bool IsInvalid(LogTransacao log)
        {
            // CobrancaId must be non-zero and DataCadastro must be neither DateTime.MinValue nor
            // MaxValue.
            Validator.That(log.CobrancaId, "CobrancaId").Not().IsZero();
            Validator.That(log.DataCadastro, "DataCadastro").IsNotMinMaxValue();

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }
            return UError.HasErrors();
        }


        #endregion

        public string LogCobrancaAdd(int cobrancaId, int codigoLog, string descricaoLog, bool saveChanges = true)
        {
            // A missing or non-positive cobrança id returns a Fault message without touching the
            // context.
            if (cobrancaId <= 0)
            {
                return UMessage.SendMessage("É necessário informar a cobrança para ser gerada uma transação.", UMessageType.Fault);
            }

            try
            {
                var logTransacao = new LogTransacao
                {
                    CobrancaId = cobrancaId,
                    Codigo = codigoLog,
                    DataCadastro = DateTime.Now,
                    DescricaoTransacao = descricaoLog,
                };

                Add(logTransacao);
                // With saveChanges false the entry stays pending and is written by the caller's
                // next SaveChanges, together with its other changes.
                if (saveChanges) SaveChanges();

                return UMessage.SendSuccess("Log de transação de cobrança adicionado com sucesso");
            }
            catch (Exception ex)
            {
                // Errors come back as an Error message string, so the caller has to inspect the
                // result to detect a failure.
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Same as LogCobrancaAdd, but also records the payment option and the processing URL,
        /// which defaults to an empty string.
        /// </summary>
        public string LogPagamentoAdd(int cobrancaId, int codigoLog, string descricaoLog,
            Data.Entities.Financeiro.OpcaoPagamento opcaoPagamento, string urlProcessamento = "", bool saveChanges = true)
        {
            if (cobrancaId <= 0)
            {
                return UMessage.SendMessage("É necessário informar a cobrança para ser gerada uma transação.", UMessageType.Fault);
            }

            try
            {
                var logTransacao = new LogTransacao
                {
                    CobrancaId = cobrancaId,
                    Codigo = codigoLog,
                    DataCadastro = DateTime.Now,
                    DescricaoTransacao = descricaoLog,
                    OpcaoPagamento = opcaoPagamento,
                    UrlProcessamento = urlProcessamento
                };

                Add(logTransacao);

                if (saveChanges) SaveChanges();

                return UMessage.SendSuccess("Log de transação de pagamento adicionado com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }
        /// <summary>
        /// Unlike the other two Add methods, this one has no saveChanges switch and always commits
        /// at once.
        /// </summary>
        public string LogRecebimentoAdd(int cobrancaId, int codigoLog, string descricaoLog,
            Data.Entities.Financeiro.OpcaoPagamento opcaoPagamento, string urlProcessamento = "")
        {
            if (cobrancaId <= 0)
            {
                return UMessage.SendMessage("É necessário informar a cobrança para ser gerada uma transação.", UMessageType.Fault);
            }

            try
            {
                var logTransacao = new LogTransacao
                {
                    CobrancaId = cobrancaId,
                    Codigo = codigoLog,
                    DataCadastro = DateTime.Now,
                    DescricaoTransacao = descricaoLog,
                    OpcaoPagamento = opcaoPagamento,
                    UrlProcessamento = urlProcessamento
                };

                Add(logTransacao);
                SaveChanges();

                return UMessage.SendSuccess("Log de transação de recebimento adicionado com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }
    }
}
