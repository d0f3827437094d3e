/*
 * Exercises report and statistics endpoints: a saved import report, registration statistics by
 * category, receipts, an address-label PDF, event statistics with a companion sheet, a sheet of
 * users with missing data, and Excel reports on event registrations, donations and dues. Each test
 * seeds data either directly through SgunEntities or through service calls via host.Msg. It then
 * opens the files the service wrote into a temp folder, using NPOI (HSSF for .xls, XSSF for .xlsx)
 * or PdfSharp, and checks their content. Names carry a Tag because all tests share one database
 * through the "Host" collection. Planilha turns an .xlsx answer into rows keyed by column title,
 * taking the file name from the third element of the answer body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Data;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// There is no setup beyond keeping the fixture; each fact seeds its own rows, tagged so they
    /// can be picked out from other tests' rows in the shared database.
    /// </summary>
    [Collection("Host")]
    public class RelatoriosJobTests
    {
        /// <summary>
        /// Counter that Tag increments. The donation and dues tests also add it to a base year, so
        /// the years differ between calls within one test process.
        /// </summary>
        private static int sequence;
        private readonly HostFixture host;

        public RelatoriosJobTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// For current dates the tick count has eighteen digits, so dropping the first eight keeps
        /// the ten that change fastest, and the counter is appended. For example, ticks
        /// 638700001234567890 with sequence 3 give "12345678903".
        /// </summary>
        private static string Tag()
        {
            return DateTime.Now.Ticks.ToString().Substring(8) + (++sequence);
        }

        /// <summary>
        /// The login is the tick count modulo 10^11, padded to eleven digits; the short sleep moves
        /// the clock on so the next call gets a different login. The user is not saved here;
        /// callers add it to their own context.
        /// </summary>
        private static Usuario NewUsuario(string nome)
        {
            var login = (DateTime.Now.Ticks % 100000000000L).ToString("00000000000");
            System.Threading.Thread.Sleep(2);
            return new Usuario { Guid = Guid.NewGuid(), Login = login, Nome = nome, Sexo = "F", DataNascimento = new DateTime(1980, 1, 1), DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now };
        }

        /// <summary>
        /// Builds an unsaved charge for application 5 whose gross, net and non-instalment values
        /// all equal valor. A paid charge also gets an active boleto payment whose receivable, on a
        /// fixed date, pays that same value.
        /// </summary>
        private static Cobranca NewCobranca(Usuario user, string origem, string descricao, decimal valor, bool paga)
        {
            var cobranca = new Cobranca
            {
                AplicacaoId = 5, OrigemCobranca = origem, DescricaoCobranca = descricao, DataCadastro = DateTime.Now, DataAtualizacao = DateTime.Now,
                ValorBruto = valor, ValorLiquido = valor, ValorSemParcelamento = valor, StatusCobranca = paga ? StatusCobranca.Paga : StatusCobranca.Aberta,
                UsuarioCobranca = new UsuarioCobranca { LoginUsuario = user.Login, Nome = user.Nome, EnderecoCobranca = new EnderecoCobranca { Cidade = "Sao Paulo" } }
            };
            if (paga)
                cobranca.Pagamento = new Boleto(cobranca) { Ativo = true, DataTransacao = new DateTime(2026, 3, 2), OpcaoPagamento = OpcaoPagamento.BoletoDeposito, Recebivel = new Recebivel { DataPagamento = new DateTime(2026, 3, 2), ValorPago = valor } };
            return cobranca;
        }

        /// <summary>
        /// Single throws on a missing or repeated label, so an absent category fails the test at
        /// this point.
        /// </summary>
        private static JToken Label(JToken list, string label)
        {
            return list.Single(x => (string)x["Label"] == label);
        }

        [Fact]
        public void ImportReportIsSavedAndReadBackWithItsTotal()
        {
            var arquivo = "retorno-" + Tag() + ".txt";
            // The posted Id 999 is not kept: the service stores a new row and answers with its own
            // Id.
            var saved = host.Post("sgun/SalvarRelatorioImportacao", new { Id = 999, Arquivo = arquivo, Status = 1, DataCadastro = new DateTime(2026, 4, 1),
                DetalhesSucessos = "[{\"Nome\":\"A\",\"ValorLiquido\":100.5},{\"Nome\":\"B\",\"ValorLiquido\":50}]", DetalhesErros = "[{\"Nome\":\"C\",\"ValorLiquido\":10}]" });
            Assert.Equal(HttpStatusCode.OK, saved.Item1);
            var id = (int)JObject.Parse(saved.Item2)["Id"];
            Assert.NotEqual(999, id);

            var one = JArray.Parse(host.Post("sgun/ObterImportacaoRelatorio", id).Item2).Single();
            Assert.Equal(arquivo, (string)one["Arquivo"]);
            // Total sums ValorLiquido over the success details only: 100.5 plus 50 gives 160.5,
            // and the 10 in the error detail is left out.
            Assert.Equal(160.5m, (decimal)one["Total"]);
            Assert.Equal(1, (int)one["Status"]);
            // An unknown id answers an empty array, not an error.
            Assert.Empty(JArray.Parse(host.Post("sgun/ObterImportacaoRelatorio", -1).Item2));
        }

        [Fact]
        public void StatisticsByCategoryCountSponsoredPaidAndPaymentMeans()
        {
            var tag = Tag();
            using (var context = new SgunEntities())
            {
                // Categories 1 and 2 are seeded with INSERT OR IGNORE so the invoice items below
                // can point at them whatever ran before.
                context.Database.ExecuteSqlCommand("INSERT OR IGNORE INTO CategoriaInscricao (Id, Tipo) VALUES (1, 'Associado'), (2, 'Não Associado')");
                // Two associate categories and one non-associate category, each tagged so its
                // label is unique among earlier runs' rows.
                var efetivo = new Associado { Tipo = "Efetivo " + tag, NumeroRegistro = "R" + tag };
                var aspirante = new Associado { Tipo = "Aspirante " + tag, NumeroRegistro = "S" + tag };
                var medico = new NaoAssociado { Tipo = "Medico " + tag, CPFCNPJ = "N" + tag };
                context.Associado.Add(efetivo);
                context.Associado.Add(aspirante);
                context.NaoAssociado.Add(medico);
                context.SaveChanges();

                // Three associates and one non-associate; the non-associate also carries the
                // Aspirante associate category.
                var p1 = new Pessoa { Nome = "P1" + tag, TipoAssociacao = TipoAssociacaoE.Associado, CategoriaAssociadoId = efetivo.Id, AssociadoSgunId = efetivo.Id };
                var p2 = new Pessoa { Nome = "P2" + tag, TipoAssociacao = TipoAssociacaoE.Associado, CategoriaAssociadoId = efetivo.Id, AssociadoSgunId = efetivo.Id };
                var p3 = new Pessoa { Nome = "P3" + tag, TipoAssociacao = TipoAssociacaoE.Associado, CategoriaAssociadoId = aspirante.Id, AssociadoSgunId = aspirante.Id };
                var p4 = new Pessoa { Nome = "P4" + tag, TipoAssociacao = TipoAssociacaoE.NaoAssociado, CategoriaAssociadoId = aspirante.Id, CategoriaNaoAssociadoId = medico.Id };
                // Six registrations: the first is sponsored, the fourth is cancelled, and the
                // second associate holds two.
                var i1 = new AssociadoInscricao { Associado = p1, Patrocinado = true, DataCadastro = new DateTime(2026, 2, 1) };
                var i2 = new AssociadoInscricao { Associado = p2, DataCadastro = new DateTime(2026, 2, 2) };
                var i3 = new AssociadoInscricao { Associado = p3, DataCadastro = new DateTime(2026, 2, 3) };
                var i4 = new AssociadoInscricao { Associado = p3, Cancelada = true, DataCadastro = new DateTime(2026, 2, 4) };
                var i5 = new AssociadoInscricao { Associado = p4, DataCadastro = new DateTime(2026, 2, 5) };
                var i6 = new AssociadoInscricao { Associado = p2, DataCadastro = new DateTime(2026, 2, 6) };
                context.AssociadoInscricoes.AddRange(new[] { i1, i2, i3, i4, i5, i6 });
                // The third registration belongs only to an invoice group and has no invoice of
                // its own.
                context.AssociadoGrupoFaturas.Add(new AssociadoGrupoFatura { AssociadoInscricao = i3 });
                // Makes an invoice with one item in the given registration category and a fixed
                // payment date.
                Func<AssociadoInscricao, Pessoa, OpcaoPagamento, decimal, bool, int, Fatura> fatura = (i, p, opcao, valor, pago, categoria) => new Fatura
                {
                    AssociadoInscricao = i, Pessoa = p, OpcaoPagamento = opcao, ValorLiquido = valor, Pago = pago, DataPagamento = new DateTime(2026, 2, 10),
                    ListaFaturaItem = new[] { new FaturaItem { CategoriaId = categoria } }.ToList()
                };
                // The last invoice is unpaid and, unlike the others, has no payment date at all.
                var semPagamento = fatura(i6, p2, OpcaoPagamento.Dinheiro, 80, false, 1);
                semPagamento.DataPagamento = null;
                // The invoices are 100 paid in cash, 200 unpaid by card, 50 paid by cheque for the
                // non-associate, 70 paid in cash on the cancelled registration, and the 80 above.
                context.Faturas.AddRange(new[]
                {
                    fatura(i1, p1, OpcaoPagamento.Dinheiro, 100, true, 1), fatura(i2, p2, OpcaoPagamento.Cielo, 200, false, 1),
                    fatura(i5, p4, OpcaoPagamento.Cheque, 50, true, 2), fatura(i4, p3, OpcaoPagamento.Dinheiro, 70, true, 1), semPagamento
                });
                context.SaveChanges();
            }

            // Cancelada false leaves the cancelled registration out; the same filter feeds all
            // three endpoints.
            var filtro = new { Cancelada = false };
            var porCategoria = JArray.Parse(host.Post("sgun/EstatisticasPorCategoria", filtro).Item2);
            // Labels join the category name with a fixed suffix, upper case for non-associates;
            // the pairs are checked as pinned counts.
            Assert.Equal(new[] { 1m, 2m }, new[] { (decimal)Label(porCategoria, "Efetivo " + tag + " - Sócio")["Valor1"], (decimal)Label(porCategoria, "Efetivo " + tag + " - Sócio")["Valor2"] });
            Assert.Equal(new[] { 0m, 2m }, new[] { (decimal)Label(porCategoria, "Aspirante " + tag + " - Sócio")["Valor1"], (decimal)Label(porCategoria, "Aspirante " + tag + " - Sócio")["Valor2"] });
            Assert.Equal(1m, (decimal)Label(porCategoria, "Medico " + tag + " - NÃO SÓCIO")["Valor1"]);
            // With Cancelada true only the cancelled registration counts, under its Aspirante
            // category.
            var canceladas = JArray.Parse(host.Post("sgun/EstatisticasPorCategoria", new { Cancelada = true }).Item2);
            Assert.Equal(1m, (decimal)Label(canceladas, "Aspirante " + tag + " - Sócio")["Valor2"]);

            // This endpoint writes the non-associate suffix in mixed case and leaves out the
            // Aspirante category entirely.
            var respostaTipo = host.Post("sgun/EstatisticasPorCategoriaETipoInscricao", filtro);
            Assert.Equal(HttpStatusCode.OK, respostaTipo.Item1);
            var porTipo = JArray.Parse(respostaTipo.Item2);
            Assert.Equal(new[] { 1m, 2m }, new[] { (decimal)Label(porTipo, "Efetivo " + tag + " - Sócio")["Valor1"], (decimal)Label(porTipo, "Efetivo " + tag + " - Sócio")["Valor2"] });
            Assert.Equal(1m, (decimal)Label(porTipo, "Medico " + tag + " - Não Sócio")["Valor1"]);
            Assert.DoesNotContain(porTipo, x => (string)x["Label"] == "Aspirante " + tag + " - Sócio");

            // Unpaid rows come first, then paid ones: Efetivo has 200 unpaid by card and 100 paid in cash, Medico 50 paid by cheque.
            var meios = JArray.Parse(host.Post("sgun/EstatisticasPorCategoriaEMeioPgto", filtro).Item2);
            var porMeio = meios.Where(x => (string)x["Label"] == "Efetivo " + tag + " - Sócio").ToList();
            var chequeMedico = meios.Last(x => (string)x["Label"] == "Medico " + tag + " - Não Sócio");
            // The column follows the payment means: the cheque shows up in Valor5, with the cash
            // and card columns at 0.
            Assert.Equal(new[] { 0m, 0m, 50m }, new[] { (decimal)chequeMedico["Valor1"], (decimal)chequeMedico["Valor2"], (decimal)chequeMedico["Valor5"] });
            // Only two Efetivo rows come back, although three invoices exist for its
            // registrations.
            Assert.Equal(2, porMeio.Count);
            Assert.Equal(200m, (decimal)porMeio[0]["Valor2"]);
            Assert.Equal(100m, (decimal)porMeio[1]["Valor1"]);
        }

        [Fact]
        public void ReceiptsAreFilledOnlyForPaidCharges()
        {
            var tag = Tag();
            int paga, anuidade, aberta;
            using (var context = new SgunEntities())
            {
                var user = NewUsuario("Carla Recibo");
                // The receipt prints this associate category after "na categoria".
                user.RelUsuarioAssociado.Add(new RelUsuarioAssociado { Associado = new Associado { Tipo = "Titular " + tag, NumeroRegistro = "T" + tag }, DataIni = new DateTime(2020, 1, 1) });
                context.Usuario.Add(user);
                // The event shares its description with the event charges, and receipts for those
                // charges print the event's period and place.
                context.Evento.Add(new Evento { Descricao = "Jornada " + tag, DataInicial = new DateTime(2026, 8, 3), DataFinal = new DateTime(2026, 8, 5),
                    LocalEvento = new LocalEvento { Nome = "Hotel Central", EnderecoEvento = new EnderecoEvento { Cidade = "Campinas" } } });
                // Two paid charges, one for the event and one for dues, plus an open event charge.
                var c1 = NewCobranca(user, "Eventos", "Jornada " + tag, 500, true);
                var c2 = NewCobranca(user, "Anuidade", "Anuidade " + tag, 900, true);
                var c3 = NewCobranca(user, "Eventos", "Jornada " + tag, 300, false);
                context.Cobranca.AddRange(new[] { c1, c2, c3 });
                context.SaveChanges();
                paga = c1.Id; anuidade = c2.Id; aberta = c3.Id;
            }
            var modelo = Path.Combine(Path.GetTempPath(), "recibo-" + tag + ".html");
            // The template is a plain file whose placeholder words the service replaces.
            File.WriteAllText(modelo, "<p>NomeMedico CpfMedico R$ ValorRecebido (ValorExtenso) AplicacaoNome Periodo LocalEvento Introducaoategoria Categoria</p>");

            var html = host.Post("sgun/GenerateRecibo", new { CobrancaId = paga, Modelo = modelo }).Item2;
            // The name is printed in upper case, and the value both in figures and in words.
            Assert.Contains("CARLA RECIBO", html);
            Assert.Contains("R$ 500 (quinhentos reais)", html);
            Assert.Contains("Evento Jornada " + tag + ", no período de 3 à 5 de agosto de 2026", html);
            Assert.Contains("Hotel Central - Campinas", html);
            Assert.Contains("na categoria  Titular " + tag, html);
            // A dues charge gets the dues wording instead of the event's period and place.
            Assert.Contains("ao pagamento da Anuidade " + tag, host.Post("sgun/GenerateRecibo", new { CobrancaId = anuidade, Modelo = modelo }).Item2);

            // An open charge is refused with -1, and a missing charge id with -2.
            var naoPaga = host.Msg("sgun/GenerateRecibo", new { CobrancaId = aberta, Modelo = modelo });
            Assert.Equal(-1, (int)naoPaga["type"]);
            Assert.Equal(-2, (int)host.Msg("sgun/GenerateRecibo", new { CobrancaId = 0, Modelo = modelo })["type"]);

            var xml = Path.Combine(Path.GetTempPath(), "recibos-" + tag + ".xml");
            // The batch endpoint takes an XML template; each receipt repeats its paragraph with
            // the placeholders filled.
            File.WriteAllText(xml, "<w:document xmlns:w=\"urn:w\"><w:body><w:p>NomeMedico ValorRecebido AplicacaoNome</w:p></w:body></w:document>");
            var recibos = host.Post("sgun/GenerateRecibos", new { CobrancasIds = new[] { paga, anuidade }, Modelo = xml }).Item2;
            Assert.Contains("CARLA RECIBO 500 a  inscrição no Evento Jornada " + tag, recibos);
            Assert.Contains("CARLA RECIBO 900 ao pagamento da Anuidade " + tag, recibos);
            // A single open charge in the list makes the whole batch answer -1; an empty list
            // answers -2.
            Assert.Equal(-1, (int)host.Msg("sgun/GenerateRecibos", new { CobrancasIds = new[] { paga, aberta }, Modelo = xml })["type"]);
            Assert.Equal(-2, (int)host.Msg("sgun/GenerateRecibos", new { CobrancasIds = new int[0], Modelo = xml })["type"]);
        }

        [Fact]
        public void AddressTicketsPdfHasOnePagePerBillingAddress()
        {
            int id;
            using (var context = new SgunEntities())
            {
                var user = NewUsuario("Dora Etiqueta");
                // Two billing addresses and one that is not for billing.
                user.Enderecos.Add(new Endereco { Tipo = "Residencial", Logradouro = "Rua A", Numero = "1", Cep = "01001000", DeCobranca = true });
                user.Enderecos.Add(new Endereco { Tipo = "Comercial", Logradouro = "Rua B", Numero = "2", Cep = "01001001", DeCobranca = true });
                user.Enderecos.Add(new Endereco { Tipo = "Comercial", Logradouro = "Rua C", Numero = "3", DeCobranca = false });
                context.Usuario.Add(user);
                context.SaveChanges();
                id = user.Id;
            }
            // The service writes the PDF under this folder, relative to the working directory, so
            // the folder is created first.
            Directory.CreateDirectory("Arquivos/PDF");

            var answer = host.Msg("sgun/GetAdressTickets", id);
            Assert.Equal(0, (int)answer["type"]);
            // The third element of the body is the file name inside that folder.
            var file = Path.Combine("Arquivos/PDF", (string)answer["body"][2]);
            // The first four bytes must be the PDF header.
            Assert.Equal("%PDF", new string(File.ReadAllBytes(file).Take(4).Select(b => (char)b).ToArray()));
            // One page per billing address; the non-billing address gets no page.
            Assert.Equal(2, PdfReader.Open(file, PdfDocumentOpenMode.Import).PageCount);

            var unknown = host.Msg("sgun/GetAdressTickets", -5);
            // An unknown user answers -2.
            Assert.Equal(-2, (int)unknown["type"]);
        }

        [Fact]
        public void EventStatisticsAndCompanionSheetFollowPayments()
        {
            var tag = Tag();
            int eventoId;
            using (var context = new SgunEntities())
            {
                // The event allows up to two companions, which gives the sheet two companion
                // columns.
                var evento = new Evento { Descricao = "Simposio " + tag, DataInicial = new DateTime(2026, 9, 1), DataFinal = new DateTime(2026, 9, 2), HasAcompanhantes = true, NumeroAcompanhantes = 2,
                    LocalEvento = new LocalEvento { Nome = "Auditorio" } };
                var ana = NewUsuario("Ana Inscrita");
                var bia = NewUsuario("Bia Pendente");
                // Charges: one paid registration of 500, one open registration of 300, and two
                // companion charges of 80, one paid and one open.
                var cobrancas = new[] { NewCobranca(ana, "Eventos", evento.Descricao, 500, true), NewCobranca(bia, "Eventos", evento.Descricao, 300, false),
                    NewCobranca(ana, "Eventos", "Acompanhante", 80, true), NewCobranca(ana, "Eventos", "Acompanhante", 80, false) };
                context.Cobranca.AddRange(cobrancas);
                context.Evento.Add(evento);
                context.SaveChanges();
                // Tokens are written with raw SQL after the save, so each one is "tok-" plus the
                // tag plus the charge's own id. The registrations below are given that same value.
                foreach (var c in cobrancas)
                    context.Database.ExecuteSqlCommand("UPDATE Cobranca SET TokenCobranca = {0} WHERE Id = {1}", "tok-" + tag + "-" + c.Id, c.Id);
                Func<Usuario, Cobranca, Inscricao> inscricao = (u, c) => new Inscricao { Evento = evento, DataCadastro = new DateTime(2026, 3, 1), TipoAssociacao = TipoAssociacaoE.Associado, CodigoIdentificadorCupom = "C" + tag,
                    TokenCobranca = "tok-" + tag + "-" + c.Id, UsuarioEvento = new UsuarioEvento { Guid = Guid.NewGuid(), LoginUsuario = u.Login, Nome = u.Nome, Email = u.Nome + "@example.com", TelefoneDDD = 11, TelefoneNumero = "33334444" } };
                var paga = inscricao(ana, cobrancas[0]);
                // Each companion is tied to its own companion charge by id.
                paga.Acompanhantes.Add(new Acompanhante { Nome = "Carlos Acompanhante", CobrancaId = cobrancas[2].Id });
                paga.Acompanhantes.Add(new Acompanhante { Nome = "Davi Acompanhante", CobrancaId = cobrancas[3].Id });
                context.Inscricao.Add(paga);
                context.Inscricao.Add(inscricao(bia, cobrancas[1]));
                context.SaveChanges();
                eventoId = evento.Id;
            }

            var estatisticas = JObject.Parse(host.Post("sgun/GetEstatisticasByEvento", new { Filtros = new { Id = eventoId } }).Item2);
            // Two registered: one up to date and one in default.
            Assert.Equal(new[] { 2, 1, 1 }, new[] { (int)estatisticas["Incritos"]["Total"], (int)estatisticas["Incritos"]["TotalAdimplentes"], (int)estatisticas["Incritos"]["TotalInadimplentes"] });
            // The amount to receive is 500 plus 300, the registration charges only; the amount
            // received is the paid 500.
            Assert.Equal(800m, (decimal)estatisticas["Receber"]["Total"]);
            Assert.Equal(500m, (decimal)estatisticas["Recebido"]["Total"]);
            // The filter must be nested under Filtros; posting the event id at the top level
            // answers 500.
            Assert.Equal(HttpStatusCode.InternalServerError, host.Post("sgun/GetEstatisticasByEvento", new { Id = eventoId }).Item1);

            var folder = Pasta("acomp");
            // EventoId is sent as a string; the workbook is written into Path as
            // Acompanhantes.xls.
            var answer = host.Msg("sgun/GetRelAcompanhantes", new { EventoId = eventoId.ToString(), Path = folder, Link = "files.local" });
            Assert.Equal(0, (int)answer["type"]);
            var sheet = new HSSFWorkbook(File.OpenRead(folder + "/Acompanhantes.xls")).GetSheetAt(0);
            // Header cell 7 is the second companion's column.
            Assert.Equal("Acompanhante 2", sheet.GetRow(0).GetCell(7).StringCellValue);
            // Rows are keyed by the registrant name in column 2. LastRowNum is the index of the
            // last row, so taking rows 1 to LastRowNum skips the header.
            var rows = Enumerable.Range(1, sheet.LastRowNum).Select(r => sheet.GetRow(r)).ToDictionary(r => r.GetCell(2).StringCellValue);
            // Column 5 holds the registration's payment status and column 7 the second companion.
            Assert.Equal("Pago", rows["Ana Inscrita"].GetCell(5).StringCellValue);
            Assert.Equal("Davi Acompanhante", rows["Ana Inscrita"].GetCell(7).StringCellValue);
            Assert.Equal("Não Pago", rows["Bia Pendente"].GetCell(5).StringCellValue);
        }

        [Fact]
        public void RegistrationProblemsSheetListsUsersMissingData()
        {
            using (var context = new SgunEntities())
            {
                // One user with no email and one with an email. Neither name carries a tag, so
                // only presence or absence is checked.
                var semEmail = NewUsuario("Eva Sem Email");
                var comEmail = NewUsuario("Fabio Com Email");
                comEmail.Emails.Add(new Email { Descricao = "fabio@example.com" });
                context.Usuario.Add(semEmail);
                context.Usuario.Add(comEmail);
                context.SaveChanges();
            }
            var folder = Pasta("problemas");

            // RelType 5 selects the missing-data sheet, written as Problemas-Cadastrais.xls.
            Assert.Equal(0, (int)host.Msg("sgun/GetRelProblemasCadastrais", new { Path = folder, Link = "files.local", RelType = 5 })["type"]);
            var sheet = new HSSFWorkbook(File.OpenRead(folder + "/Problemas-Cadastrais.xls")).GetSheetAt(0);
            var rows = Enumerable.Range(1, sheet.LastRowNum).Select(r => sheet.GetRow(r)).ToList();
            // Other users from the shared database appear too, so the rows are searched rather
            // than counted; the null check allows rows without a cell 1.
            Assert.Contains(rows, r => r.GetCell(1)?.StringCellValue == "Eva Sem Email" && r.GetCell(2).StringCellValue.Contains("email"));
            Assert.DoesNotContain(rows, r => r.GetCell(1)?.StringCellValue == "Fabio Com Email");

            // An unsupported RelType answers -1.
            var unknown = host.Msg("sgun/GetRelProblemasCadastrais", new { Path = folder, Link = "files.local", RelType = 9 });
            Assert.Equal(-1, (int)unknown["type"]);
        }

        // The rows of the sheet a report wrote into folder (its name is the answer's third item), each by column title.
        private static List<Dictionary<string, string>> Planilha(string folder, JToken answer)
        {
            // A failure here prints the whole answer, so a service error becomes visible.
            Assert.True((int)answer["type"] == 0, answer.ToString());
            var sheet = new XSSFWorkbook(File.OpenRead(Path.Combine(folder, (string)answer["body"][2]))).GetSheetAt(0);
            // Titles come from row 0 and are matched to data cells by position.
            var titles = sheet.GetRow(0).Cells.Select(c => c.StringCellValue).ToList();
            // Absent cells give "", other cells their display text, so numbers compare as strings
            // such as "1500". A sheet with only its header has LastRowNum 0 and yields no rows.
            return Enumerable.Range(1, sheet.LastRowNum).Select(r => titles.Select((t, c) => new { t, v = sheet.GetRow(r).GetCell(c)?.ToString() ?? "" }).ToDictionary(x => x.t, x => x.v)).ToList();
        }

        /// <summary>
        /// Makes a new temp folder per call, so reports from different tests never overwrite each
        /// other.
        /// </summary>
        private static string Pasta(string nome)
        {
            var folder = Path.Combine(Path.GetTempPath(), nome + "-" + Tag());
            Directory.CreateDirectory(folder);
            return folder;
        }

        // A user signed up through sgun/SaveUserAtualizacaoSimplesForInscricao in the given non-associate category; answers (id, login).
        private Tuple<int, string> Participante(string nome, int categoria)
        {
            // "7" followed by ten digits: the GUID's first eight bytes modulo 10^10. A remainder
            // of 42 gives "70000000042", eleven characters.
            var login = "7" + (BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0) % 10000000000UL).ToString("0000000000");
            var saved = host.Msg("sgun/SaveUserAtualizacaoSimplesForInscricao", new { Login = login, Senha = "segredo123", Nome = nome, Sexo = "F", DataNascimento = "1985-05-05T00:00:00", NaoAssociadoId = categoria,
                Emails = new[] { new { Descricao = login + "@test.local" } }, Telefones = new[] { new { Tipo = 0, TelefoneDDI = "55", TelefoneDDD = "11", Numero = "988887777" } },
                Enderecos = new[] { new { Tipo = "Residencial", Logradouro = "Rua A", Numero = "1", Cidade = "Santos", Estado = "SP", Cep = "11000000", DeCobranca = true } } });
            // Saving answers the new user id as text in body[1].
            Assert.True((int)saved["type"] == 0, saved.ToString());
            return Tuple.Create(int.Parse((string)saved["body"][1]), login);
        }

        [Fact]
        public void EventReportsListRegistrationsAttendanceCouponsAndSpeakers()
        {
            var tag = Tag();
            // Seeds the two non-associate categories and regional 1 that the sign-ups and report
            // columns use.
            using (var context = new SgunEntities())
                context.Database.ExecuteSqlCommand("INSERT OR IGNORE INTO NaoAssociado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (64, 'Residente R3', 0, 0, 1), (65, 'Estudante R3', 0, 0, 1); INSERT OR IGNORE INTO Regional (Id, Descricao) VALUES (1, 'Brasil')");
            // The event starts in 40 days and its internet window is already open; body[1] of the
            // answer is its id.
            var added = host.Msg("sgun/AddEvento", new { Descricao = "Jornada " + tag, DataInicial = DateTime.Today.AddDays(40).ToString("s"), DataFinal = DateTime.Today.AddDays(41).ToString("s"), DataInicialInscricoesInternet = DateTime.Today.AddDays(-5).ToString("s"),
                DataFinalInscricoesInternet = DateTime.Today.AddDays(39).ToString("s"), NumeroVagas = 10, LocalEvento = new { Nome = "Centro" }, BeneficiariosBoletoEvento = new[] { new { BeneficiarioBoletoId = HostFixture.NewBeneficiarioBoleto() } } });
            var eventoId = int.Parse((string)added["body"][1]);
            // Both categories get the same non-associate price of 300 (TipoAssociacao 2) until the
            // day before the event.
            var prazos = new[] { 64, 65 }.Select(c => new { EventoId = eventoId, Categoria = c, TipoAssociacao = 2, Prazo = DateTime.Today.AddDays(39).ToString("s"), Valor = 300m }).ToArray();
            Assert.Equal(0, (int)host.Msg("sgun/AddEventoCategoriaPrazo", new { EventoId = eventoId, EventoCategoriaPrazos = prazos })["type"]);
            // Two participants register and the third does not; the non-registered report relies
            // on this.
            var ana = Participante("Ana Residente " + tag, 64);
            var bia = Participante("Bia Estudante " + tag, 65);
            var caio = Participante("Caio Ausente " + tag, 64);
            var inscricaoAna = (int)host.Msg("sgun/AddInscricao", new { UsuarioId = ana.Item1, EventoId = eventoId })["body"];
            host.Msg("sgun/AddInscricao", new { UsuarioId = bia.Item1, EventoId = eventoId });
            // Marks attendance for the first registration only.
            host.Msg("sgun/UpdateStatusPresenca", new[] { inscricaoAna });
            // Two coupons, each good for three registrations, none of them used.
            host.Msg("sgun/AddCupom", new { EventoId = eventoId, Cupons = new[] { "RA" + tag, "RB" + tag }.Select(c => new { EventoId = eventoId, CodigoIdentificador = c, Descricao = "Cupom " + c, DataEmissao = DateTime.Today, DataValidade = DateTime.Today.AddMonths(1), QuantidadeInscricoes = 3, TipoControle = 2, DescontoPorPorcentagem = 25 }) });
            var folder = Pasta("eventos");

            var inscritos = Planilha(folder, host.Msg("sgun/GetRelInscritos", new { EventoId = eventoId.ToString(), Path = folder, Link = "files.local" }));
            // Rows come in registration order, with the login in the CPF column.
            Assert.Equal(new[] { ana.Item2, bia.Item2 }, inscritos.Select(r => r["CPF"]));
            // The first row shows its registration id, non-associate status, category, pending
            // payment and regional.
            Assert.Equal(new[] { inscricaoAna.ToString(), "Não Sócio", "Residente R3", "Pendente", "Grande São Paulo" }, new[] { "Inscrição", "Associado", "Categoria", "Status", "Regional" }.Select(c => inscritos[0][c]));
            // Filtering on non-associates in category 64 leaves only the one registrant in it; the
            // unregistered user of the same category is not listed.
            var residentes = Planilha(folder, host.Msg("sgun/GetRelInscritos", new { EventoId = eventoId.ToString(), Associacao = "NaoSocio", CategoriaNaoAssociado = "64", Path = folder, Link = "files.local" }));
            Assert.Equal(ana.Item2, residentes.Single()["CPF"]);
            // Nobody has paid, so the Pago filter gives a sheet with headers only.
            Assert.Empty(Planilha(folder, host.Msg("sgun/GetRelInscritos", new { EventoId = eventoId.ToString(), Status = "Pago", Path = folder, Link = "files.local" })));

            var naoInscritos = Planilha(folder, host.Msg("sgun/GetRelNaoInscritos", new { EventoId = eventoId.ToString(), Path = folder, Link = "files.local" }));
            // The non-registered user appears with its category, and neither registered user does.
            Assert.Contains(naoInscritos, r => r["CPF"] == caio.Item2 && r["Categoria"] == "Residente R3");
            Assert.DoesNotContain(naoInscritos, r => r["CPF"] == ana.Item2 || r["CPF"] == bia.Item2);

            var certificados = Planilha(folder, host.Msg("sgun/GetRelCertificados", new { EventoId = eventoId, Path = folder, Link = "files.local" }));
            // Attendance shows Sim only for the registration marked above.
            Assert.Equal(new[] { "Sim", "Não" }, certificados.Select(r => r["Presença"]));
            Assert.Equal("Não", certificados[0]["Certificado Impresso"]);

            // Sigla RB keeps only the RB coupon: its code, description, three registrations and
            // none used.
            var cupons = Planilha(folder, host.Msg("sgun/GetRelCupons", new { EventoId = eventoId, Sigla = "RB", Path = folder, Link = "files.local" }));
            Assert.Equal(new[] { "RB" + tag, "Cupom RB" + tag, "3", "0" }, new[] { "Cupom", "Descrição", "Quantidade de Inscrições", "Utilizados" }.Select(c => cupons.Single()[c]));
            // Without Sigla, both coupons of the event are listed.
            Assert.Equal(2, Planilha(folder, host.Msg("sgun/GetRelCupons", new { EventoId = eventoId, Path = folder, Link = "files.local" })).Count);

            // Speakers are passed as a comma-separated id list and come back in that order,
            // whether registered or not.
            var palestrantes = Planilha(folder, host.Msg("sgun/GetRelPalestrantes", new { ParticipantesSgunIds = ana.Item1 + "," + caio.Item1, Path = folder, Link = "files.local" }));
            Assert.Equal(new[] { ana.Item2, caio.Item2 }, palestrantes.Select(r => r["CPF"]));
            // The phone joins DDD and number with a space.
            Assert.Equal("11 988887777", palestrantes[0]["Telefone"]);
            // Passing no ids gives a sheet with no data rows.
            Assert.Empty(Planilha(folder, host.Msg("sgun/GetRelPalestrantes", new { Path = folder, Link = "files.local" })));
        }

        [Fact]
        public void DonationReportsListEachKindWithItsFilters()
        {
            var tag = Tag();
            using (var context = new SgunEntities())
                context.Database.ExecuteSqlCommand("INSERT OR IGNORE INTO Regional (Id, Descricao) VALUES (1, 'Brasil')");
            // A type 1 donation, to be delivered at regional 1.
            Assert.Equal(0, (int)host.Msg("sgun/SaveDoacao", new { Nome = "Doadora Regional " + tag, Cpf = "1" + tag, Email = "a@example.com", TipoDoacao = 1, RegionalEntregaId = 1 })["type"]);
            // A type 2 donation, to be picked up at an address, with no regional.
            Assert.Equal(0, (int)host.Msg("sgun/SaveDoacao", new { Nome = "Doador Retira " + tag, Cpf = "2" + tag, Email = "b@example.com", TipoDoacao = 2, EnderecoRetirada = new { Logradouro = "Rua C", Numero = "5", PontoReferencia = "Praça", Bairro = "Centro", Cidade = "Campinas", Estado = "SP", Cep = "13000000" } })["type"]);
            var folder = Pasta("doacoes");

            // Modelo 0 is the sheet of individual donations; the type column is written out in
            // words.
            var todas = Planilha(folder, host.Msg("sgun/GetRelDoacoes", new { Modelo = 0, Path = folder, Link = "files.local" }));
            Assert.Equal("Entregar na Regional", todas.Single(r => r["CPF"] == "1" + tag)["Tipo de Doação"]);
            Assert.Equal("Brasil", todas.Single(r => r["CPF"] == "1" + tag)["Regional"]);
            Assert.Equal("Retirar no Local", todas.Single(r => r["CPF"] == "2" + tag)["Tipo de Doação"]);
            // Tipo 2 keeps only pick-ups.
            var retiradas = Planilha(folder, host.Msg("sgun/GetRelDoacoes", new { Modelo = 0, Tipo = 2, Path = folder, Link = "files.local" }));
            Assert.Contains(retiradas, r => r["CPF"] == "2" + tag);
            Assert.DoesNotContain(retiradas, r => r["CPF"] == "1" + tag);
            // Filtering on regional 1 drops the pick-up, which has no regional.
            Assert.DoesNotContain(Planilha(folder, host.Msg("sgun/GetRelDoacoes", new { Modelo = 0, Regional = 1, Path = folder, Link = "files.local" })), r => r["CPF"] == "2" + tag);

            // An annuity with a beneficiary is added before the laboratory donation is saved.
            host.Msg("sgun/AddAnuidade", new { AnoAnuidade = 2560 + sequence, Descricao = "Anuidade " + tag, BeneficiariosBoletoAnuidade = new[] { new { BeneficiarioBoletoId = HostFixture.NewBeneficiarioBoleto() } } });
            var laboratorio = host.Msg("sgun/SaveDoacaoLaboratorio", new { Cnpj = "11222333000181", Contato = "Lab " + tag, Email = "lab@example.com", Telefone = "1133334444", ValorDoacao = 1500m });
            Assert.True((int)laboratorio["type"] == 0, laboratorio.ToString());
            // Modelo 1 lists laboratory donations; the new one is pending, with its value shown as
            // "1500".
            var labs = Planilha(folder, host.Msg("sgun/GetRelDoacoes", new { Modelo = 1, Path = folder, Link = "files.local" }));
            Assert.Equal(new[] { "11222333000181", "1500", "Pendente" }, new[] { "CNPJ", "Valor da Doação", "Status" }.Select(c => labs.Single(r => r["Contato"] == "Lab " + tag)[c]));
        }

        [Fact]
        public void DuesReportsListPaidMembersTheirTransferAndTheDaysCash()
        {
            var tag = Tag();
            // The year moves with sequence so this annuity does not clash with an earlier one in
            // the same process.
            var ano = 2460 + sequence;
            using (var context = new SgunEntities())
                context.Database.ExecuteSqlCommand("INSERT OR IGNORE INTO Associado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (6, 'Remido', 0, 0, 1); INSERT OR IGNORE INTO Regional (Id, Descricao) VALUES (1, 'Brasil')");
            // AddAnuidade answers the new id as text in body[0].
            var anuidadeId = int.Parse((string)host.Msg("sgun/AddAnuidade", new { AnoAnuidade = ano, Descricao = "Anuidade " + ano, BeneficiariosBoletoAnuidade = new[] { new { BeneficiarioBoletoId = HostFixture.NewBeneficiarioBoleto() } } })["body"][0]);
            // Category 6 pays 80 in the second value until the end of the year.
            host.Msg("sgun/AddAnuidadeCategoriaPrazo", new { AnuidadeId = anuidadeId, ListCategoriaPrazo = new[] { new { AnuidadeId = anuidadeId, CategoriaAssociado = 6, Prazo = ano + "-12-31", ValorGarnezo = 0, ValorFebrasgo = 80 } } });
            // The annuity's beneficiary link is read back so GenerateAnuidadeUnica can name it.
            var beneficiario = (int)JObject.Parse(host.Post("sgun/GetAnuidadeById", anuidadeId).Item2)["BeneficiariosBoletoAnuidade"][0]["Id"];
            // Three category 6 members for that year, each with a billing address and an email.
            var pagos = new[] { "Paula Paga " + tag, "Pedro Pago " + tag, "Nina Nao Paga " + tag }.Select(nome =>
            {
                var user = NewUsuario(nome);
                using (var context = new SgunEntities())
                {
                    var rel = new RelUsuarioAssociado { AssociadoId = 6, DataIni = DateTime.Now };
                    user.RelUsuarioAssociado.Add(rel);
                    user.UsuarioAnos.Add(new UsuarioAno { Ano = ano, RelUsuarioAssociado = rel, RegionalId = 1 });
                    user.Enderecos.Add(new Endereco { Tipo = "Residencial", Logradouro = "Av. Paulista", Numero = "1000", Bairro = "Bela Vista", Cidade = "São Paulo", Estado = "SP", Cep = "01310100", DeCobranca = true });
                    user.Emails.Add(new Email { Descricao = user.Login + "@example.com" });
                    context.Usuario.Add(user);
                    context.SaveChanges();
                }
                return user;
            }).ToList();
            // Dues are generated only for the first two members.
            foreach (var user in pagos.Take(2))
                host.Post("sgun/GenerateAnuidadeUnica", new { UsuarioId = user.Id, AnuidadeId = anuidadeId, AplicacaoId = 1, BeneficiarioBoletoId = beneficiario });
            var folder = Pasta("anuidades");

            var adimplentes = Planilha(folder, host.Msg("sgun/GetRelAdimplentes", new { AnuidadeAno = ano.ToString(), Path = folder, Link = "files.local" }));
            // Only those two are listed, in that order.
            Assert.Equal(new[] { pagos[0].Login, pagos[1].Login }, adimplentes.Select(r => r["CPF"]));
            Assert.Equal(new[] { "Sócio", "Remido", "Sem Pendecias" }, new[] { "Associado", "Categoria", "Status" }.Select(c => adimplentes[0][c]));
            // They are associates, so the non-associate filter leaves the sheet empty.
            Assert.Empty(Planilha(folder, host.Msg("sgun/GetRelAdimplentes", new { AnuidadeAno = ano.ToString(), Associacao = "NaoSocio", Path = folder, Link = "files.local" })));

            var repasse = Planilha(folder, host.Msg("sgun/GetRelRepasseMelromex", new { AnuidadeAno = ano.ToString(), Path = folder, Link = "files.local" }));
            Assert.Equal(new[] { pagos[0].Login, pagos[1].Login }, repasse.Select(r => r["CPF"]));
            // The transfer is the 80 set for category 6, shown with the annuity description.
            Assert.Equal(new[] { "80", "Anuidade " + ano }, new[] { "Valor do Repasse", "Anuidade" }.Select(c => repasse[0][c]));
            // An end date of yesterday leaves out today's payments.
            Assert.Empty(Planilha(folder, host.Msg("sgun/GetRelRepasseMelromex", new { AnuidadeAno = ano.ToString(), DataFinal = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), Path = folder, Link = "files.local" })));

            // The cash closing needs an annuity for the current year, which is added only if none
            // exists.
            using (var context = new SgunEntities())
                if (!context.Anuidade.Any(x => x.AnoAnuidade == DateTime.Today.Year))
                    host.Msg("sgun/AddAnuidade", new { AnoAnuidade = DateTime.Today.Year, Descricao = "Anuidade corrente", BeneficiariosBoletoAnuidade = new[] { new { BeneficiarioBoletoId = HostFixture.NewBeneficiarioBoleto() } } });
            var caixa = Planilha(folder, host.Msg("sgun/GetRelFechamentoCaixa", new { Data = DateTime.Today.ToString("yyyy-MM-dd"), Path = folder, Link = "files.local" }));
            // Today's cash lists the two dues of the test's annuity year among other tests' rows,
            // found by their tagged names.
            Assert.Equal(new[] { "Anuidade " + ano, "Anuidade " + ano }, caixa.Where(r => r["Nome"].EndsWith(tag)).Select(r => r["Descrição"]));
            Assert.DoesNotContain(caixa, r => r["CPF"] == pagos[2].Login);

            var mala = host.Msg("sgun/GetRelMalaDireta", new { AnuidadeAno = ano.ToString(), Path = folder, Link = "files.local" });
            // The mail-merge export answers -2, with its failure text in body.
            Assert.Equal(-2, (int)mala["type"]);
            Assert.StartsWith("Falha na exportação.Keyword not supported", (string)mala["body"]);
        }
    }
}
