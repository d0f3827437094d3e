/*
 * Drives the registration endpoints of the shared host end to end, with each test building its own
 * user and event so that runs do not collide. The helpers chain in a fixed order: NewUsuario signs
 * a user up in category 62, NewEvento creates an event with a price for that category, and
 * Inscrever registers the one in the other. Inscricao then reads the result back by login. Tests
 * go on to call the update, badge, credential, presence, paid-user and APC endpoints and check
 * their answers, at times moving dates or charge status with raw SQL to reach a branch. Message
 * answers carry a numeric type, 0 on success, and a body.
 */
using System;
using System.Linq;
using Business;
using Data.Entities.Evento;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Registrations: registrations, badges, credentials, attendance and APC activities through HTTP.
    [Collection("Host")]
    public class InscricoesJobTests
    {
        /// <summary>
        /// This non-associate category id is used both for the signed-up users and for the event's
        /// price rule, and the constructor makes sure its row exists.
        /// </summary>
        private const int Categoria = 62;
        private readonly HostFixture host;
        private readonly int beneficiario;

        public InscricoesJobTests(HostFixture host)
        {
            this.host = host;
            // xUnit builds a new instance for each test, so this seeding runs every time, and
            // INSERT OR IGNORE leaves rows that already exist untouched.
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                context.Database.ExecuteSqlCommand("INSERT OR IGNORE INTO NaoAssociado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (62, 'Médico J6b', 0, 0, 1)");
                context.Database.ExecuteSqlCommand("INSERT OR IGNORE INTO Regional (Id, Descricao) VALUES (1, 'Brasil')");
            }
            // Every test gets a fresh boleto beneficiary, which NewEvento attaches to its event.
            beneficiario = HostFixture.NewBeneficiarioBoleto();
        }

        private static string Cpf()
        {
            // Makes an 11-character login: "9" followed by a random 64-bit value taken modulo
            // 10^10 and zero-padded, so a remainder of 42 gives "90000000042".
            return "9" + (BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0) % 10000000000UL).ToString("0000000000");
        }

        /// <summary>
        /// Creates an event through sgun/AddEvento with fixed future dates and internet sign-up
        /// already open, then adds one price deadline of 300 for category 62 with TipoAssociacao 2;
        /// later tests read these values back as ValorLiquido and TipoAssociacao. vagas sets
        /// NumeroVagas and crachaEmCasa sets EntregaCrachaEmCasa.
        /// </summary>
        private int NewEvento(int vagas = 100, bool crachaEmCasa = true)
        {
            var added = host.Msg("sgun/AddEvento", new
            {
                Descricao = "Congresso J6b " + Guid.NewGuid().ToString("N").Substring(0, 8),
                DataInicial = "2027-05-01T00:00:00",
                DataFinal = "2027-05-03T00:00:00",
                DataInicialInscricoesInternet = "2026-01-01T00:00:00",
                DataFinalInscricoesInternet = "2027-04-30T00:00:00",
                DataLimiteAcompanhantes = "2027-04-30T00:00:00",
                DataLimiteEntregaCracha = "2027-04-30T00:00:00",
                EntregaCrachaEmCasa = crachaEmCasa,
                NumeroVagas = vagas,
                LocalEvento = new { Nome = "Centro", EnderecoEvento = new { Logradouro = "Av Central", Cidade = "Rio", Estado = "RJ" } },
                BeneficiariosBoletoEvento = new[] { new { BeneficiarioBoletoId = beneficiario } }
            });
            Assert.Equal(0, (int)added["type"]);
            // AddEvento returns the new id as text in the second body item, so it is parsed rather
            // than cast.
            var id = int.Parse((string)added["body"][1]);
            // The price list repeats EventoId inside each entry as well as at the top level of the
            // request.
            var prazo = host.Msg("sgun/AddEventoCategoriaPrazo", new { EventoId = id, EventoCategoriaPrazos = new[] { new { EventoId = id, Categoria = Categoria, TipoAssociacao = 2, Prazo = "2027-04-30T00:00:00", Valor = 300m } } });
            Assert.Equal(0, (int)prazo["type"]);
            return id;
        }

        /// <summary>
        /// Signs up a user under the given login through the simplified update endpoint, with one
        /// e-mail, one phone and one billing address, and returns the id parsed from the second
        /// body item.
        /// </summary>
        private int NewUsuario(string login)
        {
            var saved = host.Msg("sgun/SaveUserAtualizacaoSimplesForInscricao", new
            {
                Login = login,
                Senha = "segredo123",
                Nome = "Participante " + login,
                Sexo = "M",
                DataNascimento = "1985-05-05T00:00:00",
                NaoAssociadoId = Categoria,
                Emails = new[] { new { Descricao = login + "@test.local" } },
                Telefones = new[] { new { Tipo = 0, TelefoneDDI = "55", TelefoneDDD = "21", Numero = "999990000" } },
                Enderecos = new[] { new { Tipo = "Residencial", Logradouro = "Rua A", Numero = "1", Cidade = "Niterói", Estado = "RJ", Cep = "24000000", DeCobranca = true } }
            });
            // The whole answer is used as the assertion message, so a refusal shows the server's
            // reason.
            Assert.True((int)saved["type"] == 0, saved.ToString());
            return int.Parse((string)saved["body"][1]);
        }

        private JToken Inscricao(string login, int eventoId)
        {
            // When no registration exists, the body parses to a JSON null token, and
            // UpdateInscricaoKeepsValuesAndRemoveDeletesIt relies on that.
            return JToken.Parse(host.Post("sgun/GetInscricaoByUsuarioAndEvento", new { EventoId = eventoId, Login = login }).Item2);
        }

        private int Inscrever(int usuarioId, int eventoId)
        {
            var added = host.Msg("sgun/AddInscricao", new { UsuarioId = usuarioId, EventoId = eventoId });
            Assert.True((int)added["type"] == 0, added.ToString());
            // Unlike the save endpoints, AddInscricao returns the new registration id as the whole
            // body, as a number.
            return (int)added["body"];
        }

        [Fact]
        public void InscricaoIsAddedWithChargeAndReadBack()
        {
            var login = Cpf();
            var usuarioId = NewUsuario(login);
            var eventoId = NewEvento();

            var id = Inscrever(usuarioId, eventoId);

            var inscricao = Inscricao(login, eventoId);
            Assert.Equal(id, (int)inscricao["Id"]);
            // 300 is the price NewEvento set for category 62 with TipoAssociacao 2.
            Assert.Equal(300m, (decimal)inscricao["ValorLiquido"]);
            Assert.Equal(Categoria, (int)inscricao["UsuarioEvento"]["CategoriaAssociado"]);
            // Adding a registration also opens a charge: a token is set and StatusCobranca reads 1
            // straight after.
            Assert.False(string.IsNullOrEmpty((string)inscricao["TokenCobranca"]));
            Assert.Equal(1, (int)inscricao["StatusCobranca"]);
            // This endpoint takes the login as the raw request body, and the fresh user has
            // exactly this one registration, hence Single.
            var porLogin = JArray.Parse(host.Post("sgun/GetInscricoesByLoginUsuario", login).Item2);
            Assert.Equal(eventoId, (int)porLogin.Single()["EventoId"]);
            Assert.Contains(JArray.Parse(host.Post("sgun/GetListInscricaoByEventoId", eventoId).Item2), x => (int)x["Id"] == id);
        }

        [Fact]
        public void InscricaoIsRefusedTwiceForUnknownUserAndWhenFull()
        {
            // With one seat only, the first registration fills the event and any later user is
            // refused.
            var eventoId = NewEvento(vagas: 1);
            var usuarioId = NewUsuario(Cpf());
            Inscrever(usuarioId, eventoId);

            // A second attempt by the same user is refused, with the message in the first body
            // entry.
            Assert.Equal("Usuário ja inscrito para este evento.", (string)host.Msg("sgun/AddInscricao", new { UsuarioId = usuarioId, EventoId = eventoId })["body"][0]["Msg"]);
            Assert.Equal("Usuário inválido.", (string)host.Msg("sgun/AddInscricao", new { UsuarioId = 0, EventoId = eventoId })["body"][0]["Msg"]);
            // A different, valid user keeps the seat check apart from the duplicate check.
            var outro = NewUsuario(Cpf());
            var cheio = host.Msg("sgun/AddInscricao", new { UsuarioId = outro, EventoId = eventoId });
            Assert.Equal(-1, (int)cheio["type"]);
            Assert.Equal("Vagas esgotadas.", (string)cheio["body"][0]["Msg"]);
            // An SGE id with no matching registration gives a not-found message.
            Assert.Equal("Inscrição não existe no SGUn.", (string)host.Msg("sgun/GetCodigoInscricaoBySGEId", 987654)["body"][0]["Msg"]);
        }

        [Fact]
        public void UpdateInscricaoKeepsValuesAndRemoveDeletesIt()
        {
            var login = Cpf();
            var eventoId = NewEvento();
            var id = Inscrever(NewUsuario(login), eventoId);
            var inscricao = (JObject)Inscricao(login, eventoId);

            // The update model is rebuilt from the read-back registration with only these fields,
            // so ValorLiquido and TipoAssociacao must survive a partial model.
            var model = new JObject();
            foreach (var name in new[] { "Id", "EventoId", "UsuarioEventoId", "TokenCobranca", "TipoAssociacao", "ValorBruto", "ValorLiquido", "DataCadastro", "UsuarioEvento" })
                model[name] = inscricao[name];
            model["NecessidadeEspecial"] = "Intérprete de Libras";
            var updated = host.Msg("sgun/UpdateInscricao", model);
            Assert.Equal("Inscrição atualizada com sucesso.", (string)updated["body"]);

            var lida = JObject.Parse(host.Post("sgun/GetInscricaoById", id).Item2);
            Assert.Equal("Intérprete de Libras", (string)lida["NecessidadeEspecial"]);
            Assert.Equal(300m, (decimal)lida["ValorLiquido"]);
            Assert.Equal(2, (int)lida["TipoAssociacao"]);

            // Moving DataLimiteAcompanhantes to yesterday closes the edit window, so the next
            // update is refused and the stored NecessidadeEspecial keeps its earlier value.
            using (var unit = new UnitOfWork())
                unit.GetContext().Database.ExecuteSqlCommand("UPDATE Evento SET DataLimiteAcompanhantes = {0} WHERE Id = {1}", DateTime.Today.AddDays(-1), eventoId);
            model["NecessidadeEspecial"] = "Cadeira de rodas";
            Assert.Equal("O prazo para edição expirou.", (string)host.Msg("sgun/UpdateInscricao", model)["body"]);
            Assert.Equal("Intérprete de Libras", (string)JObject.Parse(host.Post("sgun/GetInscricaoById", id).Item2)["NecessidadeEspecial"]);

            // After removal, the lookup by login and event yields a JSON null rather than an
            // object.
            Assert.Equal(0, (int)host.Msg("sgun/RemoveInscricao", id)["type"]);
            Assert.Equal(JTokenType.Null, Inscricao(login, eventoId).Type);
        }

        [Fact]
        public void CrachaEmCasaIsChosenOnceOnlyByItsOwnerAndCredentialsAreCounted()
        {
            var eventoId = NewEvento();
            var usuarioId = NewUsuario(Cpf());
            var id = Inscrever(usuarioId, eventoId);

            // The caller must own the registration. usuarioId + 1000 is not its user, so the
            // answer is false. The owner's first request answers true and a repeat answers false,
            // leaving ReceberCrachaEmCasa set.
            Assert.Equal("false", host.Post("sgun/ReceberCrachaEmCasaForInscricaoId", new { InscricaoId = id, UsuarioId = usuarioId + 1000 }).Item2);
            Assert.Equal("true", host.Post("sgun/ReceberCrachaEmCasaForInscricaoId", new { InscricaoId = id, UsuarioId = usuarioId }).Item2);
            Assert.Equal("false", host.Post("sgun/ReceberCrachaEmCasaForInscricaoId", new { InscricaoId = id, UsuarioId = usuarioId }).Item2);
            Assert.True((bool)JObject.Parse(host.Post("sgun/GetInscricaoById", id).Item2)["ReceberCrachaEmCasa"]);

            // The id appears twice and CredenciaisRetiradas ends at 2, so each list entry adds
            // one. An id of 0 makes the call fail with type -1.
            Assert.Equal(0, (int)host.Msg("sgun/UpdateCredenciaisRetiradas", new { InscricoesIds = new[] { id, id } })["type"]);
            using (var unit = new UnitOfWork())
                Assert.Equal(2, unit.GetContext().Set<Inscricao>().Single(x => x.Id == id).CredenciaisRetiradas);
            Assert.Equal(-1, (int)host.Msg("sgun/UpdateCredenciaisRetiradas", new { InscricoesIds = new[] { 0 } })["type"]);
        }

        [Fact]
        public void PresenceIsKeptAndUnpaidInscricoesAreNotConfirmed()
        {
            var eventoId = NewEvento();
            var a = Inscrever(NewUsuario(Cpf()), eventoId);
            var b = Inscrever(NewUsuario(Cpf()), eventoId);

            // Neither registration is paid, so the list confirmation refuses them with a message.
            var naoPaga = host.Msg("sgun/ConfirmarPresenaByListInscricaoId", new[] { a, b });
            Assert.Equal("Só é possível confirmar presença para inscrições que foram pagas e que ainda não tiveram sua presença confirmada.", (string)naoPaga["body"][0]["Msg"]);
            // An empty id list is answered with a plain message body instead of an array.
            Assert.Equal("Lista de inscrições vazia.", (string)host.Msg("sgun/UpdateStatusPresenca", new int[0])["body"]);

            // These two endpoints mark presence on unpaid registrations as well, which is why both
            // reads below show PresencaEvento true.
            Assert.Equal(0, (int)host.Msg("sgun/UpdateStatusPresenca", new[] { a })["type"]);
            Assert.Equal(0, (int)host.Msg("sgun/ConfirmarPresenaByInscricaoId", b)["type"]);
            Assert.True((bool)JObject.Parse(host.Post("sgun/GetInscricaoById", a).Item2)["PresencaEvento"]);
            Assert.True((bool)JObject.Parse(host.Post("sgun/GetInscricaoById", b).Item2)["PresencaEvento"]);
        }

        [Fact]
        public void UserOfAPaidInscricaoIsListedAndOnlyAssociatesAmongThem()
        {
            var eventoId = NewEvento();
            var pagante = NewUsuario(Cpf());
            var paga = Inscrever(pagante, eventoId);
            Inscrever(NewUsuario(Cpf()), eventoId);
            // Status 3 is written straight onto the charge tied to one registration. Only that
            // registration's user is then listed as paying, and the other user is not.
            using (var unit = new UnitOfWork())
                unit.GetContext().Database.ExecuteSqlCommand("UPDATE Cobranca SET StatusCobranca = 3 WHERE TokenCobranca = (SELECT TokenCobranca FROM Inscricao WHERE Id = " + paga + ")");

            Assert.Equal(new[] { pagante }, JArray.Parse(host.Post("sgun/GetUsuariosWithInscricoesPaga", eventoId).Item2).Select(u => (int)u["Id"]));
            // Both users are in non-associate category 62, so the associates-only list is empty.
            Assert.Empty(JArray.Parse(host.Post("sgun/GetAssociadosWithInscricoesPaga", eventoId).Item2));
        }

        [Fact]
        public void ApcActivitiesAreAddedOnceAndRemoved()
        {
            int apcId, atividade1, atividade2;
            // The APC and its two activities are inserted directly into the database, and the
            // activity ids are read back in insertion order.
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                var apc = context.Set<EventoApc>().Add(new EventoApc { Cientifico = true });
                context.SaveChanges();
                apcId = apc.Id;
                context.Database.ExecuteSqlCommand("INSERT INTO ApcAtividade (Apc_Id) VALUES (" + apcId + "), (" + apcId + ")");
                var ids = context.Database.SqlQuery<int>("SELECT Id FROM ApcAtividade WHERE Apc_Id = " + apcId + " ORDER BY Id").ToList();
                atividade1 = ids[0];
                atividade2 = ids[1];
            }
            var usuarioId = NewUsuario(Cpf());

            // Posting the same user and activity twice keeps a single link, as the assertion below
            // shows.
            host.Post("sgun/AddRemoveAtividadesInscricaoAPC", new { UsuarioId = usuarioId, AtividadeId = atividade1 });
            host.Post("sgun/AddRemoveAtividadesInscricaoAPC", new { UsuarioId = usuarioId, AtividadeId = atividade1 });
            host.Post("sgun/AddRemoveAtividadesInscricaoAPC", new { UsuarioId = usuarioId, AtividadeId = atividade2 });
            var atividades = JArray.Parse(host.Post("sgun/GetAtividadesInscricaoAPC", new { UsuarioId = usuarioId, ApcId = apcId }).Item2);
            Assert.Equal(new[] { atividade1, atividade2 }, atividades.Select(x => (int)x["AtividadeId"]).OrderBy(x => x));

            // With Id set in the request, the same endpoint removes the user's link to atividade1
            // instead of adding it, which leaves only atividade2.
            host.Post("sgun/AddRemoveAtividadesInscricaoAPC", new { Id = 1, UsuarioId = usuarioId, AtividadeId = atividade1 });
            atividades = JArray.Parse(host.Post("sgun/GetAtividadesInscricaoAPC", new { UsuarioId = usuarioId, ApcId = apcId }).Item2);
            Assert.Equal(atividade2, (int)atividades.Single()["AtividadeId"]);
        }
    }
}
