/*
 * Manages yearly membership fees, called anuidades. This covers the Anuidade records with their
 * beneficiary links and their category/deadline price tables, and the per-user AnuidadeGerada
 * charges made singly or in batches. It also deletes those charges, imports payments from
 * spreadsheets and from Invoice objects, and exports the repasse XML with its zip, text and HTML
 * companions. Every repository and the CobrancaDomain are built on the one SgunEntities context
 * passed in, so they all share it. Failures mostly travel through the shared UError message list,
 * and many methods report success as the absence of messages. Long jobs such as imports, batch
 * generation and repasse keep their queue state in database fields, so the Continua/Continue
 * methods can take them up again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities;
using Data.Entities.Anuidade;
using Business.Financeiro.ServicosCartao;
using Data.Entities.Financeiro;
using Febrasgo;
using Business.Utils.RepasseFebrasgo;
using SgunModels.Models;
using Newtonsoft.Json;
using System.Data.Entity;
using GemBox.Spreadsheet;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using System.Transactions;
using System.Text;
using System.Net;

namespace Business.Domain
{
    public class AnuidadeDomain : IDisposable
    {
        /// <summary>
        /// The single EF context given to every repository and to CobrancaDomain. Dispose disposes
        /// it, so the caller's context ends with this object.
        /// </summary>
        protected SgunEntities _context;

        #region membrosPrivados

        /// <summary>
        /// Set by Dispose(bool), so repeated Dispose calls dispose the context only once.
        /// </summary>
        private bool isDisposed;

        private RepAnuidade repAnuidade;
        private RepAssociados repAssociados;
        private RepAnuidadeCategoriaPrazo repAnuidadeCategoriaPrazo;
        private RepAnuidadeGerada repAnuidadeGerada;

        private RepBeneficiariosBoletoAnuidade repBeneficiariosBoletoAnuidade;
        private RepBeneficiariosCartaoAnuidade repBeneficiariosCartaoAnuidade;

        private RepUsuario repUsuario;
        private RepLogTransacao repLogTransacao;

        /// <summary>
        /// Charge and payment domain used to register boletos and process card payments. The
        /// constructor builds it on the same context as the repositories.
        /// </summary>
        private CobrancaDomain cobrancaDomain;

        // ABAIXO ADICIONADO AREPOS DE TODAS AS CLASSES REPOSITORIOS UTEIS PARA A LISTAGEM DE COBRANÇAS
        private RepCedenteBoleto repCedenteBoleto;
        private RepCedenteCartao repCedenteCartao;
        private RepBoleto repBoleto;
        private RepCartao repCartao;
        private RepBeneficiarioBoletoAnuidadeGeradaStatus repBeneficiarioBoletoAnuidadeGeradaStatus;
        private RepBeneficiarioCartaoAnuidadeGeradaStatus repBeneficiarioCartaoAnuidadeGeradaStatus;
        private RepRecebivel repRecebivel;
        private RepPagamento repPagamento;
        private RepRepasseFebrasgoXml repRepasseFebrasgoXml;
        private RepBeneficiarioBoleto repBeneficiarioBoleto;
        private RepUsuarioCobranca repUsuarioCobranca;
        private RepCobranca repCobranca;
        private RepDetalheRemessaItau repRemessaItau;
        private RepNotificacao repNotificacao;
        private RepUsuarioCreditoUtilizado repUsuarioCreditoUtilizado;
        private RepImportaAnuidade repImportaAnuidade;

        #endregion membrosPrivados

        #region Constructors

        /// <summary>
        /// Builds every repository and CobrancaDomain on the same context. Nothing is loaded or
        /// saved here, and the context's lifetime is tied to this object through Dispose.
        /// </summary>
        public AnuidadeDomain(SgunEntities context)
        {
            this._context = context;
            this.repAnuidade = new RepAnuidade(context);
            this.repAssociados = new RepAssociados(context);
            this.repAnuidadeCategoriaPrazo = new RepAnuidadeCategoriaPrazo(context);
            this.repAnuidadeGerada = new RepAnuidadeGerada(context);
            this.repBeneficiariosBoletoAnuidade = new RepBeneficiariosBoletoAnuidade(context);
            this.repBeneficiariosCartaoAnuidade = new RepBeneficiariosCartaoAnuidade(context);
            this.cobrancaDomain = new CobrancaDomain(context);
            this.repUsuario = new RepUsuario(context);
            this.repLogTransacao = new RepLogTransacao(context);
            this.repCedenteBoleto = new RepCedenteBoleto(context);
            this.repBeneficiarioBoletoAnuidadeGeradaStatus = new RepBeneficiarioBoletoAnuidadeGeradaStatus(context);
            this.repBeneficiarioCartaoAnuidadeGeradaStatus = new RepBeneficiarioCartaoAnuidadeGeradaStatus(context);
            this.repRecebivel = new RepRecebivel(context);
            this.repPagamento = new RepPagamento(context);
            this.repRepasseFebrasgoXml = new RepRepasseFebrasgoXml(context);
            this.repBeneficiarioBoleto = new RepBeneficiarioBoleto(context);
            this.repUsuarioCobranca = new RepUsuarioCobranca(context);
            this.repCobranca = new RepCobranca(context);
            this.repRemessaItau = new RepDetalheRemessaItau(this._context);
            this.repNotificacao = new RepNotificacao(context);
            this.repCedenteCartao = new RepCedenteCartao(context);
            this.repCartao = new RepCartao(context);
            this.repBoleto = new RepBoleto(context);
            this.repUsuarioCreditoUtilizado = new RepUsuarioCreditoUtilizado(context);
            this.repImportaAnuidade = new RepImportaAnuidade(context);
        }

        #endregion Constructors

        #region Metodos

        public bool AddAnuidade(Anuidade pEntity)
        {
            try
            {
                // Only one Anuidade may exist per year. A second record for the same AnoAnuidade
                // is rejected before any transaction opens.
                if (repAnuidade.Where(x => x.AnoAnuidade == pEntity.AnoAnuidade).Any())
                {
                    UError.AddMessage($"Já existe uma anuidade para o Ano {pEntity.AnoAnuidade.ToString()}.");
                    return false;
                }

                // The TransactionScope wraps the annuity insert and both beneficiary links.
                // Leaving the block without Complete, through an error message or an exception,
                // rolls all of them back.
                using (var transaction = new TransactionScope())
                {
                    // Only the first incoming boleto beneficiary is used. First throws when the
                    // incoming collection is empty, and the catch below turns that exception into
                    // a UError message.
                    var boleto = new BeneficiariosBoletoAnuidade()
                    {
                        DataCadastro = DateTime.Now,
                        StatusAtivo = true,
                        BeneficiarioBoletoId = pEntity.BeneficiariosBoletoAnuidade.First().BeneficiarioBoletoId
                    };

                    // The card link is optional. It is built only when the caller supplied at
                    // least one card beneficiary, and again only the first one is kept.
                    var cartao = pEntity.BeneficiariosCartaoAnuidade != null && pEntity.BeneficiariosCartaoAnuidade.Any() ? new BeneficiariosCartaoAnuidade()
                    {
                        DataCadastro = DateTime.Now,
                        StatusAtivo = true,
                        BeneficiarioCartaoId = pEntity.BeneficiariosCartaoAnuidade.First().BeneficiarioCartaoId
                    } : null;


                    if (boleto != null)
                    {
                        // The incoming collections are replaced by fresh lists that hold only the
                        // newly built link, so any extra items the caller sent are dropped before
                        // the annuity is saved.
                        pEntity.BeneficiariosBoletoAnuidade = new List<BeneficiariosBoletoAnuidade>();
                        pEntity.BeneficiariosBoletoAnuidade.Add(boleto);
                    }

                    if (cartao != null)
                    {
                        pEntity.BeneficiariosCartaoAnuidade = new List<BeneficiariosCartaoAnuidade>();
                        pEntity.BeneficiariosCartaoAnuidade.Add(cartao);
                    }


                    // The annuity is inserted first so that its generated Id can be copied into
                    // the link rows below.
                    this.repAnuidade.AddAnuidade(pEntity);

                    if (!UError.HasErrors())
                    {
                        // The links are saved by id after the annuity exists. They are skipped
                        // entirely when the insert left messages in UError.
                        boleto.AnuidadeId = pEntity.Id;
                        this.repBeneficiariosBoletoAnuidade.AddById(boleto);

                        if (cartao != null)
                        {
                            cartao.AnuidadeId = pEntity.Id;
                            this.repBeneficiariosCartaoAnuidade.AddById(cartao);
                        }
                    }

                    // Complete runs only when UError is empty. Any message, even one added before
                    // this call, leaves the scope uncompleted and rolls back the insert.
                    if (!UError.HasErrors())
                        transaction.Complete();

                }
            }
            catch (Exception Ex)
            {
                Business.Utils.UError.AddMessage(Ex.Message);
            }
            // Returns true only when UError holds no messages at all, including messages added
            // before this call.
            return !Business.Utils.UError.HasErrors();
        }

        /// <summary>
        /// Returns a UMessage-formatted string rather than a bool. Each failure path returns
        /// SendErrors or an error message, and success returns SendSuccess.
        /// </summary>
        public string UpdateAnuidade(Anuidade pEntity)
        {

            // The required-object message is returned both for a null entity and when
            // ValidateUpdate returns true.
            if (pEntity == null || this.repAnuidade.ValidateUpdate(pEntity))
            {
                UError.AddMessage("É obrigatório informar o objeto Anuidade.");
                return UMessage.SendErrors();
            }

            // Applies the same one-per-year rule as AddAnuidade, but excludes the record being
            // edited, so it may keep its own year.
            if (repAnuidade.Where(x => x.AnoAnuidade == pEntity.AnoAnuidade && x.Id != pEntity.Id).Any())
            {
                UError.AddMessage($"Já existe uma anuidade para o Ano {pEntity.AnoAnuidade.ToString()}.");
                return UMessage.SendErrors();
            }

            try
            {
                using (var transaction = new TransactionScope())
                {
                    // Loads the stored annuity and copies only Descricao and AnoAnuidade onto it.
                    // The incoming entity's other fields are not applied.
                    Anuidade a = repAnuidade.GetAnuidadeById(pEntity.Id);

                    if (a == null)
                    {
                        UError.AddMessage("Anuidade não encontrada.");
                        return UMessage.SendErrors();
                    }

                    a.Descricao = pEntity.Descricao;
                    a.AnoAnuidade = pEntity.AnoAnuidade;
                    this.repAnuidade.Update(a);

                    if (UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }


                    // Single requires the caller to send exactly one boleto beneficiary. None or
                    // several throws; the catch turns that into an error message, and the
                    // transaction is left uncompleted.
                    this.repBeneficiariosBoletoAnuidade.BeneficiariosBoletoAnuidadeSave(pEntity.Id, pEntity.BeneficiariosBoletoAnuidade.Single().BeneficiarioBoletoId);

                    // With a card beneficiary present, the card link is saved. With none, and a
                    // card collection on the stored annuity, the current card link is switched off
                    // through UpdateStatusAtualParaFalse.
                    if (pEntity.BeneficiariosCartaoAnuidade != null && pEntity.BeneficiariosCartaoAnuidade.Count > 0)
                    {
                        this.repBeneficiariosCartaoAnuidade.BeneficiariosCartaoAnuidadeSave(pEntity.Id, pEntity.BeneficiariosCartaoAnuidade.Single().BeneficiarioCartaoId);
                    }
                    else if (a.BeneficiariosCartaoAnuidade != null)
                    {
                        this.repBeneficiariosCartaoAnuidade.UpdateStatusAtualParaFalse(a.Id);
                    }

                    transaction.Complete();
                }
            }
            catch (Exception Ex)
            {
                // Exceptions, including those thrown by Single, come back as an error-typed
                // message string instead of propagating.
                return UMessage.SendMessage(Ex.Message, UMessageType.Error);
            }

            return UMessage.SendSuccess("Anuidade alterada com sucesso");
        }


        /// <summary>
        /// Repoints the stored annuity's first boleto link at the first boleto beneficiary of
        /// pEntity, then saves at once. Both collections must be non-empty or First throws, and
        /// UError is not consulted.
        /// </summary>
        public void UpdateBeneficiarioBoleto(Anuidade pEntity, Anuidade anuidade)
        {
            var beneficiarioBoletoAnuidade = this.repBeneficiariosBoletoAnuidade.GetById(anuidade.BeneficiariosBoletoAnuidade.First().Id);
            beneficiarioBoletoAnuidade.BeneficiarioBoletoId = pEntity.BeneficiariosBoletoAnuidade.First().BeneficiarioBoletoId;
            this.repBeneficiariosBoletoAnuidade.Update(beneficiarioBoletoAnuidade);
            this.repBeneficiariosBoletoAnuidade.SaveChanges();
        }

        /// <summary>
        /// Stages one category/deadline row on the annuity's AnuidadeCategoriaPrazos collection
        /// without saving; the list overload below saves once all items pass.
        /// CategoriaAssociadoNome is filled from the associate category's name before validation.
        /// </summary>
        public void AnuidadeCategoriaPrazoAdd(int anuidadeId, AnuidadeCategoriaPrazo categoriaPrazo)
        {
            var anuidade = repAnuidade.GetAnuidadeById(anuidadeId);
            var categoria = repAssociados.GetAssociadoNameById(categoriaPrazo.CategoriaAssociado);
            categoriaPrazo.CategoriaAssociadoNome = categoria;

            try
            {
                // Only new rows (Id 0) that pass IsInvalid are attached. Any other row is skipped
                // without a message from this method.
                if (!repAnuidadeCategoriaPrazo.IsInvalid(categoriaPrazo) && categoriaPrazo.Id == 0)
                {
                    anuidade.AnuidadeCategoriaPrazos.Add(categoriaPrazo);
                }
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// Checks each incoming row against rows already stored for the same annuity and category,
        /// so ValorGarnezo never falls as the deadline (Prazo) gets later. It compares only with
        /// stored rows, not with other items of the same call, and saves once at the end. It
        /// returns at the first violation, leaving rows staged earlier in the loop on the tracked
        /// annuity but unsaved.
        /// </summary>
        public string AnuidadeCategoriaPrazoAdd(int anuidadeId, IEnumerable<AnuidadeCategoriaPrazo> listCategoriaPrazo)
        {

            try
            {
                foreach (var item in listCategoriaPrazo.ToList())
                {
                    // DbFunctions.DiffDays(l.Prazo, item.Prazo) is item.Prazo minus l.Prazo in
                    // days. This line therefore finds the stored row with the latest deadline
                    // before the new one, and the next line finds the stored row with the earliest
                    // deadline after it. A stored row on exactly the same date matches neither.
                    var categoriaPrazoMaior = _context.AnuidadeCategoriaPrazo.Where(l => l.AnuidadeId == anuidadeId && l.CategoriaAssociado == item.CategoriaAssociado && DbFunctions.DiffDays(l.Prazo, item.Prazo) > 0).OrderByDescending(l => l.Prazo).FirstOrDefault();
                    var categoriaPrazoMenor = _context.AnuidadeCategoriaPrazo.Where(l => l.AnuidadeId == anuidadeId && l.CategoriaAssociado == item.CategoriaAssociado && DbFunctions.DiffDays(l.Prazo, item.Prazo) < 0).OrderBy(l => l.Prazo).FirstOrDefault();

                    // Example: a stored earlier deadline priced 500 and a stored later deadline
                    // priced 700 mean a new row between them must cost from 500 to 700. A price of
                    // 450 fails here, and 750 fails at the next check.
                    if (categoriaPrazoMaior != null && categoriaPrazoMaior.ValorGarnezo > item.ValorGarnezo)
                    {
                        return UMessage.SendMessage(string.Format("O valor Garnezo deve ser maior que R$ {0}.", categoriaPrazoMaior.ValorGarnezo.ToString("N")), UMessageType.Fault);
                    }

                    if (categoriaPrazoMenor != null && categoriaPrazoMenor.ValorGarnezo < item.ValorGarnezo)
                    {
                        return UMessage.SendMessage(string.Format("O valor Garnezo deve ser menor que R$ {0}.", categoriaPrazoMenor.ValorGarnezo.ToString("N")), UMessageType.Fault);
                    }

                    if (categoriaPrazoMaior != null && categoriaPrazoMenor != null)
                    {
                        if (categoriaPrazoMenor.ValorGarnezo < item.ValorGarnezo || categoriaPrazoMaior.ValorGarnezo > item.ValorGarnezo)
                        {
                            return UMessage.SendMessage(string.Format("O valor Garnezo deve estar entre R$ {0} e R$ {1}.", categoriaPrazoMaior.ValorGarnezo.ToString("N"), categoriaPrazoMenor.ValorGarnezo.ToString("N")), UMessageType.Fault);
                        }
                    }

                    //Utilizado o foreach para os validadores do código acima
                    AnuidadeCategoriaPrazoAdd(anuidadeId, item);
                }

                // Messages left by the single-row overload's catch block stop the save, and every
                // staged row stays unsaved.
                if (UError.HasErrors())
                    return UMessage.SendErrors();

                // A single save at the end persists all rows staged in the loop, and only after
                // every item has passed the checks.
                repAnuidadeCategoriaPrazo.SaveChanges();
                return UMessage.SendSuccess("Categoria e Prazo da Anuidade adicionada com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Wraps one id for the array overload. The ids are AnuidadeGerada ids, not Anuidade ids.
        /// </summary>
        public bool Delete(int id)
        {
            return Delete(new int[] { id });
        }

        /// <summary>
        /// Returns annuities whose AplicacoesEmProcesso holds a JSON list of application ids still
        /// in batch generation. An empty string and null both mean none, which matches how
        /// GeraAnuidadesEmLote clears the field.
        /// </summary>
        public List<Anuidade> GetAnuidadesEmProcesso()
        {
            return repAnuidade.Where(x => x.AplicacoesEmProcesso != "" && x.AplicacoesEmProcesso != null).ToList();
        }

        /// <summary>
        /// Deletes generated annuities whose charge has no settled payment (no Pagamento, or a
        /// Pagamento without a Recebivel), together with their dependent rows, then saves once.
        /// Generated annuities that do have a receivable are named in UError and kept. The rest are
        /// still deleted, but the method then returns false because those messages exist.
        /// </summary>
        public bool Delete(int[] ids)
        {
            // The sets below are IQueryable, so each Any or ToList runs a fresh database query
            // over the same filter.
            var gerados = repAnuidadeGerada.Where(x => ids.Contains(x.Id));

            var gerWithPag = gerados.Where(x => x.Cobranca.Pagamento != null && x.Cobranca.Pagamento.Recebivel != null).ToList();

            var gerNoBaixado = gerados.Where(x => x.Cobranca.Pagamento == null || x.Cobranca.Pagamento.Recebivel == null);

            // A single id gets one generic message. Several ids get a header plus one message per
            // blocked user's name.
            if (gerWithPag.Any())
            {
                if (ids.Length == 1)
                {
                    UError.AddMessage("Já existem baixas para esta anuidade e por isso não foi possivel realizar a exclusão.");
                }
                else
                {
                    UError.AddMessage("Existem anuidades que ja tiveram baixas, por isso não foi possivel realizar a exclusão das seguintes anuidades:");
                    gerWithPag.ForEach(x => UError.AddMessage(x.Usuario.Nome));
                }
            }

            try
            {

                // Walks from the deletable geradas to their charges, transaction logs, payments
                // and remittance details, so that children can be marked for deletion before their
                // parents.
                var cobrancas = gerNoBaixado.Select(x => x.Cobranca);
                var lgTransacoes = cobrancas.SelectMany(x => x.LogTransacao);
                var pagamentos = cobrancas.Select(x => x.Pagamento);
                var remessasItau = pagamentos.SelectMany(x => x.DetalheRemessaItau);

                #region Excluindo Dados em Pagamento

                // Children go first: remittance details, then payments, then transaction logs,
                // then the status and cedente rows below, and only then the charges and the
                // geradas. Nothing is written until the single SaveChanges at the end.
                if (remessasItau.Any())
                {
                    remessasItau.ToList().ForEach(repRemessaItau.Delete);
                }
                if (pagamentos.Any())
                {
                    pagamentos.ToList().ForEach(this.repPagamento.Delete);
                }
                if (lgTransacoes.Any())
                {
                    lgTransacoes.ToList().ForEach(repLogTransacao.Delete);
                }

               
                var benefUBoletoAnuidGeradaStatus = gerNoBaixado.SelectMany(x => x.BeneficiariosBoletoAnuidadeGeradaStatus);
                var benefUCartaoAnuidGeradaStatus = gerNoBaixado.SelectMany(x => x.BeneficiariosCartaoAnuidadeGeradaStatus);
                var cedentes = gerNoBaixado.Where(x => x.CedenteBoleto != null).Select(x => x.CedenteBoleto);

                benefUBoletoAnuidGeradaStatus.ToList().ForEach(repBeneficiarioBoletoAnuidadeGeradaStatus.Delete);
                benefUCartaoAnuidGeradaStatus.ToList().ForEach(repBeneficiarioCartaoAnuidadeGeradaStatus.Delete);
                if (cedentes.Any())
                {
                    cedentes.ToList().ForEach(this.repCedenteBoleto.Delete);                    
                }

                #endregion Excluindo Dados em Pagamento

                #region Excluindo Dados de Referência

                // Navigation references are cleared on each loaded gerada before its charge is
                // deleted, so the tracked gerada no longer points at the Cobranca being removed in
                // the same save.
                gerNoBaixado.ToList().ForEach(a => {
                    a.Cobranca = null;
                    a.Usuario = null;
                    a.Anuidade = null;
                    a.BeneficiariosBoletoAnuidade = null;
                    a.BeneficiariosCartaoAnuidade = null;
                });

                if (cobrancas.Any())
                {
                    cobrancas.ToList().ForEach(repCobranca.Delete);
                }

                gerNoBaixado.ToList().ForEach(repAnuidadeGerada.Delete);

                // One SaveChanges, through the gerada repository, commits every delete marked
                // above. An exception here or earlier becomes a UError message, and the method
                // then returns false.
                this.repAnuidadeGerada.SaveChanges();
                #endregion
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
            return !UError.HasErrors();
        }

        /// <summary>
        /// Queues an uploaded payment spreadsheet as an ImportaAnuidade row and, when no other
        /// import is running, processes it at once. The file name is the duplicate key, so
        /// re-sending the same name only returns a success message saying the file was already
        /// imported.
        /// </summary>
        public string LerArquivoImportaAnuidade(string fileName, FileStream arquivo, UnitOfWork _unit)
        {

            var importaAnuidade = new ImportaAnuidade();

            try
            {
                if (repImportaAnuidade.Where(x => x.Arquivo == fileName).Any())
                {
                    return UMessage.SendSuccess("Arquivo ja foi importado.");
                }

                importaAnuidade.Arquivo = fileName;
                // The whole file is stored as bytes on the row, so
                // ContinuaProcessamentoImportaAnuidade can process it later without the original
                // stream.
                importaAnuidade.Stream = arquivo.GetBytes();
                importaAnuidade.Status = ImportaAnuidadeStatus.Aguardando;

                repImportaAnuidade.Add(importaAnuidade);
                repImportaAnuidade.SaveChanges();

                // Another import in Processando state means one is under way. The new row stays
                // Aguardando and is taken up later, because ProcessaImportaAnuidade moves on to
                // the oldest waiting row when it finishes.
                if (repImportaAnuidade.Where(x => x.Status == ImportaAnuidadeStatus.Processando).Any())
                {
                    return UMessage.SendSuccess("Processamento esta em aguardo!");
                }

                // Runs synchronously, including every other waiting import chained after it. Its
                // return model is discarded here; only the outcome stored on the row remains.
                ProcessaImportaAnuidade(importaAnuidade, _unit);

                return UMessage.SendSuccess("Processamento finalizado com sucesso!");

            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Resumes the import queue. A row left in Processando is redone first; otherwise the
        /// oldest Aguardando row starts. Either way, ProcessaImportaAnuidade then goes on through
        /// the remaining waiting rows.
        /// </summary>
        public void ContinuaProcessamentoImportaAnuidade(UnitOfWork _unit)
        {
            // Selects every import not yet Finalizado, oldest first by DataCadastro.
            var aguardando = repImportaAnuidade.Where(x => x.Status != ImportaAnuidadeStatus.Finalizado).OrderBy(x => x.DataCadastro);

            if (aguardando.Any())
            {
                var processando = aguardando.OrderBy(x => x.DataCadastro).FirstOrDefault(x => x.Status == ImportaAnuidadeStatus.Processando);

                if (processando != null)
                {
                    ProcessaImportaAnuidade(processando, _unit);
                    return;
                }

                var aguardandoTeste = aguardando.OrderBy(x => x.DataCadastro).FirstOrDefault(x => x.Status == ImportaAnuidadeStatus.Aguardando);

                if (aguardandoTeste != null)
                {
                    ProcessaImportaAnuidade(aguardandoTeste, _unit);
                }

            }
        }

        /// <summary>
        /// Settles annual charges from one stored spreadsheet, row by row, and records a success or
        /// error entry per row. The entries are stored as JSON on the import row, which is then
        /// marked Finalizado before the next waiting import is processed by recursion. Each row is
        /// matched by CPF (the user's login) and annuity year. Its charge is found by description
        /// and settled through its active boleto or card; with neither, the charge is regenerated.
        /// Exceptions are not caught here, so a failing row ends the run and leaves the import in
        /// Processando.
        /// </summary>
        public ImportaAnuidadeRetornoModel ProcessaImportaAnuidade(ImportaAnuidade importaAnuidade, UnitOfWork _unit)
        {
            // The GemBox license must be set before ExcelFile.Load is called.
            SpreadsheetInfo.SetLicense("GEMBOX-LICENSE-KEY");
            var ef = ExcelFile.Load(new MemoryStream(importaAnuidade.Stream), LoadOptions.XlsxDefault);

            // The row is marked Processando and saved before the loop. This is what makes
            // LerArquivoImportaAnuidade queue new uploads instead of starting a second run.
            if (importaAnuidade.Status != ImportaAnuidadeStatus.Processando)
            {
                importaAnuidade.Status = ImportaAnuidadeStatus.Processando;
                repImportaAnuidade.SaveChanges();
            }

            ExcelWorksheet worksheet = ef.Worksheets["Relatorio"];

            var retorno = new ImportaAnuidadeRetornoModel();

            foreach (ExcelRow row in worksheet.Rows)
            {
                var cpf = "";

                if (!string.IsNullOrEmpty(row.Cells["C"].StringValue))
                {
                    // Dots and dashes are removed from the CPF, and it is left-padded with zeros
                    // to 11 characters; for example, 123-45 becomes 00000012345. This lets values
                    // whose leading zeros were lost in the spreadsheet still match a login. An
                    // empty cell leaves cpf empty, and that finds no user.
                    cpf = row.Cells["C"].StringValue.Replace(".", "").Replace("-", "").Trim().PadLeft(11, '0');
                }

                String categoria = row.Cells["F"].StringValue; //COLUNA CATEGORIA

                // Wraps the category from column F so the user repository can apply it to the user
                // found below.
                var newAssociate = new Associated()
                {
                    category = categoria
                };

                var usuario = this.repUsuario.GetUsuarioByLogin(cpf);

                var numDocumento = 0;
                if (row.Cells["A"].Value != null)
                {
                    numDocumento = row.Cells["A"].IntValue;
                }

                var nome = row.Cells["B"].StringValue;
                // The column H text has its dots turned into commas before Convert.ToDecimal,
                // which parses with the current culture. Under a culture that uses a comma as the
                // decimal separator, 150.00 becomes 150,00 and parses as 150.
                var valorPago = Convert.ToDecimal(row.Cells["H"].StringValue.Replace(".", ","));
                var ano_anuidade = 0;
                var dataPagamento = row.Cells["I"].DateTimeValue;

                // A row without a year in column J is logged as a format error, and break then
                // ends the whole sheet, so later rows are not processed.
                if (row.Cells["J"].Value != null)
                {
                    ano_anuidade = row.Cells["J"].IntValue;
                }
                else
                {
                    retorno.ImportaAnuidadeErros.Add(new ImportaAnuidadeErroModel
                    {
                        NumDocumento = numDocumento,
                        ValorPago = valorPago,
                        ValorLiquido = valorPago,
                        ValorTarifa = 0,
                        ValorCobranca = valorPago,
                        Nome = nome,
                        Tipo = "Anuidade ",
                        Login = cpf,
                        ErrorMessage = "Problema no formato do arquivo"
                    });
                    break;
                }

                if (usuario != null)
                {
                    // The category from column F is applied to the user before the payment is
                    // handled, whether or not the charge turns out to be payable.
                    this.repUsuario.updateCategoryFebrasgo(newAssociate, usuario);

                    var anuidade = this.repAnuidade.GetByYear(ano_anuidade);

                    // The year's annuity must exist and have an active boleto beneficiary, or
                    // GetByYear or First fails and the exception escapes this method. The card
                    // beneficiary id falls back to 0 when none is active.
                    int benfId = anuidade.BeneficiariosBoletoAnuidade.Where(x => x.StatusAtivo).First().Id;

                    int benfCartaoId = anuidade.BeneficiariosCartaoAnuidade.Any(x => x.StatusAtivo) ? anuidade.BeneficiariosCartaoAnuidade.Where(x => x.StatusAtivo).First().Id : 0;
                    // A user without a gerada for that year first gets one, with application 1,
                    // the boleto beneficiary and no card cedente, so the charge lookup below has
                    // something to find.
                    if (!usuario.Anuidades.Any(x => x.Anuidade.AnoAnuidade == ano_anuidade))
                    {
                        GeraAnuidadeUnica(_unit, anuidade.Id, usuario.Id, 1, benfId, benfCartaoId, null, "0");
                    }

                    // Charges are matched by DescricaoCobranca equal to "Anuidade " plus the year.
                    // PopulaCobranca copies the annuity's Descricao into that field, so the match
                    // works only when annuity descriptions follow that text. The filtering happens
                    // in memory after loading all of the user's charges.
                    var cobranca = this.repCobranca.GetCobrancaByUsuario(cpf).ToList().Where(x => x.DescricaoCobranca == "Anuidade " + ano_anuidade).FirstOrDefault();

                    // Only charges not yet Paga are settled. A missing charge and an already paid
                    // charge both end in the "already paid" error entry below.
                    if (cobranca != null &&
                        cobranca.StatusCobranca != StatusCobranca.Paga)
                    {
                        var cobId = cobranca.Id;
                        var opcaoPagamento = OpcaoPagamento.Boleto;
                        decimal valorDesconto = default(decimal);
                        // The imported value is used as the liquid amount with zero discount.
                        // Every value field of the reported entry equals the paid value, and no
                        // fee is recorded.
                        var valorLiquido = Convert.ToDecimal(valorPago);
                        var boleto = repBoleto.Include("Recebivel").FirstOrDefault(x => x.Cobranca.Id == cobId && x.Ativo);
                        var cartao = repCartao.Include("Recebivel").FirstOrDefault(x => x.Cobranca.Id == cobId && x.Ativo);
           
                        // An active boleto comes first: it gets an automatic write-off once
                        // Processar succeeds. Otherwise an active card gets a manual write-off
                        // recorded as a web-service payment, with the gateway type chosen by the
                        // beneficiary's IsPagSeguro flag. With neither, the charge is rebuilt.
                        if (boleto != null)
                        {
                            var metodoBoleto = new Business.Financeiro.GerenciadorFinanceiro(_unit).ComBoleto<Business.Utils.Itau>(boleto);

                            if (metodoBoleto.Processar())
                            {
                                metodoBoleto.DarBaixaAutomatico(valorDesconto, valorLiquido, dataPagamento, "Pagamento Importado");
                            }
                        }
                        else if (cartao != null)
                        {
                            opcaoPagamento = OpcaoPagamento.WebService;
                            var metodoCartao = cartao.BeneficiarioCartao.IsPagSeguro
                                ? new Business.Financeiro.GerenciadorFinanceiro(_unit).ComCartao<PagSeguro>(cartao, cartao.BeneficiarioCartao.IsSandbox)
                                : new Business.Financeiro.GerenciadorFinanceiro(_unit).ComCartao<Business.Utils.Cielo>(cartao);

                            metodoCartao.DarBaixaManual(valorDesconto, valorLiquido, dataPagamento, "Pagamento Importado", opcaoPagamento);
                        }
                        else
                        {
                            // With neither boleto nor card, the unpaid gerada is deleted through
                            // DeleteSemPagamento and a new one is generated. The user is reloaded
                            // to see it, and the new charge is found by description and by its
                            // link to the new gerada before its boleto is settled.
                            var anuidadeGerada = usuario.Anuidades.FirstOrDefault(x => x.Anuidade.AnoAnuidade == ano_anuidade);
                            DeleteSemPagamento(anuidadeGerada.Id);

                            GeraAnuidadeUnica(_unit, anuidade.Id, usuario.Id, 1, benfId, benfCartaoId, null, "0");
                            usuario = this.repUsuario.GetUsuarioByLogin(cpf);
                            anuidadeGerada = usuario.Anuidades.FirstOrDefault(x => x.Anuidade.AnoAnuidade == ano_anuidade);
                            var cobNovaGeracao = this.repCobranca.GetCobrancaByUsuario(cpf).ToList();
                            cobranca = this.repCobranca.GetCobrancaByUsuario(cpf).ToList().Where(x => x.DescricaoCobranca == "Anuidade " + ano_anuidade && x.AnuidadeGeradas.Any(y => y.Id == anuidadeGerada.Id)).FirstOrDefault();
                            boleto = this.repBoleto.Include("Recebivel").FirstOrDefault(x => x.Cobranca.Id == cobranca.Id && x.Ativo);
                            var metodoBoleto = new Business.Financeiro.GerenciadorFinanceiro(_unit).ComBoleto<Business.Utils.Itau>(boleto);

                            if (metodoBoleto.Processar())
                            {
                                metodoBoleto.DarBaixaAutomatico(valorDesconto, valorLiquido, dataPagamento, "Pagamento Importado");
                            }
                        }

                        // UError alone decides this row's outcome. Its messages are copied into
                        // the error entry, and they are cleared at the end of the iteration.
                        if (!UError.HasErrors())
                        {
                            retorno.ImportaAnuidadeSucessos.Add(new ImportaAnuidadeSucessoModel
                            {

                                NumDocumento = numDocumento,
                                ValorPago = valorPago,
                                ValorLiquido = valorPago,
                                ValorTarifa = 0,
                                ValorCobranca = valorPago,
                                Nome = usuario.Nome,
                                Tipo = "Anuidade " + ano_anuidade,
                                Login = cpf
                            });
                        }
                        else
                        {
                            retorno.ImportaAnuidadeErros.Add(new ImportaAnuidadeErroModel
                            {
                                NumDocumento = numDocumento,
                                ValorPago = valorPago,
                                ValorLiquido = valorPago,
                                ValorTarifa = 0,
                                ValorCobranca = valorPago,
                                Nome = usuario.Nome,
                                Tipo = "Anuidade " + ano_anuidade,
                                Login = cpf,
                                ErrorMessage = "Ocorreu um erro ao processar a anuidade." + string.Join(", ", Business.Utils.UError.Messages.ToArray())
                            });
                        }
                    }
                    else
                    {
                        retorno.ImportaAnuidadeErros.Add(new ImportaAnuidadeErroModel
                        {
                            NumDocumento = numDocumento,
                            ValorPago = valorPago,
                            ValorLiquido = valorPago,
                            ValorTarifa = 0,
                            ValorCobranca = valorPago,
                            Nome = usuario.Nome,
                            Tipo = "Anuidade " + ano_anuidade,
                            Login = cpf,
                            ErrorMessage = "Anuidade já foi paga anteriormente"
                        });
                    }
                }
                else
                {
                    retorno.ImportaAnuidadeErros.Add(new ImportaAnuidadeErroModel
                    {
                        NumDocumento = numDocumento,
                        ValorPago = valorPago,
                        ValorLiquido = valorPago,
                        ValorTarifa = 0,
                        ValorCobranca = valorPago,
                        Nome = nome,
                        Tipo = "Anuidade " + ano_anuidade,
                        Login = cpf,
                        ErrorMessage = "Não conseguimos localizar o usuário"

                    });
                }
                // Clearing UError on every row keeps one row's failure from marking every later
                // row as failed.
                Business.Utils.UError.ClearMessages();
            }
            // The results are stored as JSON on the import row. Stream is set to null so the file
            // bytes are not kept once the import is finished.
            importaAnuidade.DetalhesErros = JsonConvert.SerializeObject(retorno.ImportaAnuidadeErros);
            importaAnuidade.DetalhesSucessos = JsonConvert.SerializeObject(retorno.ImportaAnuidadeSucessos);
            importaAnuidade.Status = ImportaAnuidadeStatus.Finalizado;
            importaAnuidade.DataModificado = DateTime.Now;
            importaAnuidade.Stream = null;
            this.repImportaAnuidade.Update(importaAnuidade);
            // The import row's update is saved through the notification repository, which shares
            // the same context.
            this.repNotificacao.SaveChanges();

            // Chains to the oldest Aguardando import by recursion, so one call drains the queue.
            // Each nested call builds its own model, and only this import's model is returned.
            var aguardando = repImportaAnuidade.Where(x => x.Status == ImportaAnuidadeStatus.Aguardando);

            if (aguardando.Any())
            {
                var aguardart = aguardando.OrderBy(x => x.DataCadastro).FirstOrDefault();
                ProcessaImportaAnuidade(aguardart, _unit);
            }

            return retorno;
        }



        /// <summary>
        /// Applies one paid Invoice for an Associated person to the matching user's annual charge.
        /// It follows the same settle-or-regenerate steps as a spreadsheet row. Problems are
        /// reported as notifications to admin users (IsAdmin with Categoria 1) instead of a result,
        /// and the notifications are saved at the end in every case.
        /// </summary>
        public void ImportFebrasgo(Associated associated, Invoice invoice, UnitOfWork _unit)
        {
            try
            {
                // Only dots and dashes are removed here. Unlike the spreadsheet import, the CPF is
                // not zero-padded, so it must already have all 11 digits to match a login.
                var cpf = associated.cpf_cnpj.Replace(".", "").Replace("-", "");

                var usuario = this.repUsuario.GetUsuarioByLogin(cpf);

                // The annuity and its active boleto beneficiary are resolved before the user
                // check. A year with no annuity, or with no active boleto beneficiary, therefore
                // throws and ends in the catch notification even for an unknown user.
                var anuidade = this.repAnuidade.GetByYear(invoice.year);

                int benfId = anuidade.BeneficiariosBoletoAnuidade.Where(x => x.StatusAtivo).First().Id;

                int benfCartaoId = anuidade.BeneficiariosCartaoAnuidade.Any(x => x.StatusAtivo) ? anuidade.BeneficiariosCartaoAnuidade.Where(x => x.StatusAtivo).First().Id : 0;

                if (usuario != null)
                {
                    if (!usuario.Anuidades.Any(x => x.Anuidade.AnoAnuidade == invoice.year))
                    {
                        // Generated with validaEndereco false, so a user without an address still
                        // gets a charge with the placeholder billing address. The regeneration
                        // path below uses the default, true.
                        GeraAnuidadeUnica(_unit, anuidade.Id, usuario.Id, 1, benfId, benfCartaoId, null, "0", false);
                    }

                    var cobranca = this.repCobranca.GetCobrancaByUsuario(cpf).ToList().Where(x => x.DescricaoCobranca == "Anuidade " + invoice.year).FirstOrDefault();

                    if (cobranca != null &&
                        cobranca.StatusCobranca != StatusCobranca.Paga)
                    {
                        var cobId = cobranca.Id;
                        var opcaoPagamento = OpcaoPagamento.Boleto;
                        decimal valorDesconto = default(decimal);
                        // The first entry of paid_value.total becomes the liquid amount, and
                        // occurrence_date must have a value for the write-offs below.
                        var valorLiquido = Convert.ToDecimal(invoice.paid_value.total[0]);
                        var boleto = repBoleto.Include("Recebivel").FirstOrDefault(x => x.Cobranca.Id == cobId && x.Ativo);
                        var cartao = repCartao.Include("Recebivel").FirstOrDefault(x => x.Cobranca.Id == cobId && x.Ativo);

                        if (boleto != null)
                        {

                            var metodoBoleto = new Business.Financeiro.GerenciadorFinanceiro(_unit).ComBoleto<Business.Utils.Itau>(boleto);

                            if (metodoBoleto.Processar())
                            {
                                metodoBoleto.DarBaixaAutomatico(valorDesconto, valorLiquido, invoice.occurrence_date.Value, "Pagamento Importado");
                            }
                        }
                        else if (cartao != null)
                        {
                            opcaoPagamento = OpcaoPagamento.WebService;
                            var metodoCartao = cartao.BeneficiarioCartao.IsPagSeguro
                                ? new Business.Financeiro.GerenciadorFinanceiro(_unit).ComCartao<PagSeguro>(cartao, cartao.BeneficiarioCartao.IsSandbox)
                                : new Business.Financeiro.GerenciadorFinanceiro(_unit).ComCartao<Business.Utils.Cielo>(cartao);

                            metodoCartao.DarBaixaManual(valorDesconto, valorLiquido, invoice.occurrence_date.Value, "Pagamento Importado", opcaoPagamento);
                        }
                        else
                        {
                            var anuidadeGerada = usuario.Anuidades.FirstOrDefault(x => x.Anuidade.AnoAnuidade == invoice.year);
                            DeleteSemPagamento(anuidadeGerada.Id);

                            GeraAnuidadeUnica(_unit, anuidade.Id, usuario.Id, 1, benfId, benfCartaoId, null, "0");
                            usuario = this.repUsuario.GetUsuarioByLogin(cpf);
                            anuidadeGerada = usuario.Anuidades.FirstOrDefault(x => x.Anuidade.AnoAnuidade == invoice.year);
                            var cobNovaGeracao = this.repCobranca.GetCobrancaByUsuario(cpf).ToList();
                            cobranca = this.repCobranca.GetCobrancaByUsuario(cpf).ToList().Where(x => x.DescricaoCobranca == "Anuidade " + invoice.year && x.AnuidadeGeradas.Any(y => y.Id == anuidadeGerada.Id)).FirstOrDefault();
                            boleto = repBoleto.Include("Recebivel").FirstOrDefault(x => x.Cobranca.Id == cobranca.Id && x.Ativo);
                            var metodoBoleto = new Business.Financeiro.GerenciadorFinanceiro(_unit).ComBoleto<Business.Utils.Itau>(boleto);

                            if (metodoBoleto.Processar())
                            {
                                metodoBoleto.DarBaixaAutomatico(valorDesconto, valorLiquido, invoice.occurrence_date.Value, "Pagamento Importado");
                            }
                        }

                        // Messages left in UError by the write-off or the generation become one
                        // admin notification that lists them. UError itself is not cleared here.
                        if (UError.HasErrors())
                        {
                            repUsuario.Where(x => x.IsAdmin && x.Categoria == 1).ToList().ForEach(u =>
                            {
                                repNotificacao.Add(u, "API Febrasgo - Cobrança - Ocorreu um erro ao processar a anuidade " + invoice.year + "." + String.Join(", ", Business.Utils.UError.Messages.ToArray()));
                            });
                        }
                    }
                }
                else
                {
                    repUsuario.Where(x => x.IsAdmin && x.Categoria == 1).ToList().ForEach(u =>
                    {
                        repNotificacao.Add(u, "API Febrasgo - Cobrança - Não conseguimos localizar o usuário" + cpf);
                    });
                }
            }
            catch (Exception ex)
            {
                repUsuario.Where(x => x.IsAdmin && x.Categoria == 1).ToList().ForEach(u =>
                {
                    repNotificacao.Add(u, "API Febrasgo - Cobrança - Ocorreu um erro ao processar a anuidade " + invoice.year + "." + ex.Message + " - " + ex.StackTrace);
                });
            }

            // Saves the notifications queued by any branch, including the catch.
            this.repNotificacao.SaveChanges();
        }

        /// <summary>
        /// Cancels the gerada's charge instead of deleting it. It removes the gerada with its
        /// beneficiary status rows and deletes the credit usage recorded against the charge. This
        /// method issues no SaveChanges; the status change and the deletes are only marked on the
        /// shared context.
        /// </summary>
        public bool DeleteAnuidadeAndCancelCobranca(AnuidadeGerada anuidade, string observaoes)
        {
            try
            {
                var cobranca = anuidade.Cobranca;
                if (cobranca != null)
                {
                    cobranca.StatusCobranca = StatusCobranca.Cancelada;
                    // An existing observation is kept; observaoes is written only when the charge
                    // has none.
                    if (String.IsNullOrEmpty(cobranca.Observacoes))
                    {
                        cobranca.Observacoes = observaoes;
                    }
                    repCobranca.Update(cobranca);
                }

                var benefUBoletoAnuidGeradaStatus = anuidade.BeneficiariosBoletoAnuidadeGeradaStatus.ToList();
                var benefUCartaoAnuidGeradaStatus = anuidade.BeneficiariosCartaoAnuidadeGeradaStatus.ToList();

                benefUBoletoAnuidGeradaStatus.ForEach(repBeneficiarioBoletoAnuidadeGeradaStatus.Delete);
                benefUCartaoAnuidGeradaStatus.ForEach(repBeneficiarioCartaoAnuidadeGeradaStatus.Delete);

                repAnuidadeGerada.Delete(anuidade);

                if (cobranca != null)
                {
                    // Runs only when there was a charge, because credit usage is looked up by
                    // charge id.
                    repUsuarioCreditoUtilizado.DeleteCreditoUtilizadoByCobrancaId(cobranca.Id);
                }
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }

            return !UError.HasErrors();
        }

        public bool DeleteSemPagamento(int id)
        {
            return DeleteSemPagamento(new int[] { id });
        }

        /// <summary>
        /// Removes the geradas matched by id, along with everything tied to their unpaid charges.
        /// That includes beneficiary status rows, remittance details, payments, receivables, boleto
        /// and card cedentes, transaction logs and the charges themselves. The work is split across
        /// three saves, with payment-side rows saved first, then the geradas, then charges and
        /// gerada cedentes. Exceptions become UError messages, and the result is false whenever
        /// UError has messages.
        /// </summary>
        public bool DeleteSemPagamento(int[] ids)
        {
            var gerados = repAnuidadeGerada.Where(x => ids.Contains(x.Id));

            try
            {
                // Charges already Paga are left out of every charge-side delete. The lists are
                // materialised so the later saves do not change their contents.
                var cobrancas = gerados.Select(x => x.Cobranca).Where(y => y.StatusCobranca != StatusCobranca.Paga).ToList();
                var lgTransacoes = cobrancas.SelectMany(x => x.LogTransacao).ToList();
                var pagamentos = cobrancas.Select(x => x.Pagamento).Where(x => x != null).ToList();
                List<DetalheRemessaItau> remessasItau = null;

                if (pagamentos.Any())
                {
                    // Remittance details are gathered only when there is at least one payment.
                    remessasItau = pagamentos.SelectMany(x => x.DetalheRemessaItau).ToList();
                }

                var benefUBoletoAnuidGeradaStatus = gerados.Where(y => y.Cobranca.StatusCobranca != StatusCobranca.Paga).SelectMany(x => x.BeneficiariosBoletoAnuidadeGeradaStatus);
                var benefUCartaoAnuidGeradaStatus = gerados.Where(y => y.Cobranca.StatusCobranca != StatusCobranca.Paga).SelectMany(x => x.BeneficiariosCartaoAnuidadeGeradaStatus);
                var cedentes = gerados.Where(x => x.CedenteBoleto != null && x.Cobranca.StatusCobranca != StatusCobranca.Paga).Select(x => x.CedenteBoleto).ToList();

                #region Excluindo Pagamentos

                if (benefUBoletoAnuidGeradaStatus.Count() > 0)
                {
                    benefUBoletoAnuidGeradaStatus.ToList().ForEach(repBeneficiarioBoletoAnuidadeGeradaStatus.Delete);
                }
                if (benefUCartaoAnuidGeradaStatus.Count() > 0)
                {
                    benefUCartaoAnuidGeradaStatus.ToList().ForEach(repBeneficiarioCartaoAnuidadeGeradaStatus.Delete);
                }

                if (remessasItau != null && remessasItau.Any())
                {
                    remessasItau.ForEach(repRemessaItau.Delete);
                }

                if (pagamentos.Any())
                {
                    // Boleto and Cartao rows are found by sharing their Id with a payment's Id.
                    var pagIds = pagamentos.Select(x => x.Id).ToArray();

                    List<Boleto> boletos = repBoleto.Where(x => pagIds.Contains(x.Id)).ToList();
                    List<Cartao> cartoes = repCartao.Where(x => pagIds.Contains(x.Id)).ToList();
                    // Cedentes attached to the geradas are left out here; the last block deletes
                    // them together with their boletos.
                    var cedBoletoIds = boletos.Select(x => x.CedenteBoletoId).Except(cedentes.Select(x => x.Id)).ToArray();
                    var cedCartaoIds = cartoes.Select(x => x.CedenteCartaoId).ToArray();
                    IQueryable<CedenteBoleto> cedentesB = repCedenteBoleto.Where(x => cedBoletoIds.Contains(x.Id));
                    IQueryable<CedenteCartao> cedentesC = repCedenteCartao.Where(x => cedCartaoIds.Contains(x.Id));

                    // Boletos and cards drop their cedente reference and have the id set to 0
                    // before those cedentes are marked deleted in the same save.
                    boletos.ForEach(x => {
                        x.CedenteBoleto = null;
                        x.CedenteBoletoId = 0;
                        repBoleto.Update(x);
                    });
                    cartoes.ForEach(x =>
                    {
                        x.CedenteCartao = null;
                        x.CedenteCartaoId = 0;
                        repCartao.Update(x);
                    });

                    cedentesB.ToList().ForEach(repCedenteBoleto.Delete);
                    cedentesC.ToList().ForEach(repCedenteCartao.Delete);

                    // Each payment's receivable is marked deleted together with the payment.
                    pagamentos.ForEach(x => {
                        repRecebivel.Delete(x.Recebivel);
                        repPagamento.Delete(x);
                    });

                    // This first save removes the payment-side rows before the geradas and charges
                    // that reference them are handled.
                    this.repAnuidade.SaveChanges();
                }

                #endregion Excluindo Pagamentos

                #region Excluindo Dados em Referencias

                // Second pass over every gerada matched by id. Status rows, references and the
                // gerada itself are marked deleted, and CedenteBoletoId is nulled so the gerada
                // does not hold the cedente removed afterwards. The save that follows commits
                // these changes.
                gerados.ToList().ForEach(a => {
                    if (a.BeneficiariosBoletoAnuidadeGeradaStatus != null) {
                        a.BeneficiariosBoletoAnuidadeGeradaStatus.ToList().ForEach(delegate (Data.Entities.Anuidade.BeneficiarioBoletoAnuidadeGeradaStatus cc)
                        {
                            repBeneficiarioBoletoAnuidadeGeradaStatus.Delete(cc);
                        });
                    }
                    if (a.BeneficiariosCartaoAnuidadeGeradaStatus != null) {
                        a.BeneficiariosCartaoAnuidadeGeradaStatus.ToList().ForEach(delegate (Data.Entities.Anuidade.BeneficiarioCartaoAnuidadeGeradaStatus bx)
                        {
                            repBeneficiarioCartaoAnuidadeGeradaStatus.Delete(bx);
                        });
                    }
                    a.Cobranca = null;
                    a.Usuario = null;
                    a.Anuidade = null;
                    a.BeneficiariosBoletoAnuidade = null;
                    a.BeneficiariosCartaoAnuidade = null;
                    a.CedenteBoleto = null;
                    a.CedenteBoletoId = null;

                    repAnuidadeGerada.Delete(a);
                });

                this.repAnuidade.SaveChanges();

                // Third stage: transaction logs, then charges, then the gerada cedentes with every
                // boleto that uses them and those boletos' receivables, all committed by the final
                // save.
                if (lgTransacoes.Any())
                {
                    lgTransacoes.ForEach(repLogTransacao.Delete);
                }

                if (cobrancas.Any())
                {
                    cobrancas.ForEach(repCobranca.Delete);
                }

                if (cedentes.Any())
                {
                    var cedIds = cedentes.Select(x => x.Id).ToArray();

                    var boletos = repBoleto.Where(x => cedIds.Contains(x.CedenteBoletoId)).ToList();

                    boletos.ForEach(x =>{
                        repRecebivel.Delete(x.Recebivel);
                        repBoleto.Delete(x);
                    });

                    cedentes.ForEach(repCedenteBoleto.Delete);
                }

                repAnuidadeGerada.SaveChanges();

                #endregion Excluindo Dados em Referencias
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
            return !UError.HasErrors();
        }

        /// <summary>
        /// Loads the user with both association relations, and the annuity by id, then delegates. A
        /// missing user or annuity reaches the overload as null and is answered there with a
        /// message.
        /// </summary>
        private URetornoProcessoDePagamento AddAnuidadeGerada(UnitOfWork unit, int anuidadeId, int usuarioId, int aplicacaoId,
            bool geradaEmLote, int beneficiarioBoletoAnuidadeId, int beneficiarioCartaoAnuidadeId,
            CedenteCartao cedenteCartao, string codSeguranca, bool validaEndereco, string atendente = null, bool validateRequerDocumento = false)
        {
            var usuario = repUsuario.Include("RelUsuarioAssociado", "RelUsuarioNaoAssociado").FirstOrDefault(x => x.Id == usuarioId);

            var anuidade = repAnuidade.GetAnuidadeById(anuidadeId);

            return AddAnuidadeGerada(unit, anuidade, usuario, aplicacaoId, geradaEmLote,
                beneficiarioBoletoAnuidadeId, beneficiarioCartaoAnuidadeId, cedenteCartao, codSeguranca, validaEndereco, atendente, validateRequerDocumento);
        }

        /// <summary>
        /// Creates one user's AnuidadeGerada with its charge and starts boleto and/or card payment,
        /// all inside a TransactionScope. Failures are reported in Mensagem rather than thrown, and
        /// caught exceptions are handled the same way. Some early exits call Complete, such as a
        /// reactivation that must persist. The category, documentation and charge-error exits leave
        /// the scope uncompleted, which rolls back whatever was written inside it.
        /// </summary>
        private URetornoProcessoDePagamento AddAnuidadeGerada(UnitOfWork unit, Anuidade anuidade, Usuario usuario, int aplicacaoId,
            bool geradaEmLote, int beneficiarioBoletoAnuidadeId, int beneficiarioCartaoAnuidadeId,
            CedenteCartao cedenteCartao, string codSeguranca, bool validaEndereco, string atendente = null, bool validateRequerDocumento = false)
        {
            // Counting messages first lets this call tell its own new errors apart from messages
            // already in UError.
            var countOfErrors = UError.Messages.Count();

            var retorno = new URetornoProcessoDePagamento()
            {
                Mensagem = "Anuidade gerada com Sucesso",
                HtmlBoleto = string.Empty
            };

            var AnuidadeGerada = new AnuidadeGerada();

            try
            {
                using (var transaction = new TransactionScope())
                {
                    if (usuario == null)
                    {
                        retorno.Mensagem = "Usuário inválido.";
                        transaction.Complete();
                        return retorno;
                    }
                    if (anuidade == null)
                    {
                        retorno.Mensagem = "Anuidade inválida.";
                        transaction.Complete();
                        return retorno;
                    }

                    // An inactive gerada for this annuity is reactivated and saved instead of
                    // creating another one. This check runs before the same-year check, so
                    // reactivation takes precedence.
                    if (usuario.Anuidades.Any(x => x.AnuidadeId == anuidade.Id && x.Inativa))
                    {
                        var anuidadeGerada = repAnuidadeGerada.GetAnuidadeGeradaById((usuario.Anuidades.First(x => x.AnuidadeId == anuidade.Id && x.Inativa)).Id);

                        anuidadeGerada.Inativa = false;

                        repAnuidadeGerada.Update(anuidadeGerada);
                        this.repAnuidadeGerada.SaveChanges();
                        retorno.Mensagem = "A anuidade do usuário foi reativada com sucesso.";
                        transaction.Complete();
                        return retorno;
                    }


                    else if (usuario.Anuidades.Any(x => x.Anuidade.AnoAnuidade == anuidade.AnoAnuidade))
                    {
                        // A user holds at most one gerada per annuity year. The check compares
                        // AnoAnuidade, so a gerada of another annuity record with the same year
                        // also blocks generation.
                        retorno.Mensagem = "Usuário ja teve uma anuidade gerada para esta anuidade.";
                        transaction.Complete();
                        return retorno;
                    }

                    // The gerada is linked to the annuity and the user in memory here. It is added
                    // to the repository only after the charge has been built.
                    AnuidadeGerada.Anuidade = anuidade;
                    AnuidadeGerada.AnuidadeId = anuidade.Id;
                    AnuidadeGerada.Usuario = usuario;

                    var idAssociacao = 0;
                    var tipoAssociacao = TipoAssociacao.Associado;

                    // PopulaCategoriaAssociacao fills idAssociacao and tipoAssociacao from the
                    // user's relations. The category/prazo table is then read for that category
                    // and this annuity.
                    repAnuidadeGerada.PopulaCategoriaAssociacao(usuario, ref idAssociacao, ref tipoAssociacao);

                    var listCategoriaPrazo = repAnuidadeCategoriaPrazo.GetListAnuidadeCategoriaPrazo(idAssociacao, anuidade.Id).ToList();

                    // Without a price table the charge cannot be priced, so this exit returns
                    // without Complete.
                    if (listCategoriaPrazo.Count == 0)
                    {
                        retorno.Mensagem = "Não há registro de categoria/prazo na anuidade para a categoria deste usuário.";
                        return retorno;
                    }
                    // Retorna um erro caso seja alguma categoria que necessita de documento comprobatório e que não foi enviado.
                    else if (tipoAssociacao == TipoAssociacao.Associado
                                && repAssociados.GetAssociadoById(idAssociacao).RequerDocumento
                                && validateRequerDocumento
                                && !HasDocumentAproved(usuario))
                    {
                        // Documentation is required only for associates whose category has
                        // RequerDocumento, and only when validateRequerDocumento is true.
                        // HasDocumentAproved then demands an approved validation on the open
                        // association.
                        retorno.Mensagem = "A documentação ainda não foi aprovada para este usuário.";
                        return retorno;
                    }

                    AnuidadeGerada.DataCadastro = DateTime.Now;
                    AnuidadeGerada.UsuarioId = usuario.Id;
                    AnuidadeGerada.GeradaEmLote = geradaEmLote;
                    AnuidadeGerada.Inativa = false; //Mesmo que o pagamento seja cancelado depois, é para manter esta anuidade no sistema (histórico), para cobrar outra cobrança.

                    // Either beneficiary id may be 0 or unknown. Only links that resolve are set,
                    // and an unset link skips its payment branch below.
                    var benefCartao = repBeneficiariosCartaoAnuidade.GetById(beneficiarioCartaoAnuidadeId);

                    var benButoBoleto = repBeneficiariosBoletoAnuidade.GetById(beneficiarioBoletoAnuidadeId);

                    if (benButoBoleto != null)
                    {
                        AnuidadeGerada.BeneficiariosBoletoAnuidade = benButoBoleto;
                        AnuidadeGerada.BeneficiariosBoletoAnuidadeId = beneficiarioBoletoAnuidadeId;
                    }

                    if (benefCartao != null)
                    {
                        AnuidadeGerada.BeneficiariosCartaoAnuidade = benefCartao;
                        AnuidadeGerada.BeneficiariosCartaoAnuidadeId = beneficiarioCartaoAnuidadeId;
                    }

                    // PopulaCobranca prices the charge, fills the billing snapshot, applies the
                    // deadline discount and any credit, and registers the charge through
                    // CobrancaDomain. Its problems show up as new UError messages, which are
                    // checked below.
                    var Cobranca = PopulaCobranca(aplicacaoId, AnuidadeGerada, listCategoriaPrazo, idAssociacao, tipoAssociacao, validaEndereco, unit, atendente);
                    Cobranca.Inativa = false;
                    AnuidadeGerada.Cobranca = Cobranca;
                    AnuidadeGerada.CobrancaId = Cobranca.Id;
                    AnuidadeGerada.TokenCobranca = AnuidadeGerada.Cobranca.TokenCobranca.ToString();

                    if (UError.Messages.Count() > countOfErrors)
                    {
                        retorno.Mensagem = "Erro ao gravar a Cobrança. Usuario " + usuario.Login;
                        return retorno;
                    }

                    // The gerada is saved before the status rows, because those rows need its
                    // generated Id.
                    this.repAnuidadeGerada.Add(AnuidadeGerada);

                    this.repAnuidadeGerada.SaveChanges();

                    if (AnuidadeGerada.BeneficiariosBoletoAnuidadeId.HasValue)
                    {
                        // Whatever string each status save returns is pushed into UError
                        // unchanged.
                        UError.AddMessage(repBeneficiarioBoletoAnuidadeGeradaStatus.BeneficiarioBoletoAnuidadeGeradaStatusSave(AnuidadeGerada.Id, AnuidadeGerada.BeneficiariosBoletoAnuidadeId.Value));
                    }

                    if (AnuidadeGerada.BeneficiariosCartaoAnuidadeId.HasValue)
                    {
                        UError.AddMessage(repBeneficiarioCartaoAnuidadeGeradaStatus.BeneficiarioCartaoAnuidadeGeradaStatusSave(AnuidadeGerada.Id, AnuidadeGerada.BeneficiariosCartaoAnuidadeId.Value));
                    }

                    if (AnuidadeGerada.BeneficiariosBoletoAnuidadeId != null && AnuidadeGerada.BeneficiariosBoletoAnuidadeId > 0)
                    {
                        // The boleto cedente is built from the annuity, its price table and the
                        // charge's liquid value, then linked to the gerada. In a batch, only
                        // AddPagamentoBoleto registers the boleto. For a single charge,
                        // ProcessarPagamentoBoleto replaces the whole result object, whose message
                        // is then set again.
                        CedenteBoleto cb = new CedenteBoleto();

                        cb = repCedenteBoleto.CreateCedenteBoletoForAnuidade(anuidade, listCategoriaPrazo, Cobranca.ValorLiquido);

                        AnuidadeGerada.CedenteBoleto = cb;
                        AnuidadeGerada.CedenteBoletoId = cb.Id;

                        if (AnuidadeGerada.BeneficiariosBoletoAnuidadeId != null && AnuidadeGerada.BeneficiariosBoletoAnuidadeId > 0)
                        {
                            if (geradaEmLote)
                            {
                                cobrancaDomain.AddPagamentoBoleto(
                                    Cobranca.Id,
                                    AnuidadeGerada.BeneficiariosBoletoAnuidade.BeneficiarioBoleto,
                                    cb,
                                    true, null);

                                retorno.Mensagem = "Anuidades geradas com sucesso";
                            }
                        }

                        if (AnuidadeGerada.BeneficiariosBoletoAnuidadeId != null && AnuidadeGerada.BeneficiariosBoletoAnuidadeId > 0 && !geradaEmLote)
                        {
                            retorno = cobrancaDomain.ProcessarPagamentoBoleto(
                                Cobranca.Id,
                                AnuidadeGerada.BeneficiariosBoletoAnuidade.BeneficiarioBoleto,
                                cb, "", true);

                            retorno.Mensagem = "Anuidade gerada com sucesso";
                        }
                    }

                    // Card payment runs only with a card link and a cedenteCartao from the caller.
                    // The imports pass null, so they never charge a card here.
                    if (AnuidadeGerada.BeneficiariosCartaoAnuidadeId != null && AnuidadeGerada.BeneficiariosCartaoAnuidadeId > 0 && cedenteCartao != null)
                    {
                        retorno = cobrancaDomain.ProcessarPagamentoCartao(
                                   Cobranca.Id,
                                   codSeguranca,
                                   AnuidadeGerada.BeneficiariosCartaoAnuidade.BeneficiarioCartao,
                                   cedenteCartao);

                        if (!UError.HasErrors())
                        {
                            repLogTransacao.LogPagamentoAdd(Cobranca.Id, 0, "Log de solicitação de Pagamento adicionado com sucesso", OpcaoPagamento.Boleto, "", true);
                        }
                    }


                    // Caso o valor da cobrança seja Zero é finalizado de forma automática
                    if (AnuidadeGerada.Cobranca.ValorLiquido == 0)
                        Business.Financeiro.GerenciadorFinanceiro.FinalizarCobranca(unit, Cobranca, TipoBaixa.Automatico, Cobranca.ValorDesconto, Cobranca.ValorLiquido, AnuidadeGerada.DataCadastro);

                    // Completing the scope commits the writes made inside it; every earlier return
                    // that skipped Complete rolls them back.
                    transaction.Complete();
                }

            }
            catch (Exception ex)
            {
                retorno.Mensagem = ex.Message;
            }

            return retorno;
        }

        /// <summary>
        /// Looks only at the association without DataFim. Without one, FirstOrDefault returns null
        /// and reading ValidacaoGarnezo throws. A missing validation counts as not approved.
        /// </summary>
        public bool HasDocumentAproved(Usuario usuario)
        {
            var relUsuAssAtivo = usuario.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue);

            if (relUsuAssAtivo.ValidacaoGarnezo.HasValue) {
                return relUsuAssAtivo.ValidacaoGarnezo.Value == Data.Entities.Global.ValidacaoGarnezo.Aprovado;
            }
            return false;
        }

        /// <summary>
        /// Loads the price table for categoriaUser and the gerada's AnuidadeId, then delegates.
        /// pEntity must already have Anuidade and Usuario set, because the main overload reads
        /// both.
        /// </summary>
        public Data.Entities.Financeiro.Cobranca PopulaCobranca(int aplicacaoId, AnuidadeGerada pEntity, int categoriaUser, TipoAssociacao tipoAssociacao, bool validaEndereco, UnitOfWork unit, String atendente = null)
        {
            var categoriaPrazos = this.repAnuidadeCategoriaPrazo.GetListAnuidadeCategoriaPrazo(categoriaUser, pEntity.AnuidadeId).ToList();
            return PopulaCobranca(aplicacaoId, pEntity, categoriaPrazos, categoriaUser, tipoAssociacao, validaEndereco, unit, atendente);
        }

        /// <summary>
        /// Builds the Cobranca for a gerada. It takes the gross value from the latest deadline,
        /// adds a discount when an earlier deadline is still open, snapshots the user's contact
        /// data and address, registers the charge through CobrancaDomain, and finally applies
        /// credit. The list must not be empty; with no rows the index below is -1 and the access
        /// throws.
        /// </summary>
        public Data.Entities.Financeiro.Cobranca PopulaCobranca(int aplicacaoId, AnuidadeGerada anuidadeGerada, List<AnuidadeCategoriaPrazo> categoriasPrazos, int categoriaUser, TipoAssociacao tipoAssociacao, bool validaEndereco, UnitOfWork unit, String atendente = null)
        {
            // Sorted by Prazo so the last element is the latest deadline. Its ValorGarnezo becomes
            // both ValorBruto and the starting ValorLiquido; for example, deadlines priced 500,
            // 600 and 700 give 700.
            var categoriaPrazosOrdenados = categoriasPrazos.OrderBy(x => x.Prazo).ToList();

            var maxIndex = categoriasPrazos.Count - 1;

            var maxValue = categoriaPrazosOrdenados[maxIndex].ValorGarnezo;

            var Cobranca = new Data.Entities.Financeiro.Cobranca()
            {
                AplicacaoId = aplicacaoId,
                DescricaoCobranca = anuidadeGerada.Anuidade.Descricao,
                OrigemCobranca = "Anuidade",
                ValorBruto = maxValue,
                ValorLiquido = maxValue
            };

            if (!String.IsNullOrEmpty(atendente))
            {
                Cobranca.Atendente = atendente;
            }


            // UsuarioCobranca copies the user's first email and first phone at this moment, so
            // later profile edits do not change the charge.
            var usuarioCobranca = new UsuarioCobranca()
            {
                CategoriaAssociado = categoriaUser,

                // clonando o usuario do relacionamento
                Email = anuidadeGerada.Usuario.Emails != null && anuidadeGerada.Usuario.Emails.Any() ? anuidadeGerada.Usuario.Emails.First().Descricao : string.Empty,
                LoginUsuario = anuidadeGerada.Usuario.Login,
                Nome = anuidadeGerada.Usuario.Nome,
                TelefoneNumero = anuidadeGerada.Usuario.Telefones != null && anuidadeGerada.Usuario.Telefones.Any() ? anuidadeGerada.Usuario.Telefones.First().Numero : string.Empty,
                TipoAssociacao = tipoAssociacao
            };

            // With address validation off and no address on file, a placeholder city and state are
            // used. Otherwise addresses are tried in stored order and the first that passes
            // IsInvalid is kept; if none pass, the last one tried remains. With validation on and
            // no address at all, EnderecoCobranca stays unset.
            if (!validaEndereco && !anuidadeGerada.Usuario.Enderecos.Any())
            {
                usuarioCobranca.EnderecoCobranca = new EnderecoCobranca
                {
                    Cidade = "São Paulo",
                    Estado = "SP",
                };
            }
            else
            {
                foreach (var endereco in anuidadeGerada.Usuario.Enderecos)
                {
                    usuarioCobranca.EnderecoCobranca = new EnderecoCobranca()
                    {
                        Bairro = endereco.Bairro,
                        Cep = endereco.Cep,
                        Cidade = endereco.Cidade,
                        Complemento = endereco.Complemento,
                        Estado = endereco.Estado,
                        Logradouro = endereco.Logradouro,
                        Numero = endereco.Numero
                    };

                    if (!this.repUsuarioCobranca.IsInvalid(usuarioCobranca))
                    {
                        break;
                    }
                }
            }

            Cobranca.UsuarioCobranca = usuarioCobranca;

            // Order matters here. The discount sets ValorLiquido before AddRefCobranca registers
            // the charge, and credit is applied last against the discounted value.
            SetValorDescontoBoletoByPrazo(ref Cobranca, anuidadeGerada, categoriasPrazos);

            this.cobrancaDomain.AddRefCobranca(ref Cobranca, validaEndereco);

            UtilizarCreditoAnuidade(ref Cobranca, anuidadeGerada);

            return Cobranca;
        }

        /// <summary>
        /// Picks the first row, in the list's own order, whose Prazo is today or later, and falls
        /// back to the last row when every deadline has passed. Example: rows in ascending order
        /// priced 500, 600 and 700, with today between the first and second deadlines. The row
        /// priced 600 is chosen, so ValorLiquido drops from 700 to 600 and ValorDesconto becomes
        /// 100.
        /// </summary>
        private void SetValorDescontoBoletoByPrazo(ref Data.Entities.Financeiro.Cobranca cobranca, AnuidadeGerada anuidadeGerada, List<AnuidadeCategoriaPrazo> categoriasPrazos)
        {
            UnitOfWork unit = new UnitOfWork();

            DateTime today = System.DateTime.Today;

            AnuidadeCategoriaPrazo categoriaPrazo = categoriasPrazos.FirstOrDefault(x => x.Prazo >= today) ?? categoriasPrazos.LastOrDefault();

            decimal valorGarnezo = categoriaPrazo.ValorGarnezo;

            // A chosen value of zero makes the charge free, with ValorLiquido set to 0, and
            // AddAnuidadeGerada then finalizes it automatically. A value equal to or above the
            // current liquid amount changes nothing.
            if (valorGarnezo > 0)
            {
                if (valorGarnezo < cobranca.ValorLiquido)
                {
                    cobranca.ValorLiquido = valorGarnezo;
                    cobranca.ValorDesconto = cobranca.ValorBruto - cobranca.ValorLiquido;
                }
            }
            else
            {
                cobranca.ValorLiquido = 0;
            }
        }

        /// <summary>
        /// Asks the user domain to consume TipoCredito.Militar credit up to the charged value, then
        /// reduces the charge by the amount used. Example: a charge of 600 with 200 used leaves 400
        /// and sets ValorCredito to 200. When the amount used reaches the charged value,
        /// ValorLiquido becomes 0.
        /// </summary>
        private void UtilizarCreditoAnuidade(ref Data.Entities.Financeiro.Cobranca cobranca, AnuidadeGerada anuidadeGerada)
        {
            UnitOfWork unit = new UnitOfWork();

            decimal valorCobrado = cobranca.ValorLiquido;

            decimal creditoUtilizado = unit.GetUsuarioDomain().UpdateCreditos(anuidadeGerada.Usuario.Login, valorCobrado, TipoCredito.Militar, cobranca.Id);

            if (creditoUtilizado > 0)
            {
                // valor cobrado maior que o crédito do associado
                if (valorCobrado > creditoUtilizado)
                {
                    cobranca.ValorLiquido -= creditoUtilizado;
                }
                else
                {
                    // valor cobrado igual ou menor que o crédito do associado
                    cobranca.ValorLiquido = 0;
                }

                cobranca.ValorCredito = creditoUtilizado;

                // When credit was used, the charge is updated and saved immediately, separately
                // from the caller's later save of the gerada.
                repCobranca.Update(cobranca);
                repCobranca.SaveChanges();

            }
        }

        /// <summary>
        /// Batch counterpart of PopulaCobranca. The single given row sets both the gross and the
        /// liquid value, no deadline discount or credit is applied, and the association type is
        /// fixed to Associado. Addresses flagged DeCobranca are tried first, because ordering by
        /// the flag descending puts true before false.
        /// </summary>
        private Data.Entities.Financeiro.Cobranca CreateCobrancaForAnuidadeGerada(AnuidadeGerada anuidadeGerada, AnuidadeCategoriaPrazo categoriaPrazo, int aplicacaoId, bool validaEndereco = true)
        {

            var Cobranca = new Data.Entities.Financeiro.Cobranca()
            {
                AplicacaoId = aplicacaoId,
                DescricaoCobranca = anuidadeGerada.Anuidade.Descricao,
                OrigemCobranca = "Anuidade",
                ValorBruto = categoriaPrazo.ValorGarnezo,
                ValorLiquido = categoriaPrazo.ValorGarnezo,
            };

            var usuarioCobranca = new UsuarioCobranca()
            {
                CategoriaAssociado = categoriaPrazo.CategoriaAssociado,
                TipoAssociacao = TipoAssociacao.Associado,
                // clonando o usuario do relacionamento
                Email = anuidadeGerada.Usuario.Emails.Any() ? anuidadeGerada.Usuario.Emails.First().Descricao : string.Empty,
                LoginUsuario = anuidadeGerada.Usuario.Login,
                Nome = anuidadeGerada.Usuario.Nome,
                TelefoneNumero = anuidadeGerada.Usuario.Telefones.Any() ? anuidadeGerada.Usuario.Telefones.First().Numero : string.Empty
            };

            if (!validaEndereco && !anuidadeGerada.Usuario.Enderecos.Any())
            {
                usuarioCobranca.EnderecoCobranca = new EnderecoCobranca
                {
                    Cidade = "São Paulo",
                    Estado = "SP",
                };
            }
            else
            {
                foreach (var endereco in anuidadeGerada.Usuario.Enderecos.OrderByDescending(x => x.DeCobranca))
                {
                    usuarioCobranca.EnderecoCobranca = new EnderecoCobranca()
                    {
                        Bairro = endereco.Bairro,
                        Cep = endereco.Cep,
                        Cidade = endereco.Cidade,
                        Complemento = endereco.Complemento,
                        Estado = endereco.Estado,
                        Logradouro = endereco.Logradouro,
                        Numero = endereco.Numero
                    };

                    if (!this.repUsuarioCobranca.IsInvalid(usuarioCobranca))
                    {
                        break;
                    }
                }
            }

            Cobranca.UsuarioCobranca = usuarioCobranca;

            this.cobrancaDomain.AddRefCobranca(ref Cobranca, validaEndereco);

            return Cobranca;
        }

        /// <summary>
        /// Records aplicacaoId in the annuity's AplicacoesEmProcesso JSON array and saves before
        /// generating, so ContinueProcessoDeAnuidadesEmLote can find it. Example: [3] becomes [3,5]
        /// for application 5, and a blank field becomes [5].
        /// </summary>
        public URetornoProcessoDePagamento IniciaProcessoDeAnuidadesEmLote(UnitOfWork unit, int anuidadeId, int aplicacaoId)
        {
            var anuidade = repAnuidade.GetAnuidadeById(anuidadeId);
            anuidade.AplicacoesEmProcesso = !string.IsNullOrWhiteSpace(anuidade.AplicacoesEmProcesso) ? new JArray(JArray.Parse(anuidade.AplicacoesEmProcesso).Concat(new JArray(aplicacaoId))).ToString() : JsonConvert.SerializeObject(new[] { aplicacaoId });
            repAnuidade.SaveChanges();
            return GeraAnuidadesEmLote(unit, anuidade, aplicacaoId);
        }

        /// <summary>
        /// Regenerates the batch for every application id still listed. Users who already received
        /// a gerada are skipped, because the user query excludes them. The ids are read once up
        /// front, so each run removing its own id from the field does not change this loop.
        /// </summary>
        public void ContinueProcessoDeAnuidadesEmLote(UnitOfWork unit, Anuidade anuidade)
        {
            var anuidadesJarray = JsonConvert.DeserializeObject<int[]>(anuidade.AplicacoesEmProcesso);
            anuidadesJarray.ToList().ForEach(app =>
            {
                GeraAnuidadesEmLote(unit, anuidade, app);
            });
        }

        /// <summary>
        /// Generates boleto geradas for every user returned by GetListUsuarioSemAnuidadeGeradaPara,
        /// stopping at the first user that leaves a message in UError, then removes aplicacaoId
        /// from AplicacoesEmProcesso. The result returned is the last user's result, with its
        /// message replaced by an overall one.
        /// </summary>
        private URetornoProcessoDePagamento GeraAnuidadesEmLote(UnitOfWork unit, Anuidade anuidade, int aplicacaoId)
        {
            var retorno = new URetornoProcessoDePagamento();

            // While automatic change detection is off, EF6 does not scan tracked entities on Add
            // or SaveChanges, so only explicitly marked changes are seen. It is switched back on
            // after the loop, including after a caught exception.
            _context.Configuration.AutoDetectChangesEnabled = false;

            var usuariosList = GetListUsuarioSemAnuidadeGeradaPara(anuidade.Id);

            // The annuity must have an active boleto beneficiary, or First throws before the try
            // block is reached.
            var boletoAnuidade = anuidade.BeneficiariosBoletoAnuidade.First(x => x.StatusAtivo);

            try
            {
                foreach (var usuario in usuariosList)
                {
                    retorno = GeraAnuidadeParaLote(unit, anuidade, usuario, aplicacaoId, boletoAnuidade);

                    if (UError.HasErrors())
                        break;
                }

                retorno.Mensagem = UError.HasErrors() ? "Erro ao gerar anuidade." : "Anuidades geradas com Sucesso";
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }

            _context.Configuration.AutoDetectChangesEnabled = true;

            // Removes this application id from the JSON list; for example, [3,5] becomes [3] for
            // application 5. When none remain, the field becomes an empty string, which takes the
            // annuity out of GetAnuidadesEmProcesso.
            var anuidadesJarray = JArray.Parse(anuidade.AplicacoesEmProcesso).Except(new JArray(aplicacaoId)).ToArray();
            anuidade.AplicacoesEmProcesso = anuidadesJarray.Any() ? JsonConvert.SerializeObject(anuidadesJarray) : "";
            repAnuidade.SaveChanges();

            return retorno;
        }

        /// <summary>
        /// Single, boleto-only generation: card beneficiary 0, no card cedente and security code
        /// "0", with an optional attendant name passed through.
        /// </summary>
        public URetornoProcessoDePagamento GeraAnuidadeUnicaNoBoleto(UnitOfWork unit, Data.Entities.Anuidade.Anuidade anuidade, Usuario usuario, int aplicacaoId, int beneficiarioBoletoId, bool validaEndereco = true, string atendente = null)
        {
            return this.AddAnuidadeGerada(unit, anuidade.Id, usuario.Id, aplicacaoId, false, beneficiarioBoletoId, 0, null, "0", validaEndereco, atendente);
        }

        /// <summary>
        /// Batch version of AddAnuidadeGerada for one user, without a TransactionScope. It requires
        /// an open association and prices from the user's category rows in the annuity's
        /// AnuidadeCategoriaPrazos. It then creates the charge and the boleto cedente, registers
        /// the boleto and logs the request. The early exits all happen before any save.
        /// </summary>
        private URetornoProcessoDePagamento GeraAnuidadeParaLote(UnitOfWork unit, Data.Entities.Anuidade.Anuidade anuidade, Usuario usuario, int aplicacaoId, BeneficiariosBoletoAnuidade beneficiarioBoleto)
        {
            var countOfErrors = UError.Messages.Count();

            var retorno = new URetornoProcessoDePagamento()
            {
                Mensagem = "Anuidade gerada com Sucesso",
                HtmlBoleto = string.Empty
            };

            var AnuidadeGerada = new AnuidadeGerada();

            try
            {
                // Only users with an association without DataFim qualify; everyone else is
                // answered as an invalid user.
                if (usuario == null || !usuario.RelUsuarioAssociado.Any(x => x.DataFim == null))
                {
                    retorno.Mensagem = "Usuário inválido.";
                    return retorno;
                }
                if (anuidade == null)
                {
                    retorno.Mensagem = "Anuidade inválida.";
                    return retorno;
                }
                if (usuario.Anuidades.Any(x => x.Anuidade.AnoAnuidade == anuidade.AnoAnuidade))
                {
                    retorno.Mensagem = "Usuário ja teve uma anuidade gerada para esta anuidade.";
                    return retorno;
                }

                AnuidadeGerada.Anuidade = anuidade;
                AnuidadeGerada.AnuidadeId = anuidade.Id;
                AnuidadeGerada.Usuario = usuario;
                AnuidadeGerada.Inativa = false;

                var currCategoriaAssociado = usuario.RelUsuarioAssociado.First(x => x.DataFim == null).AssociadoId;
                // Rows are sorted by Prazo, so Last() is the latest deadline. Its ValorGarnezo is
                // the batch price, with no early-deadline discount.
                var listCategoriaPrazo = anuidade.AnuidadeCategoriaPrazos.Where(x => x.CategoriaAssociado == currCategoriaAssociado).OrderBy(x => x.Prazo).ToList();

                if (!listCategoriaPrazo.Any())
                {
                    retorno.Mensagem = "Não há registro de categoria/prazo na anuidade para a categoria deste usuário.";
                    return retorno;
                }

                AnuidadeGerada.DataCadastro = DateTime.Now;
                AnuidadeGerada.UsuarioId = usuario.Id;
                AnuidadeGerada.GeradaEmLote = true;

                if (beneficiarioBoleto != null)
                {
                    AnuidadeGerada.BeneficiariosBoletoAnuidade = beneficiarioBoleto;
                    AnuidadeGerada.BeneficiariosBoletoAnuidadeId = beneficiarioBoleto.Id;
                }
                else
                {
                    retorno.Mensagem = "Erro ao gravar a Cobrança. Usuario " + usuario.Login;
                    return retorno;
                }

                // validaEndereco false lets users without an address still get a charge, with the
                // placeholder billing address.
                var Cobranca = CreateCobrancaForAnuidadeGerada(AnuidadeGerada, listCategoriaPrazo.Last(), aplicacaoId, false);
                AnuidadeGerada.Cobranca = Cobranca;
                AnuidadeGerada.CobrancaId = Cobranca.Id;
                AnuidadeGerada.TokenCobranca = AnuidadeGerada.Cobranca.TokenCobranca;

                if (UError.Messages.Count() > countOfErrors)
                {
                    retorno.Mensagem = "Erro ao gravar a Cobrança. Usuario " + usuario.Login;
                    return retorno;
                }

                this.repAnuidadeGerada.Add(AnuidadeGerada);
                this.repAnuidadeGerada.SaveChanges();
                // The status row needs the gerada's generated Id, so it follows the save. Its
                // returned string is not added to UError, unlike in AddAnuidadeGerada.
                this.repBeneficiarioBoletoAnuidadeGeradaStatus.BeneficiarioBoletoAnuidadeGeradaStatusSave(AnuidadeGerada.Id, AnuidadeGerada.BeneficiariosBoletoAnuidadeId.Value);

                CedenteBoleto cb = new CedenteBoleto();

                cb = this.repCedenteBoleto.CreateCedenteBoletoForAnuidadeOrdened(anuidade, listCategoriaPrazo, Cobranca.ValorLiquido);

                AnuidadeGerada.CedenteBoleto = cb;
                AnuidadeGerada.CedenteBoletoId = cb.Id;

                // AddPagamentoBoleto receives the Cobranca object itself here, whereas
                // AddAnuidadeGerada passes its id.
                this.cobrancaDomain.AddPagamentoBoleto(
                    Cobranca,
                    AnuidadeGerada.BeneficiariosBoletoAnuidade.BeneficiarioBoleto,
                    cb,
                    true);

                if (!UError.HasErrors())
                {
                    repLogTransacao.LogPagamentoAdd(Cobranca.Id, 0, "Log de solicitação de Pagamento adicionado com sucesso", OpcaoPagamento.Boleto, "", true);
                }


                // Caso o valor da cobrança seja Zero é finalizado de forma automática
                if (AnuidadeGerada.Cobranca.ValorLiquido == 0)
                    Business.Financeiro.GerenciadorFinanceiro.FinalizarCobranca(unit, Cobranca, "");

            }
            catch (Exception ex)
            {
                retorno.Mensagem = ex.Message;
            }

            return retorno;
        }

        /// <summary>
        /// Card-only generation with boleto beneficiary 0. Card payment runs only when
        /// cedenteCartao is not null.
        /// </summary>
        public URetornoProcessoDePagamento GeraAnuidadeUnicaNoCartao(UnitOfWork unit, Data.Entities.Anuidade.Anuidade anuidade, Usuario usuario, int aplicacaoId, int beneficiarioCartaoId, CedenteCartao cedenteCartao, string codSeguranca, bool validaEndereco = true)
        {
            return this.AddAnuidadeGerada(unit, anuidade.Id, usuario.Id, aplicacaoId, false, 0, beneficiarioCartaoId, cedenteCartao, codSeguranca, validaEndereco);
        }

        /// <summary>
        /// Boleto-only generation by ids, with no attendant name and no documentation check.
        /// </summary>
        public URetornoProcessoDePagamento GeraAnuidadeUnicaNoBoleto(UnitOfWork unit, int anuidadeId, int usuarioId, int aplicacaoId, int beneficiarioBoletoId, bool validaEndereco = true)
        {
            return this.AddAnuidadeGerada(unit, anuidadeId, usuarioId, aplicacaoId, false, beneficiarioBoletoId, 0, null, "0", validaEndereco);
        }

        /// <summary>
        /// Card-only generation by ids. AddAnuidadeGerada loads the user and annuity before
        /// delegating.
        /// </summary>
        public URetornoProcessoDePagamento GeraAnuidadeUnicaNoCartao(UnitOfWork unit, int anuidadeId, int usuarioId, int aplicacaoId, int beneficiarioCartaoId, CedenteCartao cedenteCartao, string codSeguranca, bool validaEndereco = true)
        {
            return this.AddAnuidadeGerada(unit, anuidadeId, usuarioId, aplicacaoId, false, 0, beneficiarioCartaoId, cedenteCartao, codSeguranca, validaEndereco);
        }

        /// <summary>
        /// General entry used by both imports. It passes both beneficiary ids, the optional card
        /// cedente and the documentation switch straight to AddAnuidadeGerada with geradaEmLote
        /// false.
        /// </summary>
        public URetornoProcessoDePagamento GeraAnuidadeUnica(UnitOfWork unit, int anuidadeId, int usuarioId, int aplicacaoId, int beneficiarioBoletoId, int beneficiarioCartaoId, CedenteCartao cedenteCartao, string codSeguranca, bool validaEndereco = true, string atendente = null, bool validateRequerDocumento = false)
        {
            return this.AddAnuidadeGerada(unit, anuidadeId, usuarioId, aplicacaoId, false, beneficiarioBoletoId, beneficiarioCartaoId, cedenteCartao, codSeguranca, validaEndereco, atendente, validateRequerDocumento);
        }

        /// <summary>
        /// Exports a spreadsheet of batch boletos for anuidadeId. It covers only users who paid a
        /// charge of one of the annuities whose ids are anuidadeId minus 1 and minus 2. It returns
        /// the exported path, or an exception message if building a row fails.
        /// </summary>
        public string ExportarLoteAnuidadesParaExcel(string path, int anuidadeId)
        {
            int lastAnuidadeId = anuidadeId - 1;
            int lastLastAnuidadeId = anuidadeId - 2;

            var useUsuAnterior = repAnuidadeGerada.Where(x =>
                (x.AnuidadeId == lastAnuidadeId || x.AnuidadeId == lastLastAnuidadeId) && x.Cobranca.StatusCobranca == StatusCobranca.Paga
            ).Select(x => x.UsuarioId).Distinct();

            // GroupJoin pairs each previous payer with this annuity's unpaid batch geradas for
            // active users with a valid address, and keeps the first match. Payers without such a
            // gerada yield null and are filtered out, so each user appears at most once.
            var queryLote = useUsuAnterior
                .GroupJoin(repAnuidadeGerada.Where(x =>
                    x.AnuidadeId == anuidadeId && 
                    x.GeradaEmLote == true && 
                    x.Cobranca.StatusCobranca != StatusCobranca.Paga &&
                    x.Usuario.IsInativo == false &&
                    x.Usuario.EnderecoInvalido == false
                    ), x => x, y => y.UsuarioId, (x, y) => y.FirstOrDefault())
                .Where(x => x != null);

            var queryAnuidadeGerada = queryLote.Select(x => new
            {
                Nome = x.Usuario.Nome,
                Cpf = x.Usuario.Login,
                Cargo = x.Usuario.Cargos.Where(y => y.UsuarioId == x.UsuarioId).FirstOrDefault().Cargo.Descricao,
                CobrancaId = x.CobrancaId,
                ValorBruto = x.Cobranca.ValorBruto,
                ValorDesconto = x.Cobranca.ValorDesconto,
                Total = x.Cobranca.ValorLiquido,
                CedenteBoleto = x.CedenteBoleto,
                Endereco = x.Usuario.Enderecos.FirstOrDefault(y => y.DeCobranca),

            }).ToList();
            
            List<LoteAnuidade> loteAnuidadeLists = new List<LoteAnuidade>();
            Data.Entities.Anuidade.Anuidade anuidade = repAnuidade.GetAnuidadeById(anuidadeId);

            foreach (var x in queryAnuidadeGerada)
            {
                try
                {
                    // A row needs a name, a billing address (DeCobranca) and a boleto cedente.
                    // Other rows are skipped without a message.
                    if (x != null && !string.IsNullOrWhiteSpace(x.Nome) && x.Endereco != null && x.CedenteBoleto != null)
                    {
                        // A CEP with exactly 8 characters is formatted as five digits, a dash and
                        // three digits; for example, 12345678 becomes 12345-678. An empty CEP
                        // becomes 0, and other lengths pass through unchanged. Nnum carries the
                        // charge id.
                        if (x.CobrancaId > 0)
                            loteAnuidadeLists.Add(new LoteAnuidade
                            {
                                Nome = x.Nome,
                                Cpf = x.Cpf,
                                Endereco = x.Endereco.Logradouro ?? "",
                                Numero = x.Endereco.Numero ?? "",
                                Comp = x.Endereco.Complemento ?? "",
                                Cep = string.IsNullOrWhiteSpace(x.Endereco.Cep) ? "0" : (x.Endereco.Cep.Length == 8 ? String.Format("{0}-{1}", x.Endereco.Cep.Substring(0, 5), x.Endereco.Cep.Substring(5, 3)) : x.Endereco.Cep),
                                Bairro = x.Endereco.Bairro ?? "",
                                Cidade = x.Endereco.Cidade ?? "",
                                Estado = x.Endereco.Estado ?? "",
                                DataVencimento = x.CedenteBoleto.DataVencimento,
                                Nnum = x.CobrancaId ?? 0,
                                Instrucoes = x.CedenteBoleto.Instrucao1 ?? "",
                                Instrucoes1 = x.CedenteBoleto.Instrucao2 ?? "",
                                Instrucoes2 = x.CedenteBoleto.Instrucao3 ?? "",
                                Instrucoes3 = x.CedenteBoleto.Instrucao4 ?? "",
                                Valor = x.ValorBruto,
                                ValorDesconto = x.ValorDesconto,
                                Total = x.Total                                
                            });
                    }
                } catch(Exception e)
                {
                    return e.Message;
                }
               
            }

            // Export the data
            var ue = new UExcel();

            // The file name is the day's year, month and day joined without zero padding, followed
            // by the annuity year. UExcel writes the file under path.
            var filename = string.Format("{0}{1}{2}-Anuidade{3}.xls", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, anuidade.AnoAnuidade);

            ue.ExportExcel(path, filename, loteAnuidadeLists.ToArray());

            return string.Format("{0}/{1}", path, filename);

        }

        /// <summary>
        /// Users with an open association in category 1 or 7 and no gerada for this annuity. This
        /// list drives batch generation.
        /// </summary>
        public List<Usuario> GetListUsuarioSemAnuidadeGeradaPara(int anuidadeId)
        {
            var usuarios = repUsuario.Where(x => x.RelUsuarioAssociado.Any(y => (y.DataFim == null && (y.AssociadoId == 1 || y.AssociadoId == 7))) && x.Anuidades.All(y => y.AnuidadeId != anuidadeId));
            return usuarios.ToList();
        }

        /// <summary>
        /// Resumes every repasse record whose DataLog is still filled, rebuilding its files from
        /// the stored gerada ids and paths. DataLog holds JSON written by
        /// PopulaListaRepasseFebrasgoXml or RecoverAnuidadeFromRepasse. ProcessAnuidadeForRepasse
        /// clears it once an XML is produced, so finished records are not taken up again.
        /// </summary>
        public void ContinueProcessoRepasseFebrasgo()
        {
            try
            {
                var aguardando = repRepasseFebrasgoXml.Where(x => x.DataLog != "" && x.DataLog != null).ToList();

                if (aguardando != null)
                {
                    aguardando.ForEach(x =>
                    {
                        // DataLog holds listaAnuidadeGeradaId (an array of ints), localPath,
                        // hostPath and folder. The ids are converted one by one from JValue.
                        var obj = JObject.Parse(x.DataLog);
                        var anuidadeGeradaIds = (JArray)obj["listaAnuidadeGeradaId"];
                        var lenAnuGera = anuidadeGeradaIds.Count;
                        var listInt = new List<int>();
                        for (var i = 0; i < lenAnuGera; i++)
                        {
                            var jVal = (JValue)anuidadeGeradaIds[i];
                            listInt.Add(Convert.ToInt32(jVal.Value));
                        }

                        var codigos = listInt.ToArray();

                        // The related user data is loaded eagerly, because
                        // ProcessAnuidadeForRepasse reads phones, addresses, emails and relations
                        // for every gerada.
                        var anuGerada = repAnuidadeGerada.Include("Usuario.Telefones", "Usuario.Enderecos", "Usuario.Emails", "Usuario.RelUsuarioAssociado", "Usuario.RelUsuarioNaoAssociado").Where(y => codigos.Contains(y.Id)).ToList();

                        ProcessAnuidadeForRepasse(anuGerada, x, obj["localPath"].ToString(), obj["hostPath"].ToString(), obj["folder"].ToString());
                    });

                }
            }
            catch (Exception e)
            {
                // An exception here stops the remaining records, and user id 1 is notified with
                // the message.
                repNotificacao.Add(repUsuario.GetUsuarioById(1), "No processamento do repasse, ocorreu o seguinte erro:<br/>" + e.Message);
                this.repNotificacao.SaveChanges();
            }
        }

        /// <summary>
        /// Saves a new repasse record whose DataLog stores this request, so
        /// ContinueProcessoRepasseFebrasgo can redo it while DataLog remains filled. It then
        /// processes the listed geradas of users whose CrmUf is SP.
        /// </summary>
        public void PopulaListaRepasseFebrasgoXml(List<int> listaAnuidadeGeradaId, string localPath, string hostPath, string folder)
        {
            try
            {
                var RepasseFebrasgoXml = new RepasseFebrasgoXml();

                RepasseFebrasgoXml.DataCadastro = DateTime.Now;

                RepasseFebrasgoXml.DataLog = JsonConvert.SerializeObject(new { listaAnuidadeGeradaId = listaAnuidadeGeradaId.ToArray(), localPath, hostPath, folder });

                repRepasseFebrasgoXml.Add(RepasseFebrasgoXml);

                repRepasseFebrasgoXml.SaveChanges();

                var anuGerada = repAnuidadeGerada.Include("Usuario.Telefones", "Usuario.Enderecos", "Usuario.Emails", "Usuario.RelUsuarioAssociado", "Usuario.RelUsuarioNaoAssociado").Where(y => listaAnuidadeGeradaId.Contains(y.Id) && y.Usuario.CrmUf == "SP").ToList();

                ProcessAnuidadeForRepasse(anuGerada, RepasseFebrasgoXml, localPath, hostPath, folder);
            }
            catch (Exception e)
            {
                repNotificacao.Add(repUsuario.GetUsuarioById(1), "No processamento do repasse, ocorreu o seguinte erro:<br/>" + e.Message);
                this.repNotificacao.SaveChanges();
            }
        }

        /// <summary>
        /// Rebuilds the files of an existing repasse from the active geradas already linked to it
        /// by RepasseFebrasgoXmlId. It always returns "success", because ProcessAnuidadeForRepasse
        /// reports its failures through notifications.
        /// </summary>
        public string RegenerateRepasse(int repasseXmlId, string localPath, string hostPath, string folder)
        {
            var anuGerada = repAnuidadeGerada.Where(x => x.RepasseFebrasgoXmlId == repasseXmlId && x.Inativa == false);
            var repasseXmlAgregada = repRepasseFebrasgoXml.First(x => x.Id == repasseXmlId);

            ProcessAnuidadeForRepasse(anuGerada.ToList(), repasseXmlAgregada, localPath, hostPath, folder);

            return "success";
        }

        /// <summary>
        /// Builds one repasse entry per gerada, with registration, payment, person and address, and
        /// marks each gerada as sent. It collects documentation files for categories that require
        /// them, writes the XML, the zip and the missing-documentation list, and links the included
        /// geradas to the repasse record. Users missing required documents stay in the XML, but
        /// their RepasseFebrasgo flag is reset. Any exception discards the gerada changes and
        /// notifies user id 1.
        /// </summary>
        private void ProcessAnuidadeForRepasse(List<AnuidadeGerada> listaAnuidadeGerada, RepasseFebrasgoXml repasseXml, string localPath, string hostPath, string folder)
        {
            var listaRepasse = new Business.Utils.RepasseFebrasgo.root();

            var pathsDocs = new List<string>();
            var usersSemDoc = new Dictionary<string, string>();
            var listAnuidadeGeradaSemDoc = new List<AnuidadeGerada>();

            try
            {
                // repAnuidadeGerada.Update applies this action to each gerada in the list. The
                // flag changes at its end mark the gerada as sent.
                repAnuidadeGerada.Update(listaAnuidadeGerada, anuidadeGerada =>
                {
                    var anuidade = new repasse();

                    anuidade = new repasse();

                    anuidade.AnuidadeGeradaId = anuidadeGerada.Id;

                    anuidade.inscricao = new inscricao();
                    anuidade.inscricao.sigla = anuidadeGerada.Anuidade.Descricao; // ela mesmo

                    anuidade.pagamento = new pagamento();
                    // CobrancaId must have a value. The active payment and its receivable supply
                    // the payment date, formatted yyyy-MM-dd, and the paid value.
                    var pagamento = repPagamento.GetPagamentoAtivoByCobrancaId(anuidadeGerada.CobrancaId.Value);
                    var recebivel = repRecebivel.GetRecebivelByPagamentoId(pagamento.Id);
                    anuidade.pagamento.data = recebivel.DataPagamento.Date.ToString("yyyy-MM-dd"); // recebivel data pagamento
                    anuidade.pagamento.valor_pago = recebivel.ValorPago; // recebivel valor pago

                    // The user's UsuarioAnos entry for the annuity year decides the category. An
                    // association relation gives type 1 with its AssociadoId; otherwise the
                    // non-association relation gives type 2 with its NaoAssociadoId.
                    var usuarioAno = anuidadeGerada.Usuario.UsuarioAnos.FirstOrDefault(x => x.Ano == anuidadeGerada.Anuidade.AnoAnuidade);

                    var categoriaId = usuarioAno.RelUsuarioAssociado != null ? usuarioAno.RelUsuarioAssociado.AssociadoId : usuarioAno.RelUsuarioNaoAssociado.NaoAssociadoId;

                    var tipo = usuarioAno.RelUsuarioAssociado != null ? 1 : 2;

                    var user = anuidadeGerada.Usuario;
                    // The residential address comes first, and the billing address otherwise. The
                    // chosen address's Tipo must be non-empty, because its first letter is sent
                    // twice below.
                    var endereco = user.Enderecos.FirstOrDefault(x => x.Tipo == "Residencial");
                    if (endereco == null)
                    {
                        endereco = user.Enderecos.FirstOrDefault(x => x.DeCobranca);
                    }

                    var residente = endereco;
                    var ctp = 0;
                    if (tipo == 1)
                    {
                        var anuCatPrazos =
                            repAnuidadeCategoriaPrazo.GetListAnuidadeCategoriaPrazo(categoriaId,
                                anuidadeGerada.AnuidadeId);

                        // The repasse value is ValorFebrasgo from the first row whose deadline is
                        // still open, or else from the latest deadline, and 0 when the category
                        // has no rows. For example, rows priced 300 and 350 with the first
                        // deadline already passed give 350. Type-2 users keep the default value.
                        anuidade.pagamento.valor = anuCatPrazos.Any() ? (anuCatPrazos.FirstOrDefault(x => x.Prazo >= DateTime.Now) ?? anuCatPrazos.OrderByDescending(x => x.Prazo).First()).ValorFebrasgo : 0;

                        // ctp is derived only for type-1 users. Category 1 gives 5 without a Tego
                        // value and 3 with one, and categories 2 to 5 map to fixed codes. Any
                        // other category leaves 0, which is sent as an empty string.
                        switch (categoriaId)
                        {
                            case 1:

                                if (String.IsNullOrWhiteSpace(anuidadeGerada.Usuario.Tego))
                                {
                                    ctp = 5;
                                }
                                else
                                {
                                    ctp = 3;
                                }

                                break;
                            case 2://"03-Associado Titulado (T-GO)":
                                ctp = 77;
                                break;
                            case 3://"04-Associado Especialista com TEGO":
                                ctp = 78;
                                break;
                            case 4://"05-Associado Especialista":
                                ctp = 79;
                                break;
                            case 5://"06-Associado Emérito":
                                ctp = 73;
                                break;
                        }
                    }

                    anuidade.pessoa = new pessoa();
                    anuidade.pessoa.cpf = anuidadeGerada.Usuario.Login;
                    anuidade.pessoa.data_nascimento = anuidadeGerada.Usuario.DataNascimento.Date.ToString("yyyy-MM-dd");
                    anuidade.pessoa.nome = anuidadeGerada.Usuario.Nome;
                    anuidade.pessoa.numcrm = anuidadeGerada.Usuario.Crm ?? string.Empty;
                    anuidade.pessoa.sexo = anuidadeGerada.Usuario.Sexo ?? string.Empty;
                    anuidade.pessoa.ufcrm = anuidadeGerada.Usuario.CrmUf ?? string.Empty;
                    anuidade.pessoa.ctp = ctp > 0 ? ctp.ToString() : "";

                    anuidade.pessoa.endereco = new endereco();
                    anuidade.pessoa.endereco.END_TIPO = residente.Tipo.Substring(0, 1);
                    anuidade.pessoa.endereco.END_STATUS = "2";
                    anuidade.pessoa.endereco.ORA_CODIGO = "1";
                    anuidade.pessoa.endereco.END_DT_ATUALIZACAO = anuidadeGerada.Usuario.DataAlteracao.Date.ToString("yyyy-MM-dd");
                    anuidade.pessoa.endereco.TLO_CODIGO = "";
                    anuidade.pessoa.endereco.END_LOGRADOURO = residente.Logradouro ?? string.Empty;
                    anuidade.pessoa.endereco.END_COMPLEMENTO = residente.Complemento ?? string.Empty;
                    anuidade.pessoa.endereco.END_NUMERO = residente.Numero ?? string.Empty;
                    anuidade.pessoa.endereco.END_BAIRRO = residente.Bairro ?? string.Empty;
                    anuidade.pessoa.endereco.END_PAIS = "12";
                    anuidade.pessoa.endereco.MNC_COD_IBGE = "";
                    anuidade.pessoa.endereco.END_UF = residente.Estado ?? string.Empty;
                    anuidade.pessoa.endereco.END_CIDADE = residente.Cidade ?? string.Empty;
                    anuidade.pessoa.endereco.END_CIDADE_INTERNACIONAL = string.Empty;
                    anuidade.pessoa.endereco.END_CEP = residente.Cep ?? string.Empty;
                    // Phones are picked by Tipo: 0 fills the first phone, 1 the first mobile and 2
                    // the second mobile. A missing type sends empty strings.
                    anuidade.pessoa.endereco.END_DDI1 = anuidadeGerada.Usuario.Telefones.Any(x => x.Tipo == 0) ? anuidadeGerada.Usuario.Telefones.FirstOrDefault(x => x.Tipo == 0).TelefoneDDD : string.Empty;
                    anuidade.pessoa.endereco.END_FONE1 = anuidadeGerada.Usuario.Telefones.Any(x => x.Tipo == 0) ? anuidadeGerada.Usuario.Telefones.FirstOrDefault(x => x.Tipo == 0).Numero : string.Empty;
                    anuidade.pessoa.endereco.END_RAMAL1 = string.Empty;
                    anuidade.pessoa.endereco.END_DDI2 = string.Empty;
                    anuidade.pessoa.endereco.END_FONE2 = string.Empty;
                    anuidade.pessoa.endereco.END_RAMAL2 = string.Empty;
                    anuidade.pessoa.endereco.END_DDI_CELULAR = anuidadeGerada.Usuario.Telefones.Any(x => x.Tipo == 1) ? anuidadeGerada.Usuario.Telefones.FirstOrDefault(x => x.Tipo == 1).TelefoneDDD : string.Empty;
                    anuidade.pessoa.endereco.END_CELULAR = anuidadeGerada.Usuario.Telefones.Any(x => x.Tipo == 1) ? anuidadeGerada.Usuario.Telefones.FirstOrDefault(x => x.Tipo == 1).Numero : string.Empty;
                    anuidade.pessoa.endereco.END_DDI_CELULAR1 = anuidadeGerada.Usuario.Telefones.Any(x => x.Tipo == 2) ? anuidadeGerada.Usuario.Telefones.FirstOrDefault(x => x.Tipo == 2).TelefoneDDD : string.Empty;
                    anuidade.pessoa.endereco.END_CELULAR1 = anuidadeGerada.Usuario.Telefones.Any(x => x.Tipo == 2) ? anuidadeGerada.Usuario.Telefones.FirstOrDefault(x => x.Tipo == 2).Numero : string.Empty;
                    // An email is sent only when one of the user's emails belongs to this user,
                    // and then the first email is used.
                    anuidade.pessoa.endereco.END_EMAIL = anuidadeGerada.Usuario.Emails.Any(x => x.Usuario.Id == anuidadeGerada.UsuarioId) ? anuidadeGerada.Usuario.Emails.First().Descricao : string.Empty;
                    anuidade.pessoa.endereco.END_DDI_FAX = string.Empty;
                    anuidade.pessoa.endereco.CORRESP = residente.Tipo.Substring(0, 1);
                    anuidade.pessoa.endereco.ATUALIZOU = "S";
                    anuidade.pessoa.endereco.END_DT_ATUALIZACAO1 = anuidadeGerada.Usuario.DataAlteracao.Date.ToString("yyyy-MM-dd");
                    anuidade.pessoa.endereco.END_RAMAL_FAX = string.Empty;
                    anuidade.pessoa.endereco.END_FAX = string.Empty;

                    listaRepasse.Add(anuidade);

                    // Documentation is checked only for associates whose category requires it and
                    // whose validation is approved. If none of the three paths is filled, the user
                    // is listed as missing documents; otherwise every filled path goes into the
                    // zip.
                    if (usuarioAno.RelUsuarioAssociado != null && usuarioAno.RelUsuarioAssociado.Associado.RequerDocumento && usuarioAno.RelUsuarioAssociado.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Aprovado)
                    {
                        if (String.IsNullOrEmpty(usuarioAno.RelUsuarioAssociado.PathDocumentoComprobatorio) && String.IsNullOrEmpty(usuarioAno.RelUsuarioAssociado.PathDocumentoComprobatorio2) && String.IsNullOrEmpty(usuarioAno.RelUsuarioAssociado.PathDocumentoComprobatorio3))
                        {
                            // Dictionary.Add throws on a repeated login, so two geradas of the
                            // same user that both lack documents send the whole run to the catch.
                            usersSemDoc.Add(usuarioAno.Usuario.Login, usuarioAno.Usuario.Nome);
                            listAnuidadeGeradaSemDoc.Add(anuidadeGerada);
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(usuarioAno.RelUsuarioAssociado.PathDocumentoComprobatorio))
                            {
                                pathsDocs.Add(usuarioAno.RelUsuarioAssociado.PathDocumentoComprobatorio);
                            }
                            if (!String.IsNullOrEmpty(usuarioAno.RelUsuarioAssociado.PathDocumentoComprobatorio2))
                            {
                                pathsDocs.Add(usuarioAno.RelUsuarioAssociado.PathDocumentoComprobatorio2);
                            }
                            if (!String.IsNullOrEmpty(usuarioAno.RelUsuarioAssociado.PathDocumentoComprobatorio3))
                            {
                                pathsDocs.Add(usuarioAno.RelUsuarioAssociado.PathDocumentoComprobatorio3);
                            }
                        }
                    }

                    anuidadeGerada.RepasseFebrasgo = true;
                    anuidadeGerada.ProcessandoRepasseFebrasgo = false;
                });

                // The files are written after the loop. The zip is written only when paths exist;
                // otherwise its name is empty. The XML and the missing-documentation text file are
                // always written, even when empty.
                var nomeZip = GeraArquivoZipDocumentos(pathsDocs, localPath, hostPath, folder);
                var nomeXml = GeraArquivoRepasseXml(localPath, hostPath, folder, listaRepasse);
                var usersSemDocumentacao = GeraArquivoUsuariosSemDocumentacao(usersSemDoc, localPath, hostPath, folder);
                // Users with missing documents are marked as not sent again, although their
                // entries remain in the XML.
                repAnuidadeGerada.Update(listAnuidadeGeradaSemDoc, anuidadeGera =>
                {
                    anuidadeGera.RepasseFebrasgo = false;
                    anuidadeGera.ProcessandoRepasseFebrasgo = false;
                });

                // When an XML name exists, the record stores both file names and the total of
                // pagamento.valor; for example, 300 + 350 gives 650. DataLog is emptied, which
                // stops ContinueProcessoRepasseFebrasgo from taking the record again. The included
                // geradas are then linked to the record.
                if (!String.IsNullOrWhiteSpace(nomeXml))
                {
                    repasseXml.XmlGerado = nomeXml;
                    repasseXml.ZipResidentes = nomeZip;
                    repasseXml.ValorRepasse = listaRepasse.Sum(item => item.pagamento.valor);
                    repasseXml.DataLog = "";

                    repRepasseFebrasgoXml.Update(repasseXml);

                    var ids = listaRepasse.Select(x => x.AnuidadeGeradaId).ToArray();

                    var anuGeradaIds = repAnuidadeGerada.Where(x => ids.Contains(x.Id));

                    repAnuidadeGerada.IncluiRepasseFebrasgoXml(anuGeradaIds.ToList(), repasseXml.Id);
                }

                // Each admin user (IsAdmin with Categoria 1) is notified. When documents were
                // missing, the message links to the text file.
                repUsuario.Where(x => x.IsAdmin && x.Categoria == 1).ToList().ForEach(u =>
                {
                    if (listAnuidadeGeradaSemDoc.Any())
                    {
                        repNotificacao.Add(u, "<a href='" + usersSemDocumentacao + "' target='_blank'>" +
                                              "Um arquivo de repasse finalizou o processamento. Porém alguns associados não enviaram a documentação. " +
                                              "Clique aqui para obter a lista de associados sem documentação.</a>");
                    }
                    else
                    {
                        repNotificacao.Add(u, "Um arquivo de repasse finalizou o processamento.");
                    }
                });
                this.repNotificacao.SaveChanges();
            }
            catch (Exception e)
            {
                // DiscartChanges on each gerada drops the flag changes made in the loop before the
                // error notification is saved.
                listaAnuidadeGerada.ForEach(repAnuidadeGerada.DiscartChanges);
                repNotificacao.Add(repUsuario.GetUsuarioById(1), "No processamento do repasse, ocorreu o seguinte erro:<br/>" + e.Message);
                this.repNotificacao.SaveChanges();
            }
        }

        /// <summary>
        /// Rebuilds the DataLog of an existing repasse from its XML file, so
        /// ContinueProcessoRepasseFebrasgo processes it again. Each CPF in the XML is mapped to
        /// that user's gerada for the current calendar year. A user without one adds their login to
        /// UError, and the method returns false without saving. Any exception, including one from a
        /// null list after a failed read, also yields false.
        /// </summary>
        public bool RecoverAnuidadeFromRepasse(int repasseXmlId, string localPath, string hostPath, string folder)
        {
            try
            {
                var repasseXml = repRepasseFebrasgoXml.First(x => x.Id == repasseXmlId);

                var arquivoXml = ReadArquivoRepasseXml(repasseXml.XmlGerado, hostPath, localPath);

                var listaAnuidadeGeradaId = new List<int>();

                var year = DateTime.Now.Year;

                arquivoXml.ForEach(r =>
                {
                    var usuario = repUsuario.GetUsuarioByLoginWithIncludes(r.pessoa.cpf);
                    var anuidadeGerada = usuario.Anuidades.FirstOrDefault(x => x.Anuidade.AnoAnuidade == year);

                    if (anuidadeGerada != null)
                    {
                        listaAnuidadeGeradaId.Add(anuidadeGerada.Id);
                    }
                    else
                    {
                        UError.AddMessage(usuario.Login);
                    }
                });

                if (!UError.HasErrors())
                {
                    repasseXml.DataLog = JsonConvert.SerializeObject(new { listaAnuidadeGeradaId = listaAnuidadeGeradaId.ToArray(), localPath, hostPath, folder });
                    repRepasseFebrasgoXml.Update(repasseXml);

                    repRepasseFebrasgoXml.SaveChanges();

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Serializes the list to a timestamped XML file under localPath plus folder, and returns
        /// the same name under hostPath. Both paths are joined to folder without a separator, so
        /// they must end with one; for example, a localPath ending in a slash plus folder repasse
        /// gives .../repasse/ followed by the file name.
        /// </summary>
        public string GeraArquivoRepasseXml(string localPath, string hostPath, string folder, root lista)
        {
            var nomeArquivo = DateTime.Now.ToString("dd-MM-yyyy-hh-mm-ss") + "-RepasseFebrasgo.xml";

            var fullPath = string.Format("{0}{1}/{2}", localPath, folder, nomeArquivo);
            var hostPath1 = string.Format("{0}{1}/{2}", hostPath, folder, nomeArquivo);

            using (var saveFile = new FileStream(fullPath, FileMode.Create))
            {
                var serializer = new XmlSerializer(typeof(root));
                // An empty prefix and namespace stop XmlSerializer from adding the xsi and xsd
                // namespace declarations to the root element.
                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                serializer.Serialize(saveFile, lista, ns);

                saveFile.Flush();

                saveFile.Close();
            }

            return hostPath1;
        }


        /// <summary>
        /// Turns a stored host path back into a local file by replacing the hostPath text with
        /// localPath, then deserializes it. On any error the message goes to UError and null is
        /// returned.
        /// </summary>
        public root ReadArquivoRepasseXml(string file, string hostPath, string localPath)
        {
            try
            {
                var listaRepasse = new Business.Utils.RepasseFebrasgo.root();

                file = file.Replace(hostPath, localPath);

                using (var saveFile = new FileStream(file, FileMode.Open))
                {
                    var serializer = new XmlSerializer(typeof(root));
                    var ns = new XmlSerializerNamespaces();
                    ns.Add("", "");

                    listaRepasse = (root)serializer.Deserialize(saveFile);

                    saveFile.Flush();
                }

                return listaRepasse;
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Zips every collected document into a timestamped archive and returns its host path. With
        /// no documents, no file is written and an empty string is returned, which is stored as
        /// ZipResidentes. Document paths are relative and are joined to localPath with a slash.
        /// </summary>
        public string GeraArquivoZipDocumentos(List<string> docs, string localPath, string hostPath, string folder)
        {
            if (docs.Count == 0)
            {
                return "";
            }

            var nomeArquivo = DateTime.Now.ToString("dd-MM-yyyy-hh-mm-ss") + "-DocsResidentes.zip";

            var fullPath = string.Format("{0}{1}/{2}", localPath, folder, nomeArquivo);
            var hostPath1 = string.Format("{0}{1}/{2}", hostPath, folder, nomeArquivo);

            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                docs.ForEach(x =>
                {
                    zip.AddFile(string.Format("{0}/{1}", localPath, x), "\\");
                });

                zip.Save(fullPath);
            }

            return hostPath1;
        }

        /// <summary>
        /// Writes one "login - name" line per user missing documents, and returns the file's host
        /// path with an http scheme; the admin notification uses it as a link target. The writer
        /// appends, so a file that already exists with the same timestamped name gains more lines
        /// instead of being replaced.
        /// </summary>
        public string GeraArquivoUsuariosSemDocumentacao(Dictionary<string, string> users, string localPath, string hostPath, string folder)
        {
            var nomeArquivo = DateTime.Now.ToString("dd-MM-yyyy-hh-mm-ss") + "-UsuariosSemDoc.txt";

            var fullPath = string.Format("{0}{1}/{2}", localPath, folder, nomeArquivo);
            var hostPath1 = string.Format("http://{0}{1}/{2}", hostPath, folder, nomeArquivo);

            using (StreamWriter sw = new StreamWriter(fullPath, true))
            {
                foreach (KeyValuePair<string, string> u in users)
                {
                    sw.WriteLine(u.Key + " - " + u.Value);
                }

                sw.Close();
            }

            return hostPath1;
        }

        /// <summary>
        /// Renders the repasse XML linked to a gerada as an HTML table. The stored XmlGerado path
        /// loses its first slash-separated segment, and the rest is appended to localPath; for
        /// example, host/repasse/file.xml becomes localPath + repasse/file.xml. Errors, including a
        /// gerada with no linked repasse, come back as the exception message instead of markup.
        /// </summary>
        public string ConvertXmlToHtmlTableByAnuidadeGeradaId(string localPath, int anuidadeGeradaId)
        {
            try
            {

                var anuidadeGerada = repAnuidadeGerada.GetAnuidadeGeradaById(anuidadeGeradaId);

                if (anuidadeGerada == null)
                {
                    return "<p>Anuidade Gerada inválida!</p>";
                }

                List<string> array = anuidadeGerada.RepasseFebrasgoXml.XmlGerado.Split('/').ToList();

                array.RemoveAt(0);

                XmlSerializer deserializer = new XmlSerializer(typeof(root));

                var listaRepasse = new root();

                using (StreamReader file = new StreamReader(localPath + string.Join("/", array)))
                {
                    listaRepasse = (root)deserializer.Deserialize(file);
                }

                // Header cells and row cells are emitted in the same order, so a column added to
                // one must be added at the same position in the other.
                StringBuilder t = new StringBuilder("\r\n");

                t.Append("<table class='table table-striped table-bordered table-hover' id='sample_1'>\r\n");
                t.Append("<thead>\r\n");
                t.Append("<tr>\r\n");

                t.Append("<tr>\r\n");
                t.Append("<th>Nome</th>");
                t.Append("<th>Sexo</th>");
                t.Append("<th>Data de Nascimento</th>");
                t.Append("<th>CTP</th>");
                t.Append("<th>CPF</th>");
                t.Append("<th>UF CRM</th>");
                t.Append("<th>CRM</th>");
                t.Append("<th>End. Tipo</th>");
                t.Append("<th>End. Status</th>");
                t.Append("<th>Cód. ORA</th>");
                t.Append("<th>End. Data Atualização</th>");
                t.Append("<th>Cód. TLO</th>");
                t.Append("<th>Logradouro</th>");
                t.Append("<th>Complemento</th>");
                t.Append("<th>Número</th>");
                t.Append("<th>Bairro</th>");
                t.Append("<th>País</th>");
                t.Append("<th>Cód. IBGE</th>");
                t.Append("<th>UF</th>");
                t.Append("<th>Cidade Internacional</th>");
                t.Append("<th>CEP</th>");
                t.Append("<th>DDD 1</th>");
                t.Append("<th>Fone 1</th>");
                t.Append("<th>Ramal 1</th>");
                t.Append("<th>DDD 2</th>");
                t.Append("<th>Fone 2</th>");
                t.Append("<th>Ramal 2</th>");
                t.Append("<th>DDI Celular 1</th>");
                t.Append("<th>Celular 1</th>");
                t.Append("<th>DDI Celular 2</th>");
                t.Append("<th>Celular 2</th>");
                t.Append("<th>E-mail</th>");
                t.Append("<th>DDI Fax</th>");
                t.Append("<th>End. Fax</th>");
                t.Append("<th>End. Ramal Fax</th>");
                t.Append("<th>Corresp.</th>");
                t.Append("<th>Atualizou</th>");
                t.Append("<th>Data de Atualização</th>");
                t.Append("<th>Sigla</th>");
                t.Append("<th>Data de Pagamento</th>");
                t.Append("<th>Valor</th>");
                t.Append("<th>Valor Pago</th>");
                t.Append("</tr>\r\n");

                t.Append("</tr>\r\n");
                t.Append("</thead>\r\n");
                t.Append("<tbody>\r\n");

                foreach (repasse r in listaRepasse)
                {
                    t.Append("<tr>\r\n");
                    // Every value passes through HtmlText, so names or addresses that contain < or
                    // & are encoded rather than read as markup.
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.nome)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.sexo)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.data_nascimento)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.ctp)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.cpf)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.ufcrm)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.numcrm)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_TIPO)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_STATUS)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.ORA_CODIGO)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_DT_ATUALIZACAO)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.TLO_CODIGO)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_LOGRADOURO)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_COMPLEMENTO)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_NUMERO)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_BAIRRO)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_PAIS)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.MNC_COD_IBGE)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_UF)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_CIDADE_INTERNACIONAL)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_CEP)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_DDI1)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_FONE1)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_RAMAL1)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_DDI2)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_FONE2)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_RAMAL2)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_DDI_CELULAR)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_CELULAR)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_DDI_CELULAR1)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_CELULAR1)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_EMAIL)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_DDI_FAX)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_FAX)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_RAMAL_FAX)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.CORRESP)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.ATUALIZOU)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pessoa.endereco.END_DT_ATUALIZACAO1)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.inscricao.sigla)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pagamento.data)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pagamento.valor)));
                    t.Append(string.Format("<td>{0}</td>", HtmlText(r.pagamento.valor_pago)));
                    t.Append("</tr>\r\n");
                }

                t.Append("</tbody>\r\n");
                t.Append("</table>\r\n");

                return t.ToString();
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Converts any value, numbers included, to text and HTML-encodes it. Null becomes an empty
        /// string, because Convert.ToString returns empty for a null object.
        /// </summary>
        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Exports the current year's category rows with their ValorFebrasgo and category type,
        /// always under the same file name, and returns its host path.
        /// </summary>
        public string ExportAnuidadesCategoriasExcel(string localPath, string hostPath)
        {
            // Joins in the database with all associate categories on CategoriaAssociado. The inner
            // join drops any row whose category id matches no associate.
            var query = repAnuidadeCategoriaPrazo.Where(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year).Join(repAssociados.GetAll(), c => c.CategoriaAssociado, a => a.Id, (c, a) => new
            {
                CategoriaId = c.CategoriaAssociado,
                Categoria = a.Tipo,
                Valor = c.ValorFebrasgo
            });

            var ue = new UExcel();

            var filename = string.Format("ValorAnuidades.xls");

            ue.ExportExcel(localPath, filename, query.ToArray());

            return string.Format("{0}/{1}", hostPath, filename);

        }

        #endregion Metodos

        /// <summary>
        /// Delegates to the repository, which decides which annuity counts as the last one.
        /// </summary>
        public Anuidade GetLastAnuidade()
        {
            return this.repAnuidade.GetLastAnuidade();
        }

        #region ImplementationIDisposable

        /// <summary>
        /// Disposes the context shared by every repository and by CobrancaDomain. After this call
        /// the domain must not be used, and the context the caller passed in is disposed too.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is false only when called from the finalizer. In that case the context is left
        /// alone, as the standard dispose pattern requires for managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    this._context.Dispose();
                }
            }
            this.isDisposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~AnuidadeDomain()
        {
            this.Dispose(false);
        }

        #endregion ImplementationIDisposable
    }
}
