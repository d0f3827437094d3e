/*
 * Stores per-user navigation profile data under a key made of IdUsuario, Grupo and Identificador.
 * IsInvalid requires all three parts, SavePerfilNavegacao inserts or updates by that key, and
 * ObterLista reads every record that matches it.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities;
using TNValidate;

namespace Business
{
    public class RepPerfilNavegacao : GenericRepository<PerfilNavegacao>
    {
        public RepPerfilNavegacao(SgunEntities context) : base(context)
        {
        }

        public override bool IsInvalid(PerfilNavegacao perfilNavegacao)
        {
            // A new Validator is made per call, so its messages never carry over between calls.
            // IdUsuario must be non-zero and both strings non-empty.
            var validator = new Validator(ValidationLanguageEnum.Portuguese);
            validator.That(perfilNavegacao.IdUsuario, "IdUsuario").Not().IsZero();
            validator.That(perfilNavegacao.Identificador, "Identificador").Not().IsEmpty();
            validator.That(perfilNavegacao.Grupo, "Grupo").Not().IsEmpty();

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

        /// <summary>
        /// Cria um novo perfil de navegação ou atualiza caso ele já exista para o IdUsuario,Grupo e Identificador
        /// </summary>
        public void SavePerfilNavegacao(PerfilNavegacao perfilNavegacao)
        {
            // SingleOrDefault yields null when no row has this key and throws if more than one
            // does, so the key is expected to be unique.
            var item = Where(x => x.IdUsuario == perfilNavegacao.IdUsuario
                                  && x.Grupo == perfilNavegacao.Grupo
                                  && x.Identificador == perfilNavegacao.Identificador).SingleOrDefault();
            if (item != null)
            {
                // On a match, only Dados is copied onto the stored row. The argument's other
                // fields are ignored, and the argument itself is not attached.
                item.Dados = perfilNavegacao.Dados;
                Update(item);
            }
            else
            {
                Add(perfilNavegacao);
            }
        }

        /// <summary>
        /// Uses the same three-part key as SavePerfilNavegacao but returns a list, which is empty
        /// when nothing matches.
        /// </summary>
        public List<PerfilNavegacao> ObterLista(PerfilNavegacao perfilNavegacao)
        {
            var model =
                Where(p =>
                    p.IdUsuario == perfilNavegacao.IdUsuario && p.Grupo == perfilNavegacao.Grupo && p.Identificador == perfilNavegacao.Identificador)
                    .ToList();
            return model;
        }
    }
}
