/*
 * Exercises the coupon, coupon-recipient and user-credit endpoints of the hosted service end to
 * end. Rows that a test needs but does not exercise are written straight into the database through
 * UnitOfWork, in the constructor, NovoUsuario and Executa. The behaviour under test is reached
 * through host.Msg, which answers an envelope with "type" and "body", or through host.Post and
 * Json, which give the raw HTTP status and text. xUnit builds a new instance for each fact, so
 * every test gets its own freshly inserted event and can count that event's coupons exactly. All
 * classes in the "Host" collection share one host and one database, which is why codes and names
 * are randomised.
 */
using System;
using System.Linq;
using Business;
using Business.Utils;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Coupons, gifts, credits: coupons of an event, lots, validation for a user, recipients, credits and their use.
    [Collection("Host")]
    public class CuponsJobTests
    {
        /// <summary>
        /// Shared by every class in the "Host" collection; its Msg and Post calls reach the same
        /// service and database.
        /// </summary>
        private readonly HostFixture host;
        /// <summary>
        /// Id of the event that the constructor inserts for this test instance; every coupon
        /// payload built by Cupom targets it.
        /// </summary>
        private readonly int eventoId;

        /// <summary>
        /// Inserts an event whose dates lie six months out and whose internet registration window
        /// is already open, from ten days ago to five months ahead. The description gets a random
        /// suffix because rows in the shared database outlive each test.
        /// </summary>
        public CuponsJobTests(HostFixture host)
        {
            this.host = host;
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                var evento = context.Set<Evento>().Add(new Evento
                {
                    Descricao = Unique("Congresso Cupons"),
                    DataCadastro = DateTime.Now,
                    DataAtualizacao = DateTime.Now,
                    DataInicial = DateTime.Today.AddMonths(6),
                    DataFinal = DateTime.Today.AddMonths(6).AddDays(2),
                    DataInicialInscricoesInternet = DateTime.Today.AddDays(-10),
                    DataFinalInscricoesInternet = DateTime.Today.AddMonths(5),
                    DataLimiteAcompanhantes = DateTime.Today.AddMonths(5),
                    NumeroVagas = 100,
                    LocalEvento = new LocalEvento { Nome = "Centro", EnderecoEvento = new EnderecoEvento { Cidade = "Recife", Estado = "PE" } }
                });
                // The database assigns the Id on save, so it can only be read after SaveChanges.
                context.SaveChanges();
                eventoId = evento.Id;
            }
        }

        /// <summary>
        /// Appends the first eight hex digits of a new GUID; the "N" format has no hyphens, so the
        /// suffix is always eight characters long.
        /// </summary>
        private static string Unique(string name)
        {
            return name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Ten uppercase hex digits, which keeps coupon codes from colliding between tests that
        /// share the database.
        /// </summary>
        private static string Codigo()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();
        }

        /// <summary>
        /// Builds one AddCupom item for this test's event. A null validity becomes three months
        /// from today in sortable "s" format. The fixed 25 percent discount is the value that later
        /// reads and ValidaCupom answer. For example, Cupom(a, 2, 3) asks for a type 2 coupon good
        /// for three registrations.
        /// </summary>
        private object Cupom(string codigo, int tipoControle, int quantidade, string validade = null)
        {
            return new { EventoId = eventoId, CodigoIdentificador = codigo, Descricao = "Cupom " + codigo, DataEmissao = DateTime.Today, DataValidade = validade ?? DateTime.Today.AddMonths(3).ToString("s"), QuantidadeInscricoes = quantidade, TipoControle = tipoControle, DescontoPorPorcentagem = 25 };
        }

        /// <summary>
        /// Saves a bare user and returns the entity carrying its database Id. The login is nine
        /// random digits followed by "01", eleven characters in all; tests use it to link
        /// recipients and registrations.
        /// </summary>
        private static Usuario NovoUsuario(string nome)
        {
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                var usuario = context.Set<Usuario>().Add(new Usuario { Guid = Guid.NewGuid(), Login = new Random().Next(100000000, 999999999).ToString() + "01", Nome = nome, DataNascimento = new DateTime(1980, 1, 1), DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now });
                context.SaveChanges();
                return usuario;
            }
        }

        /// <summary>
        /// Fails the test with the path, status and body unless the answer is 200, so JToken.Parse
        /// only ever sees a successful body.
        /// </summary>
        private JToken Json(string path, object body)
        {
            var answer = host.Post(path, body);
            Assert.True(answer.Item1 == System.Net.HttpStatusCode.OK, path + " answered " + answer.Item1 + ": " + answer.Item2);
            return JToken.Parse(answer.Item2);
        }

        /// <summary>
        /// Runs the action against a fresh context and saves it, so each call is its own unit of
        /// work. Values captured inside, such as generated ids, can only be used once the call
        /// returns.
        /// </summary>
        private static void Executa(Action<Data.SgunEntities> action)
        {
            using (var unit = new UnitOfWork())
            {
                action(unit.GetContext());
                unit.GetContext().SaveChanges();
            }
        }

        /// <summary>
        /// AddCupom takes several coupons in one message and answers type 0 on success; both
        /// lookups then return the stored fields.
        /// </summary>
        [Fact]
        public void CouponsAddedToAnEventAreReadBackByCodeAndId()
        {
            string a = Codigo(), b = Codigo();
            var added = host.Msg("sgun/AddCupom", new { EventoId = eventoId, Cupons = new[] { Cupom(a, 2, 3), Cupom(b, 1, 1) } });
            Assert.Equal(0, (int)added["type"]);

            var lido = Json("sgun/GetCupomByCode", a);
            Assert.Equal(eventoId, (int)lido["EventoId"]);
            Assert.Equal(3, (int)lido["QuantidadeInscricoes"]);
            Assert.Equal(25m, (decimal)lido["DescontoPorPorcentagem"]);
            Assert.Equal(2, (int)lido["TipoControle"]);

            var porId = Json("sgun/GetCupomById", (int)lido["Id"]);
            Assert.Equal(a, (string)porId["CodigoIdentificador"]);
            // An unknown id does not fail: GetCupomById answers an empty coupon whose Id is 0.
            Assert.Equal(0, (int)Json("sgun/GetCupomById", 987654)["Id"]);
        }

        [Fact]
        public void InvalidCouponIsRefusedWithEveryReason()
        {
            // This single coupon breaks several rules at once: empty code, control type 5, zero
            // registrations and a validity of yesterday.
            var answer = host.Msg("sgun/AddCupom", new { EventoId = eventoId, Cupons = new[] { Cupom("", 5, 0, DateTime.Today.AddDays(-1).ToString("s")) } });

            // Type -1 carries every failure in body, one Msg per broken rule. Only the code
            // message is matched word for word; the others are matched by the property name they
            // mention.
            Assert.Equal(-1, (int)answer["type"]);
            var mensagens = answer["body"].Select(m => (string)m["Msg"]).ToList();
            Assert.Contains("O código que identifica o cupom é obrigatório.", mensagens);
            Assert.Contains(mensagens, m => m.Contains("DataValidade"));
            Assert.Contains(mensagens, m => m.Contains("QuantidadeInscricoes"));
            Assert.Contains(mensagens, m => m.Contains("TipoControle"));
        }

        [Fact]
        public void LotGeneratesOneCouponPerRegistrationAndRefusesARepeatedAcronym()
        {
            // GenerateLoteCupom expands one lot description into individual coupons, one per
            // registration.
            var lote = new { EventoId = eventoId, CodigoIdentificador = "LQA1", Descricao = "Lote", DataEmissao = DateTime.Today, DataValidade = DateTime.Today.AddMonths(2), QuantidadeInscricoes = 3, TipoControle = 2, DescontoPorPorcentagem = 10 };
            Assert.Equal(0, (int)host.Msg("sgun/GenerateLoteCupom", lote)["type"]);

            var cupons = Json("sgun/GetCupomByLote", new { EventoId = eventoId, CodigoIdentificador = "LQA1" });
            // Each code is the acronym, then the event id padded to four digits, then a four-digit
            // sequence starting at 0000. With event 37 and three registrations this gives
            // LQA100370000, LQA100370001 and LQA100370002. The codes are sorted before comparing
            // because the lookup order is not asserted.
            Assert.Equal(new[] { "LQA1" + eventoId.ToString("D4") + "0000", "LQA1" + eventoId.ToString("D4") + "0001", "LQA1" + eventoId.ToString("D4") + "0002" }, cupons.Select(c => (string)c["CodigoIdentificador"]).OrderBy(c => c));
            // Each generated coupon is good for one registration, whatever count the lot asked
            // for.
            Assert.All(cupons, c => Assert.Equal(1, (int)c["QuantidadeInscricoes"]));

            // Sending the same lot again is refused with the acronym message.
            var repetido = host.Msg("sgun/GenerateLoteCupom", lote);
            Assert.Equal(-1, (int)repetido["type"]);
            Assert.Equal("Sigla de identificação do lote já cadastrada, tente outra sigla.", (string)repetido["body"][0]["Msg"]);
        }

        [Fact]
        public void LotUpdateLeavesTheCouponAlreadyUsedByARegistration()
        {
            // Generates two coupons; a registration carrying the first code, inserted directly,
            // then marks that coupon as used.
            host.Msg("sgun/GenerateLoteCupom", new { EventoId = eventoId, CodigoIdentificador = "LQB2", Descricao = "Lote B", DataEmissao = DateTime.Today, DataValidade = DateTime.Today.AddMonths(2), QuantidadeInscricoes = 2, TipoControle = 2 });
            var usado = "LQB2" + eventoId.ToString("D4") + "0000";
            Executa(c => c.Set<Inscricao>().Add(new Inscricao { EventoId = eventoId, CodigoIdentificadorCupom = usado, DataCadastro = DateTime.Now, UsuarioEvento = new UsuarioEvento { LoginUsuario = "lote-b", Nome = "Lote B" } }));

            var novaValidade = DateTime.Today.AddMonths(4);
            // Tipo true with a new validity updates the lot. A second request that names only "LQ"
            // and gives no validity answers -1.
            Assert.Equal(0, (int)host.Msg("sgun/SaveLoteCupom", new { EventoId = eventoId, CodigoIdentificador = "LQB2", DataValidade = novaValidade, Tipo = true })["type"]);
            Assert.Equal(-1, (int)host.Msg("sgun/SaveLoteCupom", new { EventoId = eventoId, CodigoIdentificador = "LQ" })["type"]);

            var cupons = Json("sgun/GetCupomByLote", new { EventoId = eventoId, CodigoIdentificador = "LQB2" });
            // The used coupon keeps its old validity while the other one takes the new date, so a
            // lot update leaves coupons already tied to a registration untouched.
            Assert.NotEqual(novaValidade, (DateTime)cupons.Single(c => (string)c["CodigoIdentificador"] == usado)["DataValidade"]);
            Assert.Equal(novaValidade, (DateTime)cupons.Single(c => (string)c["CodigoIdentificador"] != usado)["DataValidade"]);

            // Editing the used coupon on its own through SaveCupom is refused with the in-use
            // message.
            var editado = host.Msg("sgun/SaveCupom", new { Id = (int)cupons.Single(c => (string)c["CodigoIdentificador"] == usado)["Id"], Descricao = "Outra", DataValidade = novaValidade });
            Assert.Equal("Cupom já esta sendo usado e não pode ser alterado.", (string)editado["body"][0]["Msg"]);
        }

        [Fact]
        public void CouponListNamesWhoRegisteredWithEachCouponOfTheEvent()
        {
            string usado = Codigo(), livre = Codigo();
            host.Msg("sgun/AddCupom", new { EventoId = eventoId, Cupons = new[] { Cupom(usado, 2, 1), Cupom(livre, 2, 1) } });
            Executa(c => c.Set<Inscricao>().Add(new Inscricao { EventoId = eventoId, CodigoIdentificadorCupom = usado, DataCadastro = DateTime.Now, UsuarioEvento = new UsuarioEvento { LoginUsuario = "cupom-usado", Nome = "Inscrita Cupom" } }));

            // GetAllCupom pages from RowStart 0 and puts the rows in List. The event is new, so
            // exactly the two coupons added here come back.
            var lista = Json("sgun/GetAllCupom", new { Filtro = new { EventoId = eventoId }, RowStart = 0 })["List"];
            Assert.Equal(2, lista.Count());
            var doUsado = lista.Single(c => (string)c["CodigoIdentificador"] == usado);
            Assert.Equal("Inscrita Cupom", (string)doUsado["InscritoPara"]);
            // A coupon that already names a registrant cannot be edited.
            Assert.False((bool)doUsado["CanEdit"]);
            // No registration with this coupon: the registration's OUTER APPLY finds no row, the coupon stays listed.
            var doLivre = lista.Single(c => (string)c["CodigoIdentificador"] == livre);
            Assert.Equal(" --- ", (string)doLivre["InscritoPara"]);
            Assert.True((bool)doLivre["CanEdit"]);

            // Lot D gets two coupons, and its first one is then used by a registration.
            host.Msg("sgun/GenerateLoteCupom", new { EventoId = eventoId, CodigoIdentificador = "LQD4", Descricao = "Lote D", DataEmissao = DateTime.Today, DataValidade = DateTime.Today.AddMonths(2), QuantidadeInscricoes = 2, TipoControle = 2 });
            Executa(c => c.Set<Inscricao>().Add(new Inscricao { EventoId = eventoId, CodigoIdentificadorCupom = "LQD4" + eventoId.ToString("D4") + "0000", DataCadastro = DateTime.Now, UsuarioEvento = new UsuarioEvento { LoginUsuario = "lote-d", Nome = "Lote D" } }));
            var lote = Json("sgun/GetAllCupom", new { Filtro = new { EventoId = eventoId }, RowStart = 0 })["List"].Where(c => (string)c["Lote"] == "LQD4");
            // Both coupons of the lot report CanEditLote true even though one is used. This
            // matches SaveLoteCupom, which skips used coupons instead of refusing the whole lot.
            Assert.Equal(new[] { true, true }, lote.Select(c => (bool)c["CanEditLote"]));
        }

        /// <summary>
        /// Type 1 coupons are tied to their recipients; type 2 coupons work for anyone until their
        /// registrations run out.
        /// </summary>
        [Fact]
        public void PersonalCouponIsValidOnlyForItsRecipientAndGenericOneUntilItIsUsedUp()
        {
            var destinatario = NovoUsuario("Destinatária");
            var outro = NovoUsuario("Outro");
            string pessoal = Codigo(), generico = Codigo();
            host.Msg("sgun/AddCupom", new { EventoId = eventoId, Cupons = new[] { Cupom(pessoal, 1, 1), Cupom(generico, 2, 1) } });
            var pessoalId = (int)Json("sgun/GetCupomByCode", pessoal)["Id"];
            var genericoId = (int)Json("sgun/GetCupomByCode", generico)["Id"];
            // A DestinatarioCupom row names the one user who may use the personal coupon.
            Executa(c => c.Set<DestinatarioCupom>().Add(new DestinatarioCupom { CupomId = pessoalId, LoginUsuario = destinatario.Login }));

            // For a valid coupon the body is the discount percentage itself, here 25.
            Assert.Equal(25m, (decimal)host.Msg("sgun/ValidaCupom", new { UsuarioId = destinatario.Id, EventoId = eventoId, CodCupom = pessoal })["body"]);
            var recusado = host.Msg("sgun/ValidaCupom", new { UsuarioId = outro.Id, EventoId = eventoId, CodCupom = pessoal });
            Assert.Equal("O Usuário informado não está relacionado nos destinatários deste cupom.", (string)recusado["body"][0]["Msg"]);
            Assert.Equal("O Código do Cupom informado não é valido.", (string)host.Msg("sgun/ValidaCupom", new { UsuarioId = outro.Id, EventoId = eventoId, CodCupom = "NAOEXISTE" })["body"][0]["Msg"]);

            // The generic coupon, good for one registration, passes for any user while it has no
            // recipient row.
            Assert.Equal(0, (int)host.Msg("sgun/ValidaCupom", new { UsuarioId = outro.Id, EventoId = eventoId, CodCupom = generico })["type"]);
            // One recipient row consumes its single registration, so the next check answers the
            // used-up message for any user.
            Executa(c => c.Set<DestinatarioCupom>().Add(new DestinatarioCupom { CupomId = genericoId, LoginUsuario = destinatario.Login }));
            var esgotado = host.Msg("sgun/ValidaCupom", new { UsuarioId = outro.Id, EventoId = eventoId, CodCupom = generico });
            Assert.Equal("Este cupom não pode ser utilizado, pois já foi utilizado por um usuário.", (string)esgotado["body"][0]["Msg"]);

            // GetUsuariosCupom lists the logins of the coupon's recipients, here only the one
            // linked above.
            var usuarios = Json("sgun/GetUsuariosCupom", pessoalId);
            Assert.Equal(destinatario.Login, (string)usuarios.Single()["Login"]);
        }

        [Fact]
        public void PecLoginWithACouponRegistersAPaidAssociateOnce()
        {
            // The PEC is the event that the setting EventoPEC names (Id 1); a paid associate with no registration gets one with the coupon.
            var socia = NovoUsuario("Sócia PEC");
            var codigo = Codigo();
            Executa(c =>
            {
                // INSERT OR IGNORE leaves existing rows alone, so whichever test runs first can
                // seed the fixed Associado 1 and Aplicacao 5 rows.
                c.Database.ExecuteSqlCommand("INSERT OR IGNORE INTO Associado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (1, 'Titular', 0, 0, 1)");
                c.Database.ExecuteSqlCommand("INSERT OR IGNORE INTO Aplicacao (Id, Nome, Url, TestUrl, Token, SecretToken, TestToken, TestSecretToken) VALUES (5, 'PEC', 'http://pec.local', 'http://pec.local', '" + Guid.NewGuid() + "', '" + Guid.NewGuid() + "', '" + Guid.Empty + "', '" + Guid.Empty + "')");
                // Reuses event 1 if an earlier test made it. The event gets an associate price
                // deadline for category 1 and, only when it has none, a boleto beneficiary.
                var pec = c.Set<Evento>().Find(1) ?? c.Set<Evento>().Add(new Evento { Descricao = "PEC", DataCadastro = DateTime.Now, DataAtualizacao = DateTime.Now, DataInicial = DateTime.Today, DataFinal = DateTime.Today });
                pec.CategoriaPrazoEvento.Add(new EventoCategoriaPrazo { Categoria = 1, TipoAssociacao = TipoAssociacaoE.Associado, Prazo = DateTime.Today.AddMonths(1), Valor = 100 });
                if (!pec.BeneficiariosBoletoEvento.Any())
                    pec.BeneficiariosBoletoEvento.Add(new BeneficiariosBoletoEvento { StatusAtivo = true, DataCadastro = DateTime.Now, BeneficiarioBoleto = new Data.Entities.Global.BeneficiarioBoleto { CodigoBanco = "341", Agencia = "1234", ContaCorrente = "54321", DigitoContaCorrente = "1", Carteira = 109, Especie = "DM", CpfCnpj = "11222333000181", NomeTitular = "Associação" } });
                // Dues count for the previous year through the end of March: on 15 March of year
                // Y, ano is Y-1; from 1 April it is Y.
                var ano = DateTime.Today <= new DateTime(DateTime.Today.Year, 3, 31) ? DateTime.Today.Year - 1 : DateTime.Today.Year;
                var anuidade = c.Set<Data.Entities.Anuidade.Anuidade>().FirstOrDefault(a => a.AnoAnuidade == ano) ?? new Data.Entities.Anuidade.Anuidade { AnoAnuidade = ano, Descricao = "Anuidade " + ano };
                var usuario = c.Set<Usuario>().Find(socia.Id);
                // The password is stored encoded with the "Keyword" setting, so logging in with
                // the plain "abc123" matches it.
                usuario.Senha = Cripto.XoftEncode("abc123", UAppSettings.GetSetting("Keyword"));
                // The link to associate category 1, together with a paid dues charge for ano,
                // makes this user a paid associate.
                usuario.RelUsuarioAssociado.Add(new RelUsuarioAssociado { AssociadoId = 1, DataIni = DateTime.Now });
                usuario.Anuidades.Add(new Data.Entities.Anuidade.AnuidadeGerada { Anuidade = anuidade, DataCadastro = DateTime.Now, Cobranca = new Cobranca { OrigemCobranca = "Anuidade", DataCadastro = DateTime.Now, StatusCobranca = StatusCobranca.Paga,
                    UsuarioCobranca = new UsuarioCobranca { LoginUsuario = usuario.Login, Nome = usuario.Nome, EnderecoCobranca = new EnderecoCobranca { Cidade = "Recife" } } } });
            });
            // A 100 percent coupon for event 1, good for one registration.
            host.Msg("sgun/AddCupom", new { EventoId = 1, Cupons = new[] { new { EventoId = 1, CodigoIdentificador = codigo, Descricao = "PEC " + codigo, DataEmissao = DateTime.Today, DataValidade = DateTime.Today.AddMonths(3), QuantidadeInscricoes = 1, TipoControle = 2, DescontoPorPorcentagem = 100 } } });

            // One call logs in with login and password and uses the coupon; type 0 means it went
            // through.
            Assert.Equal(0, (int)host.Msg("sgun/LoginPECWithCupom", new { UserName = socia.Login, Password = "abc123", CupomCode = codigo })["type"]);
            // Assert.Single fails on zero or several rows, so exactly one registration for event 1
            // must exist for this login.
            Executa(c => Assert.Single(c.Set<Inscricao>().Where(i => i.EventoId == 1 && i.UsuarioEvento.LoginUsuario == socia.Login)));
        }

        /// <summary>
        /// Negotiated coupons are SgunCupomNegociado rows tied to one of the event's participant
        /// lots.
        /// </summary>
        [Fact]
        public void NegotiatedCouponsAreCountedByLotAndOnlyOpenLotsAreListed()
        {
            var negociadora = NovoUsuario("Negociadora");
            var participante = NovoUsuario("Participante");
            int aberto = 0, vencido = 0;
            Executa(c =>
            {
                var evento = c.Set<Evento>().Find(eventoId);
                // Creates two lots, both started twenty days ago and allowing 30: one ends in ten
                // days with two negotiated coupons, the other ended yesterday with one.
                foreach (var lote in new[] { new { Nome = "Aberto", Fim = 10, Cupons = 2 }, new { Nome = "Vencido", Fim = -1, Cupons = 1 } })
                {
                    var participanteLote = new ParticipanteLoteCupom { NomeLote = lote.Nome, LoteCupom = new LoteCupom { DataInicial = DateTime.Today.AddDays(-20), DataFinal = DateTime.Today.AddDays(lote.Fim), Quantidade = 30 } };
                    evento.LotesCupons.Add(participanteLote.LoteCupom);
                    for (int i = 0; i < lote.Cupons; i++)
                        c.Set<SgunCupomNegociado>().Add(new SgunCupomNegociado { EventoId = eventoId, ParticipanteLoteCupom = participanteLote, Participante = c.Set<Usuario>().Find(participante.Id), Usuario = c.Set<Usuario>().Find(negociadora.Id) });
                }
                // Saved inside the action so the lot ids exist before the lookups below read them.
                c.SaveChanges();
                // The event is new, so its lots are exactly these two and each filter picks one of
                // them.
                aberto = evento.LotesCupons.Single(l => l.Quantidade == 30 && l.DataFinal > DateTime.Today).Id;
                vencido = evento.LotesCupons.Single(l => l.DataFinal < DateTime.Today).Id;
            });

            // Counts are per event and lot: two coupons in the open lot, one in the expired lot,
            // and none when the event does not match.
            Assert.Equal(2, (int)Json("sgun/getSomatorioCupom", new { idEvento = eventoId, idLote = aberto }));
            Assert.Equal(1, (int)Json("sgun/getSomatorioLoteCriarCupom", new { idEvento = eventoId, idLote = vencido }));
            Assert.Equal(0, (int)Json("sgun/getSomatorioCupom", new { idEvento = eventoId + 1000, idLote = aberto }));

            // An empty filter lists negotiated coupons of every event, so the rows are narrowed to
            // this event; only the two in the open lot remain.
            var listados = Json("sgun/BuscarCupomFiltrado", new { Filtro = new { } })["List"].Where(x => (int)x["IdEvento"] == eventoId).ToList();
            Assert.Equal(2, listados.Count);
            Assert.All(listados, x =>
            {
                Assert.Equal(aberto, (int)x["LoteCupom_Id"]);
                Assert.Equal("Aberto", (string)x["NomeLote"]);
                Assert.Equal(participante.Login, (string)x["LoginParticipante"]);
                Assert.Equal("Negociadora", (string)x["NomeUsuario"]);
                // The open lot ends ten days from today, and each row reports 9 remaining days.
                Assert.Equal(9, (int)x["DiasRestantes"]);
            });
        }

        [Fact]
        public void DeletedCouponIsGoneAndAnUnknownOneIsReported()
        {
            var codigo = Codigo();
            host.Msg("sgun/AddCupom", new { EventoId = eventoId, Cupons = new[] { Cupom(codigo, 2, 1) } });
            var id = (int)Json("sgun/GetCupomByCode", codigo)["Id"];

            // Deleting an existing coupon answers type 0.
            Assert.Equal(0, (int)host.Msg("sgun/DeleteCupom", id)["type"]);
            // Looking up a deleted code answers an empty coupon with a null code rather than an
            // error.
            Assert.Null((string)Json("sgun/GetCupomByCode", codigo)["CodigoIdentificador"]);
            var desconhecido = host.Msg("sgun/DeleteCupom", id);
            // Deleting the same id again answers with a plain string body instead of a list of
            // messages.
            Assert.Equal("Cupom não informado", (string)desconhecido["body"]);
        }

        [Fact]
        public void ManualSettlementAndResetRecordTheCreditsUsed()
        {
            var usuario = NovoUsuario("Credora");
            int cobrancaId = 0, inscricaoId = 0;
            Executa(c =>
            {
                // Two credits: 100 for dues and 30 for events.
                c.Set<UsuarioCredito>().Add(new UsuarioCredito { UsuarioId = usuario.Id, Tipo = TipoCredito.Anuidade, Valor = 100 });
                c.Set<UsuarioCredito>().Add(new UsuarioCredito { UsuarioId = usuario.Id, Tipo = TipoCredito.Evento, Valor = 30 });
            });
            Executa(c =>
            {
                // The open charge is saved first so its TokenCobranca can be copied onto the
                // registration, which ties the registration to the charge.
                var cobranca = c.Set<Cobranca>().Add(new Cobranca { DescricaoCobranca = "Anuidade " + DateTime.Today.Year, DataCadastro = DateTime.Now, ValorBruto = 400, ValorLiquido = 400, StatusCobranca = StatusCobranca.Aberta, UsuarioCobranca = new UsuarioCobranca { LoginUsuario = usuario.Login, Nome = usuario.Nome } });
                c.SaveChanges();
                var inscricao = c.Set<Inscricao>().Add(new Inscricao { EventoId = eventoId, TokenCobranca = cobranca.TokenCobranca, DataCadastro = DateTime.Now, UsuarioEvento = new UsuarioEvento { LoginUsuario = usuario.Login, Nome = usuario.Nome } });
                c.SaveChanges();
                cobrancaId = cobranca.Id;
                inscricaoId = inscricao.Id;
            });

            Assert.Equal(100m, (decimal)Json("sgun/GetCreditoDisponivelByUser", usuario.Id)["Anuidade"]);
            // A successful manual settlement answers the JSON literal null. The 40 comes out of
            // the dues credit, which goes from 100 to 60.
            Assert.Equal("null", host.Post("sgun/BaixaManualDeCredito", new { CobrancaId = cobrancaId, UserId = usuario.Id, UserLoggedName = "Admin", Valor = 40 }).Item2);
            Assert.Equal(60m, (decimal)Json("sgun/GetCreditoDisponivelByUser", usuario.Id)["Anuidade"]);
            // 61 is more than the 60 left, so the text answer starts with the invalid-value
            // message.
            Assert.StartsWith("Valor inválido.", host.Post("sgun/BaixaManualDeCredito", new { CobrancaId = cobrancaId, UserId = usuario.Id, UserLoggedName = "Admin", Valor = 61 }).Item2);

            // The one use so far names the charge description as its destination and the admin in
            // its note.
            var usados = Json("sgun/GetCreditosUtilizadosByUser", new { Filtro = usuario.Id })["List"];
            var baixa = usados.Single();
            Assert.Equal(40m, (decimal)baixa["Valor"]);
            Assert.Equal("Anuidade " + DateTime.Today.Year, (string)baixa["Destino"]);
            Assert.Equal("Baixa Manual de Crédito por Admin", (string)baixa["Observacao"]);

            // Resetting zeroes the balance; afterwards the use list holds three entries, against
            // one before.
            Assert.Equal("null", host.Post("sgun/ZerarCreditos", new { UserId = usuario.Id, UserLoggedName = "Admin" }).Item2);
            Assert.Equal(0m, (decimal)Json("sgun/GetCreditoDisponivelByUser", usuario.Id)["Anuidade"]);
            Assert.Equal(3, Json("sgun/GetCreditosUtilizadosByUser", new { Filtro = usuario.Id })["List"].Count());
            // Resetting a second time answers the already-zero message as text instead of null.
            Assert.Equal("Os Créditos para esse usuário já estão Zerados.", host.Post("sgun/ZerarCreditos", new { UserId = usuario.Id, UserLoggedName = "Admin" }).Item2);

            // The registration linked to the charge by token shows the 40 from the manual
            // settlement as credit used.
            Assert.Equal(40m, (decimal)Json("sgun/GetValorCreditoInscricao", new { InscricaoId = inscricaoId })["Valor"]);
        }
    }
}
