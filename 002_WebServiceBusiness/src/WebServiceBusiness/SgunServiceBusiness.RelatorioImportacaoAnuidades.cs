/*
 * Reads and stores annuity-import report records through ImportaAnuidadeBus. The two read methods
 * map each stored record to an ImportaAnuidadeModel the same way. Their Total comes from turning
 * the JSON in DetalhesSucessos and DetalhesErros into ImportaAnuidadeSucessoModel lists and
 * summing ValorLiquido across both.
 */
using SgunModels.Models;
using Business;
using Data;
using Data.Entities.Anuidade;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Uol.PagSeguro.Constants;
using Uol.PagSeguro.Domain;
using Uol.PagSeguro.Service;
using Uol.PagSeguro.Domain.Direct;
using Uol.PagSeguro.Exception;
using Uol.PagSeguro.Resources;
using Newtonsoft.Json;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        #region Anuidade

        /// <summary>
        /// Lists every record, newest DataCadastro first. Total counts errors as well as successes:
        /// success values 10 and 20 plus an error value of 5 give 35. Both detail columns must hold
        /// JSON arrays for Sum to run.
        /// </summary>
        public List<ImportaAnuidadeModel> ListarRelatorioImportacao()
        {
            return new ImportaAnuidadeBus().ObterLista().OrderByDescending(c => c.DataCadastro).Select(x => new ImportaAnuidadeModel
            {
                Id = x.Id,
                Arquivo = x.Arquivo,
                DataCadastro = x.DataCadastro,
                Total = JsonConvert.DeserializeObject<List<ImportaAnuidadeSucessoModel>>(x.DetalhesSucessos).Sum(c => c.ValorLiquido) + JsonConvert.DeserializeObject<List<ImportaAnuidadeSucessoModel>>(x.DetalhesErros).Sum(c => c.ValorLiquido),
                Status = (int)x.Status,
                DetalhesErros = x.DetalhesErros,
                DetalhesSucessos = x.DetalhesSucessos
            }).ToList();

        }

        public ImportaAnuidade SalvarRelatorioImportacao(ImportaAnuidade model)
        {
            // The Id is set to 0 before the record goes to Salvar, whatever Id the caller sent.
            model.Id = 0;
            return new ImportaAnuidadeBus().Salvar(model);
        }

        /// <summary>
        /// Returns the records whose Id matches, or an empty list when none do.
        /// </summary>
        public List<ImportaAnuidadeModel> ObterImportacaoRelatorio(int Id)
        {
            return new ImportaAnuidadeBus().ObterLista().Where(c => c.Id == Id).Select(x => new ImportaAnuidadeModel
            {
                Id = x.Id,
                Arquivo = x.Arquivo,
                DataCadastro = x.DataCadastro,
                Total = JsonConvert.DeserializeObject<List<ImportaAnuidadeSucessoModel>>(x.DetalhesSucessos).Sum(c => c.ValorLiquido) + JsonConvert.DeserializeObject<List<ImportaAnuidadeSucessoModel>>(x.DetalhesErros).Sum(c => c.ValorLiquido),
                Status = (int)x.Status,
                DetalhesErros = x.DetalhesErros,
                DetalhesSucessos = x.DetalhesSucessos
            }).ToList();
        }
        #endregion
    }
}
