/*
 * Builds .xls workbooks in memory with NPOI that list user registration problems and returns the
 * file bytes, one row per finding with login, name and problem text. ExportProblemasCadastrais
 * picks one checker by relType. Each checker materialises the query, runs its rules, collects
 * flagged UserProblemModel entries in finalList, and then writes them under a Login/Nome/Problema
 * header row. The name and CPF checkers compare each entry with a shrinking pool of values using
 * DiferenceStrings and flag pairs that are close. The address, phone and email checkers add one
 * copied entry per failing item through AdicionarProblema, and a separate export writes event
 * registrations with their companions.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using SgunModels.Models;
using System.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Drawing;
using System.Data.SqlClient;
using System.Data;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using TNValidate;


namespace Business.Utils
{
    public partial class UExcel
    {
        /// <summary>
        /// Returns a new style with solid fill, wrapped text and bottom alignment. Its fill colour
        /// is the palette index for an HTML colour string such as "#FF0000", resolved through
        /// GetXLColour.
        /// </summary>
        ICellStyle CreateCellStyle(HSSFWorkbook workbook, string hexColor)
        {
            ICellStyle cellStyle = workbook.CreateCellStyle();
            cellStyle.FillPattern = FillPattern.SolidForeground;
            cellStyle.WrapText = true;
            cellStyle.VerticalAlignment = VerticalAlignment.Bottom;
            cellStyle.FillForegroundColor = GetXLColour(workbook, ColorTranslator.FromHtml(hexColor));

            return cellStyle;
        }
        /// <summary>
        /// Maps an RGB colour to an HSSF palette index, since .xls cells reference colours by
        /// palette index. It uses the exact palette entry when FindColor finds one, and otherwise
        /// the closest entry returned by FindSimilarColor.
        /// </summary>
        short GetXLColour(HSSFWorkbook workbook, Color SystemColour)
        {
            short s = 0;
            HSSFPalette oPalette = workbook.GetCustomPalette();
            NPOI.HSSF.Util.HSSFColor oColor = oPalette.FindColor(SystemColour.R, SystemColour.G, SystemColour.B);
            if (oColor == null)
            {
                oColor = oPalette.FindSimilarColor(SystemColour.R, SystemColour.G, SystemColour.B);
                s = oColor.Indexed;
            }
            else
            {
                s = oColor.Indexed;
            }
            return s;
        }

        /// <summary>
        /// Dispatches on relType: 1 logins (CPF/CNPJ/passport), 2 names, 3 addresses, 4 phones and
        /// 5 emails. Any other value returns null without running the query.
        /// </summary>
        public byte[] ExportProblemasCadastrais(IQueryable<UserProblemModel> query, int relType)
        {
            switch(relType)
            {
                case 1: //Cpf
                    return ExportProblemasCPF(query);
                case 2: //Nome
                    return ExportProblemasNomes(query);
                case 3: //Endereco
                    return ExportProblemasEndereco(query);
                case 4: //Telefone
                    return ExportProblemasTelefone(query);
                case 5: //Email
                    return ExportProblemasEmail(query);
                default:
                    return null;
            }
        }
        /// <summary>
        /// Flags users with an empty name, with a long run of one repeated character, or with a
        /// name close to another user's name. Returns null when the query is empty or has 65536 or
        /// more rows.
        /// </summary>
        public byte[] ExportProblemasNomes(IQueryable<UserProblemModel> query)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Problemas");

            // Any() and Count() each execute the query. The bound compares against the 65536 rows
            // an .xls sheet can hold.
            if (query.Any() && query.Count() < 65536)
            {
                List<UserProblemModel> finalList = new List<UserProblemModel>();
                IRow headerRow = sheet.CreateRow(0);
                headerRow.CreateCell(0).SetCellValue("Login");
                // AutoSizeColumn here sizes each column to the header text only, because the data
                // rows are written afterwards.
                sheet.AutoSizeColumn(0);

                headerRow.CreateCell(1).SetCellValue("Nome");
                sheet.AutoSizeColumn(1);

                headerRow.CreateCell(2).SetCellValue("Problema");
                sheet.AutoSizeColumn(2);

                int rowNumber = 1;

                List<string> nomes = query.Select(u => u.Nome).ToList();
                // temp refers to the same list as nomes, so removals from temp also change nomes.
                // It serves as the pool of names that later users are compared against.
                List<string> temp = nomes;
                List<UserProblemModel> tempList = query.ToList();

                // Matches one character followed by at least six copies of itself, so a run of
                // seven equal characters such as "aaaaaaa" is flagged while a run of six is not.
                Regex hasManyCaracteres = new Regex(@"(.)\1{6,9}", RegexOptions.IgnoreCase);

                // count is the loop bound. It is decremented whenever a matched partner is removed
                // from tempList, so i stays within the shrinking list.
                int count = tempList.Count();

                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(tempList[i].Nome))
                        {
                            tempList[i].Problem = "Usuário sem nome";
                            finalList.Add(tempList[i]);
                        }
                        else if (hasManyCaracteres.IsMatch(tempList[i].Nome))
                        {
                            tempList[i].Problem = "Nome com muitos caracteres repetidos";
                            finalList.Add(tempList[i]);
                        }
                        else
                        {
                            for (var count2 = 0; count2 < temp.Count; count2++)
                            {
                                try
                                {
                                    // Null names in the pool are skipped because DiferenceStrings
                                    // reads Length and would throw on null.
                                    if (temp[count2] == null) continue;
                                    // Both names are lower-cased and passed through RemoverAcentos
                                    // before comparing, so case alone never counts as a
                                    // difference. A distance of 0, which includes a user compared
                                    // with its own name, fails the next test.
                                    int diferenca = (DiferenceStrings(tempList[i].Nome.ToLower().RemoverAcentos(), temp.ElementAt(count2).ToLower().RemoverAcentos()));
                                    if (diferenca > 0 && diferenca <= 3)
                                    {
                                        // Finds the first user whose stored name equals the pool
                                        // entry, comparing the original text rather than the
                                        // lower-cased form.
                                        var name = tempList.FirstOrDefault(x => x.Nome == temp[count2]);
                                        // Distance 1 always flags; distances 2 and 3 flag only
                                        // when the first four characters match ordinally and
                                        // case-sensitively. For example, "Maria" vs "Mario" gives
                                        // 1 and is flagged, and "Joao Silva" vs "Joao Silvana"
                                        // gives 2 and shares "Joao", so it is flagged too.
                                        if (diferenca == 1 || (diferenca > 1 && string.Compare(name.Nome, 0, tempList[i].Nome, 0, 4, StringComparison.Ordinal) == 0))
                                        {
                                            tempList[i].Problem = "Nome semelhante a " + temp[count2] + ". Pode haver duplicidade.";
                                            finalList.Add(tempList[i]);
                                            name.Problem = "Nome semelhante a " + tempList[i].Nome + ". Pode haver duplicidade.";
                                            finalList.Add(name);
                                            // The matched name leaves the pool and its user leaves
                                            // tempList, with count reduced to match, so the
                                            // partner is not checked again on its own turn.
                                            temp.Remove(temp[count2]);
                                            tempList.Remove(name);
                                            count--;
                                        }
                                        // The scan stops at the first pool name within distance 1
                                        // to 3, even when the prefix test rejects it, so names
                                        // further along the pool are not tried.
                                        break;
                                    }
                                }
                                catch (Exception)
                                {

                                    // The bare throw rethrows the caught exception unchanged with
                                    // its original stack trace.
                                    throw;
                                }

                            }
                        }
                        // Removes the current user's name (its first equal occurrence) from the
                        // pool, so users later in the loop are not compared against it.
                        temp.Remove(tempList[i].Nome);

                    }
                    catch (Exception)
                    {

                        throw;
                    }
                }
                // Each finalList entry becomes one row, in the order it was flagged, starting just
                // below the header.
                foreach (var item in finalList)
                {
                    IRow dataGrow = sheet.CreateRow(rowNumber++);
                    dataGrow.CreateCell(0).SetCellValue(item.Login);
                    dataGrow.CreateCell(1).SetCellValue(item.Nome);
                    dataGrow.CreateCell(2).SetCellValue(item.Problem);
                }

                // The whole workbook is serialised into a MemoryStream, and its contents are
                // returned as a byte array.
                var stream = new MemoryStream();
                workbook.Write(stream);
                return stream.ToArray();
            }
            return null;
        }
        /// <summary>
        /// Flags logins whose length is not 8, 11 or 14, CPFs or CNPJs rejected by Util.ValidaCpf
        /// or Util.ValidaCnpj, long runs of one character, and logins close to another login of the
        /// same length. Returns null for an empty query or one with 65536 or more rows.
        /// </summary>
        public byte[] ExportProblemasCPF(IQueryable<UserProblemModel> query)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Problemas");

            if (query.Any() && query.Count() < 65536)
            {
                List<UserProblemModel> finalList = new List<UserProblemModel>();
                IRow headerRow = sheet.CreateRow(0);
                headerRow.CreateCell(0).SetCellValue("Login");
                sheet.AutoSizeColumn(0);
                headerRow.CreateCell(1).SetCellValue("Nome");
                sheet.AutoSizeColumn(1);
                headerRow.CreateCell(2).SetCellValue("Problema");
                sheet.AutoSizeColumn(2);

                int rowNumber = 1;

                List<string> allDocs = query.Select(u => u.Login).ToList();

                // temp starts as allDocs and is later repointed to one of the length pools. Each
                // Remove call then changes whichever list temp currently refers to.
                List<string> temp = allDocs;
                // Splits logins into pools by length so a login is compared only with logins of
                // the same length: 14 for CNPJ, 11 for CPF and 8 for passport, as in the problem
                // texts.
                List<string> cnpjs = allDocs.Where(x => x.Length == 14).ToList();
                List<string> cpfs = allDocs.Where(x => x.Length == 11).ToList();
                List<string> passaportes = allDocs.Where(x => x.Length == 8).ToList();


                List<UserProblemModel> tempList = query.ToList();

                // For 11-character logins, a run of four equal characters is enough, as in
                // "12333345678". For 8- and 14-character logins it takes six, as in "12222222"
                // with its seven 2s.
                Regex hasManyCaracteres = new Regex(@"(.)\1{3,6}", RegexOptions.IgnoreCase);
                Regex hasManyCaracteres2 = new Regex(@"(.)\1{5,8}", RegexOptions.IgnoreCase);

                int count = tempList.Count();

                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        // The checks run in order and the first failing one sets Problem, so a
                        // login of invalid length never reaches the validators.
                        if (tempList[i].Login.Length != 8 && tempList[i].Login.Length != 11 && tempList[i].Login.Length != 14)
                        {
                            tempList[i].Problem = "CPF/CNPJ/Passaporte com tamanho inválido.";
                            finalList.Add(tempList[i]);
                        }
                        else if (tempList[i].Login.Length == 11 && !Util.ValidaCpf(tempList[i].Login))
                        {
                            tempList[i].Problem = "CPF com número inválido";
                            finalList.Add(tempList[i]);
                        }
                        else if (tempList[i].Login.Length == 14 && !Util.ValidaCnpj(tempList[i].Login))
                        {
                            tempList[i].Problem = "CNPJ com número inválido";
                            finalList.Add(tempList[i]);
                        }
                        else if ((tempList[i].Login.Length == 11) ? hasManyCaracteres.IsMatch(tempList[i].Login) : hasManyCaracteres2.IsMatch(tempList[i].Login))
                        {
                            tempList[i].Problem = "CPF/CNPJ/Passaporte com muitos caracteres repetidos";
                            finalList.Add(tempList[i]);
                        }
                        else
                        {
                            // Selects the pool with the same length as the current login as its
                            // comparison set.
                            if (tempList[i].Login.Length == 8)
                            {
                                temp = passaportes;
                            }
                            else if (tempList[i].Login.Length == 11)
                            {
                                temp = cpfs;
                            }
                            else if (tempList[i].Login.Length == 14)
                            {
                                temp = cnpjs;
                            }
                            for (var count2 = 0; count2 < temp.Count; count2++)
                            {
                                try
                                {
                                    // Logins are compared as written, with no case folding.
                                    // Identical logins give distance 0 and are skipped.
                                    int diferenca = (DiferenceStrings(tempList[i].Login, temp.ElementAt(count2)));
                                    if (diferenca > 0 && diferenca <= 3)
                                    {
                                        var name = tempList.FirstOrDefault(x => x.Login == temp[count2]);
                                        // Distance 1 always flags; distances 2 and 3 also need a
                                        // non-null partner name and the first three characters of
                                        // both names to match ordinally. For example,
                                        // "12345678901" vs "12345678902" differ in one position
                                        // and are flagged regardless of the names.
                                        if (diferenca == 1 || (diferenca > 1 && name.Nome != null && string.Compare(name.Nome, 0, tempList[i].Nome, 0, 3, StringComparison.Ordinal) == 0))
                                        {
                                            tempList[i].Problem = "CPF/CNPJ/Passaporte semelhante a " + temp[count2] + ". Pode haver duplicidade.";
                                            finalList.Add(tempList[i]);
                                            name.Problem = "CPF/CNPJ/Passaporte semelhante a " + tempList[i].Login + ". Pode haver duplicidade.";
                                            finalList.Add(name);
                                            // Drops the partner from both the pool and tempList,
                                            // and shrinks count so the partner is not checked
                                            // again as its own entry.
                                            temp.Remove(temp[count2]);
                                            tempList.Remove(name);
                                            count--;
                                        }
                                        break;
                                    }
                                }
                                catch (Exception)
                                {

                                    throw;
                                }

                            }
                        }
                        // Removes the current login from whichever list temp refers to at this
                        // moment.
                        temp.Remove(tempList[i].Login);

                    }
                    catch (Exception)
                    {

                        throw;
                    }
                }
                foreach (var item in finalList) //Percorre os não aprovados para preencher no excel o nome e o motivo da reprova
                {
                    IRow dataGrow = sheet.CreateRow(rowNumber++);
                    dataGrow.CreateCell(0).SetCellValue(item.Login);
                    dataGrow.CreateCell(1).SetCellValue(item.Nome);
                    dataGrow.CreateCell(2).SetCellValue(item.Problem);
                    // Also writes the CpfCnpjInvalido value into column index 3.
                    dataGrow.CreateCell(3).SetCellValue(item.CpfCnpjInvalido);
                }



                var stream = new MemoryStream();
                workbook.Write(stream);
                return stream.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Lists event registrations with event, login, name, email, phone, payment status and one
        /// column per companion. Unlike the name and CPF exports, an empty list, or one with 65536
        /// or more items, still returns the bytes of a workbook with an empty sheet.
        /// </summary>
        public byte[] ExportAcompanhantes(List<SgunModels.Models.InscricaoModel> list)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Acompanhantes");

            if (list.Any() && list.Count() < 65536)
            {
                IRow headerRow = sheet.CreateRow(0);
             
                // One bold 10-point Arial font is shared by every header cell, where Boldweight
                // 700 is the bold weight. Each header cell still gets its own new cell style.
                IFont fontBold = workbook.CreateFont();
                fontBold.FontHeightInPoints = 10;
                fontBold.FontName = "Arial";
                fontBold.Boldweight= 700;

                ICell evento = headerRow.CreateCell(0);
                evento.SetCellValue("Evento");
                sheet.AutoSizeColumn(0);
                evento.CellStyle = workbook.CreateCellStyle();
                evento.CellStyle.SetFont(fontBold);

                ICell cpf = headerRow.CreateCell(1);
                cpf.SetCellValue("CPF");
                sheet.AutoSizeColumn(1);
                cpf.CellStyle = workbook.CreateCellStyle();
                cpf.CellStyle.SetFont(fontBold);

                ICell nome = headerRow.CreateCell(2);
                nome.SetCellValue("Nome");
                sheet.AutoSizeColumn(2);
                nome.CellStyle = workbook.CreateCellStyle();
                nome.CellStyle.SetFont(fontBold);

                ICell email = headerRow.CreateCell(3);
                email.SetCellValue("Email");
                sheet.AutoSizeColumn(3);
                email.CellStyle = workbook.CreateCellStyle();
                email.CellStyle.SetFont(fontBold);

                ICell telefone = headerRow.CreateCell(4);
                telefone.SetCellValue("Telefone");
                sheet.AutoSizeColumn(4);
                telefone.CellStyle = workbook.CreateCellStyle();
                telefone.CellStyle.SetFont(fontBold);


                ICell situacao = headerRow.CreateCell(5);
                situacao.SetCellValue("Situação");
                sheet.AutoSizeColumn(5);
                situacao.CellStyle = workbook.CreateCellStyle();
                situacao.CellStyle.SetFont(fontBold);

                int count = 1;
                int column = 6;
                // The number of companion header columns comes only from the first registration's
                // Evento.NumeroAcompanhantes. For example, a value of 2 gives "Acompanhante 1" and
                // "Acompanhante 2" in columns 6 and 7.
                for (int i = 0; i < list.ElementAt(0).Evento.NumeroAcompanhantes; i++)
                {
                    ICell celAcompanhante = headerRow.CreateCell(column);
                    celAcompanhante.SetCellValue("Acompanhante " + count);
                    sheet.AutoSizeColumn(column);
                    celAcompanhante.CellStyle = workbook.CreateCellStyle();
                    celAcompanhante.CellStyle.SetFont(fontBold);
                    count++;
                    column++;
                }

                int rowNumber = 1;

                // Copies the list into temp and walks it by index.
                List<SgunModels.Models.InscricaoModel> temp = list.ToList();
                int tempCount = temp.Count();
                for (int j = 0; j < tempCount; j++)
                {
                    SgunModels.Models.InscricaoModel insc = temp[j];
                    IRow dataRow = sheet.CreateRow(rowNumber++);
                    dataRow.CreateCell(0).SetCellValue(insc.Evento.Descricao);
                    // AutoSizeColumn runs after every cell of every row, so each column is
                    // re-measured as the data grows.
                    sheet.AutoSizeColumn(0);

                    dataRow.CreateCell(1).SetCellValue(insc.UsuarioEvento.LoginUsuario);
                    sheet.AutoSizeColumn(1);

                    dataRow.CreateCell(2).SetCellValue(insc.UsuarioEvento.Nome);
                    sheet.AutoSizeColumn(2);

                    dataRow.CreateCell(3).SetCellValue(insc.UsuarioEvento.Email);
                    sheet.AutoSizeColumn(3);


                    // Formats the phone as "(DDD) number"; for example, DDD "11" and number
                    // "912345678" become "(11) 912345678".
                    dataRow.CreateCell(4).SetCellValue(string.Format("({0}) {1}", insc.UsuarioEvento.TelefoneDDD, insc.UsuarioEvento.TelefoneNumero));
                    sheet.AutoSizeColumn(4);

                    // A StatusCobranca of 3 is shown as "Pago", and every other value, including
                    // 0, as "Não Pago".
                    dataRow.CreateCell(5).SetCellValue(insc.StatusCobranca == 3 ? "Pago" : "Não Pago");
                    sheet.AutoSizeColumn(5);

                    int acompColumn = 6;
                    // Companion names fill columns from 6 onward in the order of
                    // insc.Acompanhantes, regardless of how many companion header columns were
                    // created.
                    foreach (AcompanhanteModel ac in insc.Acompanhantes)
                    {
                        dataRow.CreateCell(acompColumn).SetCellValue(ac.Nome);
                        sheet.AutoSizeColumn(acompColumn);
                        acompColumn++;
                    }
                }
            }

            var stream = new MemoryStream();
            workbook.Write(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Flags users with no address and, for each address, missing fields or a CEP that is too
        /// short or not all digits. Each finding is added as a separate copied entry, so one user
        /// can produce several rows. An empty query, or one with 65536 or more rows, returns a
        /// workbook with only the empty sheet.
        /// </summary>
        public byte[] ExportProblemasEndereco(IQueryable<UserProblemModel> query)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Problemas");

            if (query.Any() && query.Count() < 65536)
            {
                List<UserProblemModel> finalList = new List<UserProblemModel>();
                IRow headerRow = sheet.CreateRow(0);
                headerRow.CreateCell(0).SetCellValue("Login");
                sheet.AutoSizeColumn(0);
                headerRow.CreateCell(1).SetCellValue("Nome");
                sheet.AutoSizeColumn(1);
                headerRow.CreateCell(2).SetCellValue("Problema");
                sheet.AutoSizeColumn(2);

                int rowNumber = 1;


                List<UserProblemModel> tempList = query.ToList();
                // The pattern is anchored, so the whole CEP must consist of one or more digits
                // 0-9; "01310-100" fails because of the hyphen.
                Regex rgx = new Regex(@"^[0-9]+$");

                int count = tempList.Count();

                for (int i = 0; i < count; i++)
                {
                    // A user with a null or empty address list is added once with this message,
                    // and it has no addresses to check.
                    if ((tempList[i].ListEndereco == null) || (tempList[i].ListEndereco.Count == 0))
                    {
                        tempList[i].Problem = "Não foi cadastrado nenhum endereço para este usuário";
                        finalList.Add(tempList[i]);
                    }
                    else
                    {
                        foreach (var endereco in tempList[i].ListEndereco)
                        {
                            // problem collects the names of empty fields: Logradouro with no
                            // prefix, and every other field prefixed with '/'.
                            string problem = string.Empty;
                            try
                            {
                                problem += (string.IsNullOrEmpty(endereco.Logradouro)) ? "Logradouro" : "";
                                problem += (string.IsNullOrEmpty(endereco.Bairro)) ? "/Bairro" : "";
                                problem += (string.IsNullOrEmpty(endereco.Cidade)) ? "/Cidade" : "";
                                problem += (string.IsNullOrEmpty(endereco.Estado)) ? "/Estado" : "";
                                problem += (string.IsNullOrEmpty(endereco.Pais)) ? "/Pais" : "";
                                problem += (string.IsNullOrEmpty(endereco.Cep)) ? "/Cep" : "";
                                problem += (string.IsNullOrEmpty(endereco.Numero)) ? "/Numero" : "";

                                if (!string.IsNullOrEmpty(problem))
                                {
                                    // When Logradouro is filled, the list starts with '/', which
                                    // is stripped. For example, an empty Bairro and Cep give
                                    // "/Bairro/Cep", which is reported as "Bairro/Cep não está
                                    // cadastrado".
                                    if (problem.ToCharArray()[0].ToString() == "/")
                                    {
                                        problem = problem.Substring(1);
                                    }
                                    AdicionarProblema(finalList, tempList[i], problem + " não está cadastrado");
                                }
                                else if (endereco.Cep == null)
                                {
                                    AdicionarProblema(finalList, tempList[i], "CEP não está cadastrado");
                                }
                                else if (endereco.Cep.Length < 8)
                                {
                                    AdicionarProblema(finalList, tempList[i], "CEP com poucos dígitos");
                                }
                                else if (!rgx.IsMatch(endereco.Cep))
                                {
                                    AdicionarProblema(finalList, tempList[i], "Deve ter somente números no campo 'CEP'");
                                }
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }

                }
                foreach (var item in finalList)
                {
                    IRow dataGrow = sheet.CreateRow(rowNumber++);
                    dataGrow.CreateCell(0).SetCellValue(item.Login);
                    dataGrow.CreateCell(1).SetCellValue(item.Nome);
                    dataGrow.CreateCell(2).SetCellValue(item.Problem);
                }
            }

            var stream = new MemoryStream();
            workbook.Write(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// For phones, a null or empty list flags the user once. Otherwise each phone can add up to
        /// two entries: one for a non-numeric DDD and one for its number.
        /// </summary>
        public byte[] ExportProblemasTelefone(IQueryable<UserProblemModel> query)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Problemas");

            if (query.Any() && query.Count() < 65536)
            {
                List<UserProblemModel> finalList = new List<UserProblemModel>();
                IRow headerRow = sheet.CreateRow(0);
                headerRow.CreateCell(0).SetCellValue("Login");
                sheet.AutoSizeColumn(0);

                headerRow.CreateCell(1).SetCellValue("Nome");
                sheet.AutoSizeColumn(1);

                headerRow.CreateCell(2).SetCellValue("Problema");
                sheet.AutoSizeColumn(2);

                int rowNumber = 1;

                List<UserProblemModel> tempList = query.ToList();
                Regex rgx = new Regex(@"^[0-9]+$");

                int count = tempList.Count();

                for (int i = 0; i < count; i++)
                {
                    if ((tempList[i].ListTelefone == null) || (tempList[i].ListTelefone.Count == 0))
                    {
                        tempList[i].Problem = "Não foi cadastrado nenhum telefone para este usuário";
                        finalList.Add(tempList[i]);
                    }
                    else
                    {
                        foreach (var telefone in tempList[i].ListTelefone)
                        {
                            try
                            {
                                // An empty DDD is not reported; only a non-empty DDD containing a
                                // non-digit character is.
                                if (!string.IsNullOrEmpty(telefone.TelefoneDDD))
                                {
                                    if (!rgx.IsMatch(telefone.TelefoneDDD))
                                    {
                                        AdicionarProblema(finalList, tempList[i], "Deve ter somente números no campo 'DDD''");
                                    }
                                }
                                if (!string.IsNullOrEmpty(telefone.Numero))
                                {
                                    // Tipo 1 numbers need at least 9 characters and Tipo 0 numbers
                                    // at least 8, while other Tipo values skip the length checks.
                                    // The digits-only test runs only after the length check
                                    // passes; for example, Tipo 0 "1234-567" has 8 characters and
                                    // fails on the hyphen.
                                    if (telefone.Tipo == 1 && telefone.Numero.Length < 9)
                                    {
                                        AdicionarProblema(finalList, tempList[i], "Número do celular com poucos caracteres");
                                    }
                                    else if (telefone.Tipo == 0 && telefone.Numero.Length < 8)
                                    {
                                        AdicionarProblema(finalList, tempList[i], "Número do telefone com poucos caracteres");
                                    }
                                    else if ((!rgx.IsMatch(telefone.Numero)))
                                    {
                                        AdicionarProblema(finalList, tempList[i], "Deve ter somente números no campo 'Número'");
                                    }
                                }
                                else if (string.IsNullOrEmpty(telefone.Numero))
                                {
                                    AdicionarProblema(finalList, tempList[i], "Número do telefone não pode ser vazio");
                                }
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }

                }
                foreach (var item in finalList) //Percorre os não aprovados para preencher no excel o nome e o motivo da reprova
                {
                    IRow dataGrow = sheet.CreateRow(rowNumber++);
                    dataGrow.CreateCell(0).SetCellValue(item.Login);
                    dataGrow.CreateCell(1).SetCellValue(item.Nome);
                    dataGrow.CreateCell(2).SetCellValue(item.Problem);
                }
            }

            var stream = new MemoryStream();
            workbook.Write(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// For emails, a null or empty list flags the user once. Otherwise each email with an empty
        /// Descricao, or one the pattern rejects, adds its own entry.
        /// </summary>
        public byte[] ExportProblemasEmail(IQueryable<UserProblemModel> query)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Problemas");

            if (query.Any() && query.Count() < 65536)
            {
                List<UserProblemModel> finalList = new List<UserProblemModel>();
                IRow headerRow = sheet.CreateRow(0);
                headerRow.CreateCell(0).SetCellValue("Login");
                sheet.AutoSizeColumn(0);
                headerRow.CreateCell(1).SetCellValue("Nome");
                sheet.AutoSizeColumn(1);

                headerRow.CreateCell(2).SetCellValue("Problema");
                sheet.AutoSizeColumn(2);

                int rowNumber = 1;

                List<UserProblemModel> tempList = query.ToList();
                Regex rgx = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");

                int count = tempList.Count();

                for (int i = 0; i < count; i++)
                {
                    if ((tempList[i].ListEmail == null) || (tempList[i].ListEmail.Count == 0))
                    {
                        tempList[i].Problem = "Não foi cadastrado nenhum email para este usuário";
                        finalList.Add(tempList[i]);
                    }
                    else
                    {
                        foreach (var email in tempList[i].ListEmail)
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(email.Descricao))
                                {
                                    AdicionarProblema(finalList, tempList[i], "Email não está cadastrado");
                                }
                                else if (!rgx.IsMatch(email.Descricao))
                                {
                                    AdicionarProblema(finalList, tempList[i], "Email não está cadastrado corretamente");
                                }
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }

                }
                foreach (var item in finalList) //Percorre os não aprovados para preencher no excel o nome e o motivo da reprova
                {
                    IRow dataGrow = sheet.CreateRow(rowNumber++);
                    dataGrow.CreateCell(0).SetCellValue(item.Login);
                    dataGrow.CreateCell(1).SetCellValue(item.Nome);
                    dataGrow.CreateCell(2).SetCellValue(item.Problem);
                }
            }

            var stream = new MemoryStream();
            workbook.Write(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Adds a new UserProblemModel that copies only Id, Nome and Login and carries the given
        /// text. The source user is left unchanged, so it can be listed once per problem.
        /// </summary>
        private static void AdicionarProblema(List<UserProblemModel> finalList, UserProblemModel usuario, string problema)
        {
            finalList.Add(new UserProblemModel { Id = usuario.Id, Nome = usuario.Nome, Login = usuario.Login, Problem = problema });
        }

        /// <summary>
        /// Counts mismatched characters position by position over the shorter length, then adds the
        /// length difference, without realigning shifted text. For example, "abc" vs "abd" gives 1,
        /// "abc" vs "abcde" gives 0 + 2 = 2, and "abc" vs "xabc" gives 3 + 1 = 4. A null argument
        /// throws when Length is read.
        /// </summary>
        public static int DiferenceStrings(string s1, string s2)
        {
            int distance = 0;
            int len1 = s1.Length;
            int len2 = s2.Length;
            for (int i = 0; i < len1 && i < len2; i++)
            {
                if (s1[i] != s2[i])
                {
                    distance++;
                }
            }

            return distance + Math.Abs(len1 - len2);
        }
    }
}
