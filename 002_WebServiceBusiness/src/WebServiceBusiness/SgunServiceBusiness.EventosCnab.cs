/*
 * Serves remote callers for billing and events: it reissues bank slips for annual fees or event
 * registrations, imports Itaú CNAB 400 return files, records payment write-offs, and creates,
 * duplicates, reads and edits events. Every public method wraps its work in Execute with an
 * operation name, a key value and a delegate that receives a UnitOfWork, from which repositories
 * and domain objects are taken. Most methods answer with a string built by UMessage; validation
 * and domain code report problems through UError, which callers check after the work and turn into
 * an error reply. The instance field _test is shared state: ProcessArquivoDeRetorno sets it, and
 * the slip-reissue methods pass it to CaltevoServiceBusiness.
 */
using Business;
using Business.Domain;
using Business.Financeiro;
using Business.Financeiro.ServicosBoleto;
using Business.Utils;
using Data.Entities.Anuidade;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// The key is a charge (cobrança) id and the value is passed to the Pagseguro slip builder.
        /// If no slip exists for the charge yet, the work is handed to the token-based method using
        /// the charge's token.
        /// </summary>
        public string GenerateNovaViaBoletoPagseguroById(KeyValuePair<int, string> model)
        {
            return Execute<string>("GenerateNovaViaBoletoPagseguroById", model.Key, delegate(UnitOfWork unit)
            {
                var cobrancaDomain = unit.GetCobrancaDomain();
                var anuidadeDomain = unit.GetRepAnuidadeGerada();
                PagamentoBoleto servico;
                bool retornoPagSeguro = true;
                Boleto boleto = unit.GetRepBoleto().GetBoletoByCobrancaId(model.Key);
                if (boleto == null)
                {
                    var cobranca = unit.GetRepCobranca().GetCobrancaById(model.Key);
                    // Calls the public token method, which runs its own Execute with its own
                    // UnitOfWork inside this one, and returns its reply unchanged.
                    return GenerateNovaViaBoletoPagseguroByToken(new KeyValuePair<string,string>(cobranca.TokenCobranca, model.Value));
                }
                else
                {
                    // An existing slip is tied either to a generated annual fee, to an event
                    // registration found by the charge token, or to neither; each case builds the
                    // payment service differently.
                    AnuidadeGerada anualGerada = anuidadeDomain.GetAnuidadeGeradaByCobrancaId(model.Key);
                    if (anualGerada != null)
                    {
                        // Runs the document check on the annual fee before a new slip is built,
                        // with the _test flag of this instance.
                        new CaltevoServiceBusiness(_test).VerifyDoc(anualGerada);

                        // The gateway is chosen from the boleto beneficiary when the fee has one,
                        // otherwise from the card beneficiary.
                        bool isPagSeguro = anualGerada.BeneficiariosBoletoAnuidade != null ? anualGerada.BeneficiariosBoletoAnuidade.BeneficiarioBoleto.IsPagSeguro : anualGerada.BeneficiariosCartaoAnuidade.BeneficiarioCartao.IsPagSeguro;

                        servico = isPagSeguro
                            ? new GerenciadorFinanceiro(unit)
                                .Para(anualGerada).ComBoleto<Pagseguro>(model.Value)
                            : new GerenciadorFinanceiro(unit)
                                .Para(anualGerada).ComBoleto<Itau>();
                        // Records which reply field to send at the end; it stays true in the
                        // fallback branch below, which always uses Pagseguro.
                        retornoPagSeguro = isPagSeguro;
                    }
                    else
                    {
                        var inscricao = unit.GetRepInscricao().GetInscricaoByTokenCobranca(boleto.Cobranca.TokenCobranca);

                        if (inscricao != null)
                        {
                            // The gateway comes from the first active boleto beneficiary of the
                            // event.
                            bool isPagSeguro = inscricao.Evento.BeneficiariosBoletoEvento.FirstOrDefault(x => x.StatusAtivo).BeneficiarioBoleto.IsPagSeguro;

                            servico = isPagSeguro
                                ? new GerenciadorFinanceiro(unit)
                                    .Para(inscricao, null, 5).ComBoleto<Pagseguro>(model.Value)
                                : new GerenciadorFinanceiro(unit)
                                    .Para(inscricao, null, 5).ComBoleto<Itau>();
                            // The registration case processes and returns here, so it never
                            // reaches the shared processing step further down.
                            if(!servico.GerarNovo().Processar() || UError.HasErrors())
                            {
                                return UMessage.SendErrors();       
                            }
                            
                            if (!isPagSeguro)
                            {
                                return UMessage.SendSuccess(servico.RetornoPagamento);
                            }
                            return UMessage.SendSuccess(servico.RetornoPagamentoPagSeguro);
                        }
                        else
                        {
                            // With neither a fee nor a registration, the existing slip is reissued
                            // through Pagseguro, and the sandbox flag comes from the slip's own
                            // beneficiary.
                            servico = new GerenciadorFinanceiro(unit).ComBoleto<Pagseguro>(boleto, boleto.BeneficiarioBoleto.IsSandbox, model.Value);
                        }
                    }

                    // GerarNovo prepares a new copy and Processar runs it; a false result or any
                    // error left in UError gives an error reply instead of a slip.
                    if (!servico.GerarNovo().Processar() || UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }
                    // Pagseguro and Itaú put their results in different properties, so the flag
                    // set above picks which one is sent.
                    if (retornoPagSeguro)
                    {
                        return UMessage.SendSuccess(servico.RetornoPagamentoPagSeguro);
                    }
                    return UMessage.SendSuccess(servico.RetornoPagamento);
                }
            });


        }

        /// <summary>
        /// Same reissue flow as the id-based method, but the lookup starts from the charge token:
        /// first an annual fee, then an event registration, then the bare slip for that token.
        /// </summary>
        public string GenerateNovaViaBoletoPagseguroByToken(KeyValuePair<string, string> model)
        {
            return Execute<string>("GenerateNovaViaBoletoPagseguroByToken", model.Key, delegate(UnitOfWork unit)
            {
                var cobrancaDomain = unit.GetCobrancaDomain();
                var anuidadeDomain = unit.GetRepAnuidadeGerada();
                var boletoDomain = unit.GetRepBoleto();
                PagamentoBoleto servico;
                var anuidadeGerada = anuidadeDomain.GetAnuidadeGeradaByTokenCobranca(model.Key);
                if (anuidadeGerada != null)
                {
                    // Document check on the fee before a new slip is generated, as in the id-based
                    // path.
                    new CaltevoServiceBusiness(_test).VerifyDoc(anuidadeGerada);

                    // Same rule as the id-based path: boleto beneficiary first, card beneficiary
                    // when there is no boleto beneficiary.
                    var isPagSeguro = anuidadeGerada.BeneficiariosBoletoAnuidade != null
                        ? anuidadeGerada.BeneficiariosBoletoAnuidade.BeneficiarioBoleto.IsPagSeguro
                        : anuidadeGerada.BeneficiariosCartaoAnuidade.BeneficiarioCartao.IsPagSeguro;

                    if (!isPagSeguro)
                    {
                        servico = new GerenciadorFinanceiro(unit)
                            .Para(anuidadeGerada).ComBoleto<Itau>();
                    }
                    else
                    {
                        servico = new GerenciadorFinanceiro(unit)
                            .Para(anuidadeGerada).ComBoleto<Pagseguro>(model.Value);
                    }

                    // Any false result from Processar or any error recorded during generation
                    // stops here with the collected errors.
                    if (!servico.GerarNovo().Processar() || UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }
                    if (!isPagSeguro)
                    {
                        return UMessage.SendSuccess(servico.RetornoPagamento);
                    }
                    return UMessage.SendSuccess(servico.RetornoPagamentoPagSeguro);
                }
                else
                {
                    // Read before the registration lookup, but used only in the last fallback.
                    // Unlike the id-based path, the sandbox choice there comes from the
                    // PagSeguroSandBox app setting and not from the slip's beneficiary.
                    bool isSandbox = Convert.ToBoolean(UAppSettings.GetSetting("PagSeguroSandBox"));
                    var inscricao = unit.GetRepInscricao().GetInscricaoByTokenCobranca(model.Key);

                    if (inscricao != null)
                    {
                        // Takes the gateway flag from the first active boleto beneficiary of the
                        // registration's event.
                        bool isPagSeguro = inscricao.Evento.BeneficiariosBoletoEvento.FirstOrDefault(x => x.StatusAtivo).BeneficiarioBoleto.IsPagSeguro;

                        servico = isPagSeguro
                            ? new GerenciadorFinanceiro(unit)
                                .Para(inscricao, null, 5).ComBoleto<Pagseguro>(model.Value)
                            : new GerenciadorFinanceiro(unit)
                                .Para(inscricao, null, 5).ComBoleto<Itau>();
                        if(!servico.GerarNovo().Processar() || UError.HasErrors())
                        {
                            return UMessage.SendErrors();       
                        }
                        
                        if (!isPagSeguro)
                        {
                            return UMessage.SendSuccess(servico.RetornoPagamento);
                        }
                        return UMessage.SendSuccess(servico.RetornoPagamentoPagSeguro);
                    }
                    else
                    {
                        // No fee and no registration: the slip found by token is reissued through
                        // Pagseguro with the global sandbox setting.
                        servico = new GerenciadorFinanceiro(unit)
                            .ComBoleto<Pagseguro>(boletoDomain.GetBoletoByCobrancaToken(model.Key), isSandbox,
                                model.Value);
                    }

                    if (!servico.GerarNovo().Processar() || UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }
                    // This fallback always goes through Pagseguro, so only the Pagseguro reply
                    // field applies.
                    return UMessage.SendSuccess(servico.RetornoPagamentoPagSeguro);
                }
            });
        }

        /// <summary>
        /// Replies at once and does the import in the background. The upload is first written to a
        /// temp file, a synchronous Execute rejects a file name that was already imported, and then
        /// a second Execute is started asynchronously to parse the saved file.
        /// </summary>
        public string ProcessArquivoDeRetorno(SgunModels.Models.CnabSendModel model, string path)
        {
            // Delegate over Execute<string>, so the background job gets the same wrapping as a
            // normal call through BeginInvoke.
            var del = new AsyncExecute(Execute<string>);
            // Sets the shared flag on this instance; later reissue calls on the same instance pass
            // it to CaltevoServiceBusiness.
            _test = true;

            // The name comes from the current local time; slashes, spaces and colons are replaced
            // so the text is usable as a file name, e.g. "dd/MM/yyyy HH:mm:ss" becomes
            // "dd-MM-yyyy_HH-mm-ss". The exact form depends on the server culture.
            string fileName = string.Format("{0}/Arquivos/TempCnab/{1}.ret", path,
                DateTime.Now.ToString().Replace("/", "-").Replace(" ", "_").Replace(":", "-"));
            // The bytes are saved before the duplicate check, so a rejected upload still leaves a
            // temp file behind.
            using (var memory = new MemoryStream(model.Data))
            {
                using (var file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                {
                    memory.WriteTo(file);
                }
            }

            var response = Execute<string>("ProcessArquivoDeRetorno", model.Arquivo, delegate(UnitOfWork unit)
            {

                // Duplicates are found by the original file name stored in the CNAB repository,
                // not by content.
                if (unit.GetRepCnab().Where(x => x.Arquivo == model.Arquivo).Any())
                {
                    return UMessage.SendMessage("Arquivo ja foi importado anteriormente.",
                        UMessageType.ALERT);
                }

                // This success text only means the file was accepted; the real result of parsing
                // comes later from the background job.
                return UMessage.SendSuccess("O arquivo esta sendo processado e pode demorar algumas horas, ao fim do processo será enviado uma notificação no topo da página com o resultado do processo.");
            });

            // Starts the import without waiting; callback and state are null, and the string the
            // delegate returns is not used by this method.
            del.BeginInvoke("ProcessArquivoDeRetorno", model.Arquivo, delegate(UnitOfWork unit)
            {
                var cobrancaDomain = unit.GetCobrancaDomain();

                // Checks for duplicates again inside the background unit, so the work is skipped
                // if the name is already recorded.
                if (unit.GetRepCnab().Where(x => x.Arquivo == model.Arquivo).Any())
                {
                    return "";
                }

                #region Processamento dos arquivos

                // Opens the temp file saved above; the domain method reads it as an Itaú CNAB 400
                // return file, stored under the original file name.
                using (var file = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite))
                {
                    cobrancaDomain.LerArquivoRetornoCnab400Itau(model.Arquivo, file);
                }

                #endregion

                return "";
            }, null, null);
            // Returns the reply of the synchronous check, usually before the background import has
            // ended.
            return response;

        }

        /// <summary>
        /// Lists CNAB records that match the converted search filter, mapped to view models and
        /// paged by UDataTable.
        /// </summary>
        public SgunModels.Models.ListModel<SgunModels.Models.CnabModel> GetAllCnab(SgunModels.Models.ListModelWithFilter<SgunModels.Models.BuscaCnabModel> model)
        {
            return Execute<SgunModels.Models.ListModel<SgunModels.Models.CnabModel>>("GetAllCnab", model, delegate(UnitOfWork unit)
            {
                var repCnab = unit.GetRepCnab();
                var filter = ServiceUtils.ConvertChilds<BuscaCnab>(model.Filtro);

                // ToList runs the filtered query first, so the projection below, including the
                // navigation properties, runs in memory; AsQueryable then wraps the list for
                // UDataTable. A missing Recebivel maps to null, and a Recebivel without a user
                // maps to an empty name.
                return new UDataTable<SgunModels.Models.CnabModel, SgunModels.Models.CnabModel>(repCnab.GetCnabByFilter(filter).ToList().Select(x => new SgunModels.Models.CnabModel
                {
                    CadastroManual = x.CadastroManual,
                    CnabDetailPage = x.CnabDetailPage,
                    CodigoBanco = x.CodigoBanco,
                    Data = x.Data,
                    Id = x.Id,
                    Nome = x.Nome,
                    Tipo = x.Tipo,
                    UsuarioCadastro = x.Usuario.Nome,
                    Recebivel = x.Recebivel == null ? null : new SgunModels.Models.RecebivelModel
                    {
                        TipoBaixa = x.Recebivel.TipoBaixa,
                        Usuario = new SgunModels.Models.UsuarioModel
                        {
                            Nome = x.Recebivel.Usuario == null ? "" : x.Recebivel.Usuario.Nome,
                        }
                    }
                }).AsQueryable(), 25).GetResultModel(model, unit, true);
            });
        }

        /// <summary>
        /// Returns one CNAB record as a view model; First throws when no record has the given id.
        /// </summary>
        public SgunModels.Models.CnabModel GetCnabById(int model)
        {
            return Execute<SgunModels.Models.CnabModel>("GetCnabById", model, delegate(UnitOfWork unit)
            {
                // First throws when no CNAB has this id.
                return ServiceUtils.ConvertChilds<SgunModels.Models.CnabModel>(unit.GetRepCnab().First(x => x.Id == model));
            });
        }

        /// <summary>
        /// Records a partial payment from a single return-file detail line, linked to a payment and
        /// a CNAB record.
        /// </summary>
        public string BaixaPagamentoParcial(SgunModels.Models.BaixaAvulsaModel model)
        {
            return Execute<string>("BaixaPagamentoParcial", model, delegate(UnitOfWork unit)
            {
                var cobrancaDomain = unit.GetCobrancaDomain();
                try
                {
                    // The model's detail is converted to BoletoNet's DetalheRetorno; the domain
                    // method returns the message to send when no error was recorded.
                    var msg = cobrancaDomain.AddRecebivelParcial(ServiceUtils.ConvertChilds<BoletoNet.DetalheRetorno>(model.DetalheRetorno), model.PagamentoId, model.CnabId);
                    // Errors recorded in UError win over the domain message.
                    return UError.HasErrors() ? UMessage.SendMessage(UError.GetErrors(), UMessageType.ERROR) : msg;
                }
                catch (Exception)
                {
                    // Any exception becomes a generic error text, and its detail is not sent back.
                    return UMessage.SendMessage("Ocorreu um erro e não foi possivel dar baixa nesta Cobrança.", UMessageType.ERROR);
                }
            });
        }

        /// <summary>
        /// Writes off the payments for the given id by calling the domain, then sends either the
        /// collected errors or a fixed success text.
        /// </summary>
        public string BaixaPagamentos(int model)
        {
            return Execute<string>("BaixaPagamentos", model, delegate(UnitOfWork unit)
            {
                var cobrancaDomain = unit.GetCobrancaDomain();
                try
                {
                    cobrancaDomain.AddRecebivelPagamentos(model);
                    return UError.HasErrors() ? UMessage.SendMessage(UError.GetErrors(), UMessageType.ERROR) : UMessage.SendSuccess("A baixa desta Cobrança foi feita com sucesso!");
                }
                catch (Exception)
                {
                    // Exceptions become the same generic error text as in the partial write-off.
                    return UMessage.SendMessage("Ocorreu um erro e não foi possivel dar baixa nesta Cobrança.", UMessageType.ERROR);
                }
            });
        }

        /// <summary>
        /// Saves a manual payment record (recebível) after it passes validation.
        /// </summary>
        public string AddRecebivel(SgunModels.Models.RecebivelModel model)
        {
            return Execute<string>("AddRecebivel", model, delegate(UnitOfWork unit)
            {
                try
                {
                    var repRecebivel = unit.GetRepRecebivel();

                    var recebivel = ServiceUtils.ConvertChilds<Recebivel>(model);

                    // The return value is not read; validation results reach the code only through
                    // UError, checked on the next line.
                    repRecebivel.IsInvalid(recebivel);
                    if (UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }
                    // Add and SaveChanges run only after validation leaves no errors, so an
                    // invalid record is never saved by this path.
                    repRecebivel.Add(recebivel);
                    repRecebivel.SaveChanges();

                    return UMessage.SendSuccess("Baixa do pagamento efetuada com sucesso.");
                }
                catch (Exception e)
                {
                    // An exception is passed to UMessage as it is, unlike the write-off methods,
                    // which use a fixed text.
                    return UMessage.SendMessage(e, UMessageType.ERROR);
                }
            });
        }

        /// <summary>
        /// Edits the amounts and date of an existing payment record and always marks it as a manual
        /// write-off.
        /// </summary>
        public string UpDateRecebivel(SgunModels.Models.RecebivelModel model)
        {
            return Execute<string>("UpdateRecebivel", model, delegate(UnitOfWork unit)
            {
                try
                {
                    var repRecebivel = unit.GetRepRecebivel();
                    // First throws if the id does not exist, and the catch below turns that into
                    // an error reply.
                    Recebivel recebivelBd = repRecebivel.First(x => x.Id == model.Id);

                    recebivelBd.DataPagamento = model.DataPagamento;
                    recebivelBd.ValorPago = model.ValorPago;
                    recebivelBd.Desconto = model.Desconto;
                    recebivelBd.TipoBaixa = TipoBaixa.MANUAL;

                    // A converted copy is validated, not the loaded entity; the entity is changed
                    // already, but SaveChanges runs only when validation passes.
                    Recebivel recebivel = ServiceUtils.ConvertChilds<Recebivel>(recebivelBd);

                    repRecebivel.IsInvalid(recebivel);
                    if (UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }
                    // Save happens only when the copy produced no errors in UError.
                    repRecebivel.Update(recebivelBd);
                    repRecebivel.SaveChanges();

                    return UMessage.SendSuccess("Baixa do pagamento atualizada com sucesso.");
                }
                catch (Exception e)
                {
                    return UMessage.SendMessage(e, UMessageType.ERROR);
                }
            });
        }

        /// <summary>
        /// Creates an event from the model and sends its new id back with the success text.
        /// </summary>
        public string AddEvento(SgunModels.Models.EventoModel model)
        {
            return Execute<string>("AddEvento", model, delegate(UnitOfWork unit)
            {
                var eventoDomain = unit.GetEventoDomain();
                // The second argument to ConvertChilds changes how the conversion is done for a
                // new entity.
                var eve = ServiceUtils.ConvertChilds<Evento>(model, true);
                eventoDomain.AddEvento(eve);
                // An id that is still zero or negative after AddEvento is taken to mean the insert
                // failed.
                if (eve.Id <= 0)
                {
                    return UMessage.SendMessage(new List<string> { "Houve um erro ao cadastrar o evento." }, UMessageType.ALERT);
                }
                else
                {
                    // The reply list holds the message first and then the new event id as text,
                    // for callers that need the id.
                    return UMessage.SendSuccess(new List<string> { "Evento adicionado com sucesso.", eve.Id.ToString() });
                }
            });
        }

        /// <summary>
        /// Copies an event into a new EventoModel and saves it through AddEvento, so the copy gets
        /// a new id and new child rows.
        /// </summary>
        public string DuplicateEvent(int model)
        {
            return Execute<string>("DuplicateEvent", model, delegate(UnitOfWork unit)
            {
                var eventoDomain = unit.GetEventoDomain();
                var evento = unit.GetRepEvento().GetEventoByIdForDuplicate(model);
                var add = new SgunModels.Models.EventoModel();

                // The description is prefixed so the copy can be told apart from the source event.
                add.Descricao = "(Cópia) " + evento.Descricao;
                add.BeneficiariosBoletoEvento = new List<SgunModels.Models.BeneficiariosBoletoEventoModel>();
                // Child ids are not copied, only the referenced beneficiary ids and settings, so
                // the copied items become new rows linked to the same beneficiaries.
                evento.BeneficiariosBoletoEvento.ToList().ForEach(bol => add.BeneficiariosBoletoEvento.Add(new SgunModels.Models.BeneficiariosBoletoEventoModel
                {
                    BeneficiarioBoletoId = bol.BeneficiarioBoletoId,
                    Desconto = bol.Desconto,
                    StatusAtivo = bol.StatusAtivo,
                }));


                // Card beneficiaries, extra addresses, materials and category deadlines are copied
                // only when the source has at least one; otherwise those lists stay unset on the
                // copy.
                if (evento.BeneficiariosCartaoEvento != null && evento.BeneficiariosCartaoEvento.Count() > 0)
                {
                    add.BeneficiariosCartaoEvento = new List<SgunModels.Models.BeneficiariosCartaoEventoModel>();
                    evento.BeneficiariosCartaoEvento.ToList().ForEach(bom => add.BeneficiariosCartaoEvento.Add(new SgunModels.Models.BeneficiariosCartaoEventoModel
                    {
                        BeneficiarioCartaoId = bom.BeneficiarioCartaoId,
                        Parcelas = bom.Parcelas,
                        StatusAtivo = bom.StatusAtivo,
                    }));
                }

                add.DataInicial = evento.DataInicial;
                add.DataFinal = evento.DataFinal;
                add.DataFinalInscricoesInternet = evento.DataFinalInscricoesInternet;
                add.DataInicialInscricoesInternet = evento.DataInicialInscricoesInternet;
                add.DataLimiteManualEletronico = evento.DataLimiteManualEletronico;

                if (evento.EnderecosMultiplos != null && evento.EnderecosMultiplos.Count() > 0)
                {
                    add.EnderecosMultiplos = new List<SgunModels.Models.LocalEventoMultiploModel>();
                    evento.EnderecosMultiplos.ToList().ForEach(bon => add.EnderecosMultiplos.Add(new SgunModels.Models.LocalEventoMultiploModel
                    {
                        Nome = bon.Nome,
                        TelefoneContato = bon.TelefoneContato,
                        NumeroVagas = bon.NumeroVagas,
                        EnderecoEvento = new SgunModels.Models.EnderecoEventoModel
                        {
                            Bairro = bon.EnderecoEvento.Bairro,
                            Cep = bon.EnderecoEvento.Cep,
                            Cidade = bon.EnderecoEvento.Cidade,
                            Estado = bon.EnderecoEvento.Estado,
                            Logradouro = bon.EnderecoEvento.Logradouro,
                            Numero = bon.EnderecoEvento.Numero,
                            Complemento = bon.EnderecoEvento.Complemento,
                            Pais = bon.EnderecoEvento.Pais,
                        }
                    }));
                }
                add.EntregaCrachaEmCasa = evento.EntregaCrachaEmCasa;
                add.HasAcompanhantes = evento.HasAcompanhantes;
                add.InscricaoNoLocal = evento.InscricaoNoLocal;
                add.IsDeleted = evento.IsDeleted;
                add.IsHidden = evento.IsHidden;
                // The main venue and its address are always copied field by field.
                add.LocalEvento = new SgunModels.Models.LocalEventoModel
                {
                    Nome = evento.LocalEvento.Nome,
                    TelefoneContato = evento.LocalEvento.TelefoneContato,
                    EnderecoEvento = new SgunModels.Models.EnderecoEventoModel
                    {
                        Bairro = evento.LocalEvento.EnderecoEvento.Bairro,
                        Cep = evento.LocalEvento.EnderecoEvento.Cep,
                        Cidade = evento.LocalEvento.EnderecoEvento.Cidade,
                        Estado = evento.LocalEvento.EnderecoEvento.Estado,
                        Logradouro = evento.LocalEvento.EnderecoEvento.Logradouro,
                        Numero = evento.LocalEvento.EnderecoEvento.Numero,
                        Complemento = evento.LocalEvento.EnderecoEvento.Complemento,
                        Pais = evento.LocalEvento.EnderecoEvento.Pais,
                    }
                };

                if (evento.Materiais != null && evento.Materiais.Count() > 0)
                {
                    add.Materiais = new List<SgunModels.Models.MaterialEventoModel>();
                    evento.Materiais.ToList().ForEach(boo => add.Materiais.Add(new SgunModels.Models.MaterialEventoModel
                    {
                        Name = boo.Name,
                        UrlFile = boo.UrlFile,
                        Group = boo.Group,
                    }));
                }

                add.MultiplosEnderecos = evento.MultiplosEnderecos;
                add.NumeroAcompanhantes = evento.NumeroAcompanhantes;
                add.NumeroVagas = evento.NumeroVagas;
                add.PathImagemCertificado = evento.PathImagemCertificado;
                add.PontuacaoCna = evento.PontuacaoCna;
                add.ValorAcompanhante = evento.ValorAcompanhante;
                add.ValorSegundaViaCracha = evento.ValorSegundaViaCracha;
                if (evento.CategoriaPrazoEvento != null && evento.CategoriaPrazoEvento.Count() > 0)
                {
                    add.CategoriaPrazoEvento = new List<SgunModels.Models.EventoCategoriaPrazoModel>();
                    evento.CategoriaPrazoEvento.ToList().ForEach(bop => add.CategoriaPrazoEvento.Add(new SgunModels.Models.EventoCategoriaPrazoModel
                    {
                        Categoria = bop.Categoria,
                        Prazo = bop.Prazo,
                        TipoAssociacao = (int)bop.TipoAssociacao,
                        GanhaAnuidade = bop.GanhaAnuidade,
                        Valor = bop.Valor
                    }));
                }
                // The Apc settings are copied only when the source event has them.
                if (evento.Apc != null)
                {
                    add.Apc = new SgunModels.Models.EventoApcModel();
                    add.Apc.AtividadeUnica = evento.Apc.AtividadeUnica;
                    add.Apc.Cientifico = evento.Apc.Cientifico;
                }
                // Reuses AddEvento, which runs its own Execute; its reply, including the new id,
                // is returned to the caller.
                return AddEvento(add);
            });
        }

        /// <summary>
        /// Updates selected fields of an existing event and renames charge descriptions that used
        /// the old event description.
        /// </summary>
        public string UpdateEvento(SgunModels.Models.EventoModel model)
        {
            return Execute<string>("UpdateEvento", model, delegate(UnitOfWork unit)
            {
                var repEvento = unit.GetRepEvento();
                var repCobranca = unit.GetRepCobranca();
                // Loaded outside the try, so a failure here is not caught by the handler below.
                var eventoBd = repEvento.GetEventoById(model.Id);
                try
                {
                    var evento = ServiceUtils.ConvertChilds<Evento>(model);
                    // The old description is kept so that charges whose text used it can be
                    // updated after the save.
                    var old = eventoBd.Descricao;

                    #region Validação de requerInscricao

                    // An event cannot require registration in itself; the check compares the
                    // model's own id with the required event id.
                    if (evento.RequerInscricaoEventoId.HasValue)
                    {
                        if (evento.Id == evento.RequerInscricaoEventoId.Value)
                        {
                            UError.AddMessage("O Evento de Requer inscrição em outro Evento não pode ser o mesmo que o evento que está sendo editado.");
                            return UMessage.SendErrors();
                        }
                    }

                    #endregion
                    // IsInvalid returns false for a valid event; if it is invalid the code falls
                    // through to the error reply at the end, carrying whatever the validation
                    // added to UError.
                    if (!repEvento.IsInvalid(evento))
                    {
                        // Only these fields are copied onto the loaded entity; other model fields,
                        // such as venues and beneficiaries, are not changed here.
                        eventoBd.Descricao = model.Descricao;
                        eventoBd.PontuacaoCna = model.PontuacaoCna;
                        eventoBd.InscricaoNoLocal = model.InscricaoNoLocal;
                        eventoBd.EntregaCrachaEmCasa = model.EntregaCrachaEmCasa;
                        eventoBd.DataLimiteEntregaCracha = model.DataLimiteEntregaCracha;
                        eventoBd.ValorSegundaViaCracha = model.ValorSegundaViaCracha;
                        eventoBd.DataInicial = model.DataInicial;
                        eventoBd.DataFinal = model.DataFinal;
                        eventoBd.DataInicialInscricoesInternet = model.DataInicialInscricoesInternet;
                        eventoBd.DataFinalInscricoesInternet = model.DataFinalInscricoesInternet;
                        eventoBd.DataLimiteManualEletronico = model.DataLimiteManualEletronico;
                        eventoBd.RequerInscricaoEventoId = model.RequerInscricaoEventoId;
                        eventoBd.Observacao = model.Observacao;

                        repEvento.Update(eventoBd);
                        repEvento.SaveChanges();

                        // Runs after the event is saved: charges whose description matches the old
                        // text get the new one.
                        repCobranca.UpdateDescricaoCobranca(old, evento.Descricao);
                        return UMessage.SendSuccess("Dados do evento salvos com sucesso!");
                    }
                }
                catch (Exception e)
                {
                    // The exception text goes into UError, so the final SendErrors includes it.
                    UError.AddMessage(e.Message);
                }
                return UMessage.SendErrors();
            });
        }

        /// <summary>
        /// Converts the filter model, runs the repository query and converts the list of events
        /// back into view models.
        /// </summary>
        public List<SgunModels.Models.EventoModel> GetEventoByFilter(SgunModels.Models.EventoFiltroModel model)
        {
            return Execute<List<SgunModels.Models.EventoModel>>("GetEventoByFilter", model, delegate(UnitOfWork unit)
            {
                var repEvento = unit.GetRepEvento();
                var evento = ServiceUtils.ConvertChilds<EventoFiltro>(model);
                return ServiceUtils.ConvertChilds<List<SgunModels.Models.EventoModel>>(repEvento.GetEventoByFilter(evento).ToList());

            });
        }

        /// <summary>
        /// For an id of zero or less, an empty EventoModel is returned (e.g. eventoid 0 gives a
        /// blank model for a new form); the repository is still queried before that check.
        /// </summary>
        public SgunModels.Models.EventoModel GetEventoById(int eventoid)
        {
            return Execute<SgunModels.Models.EventoModel>("GetEventoById", eventoid, delegate(UnitOfWork unit)
            {
                var evento = unit.GetRepEvento().GetEventoByIdWithIncludes(eventoid);
                if (eventoid > 0)
                {
                    return ServiceUtils.ConvertChilds<SgunModels.Models.EventoModel>(evento, unit);
                }
                return new SgunModels.Models.EventoModel();
            });
        }

        /// <summary>
        /// Same as GetEventoById, but loads the event through the repository query without
        /// registrations; ids of zero or less give an empty model.
        /// </summary>
        public SgunModels.Models.EventoModel GetEventoByIdWithoutInscricao(int eventoid)
        {
            return Execute<SgunModels.Models.EventoModel>("GetEventoByIdWithoutInscricao", eventoid, delegate(UnitOfWork unit)
            {
                var evento = unit.GetRepEvento().GetEventoByIdWithoutInscricao(eventoid);
                if (eventoid > 0)
                {
                    return ServiceUtils.ConvertChilds<SgunModels.Models.EventoModel>(evento, unit);
                }
                return new SgunModels.Models.EventoModel();
            });
        }

        /// <summary>
        /// Same pattern, using the repository's manual-eletrônico query; ids of zero or less give
        /// an empty model.
        /// </summary>
        public SgunModels.Models.EventoModel GetEventoByIdManualEletronico(int eventoid)
        {
            return Execute<SgunModels.Models.EventoModel>("GetEventoByIdManualEletronico", eventoid, delegate(UnitOfWork unit)
            {
                var evento = unit.GetRepEvento().GetEventoByIdManualEletronico(eventoid);
                if (eventoid > 0)
                {
                    return ServiceUtils.ConvertChilds<SgunModels.Models.EventoModel>(evento, unit);
                }
                return new SgunModels.Models.EventoModel();
            });
        }

        /// <summary>
        /// Converts only the inner LocalEvento and returns the domain's reply string unchanged.
        /// </summary>
        public string UpdateLocalEvento(SgunModels.Models.LocalEventoAddModel model)
        {
            return Execute<string>("UpdateLocalEvento", model, delegate(UnitOfWork unit)
            {
                var eventoDomain = unit.GetEventoDomain();
                var localEvento = ServiceUtils.ConvertChilds<LocalEvento>(model.LocalEvento);
                return eventoDomain.LocalEventoUpdate(localEvento);
            });
        }

        /// <summary>
        /// The model goes straight to the domain without conversion, and the domain's reply string
        /// is returned as it is.
        /// </summary>
        public string UpdateMultiplosLocaisEvento(SgunModels.Models.LocalEventoMultiploUpdateModel model)
        {
            return Execute<string>("UpdateMultiplosLocaisEvento", model, delegate(UnitOfWork unit)
            {
                return unit.GetEventoDomain().LocaisMultiplosEventoUpdate(model);
            });
        }
    }
}
