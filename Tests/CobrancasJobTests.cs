/*
 * Integration tests for the billing endpoints, run against the web host shared by the Host
 * collection. Each test seeds what it needs directly through a fresh UnitOfWork. It then calls
 * endpoints through the fixture's Msg and Post helpers, or through AsUser when a signed-in user is
 * needed, and reads the database back to check what the server stored. Logins, bank accounts,
 * affiliation numbers, ports and years are derived from the shared serial, so they do not collide
 * with rows left by other tests or earlier runs. The tests expect Msg answers to have type 0 when
 * accepted and -1 when refused.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Business;
using Business.Utils;
using Data.Entities;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Billing, bank slips, card payments, CNAB returns and beneficiaries through HTTP.
    [Collection("Host")]
    public class CobrancasJobTests
    {
        /// <summary>
        /// Starts at the low 16 bits of the tick count (0 to 65535), so each run begins at a
        /// different point. It is shared by all instances, advanced through Unique, and also read
        /// directly by some tests.
        /// </summary>
        private static int serial = Environment.TickCount & 0xFFFF;
        private readonly HostFixture host;

        /// <summary>
        /// xUnit builds a new instance for each test, so this insert runs before every test. INSERT
        /// OR IGNORE turns it into a no-op once Associado 1 exists; that is the row NewUser's
        /// relation points to.
        /// </summary>
        public CobrancasJobTests(HostFixture host)
        {
            this.host = host;
            using (var unit = new UnitOfWork())
                unit.GetContext().Database.ExecuteSqlCommand("INSERT OR IGNORE INTO Associado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (1, 'Titular', 0, 0, 1)");
        }

        private static string Unique()
        {
            // Interlocked keeps the values distinct even when tests run on parallel threads. D6
            // pads to six digits, so serial 1234 gives "001235"; larger values simply grow longer.
            return Interlocked.Increment(ref serial).ToString("D6");
        }

        private static T Add<T>(T entity) where T : class
        {
            // Saves the entity in its own short-lived unit and returns the same instance, whose
            // generated key the tests then use.
            using (var unit = new UnitOfWork())
            {
                unit.GetContext().Set<T>().Add(entity);
                unit.GetContext().SaveChanges();
                return entity;
            }
        }

        private static Usuario NewUser()
        {
            // The login is "4", then six unique digits, then "0001", for example "40012350001".
            // The user gets an open associate relation to category 1, plus an email, a phone and a
            // billing address with DeCobranca set, all saved together by Add.
            var login = "4" + Unique() + "0001";
            var user = new Usuario { Guid = Guid.NewGuid(), Login = login, Nome = "Pagador " + login, DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now };
            user.RelUsuarioAssociado.Add(new RelUsuarioAssociado { AssociadoId = 1, DataIni = DateTime.Now });
            user.Emails.Add(new Email { Descricao = login + "@exemplo.org" });
            user.Telefones.Add(new Telefone { TelefoneDDI = "55", TelefoneDDD = "11", Numero = "999990000" });
            user.Enderecos.Add(new Endereco { Tipo = "Residencial", Logradouro = "Rua A", Numero = "10", Bairro = "Centro", Cidade = "São Paulo", Estado = "SP", Cep = "01001000", DeCobranca = true });
            return Add(user);
        }

        private static BeneficiarioBoleto NewSlipPayee()
        {
            // A unique ContaCorrente keeps each new beneficiary distinct from earlier ones.
            return Add(new BeneficiarioBoleto { CodigoBanco = "341", Agencia = "1234", ContaCorrente = Unique(), DigitoContaCorrente = "1", Carteira = 109, Especie = "DM", CpfCnpj = "11222333000181", NomeTitular = "Associação" });
        }

        // A call made as the logged-in user (headers guid and us_cookie, as the sign-in hands them out).
        private JObject AsUser(Usuario user, string path, object body)
        {
            // Every request also carries the fixture's Basic credentials and Referer. guid is the
            // user's Guid encoded with the Keyword setting, and us_cookie is a CookieUser for the
            // user's id encoded with that Guid as the key. GetResponse throws WebException on an
            // error status, so a failing call fails the test.
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + host.Port + "/" + path);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Referer = HostFixture.Referer + "/";
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(HostFixture.Token + ":" + HostFixture.Secret));
            request.Headers["guid"] = Cripto.XoftEncode(user.Guid.ToString(), UAppSettings.GetSetting("Keyword"));
            request.Headers["us_cookie"] = Cripto.XoftEncode(JsonConvert.SerializeObject(new RepUsuario.CookieUser(user.Id)), user.Guid.ToString());
            using (var writer = new System.IO.StreamWriter(request.GetRequestStream()))
                writer.Write(JsonConvert.SerializeObject(body));
            using (var reader = new System.IO.StreamReader(request.GetResponse().GetResponseStream()))
                return JObject.Parse(reader.ReadToEnd());
        }

        private JObject NewCharge(Usuario user, decimal valor, object cedenteBoleto, int beneficiarioBoletoId, int beneficiarioCartaoId = 0, object cedenteCartao = null)
        {
            // Posts to SaveCobrancaWithPayment as the user; the member names of the anonymous
            // objects become the JSON keys. A zero value sends ValorDesconto 100, and any other
            // value sends 0. For a slip, pass cedenteBoleto and a slip beneficiary; for a card,
            // pass null, a card beneficiary and cedenteCartao.
            var endereco = new { Logradouro = "Rua A", Numero = "10", Bairro = "Centro", Cidade = "São Paulo", Estado = "SP", Cep = "01001000", Pais = "Brasil" };
            var cob = new { DescricaoCobranca = "Curso " + Unique(), ValorBruto = valor, ValorDesconto = valor == 0 ? 100 : 0, ValorLiquido = valor, UsuarioCobranca = new { EnderecoCobranca = endereco } };
            var novaCobranca = new { UsuarioId = user.Id, BeneficiarioBoletoId = beneficiarioBoletoId, BeneficiarioCartaoId = beneficiarioCartaoId };
            return AsUser(user, "sgun/SaveCobrancaWithPayment", new { novaCobranca, cob, cedenteBoleto, cedenteCartao, codSeguranca = "123" });
        }

        private static int LastChargeOf(Usuario user)
        {
            // Takes the highest id among the user's charges, which is the one created last; the
            // user must already have at least one charge.
            using (var unit = new UnitOfWork())
                return unit.GetContext().Set<Cobranca>().Where(c => c.UsuarioCobranca.LoginUsuario == user.Login).Max(c => c.Id);
        }

        private static Cobranca Charge(int id)
        {
            // Eager-loads Pagamento and its Recebivel, because the entity is read after its unit
            // is disposed.
            using (var unit = new UnitOfWork())
                return unit.GetContext().Set<Cobranca>().Include("Pagamento.Recebivel").Single(c => c.Id == id);
        }

        [Fact]
        public void BeneficiariesAreSavedAndReadBackAndOnesMissingARequiredFieldAreRefused()
        {
            // A valid slip beneficiary and a valid card beneficiary are accepted. A slip with an
            // empty Agencia and a card without ChaveAcesso are refused with their messages, and
            // the list shows only the valid slip account.
            var conta = Unique();
            // Reads serial at this moment, which makes the affiliation number unique for the run;
            // the refused card uses the next number.
            var afiliacao = 700000 + serial;
            var slip = new { CodigoBanco = "341", Agencia = "4321", ContaCorrente = conta, DigitoContaCorrente = "7", Carteira = 109, Especie = "DM", CpfCnpj = "11222333000181", NomeTitular = "Tesouraria" };
            Assert.Equal(0, (int)host.Msg("sgun/AddBeneficiarioBoleto", slip)["type"]);
            Assert.Equal(0, (int)host.Msg("sgun/AddBeneficiarioCartao", new { Descricao = "Loja virtual", BeneficiarioCartaoType = 1, NumeroAfiliacao = afiliacao, ChaveAcesso = "chave" })["type"]);

            var noAgency = host.Msg("sgun/AddBeneficiarioBoleto", new { slip.CodigoBanco, Agencia = "", ContaCorrente = conta + "9", slip.DigitoContaCorrente, slip.Carteira, slip.Especie, slip.CpfCnpj, slip.NomeTitular });
            var noKey = host.Msg("sgun/AddBeneficiarioCartao", new { Descricao = "Sem chave", NumeroAfiliacao = afiliacao + 1 });

            Assert.Contains(noAgency["body"], m => (string)m["Msg"] == "A agência bancária é obrigatório.");
            Assert.Contains(noKey["body"], m => (string)m["Msg"] == "A chave de acesso é obrigatório.");
            Assert.Equal(-1, (int)noKey["type"]);
            var all = JArray.Parse(host.Post("sgun/GetAllBeneficiarioBoleto", null).Item2);
            Assert.Single(all, b => (string)b["ContaCorrente"] == conta && (string)b["Agencia"] == "4321");
            Assert.DoesNotContain(all, b => (string)b["ContaCorrente"] == conta + "9");
            Assert.Equal("Loja virtual", (string)JObject.Parse(host.Post("sgun/GetBeneficiarioCartaoByNumeroAfiliacao", afiliacao).Item2)["Descricao"]);
        }

        [Fact]
        public void NewChargeIsPaidBySlipOrByCardAsItsBeneficiaryAndAZeroChargeIsSettled()
        {
            // A slip charge returns slip HTML and stores a Boleto. A zero charge is settled at
            // once with the note checked below. A card charge refused by the local server stays
            // inactive and unpaid.
            var user = NewUser();
            var slip = NewSlipPayee();
            var vencimento = new { DataVencimento = DateTime.Today.AddDays(20) };

            var bySlip = NewCharge(user, 250, vencimento, slip.Id);
            Assert.True((bool)bySlip["Sucesso"], bySlip.ToString());
            Assert.Contains("Itaú", (string)bySlip["Retorno"]["HtmlBoleto"]);
            Assert.IsAssignableFrom<Boleto>(Charge(LastChargeOf(user)).Pagamento);

            var free = NewCharge(user, 0, vencimento, slip.Id);
            Assert.True((bool)free["Sucesso"], free.ToString());
            var settled = Charge(LastChargeOf(user));
            Assert.Equal(StatusCobranca.Paga, settled.StatusCobranca);
            Assert.Equal("Palestrante", settled.Pagamento.Recebivel.Observacao);

            // The card operator's server (a local stand-in) refuses the card: the card payment is kept inactive.
            var listener = new HttpListener();
            // The port is 20000 plus serial modulo 20000, so it falls between 20000 and 39999;
            // serial 45000 gives 25000. The listener answers only one request, with an error XML
            // in code page 28591 (Latin-1), and the card beneficiary's UrlProcessamento points at
            // it.
            var url = "http://127.0.0.1:" + (20000 + serial % 20000) + "/cielo/";
            listener.Prefixes.Add(url);
            listener.Start();
            listener.BeginGetContext(ar =>
            {
                var response = listener.EndGetContext(ar).Response;
                response.Close(Encoding.GetEncoding(28591).GetBytes("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><erro><codigo>17</codigo><mensagem>Transacao nao autorizada</mensagem></erro>"), false);
            }, null);
            try
            {
                var card = Add(new BeneficiarioCartao { Descricao = "Cielo", NumeroAfiliacao = 800000 + serial, ChaveAcesso = "k", UrlProcessamento = url });
                var byCard = NewCharge(user, 300, null, 0, card.Id, new { NumeroCartao = "4111111111111111", Bandeira = "visa", DataVencimentoCartao = "2031-12-01", NomePortador = "PAGADOR", Parcela = 1 });

                Assert.Equal("Transacao nao autorizada", (string)byCard["Retorno"]["Mensagem"]);
                var charge = Charge(LastChargeOf(user));
                Assert.IsAssignableFrom<Cartao>(charge.Pagamento);
                Assert.False(charge.Pagamento.Ativo);
                Assert.NotEqual(StatusCobranca.Paga, charge.StatusCobranca);
            }
            finally
            {
                // Closing in finally frees the port even when an assertion fails.
                listener.Close();
            }
        }

        private static string CnabFile(params Tuple<int, decimal, decimal>[] detalhes)
        {
            // Builds a return file of 400-character lines: a header, one detail line per tuple,
            // and a trailer starting with 9. The lines are joined with CRLF, encoded in Latin-1
            // and returned as Base64. put overwrites a line at a zero-based position without
            // changing its length.
            Func<string, int, string, string> put = (line, pos, s) => line.Substring(0, pos) + s + line.Substring(pos + s.Length);
            var hoje = DateTime.Today.ToString("ddMMyy");
            var lines = new[] { put(put(new string(' ', 400), 0, "02RETORNO01COBRANCA"), 76, "341") }.ToList();
            foreach (var d in detalhes)
            {
                var line = put(new string(' ', 400), 0, "1");
                // Each tuple is (charge id, first amount, second amount). The id goes at position
                // 85 as eight digits, and the dates at 110 and 295 are today as ddMMyy. Amounts
                // are written in cents as 13 digits: their sum at 152, the second at 175 and the
                // first at 253. For example, (open, 448, 2) writes 0000000045000, 0000000000200
                // and 0000000044800.
                line = put(put(put(line, 82, "109"), 85, d.Item1.ToString("D8")), 108, "06");
                line = put(put(line, 110, hoje), 152, ((long)((d.Item2 + d.Item3) * 100)).ToString("D13"));
                line = put(put(line, 175, ((long)(d.Item3 * 100)).ToString("D13")), 253, ((long)(d.Item2 * 100)).ToString("D13"));
                lines.Add(put(put(line, 295, hoje), 324, "SACADO".PadRight(30)));
            }
            lines.Add("9".PadRight(400));
            return Convert.ToBase64String(Encoding.GetEncoding(28591).GetBytes(string.Join("\r\n", lines)));
        }

        [Fact]
        public void CnabReturnPaysTheOpenSlipAndManualSettlementPaysTheCancelledOne()
        {
            // The return file pays the open charge and reports the cancelled one in DetalhesErros.
            // BaixaPagamentos then settles the cancelled charge at 120, dated today.
            var user = NewUser();
            var slip = NewSlipPayee();
            NewCharge(user, 450, new { DataVencimento = DateTime.Today.AddDays(20) }, slip.Id);
            var open = LastChargeOf(user);
            NewCharge(user, 120, new { DataVencimento = DateTime.Today.AddDays(20) }, slip.Id);
            var cancelled = Charge(LastChargeOf(user));
            Assert.Equal(0, (int)host.Msg("sgun/CancelaCobranca", new { Token = cancelled.TokenCobranca, Observation = "cancelada" })["type"]);

            var arquivo = "RET" + Unique() + ".RET";
            // The folder under the temp path is created before the upload because the endpoint is
            // given the temp path as its base.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetTempPath() + "Arquivos/TempCnab");
            var sent = host.Msg("sgun/ProcessArquivoDeRetorno", new { model = new { Arquivo = arquivo, Data = CnabFile(Tuple.Create(open, 448m, 2m), Tuple.Create(cancelled.Id, 118m, 2m)) }, path = System.IO.Path.GetTempPath() });
            Assert.Equal(0, (int)sent["type"]);
            Cnab cnab = null;
            // Processing finishes after the request returns, so the test polls up to 100 times at
            // 200 ms (about 20 seconds). Each poll reads from a fresh unit with AsNoTracking until
            // the status is Processado.
            for (var i = 0; i < 100 && (cnab == null || cnab.Status != CnabStatus.Processado); i++)
            {
                Thread.Sleep(200);
                using (var unit = new UnitOfWork())
                    cnab = unit.GetContext().Set<Cnab>().AsNoTracking().FirstOrDefault(x => x.Arquivo == arquivo);
            }

            Assert.Equal(CnabStatus.Processado, cnab.Status);
            var paid = Charge(open);
            Assert.Equal(StatusCobranca.Paga, paid.StatusCobranca);
            // 450 is the sum of the two amounts written for the open charge in the file.
            Assert.Equal(450m, paid.Pagamento.Recebivel.ValorPago);
            Assert.Equal(StatusCobranca.Cancelada, Charge(cancelled.Id).StatusCobranca);
            Assert.Contains("A cobrança está cancelada", cnab.DetalhesErros);

            var baixa = host.Msg("sgun/BaixaPagamentos", cnab.Id);

            Assert.Equal(0, (int)baixa["type"]);
            var settled = Charge(cancelled.Id);
            Assert.Equal(StatusCobranca.Paga, settled.StatusCobranca);
            Assert.Equal(120m, settled.Pagamento.Recebivel.ValorPago);
            Assert.Equal(DateTime.Today, settled.Pagamento.Recebivel.DataPagamento.Date);
            // Removing a charge that is already paid is refused.
            Assert.Equal(-1, (int)host.Msg("sgun/RemoveCobranca", paid.TokenCobranca)["type"]);

            // The payment-date list includes the settled charge for today but not for yesterday,
            // and the CNAB list shows this file with a positive Total.
            var paidToday = JArray.Parse(host.Post("sgun/RetornarListaCobrancasPorDataPagamentoSemAlocacao", DateTime.Today).Item2);
            Assert.Contains(paidToday, c => (int)c["Id"] == cancelled.Id && (string)c["UsuarioCobranca"]["LoginUsuario"] == user.Login);
            Assert.DoesNotContain(JArray.Parse(host.Post("sgun/RetornarListaCobrancasPorDataPagamentoSemAlocacao", DateTime.Today.AddDays(-1)).Item2), c => (int)c["Id"] == cancelled.Id);
            Assert.Contains(JArray.Parse(host.Post("sgun/RetornarCnabs", new { page = 1, filtroPeriodo = "1" }).Item2), c => (string)c["Arquivo"] == arquivo && (decimal)c["Total"] > 0);
        }

        [Fact]
        public void ChangedChargeGetsANewSlipWithTheNewDueDate()
        {
            var user = NewUser();
            var slip = NewSlipPayee();
            // A second slip is generated first. Then the charge is updated with a new value, a new
            // beneficiary and a new due date, and GetCobrancaUpdate must report all three.
            NewCharge(user, 300, new { DataVencimento = DateTime.Today.AddDays(10) }, slip.Id);
            var id = LastChargeOf(user);
            var novoVencimento = DateTime.Today.AddDays(40);
            Assert.Equal(0, (int)host.Msg("caltevo/GenerateNovaViaBoletoById", id)["type"]);
            slip = NewSlipPayee();

            var answer = host.Msg("sgun/UpdateDadosCobranca", new { Cobranca = new { Id = id, DescricaoCobranca = "Curso com desconto", ValorBruto = 300, ValorDesconto = 30, ValorLiquido = 270 }, BeneficiarioBoletoId = slip.Id, CedenteBoleto = new { DataVencimento = novoVencimento } });

            Assert.Equal("Cobrança atualizada com sucesso.", (string)answer["body"]);
            var update = JObject.Parse(host.Post("sgun/GetCobrancaUpdate", id).Item2);
            Assert.Equal(270m, (decimal)update["Cobranca"]["ValorLiquido"]);
            Assert.Equal(novoVencimento, (DateTime)update["CedenteBoleto"]["DataVencimento"]);
            Assert.Equal(slip.Id, (int)update["BeneficiarioBoletoId"]);
        }

        [Fact]
        public void ChargeSavedWithItsPayerKeepsItsApplicationOnUpdateAndIsFoundByName()
        {
            var user = NewUser();
            var slip = NewSlipPayee();
            // A charge for another user is created first, so the searches below have to single out
            // this user's charge.
            NewCharge(NewUser(), 80, new { DataVencimento = DateTime.Today.AddDays(15) }, slip.Id);
            Func<int, JObject> save = usuarioId => JObject.Parse(host.Post("sgun/SaveCobranca", new { UsuarioId = usuarioId, BeneficiarioBoletoId = slip.Id, CedenteBoleto = new { DataVencimento = DateTime.Today.AddDays(15) },
                DescricaoCobranca = "Avulsa " + Unique(), ValorBruto = 150, ValorLiquido = 150, UsuarioCobranca = new { EnderecoCobranca = new { Logradouro = "Rua B", Numero = "20", Bairro = "Centro", Cidade = "São Paulo", Estado = "SP", Cep = "01001000", Pais = "Brasil" } } }).Item2);

            Assert.Equal("Sucesso", (string)save(user.Id)["Mensagem"]);
            // A UsuarioId of 0 is refused with its message.
            Assert.Equal("O Id do usuário é inválido.", (string)save(0)["Mensagem"]);
            var id = LastChargeOf(user);
            var charge = JObject.Parse(host.Post("sgun/GetCobranca", id).Item2);
            Assert.Equal(user.Nome, (string)charge["UsuarioCobranca"]["Nome"]);
            Assert.Equal("Rua B", (string)charge["UsuarioCobranca"]["EnderecoCobranca"]["Logradouro"]);
            var aplicacao = (int)charge["AplicacaoId"];
            Assert.NotEqual(0, aplicacao);

            charge["DescricaoCobranca"] = "Avulsa revista";
            Assert.Equal(0, (int)host.Msg("sgun/UpdateCobranca", charge)["type"]);
            // UpdateCobranca receives the JSON as read back, with only the description changed,
            // and AplicacaoId must stay as it was.
            Assert.Equal(aplicacao, Charge(id).AplicacaoId);

            // Single asserts exactly one match, which holds because names and logins are unique
            // per run.
            var porNome = JArray.Parse(host.Post("sgun/GetListCobrancaByFilter", new { Busca = user.Nome, TipoBuscaCobranca = "Nome" }).Item2);
            var porLogin = JObject.Parse(host.Post("sgun/GetAllCobrancaByFilter", new { Filter = new { Busca = user.Login }, RowStart = 0 }).Item2);
            Assert.Equal("Avulsa revista", (string)porNome.Single()["DescricaoCobranca"]);
            Assert.Equal(id, (int)porLogin["List"].Single()["Id"]);
            // The list of all charges gives the page asked for, each with its payer.
            var pagina = JObject.Parse(host.Post("sgun/GetAllCobranca", new { RowStart = 0, RowsDisplay = 1, SortCol = "Id", SortDir = "desc", Search = "Avulsa revista" }).Item2);
            Assert.Equal(id, (int)pagina["List"].Single()["Id"]);
            Assert.Equal(user.Nome, (string)pagina["List"].Single()["UsuarioCobranca"]["Nome"]);
        }

        [Fact]
        public void BillingAddressChangeIsKeptAndAnIncompleteOneRefused()
        {
            var user = NewUser();
            NewCharge(user, 90, new { DataVencimento = DateTime.Today.AddDays(5) }, NewSlipPayee().Id);
            var charge = Charge(LastChargeOf(user));
            int enderecoId;
            using (var unit = new UnitOfWork())
                enderecoId = unit.GetContext().Set<UsuarioCobranca>().Single(u => u.Id == charge.UsuarioCobrancaId).EnderecoCobrancaId;

            var ok = host.Msg("sgun/UpdateEnderecoCobranca", new { Id = enderecoId, Logradouro = "Av. Paulista", Numero = "1000", Bairro = "Bela Vista", Cidade = "São Paulo", Estado = "SP", Cep = "01310100", Pais = "Brasil", LoginUsuario = user.Login });
            var refused = host.Msg("sgun/UpdateEnderecoCobranca", new { Id = enderecoId, Logradouro = "", Numero = "1", Bairro = "X", Cidade = "Y", Estado = "SP", Cep = "", LoginUsuario = user.Login });

            Assert.Equal(0, (int)ok["type"]);
            Assert.Equal(-1, (int)refused["type"]);
            Assert.Contains(refused["body"], m => (string)m["Msg"] == "O preenchimento do campo \"CEP\" é obrigatório.");
            // The refused update must leave the accepted address in the database.
            using (var unit = new UnitOfWork())
                Assert.Equal("Av. Paulista", unit.GetContext().Set<EnderecoCobranca>().Single(e => e.Id == enderecoId).Logradouro);
        }

        [Fact]
        public void DuesSlipBeneficiarySwitchLeavesOnlyTheNewOneActive()
        {
            // A year of 2500 plus serial modulo 400 (2500 to 2899) keeps this annuity apart from
            // real years and from other runs.
            var anuidade = Add(new Data.Entities.Anuidade.Anuidade { AnoAnuidade = 2500 + serial % 400, Descricao = "Anuidade " + Unique() });
            var antigo = NewSlipPayee();
            var novo = NewSlipPayee();
            Assert.Equal(0, (int)host.Msg("sgun/AddBeneficiarioBoletoAnuidade", new { anuidadeId = anuidade.Id, beneficiarioBoletoId = antigo.Id })["type"]);

            // Switching to the new beneficiary keeps the old link but makes it inactive, so two
            // links remain; anuidadeId 0 is refused.
            var troca = host.Msg("sgun/BeneficiariosBoletoAnuidadeSave", new { anuidadeId = anuidade.Id, beneficiarioBoletoId = novo.Id });
            var semDados = host.Msg("sgun/BeneficiariosBoletoAnuidadeSave", new { anuidadeId = 0, beneficiarioBoletoId = novo.Id });

            Assert.Equal(0, (int)troca["type"]);
            Assert.Equal(-1, (int)semDados["type"]);
            var links = JArray.Parse(host.Post("sgun/GetBeneficiariosBoletoByAnuidadeId", anuidade.Id).Item2);
            Assert.Equal(2, links.Count);
            Assert.Equal(novo.Id, (int)links.Single(l => (bool)l["StatusAtivo"])["BeneficiarioBoleto"]["Id"]);
        }

        [Fact]
        public void SlipStatusForAnUnknownRegistrationIsRefused()
        {
            // 900000 plus serial is used as an id that has no registration, so the call is refused
            // with its message.
            var answer = host.Msg("sgun/SaveBeneficiarioBoletoInscricaoStatus", new { InscricaoId = 900000 + serial, beneficiarioBoletoEventoId = 1 });

            Assert.Equal(-1, (int)answer["type"]);
            Assert.Equal("Dados informados inválidos.", (string)answer["body"]);
        }
    }
}
