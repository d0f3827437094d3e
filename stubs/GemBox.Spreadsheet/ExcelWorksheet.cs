// Stand-in for GemBox.Spreadsheet: a worksheet, its rows and cells, copied out of the NPOI sheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace GemBox.Spreadsheet
{
    public class ExcelWorksheet
    {
        private readonly List<ExcelRow> rows = new List<ExcelRow>();

        internal ExcelWorksheet(ISheet sheet)
        {
            Name = sheet.SheetName;
            for (int r = 0; r <= sheet.LastRowNum; r++)
            {
                rows.Add(new ExcelRow(sheet.GetRow(r)));
            }
        }

        public string Name { get; private set; }

        public IEnumerable<ExcelRow> Rows
        {
            get { return rows; }
        }
    }

    public class ExcelRow
    {
        private readonly Dictionary<int, ExcelCell> cells = new Dictionary<int, ExcelCell>();

        internal ExcelRow(IRow row)
        {
            Cells = new ExcelCellCollection(this);
            if (row == null)
            {
                return;
            }
            foreach (ICell cell in row.Cells)
            {
                cells[cell.ColumnIndex] = new ExcelCell(ReadValue(cell, cell.CellType));
            }
        }

        public ExcelCellCollection Cells { get; private set; }

        internal ExcelCell GetCell(int column)
        {
            ExcelCell cell;
            return cells.TryGetValue(column, out cell) ? cell : new ExcelCell(null);
        }

        private static object ReadValue(ICell cell, CellType type)
        {
            switch (type)
            {
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell))
                    {
                        return cell.DateCellValue;
                    }
                    return cell.NumericCellValue;
                case CellType.String:
                    string text = cell.StringCellValue;
                    return string.IsNullOrEmpty(text) ? null : text;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                case CellType.Formula:
                    return ReadValue(cell, cell.CachedFormulaResultType);
                default:
                    return null;
            }
        }
    }

    public class ExcelCellCollection
    {
        private readonly ExcelRow row;

        internal ExcelCellCollection(ExcelRow row)
        {
            this.row = row;
        }

        /// <summary>
        /// Only a column-letter indexer exists here. GemBox.Spreadsheet also indexes a row's cells
        /// by a zero-based int.
        /// </summary>
        public ExcelCell this[string columnName]
        {
            get { return row.GetCell(CellReference.ConvertColStringToIndex(columnName)); }
        }
    }

    public class ExcelCell
    {
        internal ExcelCell(object value)
        {
            Value = value;
        }

        /// <summary>
        /// Value is read-only here. In GemBox.Spreadsheet, Value has a public setter that is used
        /// to write cells.
        /// </summary>
        public object Value { get; private set; }

        public string StringValue
        {
            get
            {
                if (Value == null)
                {
                    return string.Empty;
                }
                if (Value is double)
                {
                    return ((double)Value).ToString("R", CultureInfo.InvariantCulture);
                }
                if (Value is DateTime)
                {
                    return ((DateTime)Value).ToString(CultureInfo.CurrentCulture);
                }
                return Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }

        public int IntValue
        {
            get
            {
                if (Value is string)
                {
                    return int.Parse(((string)Value).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                return Convert.ToInt32(Value, CultureInfo.InvariantCulture);
            }
        }

        public DateTime DateTimeValue
        {
            get
            {
                if (Value is DateTime)
                {
                    return (DateTime)Value;
                }
                if (Value is double)
                {
                    return DateUtil.GetJavaDate((double)Value);
                }
                if (Value is string)
                {
                    return DateTime.Parse((string)Value, CultureInfo.CurrentCulture);
                }
                throw new InvalidCastException("A célula não contém uma data.");
            }
        }
    }
}
