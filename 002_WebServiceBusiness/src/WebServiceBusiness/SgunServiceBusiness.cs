/*
 * Exposes service operations that all pass through Execute, which opens a UnitOfWork, asks
 * RepAplicacao.AllowAccess whether the caller's referer and Basic credentials may use this service
 * name and method name, and only then runs the operation's lambda with that unit. Denials become
 * an HTTP 401 and uncaught exceptions an HTTP 500, and in both cases the caller gets the default
 * value of the result type. The PagSeguro notification path fetches the transaction, records it
 * against the matching Cobranca, and then settles or cancels that charge depending on its status.
 * The annuity import writes the uploaded bytes to a temporary file during the request, then parses
 * that file on a background delegate that uses its own UnitOfWork. The _test flag bypasses the
 * access and login checks.
 */
using Newtonsoft.Json;
using Business;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using Data.Entities.Financeiro;
using Business.Utils;
using SgunModels.Models;
using System.IO;
using Data.Entities.Anuidade;
using Business.Domain;
using Uol.PagSeguro.Domain;
using Uol.PagSeguro.Resources;
using Uol.PagSeguro.Service;
using Uol.PagSeguro.Constants;
using Uol.PagSeguro;
using Business.Repositories;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        #region liberado

        /// <summary>
        /// Validates a member code and answers with a UMessage string: a code starting with "8" is
        /// rejected outright, and any other code is granted access only when
        /// UsuarioDomain.ConfirmaSocio returns exactly "liberado".
        /// </summary>
        public string ConfirmaSocio(string model)
        {
            return Execute<string>("ConfirmaSocio", null, unit =>
            {
                try
                {
                    UsuarioDomain usuarioDomain = unit.GetUsuarioDomain();
                    // Only the first character is examined, so "8123" is rejected here while
                    // "1823" goes on to the domain check.
                    if (model.Substring(0, 1) != "8")
                    {
                        int codigo = 0;
                        // TryParse leaves codigo at 0 when the text is not a whole number, so an
                        // input like "abc" still reaches ConfirmaSocio with code 0 instead of
                        // failing here.
                        int.TryParse(model, out codigo);

                        // The comparison is an exact, case-sensitive string match, so any other
                        // status text the domain returns is treated as a denial.
                        if (usuarioDomain.ConfirmaSocio(codigo) == "liberado")
                        {
                            return UMessage.SendSuccess("Acesso liberado");
                        }
                        else
                        {
                            return UMessage.SendMessage("Acesso negado! O usuário deve entrar em contato com a secretaria", UMessageType.Error);
                        }
                    }
                    else
                    {
                        return UMessage.SendMessage("Seu código não é válido.", UMessageType.Error);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the domain lookup is turned into a generic error message
                    // rather than reaching Execute, so the caller gets a normal response body
                    // instead of an HTTP 500.
                    return UMessage.SendMessage("Ocorreu um erro ao verificar o usuário. Atualize a página e tente novamente.", UMessageType.Error);
                }
            });
        }

        /// <summary>
        /// Returns a fixed list of country names in Portuguese, built fresh on each call, so
        /// callers can change their copy without affecting later calls; it still goes through
        /// Execute, so the access check applies even though no data is read.
        /// </summary>
        public List<string> GetPaises()
        {
            return Execute<List<string>>("GetPaises", null, unit =>
            {
                // The order below is the order clients receive and is not alphabetical by
                // Portuguese name, so any sorting has to happen on the client side.
                return new List<string>(){"Andorra"
                                            ,"Emirados Árabes Unidos"
                                            ,"Afeganistão"
                                            ,"Antígua e Barbuda"
                                            ,"Anguilla"
                                            ,"Albânia"
                                            ,"Armênia"
                                            ,"Angola"
                                            ,"Antártica"
                                            ,"Argentina"
                                            ,"Samoa Americana"
                                            ,"Áustria"
                                            ,"Austrália"
                                            ,"Aruba"
                                            ,"Azerbaijão"
                                            ,"Bósnia e Herzegovina"
                                            ,"Barbados"
                                            ,"Bangladesh"
                                            ,"Bélgica"
                                            ,"Burkina Faso"
                                            ,"Bulgária"
                                            ,"Barém"
                                            ,"Burundi"
                                            ,"Benin"
                                            ,"São Bartolomeu"
                                            ,"Bermuda"
                                            ,"Brunei"
                                            ,"Bolívia"
                                            ,"Brasil"
                                            ,"Bahamas"
                                            ,"Butão"
                                            ,"Ilha Bouvet"
                                            ,"Botswana"
                                            ,"Belarus"
                                            ,"Belize"
                                            ,"Canadá"
                                            ,"Ilhas Cocos (Keeling)"
                                            ,"Congo, República Democrática do"
                                            ,"República Centro-Africana"
                                            ,"Congo, República do"
                                            ,"Suíça"
                                            ,"Costa do Marfim"
                                            ,"Ilhas Cook"
                                            ,"Chile"
                                            ,"Camarões"
                                            ,"China"
                                            ,"Colômbia"
                                            ,"Costa Rica"
                                            ,"Cuba"
                                            ,"Cabo Verde"
                                            ,"Curaçao"
                                            ,"Ilha Christmas"
                                            ,"Chipre"
                                            ,"República Tcheca"
                                            ,"Alemanha"
                                            ,"Djibuti"
                                            ,"Dinamarca"
                                            ,"Dominica"
                                            ,"República Dominicana"
                                            ,"Argélia"
                                            ,"Equador"
                                            ,"Estônia"
                                            ,"Egito"
                                            ,"Saara Ocidental"
                                            ,"Eritréia"
                                            ,"Espanha"
                                            ,"Etiópia"
                                            ,"Finlândia"
                                            ,"Fiji"
                                            ,"Ilhas Falkland (Malvinas)"
                                            ,"Micronésia, Estados Federados da"
                                            ,"Ilhas Feroe"
                                            ,"França"
                                            ,"França Metropolitana"
                                            ,"Gabão"
                                            ,"Reino Unido"
                                            ,"Grenada"
                                            ,"Geórgia"
                                            ,"Guiana Francesa"
                                            ,"Guernsey"
                                            ,"Gana"
                                            ,"Gibraltar"
                                            ,"Greenland"
                                            ,"Gâmbia"
                                            ,"Guiné"
                                            ,"Guadelupe"
                                            ,"Guiné Equatorial"
                                            ,"Grécia"
                                            ,"Geórgia do Sul e Ilhas"
                                            ,"Guatemala"
                                            ,"Guam"
                                            ,"Guiné-Bissau"
                                            ,"Guiana"
                                            ,"Hong Kong"
                                            ,"Ilhas Heard and McDonald"
                                            ,"Honduras"
                                            ,"Croácia"
                                            ,"Haiti"
                                            ,"Hungria"
                                            ,"Indonésia"
                                            ,"Irlanda"
                                            ,"Israel"
                                            ,"Ilha de Man"
                                            ,"Índia"
                                            ,"Território Britânico do Oceano Índico"
                                            ,"Iraque"
                                            ,"Irã"
                                            ,"Islândia"
                                            ,"Itália"
                                            ,"Jersey"
                                            ,"Jamaica"
                                            ,"Jordânia"
                                            ,"Japão"
                                            ,"Quênia"
                                            ,"Quirguistão"
                                            ,"Camboja"
                                            ,"Kiribati"
                                            ,"Cômoros"
                                            ,"São Cristóvão e Nevis"
                                            ,"Coreia do Norte"
                                            ,"Coreia do Sul"
                                            ,"Kuwait"
                                            ,"Ilhas Caiman"
                                            ,"Cazaquistão"
                                            ,"Laos"
                                            ,"Líbano"
                                            ,"Santa Lúcia"
                                            ,"Liechtenstein"
                                            ,"Sri Lanka"
                                            ,"Libéria"
                                            ,"Lesoto"
                                            ,"Lituânia"
                                            ,"Luxemburgo"
                                            ,"Letônia"
                                            ,"Líbia"
                                            ,"Marrocos"
                                            ,"Mônaco"
                                            ,"Moldova"
                                            ,"Montenegro"
                                            ,"Saint Martin"
                                            ,"Madagascar"
                                            ,"Ilhas Marshall"
                                            ,"Macedônia"
                                            ,"Mali"
                                            ,"Birmânia"
                                            ,"Mongólia"
                                            ,"Macao"
                                            ,"Ilhas Marianas do Norte"
                                            ,"Martinica"
                                            ,"Mauritânia"
                                            ,"Montserrat"
                                            ,"Malta"
                                            ,"Ilhas Maurício"
                                            ,"Maldivas"
                                            ,"Malawi"
                                            ,"México"
                                            ,"Malásia"
                                            ,"Moçambique"
                                            ,"Namíbia"
                                            ,"Nova Caledônia"
                                            ,"Níger"
                                            ,"Ilha Norfolk"
                                            ,"Nigéria"
                                            ,"Nicarágua"
                                            ,"Holanda"
                                            ,"Noruega"
                                            ,"Nepal"
                                            ,"Nauru"
                                            ,"Niue"
                                            ,"Nova Zelândia"
                                            ,"Omã"
                                            ,"Panamá"
                                            ,"Peru"
                                            ,"Polinésia Francesa"
                                            ,"Papua Nova Guiné"
                                            ,"Filipinas"
                                            ,"Paquistão"
                                            ,"Polônia"
                                            ,"Saint Pierre e Miquelon"
                                            ,"Ilhas Pitcairn"
                                            ,"Porto Rico"
                                            ,"Faixa de Gaza"
                                            ,"Cisjordânia"
                                            ,"Portugal"
                                            ,"Palau"
                                            ,"Paraguai"
                                            ,"Qatar"
                                            ,"Reunião"
                                            ,"Romênia"
                                            ,"Sérvia"
                                            ,"Rússia"
                                            ,"Ruanda"
                                            ,"Arábia Saudita"
                                            ,"Ilhas Salomão"
                                            ,"Seicheles"
                                            ,"Sudão"
                                            ,"Suécia"
                                            ,"Cingapura"
                                            ,"Santa Helena, Ascensão e Tristão da Cunha"
                                            ,"Eslovênia"
                                            ,"Svalbard"
                                            ,"Eslováquia"
                                            ,"Serra Leoa"
                                            ,"San Marino"
                                            ,"Senegal"
                                            ,"Somália"
                                            ,"Suriname"
                                            ,"Sudão do Sul"
                                            ,"São Tomé e Príncipe"
                                            ,"El Salvador"
                                            ,"São Martinho"
                                            ,"Síria"
                                            ,"Suazilândia"
                                            ,"Ilhas Turks e Caicos"
                                            ,"Chad"
                                            ,"Sul da França e Antártica"
                                            ,"Togo"
                                            ,"Tailândia"
                                            ,"Tadjiquistão"
                                            ,"Toquelau"
                                            ,"Timor-Leste"
                                            ,"Turcomenistão"
                                            ,"Tunísia"
                                            ,"Tonga"
                                            ,"Turquia"
                                            ,"Trinidad e Tobago"
                                            ,"Tuvalu"
                                            ,"Taiwan"
                                            ,"Tanzânia"
                                            ,"Ucrânia"
                                            ,"Uganda"
                                            ,"Ilhas Menores Distantes dos Estados Unidos"
                                            ,"Estados Unidos"
                                            ,"Uruguai"
                                            ,"Uzbequistão"
                                            ,"Santa Sé (Cidade do Vaticano)"
                                            ,"São Vicente e Granadinas"
                                            ,"Venezuela"
                                            ,"Ilhas Virgens Britânicas"
                                            ,"Ilhas Virgens Americanas"
                                            ,"Vietnã"
                                            ,"Vanuatu"
                                            ,"Ilhas Wallis e Futuna"
                                            ,"Samoa"
                                            ,"Kosovo"
                                            ,"Iêmen"
                                            ,"Maiote"
                                            ,"África do Sul"
                                            ,"Zâmbia"
                                            ,"Zimbábue"};
            });
        }

        /// <summary>
        /// Looks up a user by login through UsuarioDomain.GetUsuarioForProntMed; usuarioLogin is
        /// also passed to Execute as the model, so it is serialized to JSON and handed to
        /// AllowAccess with the method name.
        /// </summary>
        public string GetUsuarioForProntMed(string usuarioLogin)
        {
            return Execute<string>("GetUsuarioForProntMed", usuarioLogin, unit =>
            {
                try
                {
                    ProntMedUsuarioModel user = unit.GetUsuarioDomain().GetUsuarioForProntMed(usuarioLogin);
                    if (user != null)
                    {
                        // On success the ProntMedUsuarioModel itself goes into the UMessage
                        // payload with a Success type; a null result is reported as Information
                        // rather than Error, so "not found" is not treated as a failure.
                        return UMessage.SendMessage(user, Business.Utils.UMessageType.Success);
                    }
                    return UMessage.SendMessage("Usuário não encontrado no sistema SGUn.", Business.Utils.UMessageType.Information);
                }
                catch (Exception ex)
                {
                    // Unlike ConfirmaSocio, the raw exception text is sent back to the caller
                    // inside the error message.
                    return UMessage.SendMessage(ex.Message, UMessageType.Error);
                }
            });
        }

        /// <summary>
        /// Handles a PagSeguro notification callback: only "transaction" notifications are
        /// processed, and anything else returns an empty string with no changes made.
        /// </summary>
        public string GetPagSeguroNotification(PagSeguroNotificationModel data)
        {
            return Execute<string>("GetPagSeguroNotification", data, unit =>
            {
                try
                {
                    // The setting text goes through Convert.ToBoolean, so it must read "true" or
                    // "false" (in any case); other text throws, ends up in the catch below, and is
                    // reported through UError.
                    var isSandbox = Convert.ToBoolean(UAppSettings.GetSetting("PagSeguroSandBox"));
                    PagSeguroNotificationModel notification = data;
                    CobrancaDomain d = unit.GetCobrancaDomain();
                    RepCobranca repCobranca = unit.GetRepCobranca();

                    // The sandbox flag selects which PagSeguro credentials are used, and those
                    // credentials must match the environment that issued the notification code for
                    // CheckTransaction to find the transaction.
                    AccountCredentials credentials = PagSeguroConfiguration.Credentials(isSandbox);
                    // The notification itself carries only a type and a code; the transaction
                    // details are fetched from PagSeguro in the next step rather than trusted from
                    // the request body.
                    if (notification.NotificationType == "transaction")
                    {
                        //Retorna dados da transação
                        Transaction Transaction = NotificationService.CheckTransaction(credentials, notification.NotificationCode);
                        // The transaction reference is the link back to a local charge;
                        // GetCobrancaByRefPagSeguro resolves it, and the charge's payment option
                        // (boleto, credit or debit card) is read as an int so it can be cast into
                        // the model enum used below.
                        string reference = Transaction.Reference;
                        //...buscar a cobrança pela referencia
                        Cobranca cobranca = repCobranca.GetCobrancaByRefPagSeguro(reference);
                        //Boleto, Cartão de Crédito, Cartão de Débito
                        int opcaoPagamento = (int)cobranca.Pagamento.OpcaoPagamento;
                        //Salvar Notificação
                        d.SaveNotificationPagSeguro(new NotificacaoPagSeguroModel
                        {
                            CobrancaId = cobranca.Id,
                            NotificationCode = notification.NotificationCode,
                            TransactionStatus = Transaction.TransactionStatus,
                            DataRecebimento = Transaction.LastEventDate,
                            ValorRecebido = Transaction.NetAmount,
                            ValorDesconto = Transaction.DiscountAmount
                        });

                        //Baixa em cobrança
                        switch (Transaction.TransactionStatus)
                        {
                            // Before this switch, every notification for a resolved charge has
                            // already been stored through SaveNotificationPagSeguro whatever its
                            // status. Status 3 then settles the charge and status 7 cancels it,
                            // and any other status is only recorded.
                            case 3:
                                //processa pagamento da cobrança
                                ProcessarRecebimentoBoletoModel processarRecebimentoBoletoPagSeguro = new SgunModels.Models.ProcessarRecebimentoBoletoModel()
                                {
                                    CobrancaId = cobranca.Id,
                                    DataRecebimento = Transaction.LastEventDate,
                                    ValorRecebido = Transaction.NetAmount,
                                    ValorDesconto = Transaction.DiscountAmount,
                                    TipoBaixa = SgunModels.Models.EnumGlobalModel.TipoBaixa.AgenciaBancaria,
                                    OpcaoPagamento = (SgunModels.Models.EnumGlobalModel.OpcaoPagamento)opcaoPagamento,
                                    Observacao = "Baixa automática PagSeguro"
                                };
                                // Settlement is delegated to CaltevoServiceBusiness, built with
                                // the same _test flag. The net amount counts as received and the
                                // discount is recorded separately, so a transaction with a net of
                                // 95 and a discount of 5 settles with ValorRecebido 95 and
                                // ValorDesconto 5.
                                new CaltevoServiceBusiness(_test).ProcessRecebimentoBoletoOuCartao(processarRecebimentoBoletoPagSeguro);
                                break;
                            case 7:
                                //Cancela cobrança
                                CancelaCobrancaModel cobrancaModel = new CancelaCobrancaModel()
                                {
                                    Observation = "Cancelado PagSeguro",
                                    Token = cobranca.TokenCobranca,
                                    IsNotificationPagSeguro = true
                                };
                                // Cancellation goes through CancelaCobranca using the charge's own
                                // token; IsNotificationPagSeguro is set so that method can tell
                                // the request came from a PagSeguro status change.
                                CancelaCobranca(cobrancaModel);
                                break;
                        }

                    }

                    // An empty string is the success reply for every handled notification,
                    // including non-transaction types and statuses that are only recorded.
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    // Errors are collected in UError and returned via SendErrors instead of being
                    // rethrown, so Execute does not turn them into an HTTP 500.
                    UError.AddMessage(ex.Message);
                    return UMessage.SendErrors();
                }
            });
        }

        /// <summary>
        /// Asks EventoDomain for a PagSeguro session and returns its result unchanged.
        /// </summary>
        public string CreatePagSeguroSession()
        {
            return Execute<string>("CreatePagSeguroSession", null, unit =>
            {
                try
                {
                    return unit.GetEventoDomain().CreateSessionPagSeguro();
                }
                catch (Exception ex)
                {
                    // On failure the bare exception message is returned as the whole response, not
                    // wrapped by UMessage as the other operations are, so callers cannot tell an
                    // error from a session value by the response format.
                    return ex.Message;
                }
            });
        }

        #endregion

        #region Anuidade

        #region use

        /// <summary>
        /// Este método recebe o modelo filho ImportaAnuidadeSendModel, converte os dados BINARY de Model.Data para arquivo em disco, por fim passa o endereço do dados e carrega ele em um stream _File
        /// </summary>
        public string ProcessArquivoDeImportaAnuidade(ImportaAnuidadeSendModel model, string path)
        {
            // This delegate runs a lambda with a fresh UnitOfWork and cleared UError messages but
            // skips AllowAccess, so it is used only after the access-checked Execute below has
            // accepted the request. Its own unit is needed because the one from Execute is
            // disposed before the background work runs.
            var delegat = new AsyncExecute((methodName, m, func) =>
            {
                UError.ClearMessages();
                using (var u = CreateUnitOfWork())
                {
                    return func(u);
                }
            });
            bool processar = false;
            // The temporary file name comes from the current local time, with "/" and ":" replaced
            // by "-" and spaces by "_", so a text like "x/y z:w" becomes "x-y_z-w". The result is
            // computed once and shared by the write step and the background read step.
            string short_path = path + "/Arquivos/TempAnuidade/" + DateTime.Now.ToString().Replace("/", "-").Replace(" ", "_").Replace(":", "-") + ".xls";

            //Part 2
            string response = Execute<string>("ProcessArquivoDeImportaAnuidade", model.Arquivo, unit =>
            {
                // An upload whose Arquivo name matches an earlier import is refused before
                // anything is written to disk, and processar stays false, so no background work
                // starts.
                if (unit.GetRepImportaAnuidade().Where(x => x.Arquivo == model.Arquivo).Any())
                {
                    return UMessage.SendMessage("Arquivo ja foi importado anteriormente.", UMessageType.Information);
                }
                //Part 1
                using (MemoryStream ms = new MemoryStream(model.Data))
                {
                    // FileMode.Create overwrites a file of the same name, and the file is closed
                    // again before Execute returns, so the background reader can open it.
                    using (FileStream file = new FileStream(short_path, FileMode.Create, FileAccess.ReadWrite))
                        ms.WriteTo(file);
                }
                // processar is a captured local: it only becomes true when Execute granted access
                // and the file was written. A denial, a duplicate or an exception leaves it false,
                // and then the background step never runs.
                processar = true;
                return UMessage.SendSuccess("O arquivo esta sendo processado e pode demorar algumas horas, ao fim do processo será enviado uma notificação no topo da página com o resultado do processo.");
            });

            //Part 3
            if (processar)
            delegat.BeginInvoke("ProcessArquivoDeImportaAnuidade", model.Arquivo, unit =>
            {
                // Runs on the thread that BeginInvoke uses once the HTTP reply has been built. The
                // file is opened by path, and the AnuidadeDomain gets the same background unit, so
                // its reads and writes stay inside that unit.
                AnuidadeDomain d = unit.GetAnuidadeDomain();
                using (FileStream file = new FileStream(short_path, FileMode.Open, FileAccess.ReadWrite))
                {
                    // The import record is keyed by the original Arquivo name, not by the
                    // temporary file name, which is what lets the duplicate check above recognise
                    // a repeat upload.
                    d.LerArquivoImportaAnuidade(model.Arquivo, file, unit);
                }
                return "";
            }, ar =>
            {
                try
                {
                    // EndInvoke is called in the completion callback so that any exception thrown
                    // while parsing is observed. It is only written to the trace log, so the
                    // caller that already got its reply never sees it.
                    delegat.EndInvoke(ar);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            }, null);
            
            // The reply is the message from the synchronous part, sent while parsing may still be
            // running; it is null when access was denied, because Execute then returns
            // default(string).
            return response;
        }

        /// <summary>
        /// Lists imports that match the search filter: the filter model is converted to the
        /// BuscaImportaAnuidade entity shape, and the results are wrapped by UDataTable for the
        /// list response.
        /// </summary>
        public ListModel<ImportaAnuidadeModel> GetAllImportaAnuidade(ListModelWithFilter<BuscaImportaAnuidadeModel> model)
        {
            return Execute<ListModel<ImportaAnuidadeModel>>("GetAllImportaAnuidade", model, unit =>
            {
                var repImport = unit.GetRepImportaAnuidade();
                BuscaImportaAnuidade f = model.Filtro.ConvertChilds<BuscaImportaAnuidade>();

                // ToList runs the repository query first, and each row is converted to
                // ImportaAnuidadeModel in memory. UDataTable therefore works on an in-memory
                // queryable, so anything it does with 25 and the list model applies to the
                // already-loaded rows.
                return new UDataTable<ImportaAnuidadeModel, ImportaAnuidadeModel>(
                       repImport.GetImportaAnuidadeByFilter(f)
                       .ToList().Select(m => m.ConvertChilds<ImportaAnuidadeModel>())
                       .AsQueryable(), 25)
                       .GetResultModel(model, unit, true);
            });
        }
        /// <summary>
        /// Fetches one import by its id and converts it to ImportaAnuidadeModel.
        /// </summary>
        public ImportaAnuidadeModel GetImportaAnuidadeById(int model)
        {
            return Execute<ImportaAnuidadeModel>("GetImportaAnuidadeById", model, unit =>
            {
                // First throws when no row has that id; the exception is caught by Execute, which
                // sets HTTP 500 with the exception message and returns null.
                return unit.GetRepImportaAnuidade().First(x => x.Id == model).ConvertChilds<ImportaAnuidadeModel>();
            });
        }
        #endregion
        #endregion

        #region Metodos Base

        /// <summary>
        /// This service name goes to AllowAccess with each method name, so permissions are checked
        /// per service and operation pair.
        /// </summary>
        private const string _serviceName = "SgunService";

        /// <summary>
        /// When true, Execute skips reading the referer and credentials and grants access,
        /// AssertUsuarioLogado returns at once, and the flag is passed on to
        /// CaltevoServiceBusiness.
        /// </summary>
        private bool _test;

        /// <summary>
        /// Gives each background import its own UnitOfWork through the delegate above, separate
        /// from the unit that Execute creates and disposes.
        /// </summary>
        private UnitOfWork CreateUnitOfWork()
        {
            return new UnitOfWork();
        }

        /// <summary>
        /// CallerMemberName fills methodName with the calling member's name, so the permission key
        /// sent to AllowAccess matches that operation without repeating the name as a string.
        /// </summary>
        private T Execute<T>(Func<UnitOfWork, T> func, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            return Execute(methodName, null, func);
        }

        /// <summary>
        /// Behaves exactly like the overload above: same caller-name key, no model passed to the
        /// access check.
        /// </summary>
        private T UDataTable<T>(Func<UnitOfWork, T> func, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            return Execute(methodName, null, func);
        }

        /// <summary>
        /// Also forwards to Execute with the caller's name and a null model.
        /// </summary>
        private T Session<T>(Func<UnitOfWork, T> func, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            return Execute(methodName, null, func);
        }

        /// <summary>
        /// Every operation goes through here: access is checked first, then the operation runs
        /// inside a unit that is disposed afterwards, and any result the operation returns must be
        /// fully built before that disposal.
        /// </summary>
        public T Execute<T>(string methodName, object model, Func<UnitOfWork, T> func)
        {
            // Messages left from an earlier call are cleared first, because later code such as
            // ExecutaServico and the PagSeguro handler decide success from what UError holds.
            UError.ClearMessages();

            T retorno = default(T);
            try
            {
                using (var unit = new UnitOfWork())
                {
                    RepAplicacao repAplicacao = unit.GetRepAplicacao();

                    var originDomain = "";
                    string[] credentials = new string[2];

                    // Outside test mode the caller is identified by the HTTP referer and the Basic
                    // authorization header; in test mode both stay empty.
                    if (!_test)
                    {
                        originDomain = ServiceUtils.GetUrlReferer();
                        // If the header is missing or cannot be decoded, a two-element array of
                        // nulls is used instead, so the credentials[0] and credentials[1] lookups
                        // below still work and AllowAccess gets null user and password.
                        credentials = ServiceUtils.GetDecodedCredentialsForHeader("Basic") ?? new string[2];
                    }

                    // AllowAccess is evaluated before "|| _test", so even in test mode it still
                    // runs and may touch the database; the model is serialized to JSON and passed
                    // along with the service and method names.
                    if (repAplicacao.AllowAccess(originDomain, credentials[0], credentials[1], _serviceName, methodName, new object[] { JsonConvert.SerializeObject(model) }) || _test)
                    {
                        retorno = func.Invoke(unit);
                    }
                    else
                    {
                        // A denied call sets HTTP 401 with a description and never runs func, so
                        // the caller receives default(T), for example null for string results.
                        OutgoingWebResponseContext response = WebOperationContext.Current.OutgoingResponse;
                        response.StatusCode = System.Net.HttpStatusCode.Unauthorized;
                        response.StatusDescription = "Esta aplicação não tem acesso a este serviço!";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from AllowAccess or from an operation that does not catch its own
                // errors becomes HTTP 500 with the exception message as the status text; the
                // result stays default(T).
                OutgoingWebResponseContext response = WebOperationContext.Current.OutgoingResponse;
                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.StatusDescription = ex.Message;
            }

            // retorno is only assigned when func completes normally, so both failure paths above
            // return default(T).
            return retorno;
        }

        /// <summary>
        /// Wraps an operation so its data, success flag and messages come back in one ReturnModel;
        /// when salvar is true, changes are saved only if the operation left no UError errors.
        /// </summary>
        private ReturnModel ExecutaServico<T>(Func<UnitOfWork, T> act, bool salvar = false, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            return Execute(methodName, null, unit =>
            {
                T dados = act(unit);
                // If act adds an error, SaveChanges is skipped and the unit is disposed with its
                // changes pending, so nothing from that call is stored.
                if (salvar && !UError.HasErrors())
                {
                    unit.SaveChanges();
                }

                // Success is judged from UError, not from exceptions, and all collected messages
                // are joined with single spaces, so two errors "A" and "B" give Mensagem "A B" and
                // Sucesso false.
                return new ReturnModel { Sucesso = !UError.HasErrors(), Mensagem = UError.GetErrors(" "), Retorno = dados };
            });
        }

        /// <summary>
        /// Checks that the request carries a logged-in user and throws UnauthorizedAccessException
        /// when it does not; it returns normally only when the check passes.
        /// </summary>
        private void AssertUsuarioLogado()
        {
            // In test mode there is no web request context, so the check is skipped before the
            // headers are read.
            if (_test)
            {
                return;
            }

            WebHeaderCollection headers = WebOperationContext.Current.IncomingRequest.Headers;
            string guid = headers["guid"];
            string usCookie = headers["us_cookie"];
            // Both the guid and us_cookie headers must be present and non-empty; a request missing
            // either one is rejected before any database access.
            if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(usCookie))
            {
                throw new UnauthorizedAccessException("Usuário não está logado.");
            }

            using (var unit = new UnitOfWork())
            {
                RepUsuario repUsuario = unit.GetRepUsuario();
                // The cookie pair is resolved to a user id, and the next line confirms a user with
                // that id still exists, so a cookie whose user is gone is treated as not logged
                // in.
                int usuarioId = repUsuario.GetCookie(guid, usCookie).Id;
                if (!repUsuario.Any(x => x.Id == usuarioId))
                {
                    throw new UnauthorizedAccessException("Usuário não está logado.");
                }
            }
        }
        #endregion
    }
}
