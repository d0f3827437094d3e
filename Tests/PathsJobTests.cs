/*
 * Checks that files the host writes under a caller-supplied root land where the matching readers
 * look: resident documents and the repasse zip, certificate model images and the drawn
 * certificate, and profile pictures. Each instance gets its own folder under the system temp path,
 * created with the subfolders the endpoints expect. The constructor also seeds associate category
 * 46 and two regionals. Tests create users and events directly through UnitOfWork, call endpoints
 * with path as the root, and then compare the files on disk with the answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Business;
using Data.Entities;
using Data.Entities.Evento;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Files written under a caller's path land in the folders their readers look in (no Windows separators in names).
    [Collection("Host")]
    public class PathsJobTests
    {
        /// <summary>
        /// This associate category is seeded with RequerDocumento set, so the resident's upload
        /// below belongs to it.
        /// </summary>
        private const int ResidenteDoc = 46;
        /// <summary>
        /// Starting dues year: each test takes the next value, so every run creates a dues year
        /// that no earlier test in the process used.
        /// </summary>
        private static int lastYear = 2360;
        private readonly HostFixture host;
        /// <summary>
        /// The path is unique for each instance, so repeated or parallel runs never share files.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "sgun-paths-" + Guid.NewGuid().ToString("N"));

        public PathsJobTests(HostFixture host)
        {
            this.host = host;
            Directory.CreateDirectory(path + "/repasse");
            Directory.CreateDirectory(path + "/Arquivos/certificado/modelos");
            Directory.CreateDirectory(path + "/Arquivos/ImagesPerfil");
            using (var unit = new UnitOfWork())
            {
                var db = unit.GetContext().Database;
                db.ExecuteSqlCommand("INSERT OR IGNORE INTO Associado (Id, Tipo, RequerDocumento, IsHidden, AcessoApc) VALUES (46, 'Residente com documento', 1, 0, 1)");
                db.ExecuteSqlCommand("INSERT OR IGNORE INTO Regional (Id, Descricao) VALUES (1, 'Brasil'), (35, 'Correspondente')");
            }
        }

        /// <summary>
        /// These image bytes are decoded from a base64 literal and serve both as upload content and
        /// as the expected file contents.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAEElEQVR4nGP4z8AARwzEcQCukw/x0F8jngAAAABJRU5ErkJggg==");

        /// <summary>
        /// Builds an unsaved user with a membership in the given associate category from now on, a
        /// UsuarioAno for the given year in regional 1, and one billing address. The same
        /// RelUsuarioAssociado object links the membership to the year row.
        /// </summary>
        private static Usuario NovoUsuario(int associadoId, int ano, string login, string nome)
        {
            var user = new Usuario { Login = login, Nome = nome, CrmUf = "SP", Crm = "4321", Sexo = "F", DataNascimento = new DateTime(1990, 3, 10), DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now };
            var rel = new RelUsuarioAssociado { AssociadoId = associadoId, DataIni = DateTime.Now };
            user.RelUsuarioAssociado.Add(rel);
            user.UsuarioAnos.Add(new UsuarioAno { Ano = ano, RelUsuarioAssociado = rel, RegionalId = 1 });
            user.Enderecos.Add(new Endereco { Tipo = "Residencial", Logradouro = "Av. Paulista", Numero = "1000", Bairro = "Bela Vista", Cidade = "São Paulo", Estado = "SP", Cep = "01310100", DeCobranca = true });
            return user;
        }

        [Fact]
        public void ResidentDocumentIsSavedUnderTheYearFolderAndGoesIntoTheRepasseZip()
        {
            // Interlocked keeps the year unique even when several instances increment it at once;
            // the first call gives 2361.
            var ano = Interlocked.Increment(ref lastYear);
            var beneficiario = HostFixture.NewBeneficiarioBoleto();
            int usuarioId;
            // The login is "82", then the year, then "00001", so year 2361 gives "82236100001".
            var login = "82" + ano + "00001";
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                var user = context.Usuario.Add(NovoUsuario(ResidenteDoc, ano, login, "Renata Residente"));
                context.SaveChanges();
                usuarioId = user.Id;
            }
            // The repasse below needs the dues for the year, one category deadline of 80 for
            // category 46, and a generated dues charge for the user.
            var anuidadeId = int.Parse((string)host.Msg("sgun/AddAnuidade", new { AnoAnuidade = ano, Descricao = "Anuidade " + ano, BeneficiariosBoletoAnuidade = new[] { new { BeneficiarioBoletoId = beneficiario } } })["body"][0]);
            host.Msg("sgun/AddAnuidadeCategoriaPrazo", new { AnuidadeId = anuidadeId, ListCategoriaPrazo = new[] { new { AnuidadeId = anuidadeId, CategoriaAssociado = ResidenteDoc, Prazo = ano + "-12-31", ValorGarnezo = 0, ValorFebrasgo = 80 } } });
            // The beneficiary id passed on is the dues-level link row's Id read from
            // GetAnuidadeById, not the beneficiary created above.
            var beneficiarioAnuidade = (int)JObject.Parse(host.Post("sgun/GetAnuidadeById", anuidadeId).Item2)["BeneficiariosBoletoAnuidade"][0]["Id"];
            host.Post("sgun/GenerateAnuidadeUnica", new { UsuarioId = usuarioId, AnuidadeId = anuidadeId, AplicacaoId = 1, BeneficiarioBoletoId = beneficiarioAnuidade });
            // Single holds because the user has exactly this one generated dues charge.
            var geradaId = (int)JArray.Parse(host.Post("sgun/GetListAnuidadeGeradaByUsuarioId", usuarioId).Item2).Single()["Id"];

            var bytes = new byte[] { 0x25, 0x50, 0x44, 0x46, 1, 2, 3 };
            var gravado = host.Msg("sgun/GravaDocumentoResidente", new { model = new { UsuarioId = usuarioId, UsuarioLogin = login, Ano = ano, Buffer = bytes, Extension = ".pdf", UsuarioLogadoId = 1 }, path });
            Assert.Equal(0, (int)gravado["type"]);
            // The document must sit in a folder named by year under Arquivos/DocumentosResidentes
            // of the given root, with the uploaded bytes unchanged.
            var documentos = Directory.GetFiles(path + "/Arquivos/DocumentosResidentes/" + ano);
            Assert.Equal(bytes, File.ReadAllBytes(Assert.Single(documentos)));
            // A name joined with a separator the platform does not split on would become one flat
            // file in the temp folder starting with sgun-paths-, so no such file may exist.
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "sgun-paths-*"));
            // An extension carrying directory steps makes the call fail with 500, and no x.pdf
            // appears directly under DocumentosResidentes.
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, host.Post("sgun/GravaDocumentoResidente", new { model = new { UsuarioId = usuarioId, UsuarioLogin = login, Ano = ano, Buffer = bytes, Extension = "/../../x.pdf" }, path }).Item1);
            Assert.False(File.Exists(path + "/Arquivos/DocumentosResidentes/x.pdf"));

            // The resident file is approved, with a null rejection reason, before the XML is
            // generated.
            Assert.Equal(0, (int)host.Msg("caltevo/ValidaArquivoResidente", new { usuarioId, motivoReprovacao = (string)null, usuarioLogadoId = 1 })["type"]);
            // Generation is not awaited, so the loop below polls the listing up to 80 times, 250
            // ms apart (about 20 seconds), for the file that holds this generated charge.
            host.Post("sgun/GenerateArquivoFebrasgoXml", new { localPath = path + "/", hostPath = "/", folder = "repasse", model = new[] { geradaId } });
            JToken arquivo = null;
            for (var i = 0; i < 80 && arquivo == null; i++, Thread.Sleep(250))
                arquivo = JObject.Parse(host.Post("sgun/GetAllArquivosFebrasgo", new { RowStart = 0 }).Item2)["List"].FirstOrDefault(a => a["AnuidadeGerada"].Any(g => (int)g["Id"] == geradaId));
            Assert.NotNull(arquivo);
            string zip;
            var repasseId = (int)arquivo["Id"];
            // ZipResidentes holds a path relative to the root, so it is appended to path to open
            // the archive.
            using (var unit = new UnitOfWork())
                zip = unit.GetContext().Set<Data.Entities.Anuidade.RepasseFebrasgoXml>().Single(x => x.Id == repasseId).ZipResidentes;
            // The zip must contain only the stored document, under the same file name.
            using (var lido = Ionic.Zip.ZipFile.Read(path + zip))
                Assert.Equal(Path.GetFileName(documentos[0]), Path.GetFileName(Assert.Single(lido.Entries).FileName));
        }

        [Fact]
        public void CertificateModelUploadedIsTheOneTheCertificateIsDrawnOn()
        {
            int eventoId, usuarioId;
            var login = "83" + Guid.NewGuid().ToString("N").Substring(0, 9);
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                var user = context.Usuario.Add(new Usuario { Login = login, Nome = "Caio Certificado", DataNascimento = new DateTime(1980, 1, 1), DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now });
                var evento = context.Set<Data.Entities.Evento.Evento>().Add(new Evento { Descricao = "Jornada " + login, DataInicial = new DateTime(2027, 6, 1), DataFinal = new DateTime(2027, 6, 2), LocalEvento = new LocalEvento { Nome = "Centro", EnderecoEvento = new EnderecoEvento { Cidade = "Recife", Estado = "PE" } } });
                context.SaveChanges();
                context.Set<Inscricao>().Add(new Inscricao { EventoId = evento.Id, DataCadastro = DateTime.Now, UsuarioEvento = new UsuarioEvento { LoginUsuario = login, Nome = "Caio Certificado" } });
                context.SaveChanges();
                eventoId = evento.Id;
                usuarioId = user.Id;
            }

            // Builds the same request for both kinds of certificate, with only IsCna differing.
            object Certificado(bool cna) => new { model = new { EventoId = eventoId, UsuarioId = usuarioId, IsCna = cna }, path };
            var semModelo = host.Msg("sgun/GetCertificado", Certificado(false));
            // Before any model is uploaded, the certificate call answers with an unavailable
            // message.
            Assert.StartsWith("Certificado Indisponível", (string)semModelo["body"]);

            var nome = "modelo-" + eventoId;
            // Two images are uploaded, a normal one and one flagged IsCna, and each is saved as
            // NameFile plus Extension in certificado/modelos.
            var alterado = host.Msg("sgun/UpdateModeloCertificado", new
            {
                model = new
                {
                    Imagens = new[] { new { Buffer = Png, Extension = ".png", NameFile = nome, IsCna = false }, new { Buffer = Png, Extension = ".png", NameFile = nome + "-cna", IsCna = true } },
                    ModeloCertificado = new { EventoId = eventoId, Texto = "Certificamos que nomeUsuario participou de nomeEvento", TextoTrabalho = "", Topo = 100 }
                },
                path
            });
            Assert.Equal(0, (int)alterado["type"]);
            // Ordinal order puts "-cna.png" first because '-' sorts before '.'.
            Assert.Equal(new[] { nome + "-cna.png", nome + ".png" }, Directory.GetFiles(path + "/Arquivos/certificado/modelos").Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));

            // Both kinds must be drawn from the uploaded models, and each returns a path ending in
            // Arquivos/PDF with the event id and login in the file name.
            foreach (var cna in new[] { false, true })
            {
                var pdf = host.Msg("sgun/GetCertificado", Certificado(cna));
                Assert.Equal(0, (int)pdf["type"]);
                Assert.EndsWith("/Arquivos/PDF/Certificado -" + eventoId + "-" + login + ".pdf", (string)pdf["body"]);
            }
        }

        [Fact]
        public void ProfilePictureIsWrittenWhereGetImagemPerfilPointsTo()
        {
            var login = "84" + Guid.NewGuid().ToString("N").Substring(0, 9);
            int usuarioId;
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                var user = context.Usuario.Add(new Usuario { Login = login, Nome = "Paula Perfil", DataNascimento = new DateTime(1980, 1, 1), DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now });
                context.SaveChanges();
                usuarioId = user.Id;
            }

            // The picture goes up as base64. GetImagemPerfil must return a path whose bytes are
            // exactly the uploaded ones, and a 200x300 .jpg named after the login must also exist
            // in ImagesPerfil.
            Assert.Equal(0, (int)host.Msg("sgun/SaveImagemPerfil", new { model = new { UsuarioId = usuarioId, UsuarioLogin = login, Extension = ".png", Base64 = Convert.ToBase64String(Png) }, path })["type"]);
            var foto = (string)host.Msg("sgun/GetImagemPerfil", new { usuarioId, path })["body"];
            Assert.Equal(Png, File.ReadAllBytes(foto));
            Assert.True(File.Exists(path + "/Arquivos/ImagesPerfil/User-" + login + "-200x300.jpg"));
        }
    }
}
