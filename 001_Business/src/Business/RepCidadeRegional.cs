using System;
using System.Collections.Generic;
using System.Linq;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities;
using TNValidate;

namespace Business
{
    public class RepCidadeRegional : GenericRepository<CidadeRegional>
    {
        public RepCidadeRegional(SgunEntities context)
            : base(context) { }

        /// <summary>
        /// Only requires a non-zero Id. Any message already in UError also makes this return true.
        /// </summary>
        public override bool IsInvalid(CidadeRegional cidRegional)
        {
            // cria validator padrão
            var validator = new Validator(ValidationLanguageEnum.Portuguese);

            // propriedades obrigatórias
            validator.That(cidRegional.Id, "Id").Not().IsZero("O Id da Cidade é inválido");

            // lança as mensagens de erro no UError
            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(delegate(ValidatorResult erro)
                {
                    UError.AddMessage(erro.ValidationMessage);
                });
            }

            return UError.HasErrors();
        }

        /// <summary>
        /// Returns already-stored rows whose Cidade equals any input city name. Matching is by
        /// name, not id, and an empty input yields an empty list.
        /// </summary>
        public List<CidadeRegional> CompareCidadeRegional(IList<CidadeRegional> cidades)
        {
            // pega uma lista com o nome das cidades da cidadeRegional informada
            var cidadesParaCadastrar = cidades.Select(x => x.Cidade).ToList();

            // retorna todas as cidades que já estão cadastradas
            return Where(c => cidadesParaCadastrar.Contains(c.Cidade)).ToList();
        }
    }
}
