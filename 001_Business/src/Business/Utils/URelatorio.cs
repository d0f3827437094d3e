/*
 * Builds report exports and printable labels: most methods turn filter ids into their stored text
 * through a UnitOfWork, run a SQL Server procedure into a typed list, write it with GenerateExcel
 * under path, and return a UMessage success payload of message, download URL and file name. The
 * mailing export can instead run an inline query and draw one 85 x 35 mm PDF page per row, placing
 * MigraDoc paragraphs on PdfSharp pages; the address-label and badge methods reuse that drawing
 * pattern. The badge methods check the registration's charge, may book a paid second-copy charge,
 * and then either fill a printer template or save a PDF named with a random number. Most methods
 * catch exceptions and return them as an error message; the repasse export has no catch, so its
 * errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using MigraDoc.DocumentObjectModel;
using MigraDoc.Rendering;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using SgunModels.Models;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.Web.Configuration;
using System.Globalization;
using br.com.arcnet.barcodegenerator;
using Data;
using System.Drawing.Imaging;
using System.Drawing;

namespace Business.Utils
{
    // classe de funcoes uteis
    public class URelatorio
    {
        /// <summary>
        /// Função para exportar pdf com os dados inseridos no filtro
        /// </summary>
        /// <param name="anuidadeAno"></param>
        /// <param name="inativa"></param>
        /// <param name="path"></param>
        /// <param name="pdf"></param>
        /// <param name="associacao"></param>
        /// <param name="dataFinal"></param>
        /// <param name="categoriaAssociado"></param>
        /// <param name="categoriaNaoAssociado"></param>
        /// <param name="dataInicial"></param>
        /// <param name="enderecoInvalido"></param>
        /// <param name="regional"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public string GetRelMalaDireta(string pdf, string status, string regional, string associacao, string categoriaAssociado, string categoriaNaoAssociado, string dataInicial, string dataFinal, string enderecoInvalido, string path, bool inativa, string link, string anuidadeAno)
        {
            // Builds the mailing export in one of two forms. When pdf equals "S" it runs an inline
            // query and draws one address label per row. Any other value calls the mala direta
            // procedure and writes a spreadsheet. Every exception in either path, including a
            // failed lookup or an unparsable year, is caught at the end and returned as an error
            // message rather than thrown.
            try
            {
                // randommic falls between 0 and 99999 and names only the PDF output, together with
                // the year.
                var rd = new Random();
                var randommic = rd.Next(100000);
                // The timestamp uses hh, which is a 12-hour clock, so morning and afternoon runs
                // differ only through the other fields. The name is both the file written under
                // path and the last part of the returned URL.
                var nomeArquivoExp = "Mala_Direta_" + anuidadeAno + "_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".xlsm";

                using (var uow = new UnitOfWork())
                {
                    // The regional arrives as a numeric id and is swapped for the regional's
                    // Descricao, because both the inline query and the procedure compare against
                    // that text. Empty input becomes string.Empty. Non-numeric input makes
                    // Convert.ToInt32 throw, and the catch reports it.
                    regional = !string.IsNullOrEmpty(regional) ? uow.GetRepRegional().GetRegional(Convert.ToInt32(regional)).Descricao : string.Empty;

                    // categoriaId is shared by both category lookups and is reset to 0 between
                    // them, so the second TryParse never starts from the first one's result.
                    var categoriaId = 0;
                    // A category id is turned into its Tipo text. When the value is empty or not
                    // an integer, TryParse fails and the filter becomes string.Empty, so an input
                    // such as "abc" simply means no associate category filter.
                    categoriaAssociado = !string.IsNullOrEmpty(categoriaAssociado) && int.TryParse(categoriaAssociado, out categoriaId) ? uow.GetAssociados().First(x => x.Id == categoriaId).Tipo : string.Empty;

                    categoriaId = 0;
                    // The non-associate category goes through the same conversion, against the
                    // non-associate list.
                    categoriaNaoAssociado = !string.IsNullOrEmpty(categoriaNaoAssociado) && int.TryParse(categoriaNaoAssociado, out categoriaId) ? uow.GetNaoAssociados().First(x => x.Id == categoriaId).Tipo : string.Empty;

                    // dataIni and dataFim are ISO yyyy-MM-dd strings, and only the procedure
                    // branch uses them. The inline query reads the raw dataInicial and dataFinal
                    // text instead.
                    string dataIni = string.Empty, dataFim = string.Empty;
                    if (!String.IsNullOrEmpty(dataInicial))
                    {
                        // Convert.ToDateTime parses with the current culture, and the invariant
                        // format afterwards fixes the output layout, so any accepted input leaves
                        // as year-month-day with no time.
                        dataIni = Convert.ToDateTime(dataInicial).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrEmpty(dataFinal))
                    {
                        // The end date is normalised the same way. Only the calendar day is kept,
                        // and the procedure decides how that day is bounded.
                        dataFim = Convert.ToDateTime(dataFinal).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }

                    // The EF context serves only the procedure branch. The inline query uses its
                    // own ADO.NET connection, opened below.
                    SgunEntities context = uow.GetContext();

                    // A separate SqlConnection is built from the SgunEntities connection string
                    // because the label branch reads rows through a SqlDataReader rather than
                    // through the context. The using block disposes the connection even when an
                    // exception leaves early.
                    using (SqlConnection cn = new SqlConnection(WebConfigurationManager.ConnectionStrings["SgunEntities"].ConnectionString))
                    {
                        // The connection is opened for both branches, although only the inline
                        // query runs on it.
                        cn.Open();
                        // This placeholder keeps consulta assigned on every path. The label branch
                        // replaces it with the real command before executing.
                        SqlCommand consulta = new SqlCommand();

                        // Label branch. The SQL text is assembled from fixed fragments, and every
                        // user-supplied value is bound as a parameter. The only inserted value is
                        // the inativa flag, rendered as 1 or 0.
                        if (pdf == "S")
                        {
                            // where collects filters on the outer result's columns. It starts
                            // empty so that the first filter added can supply the WHERE keyword.
                            string where = "";
                            string order = " ORDER BY Nome";
                            // tableRecebivel begins as an open subquery text. Each date branch
                            // below closes it with a parenthesis, producing a derived table of
                            // receipts limited by DataPagamento that is then grouped by
                            // PagamentoId.
                            string tableRecebivel = "(select * from Recebivel Where ";
                            //Comparando pagametno nao nulo
                            string dataPagamentoNotNull = $" AND rec.PagamentoId is not null";

                            //Comparando data de pagamento da faturapara gerar os filtros de data abaixo e linkar pagamento a fatura
                            string dataPagamento = "";

                            // Only annual charges whose description is 'Anuidade ' followed by the
                            // requested year join as c; for example, @anuidadeAno 2024 matches
                            // 'Anuidade 2024'. This condition is added to the c subquery whatever
                            // dates are given.
                            dataPagamento = "AND Cobranca.DescricaoCobranca = 'Anuidade ' + @anuidadeAno";

                            // With only a start date, receipts paid from 00:00 of that day onward
                            // count. The raw input gets ' 00:00' appended and is converted with
                            // SQL Server style 103, which reads dd/mm/yyyy, so the caller must
                            // send day-first text.
                            if (!string.IsNullOrWhiteSpace(dataInicial) && string.IsNullOrWhiteSpace(dataFinal))
                            {
                                tableRecebivel += " DataPagamento >= Convert(datetime, @dataInicial + ' 00:00', 103))";
                            }
                            else if (!string.IsNullOrWhiteSpace(dataFinal) && string.IsNullOrWhiteSpace(dataInicial))
                            {
                                // With only an end date, receipts up to 23:59 of that day count,
                                // again reading the text as dd/mm/yyyy.
                                tableRecebivel += " DataPagamento <= Convert(datetime, @dataFinal + ' 23:59', 103))";
                            }
                            else if (!string.IsNullOrWhiteSpace(dataFinal) && !string.IsNullOrWhiteSpace(dataInicial))
                            {
                                // With both dates, the two bounds go into one subquery. Each end
                                // is inclusive at its time of day.
                                tableRecebivel += " DataPagamento >= Convert(datetime, @dataInicial + ' 00:00', 103) AND DataPagamento <= Convert(datetime, @dataFinal + ' 23:59', 103))";
                            }
                            else
                            {
                                // Without any date, the plain Recebivel table is grouped and the
                                // not-null check is dropped. Users are then listed whether or not
                                // they have a receipt. With a date, the check keeps only users
                                // whose paid annual charge has a receipt in the window.
                                tableRecebivel = "Recebivel";
                                dataPagamentoNotNull = "";

                            }

                            // Filters test the outer result's aliases, not the base tables, so
                            // they see the computed Regional, Status, Associado and Categoria
                            // values. LIKE with a parameter that contains no wildcard acts as
                            // equality; for example, regional 'Norte' yields ' WHERE Regional LIKE
                            // @regional'.
                            if (!string.IsNullOrWhiteSpace(regional))
                            {
                                where = !string.IsNullOrWhiteSpace(where) ? $"{where} AND " : $" WHERE ";
                                where = $"{where}Regional LIKE @regional";
                            }
                            // status is matched against the computed Status column, whose possible
                            // values are ' - ', 'Sem Pendecias' and 'Com Pendencias'.
                            if (!string.IsNullOrWhiteSpace(status))
                            {
                                where = !string.IsNullOrWhiteSpace(where) ? $"{where} AND " : $" WHERE ";
                                where = $"{where}Status LIKE @status";
                            }
                            // associacao "Socio" keeps rows whose computed Associado is 'Sócio',
                            // optionally narrowed by associate category. The category condition is
                            // appended with AND because this block has just made sure a WHERE
                            // exists.
                            if (associacao == "Socio")
                            {
                                where = !string.IsNullOrWhiteSpace(where) ? $"{where} AND " : $" WHERE ";
                                where = $"{where}Associado LIKE 'Sócio'";

                                // A category filter applies only inside its matching membership
                                // branch. A category sent with any other associacao value has no
                                // effect.
                                if (!string.IsNullOrWhiteSpace(categoriaAssociado))
                                {
                                    where = $"{where} AND Categoria LIKE @categoriaAssociado";
                                }
                            }
                            else if (associacao == "NaoSocio")
                            {
                                where = !string.IsNullOrWhiteSpace(where) ? $"{where} AND " : $" WHERE ";
                                where = $"{where}Associado LIKE 'Não Sócio'";

                                // The non-associate category filter, likewise, applies only when
                                // associacao is "NaoSocio".
                                if (!string.IsNullOrWhiteSpace(categoriaNaoAssociado))
                                {
                                    where = $"{where} AND Categoria LIKE @categoriaNaoAssociado";
                                }
                            }

                            // The inner query returns non-deleted users listed in UsuarioAno for
                            // the year. Because the WHERE repeats the ec and er join conditions,
                            // those left joins act as inner joins, so users need both a billing
                            // and a residential address. Regional comes from the residential city.
                            // When no paid annual charge joins, Categoria cuts the associate type
                            // at its first space: for 'Ab Cd', CHARINDEX gives 3 and SUBSTRING
                            // from 0 for 3 returns 'Ab'. Inactive users appear only when inativa
                            // is true.
                            consulta = new SqlCommand($@"SELECT * FROM (
										SELECT 
										u.Nome,
										u.Login AS 'CPF',
										u.Tego AS 'TEGO',
										u.Rg 'RG',
										u.Sexo 'Sexo',

										CONVERT(VARCHAR(MAX),u.DataNascimento, 103) AS 'Data de Nascimento',
                                        CASE WHEN ra.Id is null Then 'Não' Else 'Sim' END as 'Associou',
										CASE ISNULL(a.Id, 0) WHEN 0 THEN 'Não Sócio' ELSE 'Sócio' END AS 'Associado',
										CASE ISNULL(a.Id, 0) WHEN 0 THEN n.Tipo ELSE 
			                                    CASE WHEN a.Id is null or c.Id is null THEN 
				                                    CASE CHARINDEX(' ', a.Tipo) WHEN 0 THEN a.Tipo ELSE SUBSTRING(a.Tipo, 0, CHARINDEX(' ', a.Tipo)) END 
			                                    ELSE a.Tipo END 
		                                        END  AS 'Categoria', 
                                        rn.Especialidade AS 'Especialidade', 
                
                                        CASE WHEN u.EnderecoInvalido = 'True' THEN 'Não' ELSE 'Sim' END AS  'Endereco Válido',
										ec.Logradouro AS 'Endereco', 
										ec.Numero AS 'Numero', 
										ec.Complemento AS 'Complemento', 
										ec.Bairro AS 'Bairro', 
										ec.Cidade AS 'Cidade', 
										ec.Estado AS 'Estado',
										ec.Cep AS 'CEP',

										er.Cidade  AS 'Cidade Residencial',
										er.Estado AS 'Estado Residencial',

										CASE ISNULL(r.Id, 0) WHEN 0 THEN 'Grande São Paulo' ELSE r.Descricao END AS Regional,
										(SELECT Top 1 Numero from Telefone where Usuario_Id = u.Id and Tipo = 0) AS 'Telefone',                                                
										(SELECT TOP 1 Descricao from Email where Usuario_Id = u.Id)  AS 'Email',
                                        CASE WHEN u.IsInativo = 0 THEN 'Não' ELSE 'Sim' END As 'Inativo',

										CASE WHEN a.Id is null or c.Id is null THEN ' - '
		                                        ELSE CASE WHEN a.RequerDocumento = 0 OR ra.ValidacaoGarnezo = 1 THEN 'Sem Pendecias' ELSE 'Com Pendencias' END END AS Status,

                                        (SELECT Top 1 TelefoneDDD from Telefone where Usuario_Id = u.Id and Tipo = 1) AS 'DDD Celular',
                                        (SELECT Top 1 Numero from Telefone where Usuario_Id = u.Id and Tipo = 1) AS 'Número Celular'
 
										FROM Usuario u 

										LEFT JOIN Endereco ec on ec.Usuario_Id = u.Id and ec.DeCobranca = 1
										LEFT JOIN Endereco er on er.Usuario_Id = u.Id and er.Tipo = 'Residencial'
                                        JOIN UsuarioAno ua on ua.UsuarioId = u.Id and ua.Ano = @anuidadeAno
										LEFT JOIN CidadeRegional cr on cr.Cidade = er.Cidade
										LEFT JOIN Regional r on r.Id = cr.RegionalId

										LEFT JOIN
										  (SELECT UsuarioCobranca.LoginUsuario, Cobranca.Id
											FROM UsuarioCobranca INNER JOIN Cobranca ON UsuarioCobranca.Id = Cobranca.UsuarioCobrancaId 
											where Cobranca.IsDeleted = 'False' and Cobranca.OrigemCobranca = N'Anuidade' and Cobranca.StatusCobranca = 3 {dataPagamento}) AS c
                                        on c.LoginUsuario = u.Login
	
										LEFT JOIN Pagamento p on p.CobrancaId = c.Id and p.Ativo = 1
										LEFT JOIN (select Recebivel.PagamentoId from {tableRecebivel} as Recebivel group by Recebivel.PagamentoId) rec on rec.PagamentoId = p.Id

										LEFT JOIN RelUsuarioAssociado ra on ra.UsuarioId = u.Id and ra.DataFim is null
										LEFT JOIN RelUsuarioNaoAssociado rn on rn.UsuarioId = u.Id and rn.DataFim is null
										LEFT JOIN Associado a on a.Id = ra.AssociadoId
										LEFT JOIN NaoAssociado n on n.Id = rn.NaoAssociadoId

										WHERE (u.IsDeleted = 'False' AND (u.IsInativo = 'False' OR u.IsInativo = '{(inativa ? 1 : 0)}')) and ec.DeCobranca = 1 and er.Tipo = 'Residencial' {dataPagamentoNotNull} AND ua.Ano = @anuidadeAno ) as result {where}{order}", cn);
                            // AddWithValue turns null arguments into DBNull. Regional and the two
                            // category texts are never null at this point, since the lookups above
                            // produce string.Empty.
                            consulta.Parameters.AddWithValue("@anuidadeAno", (object)anuidadeAno ?? DBNull.Value);
                            consulta.Parameters.AddWithValue("@dataInicial", (object)dataInicial ?? DBNull.Value);
                            consulta.Parameters.AddWithValue("@dataFinal", (object)dataFinal ?? DBNull.Value);
                            consulta.Parameters.AddWithValue("@regional", (object)regional ?? DBNull.Value);
                            consulta.Parameters.AddWithValue("@status", (object)status ?? DBNull.Value);
                            consulta.Parameters.AddWithValue("@categoriaAssociado", (object)categoriaAssociado ?? DBNull.Value);
                            consulta.Parameters.AddWithValue("@categoriaNaoAssociado", (object)categoriaNaoAssociado ?? DBNull.Value);
                            // CommandTimeout is in seconds, so the label query may run for up to
                            // six minutes before SqlCommand throws.
                            consulta.CommandTimeout = 360;
                        }
                        else
                        {
                            // Spreadsheet branch. The procedure receives the resolved texts, the
                            // ISO dates and the year as an int; int.Parse throws on an empty or
                            // non-numeric anuidadeAno, and the catch reports it. ToList runs the
                            // procedure fully before any workbook is written.
                            var malaDireta = context.Database.SqlQuery<SgunModels.Reports.Procedures.GetMalaDireta>("EXEC [dbo].[relatorio_mala_direta] @regional = {0}, @associacao = {1}, @categoriaAssociado = {2}, @categoriaNaoAssociado = {3}, @dataInicial = {4}, @dataFinal = {5}, @enderecoInvalido = {6}, @inativa = {7}, @status = {8}, @ano = {9}", regional, associacao, categoriaAssociado, categoriaNaoAssociado, dataIni, dataFim, enderecoInvalido, inativa, status, int.Parse(anuidadeAno)).ToList();

                            // An empty instance is passed next to the rows. GenerateExcel gets it
                            // together with the list, the target folder, the file name and the
                            // number 26.
                            var prop = new SgunModels.Reports.Procedures.GetMalaDireta();

                            new GenerateExcel<SgunModels.Reports.Procedures.GetMalaDireta>().Create(malaDireta, prop, path, nomeArquivoExp, 26);
                        }

                        // For the label branch, this is where the inline query actually runs, on
                        // the connection opened above.
                        if (pdf == "S")
                        {
                            // Pages are added only inside the read loop. A result with no rows
                            // reaches the Save below with a document that has no pages.
                            using (SqlDataReader dr = consulta.ExecuteReader())
                            {
                                //CRIA UM PDF EM BRANCO NA MEMORIA
                                PdfDocument pdfObj = new PdfDocument();
                                //DEFINE A FONTE
                                XFont font = new XFont("Arial", 10, XFontStyleEx.Regular);

                                //SE TIVER DADOS DENTRO DO PELO MENOS 1 REGISTRO, EXECUTA AS FUNÇOES DENTRO DO IF
                                if (dr.HasRows)
                                {
                                    //ENQUANTO HOUVER DADOS DENTRO DA SELECT
                                    while (dr.Read())
                                    {
                                        //ADICIONA PAGINA EM PDF
                                        PdfPage pdfPage = pdfObj.AddPage();
                                        //ADICIONA GRAFICOS PARA IMPRIMIR O QUE VAI SER ADICIONADO NO PDF
                                        XGraphics xGraphics = XGraphics.FromPdfPage(pdfPage);
                                        //xGraphics.MUH = PdfFontEncoding.Unicode;
                                        //xGraphics.MFEH = PdfFontEmbedding.Always;

                                        //DEFINE TAMANHO DA ETIQUETA 85MM X 35MM
                                        pdfPage.Width = XUnit.FromMillimeter(85);
                                        // The page size is set after XGraphics.FromPdfPage.
                                        // Drawing uses absolute millimetre positions: the five
                                        // blocks sit 1, 8, 12, 20 and 24 mm from the top, each 81
                                        // mm wide from a 2 mm left offset, inside the 85 x 35 mm
                                        // label.
                                        pdfPage.Height = XUnit.FromMillimeter(35);

                                        //CRIA UM DOCUMENTO DO TIPO WORD
                                        Document document = new Document();
                                        //ADICIONA SECAO DENTRO DO WORD
                                        Section section = document.AddSection();

                                        //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                        Paragraph paragraph = section.AddParagraph();
                                        //JOGA VALOR DT DENTRO DO PARAGRAFO
                                        paragraph.AddText(dr["Nome"].ToString());
                                        //DEFINI JUSTIFICAR O PARAGRAFO
                                        paragraph.Format.Alignment = ParagraphAlignment.Justify;
                                        //DEFINI A FONTE DO TEXTO
                                        paragraph.Format.Font.Name = "Arial";
                                        //DEFINI O TAMANHO DO TEXTO
                                        paragraph.Format.Font.Size = 10;

                                        // The name column goes through ToString, so a DBNull name
                                        // prints as an empty first line instead of failing.
                                        paragraph.Format.Font.Color = MigraDoc.DocumentObjectModel.Colors.Black;
                                        //DEFINI A COR DO TEXTO
                                        paragraph.Format.Font.Color = Colors.Black;

                                        //CRIA NOVO PARAGRAFO PARA INSERIR NO WORD
                                        Paragraph paragraph2 = section.AddParagraph();
                                        //JOGA O CONTEUDO DENTRO DO NOVO PARAGRAFO
                                        paragraph2.AddText(dr["Endereco"] + ", " + dr["Numero"]);
                                        //JUSTIFICA O CONTEUDO
                                        paragraph2.Format.Alignment = ParagraphAlignment.Justify;
                                        //DEFINI A FONTE DO CONTEUDO
                                        paragraph2.Format.Font.Name = "Arial";
                                        //DEFINI O TAMANHO DO TEXTO
                                        paragraph2.Format.Font.Size = 10;
                                        // Street and number are joined with ', '. A null column
                                        // concatenates as empty text, so a row without a number
                                        // prints its street followed by ', '.
                                        paragraph2.Format.Font.Color = MigraDoc.DocumentObjectModel.Colors.Black;
                                        //DEFINI A COR DA FONTE DO TEXTO
                                        paragraph2.Format.Font.Color = Colors.Black;

                                        //CRIA UM NOVO PARAGRAFO
                                        Paragraph paragraph3 = section.AddParagraph();
                                        //INSERE O CONTEUDO NO PARAGRAFO
                                        paragraph3.AddText(dr["Bairro"] + ", " + dr["Cidade"] + " - " + dr["Estado"]);
                                        //JUSTIFICA O TEXTO
                                        paragraph3.Format.Alignment = ParagraphAlignment.Justify;
                                        //DEFINI A FONTE DO TEXTO
                                        paragraph3.Format.Font.Name = "Arial";
                                        //DEFINI O TAMANHO DO TETXO
                                        paragraph3.Format.Font.Size = 10;
                                        // Neighbourhood, city and state are printed on one line in
                                        // the shape 'Bairro, Cidade - Estado'.
                                        paragraph3.Format.Font.Color = Colors.Black;
                                        //DEFINI A COR DO TEXTO
                                        paragraph3.Format.Font.Color = Colors.Black;

                                        //CRIA UM NOVO PARAGRAFO
                                        Paragraph paragraph4 = section.AddParagraph();
                                        //ADICIONA O CONTEUDO DENTRO DO PARAGRAFO
                                        paragraph4.AddText(dr["Complemento"].ToString());
                                        //JUSTIFICA O CONTEUDO
                                        paragraph4.Format.Alignment = ParagraphAlignment.Justify;
                                        //DEFINI A FONTE DO CONTEUDO DO TEXTO
                                        paragraph4.Format.Font.Name = "Arial";
                                        //DEFINI O TAMANHO DO TEXTO
                                        paragraph4.Format.Font.Size = 10;
                                        // The complement sits at 20 mm, below the city line, and
                                        // prints as an empty line when the column is null.
                                        paragraph4.Format.Font.Color = Colors.Black;
                                        //DEFINI A COR DA FONTE DO TEXTO
                                        paragraph4.Format.Font.Color = Colors.Black;

                                        //CRIA UM NOVO PARAGRAFO
                                        Paragraph paragraph5 = section.AddParagraph();
                                        //INSERE O CONTEUDO DENTRO DO PARAGRAFO
                                        paragraph5.AddText($@"CEP: {dr["CEP"]}");
                                        //JUSTIFICA O CONTEUDO DO PARAGRAFO
                                        paragraph5.Format.Alignment = ParagraphAlignment.Justify;
                                        //DEFINI A FONTE DO TEXTO
                                        paragraph5.Format.Font.Name = "Arial";
                                        //DEFINI O TAMANHO DO TEXTO
                                        paragraph5.Format.Font.Size = 10;
                                        // The postal code line carries the 'CEP: ' prefix and is
                                        // the lowest block, at 24 mm.
                                        paragraph5.Format.Font.Color = Colors.Black;
                                        //DEFINI A COR DO TEXTO
                                        paragraph5.Format.Font.Color = Colors.Black;

                                        //CRIAR NOVA VARIAVEL DO TIPO WELCOME PARA RENDERIZAR OBJETO DO WORD
                                        DocumentRenderer docRenderer = new DocumentRenderer(document);
                                        //MARCA PARA PREPARAR O DOCUMENTO
                                        docRenderer.PrepareDocument();

                                        //RENDERIZA OBJETOS DO WORD CONTEUDO TEXTO NO QUE VAI SER INSERIDO NO PDF
                                        docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(1), XUnit.FromMillimeter(81), paragraph);
                                        // PrepareDocument has to run before these RenderObject
                                        // calls. Each paragraph is then placed on its own at an
                                        // explicit position, so the section's normal flow plays no
                                        // part. The 4 mm gaps after the name block leave roughly
                                        // one 10 pt line per block.
                                        docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(8), XUnit.FromMillimeter(81), paragraph2);
                                        docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(12), XUnit.FromMillimeter(81), paragraph3);
                                        docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(20), XUnit.FromMillimeter(81), paragraph4);
                                        // The postal code at 24 mm is the last drawing for this
                                        // row; the loop then reads the next row onto a new page.
                                        docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(24), XUnit.FromMillimeter(81), paragraph5);
                                    }
                                }
                                // The PDF is saved in the PathPdf folder as 'PDF', then the year,
                                // then the random number, then '.pdf'. The setting is concatenated
                                // directly, so it must end with a path separator.
                                pdfObj.Save(UAppSettings.GetSetting("PathPdf") + "PDF" + anuidadeAno + randommic + ".pdf");
                            }
                        }

                        // The connection is closed explicitly before the result is built. The
                        // surrounding using block would also close it.
                        cn.Close();

                        // The label link points to UrlPath plus /Arquivos/PDF/, so that web folder
                        // must serve the same directory that PathPdf writes to.
                        if (pdf == "S")
                        {
                            List<string> listaObjetos = new List<string>();
                            listaObjetos.Add("Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.");
                            listaObjetos.Add(UAppSettings.GetSetting("UrlPath") + $"/Arquivos/PDF/PDF{anuidadeAno}" + randommic + ".pdf");
                            listaObjetos.Add("PDF" + anuidadeAno + randommic + ".pdf");
                            // The payload lists the message, the URL and the bare file name in
                            // that order, the same shape as the spreadsheet result below.
                            return UMessage.SendSuccess(listaObjetos);
                        }

                        return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", $"http://{link}/files/{nomeArquivoExp}", nomeArquivoExp });
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text is appended straight after 'Falha na exportação.' with no
                // separator.
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }

        public string GetAdressTickets(int userId)
        {
            // Prints one 85 x 35 mm label for each billing address of a single user, using the
            // same five-block layout as the mailing labels, and returns the PDF link. A user
            // without billing addresses gives a document with no pages.
            try
            {
                var rd = new Random();
                // The random value, from 0 to 99999, combines with the date below to name the
                // file.
                var randommic = rd.Next(100000);

                using (var uow = new UnitOfWork())
                {
                    // The user is loaded inside this unit of work, so reading its Enderecos below
                    // also happens before the unit of work is disposed.
                    var user = uow.GetRepUsuario().GetUsuarioById(userId);

                    // Only addresses flagged DeCobranca are printed, one page each; for example,
                    // two billing addresses give a two-page PDF.
                    var userAdresses = user.Enderecos.Where(x => x.DeCobranca).ToList();

                    //CRIA UM PDF EM BRANCO NA MEMORIA
                    PdfDocument pdfObj = new PdfDocument();
                    //DEFINE A FONTE
                    XFont font = new XFont("Arial", 10, XFontStyleEx.Regular);

                    // Each address gets its own page, document, section and renderer. The name
                    // comes from the user, and the other lines come from the address.
                    userAdresses.ForEach((Endereco element) =>
                    {
                        //ADICIONA PAGINA EM PDF
                        PdfPage pdfPage = pdfObj.AddPage();
                        //ADICIONA GRAFICOS PARA IMPRIMIR O QUE VAI SER ADICIONADO NO PDF
                        XGraphics xGraphics = XGraphics.FromPdfPage(pdfPage);
                        //xGraphics.MUH = PdfFontEncoding.Unicode;
                        //xGraphics.MFEH = PdfFontEmbedding.Always;

                        //DEFINE TAMANHO DA ETIQUETA 85MM X 35MM
                        pdfPage.Width = XUnit.FromMillimeter(85);
                        // The page is 85 x 35 mm, set after XGraphics is created, exactly as for
                        // the mailing labels.
                        pdfPage.Height = XUnit.FromMillimeter(35);

                        //CRIA UM DOCUMENTO DO TIPO WORD
                        Document document = new Document();
                        //ADICIONA SECAO DENTRO DO WORD
                        Section section = document.AddSection();

                        //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                        Paragraph paragraph = section.AddParagraph();
                        //JOGA VALOR DT DENTRO DO PARAGRAFO
                        paragraph.AddText(user.Nome);
                        //DEFINI JUSTIFICAR O PARAGRAFO
                        paragraph.Format.Alignment = ParagraphAlignment.Justify;
                        //DEFINI A FONTE DO TEXTO
                        paragraph.Format.Font.Name = "Arial";
                        //DEFINI O TAMANHO DO TEXTO
                        paragraph.Format.Font.Size = 10;

                        // The user's name tops every page, so someone with several billing
                        // addresses gets the same name on each label.
                        paragraph.Format.Font.Color = MigraDoc.DocumentObjectModel.Colors.Black;
                        //DEFINI A COR DO TEXTO
                        paragraph.Format.Font.Color = Colors.Black;

                        //CRIA NOVO PARAGRAFO PARA INSERIR NO WORD
                        Paragraph paragraph2 = section.AddParagraph();
                        //JOGA O CONTEUDO DENTRO DO NOVO PARAGRAFO
                        paragraph2.AddText(element.Logradouro + ", " + element.Numero);
                        //JUSTIFICA O CONTEUDO
                        paragraph2.Format.Alignment = ParagraphAlignment.Justify;
                        //DEFINI A FONTE DO CONTEUDO
                        paragraph2.Format.Font.Name = "Arial";
                        //DEFINI O TAMANHO DO TEXTO
                        paragraph2.Format.Font.Size = 10;
                        // Logradouro and Numero are joined with ', '.
                        paragraph2.Format.Font.Color = MigraDoc.DocumentObjectModel.Colors.Black;
                        //DEFINI A COR DA FONTE DO TEXTO
                        paragraph2.Format.Font.Color = Colors.Black;

                        //CRIA UM NOVO PARAGRAFO
                        Paragraph paragraph3 = section.AddParagraph();
                        //INSERE O CONTEUDO NO PARAGRAFO
                        paragraph3.AddText(element.Bairro + ", " + element.Cidade + " - " + element.Estado);
                        //JUSTIFICA O TEXTO
                        paragraph3.Format.Alignment = ParagraphAlignment.Justify;
                        //DEFINI A FONTE DO TEXTO
                        paragraph3.Format.Font.Name = "Arial";
                        //DEFINI O TAMANHO DO TETXO
                        paragraph3.Format.Font.Size = 10;
                        // City and state follow the neighbourhood as 'Bairro, Cidade - Estado'.
                        paragraph3.Format.Font.Color = Colors.Black;
                        //DEFINI A COR DO TEXTO
                        paragraph3.Format.Font.Color = Colors.Black;

                        //CRIA UM NOVO PARAGRAFO
                        Paragraph paragraph4 = section.AddParagraph();
                        //ADICIONA O CONTEUDO DENTRO DO PARAGRAFO
                        paragraph4.AddText(!String.IsNullOrEmpty(element.Complemento) ? (element.Complemento) : "");
                        //JUSTIFICA O CONTEUDO
                        paragraph4.Format.Alignment = ParagraphAlignment.Justify;
                        //DEFINI A FONTE DO CONTEUDO DO TEXTO
                        paragraph4.Format.Font.Name = "Arial";
                        //DEFINI O TAMANHO DO TEXTO
                        paragraph4.Format.Font.Size = 10;
                        // A null or empty complement is swapped for an empty string before
                        // AddText, leaving a blank line at 20 mm.
                        paragraph4.Format.Font.Color = Colors.Black;
                        //DEFINI A COR DA FONTE DO TEXTO
                        paragraph4.Format.Font.Color = Colors.Black;

                        //CRIA UM NOVO PARAGRAFO
                        Paragraph paragraph5 = section.AddParagraph();
                        //INSERE O CONTEUDO DENTRO DO PARAGRAFO
                        paragraph5.AddText(@"CEP: " + element.Cep);
                        //JUSTIFICA O CONTEUDO DO PARAGRAFO
                        paragraph5.Format.Alignment = ParagraphAlignment.Justify;
                        //DEFINI A FONTE DO TEXTO
                        paragraph5.Format.Font.Name = "Arial";
                        //DEFINI O TAMANHO DO TEXTO
                        paragraph5.Format.Font.Size = 10;
                        // The postal code line uses the address's Cep with the 'CEP: ' prefix.
                        paragraph5.Format.Font.Color = Colors.Black;
                        //DEFINI A COR DO TEXTO
                        paragraph5.Format.Font.Color = Colors.Black;

                        //CRIAR NOVA VARIAVEL DO TIPO WELCOME PARA RENDERIZAR OBJETO DO WORD
                        DocumentRenderer docRenderer = new DocumentRenderer(document);
                        //MARCA PARA PREPARAR O DOCUMENTO
                        docRenderer.PrepareDocument();

                        //RENDERIZA OBJETOS DO WORD CONTEUDO TEXTO NO QUE VAI SER INSERIDO NO PDF
                        docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(1), XUnit.FromMillimeter(81), paragraph);
                        // Positions match the mailing labels: 1, 8, 12, 20 and 24 mm from the top,
                        // 2 mm from the left and 81 mm wide, drawn after PrepareDocument.
                        docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(8), XUnit.FromMillimeter(81), paragraph2);
                        docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(12), XUnit.FromMillimeter(81), paragraph3);
                        docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(20), XUnit.FromMillimeter(81), paragraph4);
                        docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(24), XUnit.FromMillimeter(81), paragraph5);
                    });
                    // The date part joins day, month and year with no padding; for example, day 5
                    // and month 3 give '53' followed by the four-digit year. The random number is
                    // appended to form the file name.
                    var date = DateTime.Today.Day.ToString() + DateTime.Today.Month + DateTime.Today.Year;

                    //GRAVA O ARQUIVO PDF
                    pdfObj.Save(UAppSettings.GetSetting("PathPdf") + "PDF" + date + randommic + ".pdf");


                    List<string> listaObjetosPDF = new List<string>();
                    listaObjetosPDF.Add("Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.");
                    // The link is built from UrlPath and /Arquivos/PDF/, which must map to the
                    // PathPdf folder where the file was just saved.
                    listaObjetosPDF.Add(UAppSettings.GetSetting("UrlPath") + $"/Arquivos/PDF/PDF{date}" + randommic + ".pdf");
                    listaObjetosPDF.Add("PDF" + date + randommic + ".pdf");
                    return UMessage.SendSuccess(listaObjetosPDF);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a user without a name or addresses, is returned as an
                // error message with the exception text.
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }
        ///<summary>
        /// Função para enviar a consulta de relatorio de adimplentes para ser exportada
        ///</summary>
        public string GetRelAdimplentes(string status, string regional, string associacao, string categoriaAssociado, string categoriaNaoAssociado, string enderecoInvalido, string path, bool inativa, string link, string anuidadeAno)
        {
            // Exports the adimplentes spreadsheet. Filters are resolved to text as in the mailing
            // export, then the procedure runs with the year as an int, and GenerateExcel writes
            // the rows. This export takes no date range.
            try
            {
                // The timestamped name uses the 12-hour hh field and is both the written file and
                // the tail of the returned URL.
                var nomeArquivoExp = "Relatorio_Adimplentes_" + anuidadeAno + "_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".xlsm";

                using (var uow = new UnitOfWork())
                {
                    // The context is used only for the raw procedure call below.
                    SgunEntities context = uow.GetContext();

                    // The regional id becomes its Descricao. A non-numeric id throws, and the
                    // catch reports it.
                    regional = !string.IsNullOrEmpty(regional) ? uow.GetRepRegional().GetRegional(Convert.ToInt32(regional)).Descricao : string.Empty;

                    var categoriaId = 0;

                    // An empty or non-integer category id becomes string.Empty, so no category
                    // text is sent.
                    categoriaAssociado = !string.IsNullOrEmpty(categoriaAssociado) && int.TryParse(categoriaAssociado, out categoriaId) ? uow.GetAssociados().First(x => x.Id == categoriaId).Tipo : string.Empty;

                    categoriaId = 0;
                    // The non-associate category is resolved the same way, after categoriaId is
                    // reset.
                    categoriaNaoAssociado = !string.IsNullOrEmpty(categoriaNaoAssociado) && int.TryParse(categoriaNaoAssociado, out categoriaId) ? uow.GetNaoAssociados().First(x => x.Id == categoriaId).Tipo : string.Empty;

                    // The {0} to {7} placeholders become parameters by position, so the argument
                    // order must match the names in the text. int.Parse fails on an empty year
                    // before the procedure is called.
                    var adimplents = context.Database.SqlQuery<SgunModels.Reports.Procedures.GetAdimplentes>("EXEC [dbo].[relatorio_adimplentes] @regional = {0}, @associacao = {1}, @categoriaAssociado = {2}, @categoriaNaoAssociado = {3}, @enderecoInvalido = {4},  @inativa = {5}, @status = {6}, @ano = {7}", regional, associacao, categoriaAssociado, categoriaNaoAssociado, enderecoInvalido, inativa, status, int.Parse(anuidadeAno)).ToList();

                    var prop = new SgunModels.Reports.Procedures.GetAdimplentes();

                    // ToList has already run the procedure, so even an empty result is handed to
                    // GenerateExcel.
                    new GenerateExcel<SgunModels.Reports.Procedures.GetAdimplentes>().Create(adimplents, prop, path, nomeArquivoExp, 26);

                    return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", $"http://{link}/files/{nomeArquivoExp}", nomeArquivoExp });
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported as an error message built from the exception text.
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }
        ///<summary>
        /// Função para enviar a consulta de relatorio de palestrantes para ser exportada
        ///</summary>
        public string GetRelPalestrantes(string path, string link, string participantesSgunIds)
        {
            // Exports speakers for the most recent congress event. The candidate event ids come
            // from the EventosCongressos setting, the one with the latest DataInicial is chosen,
            // and the procedure receives it along with the participant id list.
            try
            {
                var nomeArquivoExp = "Relatorio_Palestrantes_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".xlsm";

                using (var uow = new UnitOfWork())
                {
                    // An empty participant list is replaced with "0", so the procedure always
                    // receives a non-empty value.
                    if (String.IsNullOrEmpty(participantesSgunIds))
                    {
                        participantesSgunIds = "0";
                    }

                    // The setting is a comma-separated list of integers; for example, '10,12'
                    // gives [10, 12]. An empty entry, as in '10,,12', makes int.Parse throw into
                    // the catch.
                    var SgunIds = UAppSettings.GetSetting("EventosCongressos").Split(',').Select(int.Parse).ToList();

                    // Contains on the list filters events by those ids. First then takes the one
                    // with the latest start date, and it throws when none of the configured ids
                    // exists.
                    Evento evento = uow.GetRepEvento().Where(x => SgunIds.Contains(x.Id)).OrderByDescending(x => x.DataInicial).First();
                    // participantesSgunIds is passed as a single text value, not split, so the
                    // procedure receives the list exactly as given.
                    var palestrantes = uow.GetContext().Database.SqlQuery<SgunModels.Reports.Procedures.GetPalestrantes>("EXEC [dbo].[relatorio_palestrantes] @eventoId = {0}, @participantesSgunIds = {1}", evento.Id, participantesSgunIds).ToList();
                    new GenerateExcel<SgunModels.Reports.Procedures.GetPalestrantes>().Create(palestrantes, new SgunModels.Reports.Procedures.GetPalestrantes(), path, nomeArquivoExp, 26);

                    return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", $"http://{link}/files/{nomeArquivoExp}", nomeArquivoExp });
                }
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }

        ///<summary>
        /// Função para enviar a consulta de relatorio de cupons para ser exportada
        ///</summary>
        public string GetRelCupons(int eventoId, int categoriaId, int responsavelId, string sigla, string path, string link)
        {
            try
            {
                // The event id is part of the file name, and the timestamp keeps repeated exports
                // apart.
                var nomeArquivoExp = "Cupom_Exportacao_" + eventoId + "_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".xlsm";

                using (var uow = new UnitOfWork())
                {
                    SgunEntities context = uow.GetContext();

                    // The numeric filters are sent as text through ToString, so 0 arrives as '0'
                    // rather than as an empty value, and a null sigla is sent as an empty string.
                    var cupons = context.Database.SqlQuery<SgunModels.Reports.Procedures.GetCupom>("EXEC [dbo].[relatorio_cupom] @eventoId = {0}, @categoriaAssociado = {1}, @responsavel = {2}, @sigla = {3}", eventoId.ToString(), categoriaId.ToString(), responsavelId.ToString(), sigla ?? "").ToList();

                    var prop = new SgunModels.Reports.Procedures.GetCupom();

                    new GenerateExcel<SgunModels.Reports.Procedures.GetCupom>().Create(cupons, prop, path, nomeArquivoExp, 26);

                    return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", $"http://{link}/files/{nomeArquivoExp}", nomeArquivoExp });
                }
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }

        ///<summary>
        /// Função para enviar a consulta de relatorio de inscritos para ser exportada
        ///</summary>
        public string GetRelInscritos(string eventoId, string associacao, string categoriaAssociado, string categoriaNaoAssociado, string status, bool inativa, string path, string link)
        {
            // Exports the registrations of an event for the current calendar year, filtered by
            // membership, category, status and the inactive flag.
            try
            {
                var nomeArquivoExp = "Relatorio_Inscritos_" + eventoId + "_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".xlsm";

                using (var uow = new UnitOfWork())
                {
                    SgunEntities context = uow.GetContext();

                    // The year comes from the server clock at run time, not from the event's own
                    // date.
                    var year = DateTime.Now.Year;

                    var categoriaId = 0;
                    // Non-integer or empty category ids become string.Empty, the same rule as in
                    // the other exports.
                    categoriaAssociado = !string.IsNullOrEmpty(categoriaAssociado) && int.TryParse(categoriaAssociado, out categoriaId) ? uow.GetAssociados().First(x => x.Id == categoriaId).Tipo : string.Empty;

                    categoriaId = 0;
                    categoriaNaoAssociado = !string.IsNullOrEmpty(categoriaNaoAssociado) && int.TryParse(categoriaNaoAssociado, out categoriaId) ? uow.GetNaoAssociados().First(x => x.Id == categoriaId).Tipo : string.Empty;

                    // The seven positional placeholders map in order to year, event, membership,
                    // the two category texts, status and inativa.
                    var inscritos = context.Database.SqlQuery<SgunModels.Reports.Procedures.GetInscritos>("EXEC [dbo].[relatorio_inscritos] @ano = {0}, @eventoId = {1}, @associacao = {2}, @categoriaAssociado = {3}, @categoriaNaoAssociado = {4}, @status = {5}, @inativa = {6}", year, eventoId, associacao, categoriaAssociado, categoriaNaoAssociado, status, inativa).ToList();

                    var prop = new SgunModels.Reports.Procedures.GetInscritos();

                    new GenerateExcel<SgunModels.Reports.Procedures.GetInscritos>().Create(inscritos, prop, path, nomeArquivoExp, 26);

                    return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", $"http://{link}/files/{nomeArquivoExp}", nomeArquivoExp });
                }
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }

        ///<summary>
        /// Função para enviar a consulta de relatorio de não inscritos para ser exportada
        ///</summary>
        public string GetRelNaoInscritos(string eventoId, string associacao, string categoriaAssociado, string categoriaNaoAssociado, bool inativa, string path, string link)
        {
            // Same shape as the registrations export, but it calls the non-registered procedure
            // and has no status filter.
            try
            {
                var nomeArquivoExp = "Relatorio_NaoInscritos_" + eventoId + "_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".xlsm";

                using (var uow = new UnitOfWork())
                {
                    SgunEntities context = uow.GetContext();

                    // The year again comes from the clock at run time.
                    var year = DateTime.Now.Year;

                    var categoriaId = 0;
                    categoriaAssociado = !string.IsNullOrEmpty(categoriaAssociado) && int.TryParse(categoriaAssociado, out categoriaId) ? uow.GetAssociados().First(x => x.Id == categoriaId).Tipo : string.Empty;

                    categoriaId = 0;
                    categoriaNaoAssociado = !string.IsNullOrEmpty(categoriaNaoAssociado) && int.TryParse(categoriaNaoAssociado, out categoriaId) ? uow.GetNaoAssociados().First(x => x.Id == categoriaId).Tipo : string.Empty;

                    // The six positional parameters are year, event, membership, both category
                    // texts and inativa.
                    var inscritos = context.Database.SqlQuery<SgunModels.Reports.Procedures.GetNaoInscritos>("EXEC [dbo].[relatorio_nao_inscritos] @ano = {0}, @eventoId = {1}, @associacao = {2}, @categoriaAssociado = {3}, @categoriaNaoAssociado = {4}, @inativa = {5}", year, eventoId, associacao, categoriaAssociado, categoriaNaoAssociado, inativa).ToList();

                    var prop = new SgunModels.Reports.Procedures.GetNaoInscritos();

                    new GenerateExcel<SgunModels.Reports.Procedures.GetNaoInscritos>().Create(inscritos, prop, path, nomeArquivoExp, 26);

                    return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", $"http://{link}/files/{nomeArquivoExp}", nomeArquivoExp });
                }
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }

        /// <summary>
        /// Area de credenciamento, para gerar o pdf e envio para a impressora

        /// </summary>

        public String GetCredencialPreInscrito(EventoCredencialModel model)
        {
            // Produces a badge for one registration. It updates the registration and user from the
            // model and collects errors in UError when the registration is missing, belongs to no
            // configured congress, or has an unpaid or absent charge. Only with no errors does it
            // record badge delivery, optionally book a paid second-copy charge, and then print a
            // template label or save a two-page PDF.
            var rnd = new Random();
            var randomic = rnd.Next(100000);
            // fileName is declared before the try so the catch can include it in the error text.
            // It stays empty until the PDF name is built.
            var fileName = "";

            try
            {
                using (var uow = new UnitOfWork())
                {
                    var repUsuario = uow.GetRepUsuario();
                    var repInscricao = uow.GetRepInscricao();
                    var repEvento = uow.GetRepEvento();
                    var repCobranca = uow.GetRepCobranca();

                    // These non-associate type ids count as prescriber when the user has an open
                    // link to one of them. The batch badge method uses the same list without 19.
                    var tipoNaoAssociaoBloqueiam = new[] { 2, 3, 4, 7, 13, 18, 19 };

                    Inscricao inscricao = null;
                    Usuario user = null;

                    // The congress ids are parsed from the comma-separated setting. The Select is
                    // lazy, so parsing actually happens at the Contains check below.
                    var eventosCongresso = UAppSettings.GetSetting("EventosCongressos").Split(',').Select(x => Convert.ToInt32(x));

                    // Without a positive InscricaoId nothing is updated and only an error is
                    // recorded. inscricao then stays null, and the charge lookup below is skipped.
                    if (model.InscricaoId > 0)
                    {
                        // The repository updates the registration from the model and returns it.
                        // The user update that follows is keyed by that registration's login.
                        inscricao = repInscricao.UpdateInscricaoParaCredencial(model);

                        // User data is updated from the same model within the same unit of work.
                        user = repUsuario.UpdateUsuarioParaCredencial(uow, inscricao.UsuarioEvento.LoginUsuario, model);

                        // A registration for an event outside the configured congresses adds an
                        // error, but processing continues so that every problem is collected.
                        if (inscricao == null || !eventosCongresso.Contains(inscricao.EventoId))
                        {
                            UError.AddMessage("Usuário não inscrito no evento.");
                        }
                    }
                    else
                    {
                        UError.AddMessage("Congressista ou Inscrição Não Localizados.");
                    }


                    // The charge is matched on TokenCobranca ignoring case. A null token on the
                    // registration is compared as an empty string.
                    var cobranca = (inscricao != null) ? repCobranca.First(y => y.TokenCobranca.ToLower() == (inscricao.TokenCobranca ?? "").ToLower()) : null;

                    // A missing charge adds an error. For an existing charge that is not Pago, the
                    // switch adds a message for the canceled, open and processing statuses.
                    if (cobranca == null)
                    {
                        UError.AddMessage("Pagamento não efetuado a cobrança não foi gerada.");
                    }
                    else if (cobranca.StatusCobranca != StatusCobranca.Pago)
                    {
                        switch (cobranca.StatusCobranca)
                        {
                            case StatusCobranca.CanceladoManual:
                                UError.AddMessage("Pagamento não efetuado a cobrança foi cancelada.");
                                break;
                            case StatusCobranca.Aberto:
                                UError.AddMessage("Pagamento não efetuado a cobrança está em aberto.");
                                break;
                            case StatusCobranca.Processamento:
                                UError.AddMessage("Pagamento não efetuado a cobrança está em processo.");
                                break;
                        }
                    }

                    // Everything below runs only when validation recorded no error.
                    if (!UError.HasErrors())
                    {
                        // Badge delivery is recorded first, before the optional charge and the
                        // printing.
                        repInscricao.SalvaEntregaCrachaSge(inscricao);

                        // When CobrarCredencial is 1, a second-copy badge charge of 150 is booked,
                        // already marked Pago, with a settled receipt of the same value.
                        if (model.CobrarCredencial == 1)
                        {
                            // The operator is loaded so their login can be stored as the charge's
                            // attendant.
                            var op = uow.GetRepUsuario().GetUsuarioById(model.Operador.IdUsuario);

                            var repBoleto = uow.GetRepBeneficiarioBoleto();
                            var repCartao = uow.GetRepBeneficiarioCartao();

                            // AplicacaoId 5 is one of the two application ids that the
                            // registration control report counts among paid charges. The
                            // description appends the second-copy text to the original charge's
                            // description.
                            var cobr = new Cobranca()
                            {
                                AplicacaoId = 5,
                                Atendente = op.Login,
                                DataCadastro = DateTime.Now,
                                DataAtualizacao = DateTime.Now,
                                DescricaoCobranca = $"{cobranca.DescricaoCobranca} - 2ª via crachá",
                                OrigemCobranca = "Eventos",
                                StatusCobranca = StatusCobranca.Pago,
                                ValorBruto = 150,
                                ValorLiquido = 150,
                                ValorDesconto = 0,
                                ValorCredito = 0
                            };

                            // CobrarFormaPaga 2 builds a card payment, and any other value builds
                            // a boleto. In both cases the same value is cast to OpcaoPagamento.
                            if (model.CobrarFormaPaga == 2)
                            {
                                // A card payment uses the event's first active card beneficiary.
                                // FirstOrDefault yields null when none is active, and reading its
                                // id then throws into the catch.
                                cobr.Pagamento = new Cartao(cobr)
                                {
                                    Ativo = true,
                                    DataTransacao = DateTime.Now,
                                    OpcaoPagamento = (OpcaoPagamento)model.CobrarFormaPaga,
                                    Recebivel = new Recebivel
                                    {
                                        DataPagamento = DateTime.Now,
                                        Desconto = 0,
                                        TipoBaixa = TipoBaixa.Baixa,
                                        ValorPago = 150,
                                        ValorTarifa = 0
                                    },
                                    BeneficiarioCartaoId = inscricao.Evento.BeneficiariosCartaoEvento.FirstOrDefault(x => x.StatusAtivo).BeneficiarioCartaoId,
                                    CedenteCartao = new CedenteCartao
                                    {
                                        DataVencimentoCartao = DateTime.Now,
                                        DataNascimentoPortador = DateTime.Now
                                    }
                                };
                            }
                            else
                            {
                                // A boleto payment uses the event's first active boleto
                                // beneficiary, with the due date set to the current moment.
                                cobr.Pagamento = new Data.Entities.Financeiro.Boleto(cobr)
                                {
                                    Ativo = true,
                                    DataTransacao = DateTime.Now,
                                    OpcaoPagamento = (OpcaoPagamento)model.CobrarFormaPaga,
                                    Recebivel = new Recebivel
                                    {
                                        DataPagamento = DateTime.Now,
                                        Desconto = 0,
                                        TipoBaixa = TipoBaixa.Baixa,
                                        ValorPago = 150,
                                        ValorTarifa = 0
                                    },
                                    BeneficiarioBoletoId = inscricao.Evento.BeneficiariosBoletoEvento.FirstOrDefault(x => x.StatusAtivo).BeneficiarioBoletoId,
                                    CedenteBoleto = new CedenteBoleto
                                    {
                                        DataVencimento = DateTime.Now
                                    }
                                };
                            }

                            // Payer data is copied from the registration's event user and event
                            // address, not from the user profile.
                            cobr.UsuarioCobranca = new UsuarioCobranca();
                            cobr.UsuarioCobranca.CategoriaAssociado = inscricao.UsuarioEvento.CategoriaAssociado;
                            cobr.UsuarioCobranca.TipoAssociacao = (TipoAssociacao)inscricao.UsuarioEvento.TipoAssociacao;
                            cobr.UsuarioCobranca.LoginUsuario = inscricao.UsuarioEvento.LoginUsuario;
                            cobr.UsuarioCobranca.Nome = inscricao.UsuarioEvento.Nome;
                            // DDD and DDI are converted to text for the payer record.
                            cobr.UsuarioCobranca.TelefoneDDD = inscricao.UsuarioEvento.TelefoneDDD.ToString();
                            cobr.UsuarioCobranca.TelefoneDDI = inscricao.UsuarioEvento.TelefoneDDI.ToString();
                            cobr.UsuarioCobranca.TelefoneNumero = inscricao.UsuarioEvento.TelefoneNumero;
                            cobr.UsuarioCobranca.TelefoneNumero = inscricao.UsuarioEvento.TelefoneNumero;
                            cobr.UsuarioCobranca.EnderecoCobranca = new EnderecoCobranca();
                            cobr.UsuarioCobranca.EnderecoCobranca.Logradouro = inscricao.UsuarioEvento.EnderecoEvento.Logradouro;
                            cobr.UsuarioCobranca.EnderecoCobranca.Numero = inscricao.UsuarioEvento.EnderecoEvento.Numero;
                            cobr.UsuarioCobranca.EnderecoCobranca.Bairro = inscricao.UsuarioEvento.EnderecoEvento.Bairro;
                            cobr.UsuarioCobranca.EnderecoCobranca.Complemento = inscricao.UsuarioEvento.EnderecoEvento.Complemento;
                            cobr.UsuarioCobranca.EnderecoCobranca.Cep = inscricao.UsuarioEvento.EnderecoEvento.Cep;
                            cobr.UsuarioCobranca.EnderecoCobranca.Estado = inscricao.UsuarioEvento.EnderecoEvento.Estado;
                            cobr.UsuarioCobranca.EnderecoCobranca.Cidade = inscricao.UsuarioEvento.EnderecoEvento.Cidade;

                            // The new charge is added and saved immediately, before the barcode
                            // step.
                            repCobranca.Add(cobr);
                            repCobranca.SaveChanges();
                        }

                        #region CODIGO DE BARRAS
                        // Loads the user's registrations in events whose RequerInscricaoEventoId
                        // is 53, including UsuarioEvento and Evento, and converts them to models
                        // that can carry a StatusCobranca value.
                        var inscricoes = ServiceUtils.ConvertChilds<List<SgunModels.Models.InscricaoModel>>(
                            uow.GetRepInscricao()
                            .Include(nameof(Inscricao.UsuarioEvento), nameof(Inscricao.Evento))
                            .Where(x =>
                                    x.Evento.RequerInscricaoEventoId == 53 && //curso teorico remoto
                                    x.UsuarioEvento.LoginUsuario == user.Login
                                )
                            .ToList(), uow);
                        // Each model gets a charge status: 0 when there is no token or no charge,
                        // otherwise the charge's status as an int. When a charge exists, the
                        // repository lookup runs twice.
                        inscricoes.ForEach(x =>
                        {
                            x.StatusCobranca = String.IsNullOrWhiteSpace(x.TokenCobranca)
                                ? 0
                                : repCobranca.GetCobrancaByTokenCobranca(x.TokenCobranca) == null ? 0 : (int)repCobranca.GetCobrancaByTokenCobranca(x.TokenCobranca).StatusCobranca;
                        });

                        #region Abaixo sera definido texto para impressao correta na etiqueta

                        // The badge name uses NomeCracha and falls back to Nome when it is null or
                        // empty.
                        var nomeFormatado = String.IsNullOrEmpty(user.NomeCracha) ? user.Nome : user.NomeCracha;
                        // City and state come from the registration's event address.
                        var cidadeEstado = $"{inscricao.UsuarioEvento.EnderecoEvento.Cidade} - {inscricao.UsuarioEvento.EnderecoEvento.Estado}";
                        // The code is '*9', then the registration id padded to six digits, then
                        // '*'; for example, Id 42 gives '*9000042*'. The asterisks are the Code 39
                        // start and stop characters the barcode font needs, and they are stripped
                        // wherever the number is shown as text. Ids above 999999 print with more
                        // digits.
                        var CodigoBarras = "*9" + inscricao.Id.ToString("000000") + "*";

                        // Because ?: binds more loosely than &&, any open associate link makes the
                        // user a prescriber. Otherwise the user is one only through an open
                        // non-associate link whose type id is in the list above.
                        var isPrescriber = user.RelUsuarioAssociado != null && user.RelUsuarioAssociado.Any(z => !z.DataFim.HasValue) ? true : user.RelUsuarioNaoAssociado.Any(z => !z.DataFim.HasValue && tipoNaoAssociaoBloqueiam.Contains(z.NaoAssociado.Id));

                        var ind = 0;
                        var cursos = "";
                        // Only registrations with status 3 are listed. Each adds 'Initials - dd/MM
                        // HH:mm' and a line break, so two such courses produce two lines.
                        foreach (var i in inscricoes.Where(x => x.StatusCobranca == 3))
                        {
                            ind++;
                            cursos += i.Evento.Initials + " - " + i.Evento.DataInicial.ToString("dd/MM HH:mm");
                            cursos += "\n";
                        }

                        // The PDF branch draws this many identical pages.
                        var numVias = 2;

                        // From here on, errors carry this name in the catch message.
                        fileName = $"CREDENCIAL-{DateTime.Now.Year}-{randomic}.pdf";
                        // The PDF path is the PathCredenciais setting with fileName appended
                        // directly.
                        string newFile = $"{UAppSettings.GetSetting("PathCredenciais")}{fileName}";

                        #region etiqueta zebra
                        // Operators get a printer file instead of a PDF. A template in the
                        // PathCredenciais folder is filled in and sent to the printer share named
                        // in model.PathPrint.
                        if (model.Operador.IsOperator)
                        {
                            // The filled copy gets its own name built from the year and the random
                            // number, so the template file itself is not overwritten.
                            string etiqueta = UAppSettings.GetSetting("PathCredenciais") + $"Etiqueta-{DateTime.Now.Year}-{randomic}A.prn";
                            string modelo = UAppSettings.GetSetting("PathCredenciais") + $"GARNEZO_ETIQUETA.prn";
                            // When the template file is absent nothing is printed, and the method
                            // still goes on to return success.
                            if (File.Exists(modelo))
                            {
                                string textoArquivo = File.ReadAllText(modelo);
                                // Template keywords are replaced in this order. Replace changes
                                // every occurrence, so the template should contain each keyword
                                // only where its value belongs.
                                textoArquivo = textoArquivo.Replace("NOME", nomeFormatado.ToUpperInvariant());
                                textoArquivo = textoArquivo.Replace("CIDADE", cidadeEstado.ToUpperInvariant());
                                // The 'NAO PRESCRITOR' keyword is replaced with the computed
                                // prescriber label.
                                textoArquivo = textoArquivo.Replace("NAO PRESCRITOR", isPrescriber ? "PRESCRITOR" : "NÃO PRESCRITOR");
                                // The template's '12345678' is replaced with the barcode text
                                // without asterisks; for example, '*9000042*' becomes '9000042'.
                                textoArquivo = textoArquivo.Replace("12345678", CodigoBarras.Replace("*", "").ToUpperInvariant());

                                // ind is reset because the course loop above already advanced it.
                                ind = 0;
                                // Only the first two paid courses fit on the label. The first
                                // fills 'CURSO A', the second fills 'CURSO B', and any further
                                // courses are left out.
                                foreach (var insc in inscricoes.Where(x => x.StatusCobranca == 3))
                                {
                                    ind++;
                                    if (ind == 1)
                                    {
                                        textoArquivo = textoArquivo.Replace("CURSO A", insc.Evento.Initials + " - " + insc.Evento.DataInicial.ToString("dd/MM HH:mm"));
                                    }
                                    else if (ind == 2)
                                    {
                                        textoArquivo = textoArquivo.Replace("CURSO B", insc.Evento.Initials + " - " + insc.Evento.DataInicial.ToString("dd/MM HH:mm"));
                                    }
                                }

                                // Unused course keywords are blanked, so a user with one course
                                // gets an empty second slot.
                                textoArquivo = textoArquivo.Replace("CURSO A", "");
                                textoArquivo = textoArquivo.Replace("CURSO B", "");

                                // Encoding.Default writes with the machine's ANSI code page rather
                                // than UTF-8, which determines how accented text such as 'NÃO'
                                // reaches the printer.
                                File.WriteAllText(etiqueta, textoArquivo, Encoding.Default);

                                // Two leading backslashes are added here, so PathPrint should hold
                                // the host and printer name without them.
                                UPrint.SendFileToPrinter("\\\\" + model.PathPrint, etiqueta);
                            }
                        }
                        #endregion
                        else
                        {
                            //CRIA UM PDF EM BRANCO NA MEMORIA
                            PdfDocument pdfObj = new PdfDocument();
                            //DEFINE A FONTE
                            XFont font = new XFont("Arial", 10, XFontStyleEx.Regular);

                            // numVias copies of the same badge are added as consecutive pages of
                            // one document.
                            for (int i = 0; i < numVias; i++)
                            {
                                //ADICIONA PAGINA EM PDF
                                PdfPage pdfPage = pdfObj.AddPage();
                                //ADICIONA GRAFICOS PARA IMPRIMIR O QUE VAI SER ADICIONADO NO PDF
                                XGraphics xGraphics = XGraphics.FromPdfPage(pdfPage);
                                //xGraphics.MUH = PdfFontEncoding.Unicode;
                                //xGraphics.MFEH = PdfFontEmbedding.Always;

                                //DEFINE TAMANHO DA ETIQUETA 85MM X 35MM
                                pdfPage.Width = XUnit.FromMillimeter(85);
                                // The page is 85 x 35 mm, as for the other labels, and is set
                                // after the graphics object is created.
                                pdfPage.Height = XUnit.FromMillimeter(35);

                                //CRIA UM DOCUMENTO DO TIPO WORD
                                Document document = new Document();
                                //ADICIONA SECAO DENTRO DO WORD
                                Section section = document.AddSection();

                                //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                Paragraph paragraph = section.AddParagraph();
                                //JOGA VALOR DT DENTRO DO PARAGRAFO
                                paragraph.AddText(nomeFormatado.ToUpperInvariant());
                                //DEFINI ALINHAR O PARAGRAFO A ESQUERDA
                                paragraph.Format.Alignment = ParagraphAlignment.Left;
                                //DEFINI A FONTE DO TEXTO
                                paragraph.Format.Font.Name = "Arial";
                                //DEFINI O TAMANHO DO TEXTO
                                paragraph.Format.Font.Size = 13;
                                //DEFINI NEGRITO NA FONTE
                                paragraph.Format.Font.Bold = true;
                                //DEFINI A COR DO TEXTO
                                paragraph.Format.Font.Color = Colors.Black;

                                //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                Paragraph paragraph1 = section.AddParagraph();
                                //JOGA VALOR DT DENTRO DO PARAGRAFO
                                paragraph1.AddText(cidadeEstado.ToUpperInvariant());
                                //DEFINI ALINHAR O PARAGRAFO A ESQUERDA
                                paragraph1.Format.Alignment = ParagraphAlignment.Left;
                                //DEFINI A FONTE DO TEXTO
                                paragraph1.Format.Font.Name = "Arial";
                                //DEFINI O TAMANHO DO TEXTO
                                paragraph1.Format.Font.Size = 11;
                                //DEFINI A COR DO TEXTO
                                paragraph1.Format.Font.Color = Colors.Black;

                                //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                Paragraph paragraph2 = section.AddParagraph();
                                //JOGA VALOR DT DENTRO DO PARAGRAFO
                                paragraph2.AddText(CodigoBarras);
                                //DEFINI CENTRALIZAR O PARAGRAFO
                                paragraph2.Format.Alignment = ParagraphAlignment.Center;
                                //DEFINI A FONTE DO TEXTO
                                paragraph2.Format.Font.Name = "Free 3 of 9 Extended";
                                //DEFINI O TAMANHO DO TEXTO
                                paragraph2.Format.Font.Size = 32;
                                //DEFINI A COR DO TEXTO
                                paragraph2.Format.Font.Color = Colors.Black;

                                //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                Paragraph paragraph2b = section.AddParagraph();
                                //JOGA VALOR DT DENTRO DO PARAGRAFO
                                paragraph2b.AddText(CodigoBarras.Replace("*", ""));
                                //DEFINI CENTRALIZAR O PARAGRAFO
                                paragraph2b.Format.Alignment = ParagraphAlignment.Center;
                                //DEFINI A FONTE DO TEXTO
                                paragraph2b.Format.Font.Name = "Arial";
                                //DEFINI O TAMANHO DO TEXTO
                                paragraph2b.Format.Font.Size = 6.5;
                                //DEFINI A COR DO TEXTO
                                paragraph2b.Format.Font.Color = Colors.Black;                                

                                //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                Paragraph paragraph3 = section.AddParagraph();
                                //JOGA VALOR DT DENTRO DO PARAGRAFO
                                paragraph3.AddText(isPrescriber ? "PRESCRITOR" : "NÃO PRESCRITOR");
                                //DEFINI ALINHAR O PARAGRAFO A ESQUERDA
                                paragraph3.Format.Alignment = ParagraphAlignment.Left;
                                //DEFINI A FONTE DO TEXTO
                                paragraph3.Format.Font.Name = "Arial";
                                //DEFINI O TAMANHO DO TEXTO
                                paragraph3.Format.Font.Size = 11;
                                //DEFINI A COR DO TEXTO
                                paragraph3.Format.Font.Color = Colors.Black;

                                //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                Paragraph paragraph4 = section.AddParagraph();
                                //JOGA VALOR DT DENTRO DO PARAGRAFO
                                paragraph4.AddText(cursos);
                                //DEFINI ALINHAR O PARAGRAFO A DIREITA
                                paragraph4.Format.Alignment = ParagraphAlignment.Right;
                                //DEFINI A FONTE DO TEXTO
                                paragraph4.Format.Font.Name = "Arial";
                                //DEFINI O TAMANHO DO TEXTO
                                paragraph4.Format.Font.Size = 7;
                                //DEFINI A COR DO TEXTO
                                paragraph4.Format.Font.Color = Colors.Black;

                                //CRIAR NOVA VARIAVEL DO TIPO WELCOME PARA RENDERIZAR OBJETO DO WORD
                                DocumentRenderer docRenderer = new DocumentRenderer(document);
                                //MARCA PARA PREPARAR O DOCUMENTO
                                docRenderer.PrepareDocument();

                                //RENDERIZA OBJETOS DO WORD CONTEUDO TEXTO NO QUE VAI SER INSERIDO NO PDF
                                docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(1), XUnit.FromMillimeter(81), paragraph);
                                // Layout from the top: name at 1 mm in 13 pt bold, city at 8 mm,
                                // the barcode at 16 mm in the 32 pt Code 39 font named on its
                                // paragraph, and its plain digits at 25 mm in 6.5 pt.
                                docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(8), XUnit.FromMillimeter(81), paragraph1);
                                docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(16), XUnit.FromMillimeter(81), paragraph2);
                                docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(25), XUnit.FromMillimeter(81), paragraph2b);
                                // The course list, right aligned in 7 pt, starts at 28 mm, the
                                // same height as the prescriber line.
                                docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(28), XUnit.FromMillimeter(81), paragraph4);
                                // The prescriber label is drawn at the same 28 mm but left
                                // aligned, so it and the right-aligned courses sit on opposite
                                // sides of the bottom band.
                                docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(28), XUnit.FromMillimeter(81), paragraph3);
                            }
                            //GRAVA O ARQUIVO PDF                                
                            pdfObj.Save(newFile);
                        }

                        #endregion

                        #endregion

                        // Success returns only the bare file name, not a path or a URL.
                        return UMessage.SendSuccess(fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text is recorded with fileName, which is still empty if the
                // failure came before the name was built.
                UError.AddMessage(ex.Message + " -" + fileName);
            }

            // Reached after an exception or when validation recorded errors. UError's collected
            // messages form the response.
            return UMessage.SendErrors();
        }
        public String GetCredencialPreInscritoCrachaEmCasa(EventoUsuarioModel model)
        {
            // Builds one PDF with two badge pages for every paid registration of an event within a
            // chosen group. Here model.InscricaoId selects the group, not a registration.
            var rnd = new Random();
            var randomic = rnd.Next(100000);
            var fileName = "";

            try
            {
                using (var uow = new UnitOfWork())
                {
                    var repUsuario = uow.GetRepUsuario();
                    var repInscricao = uow.GetRepInscricao();
                    var repEvento = uow.GetRepEvento();
                    var repCobranca = uow.GetRepCobranca();

                    // A single document gathers every badge and is saved once, after the loop.
                    PdfDocument pdfObj = new PdfDocument();
                    //DEFINE A FONTE
                    XFont font = new XFont("Arial", 10, XFontStyleEx.Regular);

                    // Logins for group 3. These lists are used through Contains inside the query
                    // filters below.
                    string[] diretoria = new[] {
                        "00000000001", "00000000002", "00000000003", "00000000004", "00000000005", "00000000006",
                        "00000000007", "00000000008", "00000000009", "00000000010", "00000000011", "00000000012",
                        "00000000013"
                    };
                    // Logins for group 4.
                    string[] diretoriaRegional = new[] {
                        "00000000014", "00000000015", "00000000016", "00000000017", "00000000018", "00000000019",
                        "00000000020", "00000000021", "00000000022", "00000000023", "00000000024", "00000000025",
                        "00000000026", "00000000027", "00000000028", "00000000029", "00000000030", "00000000031",
                        "00000000032", "00000000033", "00000000034", "00000000035", "00000000036", "00000000037",
                        "00000000038", "00000000039", "00000000040", "00000000041", "00000000042", "00000000043",
                        "00000000044", "00000000045", "00000000046", "00000000047", "00000000048", "00000000049"
                    };
                    // Logins for group 5. A login that appears more than once still matches only
                    // once in Contains.
                    string[] representanteCredenciado = new[] {
                        "00000000050", "00000000051", "00000000052", "00000000053", "00000000054", "00000000055",
                        "00000000056", "00000000057", "00000000058", "00000000059", "00000000060", "00000000061",
                        "00000000062", "00000000063", "00000000064", "00000000065", "00000000066", "00000000067",
                        "00000000067", "00000000068", "00000000069", "00000000070", "00000000071", "00000000072",
                        "00000000073", "00000000074", "00000000075", "00000000076", "00000000077", "00000000078",
                        "00000000079", "00000000080", "00000000081", "00000000082", "00000000083", "00000000084",
                        "00000000085", "00000000086", "00000000087", "00000000088", "00000000089", "00000000090",
                        "00000000091", "00000000092", "00000000093", "00000000094", "00000000095", "00000000096",
                        "00000000097", "00000000098", "00000000099", "00000000100", "00000000101", "00000000102",
                        "00000000103", "00000000104"
                    };
                    // Logins for group 6.
                    string[] comissaoValorizacao = new[] { "00000000105", "00000000106", "00000000107", "00000000108", "00000000109", "00000000110", "00000000111", "00000000112", "00000000113" };
                    // Logins for group 7.
                    string[] residenciaMedica = new[] { "00000000114", "00000000115", "00000000116", "00000000117" };
                    // Logins for group 8.
                    string[] conselhoFiscal = new[] { "00000000118", "00000000119", "00000000120", "00000000121", "00000000122" };
                    // Logins for group 9.
                    string[] comissaoEditorial = new[] { "00000000123", "00000000124", "00000000125", "00000000126", "00000000127", "00000000128", "00000000129" };
                    // Logins for group 10.
                    string[] comissaoEtica = new[] { "00000000130", "00000000131", "00000000132", "00000000133", "00000000134", "00000000135" };
                    // Logins for group 11.
                    string[] comissaoInovacao = new[] { "00000000136" };
                    // Logins for group 12. Groups 0 and 1 also exclude everyone in this list.
                    string[] palestrantes = new[] { "00000000137", "00000000138", "00000000139", "00000000140", "00000000141", "00000000142", "00000000143", "00000000144", "00000000145", "00000000146", "00000000147", "00000000148", "00000000149", "00000000150", "00000000151", "00000000152", "00000000153", "00000000154", "00000000155", "00000000156", "00000000157", "00000000158", "00000000159", "00000000160", "00000000161", "00000000162", "00000000163", "00000000164", "00000000165", "00000000166", "00000000167", "00000000168", "00000000169", "00000000170", "00000000171", "00000000172", "00000000017", "00000000173", "00000000174", "00000000175", "00000000176", "00000000177", "00000000178", "00000000179", "00000000180", "00000000181", "00000000182", "00000000183", "00000000184", "00000000185", "00000000186", "00000000187", "00000000188", "00000000189", "00000000190", "00000000191", "00000000192", "00000000193", "00000000194", "00000000195", "00000000196", "00000000197", "00000000198", "00000000199", "00000000200", "00000000201", "00000000202", "00000000203", "00000000204", "00000000205", "00000000206", "00000000207", "00000000208", "00000000209", "00000000210", "00000000211", "00000000212", "00000000213", "00000000214", "00000000215", "00000000216", "00000000217", "00000000218", "00000000219", "00000000220", "00000000221", "00000000222", "00000000223", "00000000224", "00000000225", "00000000226", "00000000227", "00000000228", "00000000229", "00000000230", "00000000231", "00000000232", "00000000233", "00000000234", "00000000235", "00000000236", "00000000237", "00000000238", "00000000239", "00000000240", "00000000241", "00000000242", "00000000243", "00000000244", "00000000245", "00000000246", "00000000247", "00000000248", "00000000249", "00000000250", "00000000251", "00000000252", "00000000253", "00000000254", "00000000255", "00000000256", "00000000257", "00000000258", "00000000259", "00000000260", "00000000261", "00000000262", "00000000263", "00000000264", "00000000265", "00000000266", "00000000267", "00000000268", "00000000269", "00000000270", "00000000271", "00000000272", "00000000273", "00000000274", "00000000275", "00000000276", "00000000277", "00000000278", "00000000279", "00000000280", "00000000281", "00000000282", "00000000283", "00000000284", "00000000285", "00000000286", "00000000287", "00000000288", "00000000289", "00000000290", "00000000291", "00000000292", "00000000293", "00000000294", "00000000295", "00000000296", "00000000297", "00000000298", "00000000299", "00000000300", "00000000301", "00000000302", "00000000303", "00000000304", "00000000305", "00000000306", "00000000307", "00000000308", "00000000309", "00000000310", "00000000311", "00000000312", "00000000313", "00000000314", "00000000315", "00000000316", "00000000317", "00000000318", "00000000319", "00000000320", "00000000321", "00000000322", "00000000323", "00000000324", "00000000325", "00000000326", "00000000327", "00000000328", "00000000329", "00000000330", "00000000331", "00000000332", "00000000333", "00000000334", "00000000335", "00000000336", "00000000337", "00000000338", "00000000339", "00000000340", "00000000341", "00000000342", "00000000343", "00000000344", "00000000345", "00000000346", "00000000347", "00000000348", "00000000349", "00000000350", "00000000351", "00000000352", "00000000353", "00000000354", "00000000355", "00000000356", "00000000357", "00000000358", "00000000359", "00000000360", "00000000361", "00000000362", "00000000363", "00000000364", "00000000365", "00000000366", "00000000367", "00000000368", "00000000369", "00000000370", "00000000371", "00000000372", "00000000373", "00000000374", "00000000375", "00000000376", "00000000377", "00000000378", "00000000379", "00000000380", "00000000381", "00000000382", "00000000383", "00000000384", "00000000385", "00000000386", "00000000387", "00000000388", "00000000389", "00000000390", "00000000391", "00000000392", "00000000393", "00000000394", "00000000395", "00000000396", "00000000397", "00000000398", "00000000399", "00000000400", "00000000401", "00000000402", "00000000403", "00000000404", "00000000405", "00000000406", "00000000407", "00000000115", "00000000408", "00000000409", "00000000410", "00000000411", "00000000412", "00000000413", "00000000414", "00000000415", "00000000416", "00000000417", "00000000037", "00000000418", "00000000419", "00000000420", "00000000421", "00000000422", "00000000423", "00000000424", "00000000425", "00000000426", "00000000427", "00000000428", "00000000429", "00000000430", "00000000431", "00000000432", "00000000433", "00000000434", "00000000435", "00000000436", "00000000437", "00000000438", "00000000439", "00000000440", "00000000441", "00000000442", "00000000443", "00000000444", "00000000445", "00000000446", "00000000447", "00000000448", "00000000449", "00000000450", "00000000451", "00000000452", "00000000453", "00000000454", "00000000455", "00000000456", "00000000457", "00000000458", "00000000459", "00000000460", "00000000461", "00000000462", "00000000463", "00000000464", "00000000465", "00000000466", "00000000467", "00000000468", "000.000.004-69", "00000000470", "00000000471", "00000000472", "00000000473", "00000000474", "00000000475", "00000000476", "00000000477", "00000000478", "00000000479", "00000000480", "00000000481", "00000000482", "00000000483", "00000000484", "00000000485", "00000000486", "00000000487", "00000000488", "00000000489", "00000000490", "00000000491", "00000000492", "00000000493", "00000000494", "00000000495", "00000000496", "00000000497", "00000000498", "00000000499", "00000000500", "00000000501", "00000000502", "00000000503", "00000000504", "00000000505", "00000000506", "00000000507", "00000000508", "00000000509", "00000000510", "00000000511", "00000000512", "00000000513", "00000000514", "00000000515", "00000000516", "00000000517", "00000000518", "00000000519", "00000000520", "00000000521", "00000000522", "00000000523", "00000000524", "00000000525", "00000000526", "00000000527", "00000000528", "00000000529", "00000000530", "00000000531", "00000000532", "00000000533", "00000000534", "00000000535", "00000000536", "00000000537", "00000000047", "00000000538", "00000000539", "00000000540", "00000000541", "00000000542", "00000000543", "00000000544", "00000000545", "00000000546", "00000000547", "00000000548", "00000000549", "00000000550", "00000000551", "00000000552", "00000000553", "00000000554", "00000000555", "00000000556", "00000000557", "00000000558", "00000000559", "00000000560", "00000000561", "00000000562", "00000000563", "00000000564", "00000000565"
                    };
                    // Logins for group 13.
                    string[] palestrantesLM = new[] { "00000000566", "00000000567", "00000000568", "00000000569", "00000000570", "00000000571", "00000000572", "00000000573", "00000000574", "00000000575", "00000000576", "00000000577", "00000000578", "00000000579", "00000000267", "00000000580", "00000000581", "00000000582", "00000000583", "00000000584", "00000000585", "00000000586", "00000000587", "00000000588", "00000000589", "00000000590", "00000000591", "00000000592", "00000000507", "00000000593", "00000000594" };

                    // Starts from every registration of the event. The switch narrows it, and an
                    // id with no case, such as 2, keeps them all.
                    var inscricoes = repInscricao.Where(x => x.EventoId == model.EventoId);
                                        
                    switch (model.InscricaoId)
                    {
                        // Group 0 excludes the diretoria and palestrantes lists and also excludes
                        // registrations with TipoAssociacao 2 together with CategoriaAssociado 1.
                        case 0:
                            inscricoes = inscricoes.Where(x => !diretoria.Contains(x.UsuarioEvento.LoginUsuario) && !palestrantes.Contains(x.UsuarioEvento.LoginUsuario) && !((int)x.TipoAssociacao == 2 && x.CategoriaAssociado == 1));
                            break;
                        case 1:
                            // Group 1 has the same list exclusions but keeps only TipoAssociacao 2
                            // with CategoriaAssociado 1. Together, groups 0 and 1 cover everyone
                            // outside those two lists.
                            inscricoes = inscricoes.Where(x => !diretoria.Contains(x.UsuarioEvento.LoginUsuario) && !palestrantes.Contains(x.UsuarioEvento.LoginUsuario) && ((int)x.TipoAssociacao == 2 && x.CategoriaAssociado == 1));
                            break;
                        case 3:
                            // Groups 3 to 13 each keep only the logins in their own list.
                            inscricoes = inscricoes.Where(x => diretoria.Contains(x.UsuarioEvento.LoginUsuario));
                            break;
                        case 4:
                            inscricoes = inscricoes.Where(x => diretoriaRegional.Contains(x.UsuarioEvento.LoginUsuario));
                            break;
                        case 5:
                            inscricoes = inscricoes.Where(x => representanteCredenciado.Contains(x.UsuarioEvento.LoginUsuario));
                            break;
                        case 6:
                            inscricoes = inscricoes.Where(x => comissaoValorizacao.Contains(x.UsuarioEvento.LoginUsuario));
                            break;
                        case 7:
                            inscricoes = inscricoes.Where(x => residenciaMedica.Contains(x.UsuarioEvento.LoginUsuario));
                            break;
                        case 8:
                            inscricoes = inscricoes.Where(x => conselhoFiscal.Contains(x.UsuarioEvento.LoginUsuario));
                            break;
                        case 9:
                            inscricoes = inscricoes.Where(x => comissaoEditorial.Contains(x.UsuarioEvento.LoginUsuario));
                            break;
                        case 10:
                            inscricoes = inscricoes.Where(x => comissaoEtica.Contains(x.UsuarioEvento.LoginUsuario));
                            break;
                        case 11:
                            inscricoes = inscricoes.Where(x => comissaoInovacao.Contains(x.UsuarioEvento.LoginUsuario));
                            break;
                        case 12:
                            inscricoes = inscricoes.Where(x => palestrantes.Contains(x.UsuarioEvento.LoginUsuario));
                            break;
                        case 13:
                            inscricoes = inscricoes.Where(x => palestrantesLM.Contains(x.UsuarioEvento.LoginUsuario));
                            break;
                    }

                    // Registrations are ordered by event user name, so the pages follow
                    // alphabetical order.
                    foreach (var insc in inscricoes.OrderBy(x => x.UsuarioEvento.Nome))
                    {
                        // The charge is matched by token ignoring case, with a null token compared
                        // as an empty string.
                        var cob = (insc != null) ? repCobranca.First(y => y.TokenCobranca.ToLower() == (insc.TokenCobranca ?? "").ToLower()) : null;

                        // Only paid charges produce badges. Unpaid or missing charges are skipped
                        // without any message.
                        if (cob != null && cob.StatusCobranca == StatusCobranca.Pago)
                        {
                            // The profile is looked up by login, and a registration without a
                            // matching user is skipped.
                            var user = repUsuario.Where(x => x.Login == insc.UsuarioEvento.LoginUsuario).FirstOrDefault();
                            if (user != null)
                            {
                                // Each selected person gets two identical pages, like numVias in
                                // the single badge method.
                                for (int i = 0; i < 2; i++)
                                {
                                    //ADICIONA PAGINA EM PDF
                                    PdfPage pdfPage = pdfObj.AddPage();
                                    //ADICIONA GRAFICOS PARA IMPRIMIR O QUE VAI SER ADICIONADO NO PDF
                                    XGraphics xGraphics = XGraphics.FromPdfPage(pdfPage);
                                    //xGraphics.MUH = PdfFontEncoding.Unicode;
                                    //xGraphics.MFEH = PdfFontEmbedding.Always;

                                    //DEFINE TAMANHO DA ETIQUETA 85MM X 35MM
                                    pdfPage.Width = XUnit.FromMillimeter(85);
                                    // The page is 85 x 35 mm, set after the graphics object is
                                    // created.
                                    pdfPage.Height = XUnit.FromMillimeter(35);

                                    //CRIA UM DOCUMENTO DO TIPO WORD
                                    Document document = new Document();
                                    //ADICIONA SECAO DENTRO DO WORD
                                    Section section = document.AddSection();

                                    //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                    Paragraph paragraph = section.AddParagraph();
                                    //JOGA VALOR DT DENTRO DO PARAGRAFO
                                    var nomeFormatado = String.IsNullOrEmpty(user.NomeCracha) ? user.Nome : user.NomeCracha;
                                    // NomeCracha is preferred over Nome, and the result is
                                    // uppercased with invariant rules.
                                    paragraph.AddText(nomeFormatado.ToUpperInvariant());
                                    //DEFINI ALINHAR O PARAGRAFO A ESQUERDA
                                    paragraph.Format.Alignment = ParagraphAlignment.Left;
                                    //DEFINI A FONTE DO TEXTO
                                    paragraph.Format.Font.Name = "Arial";
                                    //DEFINI O TAMANHO DO TEXTO
                                    paragraph.Format.Font.Size = 13;
                                    //DEFINI NEGRITO NA FONTE
                                    paragraph.Format.Font.Bold = true;
                                    //DEFINI A COR DO TEXTO
                                    paragraph.Format.Font.Color = Colors.Black;

                                    //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                    Paragraph paragraph1 = section.AddParagraph();
                                    //JOGA VALOR DT DENTRO DO PARAGRAFO
                                    var cidadeEstado = $"{insc.UsuarioEvento.EnderecoEvento.Cidade} - {insc.UsuarioEvento.EnderecoEvento.Estado}";
                                    // City and state come from this registration's event address.
                                    paragraph1.AddText(cidadeEstado.ToUpperInvariant());
                                    //DEFINI ALINHAR O PARAGRAFO A ESQUERDA
                                    paragraph1.Format.Alignment = ParagraphAlignment.Left;
                                    //DEFINI A FONTE DO TEXTO
                                    paragraph1.Format.Font.Name = "Arial";
                                    //DEFINI O TAMANHO DO TEXTO
                                    paragraph1.Format.Font.Size = 11;
                                    //DEFINI A COR DO TEXTO
                                    paragraph1.Format.Font.Color = Colors.Black;

                                    //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                    Paragraph paragraph2 = section.AddParagraph();
                                    //JOGA VALOR DT DENTRO DO PARAGRAFO
                                    var CodigoBarras = "*9" + insc.Id.ToString("000000") + "*";
                                    // The barcode text is '*9', then the six-digit id, then '*';
                                    // for example, Id 7 gives '*9000007*'.
                                    paragraph2.AddText(CodigoBarras);
                                    //DEFINI CENTRALIZAR O PARAGRAFO
                                    paragraph2.Format.Alignment = ParagraphAlignment.Center;
                                    //DEFINI A FONTE DO TEXTO
                                    paragraph2.Format.Font.Name = "Free 3 of 9 Extended";
                                    //DEFINI O TAMANHO DO TEXTO
                                    paragraph2.Format.Font.Size = 32;
                                    //DEFINI A COR DO TEXTO
                                    paragraph2.Format.Font.Color = Colors.Black;

                                    //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                    Paragraph paragraph2b = section.AddParagraph();
                                    //JOGA VALOR DT DENTRO DO PARAGRAFO
                                    paragraph2b.AddText(CodigoBarras.Replace("*", ""));
                                    //DEFINI CENTRALIZAR O PARAGRAFO
                                    paragraph2b.Format.Alignment = ParagraphAlignment.Center;
                                    //DEFINI A FONTE DO TEXTO
                                    paragraph2b.Format.Font.Name = "Arial";
                                    //DEFINI O TAMANHO DO TEXTO
                                    paragraph2b.Format.Font.Size = 6.5;
                                    //DEFINI A COR DO TEXTO
                                    paragraph2b.Format.Font.Color = Colors.Black;

                                    // This list lacks 19, unlike the single badge method, so a
                                    // user whose only open link is type 19 prints as
                                    // non-prescriber here.
                                    var tipoNaoAssociaoBloqueiam = new[] { 2, 3, 4, 7, 13, 18 };

                                    //CRIA PARAGRAFO PARA COLOCAR VALOR DENTRO DO WORD
                                    Paragraph paragraph3 = section.AddParagraph();

                                    // An open associate link decides the label first. Otherwise it
                                    // depends on an open non-associate link of a listed type.
                                    var isPrescriber = user.RelUsuarioAssociado != null && user.RelUsuarioAssociado.Any(z => !z.DataFim.HasValue) ? true : user.RelUsuarioNaoAssociado.Any(z => !z.DataFim.HasValue && tipoNaoAssociaoBloqueiam.Contains(z.NaoAssociado.Id));
                                    //JOGA VALOR DT DENTRO DO PARAGRAFO
                                    paragraph3.AddText(isPrescriber ? "PRESCRITOR" : "NÃO PRESCRITOR");
                                    //DEFINI ALINHAR O PARAGRAFO A ESQUERDA
                                    paragraph3.Format.Alignment = ParagraphAlignment.Left;
                                    //DEFINI A FONTE DO TEXTO
                                    paragraph3.Format.Font.Name = "Arial";
                                    //DEFINI O TAMANHO DO TEXTO
                                    paragraph3.Format.Font.Size = 11;
                                    //DEFINI A COR DO TEXTO
                                    paragraph3.Format.Font.Color = Colors.Black;

                                    //CRIAR NOVA VARIAVEL DO TIPO WELCOME PARA RENDERIZAR OBJETO DO WORD
                                    DocumentRenderer docRenderer = new DocumentRenderer(document);
                                    //MARCA PARA PREPARAR O DOCUMENTO
                                    docRenderer.PrepareDocument();

                                    //RENDERIZA OBJETOS DO WORD CONTEUDO TEXTO NO QUE VAI SER INSERIDO NO PDF
                                    docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(1), XUnit.FromMillimeter(81), paragraph);
                                    docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(8), XUnit.FromMillimeter(81), paragraph1);
                                    docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(16), XUnit.FromMillimeter(81), paragraph2);
                                    docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(25), XUnit.FromMillimeter(81), paragraph2b);
                                    // With no course list here, the prescriber line is the only
                                    // text at 28 mm. The other positions match the single badge.
                                    docRenderer.RenderObject(xGraphics, XUnit.FromMillimeter(2), XUnit.FromMillimeter(28), XUnit.FromMillimeter(81), paragraph3);
                                }
                            }
                        }
                    }

                    // The file is named Etiqueta plus the year and the random number. An empty
                    // selection leaves the document with no pages at Save.
                    fileName = $"Etiqueta-{DateTime.Now.Year}-{randomic}.pdf";

                    pdfObj.Save(UAppSettings.GetSetting("PathCredenciais") + fileName);

                    // Only the bare file name is returned.
                    return UMessage.SendSuccess(fileName);
                }
            }
            catch (Exception ex)
            {
                // The exception text goes into UError, and the collected errors are returned
                // below.
                UError.AddMessage(ex.Message);
            }

            return UMessage.SendErrors();
        }

        ///<summary>
        /// Função para enviar a consulta para exportar relatorios de doações
        ///</summary>
        public string GetRelDoacoes(int tipo, int regionalId, string path, string link)
        {
            // Exports donations, optionally filtered by regional and type.
            try
            {
                // regionalId is part of the file name even when it is 0.
                var nomeArquivoExp = "Relatorio_Doacoes_" + regionalId + "_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".xlsm";

                using (var uow = new UnitOfWork())
                {
                    SgunEntities context = uow.GetContext();

                    var year = DateTime.Now.Year;

                    // Zero or negative ids are sent as empty strings; for example, regionalId 0
                    // sends '' and 3 sends '3'. The type follows the same rule.
                    string regionalIdString = regionalId > 0 ? regionalId.ToString() : "";
                    string tipoString = tipo > 0 ? tipo.ToString() : "";

                    // Two positional parameters are sent, both as text.
                    var inscritos = context.Database.SqlQuery<SgunModels.Reports.Procedures.GetDoacoes>("EXEC [dbo].[relatorio_doacoes] @regionalId = {0}, @tipo = {1}", regionalIdString, tipoString).ToList();

                    var prop = new SgunModels.Reports.Procedures.GetDoacoes();

                    new GenerateExcel<SgunModels.Reports.Procedures.GetDoacoes>().Create(inscritos, prop, path, nomeArquivoExp, 26);

                    return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", $"http://{link}/files/{nomeArquivoExp}", nomeArquivoExp });
                }
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }

        ///<summary>
        /// Função para enviar a consulta para exportar relatorios de doações-Labs
        ///</summary>
        public string GetRelDoacoesLaboratorios(string path, string link)
        {
            // Runs the laboratory donations procedure with no parameters and writes every row it
            // returns.
            try
            {
                var nomeArquivoExp = "Relatorio_DoacoesLabs_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".xlsm";

                using (var uow = new UnitOfWork())
                {
                    SgunEntities context = uow.GetContext();

                    var inscritos = context.Database.SqlQuery<SgunModels.Reports.Procedures.GetDoacoesLabs>("EXEC [dbo].[relatorio_doacoes_labs]").ToList();

                    var prop = new SgunModels.Reports.Procedures.GetDoacoesLabs();

                    new GenerateExcel<SgunModels.Reports.Procedures.GetDoacoesLabs>().Create(inscritos, prop, path, nomeArquivoExp, 26);

                    return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", $"http://{link}/files/{nomeArquivoExp}", nomeArquivoExp });
                }
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }
        ///<summary>
        /// Função para gerar codigo de barras
        ///</summary>
        public string GenerateBarcode(string usuarioSgunId, string path)
        {
            // Encodes the text as a Code 39 barcode image, passing 200 and 38 as the size
            // arguments.
            var _barcode = new Barcode(usuarioSgunId, TypeBarcode.CODE39);
            var image = _barcode.Encode(TypeBarcode.CODE39, usuarioSgunId, 200, 38);

            // path is concatenated directly, so it needs a trailing separator; for example, a
            // folder ending in a backslash plus '123' gives that folder's '123.png'.
            var imageName = path + usuarioSgunId + ".png";

            image.Save(imageName, ImageFormat.Png);

            // The file system path is returned, not a URL.
            return imageName;
        }

        ///<summary>
        /// Função para enviar a consulta para exportar relatorios de certificados
        ///</summary>
        public string GetRelCertificados(bool inativa, int eventoId, string path, string link)
        {
            // Exports certificates for one event, with the inactive flag passed to the procedure.
            try
            {
                var nomeArquivoExp = "Relatorio_Certificados_" + eventoId + "_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".xlsm";

                using (var uow = new UnitOfWork())
                {
                    SgunEntities context = uow.GetContext();

                    // Two positional parameters: the event id and inativa.
                    var inscritos = context.Database.SqlQuery<SgunModels.Reports.Procedures.GetCertificados>("EXEC [dbo].[relatorio_certificados] @eventoId = {0}, @inativa = {1}", eventoId, inativa).ToList();

                    var prop = new SgunModels.Reports.Procedures.GetCertificados();

                    new GenerateExcel<SgunModels.Reports.Procedures.GetCertificados>().Create(inscritos, prop, path, nomeArquivoExp, 26);

                    return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", $"http://{link}/files/{nomeArquivoExp}", nomeArquivoExp });
                }
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }

        ///<summary>
        ///Executa SP para gerar relatório de repasse da febrasgo.
        ///</summary>
        public string GetRelRepasseFebrasgo(string regional, string categoriaAssociado, string dataInicial, string dataFinal, bool inativa, string path, string link, string anuidadeAno)
        {
            // There is no try block in this method, so lookup, parsing and procedure errors reach
            // the caller instead of becoming an error message.
            var nomeArquivoExp = "Relatorio_Repasse_" + anuidadeAno + "_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".xlsm";
            using (var uow = new UnitOfWork())
            {
                SgunEntities context = uow.GetContext();

                // The regional id becomes its Descricao, and empty input means no regional.
                regional = !string.IsNullOrEmpty(regional) ? uow.GetRepRegional().GetRegional(Convert.ToInt32(regional)).Descricao : string.Empty;

                var categoriaId = 0;

                // Only the associate category is resolved here. An empty or non-integer id becomes
                // string.Empty.
                categoriaAssociado = !string.IsNullOrEmpty(categoriaAssociado) && int.TryParse(categoriaAssociado, out categoriaId) ? uow.GetAssociados().First(x => x.Id == categoriaId).Tipo : string.Empty;

                // The dates are normalised to yyyy-MM-dd, and empty strings are sent when none was
                // given.
                string dataIni = string.Empty, dataFim = string.Empty;

                if (!string.IsNullOrEmpty(dataInicial))
                {
                    dataIni = Convert.ToDateTime(dataInicial).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrEmpty(dataFinal))
                {
                    dataFim = Convert.ToDateTime(dataFinal).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }

                // Six positional parameters: regional, category, both dates, inativa and the year
                // parsed as an int.
                var repasseFebrasgo = context.Database.SqlQuery<SgunModels.Reports.Procedures.GetRepasse>("EXEC [dbo].[relatorio_repasse_febrasgo] @regional = {0}, @categoriaAssociado = {1}, @dataInicial = {2}, @dataFinal = {3}, @inativa = {4}, @ano = {5}", regional, categoriaAssociado, dataIni, dataFim, inativa, int.Parse(anuidadeAno)).ToList();

                var prop = new SgunModels.Reports.Procedures.GetRepasse();

                new GenerateExcel<SgunModels.Reports.Procedures.GetRepasse>().Create(repasseFebrasgo, prop, path, nomeArquivoExp, 26);

                return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", $"http://{link}/files/{nomeArquivoExp}", nomeArquivoExp });
            }
        }

        /// <summary>
        /// Função para relatorio de controle de inscrições
        /// </summary>
        public string GetRelControleInscricoes(int eventoId, DateTime? data, string path, string link)
        {
            // rml only decorates the suggested download name. The stored file name is fixed per
            // event.
            var r = new Random();
            var rml = r.Next(100000);

            try
            {
                using (var uow = new UnitOfWork())
                {
                    var repUsuario = uow.GetRepUsuario();
                    var repCupom = uow.GetRepCupom();
                    var repInscricao = uow.GetRepInscricao();
                    var repCobranca = uow.GetRepCobranca();
                    var repEvento = uow.GetRepEvento();

                    // The configured congress ids limit both the event choice and the registration
                    // set.
                    int[] Ids = UAppSettings.GetSetting("EventosCongressos").Split(',').Select(x => Convert.ToInt32(x)).ToArray();
                    Evento evento = new Evento();
                    // eventoId 0 picks the configured congress with the latest start date and
                    // replaces eventoId with its id, so the file name carries the real id. If none
                    // exists, evento is null, and reading its Id throws into the catch.
                    if (eventoId == 0)
                    {
                        evento = repEvento.Where(x => Ids.Contains(x.Id)).OrderByDescending(x => x.DataInicial).FirstOrDefault();
                        eventoId = evento.Id;
                    }
                    else
                    {
                        // An explicit id is loaded directly, even if it is not in the configured
                        // list.
                        evento = repEvento.GetEventoById(eventoId);
                    }

                    // The comparison congress is a configured one whose start year is one less
                    // than the selected event's; for example, 2025 looks for 2024. If none is
                    // found, relAnterior is null.
                    var relAnterior = repEvento.Where(x => Ids.Contains(x.Id) && x.DataInicial.Year == (evento.DataInicial.Year - 1)).FirstOrDefault();
                    var idPrimeiroCongresso = 0;
                    if (relAnterior != null)
                    {
                        idPrimeiroCongresso = relAnterior.Id;
                    }

                    // Coupons are split by the Patrocinado flag into regular and sponsored sets,
                    // and both are passed as queries.
                    var cupons = repCupom.Where(x => !x.Patrocinado);
                    var patrocinadores = repCupom.Where(x => x.Patrocinado);
                    // Registrations from every configured congress are passed, not only the
                    // selected one, together with evento and relAnterior.
                    var inscricoes = repInscricao.Where(x => Ids.Contains(x.EventoId));

                    // Paid charges from applications 5 and 7 are included. The badge second-copy
                    // charge is created with AplicacaoId 5, so it counts here.
                    var cobrancas = repCobranca.Where(x => x.StatusCobranca == StatusCobranca.Pago && (x.AplicacaoId == 5 || x.AplicacaoId == 7));

                    UExcel excelGenerator = new UExcel();

                    // The exporter returns the workbook bytes, or null, which is reported as
                    // missing data.
                    var excel = excelGenerator.ExportControleInscricoes(evento, relAnterior, data, patrocinadores, cupons, inscricoes, cobrancas);
                    if (excel == null)
                    {
                        return UMessage.SendMessage("O congresso selecionado não possui os dados necessários para exportação.", UMessageType.Fault);
                    }
                    else
                    {
                        // The file is written as Controle-Inscricoes plus the event id, with an
                        // .xls extension. File.Create replaces any earlier export for the same
                        // event.
                        FileStream _arq = File.Create(path + "/Controle-Inscricoes" + eventoId + ".xls");
                        _arq.Write(excel, 0, excel.Length);
                        _arq.Close();

                        var urlArquivo = $"{("http://" + link + "/files")}{"/Controle-Inscricoes" + eventoId + ".xls"}";

                        // The third item is a suggested download name with the random suffix,
                        // which differs from the stored file name.
                        return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", urlArquivo, "Relatorio_Controle" + eventoId + rml + ".xls" });
                    }
                }
            }
            catch (Exception)
            {
                // Any exception produces a fixed message, and the original exception text is not
                // returned.
                return UMessage.SendMessage("Ocorreu um irro interno ao exportar o relatório. Atualize a página e tente novamente.", UMessageType.Error);
            }
        }

        /// <summary>
        /// Função para gerar o relatorio para problemas cadastrais
        /// </summary> 
        public string GetRelProblemasCadastrais(string path, string link, int relType)
        {
            // Exports registration problems. Every non-deleted user is projected with addresses,
            // phones and e-mails, and the projection is passed with relType to UExcel, which
            // returns bytes or null.
            try
            {
                var rd = new Random();
                var randommic = rd.Next(100000);

                using (var uow = new UnitOfWork())
                {
                    var repUsuario = uow.GetRepUsuario();
                    var repEndereco = uow.GetRepEndereco();

                    var filename = "";
                    // The file name is fixed under path, so each export replaces the previous
                    // file.
                    filename = $@"{path}/Problemas-Cadastrais.xls";

                    var export = new UExcel();

                    // The projection has no ToList, so it runs only when the exporter enumerates
                    // it, while this unit of work is still open.
                    var userProblem = repUsuario.Where(x => !x.IsDeleted).Select(u => new SgunModels.Models.UserProblemModel()
                    {
                        Nome = u.Nome,
                        Login = u.Login,
                        Id = u.Id,
                        ListEndereco = u.Enderecos.Select(e => new SgunModels.Models.EnderecoModel()
                        {
                            Cep = e.Cep,
                            Logradouro = e.Logradouro,
                            Numero = e.Numero,
                            Complemento = e.Complemento,
                            Tipo = e.Tipo,
                            DeCobranca = e.DeCobranca,
                            Bairro = e.Bairro,
                            Cidade = e.Cidade,
                            Estado = e.Estado,
                            Pais = e.Pais
                        }).ToList(),
                        ListTelefone = u.Telefones.Select(t => new SgunModels.Models.TelefoneModel()
                        {
                            TelefoneDDI = t.TelefoneDDI,
                            TelefoneDDD = t.TelefoneDDD,
                            Numero = t.Numero,
                            Tipo = t.Tipo
                        }).ToList(),
                        ListEmail = u.Emails.Select(m => new SgunModels.Models.EmailModel()
                        {
                            Descricao = m.Descricao
                        }).ToList()
                    });

                    var xls = export.ExportProblemasCadastrais(userProblem, relType);

                    // A null result is reported as no users found, and no file is written.
                    if (xls == null)
                    {
                        return UMessage.SendMessage("Usuários não encontrados.", UMessageType.Fault);
                    }
                    else
                    {
                        // The bytes are written in one call, and the stream is closed before the
                        // URL is returned.
                        FileStream _arq = File.Create(filename);
                        _arq.Write(xls, 0, xls.Length);
                        _arq.Close();
                        var urlArquivo = $"{("http://" + link + "/files")}{"/Problemas-Cadastrais.xls"}";

                        // The third item is a suggested download name with the random suffix, not
                        // the stored name.
                        return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", urlArquivo, $"Relatorio_CProblema_Cadastrais{randommic}.xls" });
                    }
                }
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }

        /// <summary>
        /// Função para relatorio de fechamento de caixa
        /// </summary>       
        public string GetRelFechamentoCaixa(string data, string path, string link)
        {
            // Exports the cash closing for one day. The day's year also selects the annuity.
            try
            {
                var nomeArquivoExp = "Relatorio_Caixa_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".xlsm";

                using (var uow = new UnitOfWork())
                {
                    SgunEntities context = uow.GetContext();

                    // Resolving the annuity, running the procedure and writing the workbook all
                    // happen only when a date is given. The success payload below is returned in
                    // both cases.
                    if (!String.IsNullOrEmpty(data))
                    {
                        // The date is normalised to yyyy-MM-dd before it is sent to the procedure.
                        data = Convert.ToDateTime(data).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                        var repAnuidade = uow.GetRepAnuidade();
                        var repEvento = uow.GetRepEvento();

                        var yearNow = DateTime.Now.Year;
                        // The year of the given day selects the annuity row; for example, a day in
                        // 2024 uses the row with AnoAnuidade 2024, and First throws if that row
                        // does not exist.
                        var yearData = Convert.ToDateTime(data).Year;

                        var anuidadeId = !String.IsNullOrEmpty(data) ? repAnuidade.First(x => x.AnoAnuidade == yearData).Id : repAnuidade.First(x => x.AnoAnuidade == yearNow).Id;

                        // The annuity id and the ISO date are sent as positional parameters.
                        var caixas = context.Database.SqlQuery<SgunModels.Reports.Procedures.GetCaixa>("EXEC [dbo].[relatorio_caixa] @anuidadeId = {0}, @date = {1}", anuidadeId, data).ToList();

                        var prop = new SgunModels.Reports.Procedures.GetCaixa();

                        new GenerateExcel<SgunModels.Reports.Procedures.GetCaixa>().Create(caixas, prop, path, nomeArquivoExp, 26);
                    }

                    return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", $"http://{link}/files/{nomeArquivoExp}", nomeArquivoExp });
                }
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }

        /// <summary>
        /// Função para gerar relatorio de acompanhantes
        /// </summary>
        public string GetRelAcompanhantes(string eventoId, string path, string link)
        {
            // Exports companions for registrations in events that allow them, together with the
            // payment state of each registration and each companion.
            try
            {
                var rd = new Random();
                var randommic = rd.Next(100000);

                using (var uow = new UnitOfWork())
                {
                    var repInscricao = uow.GetRepInscricao();
                    var repCobranca = uow.GetRepCobranca();

                    var filename = "";
                    // The file name is fixed under path, so each export overwrites the last one.
                    filename = $@"{path}/Acompanhantes.xls";

                    int idEvento = 0;
                    // A non-numeric eventoId leaves idEvento at 0.
                    int.TryParse(eventoId, out idEvento);

                    // Registrations are fetched by event id and then kept only where their event
                    // has HasAcompanhantes.
                    var inscricoes = repInscricao.GetListInscricaoByEventoId(idEvento).Where(x => x.Evento.HasAcompanhantes);
                    if (idEvento > 0)
                    {
                        // With a positive id, the event filter is applied once more on the result.
                        inscricoes = inscricoes.Where(x => x.EventoId == idEvento);
                    }

                    // ToList loads the registrations first, so the projection below runs in memory
                    // and calls the charge repository for each registration and each companion.
                    var acomp = inscricoes.ToList().Select(x =>

                        new SgunModels.Models.InscricaoModel()
                        {
                            UsuarioEvento = new UsuarioEventoModel()
                            {
                                LoginUsuario = x.UsuarioEvento.LoginUsuario,
                                Nome = x.UsuarioEvento.Nome,
                                Email = x.UsuarioEvento.Email,
                                TelefoneDDD = x.UsuarioEvento.TelefoneDDD,
                                TelefoneNumero = x.UsuarioEvento.TelefoneNumero
                            },
                            Evento = new EventoModel()
                            {
                                Descricao = x.Evento.Descricao,
                                NumeroAcompanhantes = x.Evento.NumeroAcompanhantes
                            },
                            StatusCobranca = String.IsNullOrWhiteSpace(x.TokenCobranca) ? 0 : repCobranca.GetCobrancaByTokenCobranca(x.TokenCobranca) == null ? 0 : (int)repCobranca.GetCobrancaByTokenCobranca(x.TokenCobranca).StatusCobranca,
                            Acompanhantes = x.Acompanhantes.Select(acompanhante => new AcompanhanteModel()
                            {
                                Nome = acompanhante.Nome,
                                InscricaoId = acompanhante.InscricaoId,
                                Pago = repCobranca.GetCobrancaById(acompanhante.CobrancaId).StatusCobranca == StatusCobranca.Pago
                            }).ToList()
                        }
                    ).ToList();

                    var export = new UExcel();

                    // A null result is reported as no companions found.
                    var xls = export.ExportAcompanhantes(acomp);

                    if (xls == null)
                    {
                        return UMessage.SendMessage("Acompanhantes não encontrados.", UMessageType.Fault);
                    }
                    else
                    {
                        // The bytes are written to the fixed file name, and the stream is closed
                        // before the link is returned.
                        FileStream _arq = File.Create(filename);
                        _arq.Write(xls, 0, xls.Length);
                        _arq.Close();
                        var urlArquivo = $"{("http://" + link + "/files")}{"/Acompanhantes.xls"}";

                        // The third item is a suggested download name with the random suffix.
                        return UMessage.SendSuccess(new List<string>() { "Exportação concluída com sucesso! Clique no link abaixo para fazer o download do arquivo.", urlArquivo, $"Relatorio_Acompanhantes{randommic}.xls" });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is returned as an error message with the exception text.
                return UMessage.SendMessage($"Falha na exportação.{ex.Message}", UMessageType.Error);
            }
        }
    }
}
