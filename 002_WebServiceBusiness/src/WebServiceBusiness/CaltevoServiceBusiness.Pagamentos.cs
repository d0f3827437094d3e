/*
 * Handles billing-side service calls. It upserts scientific works for the last configured congress
 * event, lists filtered charge ids, builds search dropdowns, processes payments and receipts,
 * grants a complimentary annuity, runs card transactions and issues second or new boleto copies.
 * Each public operation hands its work to Execute as a lambda that receives a unit of work, which
 * supplies repositories and domain objects. Most payment methods resolve their target in a fixed
 * order: first a generated annuity, then an event registration, and finally the bare boleto or
 * card of the charge. The chosen target is fed to GerenciadorFinanceiro's fluent
 * Para/ComBoleto/ComCartao chain and then Processar. Problems are recorded through
 * UError.AddMessage and checked with HasErrors before later steps, and the outcome returns through
 * UMessage.SendSuccess or SendErrors.
 */
using Business;
using Business.Financeiro;
using Business.Utils;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using Dapper;
using CaltevoModels.Models;
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Transactions;

namespace WebServiceBusiness
{
    public partial class CaltevoServiceBusiness
    {
        /// <summary>
        /// "Ação que atualiza os representativos de trabalhos."
        /// </summary>
        /// <param name="model">model required.</param>
        /// <returns>string with the result in json format.</returns>
        public string UpdateTrabalhosCientificos(List<TrabalhoModel> model) 
        {
            // Each incoming entry is matched by its sigla within a single event: a match is
            // overwritten in place, and a missing one is created for that event.
            return Execute<string>("UpdateTrabalhosCientificos", model, (unit) =>
            {
                try
                {
                    Business.RepTrabalho reptrabalho = unit.GetRepTrabalho();
                    Business.RepEvento repevento = unit.GetRepEvento();

                    // The setting holds comma-separated integer event ids. A blank or non-numeric
                    // entry makes Convert.ToInt32 throw, and the catch below turns that into an
                    // error response.
                    var eventoIds = Business.Utils.UAppSettings.GetSetting("EventosCongressos").Split(',').Select(x => Convert.ToInt32(x));
                    // Reversing and taking the first element selects the last id in the setting.
                    // For example, "10,12,15" gives eventoId 15, so every work is tied to the most
                    // recently listed event.
                    var eventoId = eventoIds.Reverse().FirstOrDefault();
                    model.ForEach((x) =>
                    {
                        // The "as" cast yields null when the repository returns something that is
                        // not a Trabalho, and such an entry then goes down the creation path.
                        Trabalho trabalho = reptrabalho.GetBySiglaAndEvento(x.Sigla, eventoId) as Trabalho;
                        if (trabalho != null)
                        {
                            // Sigla and EventoId are left as they are because they are the keys
                            // this entry was found by.
                            trabalho.Tema = x.Tema;
                            trabalho.CpfAutor = x.CpfAutor;
                            trabalho.AutorPrincipal = x.AutorPrincipal;
                            trabalho.Autores = x.Autores;
                            trabalho.ResponsavelId = x.ResponsavelId;
                            trabalho.CpfApresentador = x.CpfApresentador;
                            reptrabalho.Update(trabalho);
                        }
                        else
                        {
                            // New works take the sigla from the request and the event chosen
                            // above, so a later call with the same sigla updates this row instead
                            // of adding another.
                            trabalho = new Trabalho()
                            {
                                Autores = x.Autores,
                                CpfAutor = x.CpfAutor,
                                AutorPrincipal = x.AutorPrincipal,
                                Tema = x.Tema,
                                Sigla = x.Sigla,
                                EventoId = eventoId,
                                ResponsavelId = x.ResponsavelId,
                                CpfApresentador = x.CpfApresentador
                            };

                            reptrabalho.Add(trabalho);
                        }
                    });
                    // Saves the updates and additions from the whole loop in one call, after every
                    // entry has been visited.
                    reptrabalho.SaveChanges();

                    return Business.Utils.UMessage.SendSuccess("Trabalhos atualizados com sucesso.");
                }
                catch (Exception ex)
                {
                    // Any exception, including a bad setting or a failed save, is reduced to its
                    // message, and the caller gets the error response instead of an exception.
                    Business.Utils.UError.AddMessage(ex.Message);

                    return Business.Utils.UMessage.SendErrors();
                }
            });
        }

