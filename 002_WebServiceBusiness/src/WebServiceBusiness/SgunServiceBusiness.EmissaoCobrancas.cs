/*
 * Creates charges (Cobranca) by converting an incoming model and passing it to CobrancaDomain
 * inside a lambda that ExecutaServico runs with a UnitOfWork. The public entry point works out the
 * calling application from the request referer and Basic credentials, or uses application 1 in
 * test mode, and stamps that application onto the charge. The other two entry points first require
 * a logged-in user and call ExecutaServico with an extra true argument. Each of these two checks
 * UError after the domain work and attaches an error message to its result if anything failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using SgunModels.Models;
using Business;
using System.ServiceModel.Channels;
using Data.Entities.Financeiro;
using BoletoNet;
using Business.Domain;
using Data.Entities;
using Business.Utils;
using System.Data.Entity;
using Data;
using Data.Entities.Evento;
using System.Data.SqlClient;
using Dapper;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness 
    {
        #region Cobrança

        /// <summary>
        /// Does not call AssertUsuarioLogado, so the caller is identified only by the application
        /// lookup inside the lambda.
        /// </summary>
        public ReturnModel SaveCobrancaPublic(CobrancaModel model)
        {
            // The lambda's string result is whatever AddCobranca returns, and ExecutaServico wraps
            // it into the ReturnModel.
            Func<UnitOfWork, string> act = (unit) =>
            {
                RepAplicacao repAplicacao = unit.GetRepAplicacao();
                Aplicacao aplicacao = new Aplicacao();
                Cobranca cob = model.ConvertChilds<Cobranca>();
                // When _test is set, the request context is not read at all, so this path can run
                // without an HTTP request.
                if (!_test)
                {
                    string urlReferer = ServiceUtils.GetUrlReferer();
                    // If the Basic header is missing or cannot be decoded, a two-element array of
                    // nulls stands in, so the indexing below cannot go out of range and
                    // GetAplicacao receives null user and password.
                    string[] credentials = ServiceUtils.GetDecodedCredentialsForHeader("Basic") ?? new string[2];
                    aplicacao = repAplicacao.GetAplicacao(urlReferer, credentials[0], credentials[1]);
                }
                else
                {
                    // Test mode always resolves the application with id 1, with its includes
                    // loaded.
                    aplicacao = repAplicacao.GetAplicacaoWithIncludes(1);
                }

                // Origin and application id come from the resolved Aplicacao and overwrite any
                // values converted from the model. This dereferences aplicacao, so it relies on
                // the lookup returning an instance.
                cob.OrigemCobranca = aplicacao.Nome;
                cob.AplicacaoId = aplicacao.Id;
                // cob is passed by ref, so the domain may replace the instance the lambda holds.
                return unit.GetCobrancaDomain().AddCobranca(ref cob, true);
            };

            return ExecutaServico(act);
        }

        public ReturnModel SaveCobrancaWithPayment(CobrancaNovaModel novaCobranca, Cobranca cob, CedenteBoleto cedenteBoleto, CedenteCartao cedenteCartao, string codSeguranca)
        {
            // The login check runs before ExecutaServico, so no unit of work is started for an
            // anonymous caller.
            AssertUsuarioLogado();
            Func<UnitOfWork, RetornoProcessoDePagamentoModel> act = (unit) =>
            {
                // cob is passed by ref, and the address update below reads cob.UsuarioCobranca
                // from the instance left by SaveNewCobranca. The domain result is then converted
                // into RetornoProcessoDePagamentoModel.
                RetornoProcessoDePagamentoModel retorno = unit.GetCobrancaDomain().SaveNewCobranca(novaCobranca.UsuarioId, ref cob, novaCobranca.BeneficiarioBoletoId, false, cedenteBoleto, novaCobranca.BeneficiarioCartaoId, cedenteCartao, codSeguranca, null, 1, _test).ConvertChilds<RetornoProcessoDePagamentoModel>();
                // The same flag is both the condition here and the last argument passed to
                // UpdateEnderecoCobranca.
                if (novaCobranca.AtualizaEnderecoUsuario)
                {
                    unit.GetRepEnderecoCobranca().UpdateEnderecoCobranca(cob.UsuarioCobranca.EnderecoCobranca, cob.UsuarioCobranca.LoginUsuario, novaCobranca.AtualizaEnderecoUsuario);
                }

                // This check runs after both the save and the optional address update, so an error
                // raised by either one sets the failure message.
                if (UError.HasErrors())
                {
                    // Only Mensagem is replaced. The rest of retorno, which was produced by the
                    // domain call, is still returned.
                    retorno.Mensagem = UMessage.SendMessage("Não foi possível salvar a Cobrança.", UMessageType.Error);
                }

                return retorno;
            };

            return ExecutaServico(act, true);
        }

        public ReturnModel SaveCobrancaManualEletronico(CobrancaManualEletronico model)
        {
            // Like SaveCobrancaWithPayment, this rejects callers who are not logged in before any
            // data work starts.
            AssertUsuarioLogado();
            Func<UnitOfWork, URetornoProcessoDePagamento> act = (unit) =>
            {
                CobrancaDomain domain = unit.GetCobrancaDomain();
                Cobranca cob = model.ConvertChilds<Cobranca>();

                // Passes the responsible user and the payment hash from the model by name. cob is
                // passed by ref so that its generated values are readable afterwards.
                URetornoProcessoDePagamento retorno = domain.SaveCobrancaManualEletronico(ref cob, model.DataVencimento, model.EventoId, model.UsuarioId, responsavelId: model.ResponsavelId, appId: 6, hash: model.HashPagseguro);
                if (UError.HasErrors())
                {
                    retorno.Mensagem = UMessage.SendMessage("Não foi possível salvar a Cobrança.", UMessageType.Error);
                }

                // Copies the generated token and id back onto the caller's model object. This must
                // come after the save, because those values exist only on the cob returned through
                // ref.
                model.TokenCobranca = cob.TokenCobranca;
                model.Id = cob.Id;
                return retorno;
            };

            return ExecutaServico(act, true);
        }

/*
        public ReturnModel BuscaAvancadaCobranca(ListModelWithFilter<BuscaAvancadaCobrancaFiltroModel> model)
        {
            AssertUsuarioLogado();
            Action<UnitOfWork> act = (unit) =>
            {
                int usuarioLogado = GetUsuarioLogado().UsuarioId;
                FilterModel filter = new FilterModel();
                string nomeUsuario = !string.IsNullOrEmpty(model.OutrosFiltros.Nome) ? model.OutrosFiltros.Nome : null;
                if (usuarioLogado != 2)
                {
                    filter.Add(new BusinessFilter("eventoEdicao.eventoGeral.UsuarioResponsavelId", ConditionalExpression.Equal, (GetUsuarioLogado().UsuarioId).ToString()));
                }

                if (!string.IsNullOrEmpty(model.OutrosFiltros.Cpf) || !string.IsNullOrEmpty(model.OutrosFiltros.Cnpj))
                {
                    filter.AddOrConcat(new BusinessFilter("usuarioCobranca.usuarioCobrado.documento", ConditionalExpression.Equal, model.OutrosFiltros.Cpf ?? model.OutrosFiltros.Cnpj));
                }

                if (model.OutrosFiltros.From != null && model.OutrosFiltros.To != null)
                {
                    filter.Add(new BusinessFilter("dataInsert", ConditionalExpression.GreaterThanOrEqual, model.OutrosFiltros.From));
                    filter.Add(new BusinessFilter("dataInsert", ConditionalExpression.LessThanOrEqual, model.OutrosFiltros.To));
                }



                if (model.OutrosFiltros.CobrancaId.HasValue)
                {
                    filter.Add(new BusinessFilter("Id", ConditionalExpression.Equal, model.OutrosFiltros.CobrancaId.ToString()));
                }
                if (model.OutrosFiltros.EventoId.HasValue)
                {
                    filter.Add(new BusinessFilter("eventoEdicao.Id", ConditionalExpression.Equal, model.OutrosFiltros.EventoId.ToString()));
                }
                if (!string.IsNullOrEmpty(model.OutrosFiltros.TokenCobranca))
                {
                    filter.Add(new BusinessFilter("tokenCobranca", ConditionalExpression.Equal, TokenCobrancaUtil.ReturnCorrectCobrancaUpperToken(model.OutrosFiltros.TokenCobranca)));
                }
                if (model.OutrosFiltros.StatusCobranca.ToString() != "Todos")
                {
                    filter.Add(new BusinessFilter("statusCobranca", ConditionalExpression.Equal, model.OutrosFiltros.StatusCobranca.HasValue ? ((int)model.OutrosFiltros.StatusCobranca.Value).ToString() : "1"));
                }
                if (!string.IsNullOrEmpty(model.OutrosFiltros.RazaoSocial))
                {
                    filter.Add(new BusinessFilter("usuarioCobranca.usuarioCobrado.razaoSocial", ConditionalExpression.Equal, model.OutrosFiltros.RazaoSocial));
                }
                model.PageSize = 0;//in order not to return pagination
                List<Cobranca> listCobrancas = unit.GetRepCobranca().DbSet
                .Include(x => x.UsuarioCobranca)
                .Include(x => x.UsuarioCobranca.UsuarioCobrado)
                .Include(x => x.UsuarioCobranca.EnderecoCobranca)
                .Include(x => x.EventoEdicao)
                .Include(x => x.EventoEdicao.EventoGeral)
                .Include(x => x.LoginUsuario)

                .WithFilter(filter.GetWhereClauses(), true, false, model.PageSize, model.CurrentPage, columnsOrder: new string[] { nameof(model.Sort) }, order: model.Order.ToString()).ToList();

                if (usuarioLogado == 2)
                {
                    unit.GetRepLogLogin().CreateLogLogin((int)LogLoginEnum.BuscaCobranca, dataSearch: model.OutrosFiltros.From, txtSearch: nomeUsuario, token: model.OutrosFiltros.TokenCobranca, documento: model.OutrosFiltros.Cpf ?? model.OutrosFiltros.Cnpj);
                }
                model = listCobrancas.ConvertChilds<ListModelWithFilter<BuscaAvancadaCobrancaFiltroModel>>();


            };

            return ExecutaServico(act, true);
        }
*/
        #endregion

    }

}
