/*
 * Drives the event operations of the running service end to end through HostFixture, posting JSON
 * and inspecting the JSON answers. A few setup steps write straight to the database through
 * UnitOfWork. The constructor seeds category 61 in both the associate and non-associate tables and
 * creates a fresh payee. Helpers build an event with fixed dates and that payee, read an event
 * back, add one deadline and insert a present registration. Each answer is read as a type code and
 * a body: 0 is expected on success, and -1 or 2 on refusal.
 */
using System;
using System.Linq;
using Business;
using Data.Entities.Evento;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Events: events, deadlines per category, places, papers and certificates through HTTP.
    [Collection("Host")]
    public class EventosJobTests
    {
        private readonly HostFixture host;
        /// <summary>
        /// The payee created for this test instance. NewEvento attaches it, and several tests
        /// compare against it.
        /// </summary>
        private readonly int beneficiario;

        public EventosJobTests(HostFixture host)
        {
            this.host = host;
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                // xUnit builds a new instance for each test, so this runs before every test.
                // INSERT OR IGNORE keeps the seeding from failing once the rows with id 61 already
                // exist.
                context.Database.ExecuteSqlCommand("INSERT OR IGNORE INTO Associado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (61, 'Residente J6', 0, 0, 0)");
                // The same id 61 in the non-associate table gives a second category name, which
                // the group test tells apart by association type.
                context.Database.ExecuteSqlCommand("INSERT OR IGNORE INTO NaoAssociado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (61, 'Estudante J6', 0, 0, 0)");
            }
            // Each test gets its own payee, so the payee assertions cannot see one left by another
            // test.
            beneficiario = HostFixture.NewBeneficiarioBoleto();
        }

        private static string Unique(string name)
        {
            // Appends the first eight hex digits of a new GUID, so names stay distinct in the
            // shared database. The filter test relies on this to match exactly one event.
            return name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private int NewEvento(string descricao, object locais = null)
        {
            // The event runs in May 2027, with online registration open from 2026 to the end of
            // April 2027. It has 100 vacancies, a CNA score of 10 and the fixture payee at a
            // discount of 5. Passing a list of places turns on multiple-address mode.
            var added = host.Msg("sgun/AddEvento", new
            {
                Descricao = descricao,
                DataInicial = "2027-05-01T00:00:00",
                DataFinal = "2027-05-03T00:00:00",
                DataInicialInscricoesInternet = "2026-01-01T00:00:00",
                DataFinalInscricoesInternet = "2027-04-30T00:00:00",
                NumeroVagas = 100,
                PontuacaoCna = 10,
                MultiplosEnderecos = locais != null,
                EnderecosMultiplos = locais,
                LocalEvento = new { Nome = "Centro de Convenções", EnderecoEvento = new { Logradouro = "Rua X", Cidade = "Recife", Estado = "PE" } },
                BeneficiariosBoletoEvento = new[] { new { BeneficiarioBoletoId = beneficiario, Desconto = 5 } }
            });
            Assert.Equal(0, (int)added["type"]);
            // The new id comes back as a string in the second slot of the body.
            return int.Parse((string)added["body"][1]);
        }

        private JObject Evento(int id)
        {
            // Returns the raw event JSON. Item2 is the response body, whatever the status.
            return JObject.Parse(host.Post("sgun/GetEventoByIdWithoutInscricao", id).Item2);
        }

        private JToken Prazo(int eventoId, int categoria, int tipo, string prazo, decimal valor)
        {
            // Wraps the single deadline in the list the operation takes. It returns the msg, so
            // the caller can check refusals as well as successes.
            return host.Msg("sgun/AddEventoCategoriaPrazo", new { EventoId = eventoId, EventoCategoriaPrazos = new[] { new { EventoId = eventoId, Categoria = categoria, TipoAssociacao = tipo, Prazo = prazo, Valor = valor } } });
        }

        private static int Participante(int eventoId, string login, string nome)
        {
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                // Writes the registration straight to the database, already marked present, for
                // category 61 as an associate in Olinda. The certificate and open-event tests use
                // it to get a present participant.
                var inscricao = context.Set<Inscricao>().Add(new Inscricao
                {
                    EventoId = eventoId,
                    UsuarioEvento = new UsuarioEvento { LoginUsuario = login, Nome = nome, CategoriaAssociado = 61, TipoAssociacao = TipoAssociacaoE.Associado, EnderecoEvento = new EnderecoEvento { Cidade = "Olinda", Estado = "PE" } },
                    DataCadastro = DateTime.Now,
                    PresencaEvento = true
                });
                context.SaveChanges();
                return inscricao.Id;
            }
        }

        [Fact]
        public void EventoIsAddedWithPlaceAndPayeeAndReadBack()
        {
            var descricao = Unique("Congresso");
            var id = NewEvento(descricao);

            var evento = Evento(id);
            Assert.Equal(descricao, (string)evento["Descricao"]);
            Assert.Equal("Recife", (string)evento["LocalEvento"]["EnderecoEvento"]["Cidade"]);
            Assert.Equal(beneficiario, (int)evento["BeneficiariosBoletoEvento"].Single()["BeneficiarioBoletoId"]);
            Assert.Equal(5, (int)evento["BeneficiariosBoletoEvento"].Single()["Desconto"]);

            // A second event is still accepted without a score, place or discount and with an
            // empty place list, and it keeps its 100 vacancies.
            var unico = host.Msg("sgun/AddEvento", new { Descricao = Unique("Palestra"), DataInicial = "2027-05-01T00:00:00", DataFinal = "2027-05-03T00:00:00", DataInicialInscricoesInternet = "2026-01-01T00:00:00", DataFinalInscricoesInternet = "2027-04-30T00:00:00", NumeroVagas = 100, MultiplosEnderecos = false, EnderecosMultiplos = new object[0], BeneficiariosBoletoEvento = new[] { new { BeneficiarioBoletoId = beneficiario } } });
            Assert.Equal(100, (int)Evento(int.Parse((string)unico["body"][1]))["NumeroVagas"]);
        }

        [Fact]
        public void EventoWithoutNameIsNotAddedAndFilterFindsOnlyTheNamedOne()
        {
            var answer = host.Msg("sgun/AddEvento", new { Descricao = "", DataInicial = "2027-05-01T00:00:00", DataFinal = "2027-05-03T00:00:00", DataInicialInscricoesInternet = "2026-01-01T00:00:00", DataFinalInscricoesInternet = "2027-04-30T00:00:00", BeneficiariosBoletoEvento = new[] { new { BeneficiarioBoletoId = beneficiario } } });
            // An empty name is refused with type 2.
            Assert.Equal(2, (int)answer["type"]);

            var descricao = Unique("Jornada");
            var id = NewEvento(descricao);
            // This second event's name does not contain the first unique name, so the filter on
            // the first name must return only the first event.
            NewEvento(Unique("Outra jornada"));
            var found = JArray.Parse(host.Post("sgun/GetEventoByFilter", new { Descricao = descricao }).Item2);
            Assert.Equal(id, (int)found.Single()["Id"]);
            // Adding a 2028 start and end to the same name excludes the 2027 event, so the dates
            // also filter.
            Assert.Empty(JArray.Parse(host.Post("sgun/GetEventoByFilter", new { Descricao = descricao, DataInicioEvento = "2028-01-01T00:00:00", DataFinalEvento = "2028-12-31T00:00:00" }).Item2));
        }

        [Fact]
        public void UpdateEventoKeepsChangesAndRefusesItselfAsRequiredEvento()
        {
            var id = NewEvento(Unique("Simpósio"));
            var novo = Unique("Simpósio revisto");
            // RequerInscricaoEventoId is set to the event's own id, so the first call below must
            // be refused with type -1.
            var changes = new { Id = id, Descricao = novo, DataInicial = "2027-06-01T00:00:00", DataFinal = "2027-06-02T00:00:00", DataInicialInscricoesInternet = "2026-01-01T00:00:00", DataFinalInscricoesInternet = "2027-05-30T00:00:00", PontuacaoCna = 4, RequerInscricaoEventoId = id };

            var refused = host.Msg("sgun/UpdateEvento", changes);
            Assert.Equal(-1, (int)refused["type"]);
            Assert.Contains("não pode ser o mesmo", (string)refused["body"][0]["Msg"]);

            // The same changes, projected without RequerInscricaoEventoId, are accepted.
            Assert.Equal(0, (int)host.Msg("sgun/UpdateEvento", new { changes.Id, changes.Descricao, changes.DataInicial, changes.DataFinal, changes.DataInicialInscricoesInternet, changes.DataFinalInscricoesInternet, changes.PontuacaoCna })["type"]);
            var evento = Evento(id);
            Assert.Equal(novo, (string)evento["Descricao"]);
            Assert.Equal(4, (int)evento["PontuacaoCna"]);

            // An empty name on update is refused with the message checked below.
            var noName = host.Msg("sgun/UpdateEvento", new { Id = id, Descricao = "", changes.DataInicial, changes.DataFinal, changes.DataInicialInscricoesInternet, changes.DataFinalInscricoesInternet });
            Assert.Equal("O nome do evento é obrigatório.", (string)noName["body"][0]["Msg"]);
        }

        [Fact]
        public void DeadlinesMustKeepValuesInDateOrderAndCanBeChangedAndRemoved()
        {
            var id = NewEvento(Unique("Curso"));
            // Deadlines for category 61 with association type 1: 100 by the end of January and 150
            // by the end of March.
            Assert.Equal(0, (int)Prazo(id, 61, 1, "2027-01-31T00:00:00", 100)["type"]);
            Assert.Equal(0, (int)Prazo(id, 61, 1, "2027-03-31T00:00:00", 150)["type"]);

            // A deadline between the two must cost less than the later one, so February at 200 is
            // refused against 150. April at 120 is refused for being below the earlier 150. These
            // refusals carry body as a plain string, and the comma is swapped for a dot so the
            // check holds under any decimal separator.
            Assert.Equal("O valor deve ser menor que R$ 150.00.", ((string)Prazo(id, 61, 1, "2027-02-28T00:00:00", 200)["body"]).Replace(',', '.'));
            Assert.Equal("O valor deve ser maior que R$ 150.00.", ((string)Prazo(id, 61, 1, "2027-04-15T00:00:00", 120)["body"]).Replace(',', '.'));
            // Category 0 is refused with type -1.
            var noCategory = Prazo(id, 0, 1, "2027-02-28T00:00:00", 120);
            Assert.Equal(-1, (int)noCategory["type"]);

            var prazos = JArray.Parse(host.Post("sgun/GetListEventoCategoriaPrazoByEventoId", id).Item2);
            // Only the two accepted deadlines were stored. Sorted by date they give 100 then 150,
            // and each carries the name of associate category 61.
            Assert.Equal(new[] { 100m, 150m }, prazos.OrderBy(p => (DateTime)p["Prazo"]).Select(p => (decimal)p["Valor"]));
            Assert.All(prazos, p => Assert.Equal("Residente J6", (string)p["CategoriaNome"]));

            var first = prazos.OrderBy(p => (DateTime)p["Prazo"]).First();
            // Changes the earlier deadline to 90 by sending its own JSON back, then removes the
            // later one by id. That leaves one deadline of 90.
            first["Valor"] = 90;
            Assert.Equal(0, (int)host.Msg("sgun/UpdateEventoCategoriaPrazo", first)["type"]);
            Assert.Equal(0, (int)host.Msg("sgun/RemoveEventoCategoriaPrazo", new[] { (int)prazos.OrderBy(p => (DateTime)p["Prazo"]).Last()["Id"] })["type"]);

            var left = JArray.Parse(host.Post("sgun/GetListEventoCategoriaPrazoByEventoId", id).Item2);
            Assert.Equal(90m, (decimal)left.Single()["Valor"]);
        }

        [Fact]
        public void GroupOfCategoryCodesNamesAssociadoAndNaoAssociado()
        {
            var id = NewEvento(Unique("Encontro"));
            // Adds one value and date for several category codes at once.
            Assert.Equal(0, (int)host.Msg("sgun/AddGroupEventoCategoriaPrazo", new { EventoId = id, CategoriesCodes = new[] { 161, 261 }, Valor = 80, Prazo = "2027-02-01T00:00:00" })["type"]);

            var list = JObject.Parse(host.Post("sgun/GetAllEventoCategoriaPrazoByFilter", new { Filtro = id }).Item2)["List"];
            // The expected list has code 161 giving association type 1 with the associate name,
            // and 261 giving type 2 with the non-associate name. Both are category 61, and type 2
            // is listed first.
            Assert.Equal(new[] { "2:Estudante J6", "1:Residente J6" }, list.Select(p => (int)p["TipoAssociacao"] + ":" + (string)p["CategoriaNome"]));
        }

        [Fact]
        public void MultiplePlacesAddUpVacanciesAndTheLastOneCannotBeRemoved()
        {
            var id = NewEvento(Unique("Oficina"), new[] { new { Nome = "Sala 1", NumeroVagas = 10, EnderecoEvento = new { Cidade = "Recife" } }, new { Nome = "Sala 2", NumeroVagas = 15, EnderecoEvento = new { Cidade = "Natal" } } });
            // With multiple places, the event's vacancies are the sum of theirs: 10 + 15 = 25.
            Assert.Equal(25, (int)Evento(id)["NumeroVagas"]);

            var sala1 = Evento(id)["EnderecosMultiplos"].Single(l => (string)l["Nome"] == "Sala 1");
            // Renames Sala 1 to Sala 1A with 12 vacancies and adds Sala 3 with 5. Sala 2 is left
            // out of the list.
            Assert.Equal(0, (int)host.Msg("sgun/UpdateMultiplosLocaisEvento", new { EventoId = id, Locais = new object[] { new { Id = (int)sala1["Id"], Nome = "Sala 1A", NumeroVagas = 12, EnderecoEvento = new { Cidade = "Olinda" } }, new { Nome = "Sala 3", NumeroVagas = 5, EnderecoEvento = new { Cidade = "Maceió" } } } })["type"]);
            var evento = Evento(id);
            // 12 + 15 + 5 = 32, so Sala 2, omitted from the update, is kept with its 15.
            Assert.Equal(32, (int)evento["NumeroVagas"]);
            Assert.Equal("Sala 1A", (string)evento["LocalEvento"]["Nome"]);

            // Removes every place except Sala 3, so the total falls to its 5.
            foreach (var local in evento["EnderecosMultiplos"].Where(l => (string)l["Nome"] != "Sala 3"))
                Assert.Equal(0, (int)host.Msg("sgun/RemoveEnderecoEvento", (int)local["Id"])["type"]);
            evento = Evento(id);
            Assert.Equal(5, (int)evento["NumeroVagas"]);
            // Removing the one remaining place is refused with type -1.
            var last = host.Msg("sgun/RemoveEnderecoEvento", (int)evento["EnderecosMultiplos"].Single()["Id"]);
            Assert.Equal(-1, (int)last["type"]);
        }

        [Fact]
        public void PlaceAddressIsUpdatedAndDuplicateCopiesTheEvento()
        {
            var descricao = Unique("Fórum");
            var id = NewEvento(descricao);
            var local = Evento(id)["LocalEvento"];
            // Changes the place and its address by their ids, and the read-back shows the new
            // city.
            Assert.Equal(0, (int)host.Msg("sgun/UpdateLocalEvento", new { LocalEvento = new { Id = (int)local["Id"], Nome = "Teatro", EnderecoEvento = new { Id = (int)local["EnderecoEvento"]["Id"], Logradouro = "Av Y", Cidade = "Caruaru", Estado = "PE" } } })["type"]);
            Assert.Equal("Caruaru", (string)Evento(id)["LocalEvento"]["EnderecoEvento"]["Cidade"]);

            // DuplicateEvent returns the copy's id in the same slot as AddEvento. The copy
            // prefixes the name with (Cópia) and keeps the place and the payee.
            var copy = host.Msg("sgun/DuplicateEvent", id);
            var copia = Evento(int.Parse((string)copy["body"][1]));
            Assert.Equal("(Cópia) " + descricao, (string)copia["Descricao"]);
            Assert.Equal("Teatro", (string)copia["LocalEvento"]["Nome"]);
            Assert.Equal(beneficiario, (int)copia["BeneficiariosBoletoEvento"].Single()["BeneficiarioBoletoId"]);
        }

        [Fact]
        public void CertificatesListPresentParticipantsAndPrintingMovesThem()
        {
            var descricao = Unique("Congresso CNA");
            var id = NewEvento(descricao);
            var inscricaoId = Participante(id, "61000000001", "Bruno Presente");

            // An empty login with printed status false lists the event's pending certificates. The
            // single row joins the participant's name, the event name and the CNA score of 10 set
            // by NewEvento.
            var pendentes = JArray.Parse(host.Post("sgun/GetListCertificadosByEventoId", new { eventoId = id, loginUsuario = "", statusImpressaoCertificado = false }).Item2);
            Assert.Equal("Bruno Presente|" + descricao + "|10", string.Join("|", (string)pendentes.Single()["NomeUsuario"], (string)pendentes.Single()["DescricaoEvento"], (int)pendentes.Single()["PontuacaoCNA"]));
            var cna = JArray.Parse(host.Post("sgun/GetInscritosEmEventoComPontuacaoCna", id).Item2);
            Assert.Equal("Olinda", (string)cna.Single()["Cidade"]);

            // Id 0 is refused. The real registration id marks its certificate printed; it then
            // leaves the pending list for that login and appears in the multi-event list with
            // printed status true.
            Assert.Equal(-1, (int)host.Msg("sgun/UpdateStatusImpressaoCertificado", 0)["type"]);
            Assert.Equal(0, (int)host.Msg("sgun/UpdateStatusImpressaoCertificado", inscricaoId)["type"]);
            Assert.Empty(JArray.Parse(host.Post("sgun/GetListCertificadosByEventoId", new { eventoId = id, loginUsuario = "61000000001", statusImpressaoCertificado = false }).Item2));
            Assert.Single(JArray.Parse(host.Post("sgun/GetListCertificadosByListEvento", new { listaEventoId = new[] { id }, loginUsuario = "61000000001", statusImpressaoCertificado = true }).Item2));
        }

        [Fact]
        public void AttendanceListOfAnEventoWithoutRegistrationsIsStillGenerated()
        {
            var id = NewEvento(Unique("Congresso vazio"));

            // Generates the attendance spreadsheet in the temp folder for an event with no
            // registrations. On failure the message shows the status and body, and on success the
            // returned name ends with -ListaPresenca-.xls.
            var answer = host.Post("sgun/GenerateListaPresenca", new { path = System.IO.Path.GetTempPath(), eventoId = id });
            Assert.True(answer.Item1 == System.Net.HttpStatusCode.OK, answer.Item1 + ": " + answer.Item2);
            Assert.EndsWith("-ListaPresenca-.xls", answer.Item2);
        }

        [Fact]
        public void PayeeOfAnEventoIsSavedAgainAndSwitched()
        {
            var id = NewEvento(Unique("Seminário"));
            var outro = HostFixture.NewBeneficiarioBoleto();

            // Saving the payee the event already has succeeds. Saving another replaces it rather
            // than adding a second, as the Single below requires.
            Assert.Equal(0, (int)host.Msg("sgun/SaveBeneficiariosBoletoEvento", new { eventoId = id, beneficiarioBoletoId = beneficiario })["type"]);
            Assert.Equal(0, (int)host.Msg("sgun/SaveBeneficiariosBoletoEvento", new { eventoId = id, beneficiarioBoletoId = outro })["type"]);
            Assert.Equal(outro, (int)Evento(id)["BeneficiariosBoletoEvento"].Single()["BeneficiarioBoletoId"]);
        }

        [Fact]
        public void PaperAuthorFindsTheEventosOfHisPapers()
        {
            var a = NewEvento(Unique("Congresso trabalhos"));
            var b = NewEvento(Unique("Curso trabalhos"));
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                // Three papers by the same author, two of them in event b.
                context.Set<Trabalho>().Add(new Trabalho { EventoId = a, Sigla = "TA1", Tema = "Tema A", CpfAutor = "61000000002" });
                context.Set<Trabalho>().Add(new Trabalho { EventoId = b, Sigla = "TB1", Tema = "Tema B", CpfAutor = "61000000002" });
                context.Set<Trabalho>().Add(new Trabalho { EventoId = b, Sigla = "TB2", Tema = "Tema C", CpfAutor = "61000000002" });
                context.SaveChanges();
            }

            var eventos = JArray.Parse(host.Post("sgun/GetListEventoAutor", new { Login = "61000000002" }).Item2);
            // Each event appears once, even though b holds two papers.
            Assert.Equal(new[] { a, b }, eventos.Select(e => (int)e["Id"]).OrderBy(x => x));
        }

        [Fact]
        public void OpenEventsListEachItsOwnCouponLotsResponsiblesAndRegistrations()
        {
            // Three open events come from NewEvento; encerrado is filled later from a row written
            // directly.
            int primeiro = NewEvento(Unique("Aberto A")), segundo = NewEvento(Unique("Aberto B")), semCupons = NewEvento(Unique("Aberto C")), encerrado;
            Data.Entities.Usuario responsavel;
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                // The login is 84 plus nine hex digits, eleven characters and unique per run.
                responsavel = context.Usuario.Add(new Data.Entities.Usuario { Login = "84" + Guid.NewGuid().ToString("N").Substring(0, 9), Nome = "Rosa Responsável", DataNascimento = new DateTime(1980, 1, 1), DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now });
                // This event ended seven days ago, so it must not be listed as open.
                var fechado = context.Set<Evento>().Add(new Evento { Descricao = Unique("Encerrado"), DataCadastro = DateTime.Now, DataAtualizacao = DateTime.Now, DataInicial = DateTime.Today.AddDays(-9), DataFinal = DateTime.Today.AddDays(-7), LocalEvento = new LocalEvento { Nome = "Centro", EnderecoEvento = new EnderecoEvento { Cidade = "Recife", Estado = "PE" } } });
                // Saved before the coupons, which need the closed event's id and the responsible
                // user's id.
                context.SaveChanges();
                encerrado = fechado.Id;
                // LOTA has three coupons and LOTB two for the first event, LOTC one for the
                // second, and LOTX one for the closed event. Only LOTA coupons get a responsible
                // user. Codes are the lot, then the event id and the sequence in four digits each:
                // event 5, n 1 gives LOTA00050001.
                foreach (var cupom in new[] { Tuple.Create(primeiro, "LOTA", 3), Tuple.Create(primeiro, "LOTB", 2), Tuple.Create(segundo, "LOTC", 1), Tuple.Create(encerrado, "LOTX", 1) })
                    for (var n = 0; n < cupom.Item3; n++)
                        context.Set<Cupom>().Add(new Cupom { EventoId = cupom.Item1, CodigoIdentificador = cupom.Item2 + cupom.Item1.ToString("D4") + n.ToString("D4"), DataEmissao = DateTime.Today, DataValidade = DateTime.Today.AddMonths(1), QuantidadeInscricoes = 1, ResponsavelCupomId = cupom.Item2 == "LOTA" ? responsavel.Id : (int?)null });
                context.SaveChanges();
            }
            // Two present registrations, for the first event only.
            Participante(primeiro, "84000000001", "Ana Inscrita");
            Participante(primeiro, "84000000002", "Bia Inscrita");

            var abertos = JArray.Parse(host.Post("sgun/GetEventosAbertos", null).Item2);
            // Single also asserts that each event appears once.
            Func<int, JToken> evento = id => abertos.Single(e => (int)e["Id"] == id);
            // Each lot is listed once, even when it has several coupons.
            Assert.Equal(new[] { "LOTA", "LOTB" }, evento(primeiro)["LotesCupons"].Select(l => (string)l).OrderBy(l => l));
            Assert.Equal(new[] { "LOTC" }, evento(segundo)["LotesCupons"].Select(l => (string)l));
            Assert.Empty(evento(semCupons)["LotesCupons"]);
            Assert.DoesNotContain(abertos, e => (int)e["Id"] == encerrado);
            // ResponsaveisCupons is keyed by the user id as a string, with the name and login
            // joined by a slash.
            Assert.Equal("Rosa Responsável/" + responsavel.Login, (string)evento(primeiro)["ResponsaveisCupons"][responsavel.Id.ToString()]);
            Assert.Empty(evento(segundo)["ResponsaveisCupons"]);
            // Two registrations for the first event, none for the second.
            Assert.Equal(new[] { 2, 0 }, new[] { primeiro, segundo }.Select(id => (int)evento(id)["NumInscritos"]));
        }
    }
}