        public string GetIdsCobrancaByFilter(ListModelWithFilter<BuscaAvancadaCobrancaFiltroModel> model)
        {
            return Execute<string>("GetIdsCobrancaByFilter", model, (unit) => {
                var repository = unit.GetRepCobranca();
                // The filter result is narrowed to charges of the SistemaGarnezo application whose
                // origin is the exact text "Sistema Garnezo" and which are not Cancelada; only
                // their ids are kept.
                var list = repository.GetCobrancaByFilter(model.Filtro).Where(p => p.AplicacaoId == (int)AplicacaoEnum.SistemaGarnezo && p.OrigemCobranca == "Sistema Garnezo" && p.StatusCobranca != StatusCobranca.Cancelada).Select(x => x.Id);
                var helper = new UDataTable<int, int>(list, 25);
                // Both paging fields on the caller's model are set to zero before ProcessSource
                // runs, which overrides whatever paging the request carried.
                model.RowsDisplay = 0;
                model.RowStart = 0;
                return Business.Utils.UMessage.SendSuccess(helper.ProcessSource(model).ToArray());
            });
        }

        public BuscaAvancadaCobrancaModel GetBuscaAvancadaCobranca()
        {
            return Execute<BuscaAvancadaCobrancaModel>("GetBuscaAvancadaCobranca", null, (unit) =>
            {
                // Automatic change detection is switched off for these read-only queries and
                // switched back on before returning.
                unit.GetContext().Configuration.AutoDetectChangesEnabled = false;
                BuscaAvancadaCobrancaModel model = new BuscaAvancadaCobrancaModel();

                var repCobranca = unit.GetRepCobranca();
                var repAplicacao = unit.GetRepAplicacao();
                var repRegional = unit.GetRepRegional();

                // Distinct is required because ToDictionary throws on a duplicate key, and many
                // charges share a description. Each description maps to itself.
                model.DropDownListDescricaoCobranca = repCobranca.GetAll().Select(x => x.DescricaoCobranca).Distinct().ToDictionary(x => x, y => y);
                model.DropDownListAplicacao = repAplicacao.GetAll().ToDictionary(x => x.Id, y => y.Nome);
                // Key 0 is added as an extra "Anuidade" entry next to the real applications.
                // Dictionary.Add throws if an application already has id 0.
                model.DropDownListAplicacao.Add(0, "Anuidade");

                unit.GetContext().Configuration.AutoDetectChangesEnabled = true;

                return model;
            });
        }

        /// <summary>
        /// "Metodo que processa o pagamento."
        /// </summary>
        /// <param name="dados">model required.</param>
        /// <returns>RetornoProcessoDePagamentoModel.</returns>
        public RetornoProcessoDePagamentoModel ProcessPagamento(string token, DadosPagamentoModel dados)
        {
            // Token and payment data are bundled into one anonymous object, which is the parameter
            // value passed to Execute.
            var parameters = new { token, dados };

            return Execute<RetornoProcessoDePagamentoModel>("ProcessPagamento", parameters, (unit) =>
            {
                var domain = unit.GetCobrancaDomain();                
                // The charge is found by its token, and only its Id goes on to ProcessarPagamento
                // below.
                var cobranca = unit.GetRepCobranca().GetCobrancaByTokenCobranca(token);

                Boleto boleto = null;
                Cartao cartao = null;
                // "000" is the security code used when the request has no card, or has a card
                // without CedenteCartao.
                string codSeguranca = "000";

                if (dados.Boleto != null)
                {
                    boleto = dados.Boleto.ConvertChilds<Boleto>();
                }

                if (dados.Cartao != null)
                {
                    cartao = dados.Cartao.ConvertChilds<Cartao>();
                    codSeguranca = dados.Cartao.CedenteCartao != null ? dados.Cartao.CedenteCartao.CodigoSeguranca : codSeguranca;
                }

                // The whole request is converted, and then Boleto and Cartao are assigned
                // explicitly. The entity thus carries the separately converted objects, or null
                // when the request lacks them.
                DadosPagamento dadosPagamento = dados.ConvertChilds<DadosPagamento>();
                dadosPagamento.Boleto = boleto;
                dadosPagamento.Cartao = cartao;

                // The domain result is converted back into the service model type for the caller.
                return domain.ProcessarPagamento(cobranca.Id, dadosPagamento, codSeguranca).ConvertChilds<RetornoProcessoDePagamentoModel>();
            });
        }

