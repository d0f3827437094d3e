/*
 * Records which user has read which observation (ObservacaoLida). It finds these records by
 * observation, by the user who read them, and by the read flag. Validation through IsInvalid
 * throws NotSupportedException.
 */
using System;
using Data;
using Data.Entities;
using System.Linq;
using Business.Repositories;
using System.Collections.Generic;
using TNValidate;
using Business.Utils;

namespace Business
{
    public class RepObservacoesLidas : GenericRepository<ObservacaoLida>
    {
        public RepObservacoesLidas(SgunEntities context)
            : base(context)
        {

        }

        public override bool IsInvalid(ObservacaoLida pEntity)
        {
            throw new NotSupportedException();
        }

        public ObservacaoLida GetFirstObsLida(int idObs, int usuarioLeu)
        {
            return First(x => x.ObservacaoId == idObs && x.UsuarioLeuId == usuarioLeu);
        }
        
        public List<ObservacaoLida> GetByIdObs(int idObs)
        {
            return GetAll().Where(x => x.ObservacaoId == idObs).ToList();
        }

        //Verifica se há observações já lidas com esta observação 
        public List<ObservacaoLida> GetObservacoesLidas(ObservacaoLida model)
        {
            // Matches on the reading user, the observation id and IsObservacaoLida true, so model
            // and model.Observacao must both be non-null.
            return GetAll().Where(x => x.UsuarioLeuId == model.UsuarioLeuId
                && x.Observacao.Id == model.Observacao.Id && x.IsObservacaoLida == true).ToList();
        }

        //Verifica se há observações não lidas desta observação 
        public ObservacaoLida GetObservacoesNaoLidas(ObservacaoLida model)
        {
            // Also requires the observation's own UsuarioId to match the model's. It keeps only
            // records with IsObservacaoLida true and returns the first one found by the base
            // First.
            return First(x => x.Observacao.UsuarioId == model.Observacao.UsuarioId
                && x.UsuarioLeuId == model.UsuarioLeuId
                && x.Observacao.Id == model.Observacao.Id && x.IsObservacaoLida == true);
        }
    }
}
