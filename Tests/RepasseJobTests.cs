/*
 * Integration tests that drive the transfer of settled dues to Febrasgo over HTTP through the
 * shared host fixture. Each test creates a fresh dues year and members, partly by writing to the
 * database directly and partly through service calls. It then calls the transfer endpoints and
 * checks the generated XML file, its HTML renderings and the pending lists. Each test draws its
 * own year from a static counter, so filtering by year keeps one test's records out of another's.
 * Files are written under a temp folder unique to each test instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Business;
using Data.Entities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Transfer of settled dues to Febrasgo (XML file) and its XML/HTML views, through HTTP.
    [Collection("Host")]
    public class RepasseJobTests
    {
        /// <summary>
        /// Used both as the Associado row seeded in the constructor and as the dues category, so
        /// the price row and the member's membership refer to the same type.
        /// </summary>
        private const int Remido = 6;
        /// <summary>
        /// Shared by all instances and advanced atomically, so the first year handed out is 2261,
        /// the next 2262, and no two tests share a year.
        /// </summary>
        private static int lastYear = 2260;
        private readonly HostFixture host;
        /// <summary>
        /// The trailing slash lets later code append "repasse" or a trimmed XmlGerado path
        /// directly; the Guid keeps runs apart.
        /// </summary>
        private readonly string localPath = Path.Combine(Path.GetTempPath(), "sgun-repasse-" + Guid.NewGuid().ToString("N")) + "/";

        public RepasseJobTests(HostFixture host)
        {
            this.host = host;
            // Must match the folder argument passed to the file generation calls.
            Directory.CreateDirectory(localPath + "repasse");
            using (var unit = new UnitOfWork())
            {
                var db = unit.GetContext().Database;
                // INSERT OR IGNORE keeps this harmless when xUnit builds a new instance for every
                // test; Regional 1 is what each member's UsuarioAno points to.
                db.ExecuteSqlCommand("INSERT OR IGNORE INTO Associado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (6, 'Remido', 0, 0, 1)");
                db.ExecuteSqlCommand("INSERT OR IGNORE INTO Regional (Id, Descricao) VALUES (1, 'Brasil'), (35, 'Correspondente')");
            }
        }

        // A year of free dues (settled at once) worth 80.00 to Febrasgo; answers (anuidade id, year, BeneficiariosBoletoAnuidade id).
        private Tuple<int, int, int> AnuidadeIsenta()
        {
            var ano = Interlocked.Increment(ref lastYear);
            var beneficiario = HostFixture.NewBeneficiarioBoleto();
            // The new anuidade id comes back as a string in the first element of the message body.
            var id = int.Parse((string)host.Msg("sgun/AddAnuidade", new { AnoAnuidade = ano, Descricao = "Anuidade " + ano, BeneficiariosBoletoAnuidade = new[] { new { BeneficiarioBoletoId = beneficiario } } })["body"][0]);
            // A single price row for the Remido category; the first test later raises
            // ValorFebrasgo to 95, while the third expects the 80 set here.
            host.Msg("sgun/AddAnuidadeCategoriaPrazo", new { AnuidadeId = id, ListCategoriaPrazo = new[] { new { AnuidadeId = id, CategoriaAssociado = Remido, Prazo = ano + "-12-31", ValorGarnezo = 0, ValorFebrasgo = 80 } } });
            var anuidade = JObject.Parse(host.Post("sgun/GetAnuidadeById", id).Item2);
            // Item3 is the id of the link row read back from the service, not the id returned by
            // NewBeneficiarioBoleto.
            return Tuple.Create(id, ano, (int)anuidade["BeneficiariosBoletoAnuidade"][0]["Id"]);
        }

        // A member of the given CRM state, registered for the year, with the year's dues generated; answers the AnuidadeGerada id.
        private int MembroComAnuidade(Tuple<int, int, int> anuidade, string login, string nome, string crmUf)
        {
            int usuarioId;
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                var user = new Usuario { Login = login, Nome = nome, CrmUf = crmUf, Crm = "4321", Sexo = "F", DataNascimento = new DateTime(1975, 5, 20), DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now };
                var rel = new RelUsuarioAssociado { AssociadoId = Remido, DataIni = DateTime.Now };
                user.RelUsuarioAssociado.Add(rel);
                // The year record shares the membership object created above, tying the year to
                // the Remido category; CrmUf is the only field the tests vary to split SP from
                // other states.
                user.UsuarioAnos.Add(new UsuarioAno { Ano = anuidade.Item2, RelUsuarioAssociado = rel, RegionalId = 1 });
                user.Enderecos.Add(new Endereco { Tipo = "Residencial", Logradouro = "Av. Paulista", Numero = "1000", Bairro = "Bela Vista", Cidade = "São Paulo", Estado = "SP", Cep = "01310100", DeCobranca = true });
                user.Emails.Add(new Email { Descricao = login + "@exemplo.org" });
                context.Usuario.Add(user);
                context.SaveChanges();
                usuarioId = user.Id;
            }
            host.Post("sgun/GenerateAnuidadeUnica", new { UsuarioId = usuarioId, AnuidadeId = anuidade.Item1, AplicacaoId = 1, BeneficiarioBoletoId = anuidade.Item3 });
            // Single() throws unless exactly one generated dues record exists for the new user.
            return (int)JArray.Parse(host.Post("sgun/GetListAnuidadeGeradaByUsuarioId", usuarioId).Item2).Single()["Id"];
        }

        /// <summary>
        /// Scans the first page of transfer files for one listing the given dues id, trying 80
        /// times with a 250 ms sleep between tries (about 20 s); null when never found, which
        /// callers assert against.
        /// </summary>
        private JToken ArquivoCom(int anuidadeGeradaId)
        {
            for (var i = 0; i < 80; i++, Thread.Sleep(250))
            {
                var arquivos = JObject.Parse(host.Post("sgun/GetAllArquivosFebrasgo", new { RowStart = 0 }).Item2)["List"];
                var arquivo = arquivos.FirstOrDefault(a => a["AnuidadeGerada"].Any(g => (int)g["Id"] == anuidadeGeradaId));
                if (arquivo != null)
                    return arquivo;
            }
            return null;
        }

        [Fact]
        public void SettledDuesOfSaoPauloMembersGoToTheXmlFileAndItsHtmlView()
        {
            var anuidade = AnuidadeIsenta();
            // The login is also the cpf written to the XML; the 81/82/83 prefixes plus the year
            // keep logins distinct across tests.
            var paulista = MembroComAnuidade(anuidade, "81" + anuidade.Item2 + "00001", "Beatriz Paulista", "SP");
            var carioca = MembroComAnuidade(anuidade, "81" + anuidade.Item2 + "00002", "Carlos Carioca", "RJ");
            var prazo = (int)JArray.Parse(host.Post("sgun/GetAllAnuidadeCategoriaPrazoByAnuidadeId", anuidade.Item1).Item2).Single()["Id"];
            // A type of 0 is the success code; the price is raised to 95 after the dues already
            // exist, and the file check below expects 95, not 80.
            Assert.Equal(0, (int)host.Msg("sgun/UpdateAnuidadeCategoriaPrazo", new { Id = prazo, CategoriaAssociado = Remido, Prazo = anuidade.Item2 + "-12-31", ValorGarnezo = 0, ValorFebrasgo = 95 })["type"]);
            Assert.Equal(95m, (decimal)JObject.Parse(host.Post("sgun/GetAnuidadeCategoriaPrazoById", prazo).Item2)["ValorFebrasgo"]);

            var pendentes = host.Msg("sgun/GetIdsAnuidadeGeradaToRepasseByFilter", new { Filtro = new { AnoAnuidade = anuidade.Item2 } });
            // Both ids are pending before any file exists; the two sides are sorted so the order
            // doesn't matter.
            Assert.Equal(new[] { paulista, carioca }.OrderBy(x => x), pendentes["body"].Select(x => (int)x).OrderBy(x => x));
            Assert.Contains(JArray.Parse(host.Post("sgun/GetListAnuidadeGeradaComPendenciaRepasseFebrasgo", null).Item2), g => (int)g["Id"] == paulista);

            // Both ids are sent, but only the SP one is expected in the file, and the RJ one stays
            // pending.
            host.Post("sgun/GenerateArquivoFebrasgoXml", new { localPath, hostPath = "/", folder = "repasse", model = new[] { paulista, carioca } });
            var arquivo = ArquivoCom(paulista);
            Assert.NotNull(arquivo);
            Assert.Equal(95m, (decimal)arquivo["ValorRepasse"]);
            Assert.DoesNotContain(arquivo["AnuidadeGerada"], g => (int)g["Id"] == carioca);
            Assert.True((bool)arquivo["AnuidadeGerada"].Single()["RepasseFebrasgo"]);

            // XmlGerado is relative to hostPath "/", so the leading slash is trimmed before
            // joining it to localPath.
            var xml = localPath + ((string)arquivo["XmlGerado"]).TrimStart('/');
            Assert.Contains("<cpf>81" + anuidade.Item2 + "00001</cpf>", File.ReadAllText(xml));
            var porPath = host.Post("sgun/ConvertXmlToHtmlTableByPath", xml).Item2;
            Assert.Contains("<td>Beatriz Paulista</td>", porPath);
            // The request key is sent exactly as spelled here.
            var porAnuidade = JObject.Parse(host.Post("sgun/ConvertXmlToHtmlTableByAnuidadeGeradaId", new { localParth = localPath, anuidadeGeradaId = paulista }).Item2);
            Assert.Equal((int)arquivo["Id"], (int)porAnuidade["RepasseFebrasgoXmlId"]);
            Assert.Contains("<td>Beatriz Paulista</td>", (string)porAnuidade["HTML"]);
            Assert.Contains("<td>Anuidade " + anuidade.Item2 + "</td>", (string)porAnuidade["HTML"]);

            var restantes = host.Msg("sgun/GetIdsAnuidadeGeradaToRepasseByFilter", new { Filtro = new { AnoAnuidade = anuidade.Item2 } });
            Assert.Equal(new[] { carioca }, restantes["body"].Select(x => (int)x));
        }

        [Fact]
        public void OnlySaoPauloDuesEnterProcessingAndLeaveThePendingList()
        {
            var anuidade = AnuidadeIsenta();
            var paulista = MembroComAnuidade(anuidade, "82" + anuidade.Item2 + "00001", "Daniela Paulista", "SP");
            var mineiro = MembroComAnuidade(anuidade, "82" + anuidade.Item2 + "00002", "Eduardo Mineiro", "MG");

            // Both ids are submitted; afterwards only the MG one remains in the pending list,
            // giving TotalRows 1.
            Assert.Equal(0, (int)host.Msg("sgun/StartProcessoRepasseAnuidadeGerada", new[] { paulista, mineiro })["type"]);

            var lista = JObject.Parse(host.Post("sgun/GetAllAnuidadeGeradaToRepasseByFilter", new { Filtro = new { AnoAnuidade = anuidade.Item2 }, RowStart = 0 }).Item2);
            Assert.Equal(1, (int)lista["TotalRows"]);
            Assert.Equal(mineiro, (int)lista["List"].Single()["Id"]);
        }

        [Fact]
        public void RegeneratedFileKeepsTheSameDuesAndEmptyPathIsReported()
        {
            var anuidade = AnuidadeIsenta();
            var paulista = MembroComAnuidade(anuidade, "83" + anuidade.Item2 + "00001", "Fernanda Paulista", "SP");
            host.Post("sgun/GenerateArquivoFebrasgoXml", new { localPath, hostPath = "/", folder = "repasse", model = new[] { paulista } });
            var arquivo = ArquivoCom(paulista);
            Assert.NotNull(arquivo);
            // Removing the file means the regeneration below must write a new one, which is read
            // back from the path it reports.
            File.Delete(localPath + ((string)arquivo["XmlGerado"]).TrimStart('/'));

            // Here the model is the transfer file id, not a list of dues ids.
            var regenerado = host.Msg("sgun/RegenerateRepasseFebrasgo", new { localPath, hostPath = "/", folder = "repasse", model = (int)arquivo["Id"] });
            Assert.Equal(0, (int)regenerado["type"]);
            var novo = ArquivoCom(paulista);
            // Still 80, since this test never changes the price row.
            Assert.Equal(80m, (decimal)novo["ValorRepasse"]);
            Assert.Contains("<nome>Fernanda Paulista</nome>", File.ReadAllText(localPath + ((string)novo["XmlGerado"]).TrimStart('/')));

            // An empty path returns a validation message in the body instead of HTML.
            Assert.Equal("É necessário informar o path do arquivo de repasse.", (string)host.Msg("sgun/ConvertXmlToHtmlTableByPath", "")["body"]);
        }
    }
}
