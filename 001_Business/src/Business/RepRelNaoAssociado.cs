/*
 * Keeps a user's history of non-member categories, one dated row per period, through the generic
 * repository. AddNovaRelNaoAssociado ends the open period by stamping its DataFim and then adds a
 * new row for the new category. IsInvalid and the add step report problems into the shared UError
 * message list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Repositories;
using Data;
using Data.Entities;
using TNValidate;
using Business.Utils;

namespace Business
{
    public class RepRelNaoAssociado : GenericRepository<RelUsuarioNaoAssociado>
    {
        public RepRelNaoAssociado(SgunEntities context)
            : base(context)
        {

        }

        /// <summary>
        /// Switches the user's category: the open row, the one with no DataFim, is closed and a
        /// fresh row is added, so at most one period is left open.
        /// </summary>
        public void AddNovaRelNaoAssociado(Usuario usuario, int categoria)
        {
            try
            {
                // Only the first open row is closed; if the user has none, only the new row is
                // added.
                RelUsuarioNaoAssociado atual = usuario.RelUsuarioNaoAssociado.FirstOrDefault(x=>x.DataFim.HasValue==false);
                if (atual != null)
                {
                    atual.DataFim = DateTime.Now;
                    this.Update(atual);
                }
                this.Add(new RelUsuarioNaoAssociado(usuario.Id, categoria));
            }
            catch (Exception)
            {

                // Any exception here is swallowed, so callers must check UError to learn whether
                // the switch failed.
                UError.AddMessage("ERRO: Não foi possivel trocar a categoria do usuário");
            }
        }
            
        public override bool IsInvalid(RelUsuarioNaoAssociado associado)
        {
            Validator validator = new Validator(ValidationLanguageEnum.Portuguese);
            validator.That(associado.UsuarioId, "UsuarioId").Not().IsZero("O Id do usuário é inválido");
            validator.That(associado.NaoAssociadoId, "NaoAssociadoId").Not().IsZero("O tipo de associado é inválido");
            validator.That(associado.DataIni, "DataIni").IsNotMinMaxValue("A data inicial é obrigatória.");

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            // The result comes from UError.HasErrors(), not from the local validator.
            return UError.HasErrors();
        }

        public List<RelUsuarioNaoAssociado> GetListByUsuario(int id)
        {
            // An id of zero returns every relation, not a filtered list.
            if (id != 0)
            {
               return this.Include("NaoAssociado").Where(p => p.Usuario.Id == id).ToList();
            }

            return this.Include("NaoAssociado").ToList();
        }

    }
}
