/*
 * Decides whether a login may enter the event whose id is read from the EventoPEC setting, and
 * returns every answer as a message string built by UMessage. GetStatusUsuario derives a
 * UsuarioStatusModel from the user's open associate or non-associate relation, its document
 * validation and its paid annual charges. Both login methods call it and branch on TipoCadastro
 * and PagouAnuidade. LoginPEC either lets the user in, registers them through a generated coupon,
 * or answers with what is still missing (documents, payment, a CategoriaResidente choice or
 * membership). LoginPECWithCupom instead takes a coupon from the caller, uses it to settle the
 * open annual charge and register the user, and then replies with the user data. Each method runs
 * its work through Execute, which supplies the UnitOfWork that all repositories and domains come
 * from.
 */
using Business;
using Business.Domain;
using Business.Financeiro;
using Business.Repositories;
using Business.Utils;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using Newtonsoft.Json;
using SgunModels;
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Security.Permissions;
using System.Transactions;
using System.Web;
namespace WebServiceBusiness
{
	public partial class SgunServiceBusiness
	{
		/// <summary>
		/// Fills the status only when a user with this id exists; for an unknown id the model comes
		/// back with its defaults. An open relation is the first one without DataFim. An associate
		/// relation takes precedence over a non-associate one, so at most one of the two blocks
		/// below runs.
		/// </summary>
		public UsuarioStatusModel GetStatusUsuario(int model)
		{
			return Execute<UsuarioStatusModel>("GetStatusUsuario", model, delegate (UnitOfWork unit)
			{
				unit.GetUsuarioDomain();
				RepUsuario usuarios = unit.GetRepUsuario();
				RepAnuidade anuidades = unit.GetRepAnuidade();
				UsuarioStatusModel statusUsuario = new UsuarioStatusModel();
				Usuario usuario = usuarios.GetUsuarioById(model);
				if (usuario != null)
				{
					statusUsuario.UsuarioId = model;
					statusUsuario.UsuarioLogin = usuario.Login;
					statusUsuario.Atualizado = usuario.Atualizado;
					RelUsuarioAssociado relUsuarioAssociado = usuario.RelUsuarioAssociado.FirstOrDefault((RelUsuarioAssociado x) => !x.DataFim.HasValue);
					if (relUsuarioAssociado != null)
					{
						Anuidade lastAnnuity = anuidades.GetLastAnuidadeByCurrentYear();
						statusUsuario.RequerPagamentoAnuidade = true;
						statusUsuario.RequerDocumentacao = relUsuarioAssociado.Associado.RequerDocumento;
						statusUsuario.DocumentacaoAprovada = relUsuarioAssociado.ValidacaoGarnezo == ValidacaoGarnezo.Aprovada;
						statusUsuario.DocumentacaoReprovada = relUsuarioAssociado.ValidacaoGarnezo == ValidacaoGarnezo.Reprovada;
						statusUsuario.MotivoReprovacao = relUsuarioAssociado.MotivoReprovacao;
						// Documents count as sent when either of the two document paths is
						// non-empty.
						statusUsuario.EnviouDocumentacao = (!string.IsNullOrEmpty(relUsuarioAssociado.PathDocumentoComprobatorio) || !string.IsNullOrEmpty(relUsuarioAssociado.PathDocumentoComprobatorio2));
						// The dues count as paid when there is a paid charge either for the year
						// of the annuity from GetLastAnuidadeByCurrentYear or for the calendar
						// year of DateTime.Now; either match is enough.
						statusUsuario.PagouAnuidade = (usuario.Anuidades.Any((AnuidadeGerada x) => x.Anuidade.AnoAnuidade == lastAnnuity.AnoAnuidade && x.Cobranca.StatusCobranca == StatusCobranca.Paga) || usuario.Anuidades.Any((AnuidadeGerada x) => x.Anuidade.AnoAnuidade == DateTime.Now.Year && x.Cobranca.StatusCobranca == StatusCobranca.Paga));
						statusUsuario.PagouFebrasgo = usuarios.IsAdimplenteFebrasgoByLogin(usuario.Login);
						statusUsuario.TipoCadastro = EnumGlobalModel.TipoAssociacao.Associado;
						statusUsuario.CategoriaCadastro = relUsuarioAssociado.AssociadoId;
						// TipoAtual and CategoriaAtual start equal to the registered type and
						// category, and are only lowered below when documents or payment are
						// lacking.
						statusUsuario.TipoAtual = statusUsuario.TipoCadastro;
						statusUsuario.CategoriaAtual = statusUsuario.CategoriaCadastro;
						// Required documents that are not approved, or unpaid dues, demote the
						// user to non-associate. Worked example: category 1 or 17 becomes 7,
						// because that test comes first; categories 2 to 5, 18 to 20 and 23 become
						// 13; categories 6, 21 or 22 keep their number and only the type changes.
						if ((statusUsuario.RequerDocumentacao && !statusUsuario.DocumentacaoAprovada) || !statusUsuario.PagouAnuidade)
						{
							statusUsuario.TipoAtual = EnumGlobalModel.TipoAssociacao.NaoAssociado;
							if (statusUsuario.CategoriaCadastro == 1 || statusUsuario.CategoriaCadastro == 17)
							{
								statusUsuario.CategoriaAtual = 7;
							}
							else if (statusUsuario.CategoriaCadastro < 6 || (statusUsuario.CategoriaCadastro > 17 && statusUsuario.CategoriaCadastro < 21) || statusUsuario.CategoriaCadastro == 23)
							{
								statusUsuario.CategoriaAtual = 13;
							}
						}
					}
					else
					{
						RelUsuarioNaoAssociado relUsuarioNaoAssociado = usuario.RelUsuarioNaoAssociado.FirstOrDefault((RelUsuarioNaoAssociado x) => !x.DataFim.HasValue);
						if (relUsuarioNaoAssociado != null)
						{
							// Only non-associate categories 2 and 3 run the repository check by
							// login. For every other category that check is skipped and its flag
							// keeps its default.
							statusUsuario.RequerValidacaoFebrasgo = (relUsuarioNaoAssociado.NaoAssociadoId == 2 || relUsuarioNaoAssociado.NaoAssociadoId == 3);
							if (statusUsuario.RequerValidacaoFebrasgo)
							{
								statusUsuario.PagouFebrasgo = usuarios.IsAdimplenteFebrasgoByLogin(usuario.Login);
							}
							statusUsuario.RequerDocumentacao = relUsuarioNaoAssociado.NaoAssociado.RequerDocumento;
							statusUsuario.DocumentacaoAprovada = (relUsuarioNaoAssociado.ValidacaoGarnezo == ValidacaoGarnezo.Aprovada);
							statusUsuario.DocumentacaoReprovada = (relUsuarioNaoAssociado.ValidacaoGarnezo == ValidacaoGarnezo.Reprovada);
							statusUsuario.MotivoReprovacao = relUsuarioNaoAssociado.MotivoReprovacao;
							statusUsuario.EnviouDocumentacao = (!string.IsNullOrEmpty(relUsuarioNaoAssociado.PathDocumentoComprobatorio) || !string.IsNullOrEmpty(relUsuarioNaoAssociado.PathDocumentoComprobatorio2));
							statusUsuario.TipoCadastro = EnumGlobalModel.TipoAssociacao.NaoAssociado;
							statusUsuario.CategoriaCadastro = relUsuarioNaoAssociado.NaoAssociadoId;
							statusUsuario.TipoAtual = statusUsuario.TipoCadastro;
							statusUsuario.CategoriaAtual = statusUsuario.CategoriaCadastro;
							// PagouAnuidade plays no part here, and TipoAtual stays non-associate
							// in every case. Only two categories have somewhere to fall to: 2
							// becomes 7 and 3 becomes 13. Any other category keeps its value even
							// when a condition holds.
							if ((statusUsuario.RequerDocumentacao && !statusUsuario.DocumentacaoAprovada) || (statusUsuario.RequerValidacaoFebrasgo && !statusUsuario.PagouFebrasgo))
							{
								switch (statusUsuario.CategoriaCadastro)
								{
								case 2:
									statusUsuario.CategoriaAtual = 7;
									break;
								case 3:
									statusUsuario.CategoriaAtual = 13;
									break;
								}
							}
						}
					}
				}
				return statusUsuario;
			});
		}

