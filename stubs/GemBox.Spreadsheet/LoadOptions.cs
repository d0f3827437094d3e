// Stand-in for GemBox.Spreadsheet: how a workbook stream is to be read.
namespace GemBox.Spreadsheet
{
    public class LoadOptions
    {
        private LoadOptions()
        {
        }

        public static LoadOptions XlsxDefault
        {
            get { return new LoadOptions(); }
        }
    }
}
