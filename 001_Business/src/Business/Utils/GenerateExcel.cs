/*
 * Writes a list of objects to an .xlsx file with NPOI. The file has one bold, grey, bordered
 * header row built from the properties of obj's runtime type, then one row of typed cells per
 * item. It is saved under localPath, which is created when missing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Business.Utils
{
    public class GenerateExcel<T> where T : class
    {
        public void Create(List<T> data, T obj, string localPath, string fileName, int maxTextSize = 26)
        {
            if (!Directory.Exists(localPath))
            {
                Directory.CreateDirectory(localPath);
            }

            // Columns come from obj's actual type, not from T, so every item in data must be of
            // that type for GetValue below to succeed.
            PropertyInfo[] props = obj.GetType().GetProperties();
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");

            ICellStyle headerStyle = workbook.CreateCellStyle();
            IFont bold = workbook.CreateFont();
            bold.IsBold = true;
            headerStyle.SetFont(bold);
            headerStyle.BorderTop = headerStyle.BorderBottom = headerStyle.BorderLeft = headerStyle.BorderRight = BorderStyle.Thin;
            headerStyle.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.Grey25Percent.Index;
            headerStyle.FillPattern = FillPattern.SolidForeground;

            ICellStyle dateStyle = workbook.CreateCellStyle();
            dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("dd/mm/yyyy");

            IRow header = sheet.CreateRow(0);
            for (int j = 0; j < props.Length; j++)
            {
                // The header text is the property's Description attribute when present, otherwise
                // its name.
                var description = props[j].GetCustomAttributes(typeof(DescriptionAttribute), true).OfType<DescriptionAttribute>().FirstOrDefault();
                ICell cell = header.CreateCell(j);
                cell.SetCellValue(description != null ? description.Description : props[j].Name);
                cell.CellStyle = headerStyle;
                // Widths are in 1/256 of a character, so the default 26 gives columns about 26
                // characters wide.
                sheet.SetColumnWidth(j, maxTextSize * 256);
            }

            for (int i = 0; i < data.Count; i++)
            {
                // Data rows start at index 1, below the header.
                IRow row = sheet.CreateRow(i + 1);
                for (int j = 0; j < props.Length; j++)
                {
                    object value = props[j].GetValue(data[i]);
                    ICell cell = row.CreateCell(j);
                    if (value == null)
                    {
                        // A null value leaves the cell created but empty.
                        continue;
                    }
                    if (value is DateTime)
                    {
                        cell.SetCellValue((DateTime)value);
                        cell.CellStyle = dateStyle;
                    }
                    else if (value is int || value is long || value is short || value is decimal || value is double || value is float)
                    {
                        // Each listed numeric type is stored as a double, so the sheet treats it
                        // as a number.
                        cell.SetCellValue(Convert.ToDouble(value));
                    }
                    else if (value is IEnumerable<string>)
                    {
                        // A plain string is not an IEnumerable<string> and reaches ToString below.
                        // String lists are joined with commas, so "a" and "b" give "a,b".
                        cell.SetCellValue(string.Join(",", (IEnumerable<string>)value));
                    }
                    else
                    {
                        cell.SetCellValue(value.ToString());
                    }
                }
            }

            // FileMode.Create overwrites any existing file with the same name.
            using (var stream = new FileStream(Path.Combine(localPath, fileName), FileMode.Create, FileAccess.Write))
            {
                workbook.Write(stream);
            }
        }
    }
}
