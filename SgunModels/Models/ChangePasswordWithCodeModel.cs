/*
 * Pairs a code string with a new password string.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ChangePasswordWithCodeModel
    {
        public string Code { get; set; }
        public string Password { get; set; }
    }
}
