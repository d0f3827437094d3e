// Stand-in for GemBox.Spreadsheet: a workbook read through NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;

namespace GemBox.Spreadsheet
{
    public class ExcelFile
    {
        private ExcelFile(IWorkbook workbook)
        {
            var sheets = new List<ExcelWorksheet>();
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                sheets.Add(new ExcelWorksheet(workbook.GetSheetAt(i)));
            }
            Worksheets = new ExcelWorksheetCollection(sheets);
        }

        public ExcelWorksheetCollection Worksheets { get; private set; }

        public static ExcelFile Load(Stream stream, LoadOptions options)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            // options is ignored: NPOI's WorkbookFactory picks the format from the stream's
            // content, while GemBox reads the format that the options name.
            using (IWorkbook workbook = WorkbookFactory.Create(stream))
            {
                return new ExcelFile(workbook);
            }
        }
    }

    public class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly List<ExcelWorksheet> sheets;

        internal ExcelWorksheetCollection(List<ExcelWorksheet> sheets)
        {
            this.sheets = sheets;
        }

        public ExcelWorksheet this[string name]
        {
            get { return sheets.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<ExcelWorksheet> GetEnumerator()
        {
            return sheets.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