        /// <summary>
        /// "Metodo que processa o recebimento boleto ou cartao."
        /// </summary>
        /// <param name="model">model required.</param>
        /// <returns>bool.</returns>
        public bool ProcessRecebimentoBoletoOuCartao(ProcessarRecebimentoBoletoModel model)
        {
            return Execute<bool>("ProcessRecebimentoBoletoOuCartao", model, (unit) =>
            {
                var cobrancaId = model.CobrancaId;
                var token = model.Token;

                var repBoleto = unit.GetRepBoleto();
                // The boleto is taken by the charge id from the model, and its barcode is then
                // used for a second lookup.
                var boleto = repBoleto.First(x => x.Cobranca.Id == cobrancaId);
                var cobrancaExistente = repBoleto.GetBoletoByCodigoBarras(boleto.CodigoBarra);

                var repCobranca = unit.GetRepCobranca();

                // When the barcode lookup returns a boleto, the method throws before the charge is
                // touched, so nothing is marked paid.
                if (cobrancaExistente != null)
                {
                    throw new Exception("Cobrança já existe.");
                }

                var repCobrancaErroSchedule = unit.GetRepCobrancaErroSchedule();
                                
                // The charge to mark paid is loaded by the model's token, not by cobrancaId.
                var cobranca = repCobranca.GetCobrancaByTokenCobranca(token);
                
                // Charge date and payment date are both set to the current time, the receipt type
                // becomes 3 and the status becomes Paga.
                cobranca.DataCobranca = DateTime.Now;
                cobranca.TipoRecebimentoCobranca = 3;                
                cobranca.StatusCobranca = StatusCobranca.Paga;
                cobranca.DataPagamento = DateTime.Now;
                
                // Records a schedule entry for this charge with a fixed user-facing message and
                // "No exception" in each manager field, credited to the user "Sistema".
                repCobrancaErroSchedule.Add(new CobrancaErroSchedule()
                {
                    Classe = "WebServiceBusiness",
                    Cobranca = cobranca,
                    DataInclusao = DateTime.Now,
                    Descricao = "Ao realizar pagamento sua inscrição foi validada para o Congresso, entretanto não recebemos a confirmação do setor responsável, " +
                                "portando nossa equipe já foi informada e você receberá um e-mail de confirmação breve. ",
                    GerenciadorEmail = "No exception",
                    GerenciadorInscricao = "No exception",
                    GerenciadorRecurso = "No exception",
                    Metodo = "ProcessRecebimentoBoletoOuCartao",
                    NomeDeUsuario = "Sistema"
                });

                repCobranca.Update(cobranca);
                repCobranca.SaveChanges();

                // The follow-up task is queued only after SaveChanges returns, so a failing save
                // skips it. Its MaxDateTime is five seconds from now.
                new AppScheduleService().AddTask(new RecebimentoBoletoScheduleTask(cobranca.Id) { MaxDateTime = DateTime.Now.AddSeconds(5) });

                // Success is always true here; failures reach the caller only as exceptions thrown
                // inside the lambda.
                return true;
            });
        }

        /// <summary>
        /// Runs on a unit of work supplied by the caller rather than through Execute. It returns
        /// the user id when an annuity association was granted for the registration tied to the
        /// token, and 0 in every other case.
        /// </summary>
        public int GenerateAnuidadeBrindeToInscricaoByToken(UnitOfWork unit, string tokenCobranca)
        {
            var repInscricao = unit.GetRepInscricao();
            var repUsuario = unit.GetRepUsuario();            
            var repEventoCategoriaPrazo = unit.GetRepEventoCategoriaPrazo();
            
            // A token with no registration yields 0 before any user lookup.
            var inscricao = repInscricao.GetInscricaoByTokenCobranca(tokenCobranca);
            if (inscricao == null)
            {
                return 0;
            }

            // The user is resolved through the login stored on the registration's UsuarioEvento.
            var usuario = repUsuario.GetUsuarioByLogin(inscricao.UsuarioEvento.LoginUsuario);
            
            /*
             * Apenas uma categoria por prazo, caso contrario muda a lógica.
            */
            var prazoDeGanhoDeAnuidade = repEventoCategoriaPrazo.First(x => x.EventoId == inscricao.EventoId &&
                                                                x.Categoria == inscricao.CategoriaAssociado &&
                                                                x.TipoAssociacao == inscricao.TipoAssociacao &&
                                                                x.Prazo >= DateTime.Today); // verificar prazo com dataAtual

            // Only a matching deadline row with GanhaAnuidade set grants the annuity; other rows
            // fall through to 0.
            if(prazoDeGanhoDeAnuidade != null && prazoDeGanhoDeAnuidade.GanhaAnuidade)
            {
                var categoria = 0;
                // Associado and Efetivo map to category 1, Residente and Estudante take the
                // registration's CaegoriaResidente, and any other category stays 0. For example,
                // an Efetivo deadline passes 1 to UpdateUsuarioAssociacao.
                switch (prazoDeGanhoDeAnuidade.Categoria)
                {
                    case (int)Categoria.Associado:
                    case (int)Categoria.Efetivo:
                        categoria = 1;                                    
                        break;
                    case (int)Categoria.Residente:
                    case (int)Categoria.Estudante:
                        categoria = inscricao.CaegoriaResidente;
                        break;
                    default:
                        break;
                }

                unit.GetUsuarioDomain().UpdateUsuarioAssociacao(unit, usuario.Id,
                                                                true,
                                                                categoria,
                                                                "", false, null);

                // UError is the shared error list, so any message already present, including one
                // recorded before this method ran, also makes it return 0.
                if (!UError.HasErrors())
                {
                    return usuario.Id;
                }
            }

            return 0;
        }

