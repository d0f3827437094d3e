/*
 * Drives the annual-dues service end to end. Each test posts through the shared host: Msg returns
 * a JSON envelope whose type is 0 on success and negative on the refusals seen here, and Post
 * returns the HTTP status and the raw body. Results are checked both in those answers and directly
 * in the database through UnitOfWork. Helpers write the rows a test needs straight to the store
 * (payees, and users with one category and a billing address), and they create each anuidade in a
 * year of its own, since the service refuses a second anuidade for the same year. Tests then add
 * deadlines per category, generate dues per user, and read back the resulting charges.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Business;
using Data.Entities;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Annual dues (create, categories and deadlines, generation, import, lists) through HTTP.
    [Collection("Host")]
    public class AnuidadesJobTests
    {
        /// <summary>
        /// These are category ids from the Associado rows the constructor seeds: 1 is 'Titular' and
        /// 6 is 'Remido'. The tests give category 6 a zero price, and its dues come out settled
        /// (Finalizada).
        /// </summary>
        private const int Pago = 1;
        private const int Isento = 6;
        /// <summary>
        /// Shared by every test in the class and incremented with Interlocked.Increment before each
        /// use, so no two anuidades get the same year even when calls overlap. AddAnuidade refuses
        /// a repeated year.
        /// </summary>
        private static int lastYear = 2160;
        private readonly HostFixture host;

        public AnuidadesJobTests(HostFixture host)
        {
            this.host = host;
            // INSERT OR IGNORE is SQLite syntax that skips rows whose Id already exists. xUnit
            // builds a new instance for each test, so this runs many times and leaves the seeded
            // rows as they are. Category 5 ('Emérito') is seeded too, and no test gives it a
            // deadline.
            using (var unit = new UnitOfWork())
            {
                var db = unit.GetContext().Database;
                db.ExecuteSqlCommand("INSERT OR IGNORE INTO Associado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (1, 'Titular', 0, 0, 1), (5, 'Emérito', 0, 0, 1), (6, 'Remido', 0, 0, 1)");
                db.ExecuteSqlCommand("INSERT OR IGNORE INTO Regional (Id, Descricao) VALUES (1, 'Brasil'), (35, 'Correspondente')");
            }
        }

        private static int NewBeneficiario()
        {
            // Writes the payee straight to the store; SaveChanges fills in its Id. Bank code 341
            // is the one the Itau slip generator accepts in BusinessRulesTests.
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                var b = context.Set<BeneficiarioBoleto>().Add(new BeneficiarioBoleto { CodigoBanco = "341", Agencia = "1234", ContaCorrente = "12345", DigitoContaCorrente = "6", Carteira = 109, Especie = "DM", CpfCnpj = "12345678000199", NomeTitular = "SGUN" });
                context.SaveChanges();
                return b.Id;
            }
        }

        // A new year of dues with its payee, as GetAnuidadeById answers it.
        private JObject NewAnuidade(string descricao)
        {
            // Adds an anuidade with the next free year and a new payee, then reads it back using
            // the id found first in the answer's body. Callers therefore get the stored shape,
            // including the BeneficiariosBoletoAnuidade rows and their ids.
            var added = host.Msg("sgun/AddAnuidade", new { AnoAnuidade = Interlocked.Increment(ref lastYear), Descricao = descricao, BeneficiariosBoletoAnuidade = new[] { new { BeneficiarioBoletoId = NewBeneficiario() } } });
            Assert.Equal(0, (int)added["type"]);
            return JObject.Parse(host.Post("sgun/GetAnuidadeById", int.Parse((string)added["body"][0])).Item2);
        }

        private static int NewUser(string login, string nome, int categoria)
        {
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                // Each user gets one category link, a billing address flagged DeCobranca, and an
                // email built from the login. The email lets VerificarActiveRecentAnuidade find
                // the user by address.
                var user = new Usuario { Login = login, Nome = nome, CrmUf = "SP", Crm = "1234", DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now };
                user.RelUsuarioAssociado.Add(new RelUsuarioAssociado { AssociadoId = categoria, DataIni = DateTime.Now });
                user.Enderecos.Add(new Endereco { Tipo = "Residencial", Logradouro = "Rua A", Numero = "10", Bairro = "Centro", Cidade = "São Paulo", Estado = "SP", Cep = "01000000", DeCobranca = true });
                user.Emails.Add(new Email { Descricao = login + "@exemplo.org" });
                context.Usuario.Add(user);
                context.SaveChanges();
                return user.Id;
            }
        }

        private static Cobranca CobrancaOf(int anuidadeGeradaId)
        {
            using (var unit = new UnitOfWork())
            {
                // Follows the generated dues to its CobrancaId, then loads that charge. Single
                // throws unless exactly one charge has that id.
                var cobrancaId = unit.GetRepAnuidadeGerada().GetAnuidadeGeradaById(anuidadeGeradaId).CobrancaId;
                return unit.GetContext().Set<Cobranca>().Single(c => c.Id == cobrancaId);
            }
        }

        private JToken Prazo(int anuidadeId, int categoria, string prazo, decimal garnezo, decimal febrasgo = 0)
        {
            // Adds one deadline for one category. prazo is a year-month-day string, and the
            // Febrasgo value defaults to zero. The envelope is returned unchecked so that tests
            // can assert on refusals.
            return host.Msg("sgun/AddAnuidadeCategoriaPrazo", new { AnuidadeId = anuidadeId, ListCategoriaPrazo = new[] { new { AnuidadeId = anuidadeId, CategoriaAssociado = categoria, Prazo = prazo, ValorGarnezo = garnezo, ValorFebrasgo = febrasgo } } });
        }

        [Fact]
        public void AnuidadeWithDeadlinesIsAddedAndReadBack()
        {
            var anuidade = NewAnuidade("Anuidade de teste");
            var ano = (int)anuidade["AnoAnuidade"];
            Assert.Equal(0, (int)Prazo((int)anuidade["Id"], Pago, ano + "-03-31", 500, 100)["type"]);

            var list = JArray.Parse(host.Post("sgun/GetListAnuidade", null).Item2);
            Assert.Contains(list, a => (int)a["Id"] == (int)anuidade["Id"] && (string)a["Descricao"] == "Anuidade de teste" && (int)a["AnoAnuidade"] == ano);
            // The year belongs to this anuidade alone, so exactly one deadline comes back, with
            // category id 1 turned into its name.
            var prazos = JArray.Parse(host.Post("sgun/GetAllAnuidadeCategoriaPrazoByAno", ano).Item2);
            var prazo = Assert.Single(prazos);
            Assert.Equal("Titular", (string)prazo["CategoriaAssociadoNome"]);
            Assert.Equal(500m, (decimal)prazo["ValorGarnezo"]);

            // An empty card-payee list is accepted when a boleto payee is given.
            var semCartao = host.Msg("sgun/AddAnuidade", new { AnoAnuidade = Interlocked.Increment(ref lastYear), Descricao = "Sem cartão", BeneficiariosBoletoAnuidade = new[] { new { BeneficiarioBoletoId = NewBeneficiario() } }, BeneficiariosCartaoAnuidade = new object[0] });
            Assert.Equal(0, (int)semCartao["type"]);
        }

        [Fact]
        public void SecondAnuidadeForTheSameYearAndMissingDescriptionAreRefused()
        {
            var anuidade = NewAnuidade("Anuidade única do ano");
            var ano = (int)anuidade["AnoAnuidade"];
            var beneficiarios = new[] { new { BeneficiarioBoletoId = (int)anuidade["BeneficiariosBoletoAnuidade"][0]["BeneficiarioBoletoId"] } };

            // Reusing the year with a different description is refused with type -1 and a message
            // that names the year.
            var dup = host.Msg("sgun/AddAnuidade", new { AnoAnuidade = ano, Descricao = "Outra", BeneficiariosBoletoAnuidade = beneficiarios });
            Assert.Equal(-1, (int)dup["type"]);
            Assert.Contains("Já existe uma anuidade para o Ano " + ano, dup["body"].ToString());

            // An empty description is refused on update as well; this check only needs a nonzero
            // type.
            var semDescricao = host.Msg("sgun/UpdateAnuidade", new { Id = (int)anuidade["Id"], AnoAnuidade = ano, Descricao = "", BeneficiariosBoletoAnuidade = beneficiarios });
            Assert.NotEqual(0, (int)semDescricao["type"]);
            Assert.Contains("Deve ser informado a descrição da Anuidade.", semDescricao["body"].ToString());

            // The read-back after a valid update proves the new description was stored.
            Assert.Equal(0, (int)host.Msg("sgun/UpdateAnuidade", new { Id = (int)anuidade["Id"], AnoAnuidade = ano, Descricao = "Descrição nova", BeneficiariosBoletoAnuidade = beneficiarios })["type"]);
            Assert.Equal("Descrição nova", (string)JObject.Parse(host.Post("sgun/GetAnuidadeById", (int)anuidade["Id"]).Item2)["Descricao"]);
        }

        [Fact]
        public void LaterDeadlinesMustCostMoreOnAddAndUpdateAndRemovedOnesAreGone()
        {
            var anuidade = NewAnuidade("Prazos");
            var id = (int)anuidade["Id"];
            var ano = (int)anuidade["AnoAnuidade"];
            // Titular gets 500 by the end of March and 600 by the end of December. The results are
            // not checked, since the later deadline costs more.
            Prazo(id, Pago, ano + "-03-31", 500);
            Prazo(id, Pago, ano + "-12-31", 600);

            // A June deadline falls between March (500) and December (600), so its price must stay
            // below the later 600. A price of 700 is refused, and the message quotes R$ 600,00.
            var caro = Prazo(id, Pago, ano + "-06-30", 700);
            Assert.Equal(-1, (int)caro["type"]);
            Assert.Equal("O valor Garnezo deve ser menor que R$ 600,00.", (string)caro["body"]);
            // An item without a Prazo is refused with a message that mentions the field.
            var semPrazo = host.Msg("sgun/AddAnuidadeCategoriaPrazo", new { AnuidadeId = id, ListCategoriaPrazo = new[] { new { AnuidadeId = id, CategoriaAssociado = Pago, ValorGarnezo = 100 } } });
            Assert.Contains("Prazo", semPrazo["body"].ToString());

            var prazos = JArray.Parse(host.Post("sgun/GetAllAnuidadeCategoriaPrazoByAnuidadeId", id).Item2);
            var dezembro = prazos.Single(p => ((DateTime)p["Prazo"]).Month == 12);
            // Lowering December to 400 would make it cheaper than March, so the message asks for
            // more than R$ 500,00. A price of 650 sits above March and is accepted.
            var barato = host.Msg("sgun/UpdateAnuidadeCategoriaPrazo", new { Id = (int)dezembro["Id"], CategoriaAssociado = Pago, Prazo = ano + "-12-31", ValorGarnezo = 400 });
            Assert.Equal("O valor Garnezo deve ser maior que R$ 500,00.", (string)barato["body"]);
            Assert.Equal(0, (int)host.Msg("sgun/UpdateAnuidadeCategoriaPrazo", new { Id = (int)dezembro["Id"], CategoriaAssociado = Pago, Prazo = ano + "-12-31", ValorGarnezo = 650 })["type"]);
            Assert.Equal(650m, (decimal)JObject.Parse(host.Post("sgun/GetAnuidadeCategoriaPrazoById", (int)dezembro["Id"]).Item2)["ValorGarnezo"]);

            // RemoveAnuidadeCategoriaPrazo takes an array of deadline ids.
            Assert.Equal(0, (int)host.Msg("sgun/RemoveAnuidadeCategoriaPrazo", new[] { (int)dezembro["Id"] })["type"]);
            // Filtro here is the anuidade id. With December gone, the March deadline is the only
            // row left.
            var restantes = JObject.Parse(host.Post("sgun/GetAllAnuidadeCategoriaPrazoByFilter", new { Filtro = id, RowStart = 0 }).Item2);
            Assert.Equal(1, (int)restantes["TotalRows"]);
            Assert.Equal(3, ((DateTime)restantes["List"][0]["Prazo"]).Month);
        }

        [Fact]
        public void SingleGenerationChargesTheNextDeadlineOnceAndFreeDuesAreSettled()
        {
            var anuidade = NewAnuidade("Geração");
            var ano = (int)anuidade["AnoAnuidade"];
            // Titular pays 600 by December or 500 by March, Remido pays nothing, and category 5
            // has no deadline at all. Logins embed the year, so they stay unique across tests.
            Prazo((int)anuidade["Id"], Pago, ano + "-03-31", 500);
            Prazo((int)anuidade["Id"], Pago, ano + "-12-31", 600);
            Prazo((int)anuidade["Id"], Isento, ano + "-12-31", 0);
            var pagante = NewUser("7100" + ano + "001", "Helena Pagante", Pago);
            var isento = NewUser("7100" + ano + "002", "Otávio Isento", Isento);
            var semPrazo = NewUser("7100" + ano + "003", "Sem Prazo", 5);
            // Builds a single-generation request for one user against this anuidade.
            object Gera(int usuario) => new { UsuarioId = usuario, AnuidadeId = (int)anuidade["Id"], AplicacaoId = 1, BeneficiarioBoletoId = (int)anuidade["BeneficiariosBoletoAnuidade"][0]["Id"] };

            var gerada = JObject.Parse(host.Post("sgun/GenerateAnuidadeUnica", Gera(pagante)).Item2);
            Assert.Equal("Anuidade gerada com sucesso", (string)gerada["Mensagem"]);
            // A second request for the same user, an unknown user id, and a user whose category
            // has no deadline each return their own Mensagem instead of generating dues.
            Assert.Equal("Usuário ja teve uma anuidade gerada para esta anuidade.", (string)JObject.Parse(host.Post("sgun/GenerateAnuidadeUnica", Gera(pagante)).Item2)["Mensagem"]);
            Assert.Equal("Usuário inválido.", (string)JObject.Parse(host.Post("sgun/GenerateAnuidadeUnica", Gera(987654)).Item2)["Mensagem"]);
            Assert.Equal("Não há registro de categoria/prazo na anuidade para a categoria deste usuário.", (string)JObject.Parse(host.Post("sgun/GenerateAnuidadeUnica", Gera(semPrazo)).Item2)["Mensagem"]);
            // The Remido user's zero-price dues are generated here without a check; they are
            // inspected below.
            host.Post("sgun/GenerateAnuidadeUnica", Gera(isento));

            // The payer has exactly one generated row despite two requests, and the row is not
            // marked as batch-generated.
            var doPagante = (JObject)Assert.Single(JArray.Parse(host.Post("sgun/GetListAnuidadeGeradaByUsuarioId", pagante).Item2));
            Assert.False((bool)doPagante["GeradaEmLote"]);
            var cobranca = CobrancaOf((int)doPagante["Id"]);
            Assert.Equal((string)doPagante["TokenCobranca"], cobranca.TokenCobranca);
            // The charge takes the latest deadline as gross (600) and the earliest as net (500),
            // and the discount is the difference: 600 - 500 = 100.
            Assert.Equal(600m, cobranca.ValorBruto);
            Assert.Equal(500m, cobranca.ValorLiquido);
            Assert.Equal(100m, cobranca.ValorDesconto);
            // The slip instruction states the discount until the first deadline, then the amount
            // to charge.
            var instrucao = (string)JObject.Parse(host.Post("sgun/GetCobrancaUpdate", cobranca.Id).Item2)["CedenteBoleto"]["Instrucao1"];
            Assert.StartsWith("Até 31/03/" + ano + ", Desc. de R$ 100,00 - Cobrar R$ ", instrucao);
            var doIsento = (int)JArray.Parse(host.Post("sgun/GetListAnuidadeGeradaByUsuarioId", isento).Item2).Single()["Id"];
            // A zero-price charge is finished as soon as it is generated.
            Assert.Equal(StatusCobranca.Finalizada, CobrancaOf(doIsento).StatusCobranca);

            // The CpfCnpj filter field also matches the user's name: "Helena" finds only the
            // payer's row.
            var filtro = new { Filtro = new { AnoAnuidade = ano, CpfCnpj = "Helena" }, RowStart = 0 };
            var lista = JObject.Parse(host.Post("sgun/GetAllAnuidadeGeradaByFilter", filtro).Item2);
            Assert.Equal((int)doPagante["Id"], (int)Assert.Single(lista["List"])["Id"]);
            // The ids of all dues for the year cover both users and are compared in any order; the
            // user without a deadline has none.
            Assert.Equal(new[] { doIsento, (int)doPagante["Id"] }.OrderBy(x => x), JArray.Parse(host.Post("sgun/GetIdsAnuidadeGeradaByFilter", new { Filtro = new { AnoAnuidade = ano } }).Item2).Select(x => (int)x).OrderBy(x => x));
        }

        [Fact]
        public void SettledDuesAreKeptWhenAListIsDeleted()
        {
            var anuidade = NewAnuidade("Exclusão");
            var ano = (int)anuidade["AnoAnuidade"];
            Prazo((int)anuidade["Id"], Pago, ano + "-12-31", 300);
            Prazo((int)anuidade["Id"], Isento, ano + "-12-31", 0);
            // One user gets a 300 charge that stays open, and the other a zero charge that is
            // settled at once.
            var aberta = NewUser("7200" + ano + "001", "Aberta Silva", Pago);
            var quitada = NewUser("7200" + ano + "002", "Quitada Souza", Isento);
            foreach (var u in new[] { aberta, quitada })
                host.Post("sgun/GenerateAnuidadeUnica", new { UsuarioId = u, AnuidadeId = (int)anuidade["Id"], AplicacaoId = 1, BeneficiarioBoletoId = (int)anuidade["BeneficiariosBoletoAnuidade"][0]["Id"] });
            var ids = new[] { aberta, quitada }.Select(u => (int)JArray.Parse(host.Post("sgun/GetListAnuidadeGeradaByUsuarioId", u).Item2).Single()["Id"]).ToArray();

            // Deleting both is refused with -1 and names the settled user, yet the open dues are
            // still removed. As the next two checks show, only the settled dues survive.
            var apagar = host.Msg("sgun/DeleteListAnuidadeGerada", ids);
            Assert.Equal(-1, (int)apagar["type"]);
            Assert.Contains("Quitada Souza", apagar["body"].ToString());

            Assert.Empty(JArray.Parse(host.Post("sgun/GetListAnuidadeGeradaByUsuarioId", aberta).Item2));
            Assert.Single(JArray.Parse(host.Post("sgun/GetListAnuidadeGeradaByUsuarioId", quitada).Item2));
        }

        [Fact]
        public void DuesDeletedWithTheirPaymentLeaveOtherSlipsAlone()
        {
            var anuidade = NewAnuidade("Exclusão com pagamento");
            var ano = (int)anuidade["AnoAnuidade"];
            Prazo((int)anuidade["Id"], Pago, ano + "-12-31", 300);
            var usuario = NewUser("7400" + ano + "001", "Boleto Alves", Pago);
            int alheio;
            using (var unit = new UnitOfWork())
            {
                var db = unit.GetContext().Database;
                // sqlite_sequence keeps the last AUTOINCREMENT value per table, and IFNULL turns a
                // missing row into 0, so alheio is the id the next Pagamento row will receive. An
                // unrelated CedenteBoleto is given that id, and the final check shows that
                // deleting the dues with their payment did not remove it.
                alheio = db.SqlQuery<int>("SELECT IFNULL((SELECT seq FROM sqlite_sequence WHERE name = 'Pagamento'), 0) + 1").Single();
                db.ExecuteSqlCommand("INSERT OR IGNORE INTO CedenteBoleto (Id, DataVencimento) VALUES ({0}, {1})", alheio, DateTime.Today);
            }
            host.Post("sgun/GenerateAnuidadeUnica", new { UsuarioId = usuario, AnuidadeId = (int)anuidade["Id"], AplicacaoId = 1, BeneficiarioBoletoId = (int)anuidade["BeneficiariosBoletoAnuidade"][0]["Id"] });
            var gerada = (int)JArray.Parse(host.Post("sgun/GetListAnuidadeGeradaByUsuarioId", usuario).Item2).Single()["Id"];

            // Deletes the generated dues together with its payment, and the call succeeds with
            // type 0.
            Assert.Equal(0, (int)host.Msg("sgun/DeleteListAnuidadeGeradaWithPagamento", new[] { gerada })["type"]);
            Assert.Empty(JArray.Parse(host.Post("sgun/GetListAnuidadeGeradaByUsuarioId", usuario).Item2));
            using (var unit = new UnitOfWork())
                Assert.True(unit.GetContext().Set<CedenteBoleto>().Any(c => c.Id == alheio));
        }

        [Fact]
        public void ImportedSheetIsRecordedOnceAndStopsAtTheSpreadsheetLicence()
        {
            // Each run uses a fresh file name, since a repeated name is refused.
            var arquivo = "importa-" + Guid.NewGuid().ToString("N") + ".xlsx";
            var pasta = Path.Combine(Path.GetTempPath(), "sgun-importa");
            // CreateDirectory builds every missing folder along the path and does nothing if the
            // folder already exists. The payload's path points at this temp folder.
            Directory.CreateDirectory(pasta + "/Arquivos/TempAnuidade");
            object Envio() => new { model = new { Arquivo = arquivo, Data = new byte[] { 0x50, 0x4B, 3, 4 } }, path = pasta };

            // The import row may appear only after the call returns, so the search is polled up to
            // 40 times, 250 ms apart, about ten seconds in all.
            Assert.Equal(0, (int)host.Msg("sgun/ProcessArquivoDeImportaAnuidade", Envio())["type"]);
            JToken importado = null;
            for (var i = 0; i < 40 && importado == null; i++, Thread.Sleep(250))
                importado = JObject.Parse(host.Post("sgun/GetAllImportaAnuidade", new { Filtro = new { Busca = arquivo, TipoBuscaCnab = "" }, RowStart = 0 }).Item2)["List"].FirstOrDefault();
            Assert.NotNull(importado);
            // A fresh import is dated today and waits in Aguardando status.
            Assert.Equal(DateTime.Today, ((DateTime)importado["DataCadastro"]).Date);
            Assert.Equal((int)Data.Entities.Anuidade.ImportaAnuidadeStatus.Aguardando, (int)importado["Status"]);
            Assert.Equal(arquivo, (string)JObject.Parse(host.Post("sgun/GetImportaAnuidadeById", (int)importado["Id"]).Item2)["Arquivo"]);

            // Sending the same file name again is refused with a message.
            var repetido = host.Msg("sgun/ProcessArquivoDeImportaAnuidade", Envio());
            Assert.Equal("Arquivo ja foi importado anteriormente.", (string)repetido["body"]);

            // A pending import has no details yet; ListarRelatorioImportacao can't total it, so the row goes.
            using (var unit = new UnitOfWork())
                unit.GetContext().Database.ExecuteSqlCommand("DELETE FROM ImportaAnuidade WHERE Id = {0}", (int)importado["Id"]);

            // Without credentials the post is answered with 401, and after a one-second wait no
            // row exists under the new name.
            arquivo = "sem-credencial-" + Guid.NewGuid().ToString("N") + ".xlsx";
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, host.Post("sgun/ProcessArquivoDeImportaAnuidade", Envio(), credentials: false).Item1);
            Thread.Sleep(1000);
            Assert.Empty(JObject.Parse(host.Post("sgun/GetAllImportaAnuidade", new { Filtro = new { Busca = arquivo, TipoBuscaCnab = "" }, RowStart = 0 }).Item2)["List"]);
        }

        [Fact]
        public void RecentDuesAreFoundByLoginOrEmailWithTheirChargeStatus()
        {
            // This uses the real next calendar year rather than the counter. An anuidade for that
            // year may already exist from an earlier run, so it is reused instead of added, since
            // a year takes only one.
            var proximo = DateTime.Now.Year + 1;
            var existente = JArray.Parse(host.Post("sgun/GetListAnuidade", null).Item2).FirstOrDefault(a => (int)a["AnoAnuidade"] == proximo);
            if (existente == null)
            {
                var added = host.Msg("sgun/AddAnuidade", new { AnoAnuidade = proximo, Descricao = "Próxima", BeneficiariosBoletoAnuidade = new[] { new { BeneficiarioBoletoId = NewBeneficiario() } } });
                existente = JObject.Parse(host.Post("sgun/GetAnuidadeById", int.Parse((string)added["body"][0])).Item2);
            }
            var anuidadeId = (int)existente["Id"];
            var beneficiario = (int)existente["BeneficiariosBoletoAnuidade"][0]["Id"];
            // A Remido deadline at zero makes the generated charge settled (Finalizada). The
            // result is not checked, because the deadline may already exist.
            host.Msg("sgun/AddAnuidadeCategoriaPrazo", new { AnuidadeId = anuidadeId, ListCategoriaPrazo = new[] { new { AnuidadeId = anuidadeId, CategoriaAssociado = Isento, Prazo = proximo + "-12-31", ValorGarnezo = 0 } } });
            // The Ticks digits from the tenth on give a login that changes on every run.
            var login = "73" + DateTime.Now.Ticks.ToString().Substring(9);
            var usuario = NewUser(login, "Recente Lima", Isento);
            host.Post("sgun/GenerateAnuidadeUnica", new { UsuarioId = usuario, AnuidadeId = anuidadeId, AplicacaoId = 1, BeneficiarioBoletoId = beneficiario });

            // The user is found by email rather than login. The answer carries the login and, as
            // AnoInicial, the year of the dues found, which is the next year inside the requested
            // range.
            var porEmail = JObject.Parse(host.Post("sgun/VerificarActiveRecentAnuidade", new { Login = login + "@exemplo.org", AnoInicial = proximo - 1, AnoFinal = proximo, StatusAnuidadeId = (int)StatusCobranca.Finalizada }).Item2);
            Assert.Equal(login, (string)porEmail["Login"]);
            Assert.Equal(proximo, (int)porEmail["AnoInicial"]);
            // With a status the charge does not have, nothing matches and Login comes back null.
            var outroStatus = JObject.Parse(host.Post("sgun/VerificarActiveRecentAnuidade", new { Login = login, AnoInicial = proximo - 1, AnoFinal = proximo, StatusAnuidadeId = (int)StatusCobranca.Aberta }).Item2);
            Assert.Null((string)outroStatus["Login"]);
        }
    }
}