		/// <summary>
		/// A found user is sorted into three exclusive branches on its status: paid associate or
		/// admin, unpaid associate, and non-associate without paid dues. A user caught by none of
		/// them gets the same invalid-credentials error as an unknown login.
		/// </summary>
		public string LoginPEC(LoginModel model)
		{
			return Execute<string>("LoginPEC", model, delegate (UnitOfWork unit)
			{
				// This value is written into DescontoPorPorcentagem of any coupon this method
				// creates.
				int num = 100;
				RepUsuario usuarios = unit.GetRepUsuario();
				RepEvento eventos = unit.GetRepEvento();
				RepAnuidade anuidades = unit.GetRepAnuidade();
				RepInscricao inscricoes = unit.GetRepInscricao();
				RepAssociados associados = unit.GetAssociados();
				RepCupom repCupom = unit.GetRepCupom();
				RepUsuarioCobranca usuarioCobrancas = unit.GetRepUsuarioCobranca();
				Usuario usuario = default(Usuario);
				EventoDomain evtDomain = unit.GetEventoDomain();
				// Both login methods read the event id from the same setting. Convert.ToInt32
				// throws FormatException if the setting is not numeric text.
				int eventoId = Convert.ToInt32(UAppSettings.GetSetting("EventoPEC"));
				Evento evento = eventos.GetEventoById(eventoId);
				usuario = usuarios.GetUsuario(model.UserName, model.Password, "");
				if (usuario == null)
				{
					// When the first lookup fails, the password is passed through Decode and the
					// lookup is retried. model.Password is overwritten, so the retry sees the
					// decoded form, and so does everything after it.
					model.Password = Decode(model.Password, "Keyword");
					usuario = usuarios.GetUsuario(model.UserName, model.Password, "");
				}
				if (usuario != null)
				{
					RelUsuarioAssociado relUsuarioAssociado = usuario.RelUsuarioAssociado.FirstOrDefault((RelUsuarioAssociado x) => !x.DataFim.HasValue);
					// Finds the user's existing registration for the event; when none is found, a
					// paid associate goes down the coupon and registration path below.
					Inscricao inscricao = inscricoes.First((Inscricao x) => x.EventoId == eventoId && x.UsuarioEvento.LoginUsuario == usuario.Login);
					// assoc is the same open associate relation as relUsuarioAssociado. It only
					// feeds CategoriaAssociadoId in the success reply, which is 0 when there is no
					// such relation.
					RelUsuarioAssociado assoc = usuario.RelUsuarioAssociado.FirstOrDefault((RelUsuarioAssociado x) => !x.DataFim.HasValue);
					if (!string.IsNullOrEmpty(usuario.PathFoto))
					{
						// Prefixes the stored photo path with the UrlPath setting, so the reply
						// carries the prefixed path.
						usuario.PathFoto = ConfigurationManager.AppSettings["UrlPath"] + usuario.PathFoto;
					}
					// The status comes from GetStatusUsuario, which goes through Execute again
					// under its own name.
					UsuarioStatusModel status = GetStatusUsuario(usuario.Id);
					// Admins pass whatever their status. For a non-admin, TipoCadastro is only
					// Associado when an open associate relation exists, so relUsuarioAssociado is
					// not null in the checks below.
					bool flag = (status.TipoCadastro == EnumGlobalModel.TipoAssociacao.Associado && status.PagouAnuidade) || usuario.IsAdmin;
					if (flag)
					{
						if (!usuario.IsAdmin)
						{
							// The document checks run in this order: nothing uploaded (both paths
							// empty), then rejected, then not yet approved, and the first that
							// holds returns. The first two replies carry UsuarioId and AssociadoId
							// so the caller can send documents.
							if (status.RequerDocumentacao && string.IsNullOrEmpty(relUsuarioAssociado.PathDocumentoComprobatorio) && string.IsNullOrEmpty(relUsuarioAssociado.PathDocumentoComprobatorio2))
							{
								return UMessage.SendMessage(new
								{
									Message = "Sua documentação ainda não foi recebida. Envie a documentação necessária para se associar e ter acesso ao PEC GARNEZO.",
									UploadDocumentos = true,
									UsuarioId = usuario.Id,
									AssociadoId = relUsuarioAssociado.AssociadoId
								});
							}
							if (status.RequerDocumentacao && relUsuarioAssociado.ValidacaoGarnezo == ValidacaoGarnezo.Reprovada)
							{
								return UMessage.SendMessage(new
								{
									Message = "Sua documentação foi reprovada. Envie uma nova documentação.",
									MotivoReprovacao = relUsuarioAssociado.MotivoReprovacao,
									UsuarioId = usuario.Id,
									AssociadoId = relUsuarioAssociado.AssociadoId
								});
							}
							if (status.RequerDocumentacao && !status.DocumentacaoAprovada)
							{
								return UMessage.SendMessage(new
								{
									Message = "Sua documentação ainda não foi aprovada. Aguarde a aprovação para ter acesso ao PEC GARNEZO."
								});
							}
							// A paid associate without a registration gets one here. The coupon
							// code is the literal prefix followed by the event id and the user id,
							// each padded to at least four digits; event 12 and user 345 give the
							// prefix plus "00120345". Because the code is fixed per user, a repeat
							// login finds the same coupon instead of creating another.
							if (inscricao == null)
							{
								string text = $"{"PECSOGESP"}{eventoId:D4}{usuario.Id:D4}";
								Cupom cupom = repCupom.GetCupomByCodigoIdentificador(text, eventoId);
								if (cupom == null)
								{
									// The coupon allows one registration, is addressed to this
									// user's login, is tagged with the user's registered category,
									// and gets the moment of creation as DataValidade.
									Cupom cupom2 = new Cupom
									{
										CodigoIdentificador = text,
										Descricao = "PEC GARNEZO - " + DateTime.Now.ToShortDateString() + " - " + usuario.Login,
										EventoId = eventoId,
										CategoriaAssociado = status.CategoriaCadastro,
										DataValidade = DateTime.Now,
										QuantidadeInscricoes = 1,
										Patrocinado = false,
										Tipo = false,
										DataEmissao = DateTime.Now,
										DescontoPorPorcentagem = num,
										TipoControle = TipoControleCupom.Unico,
										ResponsavelCupomId = 1,
										DestinatarioCupom = new List<DestinatarioCupom>
										{
											new DestinatarioCupom
											{
												LoginUsuario = usuario.Login
											}
										}
									};
									// CupomAdd receives the loaded event along with the new
									// coupon. The local variable then points at the new coupon so
									// the registration below uses its code.
									evtDomain.CupomAdd(evento, cupom2);
									cupom = cupom2;
								}
								// Registers the user with the coupon code. A null registration
								// ends with an error message and skips the payment step.
								inscricao = evtDomain.AddInscricaoPEC(usuario, eventoId, cupom.CodigoIdentificador);
								if (inscricao == null)
								{
									return UMessage.SendMessage(new
									{
										Message = "Não foi possível realizar a inscrição. Entre em contato com a GARNEZO."
									});
								}
								// Para receives the registration, the user and 5, and ComBoleto
								// selects the slip type. Processar then runs the payment with this
								// same unit.
								GerenciadorPagamento gerenciadorPagamento = new GerenciadorFinanceiro(unit).Para(inscricao, usuario, 5).ComBoleto<Itau>();
								gerenciadorPagamento.Processar();
							}
						}
						// Admins and paid associates share this success reply, whether or not a
						// registration was just created.
						return UMessage.SendSuccess(new
						{
							Usuario = new
							{
								Nome = usuario.Nome,
								Login = usuario.Login,
								GuidUser = usuario.Guid,
								PathFoto = usuario.PathFoto,
								DataNascimento = usuario.DataNascimento,
								Crm = usuario.Crm,
								CrmUf = usuario.CrmUf,
								Senha = usuario.Senha,
								Emails = usuario.Emails,
								IsAdmin = usuario.IsAdmin,
								IsInativo = usuario.IsInativo,
								CategoriaAssociadoId = ((assoc == null) ? 0 : assoc.AssociadoId),
								UsuarioId = usuario.Id
							}
						});
					}
					// In this unpaid-associate branch the first document check looks only at the
					// first document path; the other two checks match the paid branch.
					if (status.TipoCadastro == EnumGlobalModel.TipoAssociacao.Associado && !status.PagouAnuidade)
					{
						if (status.RequerDocumentacao && string.IsNullOrEmpty(relUsuarioAssociado.PathDocumentoComprobatorio))
						{
							return UMessage.SendMessage(new
							{
								Message = "Sua documentação ainda não foi recebida. Envie a documentação necessária para se associar e ter acesso ao PEC GARNEZO.",
								UploadDocumentos = true,
								UsuarioId = usuario.Id,
								AssociadoId = relUsuarioAssociado.AssociadoId
							});
						}
						if (status.RequerDocumentacao && relUsuarioAssociado.ValidacaoGarnezo == ValidacaoGarnezo.Reprovada)
						{
							return UMessage.SendMessage(new
							{
								Message = "Sua documentação foi reprovada. Envie uma nova documentação.",
								MotivoReprovacao = relUsuarioAssociado.MotivoReprovacao,
								UsuarioId = usuario.Id,
								AssociadoId = relUsuarioAssociado.AssociadoId
							});
						}
						if (status.RequerDocumentacao && !status.DocumentacaoAprovada)
						{
							return UMessage.SendMessage(new
							{
								Message = "Sua documentação ainda não foi aprovada. Aguarde a aprovação para ter acesso ao PEC GARNEZO."
							});
						}
						// Uses GetLastAnuidade rather than the current-year lookup that
						// GetStatusUsuario uses. SingleOrDefault throws if the user has more than
						// one generated annuity for that year.
						Anuidade lastAnnuity2 = anuidades.GetLastAnuidade();
						if (usuario.Anuidades.Any())
						{
							AnuidadeGerada anuidadeGerada = usuario.Anuidades.SingleOrDefault((AnuidadeGerada x) => x.Anuidade.AnoAnuidade == lastAnnuity2.AnoAnuidade);
							if (anuidadeGerada == null)
							{
								return UMessage.SendMessage(new
								{
									Message = "Usuario não possui anuidade Gerada para o ano atual."
								});
							}
							// The reply links to the slip page under the UrlSGun setting with this
							// charge id; a null CobrancaId concatenates as an empty string.
							int? cobrancaId = anuidadeGerada.CobrancaId;
							string str = ConfigurationManager.AppSettings["UrlSGun"];
							return UMessage.SendMessage(new
							{
								Message = "Realize o pagamento de sua anuidade pra ter acesso ao PEC GARNEZO.",
								UrlPagamento = str + "/financeiro/shared/acaoGerarBoleto.ashx?cobrancaId=" + cobrancaId
							});
						}
						return UMessage.SendMessage(new
						{
							Message = "Usuario não possui anuidade Gerada"
						});
					}
					// GetStatusUsuario sets PagouAnuidade only on its associate path, so for a
					// non-associate this flag keeps whatever value the model starts with.
					if (status.TipoCadastro == EnumGlobalModel.TipoAssociacao.NaoAssociado && !status.PagouAnuidade)
					{
						int categoriaCadastro = status.CategoriaCadastro;
						// num2 is 1 for categories 3 and 13. If such a caller has not sent
						// CategoriaResidente (0 or less), they get the visible Associado rows
						// among ids 2, 3, 4, 5, 18, 19 and 20 to pick from.
						int num2 = (categoriaCadastro == 3 || categoriaCadastro == 13) ? 1 : 0;
						if (model.CategoriaResidente <= 0)
						{
							int[] tiposResidentes = new int[7]
							{
								2,
								3,
								4,
								5,
								18,
								19,
								20
							};
							// The options list is built for every caller that reaches this point,
							// but it is only returned when num2 is 1.
							List<AssociadoModel> opcoes = (from y in associados.Where((Associado x) => tiposResidentes.Contains(x.Id) && x.IsHidden == false).ToList()
							select new AssociadoModel
							{
								Id = y.Id,
								Tipo = y.Tipo
							}).ToList();
							if (num2 != 0)
							{
								return UMessage.SendMessage(new
								{
									Message = "Selecione sua categoria de residente.",
									Opcoes = opcoes,
									UsuarioId = usuario.Id
								});
							}
						}
						// Categories 2, 3, 7 and 13 are invited to join with Associar true; this
						// includes 3 or 13 once a CategoriaResidente has been sent. Any other
						// category is told to make contact, with Associar false.
						int[] array = new int[4]
						{
							2,
							3,
							7,
							13
						};
						if (array.Contains(status.CategoriaCadastro))
						{
							return UMessage.SendMessage(new
							{
								Message = "Para ter acesso ao PEC é necessário ser sócio da GARNEZO, deseja se associar?",
								Associar = true,
								UsuarioId = usuario.Id
							});
						}
						return UMessage.SendMessage(new
						{
							Message = "Entre em contato com a GARNEZO para se associar e ter acesso ao PEC GARNEZO.",
							Associar = false
						});
					}
				}
				UError.AddMessage("Usuário e/ou senha inválidos.");
				return UMessage.SendErrors();
			});
		}