        /// <summary>
        /// "Metodo que processa as transações de cartão"
        ///  caso tenha uma anuidade gerada, usa o token da cobrança.
        /// </summary> 
        /// <param name="model">PagamentoCartaoModel </param> 
        /// <returns>"Pagamento realizado com sucesso!"</returns>
        public string ProcessaTransacaoCartao(PagamentoCartaoModel model)
        {
            // The charge is temporarily rewritten to the received amounts, a card payment is set
            // up for the annuity, the registration or the bare charge, and on failure the original
            // amounts are written back.
            return Execute<string>("ProcessaTransacaoCartao", model, (unit) =>
            {
                // Work inside the scope commits only when Complete is called. If validation fails,
                // Complete is never reached and the scope is disposed without committing.
                using (TransactionScope tran = new TransactionScope())
                {
                    var domain = unit.GetCobrancaDomain();
                    var repCobranca = unit.GetRepCobranca();
                    var repAnuidadeGerada = unit.GetRepAnuidadeGerada();
                    var repBoleto = unit.GetRepBoleto();
                    var repCartao = unit.GetRepCartao();

                    var cobranca = repCobranca.GetCobrancaById(model.Recebimento.CobrancaId);

                    // Both checks run and add their messages independently, so a caller can get
                    // both errors at once.
                    if (cobranca == null)
                    {
                        UError.AddMessage("Cobrança inválida");
                    }

                    // Rejects a received value of exactly zero or one above ValorBruto. With
                    // ValorBruto 100, receiving 120 fails and receiving 100 passes.
                    if (model.Recebimento.ValorRecebido == 0 || (cobranca != null && model.Recebimento.ValorRecebido > cobranca.ValorBruto))
                    {
                        UError.AddMessage("O Valor Recebido deve ser maior que Zero e menor que o valor Total da Cobrança.");
                    }

                    if (!UError.HasErrors())
                    {
                        // The original amounts are captured so they can be restored if the payment
                        // does not go through.
                        var valorBruto = cobranca.ValorBruto;
                        var valorDesconto = cobranca.ValorDesconto;
                        var valorLiquido = cobranca.ValorLiquido;

                        // Bruto becomes discount plus received, and líquido becomes received. For
                        // example, a discount of 10 and 90 received store bruto 100, desconto 10
                        // and líquido 90. The values are saved inside the scope before the card is
                        // charged.
                        UpdateCobrancaToValues(unit, cobranca, model.Recebimento.ValorDesconto + model.Recebimento.ValorRecebido, model.Recebimento.ValorDesconto, model.Recebimento.ValorRecebido);

                        var cedenteCartao = model.CedenteCartao.ConvertChilds<CedenteCartao>();

                        PagamentoCartao pagamento = null;

                        var anuidade = repAnuidadeGerada.GetAnuidadeGeradaByTokenCobranca(cobranca.TokenCobranca);

                        if (anuidade != null)
                        {
                            // A pending-documentation message from VerifyDoc stops the card from
                            // being set up, which leaves pagamento null.
                            VerifyDoc(anuidade);

                            if (!UError.HasErrors())
                            {
                                var beneficiarioCartao = anuidade.BeneficiariosCartaoAnuidade.BeneficiarioCartao;

                                // The beneficiary's IsPagSeguro flag picks the card service type.
                                // That branch also passes the sandbox flag and the hash from the
                                // request.
                                if (beneficiarioCartao.IsPagSeguro)
                                {
                                    pagamento = new GerenciadorFinanceiro(unit)
                                        .Para(anuidade)
                                        .ComCartao<Business.Financeiro.ServicosCartao.PagSeguro>(beneficiarioCartao.IsSandbox, model.Recebimento.HashPagSeguro, cedenteCartao, model.CedenteCartao.CodigoSeguranca);
                                }
                                else
                                {
                                    pagamento = new GerenciadorFinanceiro(unit)
                                    .Para(anuidade)
                                    .ComCartao<Cielo>(cedenteCartao, model.CedenteCartao.CodigoSeguranca);
                                }
                            }
                        }
                        else // inscricao
                        {
                            var inscricao = unit.GetRepInscricao().GetInscricaoByTokenCobranca(cobranca.TokenCobranca);
                            if (inscricao != null)
                            {
                                // Registrations use the first active card beneficiary of the
                                // event. Unlike the annuity branch, both card calls here pass
                                // ValorRecebido explicitly.
                                var beneficiarioCartao = inscricao.Evento.BeneficiariosCartaoEvento.Where(x => x.StatusAtivo).FirstOrDefault().BeneficiarioCartao;
                                if (beneficiarioCartao.IsPagSeguro)
                                {
                                    pagamento = new GerenciadorFinanceiro(unit)
                                        .Para(inscricao)
                                        .ComCartao<Business.Financeiro.ServicosCartao.PagSeguro>(beneficiarioCartao.IsSandbox, model.Recebimento.HashPagSeguro, cedenteCartao, model.CedenteCartao.CodigoSeguranca, model.Recebimento.ValorRecebido);
                                }
                                else
                                {
                                    pagamento = new GerenciadorFinanceiro(unit)
                                    .Para(inscricao)
                                    .ComCartao<Cielo>(cedenteCartao, model.CedenteCartao.CodigoSeguranca, model.Recebimento.ValorRecebido);
                                }                                
                            }
                            else // cobrança return
                            {
                                // Without an annuity or a registration, a card record is built for
                                // the charge itself: active, credit card, with the request's card
                                // data and the current time. It goes to ComCartao without a Para
                                // target.
                                Cartao cartaoCbk = new Cartao(cobranca)
                                {
                                    Ativo = true,
                                    // Associar manualmente o BeneficiarioCartao do Evento, na falta de uma anuidade ou de uma inscricao.
                                    BeneficiarioCartao = inscricao.Evento.BeneficiariosCartaoEvento.Where(x => x.StatusAtivo).FirstOrDefault().BeneficiarioCartao,
                                    OpcaoPagamento = OpcaoPagamento.CartaoCredito,
                                    CedenteCartao = model.CedenteCartao.ConvertChilds<CedenteCartao>(),
                                    DataTransacao = DateTime.Now
                                };

                                pagamento = new GerenciadorFinanceiro(unit).ComCartao<Cielo>(cartaoCbk, cedenteCartao, model.CedenteCartao.CodigoSeguranca);
                            }
                        }

                        // Processar runs only while no errors are recorded, which also keeps a
                        // null pagamento from being used after VerifyDoc has failed.
                        if (!UError.HasErrors())
                        {
                            pagamento.Processar();
                        }

                        // When no errors are recorded after processing, the scope commits and the
                        // success message is returned.
                        if (!UError.HasErrors())
                        {
                            tran.Complete();
                            return UMessage.SendSuccess("Pagamento realizado com sucesso!");
                        }
                        else
                        {
                            // On failure, the amounts captured above are written back. The
                            // Complete call that follows commits that restore, and the method then
                            // returns the recorded errors.
                            UpdateCobrancaToValues(unit, cobranca, valorBruto, valorDesconto, valorLiquido);
                        }

                        tran.Complete();
                    }
                }

                return UMessage.SendErrors();
            });
        }

