/*
 * Password change request with the user's id and name, the old and new passwords, an admin flag
 * and the logged-in user id.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ChangePasswordModel
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public bool IsAdmin { get; set; }
        public int UsuarioLogadoId { get; set; }
    }
}