		/// <summary>
		/// Here the password goes through Decode only when LoginByAdmin is set, and there is a
		/// single lookup. The coupon comes from GetValidCupom with the caller's CupomCode. The
		/// three status flags exclude one another, so at most one block below runs, and every path
		/// that does not return early ends in the same success reply.
		/// </summary>
		public string LoginPECWithCupom(LoginModel model)
		{
			return Execute<string>("LoginPECWithCupom", model, delegate (UnitOfWork unit)
			{
				RepUsuario usuarios = unit.GetRepUsuario();
				RepAnuidade anuidades = unit.GetRepAnuidade();
				RepInscricao inscricoes = unit.GetRepInscricao();
				EventoDomain evtDomain = unit.GetEventoDomain();
				CobrancaDomain cobrancaDomain = unit.GetCobrancaDomain();
				UsuarioDomain usuarioDomain = unit.GetUsuarioDomain();
				if (model.LoginByAdmin)
				{
					model.Password = Decode(model.Password, "Keyword");
				}
				Usuario usuario = usuarios.GetUsuario(model.UserName, model.Password, "");
				int eventoId = Convert.ToInt32(UAppSettings.GetSetting("EventoPEC"));
				if (usuario != null)
				{
					UsuarioStatusModel status = GetStatusUsuario(usuario.Id);
					// The registration lookup is the same as in LoginPEC; only the paid-associate
					// branch checks its result for null.
					Inscricao inscricao = inscricoes.First((Inscricao x) => x.EventoId == eventoId && x.UsuarioEvento.LoginUsuario == usuario.Login);
					Cupom cupom = evtDomain.GetValidCupom(usuario.Id, eventoId, model.CupomCode);
					RelUsuarioAssociado assoc = usuario.RelUsuarioAssociado.FirstOrDefault((RelUsuarioAssociado x) => !x.DataFim.HasValue);
					if (!string.IsNullOrEmpty(usuario.PathFoto))
					{
						usuario.PathFoto = ConfigurationManager.AppSettings["UrlPath"] + usuario.PathFoto;
					}
					bool flag = status.TipoCadastro == EnumGlobalModel.TipoAssociacao.Associado && status.PagouAnuidade;
					bool num = status.TipoCadastro == EnumGlobalModel.TipoAssociacao.Associado && !status.PagouAnuidade;
					bool flag2 = status.TipoCadastro == EnumGlobalModel.TipoAssociacao.NaoAssociado;
					// A paid associate with no registration is registered with the coupon and the
					// payment step runs. One who is already registered goes straight to the reply.
					if (flag && inscricao == null)
					{
						if (cupom == null)
						{
							// A null coupon returns SendErrors without adding a message here; the
							// same holds in the two branches below.
							return UMessage.SendErrors();
						}
						inscricao = evtDomain.AddInscricaoPEC(usuario, eventoId, cupom.CodigoIdentificador);
						GerenciadorPagamento gerenciadorPagamento = new GerenciadorFinanceiro(unit).Para(inscricao, usuario, 5).ComBoleto<Itau>();
						gerenciadorPagamento.Processar();
					}
					if (num)
					{
						if (cupom == null)
						{
							return UMessage.SendErrors();
						}
						// Unpaid associate: the coupon settles this year's annual charge through
						// FinalizarCobranca with a fixed note, and then the user is registered.
						// The payment step runs only when registration returns an entry. Having no
						// annuity at all, or none for the year, returns an error; SingleOrDefault
						// throws if more than one matches.
						Anuidade lastAnnuity = anuidades.GetLastAnuidadeByCurrentYear();
						if (usuario.Anuidades.Any())
						{
							AnuidadeGerada anuidadeGerada = usuario.Anuidades.SingleOrDefault((AnuidadeGerada x) => x.Anuidade.AnoAnuidade == lastAnnuity.AnoAnuidade);
							if (anuidadeGerada == null)
							{
								UError.AddMessage("Usuario não possui anuidade Gerada para o ano atual.");
								return UMessage.SendErrors();
							}
							GerenciadorFinanceiro.FinalizarCobranca(unit, anuidadeGerada.Cobranca, "Anuidade paga com cupom via PEC GARNEZO");
							inscricao = evtDomain.AddInscricaoPEC(usuario, eventoId, cupom.CodigoIdentificador);
							if (inscricao != null)
							{
								GerenciadorPagamento gerenciadorPagamento2 = new GerenciadorFinanceiro(unit).Para(inscricao, usuario, 5).ComBoleto<Itau>();
								gerenciadorPagamento2.Processar();
							}
						}
						else
						{
							UError.AddMessage("Usuario não possui anuidade Gerada");
							return UMessage.SendErrors();
						}
					}
					if (flag2)
					{
						if (cupom == null)
						{
							return UMessage.SendErrors();
						}
						int categoriaCadastro = status.CategoriaCadastro;
						// Non-associates in categories 2, 3, 7 or 13 settle their annual charge
						// and register the same way, but the missing-annuity cases come back as
						// plain messages rather than errors. Other categories fall through to
						// success without any change.
						int num2 = (categoriaCadastro == 2 || categoriaCadastro == 3 || categoriaCadastro == 7 || categoriaCadastro == 13) ? 1 : 0;
						if (num2 != 0)
						{
							Anuidade lastAnnuity2 = anuidades.GetLastAnuidadeByCurrentYear();
							if (usuario.Anuidades.Any())
							{
								AnuidadeGerada anuidadeGerada2 = usuario.Anuidades.SingleOrDefault((AnuidadeGerada x) => x.Anuidade.AnoAnuidade == lastAnnuity2.AnoAnuidade);
								if (anuidadeGerada2 == null)
								{
									return UMessage.SendMessage(new
									{
										Message = "Usuario não possui anuidade Gerada para o ano atual."
									});
								}
								GerenciadorFinanceiro.FinalizarCobranca(unit, anuidadeGerada2.Cobranca, "Anuidade paga com cupom via PEC GARNEZO");
								inscricao = evtDomain.AddInscricaoPEC(usuario, eventoId, cupom.CodigoIdentificador);
								GerenciadorPagamento gerenciadorPagamento2 = new GerenciadorFinanceiro(unit).Para(inscricao, usuario, 5).ComBoleto<Itau>();
								gerenciadorPagamento2.Processar();
							}
							else
							{
								return UMessage.SendMessage(new
								{
									Message = "Usuario não possui anuidade Gerada"
								});
							}
						}
					}
					// The reply is built from the user as loaded, with PathFoto prefixed above.
					return UMessage.SendSuccess(new
					{
						Usuario = new
						{
							Nome = usuario.Nome,
							Login = usuario.Login,
							GuidUser = usuario.Guid,
							PathFoto = usuario.PathFoto,
							DataNascimento = usuario.DataNascimento,
							Crm = usuario.Crm,
							CrmUf = usuario.CrmUf,
							Senha = usuario.Senha,
							Emails = usuario.Emails,
							IsAdmin = usuario.IsAdmin,
							IsInativo = usuario.IsInativo,
							CategoriaAssociadoId = ((assoc == null) ? 0 : assoc.AssociadoId),
							UsuarioId = usuario.Id
						}
					});
				}
				// Reached only when no user matches the credentials.
				UError.AddMessage("Usuário não cadastrado.");
				return UMessage.SendErrors();
			});
		}
	}
}
