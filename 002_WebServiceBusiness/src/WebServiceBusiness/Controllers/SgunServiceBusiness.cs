using Data.Entities.Evento;
using Data.Entities.Shop;
using Data.Entities.Shop.Category;
using Data.Enum;
using Newtonsoft.Json;
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Controllers;
using Business.Utils;
using SgunModels.Models.Email;
using Data.Controllers;
using WebServiceBusiness.DependencyResolver;
using System.Linq.Expressions;
using System.Web.Configuration;
using System.Net.Mail;
using System.Web;
using Data.Entities.Cupom;
using Business.Utils.Certificado;
using Data.Entities;
using Data.Entities.System;
using Data.Entities.Usuario;
using Data.Entities.Shop.Produtos;
using Data.Entities.Financeiro;
using Data.Entities.Security;
using Data.Entities.Shop.Config;
using Data.Entities.Shop.Billing;
using Data.Entities.Log;
using Data.Entities.Procedures;
using Data.Entities.Evento.ProdutoEvento;
using Data.Entities.PanelUser;
using Data.Entities.Shop.Billing.Sicoob;
using Data.Entities.Evento.TaxaRecorrenciaSocio;
using Data.Entities.Shop.Billing.Cielo.BoletoCielo;
using Data.Entities.Report;
using Data.Entities.Shop.Healthcare;

namespace WebServiceBusiness
{
    public class SgunServiceBusiness
    {
        /// <summary>Convert <see cref="Data.Entities.Financeiro.Cobranca"/> into <see cref="CobrancaModel"/></summary>
        public List<CobrancaModel> RetornarListaCobrancasPorDataPagamentoSemAlocacao(DateTime data)
        {
            var cobrancas = DataCenter.getInstance(null).RetornarListaCobrancasPorDataPagamentoSemAlocacao(data);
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
                StatusCobranca = x.StatusCobranca,
                UsuarioCobranca = Business.Utils.ServiceUtils.ConvertChilds<UsuarioCobrancaModel>(x.UsuarioCobranca)
            }).ToList();
            return cs;
        }

        public IList<CnabModel> RetornarCnabs(int page, string filtroPeriodo)
        {
            var cnabs = DataCenter.getInstance(null).RetornarCnabs(page, filtroPeriodo);

            var cs = cnabs?.AsEnumerable().Select(x => new CnabModel()
            {
                Id = x.Id,
                Arquivo = x.Arquivo,
                DataCadastro = x.DataCadastro,
                Total = JsonConvert.DeserializeObject<List<CnabSucessoModel>>(x.DetalhesSucessos).Sum(c => c.ValorLiquido) + JsonConvert.DeserializeObject<List<CnabSucessoModel>>(x.DetalhesErros).Sum(c => c.ValorLiquido),
                Status = x.Status,
                DetalhesErros = x.DetalhesErros,
                DetalhesSucessos = x.DetalhesSucessos
            }).ToList();

            return cs;
        }
    }
}