        /// <summary>
        /// Sets all three amounts and saves at once. When called inside ProcessaTransacaoCartao's
        /// TransactionScope, this save takes part in that transaction.
        /// </summary>
        private void UpdateCobrancaToValues(UnitOfWork _unit, Cobranca cobranca, decimal valorBruto, decimal valorDesconto, decimal valorLiquido)
        {
            cobranca.ValorBruto = valorBruto;
            cobranca.ValorDesconto = valorDesconto;
            cobranca.ValorLiquido = valorLiquido;

            _unit.GetRepCobranca().Update(cobranca);
            _unit.GetRepCobranca().SaveChanges();
        }

        /// <summary>
        /// "Metodo que verifica se a documentação do associado está pendente."
        /// </summary>
        /// <param name="anuidade">AnuidadeGerada</param>
        public void VerifyDoc(AnuidadeGerada anuidade)
        {
            // The current association is the first RelUsuarioAssociado without a DataFim. When
            // there is none, no message is added.
            var relUsuarioAssociado = anuidade.Usuario.RelUsuarioAssociado.FirstOrDefault(x => !x.DataFim.HasValue);

            // A message is added only when the association is not Aprovado and its Associado
            // requires documents. The method never throws, so callers must check UError.
            if (relUsuarioAssociado != null && relUsuarioAssociado.ValidacaoGarnezo != ValidacaoGarnezo.Aprovado)
            {
                if (relUsuarioAssociado.Associado.RequerDocumento)
                {
                    UError.AddMessage("Documentação pendente. É necessário enviar a documentação e aguardar a aprovação para gerar o boleto.");
                }
            }
        }

