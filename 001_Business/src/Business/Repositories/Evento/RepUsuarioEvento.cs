/*
 * Loads event registrations by id or by login, and checks a registration before saving. Each
 * failed field rule becomes a message on UError, and IsInvalid reports whether UError now holds
 * errors.
 */
using Business.Utils;
using Data;
using Data.Entities.Evento;
using System.Collections.Generic;
using System.Linq;
using TNValidate;

namespace Business
{
    public class RepUsuarioEvento : Repositories.GenericRepository<UsuarioEvento>
    {
        /// <summary>
        /// Built once with Portuguese messages and reused by each IsInvalid call on this instance.
        /// </summary>
        private Validator Validator;

        public RepUsuarioEvento(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public UsuarioEvento GetUsuarioEventoById(int usuarioEventoId)
        {
            return Single(x => x.Id == usuarioEventoId);
        }

        public List<UsuarioEvento> GetUsuarioEventoByLogin(string login)
        {
            return Where(x => x.LoginUsuario == login).ToList();
        }

        /// <summary>
        /// Returns true when invalid. The category must be non-zero, and the login, name and badge
        /// name must be non-empty. The result comes from UError.HasErrors(), not from the
        /// validator.
        /// </summary>
        public override bool IsInvalid(UsuarioEvento usuarioEvento)
        {
            Validator.That(usuarioEvento.CategoriaAssociado, "CategoriaAssociado").Not().IsZero();
            Validator.That(usuarioEvento.LoginUsuario, "LoginUsuario").Not().IsEmpty("O CPF, CNPJ ou Passaporte do usuário é obrigatório.");
            Validator.That(usuarioEvento.Nome, "Nome").Not().IsEmpty("O nome do usuário é obrigatório.");
            Validator.That(usuarioEvento.NomeCracha, "NomeCracha").Not().IsEmpty("O nome do cracha é obrigatório.");

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }
            return UError.HasErrors();
        }
    }
}
