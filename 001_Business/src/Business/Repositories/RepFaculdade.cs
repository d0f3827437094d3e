/*
 * Keeps faculty records (Faculdade), checking that the description and abbreviation are present.
 * It adds a faculty or reuses one with the same pair of names, and updates a faculty by copying
 * fields onto the loaded entity. Validation goes through IsInvalid, with a reused validator, or
 * through Validate, with a fresh validator whose checks can be turned off. Both report through
 * UError.HasErrors.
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
    public class RepFaculdade : GenericRepository<Faculdade>
    {
        TNValidate.Validator validator;
        

        public RepFaculdade(SgunEntities context)
            : base(context)
        {
            validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);
        }

        public List<Faculdade> GetListFaculdade()
        {
            return GetAll().ToList();
        }

        public override void Add(Faculdade pEntity)
        {
            // Unlike the ref overload, this does not call SaveChanges.
            if (IsInvalid(pEntity)) return;

            base.Add(pEntity);
        }

        /// <summary>
        /// The caller's variable ends up holding a faculty that is already stored, or the newly
        /// saved one, so callers can use it as a reference without creating duplicates.
        /// </summary>
        public void Add(ref Faculdade pEntity)
        {
            if (IsInvalid(pEntity)) return;

            string desc = pEntity.Descricao;
            string descAbrev = pEntity.DescricaoAbreviada;

            // A faculty is treated as a duplicate only when both the full and the abbreviated
            // description match. The query runs once for Any and again for First.
            if (Where(x => x.Descricao.Equals(desc) && x.DescricaoAbreviada.Equals(descAbrev)).Any())
            {
                pEntity = Where(x => x.Descricao.Equals(desc) && x.DescricaoAbreviada.Equals(descAbrev)).First();
            }
            else
            {
                // A new faculty is saved at once, so after this call pEntity is a persisted
                // entity.
                base.Add(pEntity);

                SaveChanges();
            }

            
        }

        public void Update(Faculdade pEntity, bool valid = true)
        {
            try
            {
                // Validate returns true when UError has errors, so the copy below runs only when
                // no errors are recorded.
                if (Validate(pEntity, valid))
                {

                }
                else
                {
                    // An Id of zero or less changes nothing. Otherwise the stored faculty is
                    // loaded and only the four listed fields are copied onto it. This method does
                    // not save.
                    if (pEntity.Id > 0)
                    {
                        Faculdade faculdade = GetFaculdade(pEntity.Id);

                        faculdade.Descricao = pEntity.Descricao;
                        faculdade.DescricaoAbreviada = pEntity.DescricaoAbreviada;
                        faculdade.Cidade = pEntity.Cidade;
                        faculdade.Estado = pEntity.Estado;
                        base.Update(faculdade);
                    }
                }
            }
            catch (Exception err)
            {
                UError.AddMessage(err.Message);
            }
        }

        public Faculdade GetFaculdade(int id)
        {
            return Single(x => x.Id == id);
        }


        public override bool IsInvalid(Faculdade pEntity)
        {
            // Throws, rather than recording a message, when the entity is null.
            if (pEntity == null)
                throw new ArgumentNullException("pEntity");

            validator.That(pEntity.Descricao, "Descricao").Not().IsEmpty("O preenchimento do campo \"Descricao\" é obrigatório");
            validator.That(pEntity.DescricaoAbreviada, "DescricaoAbreviada").Not().IsEmpty("O preenchimento do campo \"DescricaoAbreviada\" é obrigatório");

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach((error) => {
                    UError.AddMessage(error.ValidationMessage);
                });
            }

            return UError.HasErrors();

        }

        public bool Validate(Faculdade fac, bool val)
        {
            // A new validator on each call, so earlier rules queued on the field validator do not
            // affect this result.
            TNValidate.Validator validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);

            // With val false the field checks are skipped, but the result still reflects messages
            // already in UError.
            if(val)
            {
                validator.That(fac.Descricao, "Descicao").Not().IsEmpty("O preenchimento do campo \"Descricao\" é obrigatório");
                validator.That(fac.DescricaoAbreviada, "DescricaoAbreviada").Not().IsEmpty("O preenchimento do campo \"DescricaoAbreviada\" é obrigatório");
            }

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach((error) => {
                    UError.AddMessage(error.ValidationMessage);
                });
            }

            return UError.HasErrors();
        }


        
    }
}
