/*
 * Exercises supporting records through the shared host. Each test posts to the service, reads the
 * answer from the Msg envelope or the raw body, and checks stored rows directly through
 * UnitOfWork. Helpers make unique names and users, and build the cookie the service reads to know
 * who is calling. Notification calls depend on that cookie, and donations are tried with and
 * without a local SMTP server to see how the email flag is kept. Random CPFs, CNPJs and logins
 * keep runs from colliding in the shared store.
 */
using System;
using System.Linq;
using Business;
using Business.Utils;
using Data.Entities;
using Data.Entities.Caderno;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Supporting records: colleges, notifications, donations, notebook protocols, mobile devices, imports, terms.
    [Collection("Host")]
    public class CadastrosJobTests
    {
        private readonly HostFixture host;

        public CadastrosJobTests(HostFixture host)
        {
            this.host = host;
        }

        private static string Unique(string name)
        {
            // Appends the first 8 hex digits of a new Guid, e.g. "Escola 1a2b3c4d", so that a
            // later search on the name matches one row.
            return name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static Usuario NovoUsuario(string nome)
        {
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                // The login is a random nine-digit number plus "02", and a fresh Guid is set
                // because the cookie is built from it. The returned entity keeps the Id that
                // SaveChanges assigned.
                var usuario = context.Set<Usuario>().Add(new Usuario { Guid = Guid.NewGuid(), Login = new Random().Next(100000000, 999999999).ToString() + "02", Nome = nome, DataNascimento = new DateTime(1980, 1, 1), DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now });
                context.SaveChanges();
                return usuario;
            }
        }

        private static string Cookie(Usuario usuario)
        {
            // The Guid is encoded under the Keyword setting, and the user part is encoded with
            // that same Guid as key, so both must come from one Usuario.
            var guid = Cripto.XoftEncode(usuario.Guid.ToString(), UAppSettings.GetSetting("Keyword"));
            var userCookie = Cripto.XoftEncode(JsonConvert.SerializeObject(new RepUsuario.CookieUser(usuario.Id)), usuario.Guid.ToString());
            return JsonConvert.SerializeObject(new { guid = guid, us_cookie = userCookie });
        }

        [Fact]
        public void CollegeIsSavedAndFoundById()
        {
            var nome = Unique("Faculdade de Medicina");
            var saved = host.Msg("sgun/SaveFaculdade", new { Descricao = nome, DescricaoAbreviada = "FM", Cidade = "Recife", Estado = "PE" });
            Assert.Equal(0, (int)saved["type"]);
            // On success, body[1] carries the new id.
            var id = int.Parse((string)saved["body"][1]);

            var lida = JObject.Parse(host.Post("sgun/GetFaculdadeById", id).Item2);
            Assert.Equal(nome, (string)lida["Descricao"]);
            Assert.Equal("PE", (string)lida["Estado"]);
            // A search on the unique name returns this college alone.
            var busca = JObject.Parse(host.Post("sgun/GetAllFaculdades", new { Search = nome, SortCol = "Descricao", SortDir = "asc" }).Item2);
            Assert.Equal(id, (int)busca["List"].Single()["Id"]);
        }

        [Fact]
        public void CollegeWithoutNamesIsRefusedAndAnUpdateKeepsTheNewValues()
        {
            // With both names empty, the save is refused with one message per missing name, two in
            // all.
            var vazio = host.Msg("sgun/SaveFaculdade", new { Descricao = "", DescricaoAbreviada = "" });
            Assert.Equal(-1, (int)vazio["type"]);
            Assert.Equal(2, vazio["body"].Count());

            var id = int.Parse((string)host.Msg("sgun/SaveFaculdade", new { Descricao = Unique("Escola"), DescricaoAbreviada = "E" })["body"][1]);
            var novoNome = Unique("Escola Paulista");
            // Saving with an Id updates the row. A later update that blanks Descricao is refused
            // and leaves the stored values unchanged.
            Assert.Equal(0, (int)host.Msg("sgun/SaveFaculdade", new { Id = id, Descricao = novoNome, DescricaoAbreviada = "EPM", Cidade = "São Paulo", Estado = "SP" })["type"]);
            Assert.Equal(-1, (int)host.Msg("sgun/SaveFaculdade", new { Id = id, Descricao = "", DescricaoAbreviada = "EPM" })["type"]);

            var lida = JObject.Parse(host.Post("sgun/GetFaculdadeById", id).Item2);
            Assert.Equal(novoNome, (string)lida["Descricao"]);
            Assert.Equal("EPM", (string)lida["DescricaoAbreviada"]);
        }

        [Fact]
        public void NotificationsBelongToTheCookieUserAndAreReadUpToTheLastUpdate()
        {
            var usuario = NovoUsuario("Notificada");
            var outro = NovoUsuario("Outra");
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                var eu = context.Set<Usuario>().Find(usuario.Id);
                // Two notices go to this user and one to another user, who must never show up in
                // this user's lists.
                var antiga = context.Set<Notificacao>().Add(new Notificacao { Descricao = "Antiga", Usuario = eu });
                context.Set<Notificacao>().Add(new Notificacao { Descricao = "Recente", Usuario = eu });
                context.Set<Notificacao>().Add(new Notificacao { Descricao = "De outro", Usuario = context.Set<Usuario>().Find(outro.Id) });
                context.SaveChanges();
                // The store dates a notice when it is added: the old one is dated back by hand.
                context.Database.ExecuteSqlCommand("UPDATE Notificacao SET DataCadastro = {0} WHERE Id = {1}", new DateTime(2026, 1, 10), antiga.Id);
            }
            var cookie = Cookie(usuario);

            // Only this user's notices come back, newest first: the one stamped today, then the
            // back-dated one.
            var ultimas = JArray.Parse(host.Post("sgun/GetLastNotificacoes", cookie).Item2);
            Assert.Equal(new[] { "Recente", "Antiga" }, ultimas.Select(n => (string)n["Descricao"]));
            Assert.Equal(DateTime.Today, ((DateTime)ultimas[0]["DataCadastro"]).Date);

            // Marks as read the notices dated up to UltimaAtualizacao. The back-dated notice falls
            // before that moment, and the one stamped today falls after it.
            Assert.Equal(0, (int)host.Msg("sgun/ReadAllNotificacoes", new { UserCookie = cookie, UltimaAtualizacao = new DateTime(2026, 2, 1) })["type"]);
            var todas = JObject.Parse(host.Post("sgun/GetAllNotificacoes", new { Filtro = new { userCookie = cookie } }).Item2)["List"];
            Assert.True((bool)todas.Single(n => (string)n["Descricao"] == "Antiga")["Lida"]);
            Assert.False((bool)todas.Single(n => (string)n["Descricao"] == "Recente")["Lida"]);

            // After the recent notice is deleted, only the old one remains.
            Assert.Equal(0, (int)host.Msg("sgun/DeleteNotificacao", (int)todas.Single(n => (string)n["Descricao"] == "Recente")["Id"])["type"]);
            Assert.Equal("Antiga", (string)JArray.Parse(host.Post("sgun/GetLastNotificacoes", cookie).Item2).Single()["Descricao"]);
        }

        [Fact]
        public void DonationNeedsARegionalOrAPickUpAddress()
        {
            var cpf = new Random().Next(100000000, 999999999).ToString() + "03";
            // TipoDoacao 1 with no regional is refused with a single message.
            var semRegional = host.Msg("sgun/SaveDoacao", new { Nome = "Maria", Cpf = cpf, Email = "maria@example.com", TipoDoacao = 1 });
            Assert.Equal("A seleção de uma regional para entrega é obrigatória.", (string)semRegional["body"].Single()["Msg"]);

            // TipoDoacao 2 with a pick-up address is saved, stored as RetirarNoLocal with the
            // address attached.
            var retirada = host.Msg("sgun/SaveDoacao", new { Nome = "Maria", Cpf = cpf, Email = "maria@example.com", TipoDoacao = 2, EnderecoRetirada = new { Logradouro = "Rua C", Numero = "5", PontoReferencia = "Padaria", Bairro = "Centro", Cidade = "Campinas", Estado = "SP", Cep = "13000000" } });
            Assert.Equal(0, (int)retirada["type"]);
            using (var unit = new UnitOfWork())
            {
                var doacao = unit.GetContext().Set<Data.Entities.AcaoSocial.Doacao>().Include("EnderecoRetirada").Single(d => d.Cpf == cpf);
                Assert.Equal("Campinas", doacao.EnderecoRetirada.Cidade);
                Assert.Equal(Data.Entities.AcaoSocial.TipoDoacao.RetirarNoLocal, doacao.TipoDoacao);
            }
        }

        // A one-message SMTP server on the App.config address (127.0.0.1:2525) for the time of a call.
        private static void WithSmtpServer(Action call)
        {
            // Listens on loopback port 2525 and serves a single connection on a background task.
            // Stop in finally frees the port even when the call throws.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 2525);
            listener.Start();
            System.Threading.Tasks.Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var reader = new System.IO.StreamReader(client.GetStream()))
                using (var writer = new System.IO.StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    // Acts as a minimal SMTP server: it greets with 220 and answers every command
                    // with 250, except QUIT, which gets 221. After DATA it replies 354 and reads
                    // lines up to the lone "." that ends the message; the loop's step then answers
                    // that "." with 250, which accepts the message.
                    writer.WriteLine("220 localhost");
                    for (string line; (line = reader.ReadLine()) != null; writer.WriteLine(line.StartsWith("QUIT") ? "221 bye" : "250 ok"))
                        if (line.StartsWith("DATA"))
                            for (writer.WriteLine("354 go"); (line = reader.ReadLine()) != null && line != ".";) { }
                }
            });
            try { call(); }
            finally { listener.Stop(); }
        }

        [Fact]
        public void DonationEmailIsMarkedSentOnlyWhenTheServerTakesIt()
        {
            string semServidor = new Random().Next(100000000, 999999999).ToString() + "04", comServidor = new Random().Next(100000000, 999999999).ToString() + "05";
            Func<string, object> doacao = cpf => new { Nome = "Rita", Cpf = cpf, Email = "rita@example.com", TipoDoacao = 2, EnderecoRetirada = new { Logradouro = "Rua D", Numero = "7", PontoReferencia = "Praça", Bairro = "Centro", Cidade = "Santos", Estado = "SP", Cep = "11000000" } };
            // Both saves succeed, and the email outcome shows only in EmailEnviado: false with no
            // server listening, true when the fake server took the message.
            Assert.Equal(0, (int)host.Msg("sgun/SaveDoacao", doacao(semServidor))["type"]);
            WithSmtpServer(() => Assert.Equal(0, (int)host.Msg("sgun/SaveDoacao", doacao(comServidor))["type"]));

            using (var unit = new UnitOfWork())
            {
                Assert.False(unit.GetContext().Set<Data.Entities.AcaoSocial.Doacao>().Single(d => d.Cpf == semServidor).EmailEnviado);
                Assert.True(unit.GetContext().Set<Data.Entities.AcaoSocial.Doacao>().Single(d => d.Cpf == comServidor).EmailEnviado);
            }
        }

        [Fact]
        public void NotebookProtocolChecksTheCompanyAndItsRequiredFields()
        {
            // Eight random digits plus 000199 give a 14-digit CNPJ unique to this run.
            var cnpj = new Random().Next(10000000, 99999999).ToString() + "000199";
            using (var unit = new UnitOfWork())
            {
                unit.GetContext().Set<EmpresaCaderno>().Add(new EmpresaCaderno { Cnpj = cnpj, NomeFantasia = "Lab Vida", RazaoSocial = "Laboratório Vida Ltda" });
                unit.GetContext().SaveChanges();
            }
            // A known CNPJ answers the trade name, then the legal name; an unknown one answers
            // type -2.
            Assert.Equal(new[] { "Lab Vida", "Laboratório Vida Ltda" }, host.Msg("sgun/GetEmpresaCadernoByCnpj", cnpj)["body"].Select(x => (string)x));
            Assert.Equal(-2, (int)host.Msg("sgun/GetEmpresaCadernoByCnpj", "00000000000000")["type"]);

            // A complete protocol is saved, and the answer echoes pathCaderno. A model with only
            // the CNPJ is refused with field messages, the cell phone among them.
            var salvo = host.Msg("sgun/SaveProtocoloCaderno", new { model = new { EmpresaCnpj = cnpj, EmpresaNome = "Lab Vida", EmpresaRazaoSocial = "Laboratório Vida Ltda", ResponsavelNome = "Carla", ResponsavelSobreNome = "Souza", Cargo = "Gerente", Email = "carla@vida.example", Telefone = "1133334444", Celular = "11999998888" }, pathCaderno = "/cadernos/vida.pdf" });
            Assert.Equal("/cadernos/vida.pdf", (string)salvo["body"]);
            var incompleto = host.Msg("sgun/SaveProtocoloCaderno", new { model = new { EmpresaCnpj = cnpj }, pathCaderno = "x" });
            Assert.Contains("O celular é obrigatório", incompleto["body"].Select(m => (string)m["Msg"]));
        }

        [Fact]
        public void DeviceDataAndCalendarPermissionAreKeptForTheUser()
        {
            var usuario = NovoUsuario("Mobile");
            // Saves the device token, then the calendar permission and the lesson notice minutes.
            // Pushing to the user's Guid also answers type 0.
            Assert.Equal(0, (int)host.Msg("sgun/SaveDeviceData", new { UsuarioId = usuario.Id, DeviceToken = "tok-" + usuario.Id, SistemaOperacional = 1 })["type"]);
            Assert.Equal(0, (int)host.Msg("sgun/UpdatePermissaoCalendario", new { UsuarioId = usuario.Id, PermitirCalendario = false, NotificacaoAula = 30 })["type"]);
            Assert.Equal(0, (int)host.Msg("sgun/SendPushNotification", new { UsuarioSgunGuid = usuario.Guid.ToString(), Text = "Olá", Titulo = "Aviso" })["type"]);

            using (var unit = new UnitOfWork())
            {
                var mobile = unit.GetContext().Set<Usuario>().Include("UsuarioMobile").Single(u => u.Id == usuario.Id).UsuarioMobile;
                Assert.Equal("tok-" + usuario.Id, mobile.DeviceToken);
                Assert.False(mobile.PermitirCalendario);
                Assert.Equal(30, mobile.NotificacaoAula);
            }

            // This user has no mobile row yet, and the permission update creates one with the
            // given values.
            var semMobile = NovoUsuario("Sem Mobile");
            Assert.Equal(0, (int)host.Msg("sgun/UpdatePermissaoCalendario", new { UsuarioId = semMobile.Id, PermitirCalendario = false, NotificacaoAula = 30 })["type"]);
            using (var unit = new UnitOfWork())
            {
                var criado = unit.GetContext().Set<Usuario>().Include("UsuarioMobile").Single(u => u.Id == semMobile.Id).UsuarioMobile;
                Assert.False(criado.PermitirCalendario);
                Assert.Equal(30, criado.NotificacaoAula);
            }
        }

        [Fact]
        public void BloodTypeImportTranslatesCodesAndCleansCrms()
        {
            var crm = new Random().Next(100000, 999999).ToString();
            // The leading letter of each CRM is stripped on import ("B" + crm is stored as crm),
            // and the codes are translated: 2 to AB, 4 to O. A non-empty batch answers "true" and
            // an empty one answers "false".
            Assert.Equal("true", host.Post("sgun/ImportarTipoSanguineoLote", new[] { new { CrmSolicitante = "B" + crm, CrmRecepcao = "B1", CodAboRec = 2, CodAboSol = 4 } }).Item2);
            Assert.Equal("false", host.Post("sgun/ImportarTipoSanguineoLote", new object[0]).Item2);

            using (var unit = new UnitOfWork())
            {
                var importado = unit.GetContext().Set<Data.Entities.Global.ImportTipoSanguineo>().Single(x => x.CrmSolicitante == crm);
                Assert.Equal("AB", importado.AboRec);
                Assert.Equal("O", importado.AboSol);
            }
        }

        [Fact]
        public void TermsAndPrivacyPolicyComeFromTheApplication()
        {
            using (var unit = new UnitOfWork())
            {
                // Texts are looked up by application id and type; an application with none answers
                // JSON null.
                unit.GetContext().Set<HtmlContent>().Add(new HtmlContent { ApplicationId = 4242, Tipo = "TermoDeUso", Conteudo = "<p>Termos</p>" });
                unit.GetContext().Set<HtmlContent>().Add(new HtmlContent { ApplicationId = 4242, Tipo = "PoliticaDePrivacidade", Conteudo = "<p>Privacidade</p>" });
                unit.GetContext().SaveChanges();
            }
            Assert.Equal("<p>Termos</p>", (string)JObject.Parse(host.Post("sgun/GetTermosUso", 4242).Item2)["Conteudo"]);
            Assert.Equal("<p>Privacidade</p>", (string)JObject.Parse(host.Post("sgun/GetPoliticaPrivacidade", 4242).Item2)["Conteudo"]);
            Assert.Equal("null", host.Post("sgun/GetTermosUso", 4243).Item2);
        }

        [Fact]
        public void ChildTestIsLoadedByItsIdAndAnUnknownIdAnswersNull()
        {
            Data.Entities.Global.EDISTeste teste;
            using (var unit = new UnitOfWork())
            {
                // An empty test row is enough. Loading an id 1000 past it answers JSON null.
                teste = unit.GetContext().Set<Data.Entities.Global.EDISTeste>().Add(new Data.Entities.Global.EDISTeste());
                unit.GetContext().SaveChanges();
            }
            Assert.Equal(teste.Id, (int)JObject.Parse(host.Post("sgun/CarregarTesteInfantil", teste.Id).Item2)["Id"]);
            Assert.Equal("null", host.Post("sgun/CarregarTesteInfantil", teste.Id + 1000).Item2);
        }

        [Fact]
        public void AcoTestAnswersOnlyWithTheServiceKeyAndFlagsAnInvalidCpf()
        {
            Data.Entities.Global.Aco valido, invalido, semAjuda;
            using (var unit = new UnitOfWork())
            {
                var testes = unit.GetContext().Set<Data.Entities.Global.Aco>();
                // Two tests share a valid CPF and one has an invalid CPF. The first and third
                // tests get one answer each, and the second gets none.
                valido = testes.Add(new Data.Entities.Global.Aco { CPF = "52998224725", Nome = Unique("Aco"), DataHoraInicioTeste = DateTime.Today, DataHoraTerminoTeste = DateTime.Today, SessionDateCreated = DateTime.Today });
                invalido = testes.Add(new Data.Entities.Global.Aco { CPF = "12345678900", Nome = Unique("Aco"), DataHoraInicioTeste = DateTime.Today, DataHoraTerminoTeste = DateTime.Today, SessionDateCreated = DateTime.Today });
                semAjuda = testes.Add(new Data.Entities.Global.Aco { CPF = "52998224725", Nome = Unique("Aco"), DataHoraInicioTeste = DateTime.Today, DataHoraTerminoTeste = DateTime.Today, SessionDateCreated = DateTime.Today });
                unit.GetContext().SaveChanges();
                unit.GetContext().Set<Data.Entities.Global.AcoResultado>().Add(new Data.Entities.Global.AcoResultado { AcoId = valido.Id, Resposta = "5B", Quesito = "Vestir-se" });
                unit.GetContext().Set<Data.Entities.Global.AcoResultado>().Add(new Data.Entities.Global.AcoResultado { AcoId = semAjuda.Id, Resposta = "1A", Quesito = "Comer" });
                unit.GetContext().SaveChanges();
            }
            // The key is read from the app settings and is the value the service expects in chave.
            var chave = UAppSettings.GetSetting("SIGUH_WSaude_ACO_KEY");

            // A wrong key answers with MsgErro and null results rather than an HTTP error.
            var recusado = JObject.Parse(host.Post("sgun/WSGestaoRespondeAco", new { chave = "errada", idtest = valido.Id, linhas = 1 }).Item2);
            Assert.Equal("Chave inválida", (string)recusado["MsgErro"]);
            Assert.Equal(JTokenType.Null, recusado["RegisterArrayResults"].Type);

            // With the right key and one line, RegisterArrayResults is a single object holding the
            // Quesito and the answer code translated to text.
            var resposta = JObject.Parse(host.Post("sgun/WSGestaoRespondeAco", new { chave, idtest = valido.Id, linhas = 1 }).Item2);
            Assert.Equal(1, (int)resposta["QtdTotal"]);
            Assert.Equal("Vestir-se", (string)resposta["RegisterArrayResults"]["Quesito"]);
            Assert.Equal("5-Com ajuda técnica (especifica)", (string)resposta["RegisterArrayResults"]["Resposta"]);

            // An invalid CPF is reported in MensagemErro; the text ends with a space and must
            // match exactly.
            var cpfInvalido = JObject.Parse(host.Post("sgun/WSGestaoRespondeAco", new { chave, idtest = invalido.Id, linhas = 1 }).Item2);
            Assert.Equal("CPF Invalido ", (string)cpfInvalido["RegisterArrayResults"]["MensagemErro"]);

            var poucaDificuldade = JObject.Parse(host.Post("sgun/WSGestaoRespondeAco", new { chave, idtest = semAjuda.Id, linhas = 1 }).Item2);
            Assert.Equal("Pouca dificuldade-Sem ajuda", (string)poucaDificuldade["RegisterArrayResults"]["Resposta"]);
            // An unknown test id still answers 200, with a total of zero.
            var inexistente = host.Post("sgun/WSGestaoRespondeAco", new { chave, idtest = semAjuda.Id + 1000, linhas = 1 });
            Assert.Equal(System.Net.HttpStatusCode.OK, inexistente.Item1);
            Assert.Equal(0, (int)JObject.Parse(inexistente.Item2)["QtdTotal"]);
        }
    }
}
