/*
 * Drives the user operations of the service end to end through the shared HostFixture. Each test
 * signs up fresh users under random logins and calls "sgun/..." operations, either with host.Msg,
 * whose reply is read by type and body, or with host.Post, whose raw response text is Item2. It
 * then checks the replies, or the rows read back through a new UnitOfWork. The constructor seeds
 * the category, regional and dues rows that the payloads refer to. Random logins and name tags
 * keep each test's users apart from data other tests leave in the same database. In the replies
 * checked here, type 0 marks success and -1 a refusal.
 */
using System;
using System.Configuration;
using System.Linq;
using Business;
using Business.Utils;
using Data.Entities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Users, associates and access: sign-up, login, password change and recovery, profile data, associate status.
    [Collection("Host")]
    public class UsuariosJobTests
    {
        /// <summary>
        /// Shared by every class in the "Host" collection, and xUnit runs the tests of one
        /// collection one after another; Msg and Post take an operation path and a payload.
        /// </summary>
        private readonly HostFixture host;
        /// <summary>
        /// Static, so every test instance draws from one generator; Random is not thread-safe,
        /// hence the lock in Cpf.
        /// </summary>
        private static readonly Random Numbers = new Random();

        /// <summary>
        /// xUnit builds a new instance for each test, so this seeding runs before every test.
        /// "insert or ignore" skips rows whose key already exists, and the dues row is added only
        /// while that table is empty, so repeated runs do not fail on duplicates. The Ids seeded
        /// here (associate categories 1, 3 and 6, non-associate 1, regional 1) are the ones the
        /// tests send.
        /// </summary>
        public UsuariosJobTests(HostFixture host)
        {
            this.host = host;
            using (var unit = new UnitOfWork())
            {
                var database = unit.GetContext().Database;
                database.ExecuteSqlCommand("insert or ignore into Regional (Id, Descricao) values (1, 'Brasil'), (35, 'Correspondente')");
                database.ExecuteSqlCommand("insert or ignore into Associado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) values (1, 'Titular', 0, 0, 1), (3, 'Aspirante', 1, 0, 0), (6, 'Remido', 0, 0, 1)");
                database.ExecuteSqlCommand("insert or ignore into NaoAssociado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) values (1, 'Medico', 0, 0, 0)");
                if (!unit.GetRepAnuidade().GetAll().Any())
                {
                    unit.GetContext().Set<Data.Entities.Anuidade.Anuidade>().Add(new Data.Entities.Anuidade.Anuidade { AnoAnuidade = 2001, Descricao = "Anuidade 2001" });
                    unit.GetContext().SaveChanges();
                }
            }
        }

        /// <summary>
        /// Nine digits from 100000000 to 999999998 (the upper bound is exclusive) followed by "07",
        /// so 123456789 gives "12345678907"; tests treat each call as a new, unused login.
        /// </summary>
        private static string Cpf()
        {
            lock (Numbers)
                return Numbers.Next(100000000, 999999999) + "07";
        }

        /// <summary>
        /// Builds the SaveUser payload: a user with one phone, one e-mail made from the login and
        /// one residential address. The user is tied to associate category categoria, or, with
        /// associado false, to non-associate category categoria with specialty GO; path travels as
        /// null beside the model.
        /// </summary>
        private object Cadastro(string login, string nome, string senha = "abc123", int categoria = 1, bool associado = true)
        {
            var usuario = new
            {
                Login = login, Senha = senha, Nome = nome, Sexo = "F", Crm = "1234", CrmUf = "SP", DataNascimento = new DateTime(1980, 1, 1),
                Telefones = new[] { new { Tipo = 0, TelefoneDDD = "11", Numero = "(11) 5555-1234" } },
                Emails = new[] { new { Descricao = login + "@teste.local" } },
                Enderecos = new[] { new { Logradouro = "Rua A", Numero = "1", Bairro = "Centro", Cidade = "Sao Paulo", Estado = "SP", Cep = "01000000", Tipo = "Residencial" } }
            };
            var model = associado ? (object)new { Usuario = usuario, RelUsuarioAssociado = new { Associado = new { Id = categoria } } } : new { Usuario = usuario, RelNaoAssociado = new { NaoAssociado = new { Id = categoria }, Especialidade = "GO" } };
            return new { model, path = (string)null };
        }

        /// <summary>
        /// Signs up a user and returns its new Id, parsed from the text in the second body entry;
        /// the test fails unless the reply type is 0.
        /// </summary>
        private int NovoUsuario(string login, string senha = "abc123")
        {
            var msg = host.Msg("sgun/SaveUser", Cadastro(login, "Usuario " + login, senha));
            Assert.Equal(0, (int)msg["type"]);
            return int.Parse((string)msg["body"][1]);
        }

        /// <summary>
        /// Logs in through the site operation and returns the user JSON; the tests take Id 0 in it
        /// as a refused login.
        /// </summary>
        private JObject Login(string login, string senha)
        {
            return JObject.Parse(host.Post("sgun/LoginGarnezoSite", new { UserName = login, Password = senha }).Item2);
        }

        [Fact]
        public void SignUpIsReadBackThroughLoginAndStatus()
        {
            var login = Cpf();
            var id = NovoUsuario(login);

            // ExisteLogin answers with the raw text true, not a JSON envelope.
            Assert.Equal("true", host.Post("sgun/ExisteLogin", login).Item2);
            var usuario = Login(login, "abc123");
            Assert.Equal(id, (int)usuario["Id"]);
            Assert.Equal("Usuario " + login, (string)usuario["Nome"]);
            // The sign-up phone "(11) 5555-1234" is read back as digits only.
            Assert.Equal("1155551234", (string)usuario["Telefones"][0]["Numero"]);
            var associacoes = JArray.Parse(host.Post("sgun/GetAssociadosByUsuario", id).Item2);
            // Cadastro's default category 1 is the only association of a new user.
            Assert.Equal(1, (int)associacoes.Single()["AssociadoId"]);
            Assert.Equal("true", host.Post("sgun/IsSocio", id).Item2);
        }

        [Fact]
        public void UserListShowsTheCurrentCategoryOfAnAssociateAndOfANonAssociate()
        {
            // The random tag goes into both names, so the search by Busca returns just these two
            // users.
            var tag = Cpf();
            Assert.Equal(0, (int)host.Msg("sgun/SaveUser", Cadastro(Cpf(), "Aspirante " + tag, categoria: 3))["type"]);
            Assert.Equal(0, (int)host.Msg("sgun/SaveUser", Cadastro(Cpf(), "Medica " + tag, associado: false))["type"]);

            // Each user's current association (FirstOrDefault, an OUTER APPLY) or none: the non-associate has no associate row.
            var lista = JObject.Parse(host.Post("sgun/ListUsuario", new { Filtro = new { Busca = tag }, RowStart = 0 }).Item2)["List"].OrderBy(u => (string)u["Nome"]).ToList();
            // Sorting by name puts the associate first, so each array below lists the associate's
            // value and then the non-associate's.
            Assert.Equal(new[] { "Aspirante " + tag, "Medica " + tag }, lista.Select(u => (string)u["Nome"]));
            // Category 3 is seeded with Tipo 'Aspirante', yet the list is expected to show
            // 'Residente' for it.
            Assert.Equal(new[] { "Residente", "Medico" }, lista.Select(u => (string)u["CategoriaAssociacao"]));
            // Pendente is Sim only for the associate, whose seeded category has RequerDocumento 1;
            // the non-associate category has 0.
            Assert.Equal(new[] { "Sim", "Não" }, lista.Select(u => (string)u["Pendente"]));
            Assert.All(lista, u => Assert.Equal("Não Sócio", (string)u["TipoAssociacao"]));
        }

        [Fact]
        public void DuplicateLoginAndMissingRequiredFieldsAreRefused()
        {
            var login = Cpf();
            NovoUsuario(login);

            // A second sign-up with the same login is refused with type -1 and a message in the
            // first body entry.
            var duplicado = host.Msg("sgun/SaveUser", Cadastro(login, "Outro"));
            Assert.Equal(-1, (int)duplicado["type"]);
            Assert.Contains("Já existe um usuário", (string)duplicado["body"][0]["Msg"]);

            // The empty password is the third argument; the reply may carry several messages,
            // hence Contains rather than the first entry.
            var semSenha = host.Msg("sgun/SaveUser", Cadastro(Cpf(), "Sem Senha", ""));
            Assert.Equal(-1, (int)semSenha["type"]);
            Assert.Contains(semSenha["body"], m => (string)m["Msg"] == "A senha do usuário é obrigatório.");
        }

        [Fact]
        public void WrongPasswordOrUnknownUserIsRefusedAndPasswordChangeTakesEffect()
        {
            var login = Cpf();
            var id = NovoUsuario(login);

            // A wrong password is not an error reply on this login: it answers with Id 0.
            Assert.Equal(0, (int)Login(login, "errada")["Id"]);
            // The PEC login, by contrast, answers an unknown login with an error message.
            Assert.Equal("Usuário e/ou senha inválidos.", (string)host.Msg("sgun/LoginPEC", new { UserName = Cpf(), Password = "abc123" })["body"][0]["Msg"]);

            // With a wrong current password the body is a plain string, not a message list.
            var recusada = host.Msg("sgun/ChangePassword", new { UserId = id, UserName = login, OldPassword = "errada", NewPassword = "nova123" });
            Assert.Equal("Senha atual inválida.", (string)recusada["body"]);
            // A user name that does not belong to UserId is refused with -1 in the second body
            // entry, even with the right password.
            var outroUsuario = host.Msg("sgun/ChangePassword", new { UserId = id, UserName = Cpf(), OldPassword = "abc123", NewPassword = "nova123" });
            Assert.Equal(-1, (int)outroUsuario["body"][1]);

            var trocada = host.Msg("sgun/ChangePassword", new { UserId = id, UserName = login, OldPassword = "abc123", NewPassword = "nova123" });
            Assert.Equal(0, (int)trocada["type"]);
            Assert.Equal(id, (int)Login(login, "nova123")["Id"]);
            // After the change only the new password logs in.
            Assert.Equal(0, (int)Login(login, "abc123")["Id"]);
        }

        [Fact]
        public void RecoveryCodeChangesThePasswordOnlyOnce()
        {
            var login = Cpf();
            var id = NovoUsuario(login);
            // An unknown login is answered with an error message.
            Assert.Equal("Não foi possível localizar seu registro.", (string)host.Msg("sgun/SendEmailChangePassword", new { Login = Cpf(), UrlRecuperaSenha = "http://site/recupera" })["body"][0]["Msg"]);

            host.Post("sgun/SendEmailChangePassword", new { Login = login, UrlRecuperaSenha = "http://site/recupera" });
            int pedido;
            using (var unit = new UnitOfWork())
                pedido = unit.GetRepRecuperaSenha().Where(r => r.UsuarioId == id).Select(r => r.Id).Single();
            // The test builds the code itself: the recovery row Id and the user Id joined by "|",
            // encoded with Cripto.XoftEncode under the Keyword app setting. For example, row 12 of
            // user 40 gives "12|40" before encoding.
            var code = Cripto.XoftEncode(pedido + "|" + id, ConfigurationManager.AppSettings["Keyword"]);

            var primeira = host.Msg("sgun/ChangePasswordWithCode", new { Code = code, Password = "recuperada1" });
            Assert.Equal("Senha alterada com sucesso.", (string)primeira["body"]);
            Assert.Equal(id, (int)Login(login, "recuperada1")["Id"]);

            // Reusing the same code is answered as expired, and the password set by the first use
            // stays in place.
            var segunda = host.Msg("sgun/ChangePasswordWithCode", new { Code = code, Password = "outra123" });
            Assert.Equal("Solicitação de recuperação de senha expirada.", (string)segunda["body"]);
            Assert.Equal(0, (int)Login(login, "outra123")["Id"]);
        }

        [Fact]
        public void PhonesAddressesAndEducationMissingARequiredFieldAreReportedThroughUError()
        {
            var login = Cpf();
            var id = NovoUsuario(login);

            // Each refusal below is checked on its first message: a missing DDD, a missing Bairro,
            // no residential address, and a missing description.
            var telefone = host.Msg("sgun/TelefoneAdd", new { UserID = id, Telefones = new[] { new { Tipo = 1, Numero = "99999-8888" } } });
            Assert.Equal("O DDD do telefone é obrigatório.", (string)telefone["body"][0]["Msg"]);
            var semBairro = host.Msg("sgun/EnderecoAdd", new { UserID = id, Enderecos = new[] { new { Logradouro = "Rua B", Numero = "2", Cidade = "Santos", Estado = "SP", Cep = "11000000", Tipo = "Residencial" } } });
            Assert.Equal("O Bairro do endereço é obrigatória.", (string)semBairro["body"][0]["Msg"]);
            // A list holding only a commercial address is refused with this message, even though
            // the user already has a residential address from sign-up.
            var soComercial = host.Msg("sgun/EnderecoAdd", new { UserID = id, Enderecos = new[] { new { Logradouro = "Av C", Numero = "3", Bairro = "Vila", Cidade = "Santos", Estado = "SP", Cep = "11000000", Tipo = "Comercial" } } });
            Assert.Equal("O usuário deve possuir pelo menos um endereço residencial.", (string)soComercial["body"][0]["Msg"]);
            var formacao = host.Msg("sgun/FormacaoAdd", new { UserID = id, Formacoes = new[] { new { Tipo = "Graduacao", Ano = 2005 } } });
            Assert.Equal("A descrição da formação é obrigatória.", (string)formacao["body"][0]["Msg"]);

            Assert.Equal(0, (int)host.Msg("sgun/TelefoneAdd", new { UserID = id, Telefones = new[] { new { Tipo = 1, TelefoneDDD = "11", Numero = "99999-8888" } } })["type"]);
            Assert.Equal(0, (int)host.Msg("sgun/FormacaoAdd", new { UserID = id, Formacoes = new[] { new { Tipo = "Graduacao", Descricao = "Medicina", Ano = 2005 } } })["type"]);
            using (var unit = new UnitOfWork())
            {
                var usuario = unit.GetRepUsuario().GetUsuarioWithIncludes(id, "Telefones", "Formacoes", "Enderecos");
                // Phones are stored as digits. "99999-8888" is stored as "999998888", without its
                // DDD in front, and ordinal order puts the sign-up phone "11…" first.
                Assert.Equal(new[] { "1155551234", "999998888" }, usuario.Telefones.Select(t => t.Numero).OrderBy(n => n));
                Assert.Equal("Medicina", usuario.Formacoes.Single().Descricao);
                // The refused commercial address was not stored, so only the sign-up address
                // remains.
                Assert.Single(usuario.Enderecos);
                // Removing the only address is refused with a plain-string body.
                var unico = host.Msg("sgun/EnderecoRemove", new[] { usuario.Enderecos.Single().Id });
                Assert.Equal("Não é possível excluir o único registro de endereço relacionado a este usuário.", (string)unico["body"]);
            }
            Assert.Equal(0, (int)host.Msg("sgun/EnderecoAdd", new { UserID = id, Enderecos = new[] { new { Logradouro = "Rua D", Numero = "4", Bairro = "Vila", Cidade = "Santos", Estado = "SP", Cep = "11000000", Tipo = "Residencial" } } })["type"]);
            using (var unit = new UnitOfWork())
            {
                var ambos = unit.GetRepUsuario().GetUsuarioWithIncludes(id, "Enderecos").Enderecos.Select(e => e.Id).ToArray();
                Assert.Equal(2, ambos.Length);
                // Even with two residential addresses, removing both at once is refused with type
                // -1.
                Assert.Equal(-1, (int)host.Msg("sgun/EnderecoRemove", ambos)["type"]);
            }
            // A fresh UnitOfWork reads the rows again, so the count shows what the refused removal
            // left in the database.
            using (var unit = new UnitOfWork())
                Assert.Equal(2, unit.GetRepUsuario().GetUsuarioWithIncludes(id, "Enderecos").Enderecos.Count);
        }

        [Fact]
        public void AssociateStatusChangeKeepsTheHistory()
        {
            var id = NovoUsuario(Cpf());

            // First a switch to non-associate category 1 with specialty GO, then back to associate
            // category 3.
            host.Msg("sgun/UpdateAssociado", new { IdUsuario = id, IsAssociado = false, IdTipo = 1, Especialidade = "GO", UsuarioLogadoId = 1 });
            host.Msg("sgun/UpdateAssociado", new { IdUsuario = id, IsAssociado = true, IdTipo = 3, UsuarioLogadoId = 1 });

            using (var unit = new UnitOfWork())
            {
                var usuario = unit.GetRepUsuario().GetUsuarioWithIncludes(id, "RelUsuarioAssociado", "RelUsuarioNaoAssociado", "UsuarioAnos");
                // Ordered by Id, the rows are the sign-up association (category 1), now closed,
                // then the new one (category 3), still open.
                var associacoes = usuario.RelUsuarioAssociado.OrderBy(r => r.Id).ToList();
                Assert.Equal(new[] { 1, 3 }, associacoes.Select(r => r.AssociadoId));
                Assert.True(associacoes[0].DataFim.HasValue);
                Assert.False(associacoes[1].DataFim.HasValue);
                var naoAssociado = usuario.RelUsuarioNaoAssociado.Single();
                Assert.Equal("GO", naoAssociado.Especialidade);
                Assert.True(naoAssociado.DataFim.HasValue);
                // The non-associate period lies between the end of the first association and the
                // start of the second.
                Assert.True(naoAssociado.DataIni >= associacoes[0].DataFim.Value && naoAssociado.DataFim.Value <= associacoes[1].DataIni);
                // The current year's row points at the newest association.
                Assert.Equal(associacoes[1].Id, usuario.UsuarioAnos.Single(a => a.Ano == DateTime.Now.Year).RelUsuarioAssociadoId);
            }
            var status = JObject.Parse(host.Post("sgun/GetStatusUsuario", id).Item2);
            Assert.Equal(3, (int)status["CategoriaCadastro"]);
        }

        [Fact]
        public void SgeLookupCountsDuesAsPaidOnlyForTheExemptCategories()
        {
            using (var unit = new UnitOfWork())
            {
                // The lookup reads the congress of this year that the setting EventosCongressos names (Id 1).
                var context = unit.GetContext();
                // Reuses event 1 when it exists, otherwise adds one. Its start date is then moved
                // to today unless it already falls in the current year.
                var congresso = context.Set<Data.Entities.Evento.Evento>().Find(1) ?? context.Set<Data.Entities.Evento.Evento>().Add(new Data.Entities.Evento.Evento { Descricao = "Congresso", DataCadastro = DateTime.Now, DataAtualizacao = DateTime.Now, DataFinal = DateTime.Today });
                congresso.DataInicial = congresso.DataInicial.Year == DateTime.Today.Year ? congresso.DataInicial : DateTime.Today;
                context.SaveChanges();
            }
            string titular = Cpf(), remido = Cpf();
            NovoUsuario(titular);
            // The second user signs up in category 1 and is then moved to category 6.
            host.Msg("sgun/UpdateAssociado", new { IdUsuario = NovoUsuario(remido), IsAssociado = true, IdTipo = 6, UsuarioLogadoId = 1 });

            // The lookup is by login, which here is the CPF-like text from Cpf.
            var naoPagou = host.Msg("sgun/GetUsuarioSGEByCpf", titular);
            Assert.Equal(1, (int)naoPagou["body"]["CategoriaId"]);
            // Neither user has paid dues, yet only the category 6 user, seeded as 'Remido', is
            // reported as up to date.
            Assert.False((bool)naoPagou["body"]["AnuidadeEmDia"]);
            Assert.True((bool)host.Msg("sgun/GetUsuarioSGEByCpf", remido)["body"]["AnuidadeEmDia"]);
            // A CPF with no user gets an error message in the first body entry.
            Assert.Equal("Usuário não encontrado no SGUn.", (string)host.Msg("sgun/GetUsuarioSGEByCpf", Cpf())["body"][0]["Msg"]);
        }

        [Fact]
        public void EditedObservationBecomesUnreadAgain()
        {
            var id = NovoUsuario(Cpf());
            // A second user is the reader whose read marks the filter below carries.
            var leitor = NovoUsuario(Cpf());
            host.Msg("sgun/SaveObservacao", new { UsuarioId = id, UsuarioCadastroId = 1, Observacao = "Primeira" });
            // An empty observation is refused; here body[0] is the message text itself, not an
            // object with Msg.
            Assert.Equal("Observacao é obrigatório", (string)host.Msg("sgun/SaveObservacao", new { UsuarioId = id, UsuarioCadastroId = 1, Observacao = "" })["body"][0]);
            var obs = JArray.Parse(host.Post("sgun/GetListObservacoesUser", id).Item2).Single();
            // The same filter serves the unread list, the read mark, the total and the unread list
            // again.
            var filtro = new { UserLogadoId = leitor, UsuarioId = id, ListObservacoes = new[] { new { Id = (int)obs["Id"] } } };

            Assert.Single(JArray.Parse(host.Post("sgun/GetListObservacoesNaoLidas", filtro).Item2));
            host.Msg("sgun/SaveObservacoesLidas", filtro);
            Assert.Empty(JArray.Parse(host.Post("sgun/GetListObservacoesNaoLidas", filtro).Item2));

            // Saving with the existing Id edits that observation, which then shows as unread again
            // for the reader.
            host.Msg("sgun/SaveObservacao", new { Id = (int)obs["Id"], UsuarioId = id, UsuarioCadastroId = 1, Observacao = "Editada" });
            Assert.Equal((int)obs["Id"], (int)JArray.Parse(host.Post("sgun/GetListObservacoesNaoLidas", filtro).Item2).Single()["ObsId"]);
            // The total comes back as raw text.
            Assert.Equal("1", host.Post("sgun/GetTotalObservacoes", filtro).Item2);
        }

        [Fact]
        public void ProfilePercentageCountsTheFilledChecks()
        {
            var id = NovoUsuario(Cpf());
            // Right after sign-up the profile scores 47; filling only the Lattes link raises it to
            // 53.
            Assert.Equal(47, (int)host.Msg("sgun/GetProfileCheckPercentage", id)["body"]);

            host.Msg("sgun/UpdateSocial", new { UsuarioId = id, Lattes = "http://lattes/" + id });
            Assert.Equal(53, (int)host.Msg("sgun/GetProfileCheckPercentage", id)["body"]);
            // Id 0 is answered with a plain-string body instead of a number.
            Assert.Equal("Usuário inválido", (string)host.Msg("sgun/GetProfileCheckPercentage", 0)["body"]);
        }

        [Fact]
        public void NewPositionClosesTheCurrentOneAndADuplicateIsRefused()
        {
            var id = NovoUsuario(Cpf());
            int presidente, tesoureiro;
            using (var unit = new UnitOfWork())
            {
                var cargos = unit.GetContext().Set<Cargo>();
                var a = cargos.Add(new Cargo { Nome = "Presidente", Descricao = "Presidente", Ordem = 1 });
                var b = cargos.Add(new Cargo { Nome = "Tesoureiro", Descricao = "Tesoureiro", Ordem = 2 });
                // SaveChanges fills the generated Ids read next.
                unit.GetContext().SaveChanges();
                presidente = a.Id;
                tesoureiro = b.Id;
            }

            Assert.Equal(0, (int)host.Msg("sgun/UpdateCargoUsuario", new { UsuarioId = id, CargoId = presidente, DataIni = new DateTime(2026, 1, 1) })["type"]);
            // Assigning the same position with the same start date again is answered with type 2,
            // not 0.
            Assert.Equal(2, (int)host.Msg("sgun/UpdateCargoUsuario", new { UsuarioId = id, CargoId = presidente, DataIni = new DateTime(2026, 1, 1) })["type"]);
            // A new position closes the current one: the old row's end date becomes the new start
            // date, as checked below.
            Assert.Equal(0, (int)host.Msg("sgun/UpdateCargoUsuario", new { UsuarioId = id, CargoId = tesoureiro, DataIni = new DateTime(2026, 6, 1) })["type"]);

            using (var unit = new UnitOfWork())
            {
                var historico = unit.GetContext().Set<CargoUsuario>().Where(c => c.UsuarioId == id).OrderBy(c => c.Id).ToList();
                Assert.Equal(new[] { presidente, tesoureiro }, historico.Select(c => c.CargoId));
                Assert.Equal(new DateTime(2026, 6, 1), historico[0].DataFim);
                Assert.Null(historico[1].DataFim);
            }
            // Both catalogue lists are read with a null payload.
            Assert.Contains(JArray.Parse(host.Post("sgun/GetCargos", null).Item2), c => (int)c["Id"] == tesoureiro && (string)c["Nome"] == "Tesoureiro");
            Assert.Contains(JArray.Parse(host.Post("sgun/GetUsuariosCargo", null).Item2), u => (int)u["Id"] == id && (int)u["CargoId"] == tesoureiro && (string)u["CargoNome"] == "Tesoureiro");
        }

        [Fact]
        public void PendingDocumentListsShowEachKindOfMemberOnlyWhereItsRuleHolds()
        {
            // The tag is appended to each name, so the list searches, which match on Nome, return
            // only these users.
            var tag = "Pendencia " + Cpf();
            int naoAssociado, residente;
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                // Categories 46 and 66 require a document; category 1, used for the third user,
                // was seeded with RequerDocumento 0.
                context.Database.ExecuteSqlCommand("insert or ignore into Associado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) values (46, 'Residente com documento', 1, 0, 1)");
                context.Database.ExecuteSqlCommand("insert or ignore into NaoAssociado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) values (66, 'Estudante com documento', 1, 0, 0)");
                // Users are written straight into the context rather than through SaveUser, so
                // each can carry a pending validation and a document path from the start.
                Func<string, Usuario> novo = nome => context.Usuario.Add(new Usuario { Login = Cpf(), Nome = nome + " " + tag, DataNascimento = new DateTime(1990, 1, 1), DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now });
                var a = novo("Nina");
                // First user: non-associate category 66, pending, with a document.
                a.RelUsuarioNaoAssociado.Add(new RelUsuarioNaoAssociado { NaoAssociadoId = 66, DataIni = DateTime.Now, ValidacaoGarnezo = Data.Entities.Global.ValidacaoGarnezo.Pendente, PathDocumentoComprobatorio = "/doc-nina.pdf" });
                var b = novo("Rui");
                var rel = new RelUsuarioAssociado { AssociadoId = 46, DataIni = DateTime.Now, ValidacaoGarnezo = Data.Entities.Global.ValidacaoGarnezo.Pendente, PathDocumentoComprobatorio = "/doc-rui.pdf" };
                b.RelUsuarioAssociado.Add(rel);
                // Second user: associate category 46, pending, with a current-year row in regional
                // 1 whose LiberacaoBoleto is false.
                b.UsuarioAnos.Add(new UsuarioAno { Ano = DateTime.Now.Year, RelUsuarioAssociado = rel, RegionalId = 1, LiberacaoBoleto = false });
                var c = novo("Tito");
                // Third user: associate category 1, also pending with a document.
                c.RelUsuarioAssociado.Add(new RelUsuarioAssociado { AssociadoId = 1, DataIni = DateTime.Now, ValidacaoGarnezo = Data.Entities.Global.ValidacaoGarnezo.Pendente, PathDocumentoComprobatorio = "/doc-tito.pdf" });
                context.SaveChanges();
                naoAssociado = a.Id;
                residente = b.Id;
            }
            Func<string, int[]> lista = operacao => JObject.Parse(host.Post("sgun/" + operacao, new { Search = tag, SearchCols = new[] { "Nome" }, RowStart = 0 }).Item2)["List"].Select(u => (int)u["Id"]).ToArray();

            // Each list holds one user: the non-associate in the first list, and the category 46
            // associate in the other two; the category 1 associate appears in none.
            Assert.Equal(new[] { naoAssociado }, lista("ListarResidentePendente"));
            Assert.Equal(new[] { residente }, lista("ListaResidentePendenteAssociado"));
            Assert.Equal(new[] { residente }, lista("Pendente"));
            using (var unit = new UnitOfWork())
            {
                // Setting LiberacaoBoleto on the second user's year row takes that user out of the
                // Pendente list.
                unit.GetContext().Set<UsuarioAno>().Single(x => x.UsuarioId == residente).LiberacaoBoleto = true;
                unit.GetContext().SaveChanges();
            }
            Assert.Empty(lista("Pendente"));
        }
    }
}
