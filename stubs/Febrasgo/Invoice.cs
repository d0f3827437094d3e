// Stand-in for the Febrasgo web-service client: an associate's annual-dues invoice as the Febrasgo API describes it.
using System;

namespace Febrasgo
{
    public class Invoice
    {
        public int year { get; set; }

        public PaidValue paid_value { get; set; }

        public DateTime? occurrence_date { get; set; }
    }

    public class PaidValue
    {
        public decimal[] total { get; set; }
    }
}