        /// <summary>
        /// "Metodo que pega a segunda via do boleto gerado, passando apenas o token da cobrança."
        /// </summary>
        /// <param name="tokenCobranca">tokenCobranca required.</param>
        /// <returns>Base64.</returns>
        public string GenerateSegundaViaBoleto(string tokenCobranca)
        {
            // Resolves the target by token: first a generated annuity, then a registration, and
            // otherwise the boleto found for that token.
            return Execute<string>("GenerateSegundaViaBoleto", tokenCobranca, (unit) =>
            {
                var domain = unit.GetCobrancaDomain();
                var repAnuidadeGerada = unit.GetRepAnuidadeGerada();
                var repBoleto = unit.GetRepBoleto();

                PagamentoBoleto pagamento;

                var anuidade = repAnuidadeGerada.GetAnuidadeGeradaByTokenCobranca(tokenCobranca);

                if (anuidade != null)
                {
                    // The VerifyDoc result is not checked before the boleto is set up. A
                    // pending-documentation message still makes the HasErrors check below return
                    // the error response.
                    VerifyDoc(anuidade);                    

                    pagamento = new GerenciadorFinanceiro(unit)
                    .Para(anuidade)
                    .ComBoleto<Itau>();
                }
                else
                {
                    var inscricao = unit.GetRepInscricao().GetInscricaoByTokenCobranca(tokenCobranca);
                    if(inscricao != null )
                    {
                        pagamento = new GerenciadorFinanceiro(unit)
                        .Para(inscricao)
                        .ComBoleto<Itau>();
                    }
                    else
                    {
                        pagamento = new GerenciadorFinanceiro(unit)
                        .ComBoleto<Itau>(repBoleto.GetBoletoByCobrancaToken(tokenCobranca));
                    }
                }

                // If Processar returns false, HasErrors is not evaluated, and either condition
                // alone produces the error response.
                if (!pagamento.Processar() || UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }

                return UMessage.SendSuccess(pagamento.RetornoPagamento);
            });
        }

        /// <summary>
        /// "Metodo que pega a segunda via do boleto gerado, passando apenas o id da cobrança."
        /// </summary>
        /// <param name="cobrancaId">cobrancaId required.</param>
        /// <returns>Base64.</returns>
        public string GenerateSegundaViaBoletoById(int cobrancaId)
        {
            // Works by charge id. The boleto is loaded up front because it is needed both for the
            // annuity branch and for finding the registration.
            return Execute<string>("GenerateSegundaViaBoletoById", cobrancaId, (unit) =>
            {
                var domain = unit.GetCobrancaDomain();
                var repAnuidadeGerada = unit.GetRepAnuidadeGerada();
                var repBoleto = unit.GetRepBoleto();

                PagamentoBoleto pagamento;

                var boleto = repBoleto.GetBoletoByCobrancaId(cobrancaId);

                var anuidade = repAnuidadeGerada.GetAnuidadeGeradaByCobrancaId(cobrancaId);

                if (anuidade != null)
                {
                    VerifyDoc(anuidade);

                    // An existing boleto's beneficiary replaces the one on the annuity, so the
                    // copy is issued under the same beneficiary as the original.
                    if (boleto != null)
                        anuidade.BeneficiariosBoletoAnuidade.BeneficiarioBoleto = boleto.BeneficiarioBoleto;

                    pagamento = new GerenciadorFinanceiro(unit)
                    .Para(anuidade)
                    .ComBoleto<Itau>();
                }
                else
                {
                    Inscricao inscricao = null;
                    // The registration is found through the boleto's charge token, or through a
                    // card on the same charge when there is no boleto. Without a registration, the
                    // boleto itself is used.
                    if (boleto != null)
                    {
                        inscricao = unit.GetRepInscricao().GetInscricaoByTokenCobranca(boleto.Cobranca.TokenCobranca);
                    }
                    else
                    {
                        var cartao = unit.GetRepCartao().GetCartaoByCobrancaId(cobrancaId);

                        if (cartao != null)
                        {
                            inscricao = unit.GetRepInscricao().GetInscricaoByTokenCobranca(cartao.Cobranca.TokenCobranca);
                        }
                    } 
                    
                    if (inscricao != null)
                    {
                        pagamento = new GerenciadorFinanceiro(unit)
                        .Para(inscricao)
                        .ComBoleto<Itau>();
                    }
                    else
                    {
                        pagamento = new GerenciadorFinanceiro(unit).ComBoleto<Itau>(boleto);
                    }                    
                }

                if (!pagamento.Processar() || UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }

                return UMessage.SendSuccess(pagamento.RetornoPagamento);
            });
        }

