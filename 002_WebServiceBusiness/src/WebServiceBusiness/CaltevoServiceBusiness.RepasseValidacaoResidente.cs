using Business;
using Business.Utils;
using Data.Entities;
using Data.Entities.Financeiro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CaltevoModels.Models;
using SgunModels.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using Uol.PagSeguro.Domain;
using Data.Entities.Anuidade;
using DocumentoFinanceiro = Data.Entities.Financeiro.DocumentoFinanceiro;
using System.Data;
using System.IO;
using System.Security.Cryptography;


namespace WebServiceBusiness
{
    public partial class CaltevoServiceBusiness
    {


        /// <summary>
        /// Lists generated annuities that can still be transferred: no pending issue, no transfer
        /// yet, finalized, and not already being processed for transfer. The request's year,
        /// regional, category and CPF/CNPJ search narrow this further. Results come 25 per page.
        /// </summary>
        public ListModel<ListRepasseModel> BuscarAnuidadesGeradas(ListModelWithFilter<AnuidadeGeradaFiltroModel> model)
        {
            using (UnitOfWork unit = UnitOfWork.Create())
            {
                var repAnuidadeGerada = unit.GetRepAnuidadeGerada();
                var referenceRepository = unit.GetAssociados();
                var categories = referenceRepository.GetAll();
                // On top of the request filter, the listed category ids are always excluded and
                // only users whose CrmUf is "SP" are kept. An empty filter therefore still returns
                // only that subset.
                var query = repAnuidadeGerada.GetAllByPendencia(AnuidadeRepassePendencia.SemPendencia).WithRepasse(false).OnlyFinalizadas().Where(x=>!x.ProcessandoRepasseFebrasgo)
                        .FromYear(model.Filtro.AnoAnuidade).ByRegional(model.Filtro.RegionalId)
                        .ByCategoriaAssociado(model.Filtro.CategoriaAssociado).Search(model.Filtro.CpfCnpj).Where(c => c.Cobranca.UsuarioCobranca.CategoriaAssociado != 6 && c.Cobranca.UsuarioCobranca.CategoriaAssociado != 17
                                                                                                                && c.Cobranca.UsuarioCobranca.CategoriaAssociado != 18 && c.Cobranca.UsuarioCobranca.CategoriaAssociado != 19
                                                                                                                && c.Cobranca.UsuarioCobranca.CategoriaAssociado != 20 && c.Cobranca.UsuarioCobranca.CategoriaAssociado != 23
                                                                                                                && c.Usuario.CrmUf == "SP");

                

                // ValorFebrasgo comes from the earliest deadline still at or after now whose
                // category matches the user's association for the annuity year. For example, with
                // deadlines at day 90 and day 180 and now at day 130, the day-180 row is used. The
                // nullable casts let ValorPago and ValorFebrasgo come back empty when there is no
                // payment or no matching deadline.
                return new UDataTable<object, ListRepasseModel>(query.Select(a =>
                        new
                        {
                            Id = a.Id,
                            UsuarioNome = a.Usuario.Nome,
                            UsuarioLogin = a.Usuario.Login,
                            Categoria = categories.FirstOrDefault(c => c.Id == a.Cobranca.UsuarioCobranca.CategoriaAssociado).Tipo,
                            Anuidade = a.Anuidade.Descricao,
                            Ano = a.Anuidade.AnoAnuidade,
                            ValorPago = (decimal?)a.Cobranca.Pagamento.Recebivel.ValorPago,
                            ValorFebrasgo = (decimal?)a.Anuidade.AnuidadeCategoriaPrazos.OrderBy(y => y.Prazo).FirstOrDefault(y => y.Prazo >= DateTime.Now && y.CategoriaAssociado == a.Usuario.UsuarioAnos.FirstOrDefault(z => z.Ano == a.Anuidade.AnoAnuidade).RelUsuarioAssociado.AssociadoId).ValorFebrasgo,
                            GeradaEmLote = a.GeradaEmLote ? "Sim" : "Não"
                        }), 25).GetResultModel(model, unit: unit);
            }
        }

/*
        public string ValidaArquivoResidente(int accessUserId, int usuarioId, AprovarOuRecusarModel model, int usuarioLogadoId, bool isAprovarEmLote = false)
        {
            ResultadoValidacaoAprovacao message = new ResultadoValidacaoAprovacao()
            {
                Resultado = true
            };

            using (UnitOfWork unit = UnitOfWork.Create())
            {
                var atendente = unit.GetRepUsuario().GetNameGroupById(usuarioLogadoId);

                var domain = unit.GetUsuarioDomain();
                var usuario = domain.repUsuario.GetUsuarioById(usuarioId);
                string message2 = "";

				//Colocar devolvidos automaticamente nas filas
				if (usuario.CrmCategoriaId == 35)
				{

					var manuaisHandleDevolvido = unit.GetRepManualDevolvidos().GetByUsuario(usuario.Id);
					if(manuaisHandleDevolvido.Any() == false)
					{
                        manuaisHandleDevolvido = unit.GetRepManualDevolvidos().CriarFilasDevol(usuario, TipoFilaDev.Penalizada);
						unit.GetRepManualDevolvidos().AdicionarEmLoteUsuarioManuais(manuaisHandleDevolvido);
					}
				}

				if (usuario.Enderecos == null || usuario.Enderecos.All(x => !x.DeCobranca))
                {
                    message2 = UMessage.SendSuccess("Não é possivel aprovar o documento de um usuário sem endereço de cobrança.");
                }
                else if (usuario.CrmCategoriaId != 36 && usuario.CrmCategoriaId != 49 && usuario.CrmCategoriaId != 25)
                {
                    //garante que somente egressos, prec. exclusto,  CESMI e profissionais em residência completem o cadastro
                    message2 = UMessage.SendSuccess("Não é possivel aprovar o documento de um usuário de outra categoria.");
                }
                else
                {
                    message = domain.ValidaArquivoResidente(usuario, model, usuarioLogadoId, isAprovarEmLote);
                }

                bool isResidenteAgregado = false;
                if (usuario.RelUsuarioAssociado != null) { isResidenteAgregado = unit.GetRepUsuario().IsAgregadoOrResidenteOrCorrespondente(usuario.RelUsuarioAssociado.Select(x=> x.AssociadoId).FirstOrDefault(), true); }
                if (isResidenteAgregado && string.IsNullOrEmpty(model.MotivoReprovacao))
                {
                    GeraCobrancaAgregadoOrResidenteOrCorrespondente(unit, usuario, atendente);
                    var historicoContatoCrm15 = GerarHistoricoAtendimentoCRM15Correspondente(usuario);
                    unit.GetRepReferencia().Add(historicoContatoCrm15);
                }

                if (message.Resultado && !isAprovarEmLote)
                {
                    var userName = "Não encontrado";


                    if (accessUserId > 0)
                        userName = unit.GetRepUsuario().GetUserLoginFromId(accessUserId);

                    AuditLogger.AuditRegister(unit, new Audit
                    {
                        AuditOperation = AuditOperation.SGSU_APROVAR_FEBRASGO,
                        Description = "SGSU aprovado na avaliação documental para o usuário de id: " + usuario.Id + ". Atendente " + userName + "."
                    }, new object());

                    unit.SaveChanges();
                }
            }

            return message.MsgRetorno;
        }
*/

