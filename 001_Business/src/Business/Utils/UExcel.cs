/*
 * Builds legacy .xls workbooks with NPOI: three overloads share one layout (header row, then one
 * row per item), and a fourth writes a fixed three-column list. The first overload takes column
 * names and values from the element type's public properties and saves to disk. The second uses
 * caller-supplied headers with reflected values and streams the file to the HTTP response. The
 * third reads each row as an object array and picks the cell kind from each value's runtime type.
 * In every method the row-count check runs first, so nothing is written when it fails.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;

namespace Business.Utils
{
    public partial class UExcel
    {
        /// <summary>
        /// Uses the runtime element type of the array, not its declared type, so any typed array
        /// works. Its headers are the property names themselves. Nothing is written and nothing is
        /// reported when the array holds 65536 or more items.
        /// </summary>
        public void ExportExcel(string path, string nomeArq, System.Array lista)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            // Year, month and day are joined without zero padding, so month 3 and day 5 add "35"
            // to the name. Because nomeArq is appended, the result can exceed Excel's sheet-name
            // rules, and CreateSafeSheetName adjusts it to fit.
            ISheet workbookSheet = workbook.CreateSheet(NPOI.SS.Util.WorkbookUtil.CreateSafeSheetName(string.Format("{0}{1}{2}-{3}", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, nomeArq)));
            ICellStyle dateStyle = workbook.CreateCellStyle();
            dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("dd/MM/yyyy");
            // An .xls sheet holds at most 65536 rows, and the header takes one, so 65535 items is
            // the most that fits.
            if (lista.Length < 65536)
            {
                PropertyInfo[] propertyInfos = lista.GetType().GetElementType().GetProperties();

                IRow workbookRow = workbookSheet.CreateRow(0);

                for (int i = 0; i < propertyInfos.Length; i++)
                {
                    // Header cell i and value cell i both come from propertyInfos[i], so columns
                    // follow the order reflection returns.
                    workbookRow.CreateCell(i).SetCellValue(propertyInfos[i].Name);
                    // Columns are auto-sized here, while only the header cell exists, so the width
                    // fits the property name.
                    workbookSheet.AutoSizeColumn(i);
                }

                int row = 1;
                for (int i = 0; i < lista.Length; i++)
                {
                    IRow excelRow = workbookSheet.CreateRow(row++);
                    object itemList = lista.GetValue(i);
                    for (int iProp = 0; iProp < propertyInfos.Length; iProp++)
                    {
                        // The match is on the type's simple name. A DateTime? property has the
                        // name "Nullable`1" and falls through to the text branch, and the same
                        // happens for int?, decimal? and double?.
                        if (propertyInfos[iProp].PropertyType.Name == "DateTime")
                        {
                            ICell cell = excelRow.CreateCell(iProp);
                            // A null here becomes DateTime.MinValue instead of an empty cell.
                            cell.SetCellValue(propertyInfos[iProp].GetValue(itemList, null) == null ? DateTime.MinValue : Convert.ToDateTime(propertyInfos[iProp].GetValue(itemList, null)));
                            cell.CellStyle = dateStyle;
                        }
                        else if (propertyInfos[iProp].PropertyType.Name == "Int32")
                        {
                            excelRow.CreateCell(iProp).SetCellValue(propertyInfos[iProp].GetValue(itemList, null) == null ? 0 : Convert.ToInt32(propertyInfos[iProp].GetValue(itemList, null)));
                        }
                        else if (propertyInfos[iProp].PropertyType.Name == "Decimal" || propertyInfos[iProp].PropertyType.Name == "Double")
                        {
                            // Decimal values are converted to double because NPOI numeric cells
                            // store doubles.
                            excelRow.CreateCell(iProp).SetCellValue(propertyInfos[iProp].GetValue(itemList, null) == null ? 0 : Convert.ToDouble(propertyInfos[iProp].GetValue(itemList, null)));
                        }
                        else
                        {
                            // Text is the fallback for every other type. ToString runs only after
                            // the null check, and a null becomes an empty string.
                            excelRow.CreateCell(iProp).SetCellValue(propertyInfos[iProp].GetValue(itemList, null) == null ? string.Empty : propertyInfos[iProp].GetValue(itemList, null).ToString());
                        }
                    }
                }

                // The file goes to path + "/" + nomeArq with no extension added, and
                // FileMode.Create overwrites any existing file.
                using (FileStream x = new FileStream(string.Format("{0}{1}{2}", path, "/", nomeArq), FileMode.Create))
                {
                    workbook.Write(x);
                }
            }
        }

        /// <summary>
        /// The header text comes from excelTable.Header, but the values come from the properties of
        /// Lista's element type. The two lengths are independent, so Header[i] labels whatever
        /// property lands at index i.
        /// </summary>
        public void ExportExcel(HttpContext context, string nomeArq, ExcelTable excelTable)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet workbookSheet = workbook.CreateSheet();
            ICellStyle dateStyle = workbook.CreateCellStyle();
            dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("dd/MM/yyyy");
            // Same row limit as the file overload: 65535 data rows plus the header. Above that,
            // the response is left untouched.
            if (excelTable.Lista.Length < 65536)
            {
                PropertyInfo[] propertyInfos = excelTable.Lista.GetType().GetElementType().GetProperties();

                IRow workbookRow = workbookSheet.CreateRow(0);

                for (int i = 0; i < excelTable.Header.Length; i++)
                {
                    workbookRow.CreateCell(i).SetCellValue(excelTable.Header[i]);
                    workbookSheet.AutoSizeColumn(i);
                }

                int row = 1;
                for (int i = 0; i < excelTable.Lista.Length; i++)
                {
                    IRow excelRow = workbookSheet.CreateRow(row++);
                    object itemList = excelTable.Lista.GetValue(i);
                    for (int iProp = 0; iProp < propertyInfos.Length; iProp++)
                    {
                        if (propertyInfos[iProp].PropertyType.Name == "DateTime")
                        {
                            ICell cell = excelRow.CreateCell(iProp);
                            cell.SetCellValue(propertyInfos[iProp].GetValue(itemList, null) == null ? DateTime.MinValue : Convert.ToDateTime(propertyInfos[iProp].GetValue(itemList, null)));
                            cell.CellStyle = dateStyle;
                        }
                        else if (propertyInfos[iProp].PropertyType.Name == "Int32")
                        {
                            excelRow.CreateCell(iProp).SetCellValue(propertyInfos[iProp].GetValue(itemList, null) == null ? 0 : Convert.ToInt32(propertyInfos[iProp].GetValue(itemList, null)));
                        }
                        else if (propertyInfos[iProp].PropertyType.Name == "Decimal" || propertyInfos[iProp].PropertyType.Name == "Double")
                        {
                            excelRow.CreateCell(iProp).SetCellValue(propertyInfos[iProp].GetValue(itemList, null) == null ? 0 : Convert.ToDouble(propertyInfos[iProp].GetValue(itemList, null)));
                        }
                        else
                        {
                            excelRow.CreateCell(iProp).SetCellValue(propertyInfos[iProp].GetValue(itemList, null) == null ? string.Empty : propertyInfos[iProp].GetValue(itemList, null).ToString());
                        }
                    }
                }

                // The workbook is serialized to memory first so the whole file can be sent as one
                // binary body.
                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);

                // Clear discards any output buffered earlier, so the response carries only the
                // spreadsheet.
                context.Response.Clear();
                context.Response.Charset = "ISO-8859-1";
                context.Response.ContentType = "application/vnd.ms-excel";
                // The download name is nomeArq plus ".xls".
                context.Response.AddHeader("content-disposition", "attachment;filename=" + nomeArq + ".xls");
                context.Response.BinaryWrite(ms.ToArray());
                // Ends the request, so code placed after this call in the same request does not
                // run.
                context.Response.End();
            }
        }

        /// <summary>
        /// Each row is an object array, and the type of each cell is chosen from the value's
        /// runtime type rather than from a declared property. Rows may differ in length, since the
        /// inner loop runs to each row's own Length.
        /// </summary>
        public void ExportExcel(HttpContext context, string nomeArq, DynamicExcelTable excelTable)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet workbookSheet = workbook.CreateSheet();
            ICellStyle dateStyle = workbook.CreateCellStyle();
            dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("dd/MM/yyyy");
            if (excelTable.Lista.Count < 65536)
            {
                IRow workbookRow = workbookSheet.CreateRow(0);

                for (int i = 0; i < excelTable.Header.Length; i++)
                {
                    workbookRow.CreateCell(i).SetCellValue(excelTable.Header[i]);
                    workbookSheet.AutoSizeColumn(i);
                }

                int row = 1;
                for (int i = 0; i < excelTable.Lista.Count; i++)
                {
                    IRow excelRow = workbookSheet.CreateRow(row++);
                    object[] itemList = excelTable.Lista[i];
                    for (int iProp = 0; iProp < itemList.Length; iProp++)
                    {
                        // A null value has no runtime type to switch on, so it becomes an empty
                        // text cell.
                        if (itemList[iProp] != null)
                        {
                            switch (itemList[iProp].GetType().Name)
                            {
                                case "DateTime":
                                    ICell cell = excelRow.CreateCell(iProp);
                                    // The value goes through ToString and Convert.ToDateTime and
                                    // is stored as a short-date string, so this cell holds text
                                    // even though the date style is applied.
                                    cell.SetCellValue(Convert.ToDateTime(itemList[iProp].ToString()).ToShortDateString());
                                    cell.CellStyle = dateStyle;
                                    break;
                                case "Int32":
                                    excelRow.CreateCell(iProp).SetCellValue(Convert.ToInt32(itemList[iProp]));
                                    break;
                                case "Decimal":
                                // Decimal and Double share one case because both are written as a
                                // double numeric cell.
                                case "Double":
                                    excelRow.CreateCell(iProp).SetCellValue(Convert.ToDouble(itemList[iProp]));
                                    break;
                                default:
                                    excelRow.CreateCell(iProp).SetCellValue(itemList[iProp].ToString());
                                    break;
                            }
                        }
                        else
                        { excelRow.CreateCell(iProp).SetCellValue(string.Empty); }
                    }
                }

                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);

                context.Response.Clear();
                context.Response.Charset = "ISO-8859-1";
                context.Response.ContentType = "application/vnd.ms-excel";
                context.Response.AddHeader("content-disposition", "attachment;filename=" + nomeArq + ".xls");
                context.Response.BinaryWrite(ms.ToArray());
                context.Response.End();
            }
        }

        /// <summary>
        /// Writes login, name and the reason for not enrolling into three fixed columns, and
        /// returns the .xls bytes for the caller to store or send.
        /// </summary>
        public byte[] ExportNaoInscritos(List<InscritoModel> naoInscritos)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet workbookSheet = workbook.CreateSheet();
            // Same 65535-item limit as the other methods. When it is exceeded, the method returns
            // null instead of bytes, so callers must check for null.
            if (naoInscritos.Count < 65536)
            {
                IRow workbookRow = workbookSheet.CreateRow(0);
                workbookRow.CreateCell(0).SetCellValue("Login");
                // Auto-sizing happens before any data rows exist, so widths fit the header labels
                // only.
                workbookSheet.AutoSizeColumn(0);
                workbookRow.CreateCell(1).SetCellValue("Nome");
                workbookSheet.AutoSizeColumn(1);
                workbookRow.CreateCell(2).SetCellValue("Motivo");
                workbookSheet.AutoSizeColumn(2);

                int row = 1;
                foreach (InscritoModel inscrito in naoInscritos)
                {
                    IRow excelRow = workbookSheet.CreateRow(row++);

                    excelRow.CreateCell(0).SetCellValue(inscrito.UsuarioLogin);
                    excelRow.CreateCell(1).SetCellValue(inscrito.UsuarioNome);
                    excelRow.CreateCell(2).SetCellValue(inscrito.MotivoNaoInscrito);
                }

                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);

                // ToArray copies the stream's contents into a new byte array sized to the written
                // length.
                return ms.ToArray();
            }

            return null;
        }
    }
}
