/*
 * Integration tests that drive the service over HTTP through the shared host fixture, then check
 * results in the JSON replies and directly in the database through UnitOfWork. The constructor
 * seeds reference rows, and helpers create users through sgun/SaveUser, events straight in the
 * database, and the current year's dues with a slip payee. Numbers from a shared counter keep
 * logins, city names and URLs apart across tests and runs. Replies from host.Msg carry a "type"
 * code, where the tests expect 0 on success and -1 or -2 on refusal, and a "body". StatusAs sends
 * a raw request with chosen Basic credentials to see how the server answers them.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Business;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // CaltevoServiceBusiness through HTTP: client applications, regions, users and access, billing, gifts.
    [Collection("Host")]
    public class CaltevoJobTests
    {
        /// <summary>
        /// Static, so every test instance shares one counter. It is seeded from the clock's ticks
        /// modulo 10^8 so separate runs start at different values and do not reuse logins left in
        /// the database.
        /// </summary>
        private static long seq = DateTime.Now.Ticks % 100000000;
        private readonly HostFixture host;

        /// <summary>
        /// xUnit builds a new instance for each test, so this seeding runs before every test and
        /// must tolerate rows that already exist.
        /// </summary>
        public CaltevoJobTests(HostFixture host)
        {
            this.host = host;
            using (var unit = new UnitOfWork())
            {
                var db = unit.GetContext().Database;
                // INSERT OR IGNORE skips rows whose Id is already present, so repeated runs do not
                // fail on the key. Category 17 is the one marked RequerDocumento = 1, which the
                // approval and pending-document tests rely on.
                db.ExecuteSqlCommand("INSERT OR IGNORE INTO Associado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (1, 'Titular', 0, 0, 1), (17, 'Outra Federada', 1, 0, 0)");
                db.ExecuteSqlCommand("INSERT OR IGNORE INTO NaoAssociado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (1, 'Medico', 0, 0, 0)");
                db.ExecuteSqlCommand("INSERT OR IGNORE INTO Regional (Id, Descricao) VALUES (1, 'Brasil')");
                // The Guids are drawn on each run, but once row 2 exists the insert is ignored, so
                // the application keeps the tokens from its first insert.
                db.ExecuteSqlCommand("INSERT OR IGNORE INTO Aplicacao (Id, Nome, Url, TestUrl, Token, SecretToken, TestToken, TestSecretToken) VALUES (2, 'E-Carteira', 'http://ecarteira.local', 'http://ecarteira.local', '" + Guid.NewGuid() + "', '" + Guid.NewGuid() + "', '" + Guid.Empty + "', '" + Guid.Empty + "')");
            }
        }

        private static string NewCpf()
        {
            // Interlocked keeps parallel callers from getting the same number. The counter is
            // taken modulo 10^10 and padded to ten digits behind a leading 9, so the result is
            // always 11 digits. For example, 12345678 increments to 12345679 and gives
            // "90012345679".
            return "9" + (System.Threading.Interlocked.Increment(ref seq) % 10000000000).ToString("D10");
        }

        // A user signed up through sgun/SaveUser: an associate (category 1; CrmUf other than SP makes it 17) or a non-associate.
        private Tuple<int, string> NewUser(string nome, bool associado, string crmUf = "SP")
        {
            var login = NewCpf();
            var usuario = new
            {
                Login = login, Senha = "senha123", Nome = nome, Sexo = "F", DataNascimento = "1980-01-01", Crm = "123", CrmUf = crmUf,
                Emails = new[] { new { Descricao = login + "@exemplo.org" } },
                Telefones = new[] { new { Tipo = 0, TelefoneDDD = "41", Numero = "33334444" } },
                Enderecos = new[] { new { Tipo = "Residencial", Logradouro = "Rua A", Numero = "1", Bairro = "Centro", Cidade = "Curitiba", Estado = crmUf, Cep = "80000000", Pais = "Brasil" } }
            };
            // The cast to object gives both anonymous types a common type for the conditional. The
            // associate branch links category 1, and the non-associate branch links non-associate
            // type 1 with a speciality.
            object model = associado
                ? (object)new { Usuario = usuario, RelUsuarioAssociado = new { Associado = new { Id = 1 } } }
                : new { Usuario = usuario, RelNaoAssociado = new { NaoAssociado = new { Id = 1 }, Especialidade = "GO" } };
            // Passing path as null sends an explicit null for that field.
            var saved = host.Msg("sgun/SaveUser", new { model, path = (string)null });
            Assert.True((int)saved["type"] == 0, saved.ToString());
            // The sign-up reply holds the new user's id as a string at body[1]. The helper returns
            // that id together with the generated login.
            return Tuple.Create(int.Parse((string)saved["body"][1]), login);
        }

        private static int NewEvento(string descricao)
        {
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                // The event starts 20 days ahead, ends 22 days ahead, and its internet
                // registration closes on day 19, so every date lies after the test date.
                // SaveChanges fills in evento.Id.
                var evento = context.Set<Evento>().Add(new Evento { Descricao = descricao, DataCadastro = DateTime.Now, DataAtualizacao = DateTime.Now, DataInicial = DateTime.Today.AddDays(20), DataFinal = DateTime.Today.AddDays(22), DataFinalInscricoesInternet = DateTime.Today.AddDays(19) });
                context.SaveChanges();
                return evento.Id;
            }
        }

        // The HTTP status a call gets with another application's credentials.
        private HttpStatusCode StatusAs(string token, string secret, string referer, string path, object body)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + host.Port + "/" + path);
            request.Method = "POST";
            request.ContentType = "application/json";
            // The referer is the caller's registered application URL. The tests pass it alongside
            // the token pair.
            request.Referer = referer;
            // The Basic header is the Base64 of token and secret joined by a colon, encoded as
            // ASCII.
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(token + ":" + secret));
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            using (var stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            // GetResponse throws WebException for non-success statuses. The filter catches only
            // exceptions that carry an HTTP response, so a 401 comes back as a status while
            // connection failures still throw.
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                    return response.StatusCode;
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        [Fact]
        public void ApplicationRegisteredWithItsServicesIsReadBackAndOnlyThoseAreAllowed()
        {
            // The URL embeds a fresh number, so each run registers an application under its own
            // URL.
            string token = Guid.NewGuid().ToString(), secret = Guid.NewGuid().ToString(), url = "http://app" + NewCpf() + ".local";
            var saved = host.Msg("caltevo/SaveAplicacao", new { Nome = "Portal", Url = url, TestUrl = url, Token = token, SecretToken = secret });
            Assert.Equal(0, (int)saved["type"]);
            // The new application's id comes back as a string at body[1].
            var id = int.Parse((string)saved["body"][1]);

            var servico = host.Msg("caltevo/SaveAplicacaoServico", new[] { new { AplicacaoId = id, Servico = "CaltevoService", Metodo = "GetListRegional" }, new { AplicacaoId = id, Servico = "CaltevoService", Metodo = "GetServicos" } });
            Assert.Equal(0, (int)servico["type"]);
            var app = JObject.Parse(host.Post("caltevo/GetAplicacaoById", id).Item2);
            Assert.Equal("Portal", (string)app["Nome"]);
            Assert.Equal(new[] { "GetListRegional", "GetServicos" }, app["Servicos"].Select(s => (string)s["Metodo"]).OrderBy(m => m));

            // The second save lists GetServicos and GetAllAnuidade. The read-back expects exactly
            // those two, so the earlier GetListRegional is gone rather than added to.
            host.Msg("caltevo/SaveAplicacaoServico", new[] { new { AplicacaoId = id, Servico = "CaltevoService", Metodo = "GetServicos" }, new { AplicacaoId = id, Servico = "CaltevoService", Metodo = "GetAllAnuidade" } });
            app = JObject.Parse(host.Post("caltevo/GetAplicacaoById", id).Item2);
            Assert.Equal(new[] { "GetAllAnuidade", "GetServicos" }, app["Servicos"].Select(s => (string)s["Metodo"]).OrderBy(m => m));
            // The raw call with the application's own credentials reaches an allowed method, while
            // the dropped method is answered with 401.
            Assert.Equal(HttpStatusCode.OK, StatusAs(token, secret, url + "/", "caltevo/GetAllAnuidade", new { RowStart = 0 }));
            Assert.Equal(HttpStatusCode.Unauthorized, StatusAs(token, secret, url + "/", "caltevo/GetListRegional", null));

            // The service row is removed by its own Id, and the same call that succeeded before is
            // now refused.
            host.Msg("caltevo/RemoveAplicacaoServico", (int)app["Servicos"].First(s => (string)s["Metodo"] == "GetAllAnuidade")["Id"]);
            Assert.Equal(HttpStatusCode.Unauthorized, StatusAs(token, secret, url + "/", "caltevo/GetAllAnuidade", new { RowStart = 0 }));
        }

        [Fact]
        public void RegionalNeedsDescricaoAndKeepsItsCitiesUnique()
        {
            // An empty description is refused with type -1, and the message is read from
            // body[0].Msg.
            var refused = host.Msg("caltevo/SaveRegional", new { Descricao = "" });
            Assert.Equal(-1, (int)refused["type"]);
            Assert.Equal("A Descrição é obrigatório.", (string)refused["body"][0]["Msg"]);

            var id = int.Parse((string)host.Msg("caltevo/SaveRegional", new { Descricao = "Regional Sul" })["body"][1]);
            // The numeric suffixes keep city names unique across runs, so earlier rows cannot
            // collide with these.
            string a = "Cidade A" + NewCpf(), b = "Cidade B" + NewCpf(), c = "Cidade C" + NewCpf();
            Assert.Equal(0, (int)host.Msg("caltevo/SaveCidadeRegional", new[] { new { RegionalId = id, Cidade = a }, new { RegionalId = id, Cidade = b } })["type"]);
            // City a already belongs to the region, so only c is stored. The body lists the saved
            // cities after one header and the refused ones after another.
            var again = host.Msg("caltevo/SaveCidadeRegional", new[] { new { RegionalId = id, Cidade = a }, new { RegionalId = id, Cidade = c } });
            Assert.Equal(new[] { "Cidades salvas:", c, "Cidades não salvas:", a }, again["body"].Select(x => (string)x));

            var regional = JObject.Parse(host.Post("caltevo/GetRegionalById", id).Item2);
            // The read-back expects the cities in insertion order, with a appearing only once.
            Assert.Equal(new[] { a, b, c }, regional["Cidades"].Select(x => (string)x["Cidade"]));
            host.Msg("caltevo/CidadeRegionalRemove", (int)regional["Cidades"].First(x => (string)x["Cidade"] == b)["Id"]);
            regional = JObject.Parse(host.Post("caltevo/GetRegionalById", id).Item2);
            Assert.Equal(new[] { a, c }, regional["Cidades"].Select(x => (string)x["Cidade"]));

            // A text search restricted to the Id column still answers 200 with an empty list
            // instead of an error.
            var semColuna = host.Post("caltevo/GetAllRegional", new { Search = "abc", SearchCols = new[] { "Id" }, RowStart = 0 });
            Assert.Equal(HttpStatusCode.OK, semColuna.Item1);
            Assert.Empty(JObject.Parse(semColuna.Item2)["List"]);
        }

        [Fact]
        public void LoginChecksThePasswordWhileLoginByCpfAloneDoesNot()
        {
            var user = NewUser("Carla Login", true);

            var ok = host.Msg("caltevo/Login", new { UserName = user.Item2, Password = "senha123" });
            Assert.Equal(0, (int)ok["type"]);
            // The session data echoes the login used.
            Assert.Equal(user.Item2, (string)ok["body"]["sessionData"]["Login"]);
            var wrong = host.Msg("caltevo/Login", new { UserName = user.Item2, Password = "errada" });
            // A wrong password yields a message in body[0].Msg rather than a session.
            Assert.Equal("Login e/ou senha inválidos.", (string)wrong["body"][0]["Msg"]);
            // The store gives each user its own Guid and the sign-up date: two users' cookies differ.
            var segundo = host.Msg("caltevo/Login", new { UserName = NewUser("Caio Login", true).Item2, Password = "senha123" })["body"];
            Assert.NotEqual((string)segundo["guid"], (string)ok["body"]["guid"]);
            // DataInclusao is the sign-up date, and these users were created today.
            Assert.Equal(DateTime.Today, ((DateTime)ok["body"]["sessionData"]["DataInclusao"]).Date);
            // The session Guid is enough to look the user up again through
            // sgun/GetUsersByListGuid.
            var porGuid = JArray.Parse(host.Post("sgun/GetUsersByListGuid", new[] { (string)ok["body"]["sessionData"]["Guid"] }).Item2);
            Assert.Equal(user.Item1, (int)Assert.Single(porGuid)["Id"]);

            // Only the CPF is sent, with no password, and the session still belongs to that user.
            var other = host.Msg("caltevo/LoginOtherUserByCpf", user.Item2);
            Assert.Equal(0, (int)other["type"]);
            Assert.Equal(user.Item1, (int)other["body"]["sessionData"]["Id"]);
            // An unknown CPF returns type -1.
            Assert.Equal(-1, (int)host.Msg("caltevo/LoginOtherUserByCpf", "00000000000")["type"]);
        }

        [Fact]
        public void UserListByFilterSeparatesAssociadosFromNaoAssociados()
        {
            var socio = NewUser("Socio Filtro", true);
            var naoSocio = NewUser("Nao Socio Filtro", false);

            // Associacao "S" with type "1" selects associates, and "N" with "T" selects
            // non-associates. Each list must contain its own user and leave out the other.
            var socios = JArray.Parse(host.Post("caltevo/GetListUserByFilter", new { Associacao = "S", TipoAssociacaoId = "1" }).Item2);
            Assert.Contains(socios, u => (string)u["Login"] == socio.Item2);
            Assert.DoesNotContain(socios, u => (string)u["Login"] == naoSocio.Item2);
            var naoSocios = JArray.Parse(host.Post("caltevo/GetListUserByFilter", new { Associacao = "N", TipoAssociacaoId = "T" }).Item2);
            Assert.Contains(naoSocios, u => (string)u["Login"] == naoSocio.Item2);
            Assert.DoesNotContain(naoSocios, u => (string)u["Login"] == socio.Item2);
        }

        [Fact]
        public void InscricaoReleasedForAllEventsAddsOnlyTheMissingOnes()
        {
            var user = NewUser("Liberada Eventos", false);
            int a = NewEvento("Jornada A"), b = NewEvento("Jornada B");

            // The first release for event b succeeds, and repeating the same pair is answered with
            // -2.
            Assert.Equal(0, (int)host.Msg("caltevo/LiberarInscricao", new { UsuarioId = user.Item1, EventoId = b })["type"]);
            Assert.Equal(-2, (int)host.Msg("caltevo/LiberarInscricao", new { UsuarioId = user.Item1, EventoId = b })["type"]);
            // EventoId 0 releases every event. Since b was already released, the check below
            // expects each event id only once.
            Assert.Equal(0, (int)host.Msg("caltevo/LiberarInscricao", new { UsuarioId = user.Item1, EventoId = 0 })["type"]);

            using (var unit = new UnitOfWork())
            {
                var liberados = unit.GetRepUsuario().GetUsuarioById(user.Item1).EventosLiberados.Select(x => x.EventoId).ToList();
                // If any event id appeared twice, the distinct count would be smaller than the
                // full count.
                Assert.Equal(liberados.Distinct().Count(), liberados.Count);
                Assert.Contains(a, liberados);
                Assert.Contains(b, liberados);
            }
        }

        // This year's dues with a slip payee and a deadline for category 17.
        private void EnsureAnuidadeCorrente()
        {
            using (var unit = new UnitOfWork())
            {
                // Dues for the current year are created only if none exist, because earlier tests
                // or runs may already have made them.
                if (!unit.GetContext().Set<Anuidade>().Any(x => x.AnoAnuidade == DateTime.Today.Year))
                {
                    var beneficiario = unit.GetContext().Set<BeneficiarioBoleto>().Add(new BeneficiarioBoleto { CodigoBanco = "341", Agencia = "1234", ContaCorrente = "12345", DigitoContaCorrente = "6", Carteira = 109, Especie = "DM", CpfCnpj = "11222333000181", NomeTitular = "Associacao SGUN" });
                    // The payee is saved first so that its generated Id can be sent with the dues.
                    unit.GetContext().SaveChanges();
                    var added = host.Msg("sgun/AddAnuidade", new { AnoAnuidade = DateTime.Today.Year, Descricao = "Anuidade corrente", BeneficiariosBoletoAnuidade = new[] { new { BeneficiarioBoletoId = beneficiario.Id } } });
                    // Unlike sign-up, the new dues id comes back at body[0].
                    var anuidadeId = int.Parse((string)added["body"][0]);
                    // Category 17 gets a deadline 30 days ahead with a value of 100.
                    host.Msg("sgun/AddAnuidadeCategoriaPrazo", new { AnuidadeId = anuidadeId, ListCategoriaPrazo = new[] { new { AnuidadeId = anuidadeId, CategoriaAssociado = 17, Prazo = DateTime.Today.AddDays(30), ValorGarnezo = 100m } } });
                }
            }
        }

        // A member whose category needs documents, approved: the approval bills the year's dues.
        private Tuple<int, string, string> ApprovedMemberWithSlip(string nome)
        {
            EnsureAnuidadeCorrente();
            // UF "PR" places the user in category 17, which the seed marks as requiring documents.
            var user = NewUser(nome, true, "PR");
            // A null motivoReprovacao approves the documents. The same user is passed as the one
            // doing the approval.
            var approved = host.Msg("caltevo/ValidaArquivoResidente", new { usuarioId = user.Item1, motivoReprovacao = (string)null, usuarioLogadoId = user.Item1 });
            Assert.Equal("Aprovação do documento concluída com sucesso.", (string)approved["body"]);
            using (var unit = new UnitOfWork())
                return Tuple.Create(user.Item1, unit.GetContext().Set<AnuidadeGerada>().Single(x => x.UsuarioId == user.Item1).TokenCobranca, nome);
        }

        [Fact]
        public void SlipOfApprovedMemberIsIssuedAndRejectedDocumentsBlockIt()
        {
            var member = ApprovedMemberWithSlip("Dora Boleto");

            // The second-copy slip is requested by the charge token, and its HTML must carry the
            // member's name.
            var slip = host.Msg("caltevo/GenerateSegundaViaBoleto", member.Item2);
            Assert.Equal(0, (int)slip["type"]);
            Assert.Contains("Dora Boleto", (string)slip["body"]["Html"]);

            // A non-null reason turns the same call into a rejection.
            var rejected = host.Msg("caltevo/ValidaArquivoResidente", new { usuarioId = member.Item1, motivoReprovacao = "Documento ilegível", usuarioLogadoId = member.Item1 });
            Assert.Equal("Reprovação do documento concluída com sucesso.", (string)rejected["body"]);
            var blocked = host.Msg("caltevo/GenerateSegundaViaBoleto", member.Item2);
            Assert.Equal(-1, (int)blocked["type"]);
            // At least one message must start with "Documentação pendente".
            Assert.Contains(blocked["body"], m => ((string)m["Msg"]).StartsWith("Documentação pendente"));
        }

        [Fact]
        public void PaymentBySlipIsIssuedCardIsRefusedAndReceiptMarksItPaid()
        {
            var member = ApprovedMemberWithSlip("Eva Pagamento");
            var cedente = new { DataVencimento = DateTime.Today.AddDays(10), Instrucao1 = "Nao receber apos o vencimento" };
            var beneficiario = new { CodigoBanco = "341", Agencia = "4321", ContaCorrente = "54321", DigitoContaCorrente = "1", Carteira = 109, Especie = "DM", CpfCnpj = "11222333000181", NomeTitular = "Associacao SGUN" };

            // The request brings its own payee, with agency 4321, and the HTML shows that agency
            // and account, not the seeded payee's 1234.
            var boleto = JObject.Parse(host.Post("caltevo/ProcessPagamento", new { token = member.Item2, dados = new { Boleto = new { OpcaoPagamento = 1, BeneficiarioBoleto = beneficiario, CedenteBoleto = cedente } } }).Item2);
            Assert.Contains("Eva Pagamento", (string)boleto["HtmlBoleto"]);
            Assert.Contains("4321/54321-1", (string)boleto["HtmlBoleto"]);

            var cartao = new { NumeroCartao = "4111111111111111", NomePortador = "EVA", CpfPortador = "52998224725", DataVencimentoCartao = "2030-01-01", Bandeira = 1, Parcela = 1, CodigoSeguranca = "123" };
            var card = JObject.Parse(host.Post("caltevo/ProcessPagamento", new { token = member.Item2, dados = new { Cartao = new { OpcaoPagamento = 2, BeneficiarioCartao = new { Descricao = "Cielo", NumeroAfiliacao = 1006993069, ChaveAcesso = "chave" }, CedenteCartao = cartao } } }).Item2);
            // The card attempt ends with the message for invalid card data.
            Assert.Equal("Erro ao efetuar o pagamento, dados do cartão inválidos", (string)card["Mensagem"]);

            // A second slip request with the same data is made before the charge is looked up by
            // its token.
            host.Post("caltevo/ProcessPagamento", new { token = member.Item2, dados = new { Boleto = new { OpcaoPagamento = 1, BeneficiarioBoleto = beneficiario, CedenteBoleto = cedente } } });
            int cobrancaId;
            using (var unit = new UnitOfWork())
                cobrancaId = unit.GetRepCobranca().GetCobrancaByTokenCobranca(member.Item2).Id;
            // The receipt call answers with the literal "true", and the charge status becomes
            // Paga.
            Assert.Equal("true", host.Post("caltevo/ProcessRecebimentoBoletoOuCartao", new { CobrancaId = cobrancaId, Token = member.Item2 }).Item2);
            using (var unit = new UnitOfWork())
                Assert.Equal(StatusCobranca.Paga, unit.GetRepCobranca().GetCobrancaByTokenCobranca(member.Item2).StatusCobranca);
        }

        [Fact]
        public void UsersWithPendingDocumentsOrDuesAreListedAndThoseInOrderAreNot()
        {
            var emDia = ApprovedMemberWithSlip("Gil Em Dia");
            var pendente = NewUser("Hugo Documento Pendente", true, "PR");
            // A delegate, so each assertion re-queries the list and sees the state at that moment.
            Func<JToken> pendentes = () => JObject.Parse(host.Post("caltevo/GetListUsuariosComPendencia", null).Item2)["Usuarios"];
            // An approved member whose dues are still unpaid appears in the list.
            Assert.Contains(pendentes(), u => (int)u["Id"] == emDia.Item1);
            using (var unit = new UnitOfWork())
            {
                // Include loads the related Cobranca so its status can be set to paid directly in
                // the database.
                unit.GetContext().Set<AnuidadeGerada>().Include("Cobranca").Single(x => x.UsuarioId == emDia.Item1).Cobranca.StatusCobranca = StatusCobranca.Paga;
                unit.GetContext().SaveChanges();
            }

            // A category 17 user who was never approved is listed through pending documents.
            Assert.Contains(pendentes(), u => (int)u["Id"] == pendente.Item1 && (string)u["Nome"] == "Hugo Documento Pendente");
            Assert.DoesNotContain(pendentes(), u => (int)u["Id"] == emDia.Item1);
            // Rejecting the paid member's documents brings that member back onto the list.
            host.Msg("caltevo/ValidaArquivoResidente", new { usuarioId = emDia.Item1, motivoReprovacao = "Documento ilegível", usuarioLogadoId = emDia.Item1 });
            Assert.Contains(pendentes(), u => (int)u["Id"] == emDia.Item1);
        }

        [Fact]
        public void RegistrationInCategoryThatGivesDuesMakesTheUserAnAssociate()
        {
            EnsureAnuidadeCorrente();
            var user = NewUser("Fabi Brinde", false, "PR");
            var token = "tok-brinde-" + NewCpf();
            var eventoId = NewEvento("Congresso Brinde");
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                // Category 1 associates registering for this event before the deadline are marked
                // as earning dues.
                context.Set<EventoCategoriaPrazo>().Add(new EventoCategoriaPrazo { EventoId = eventoId, Categoria = 1, TipoAssociacao = TipoAssociacaoE.Associado, Prazo = DateTime.Today.AddDays(10), GanhaAnuidade = true });
                // The event user is linked to the sign-up user only through the login.
                var usuarioEvento = context.Set<UsuarioEvento>().Add(new UsuarioEvento { Guid = Guid.NewGuid(), LoginUsuario = user.Item2, Nome = "Fabi Brinde", TipoAssociacao = TipoAssociacaoE.Associado });
                // The event user is saved first so that its generated Id exists for the
                // registration row.
                context.SaveChanges();
                context.Set<Inscricao>().Add(new Inscricao { EventoId = eventoId, UsuarioEventoId = usuarioEvento.Id, CategoriaAssociado = 1, TipoAssociacao = TipoAssociacaoE.Associado, DataCadastro = DateTime.Now, TokenCobranca = token });
                context.SaveChanges();
            }

            // The call returns the id of the user it granted dues to, as text. The unit argument
            // is sent as an empty object.
            Assert.Equal(user.Item1.ToString(), host.Post("caltevo/GenerateAnuidadeBrindeToInscricaoByToken", new { unit = new { }, tokenCobranca = token }).Item2);
            using (var unit = new UnitOfWork())
                Assert.Contains(unit.GetRepUsuario().GetUsuarioById(user.Item1).RelUsuarioAssociado, r => r.DataFim == null && r.AssociadoId == 17);
            // A repeated call with the same token returns "0", and so does an unknown token.
            Assert.Equal("0", host.Post("caltevo/GenerateAnuidadeBrindeToInscricaoByToken", new { unit = new { }, tokenCobranca = token }).Item2);
            Assert.Equal("0", host.Post("caltevo/GenerateAnuidadeBrindeToInscricaoByToken", new { unit = new { }, tokenCobranca = "nao-existe" }).Item2);
        }
    }
}
