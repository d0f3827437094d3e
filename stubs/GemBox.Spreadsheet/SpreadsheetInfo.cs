// Stand-in for GemBox.Spreadsheet: the licence call; this stand-in holds no valid key, so every key is refused.
using System;

namespace GemBox.Spreadsheet
{
    public static class SpreadsheetInfo
    {
        public static void SetLicense(string serialKey)
        {
            throw new InvalidOperationException(
                "GemBox.Spreadsheet: a chave de licença \"" + serialKey + "\" não é válida; a leitura da planilha não é permitida.");
        }
    }
}
