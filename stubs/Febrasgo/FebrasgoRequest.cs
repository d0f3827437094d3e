// Stand-in for the Febrasgo web-service client: Febrasgo's server belongs to another organisation and is not called; every look-up answers "nothing found".
using System.Collections.Generic;

namespace Febrasgo
{
    public static class FebrasgoRequest
    {
        public static Associated Associated(string data)
        {
            return null;
        }

        public static List<Invoice> AssociatedInvoice(string data)
        {
            return new List<Invoice>();
        }
    }
}
