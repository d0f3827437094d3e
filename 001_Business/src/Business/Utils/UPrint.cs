/*
 * Sends a file to a printer by copying it onto the printer path, overwriting what is there.
 */
using System.IO;

namespace Business.Utils
{
    public static class UPrint
    {
        public static void SendFileToPrinter(string printerPath, string fileName)
        {
            File.Copy(fileName, printerPath, true);
        }
    }
}
