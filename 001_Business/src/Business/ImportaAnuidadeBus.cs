/*
 * Lists and stores ImportaAnuidade records, each call opening its own UnitOfWork that is disposed
 * before returning. ObterLista materializes the rows with ToList while the unit is still open;
 * Salvar adds and saves the model, then returns the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using Data.Entities.Anuidade;

namespace Business
{
    public class ImportaAnuidadeBus
    {
        public List<ImportaAnuidade> ObterLista()
        {
            using (var unit = new UnitOfWork())
            {
                return unit.GetRepImportaAnuidade().GetAll().ToList();
            }
        }

        public ImportaAnuidade Salvar(ImportaAnuidade model)
        {
            using (var unit = new UnitOfWork())
            {
                var repImportaAnuidade = unit.GetRepImportaAnuidade();
                repImportaAnuidade.Add(model);
                repImportaAnuidade.SaveChanges();
                return model;
            }
        }
    }
}