        /// <summary>
        /// "Metodo que pega a segunda via do boleto gerado, passando o id da cobrança e o valor."
        /// </summary>
        /// <param name="model">KeyValuePair required.</param>
        /// <returns>Base64.</returns>
        public string GenerateSegundaViaBoletoPagSeguro(KeyValuePair<int, string> model)
        {
            // Key is the charge id, and Value is a string passed on to the PagSeguro boleto
            // service.
            return Execute<string>("GenerateSegundaViaBoletoPagSeguro", model, (unit) =>
            {
                var domain = unit.GetCobrancaDomain();
                var repAnuidadeGerada = unit.GetRepAnuidadeGerada();
                var repBoleto = unit.GetRepBoleto();

                PagamentoBoleto pagamento;

                var boleto = repBoleto.GetBoletoByCobrancaId(model.Key);           
                // An existing boleto whose beneficiary is not PagSeguro is handed to
                // GenerateSegundaViaBoletoById, and that method's result is returned unchanged.
                if (boleto != null && !boleto.BeneficiarioBoleto.IsPagSeguro)
                {
                    return GenerateSegundaViaBoletoById(model.Key);
                }

                var anuidade = repAnuidadeGerada.GetAnuidadeGeradaByCobrancaId(model.Key);

                if (anuidade != null)
                {
                    VerifyDoc(anuidade);
                    var relUsuarioAssociado = anuidade.Usuario.RelUsuarioAssociado.FirstOrDefault(x => !x.DataFim.HasValue);

                    // Only associations with AssociadoId from 17 to 20 inclusive get a PagSeguro
                    // boleto for the annuity.
                    if(relUsuarioAssociado.AssociadoId >= 17 && relUsuarioAssociado.AssociadoId <= 20)
                    {
                        pagamento = new GerenciadorFinanceiro(unit)
                        .Para(anuidade)
                        .ComBoleto<Business.Financeiro.ServicosBoleto.Pagseguro>(model.Value);
                    }
                    else
                    {
                        var repBeneficiario = unit.GetRepBeneficiarioBoleto();

                        // Other annuities reissue the existing boleto under beneficiary id 2 with
                        // the standard boleto type, yet still return RetornoPagamentoPagSeguro.
                        boleto.BeneficiarioBoleto = repBeneficiario.First(x => x.Id == 2);
                        pagamento = new GerenciadorFinanceiro(unit)
                       .ComBoleto<Itau>(boleto);

                        if (!pagamento.Processar() || UError.HasErrors())
                        {
                            return UMessage.SendErrors();
                        }

                        return UMessage.SendSuccess(pagamento.RetornoPagamentoPagSeguro);
                    }
                }
                else
                {
                    // Finds the registration the same way as GenerateSegundaViaBoletoById: through
                    // the boleto's charge token, or through a card on the charge.
                    Inscricao inscricao = null;
                    if (boleto != null)
                    {
                        inscricao = unit.GetRepInscricao().GetInscricaoByTokenCobranca(boleto.Cobranca.TokenCobranca);
                    }
                    else
                    {
                        var cartao = unit.GetRepCartao().GetCartaoByCobrancaId(model.Key);

                        if (cartao != null)
                        {
                            inscricao = unit.GetRepInscricao().GetInscricaoByTokenCobranca(cartao.Cobranca.TokenCobranca);
                        }
                    }

                    if (inscricao != null)
                    {
                        pagamento = new GerenciadorFinanceiro(unit)
                        .Para(inscricao)
                        .ComBoleto<Business.Financeiro.ServicosBoleto.Pagseguro>(model.Value);
                    }
                    else
                    {
                        // With no registration, the boleto is issued through PagSeguro using the
                        // sandbox flag of its own beneficiary.
                        pagamento = new GerenciadorFinanceiro(unit)
                        .ComBoleto<Business.Financeiro.ServicosBoleto.Pagseguro>(boleto, boleto.BeneficiarioBoleto.IsSandbox, model.Value);
                    }                    
                }

                if (!pagamento.Processar() || UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }

                return UMessage.SendSuccess(pagamento.RetornoPagamentoPagSeguro);
            });
        }

