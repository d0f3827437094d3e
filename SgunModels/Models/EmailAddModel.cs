/*
 * Pairs one user id with a list of EmailModel entries, which is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EmailAddModel
    {
        public int UserID { get; set; }
        public List<EmailModel> Emails { get; set; }
    }
}
