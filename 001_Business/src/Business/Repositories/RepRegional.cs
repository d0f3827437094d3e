/*
 * Maintains Regional records together with their CidadeRegional cities. Lookups find a region by
 * id with its Cidades loaded, or by city name with a fallback to the record with Id 1, and static
 * overloads do the same on a context the caller supplies. Every Update goes through
 * UpdateWithCidadesReginal. It brings the stored cities in line with a given list by name, using a
 * RepCidadeRegional on the same context, and then updates the region itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Repositories;
using Business.Utils;
using TNValidate;
using Data;
using Data.Entities;

namespace Business
{
    public class RepRegional : GenericRepository<Regional>
    {
        public RepRegional(SgunEntities context)
            : base(context)
        {
        }

        /// <summary>
        /// Valida layout e campos/dados de objeto
        /// </summary>
        public override bool IsInvalid(Regional regional)
        {
            // A new Validator is made per call, and Descricao is the only required field.
            var validator = new Validator(ValidationLanguageEnum.Portuguese);
            validator.That(regional.Descricao, "Descricao").Not().IsEmpty("A Descrição é obrigatório.");

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(erro => UError.AddMessage(erro.ValidationMessage));
            }

            return UError.HasErrors();
        }

        public Regional GetRegional(int id)
        {
            // Include loads Cidades with the region, and FirstOrDefault returns null for an
            // unknown id.
            return Include("Cidades").FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Wraps a new repository around the given context, so the lookup shares that context's
        /// tracking.
        /// </summary>
        public static Regional GetRegional(SgunEntities context, int id)
        {
            return new RepRegional(context).GetRegional(id);
        }

        /// <summary>
        /// Método que é responsável por dada uma cidade retorna o objeto regional relacionado, ou o
        /// objeto de regional "Brasil" caso não seja encontrado.
        /// </summary>
        public Regional GetRegionalOrDefaultByCidade(string cidade)
        {
            // City names must match exactly as stored.
            Regional regional = First(x => x.Cidades.Any(y => y.Cidade == cidade));

            if (regional == null)
            {
                regional = First(x => x.Id == 1); // O Id com valor 1 para regional corresponde ao Brasil.
            }

            return regional;
        }

        /// <summary>
        /// Método que é responsável por dada uma cidade retorna o objeto regional relacionado, ou o
        /// objeto de regional "Brasil" caso não seja encontrado.
        /// </summary>
        public static Regional GetOrDefaultByCidade(SgunEntities context, string cidade)
        {
            return new RepRegional(context).GetRegionalOrDefaultByCidade(cidade);
        }

        public List<CidadeRegional> CompareCidadeRegional(IList<CidadeRegional> cidades)
        {
            // Delegates to a RepCidadeRegional built on this repository's context.
            var repCidadeRegional = new RepCidadeRegional(_context);
            return repCidadeRegional.CompareCidadeRegional(cidades);
        }

        public bool RemoveCidadeRegional(int id)
        {
            var repCidadeRegional = new RepCidadeRegional(_context);
            CidadeRegional cidadeRegional = repCidadeRegional.First(x => x.Id == id);
            // Returns false and deletes nothing when no city has that id.
            if (cidadeRegional == null) return false;
            repCidadeRegional.Delete(cidadeRegional);
            return true;
        }

        public void UpdateWithCidadesReginal(Regional regional, IList<CidadeRegional> cidades)
        {
            try
            {
                var repCidadeRegional = new RepCidadeRegional(_context);
                // Cities are matched by name, not by id. Example: stored {A, B} and incoming {B,
                // C} delete A, add C and leave B untouched. An incoming name that appears twice
                // and is not yet stored is added twice.
                var nomeCidades = cidades.Select(x => x.Cidade).ToArray();
                var cidadesAtuais = repCidadeRegional.Where(x => x.RegionalId == regional.Id);
                //-------------------------------remove 
                var cidadesExcluir = cidadesAtuais
                    .Where(x => !nomeCidades.Contains(x.Cidade))
                    .ToList();

                //------------------------------add
                var cidadesAdicionar = cidades.Where(x => !cidadesAtuais.Any(y => y.Cidade == x.Cidade)).ToList();
                // Both lists are built with ToList before any Delete or Add runs, so the
                // comparisons see the cities as they were stored before this update.
                cidadesExcluir.ForEach(repCidadeRegional.Delete);
                cidadesAdicionar.ForEach(x =>
                    {
                        // Each new city is linked to the region being updated before it is added.
                        x.Regional = regional;
                        repCidadeRegional.Add(x);
                    });

                // base.Update is needed here, because calling Update would reach the override
                // below and recurse without end.
                base.Update(regional);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void Update(Regional pEntity)
        {
            // A null Cidades is treated as an empty list, so every stored city of the region is
            // deleted.
            UpdateWithCidadesReginal(pEntity, pEntity.Cidades ?? new List<CidadeRegional>());
        }
    }
}