        public string ValidaArquivoResidente(int usuarioId, string motivoReprovacao, int usuarioLogadoId)
        {
            // Validates the resident's document and, on approval, may generate a charge. The
            // returned string is only the validation message. A failure in charge generation does
            // not change it.
            using (UnitOfWork unit = UnitOfWork.Create())
            {
                var atendente = unit.GetRepUsuario().GetNameGroupById(usuarioLogadoId);

                var domain = unit.GetUsuarioDomain();
                var usuario = domain.repUsuario.GetUsuarioById(usuarioId);
                string message = "";
                // A user with no addresses, or with none flagged DeCobranca, cannot be approved.
                // The flag is reused below so that such a user never gets a charge either.
                var semEnderecoCobranca = usuario.Enderecos == null || usuario.Enderecos.All(x => !x.DeCobranca);

                if (semEnderecoCobranca)
                {
                    // Domain validation is skipped entirely here. The refusal text is what the
                    // caller receives.
                    message = UMessage.SendSuccess("Não é possivel aprovar o documento de um usuário sem endereço de cobrança.");
                }
                else
                {
                    message = domain.ValidaArquivoResidente(usuario, motivoReprovacao, usuarioLogadoId);
                }

                bool isResidenteAgregado = false;
                // Only the association with no DataFim counts. If no association is open,
                // isResidenteAgregado stays false and no charge is generated.
                var relUsuarioAssociado = usuario.RelUsuarioAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault();
                if (relUsuarioAssociado != null) { isResidenteAgregado = unit.GetRepUsuario().IsAgregadoOrResidenteOrCorrespondente(relUsuarioAssociado.AssociadoId, true); }
                // A null or empty motivoReprovacao means approval. A rejection never generates a
                // charge, even for a resident, aggregate or correspondent.
                if (isResidenteAgregado && string.IsNullOrEmpty(motivoReprovacao) && !semEnderecoCobranca)
                {
                    // The charge is built with this method's unit of work and the attendant
                    // resolved at the start.
                    new SgunServiceBusiness().GeraCobrancaAgregadoOrResidenteOrCorrespondente(unit, usuario, atendente);
                }

                return message;
            }
        }
    }
}
