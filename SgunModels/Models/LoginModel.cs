/*
 * A user name and password, a LoginByAdmin flag, a coupon code string and an integer
 * CategoriaResidente code.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class LoginModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool LoginByAdmin { get; set; }
        public string CupomCode { get; set; }
        public int CategoriaResidente { get; set; }
    }
}