        /// <summary>
        /// "Metodo que gera uma nova via do boleto gerado, passando apenas o token da cobrança."
        /// </summary>
        /// <param name="tokenCobranca">tokenCobranca required.</param>
        /// <returns>Base64.</returns>
        public string GenerateNovaViaBoleto(string tokenCobranca)
        {
            // Resolves the target by token in the same order as GenerateSegundaViaBoleto, but
            // issues a fresh boleto instead of a copy.
            return Execute<string>("GenerateNovaViaBoleto", tokenCobranca, (unit) =>
            {
                var domain = unit.GetCobrancaDomain();
                var repAnuidadeGerada = unit.GetRepAnuidadeGerada();
                var repBoleto = unit.GetRepBoleto();                

                PagamentoBoleto pagamento;

                var anuidade = repAnuidadeGerada.GetAnuidadeGeradaByTokenCobranca(tokenCobranca);

                if (anuidade != null)
                {
                    VerifyDoc(anuidade);

                    pagamento = new GerenciadorFinanceiro(unit)
                    .Para(anuidade)
                    .ComBoleto<Itau>();
                }
                else
                {
                    var inscricao = unit.GetRepInscricao().GetInscricaoByTokenCobranca(tokenCobranca);
                    if (inscricao != null)
                    {
                        pagamento = new GerenciadorFinanceiro(unit)
                        .Para(inscricao)
                        .ComBoleto<Itau>();
                    }
                    else
                    {
                        pagamento = new GerenciadorFinanceiro(unit)
                       .ComBoleto<Itau>(repBoleto.GetBoletoByCobrancaToken(tokenCobranca));
                    }                    
                }

                // GerarNovo is called first, and Processar runs on the object it returns, so a new
                // boleto is produced before processing.
                if (!pagamento.GerarNovo().Processar() || UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }

                return UMessage.SendSuccess(pagamento.RetornoPagamento);
            });
        }

        /// <summary>
        /// "Metodo que gera uma nova via do boleto gerado, passando apenas o id da cobrança."
        /// </summary>
        /// <param name="cobrancaId">cobrancaId required.</param>
        /// <returns>Base64.</returns>
        public string GenerateNovaViaBoletoById(int cobrancaId)
        {
            // Issues a fresh boleto by charge id, after an annuity lookup by id.
            return Execute<string>("GenerateNovaViaBoletoById", cobrancaId, (unit) =>
            {
                var domain = unit.GetCobrancaDomain();
                var repAnuidadeGerada = unit.GetRepAnuidadeGerada();
                var repBoleto = unit.GetRepBoleto();                

                PagamentoBoleto pagamento;

                var anuidade = repAnuidadeGerada.GetAnuidadeGeradaByCobrancaId(cobrancaId);

                if (anuidade != null)
                {
                    VerifyDoc(anuidade);

                    pagamento = new GerenciadorFinanceiro(unit)
                    .Para(anuidade)
                    .ComBoleto<Itau>();
                }
                else
                {
                    var boleto = repBoleto.GetBoletoByCobrancaId(cobrancaId);

                    // Unlike GenerateSegundaViaBoletoById, the registration is found through the
                    // token of the charge loaded by id rather than through the boleto or card.
                    var inscricao = unit.GetRepInscricao().GetInscricaoByTokenCobranca(unit.GetRepCobranca().GetCobrancaById(cobrancaId).TokenCobranca);
                    if (inscricao != null)
                    {
                        pagamento = new GerenciadorFinanceiro(unit)
                        .Para(inscricao)
                        .ComBoleto<Itau>();
                    }
                    else
                    {
                        pagamento = new GerenciadorFinanceiro(unit).ComBoleto<Itau>(boleto);
                    }                    
                }

                // Same new-boleto chain as GenerateNovaViaBoleto: GerarNovo, then Processar, then
                // the error check.
                if (!pagamento.GerarNovo().Processar() || UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }

                return UMessage.SendSuccess(pagamento.RetornoPagamento);
            });
        }
    }
}
