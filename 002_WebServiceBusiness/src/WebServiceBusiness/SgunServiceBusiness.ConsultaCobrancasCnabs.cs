/*
 * Maps charge and CNAB records from the shared DataCenter instance into service models. Each
 * method makes one data call, turns every returned entity into a model, and builds the list with
 * ToList. If the data call returns null, the method returns null, not an empty list.
 */
using Data.Entities.Evento;
using Newtonsoft.Json;
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Business;
using Business.Utils;
using System.Linq.Expressions;
using System.Web.Configuration;
using System.Net.Mail;
using System.Web;
using Data.Entities;
using Data.Entities.Financeiro;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>Convert <see cref="Data.Entities.Financeiro.Cobranca"/> into <see cref="CobrancaModel"/></summary>
        public List<CobrancaModel> RetornarListaCobrancasPorDataPagamentoSemAlocacao(DateTime data)
        {
            var cobrancas = DataCenter.getInstance(null).RetornarListaCobrancasPorDataPagamentoSemAlocacao(data);
            // Enum statuses are cast to int, and the nested user charge goes through
            // ConvertChilds. When the query result is null, cs stays null.
            var cs = cobrancas?.AsEnumerable().Select(x => new CobrancaModel()
            {
                Id = x.Id,
                DescricaoCobranca = x.DescricaoCobranca,
                TokenCobranca = x.TokenCobranca,
                IsDeleted = x.IsDeleted,
                OrigemCobranca = x.OrigemCobranca,
                CodigoIdentificadorCupomDesconto = x.CodigoIdentificadorCupomDesconto,
                DataAtualizacao = x.DataAtualizacao,
                DataCadastro = x.DataCadastro,
                ValorBruto = x.ValorBruto,
                ValorDesconto = x.ValorDesconto,
                ValorLiquido = x.ValorLiquido,
                UsuarioCobrancaId = x.UsuarioCobrancaId,
                StatusCobranca = (int)x.StatusCobranca,
                UsuarioCobranca = Business.Utils.ServiceUtils.ConvertChilds<UsuarioCobrancaModel>(x.UsuarioCobranca)
            }).ToList();
            return cs;
        }

        public IList<CnabModel> RetornarCnabs(int page, string filtroPeriodo)
        {
            // Page and period filter pass through unchanged, so paging and filtering happen in the
            // data layer.
            var cnabs = DataCenter.getInstance(null).RetornarCnabs(page, filtroPeriodo);

            // Total parses both the success and the error JSON as CnabSucessoModel lists and adds
            // every ValorLiquido. For example, successes 10 and 20 plus one error of 5 give 35.
            // The raw JSON strings are also copied unchanged.
            var cs = cnabs?.AsEnumerable().Select(x => new CnabModel()
            {
                Id = x.Id,
                Arquivo = x.Arquivo,
                DataCadastro = x.DataCadastro,
                Total = JsonConvert.DeserializeObject<List<CnabSucessoModel>>(x.DetalhesSucessos).Sum(c => c.ValorLiquido) + JsonConvert.DeserializeObject<List<CnabSucessoModel>>(x.DetalhesErros).Sum(c => c.ValorLiquido),
                Status = (int)x.Status,
                DetalhesErros = x.DetalhesErros,
                DetalhesSucessos = x.DetalhesSucessos
            }).ToList();

            return cs;
        }
    }
}
