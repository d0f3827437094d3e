/*
 * Manages charges (Cobranca) from creation to settlement. It copies the payer's data into a
 * UsuarioCobranca, attaches a boleto or card payment, and settles charges through card responses,
 * zero-value manual payoffs or CNAB 400 return files. It also cancels and deletes charges and
 * fills receipt templates. Every repository is built on the one SgunEntities context given to the
 * constructor, and methods often stage changes through one repository and save through another.
 * Failures travel through the static UError collector and UMessage strings rather than exceptions,
 * and return files queue as Cnab rows that run one at a time, oldest first.
 */
using Business.Repositories;
using Business.Utils;
using BoletoNet;
using Data;
using Data.Entities;
using Data.Entities.AcaoSocial;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using LinqKit;
using Newtonsoft.Json;
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Transactions;
using System.Xml;
using Boleto = Data.Entities.Financeiro.Boleto;
using DetalheRetornoModel = SgunModels.Models.DetalheRetornoModel;

namespace Business.Domain
{
    /// <summary>
    /// Takes ownership of the context passed to its constructor: Dispose disposes that context, so
    /// the caller must not use it after disposing this object. Most public methods stage changes
    /// and also call SaveChanges themselves, so a caller mixing them with its own work on the same
    /// context should expect that work to be written at those points.
    /// </summary>
    public class CobrancaDomain : IDisposable
    {
        /// <summary>
        /// Set once Dispose(bool) has run, so a second Dispose call or the finalizer does not
        /// dispose the context again.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// The single context behind every repository in this class; it is disposed together with
        /// this object.
        /// </summary>
        private SgunEntities _context;
        private RepUsuario repUsuario;
        private RepAplicacao repAplicacao;
        private RepCobranca repCobranca;
        private RepPagamento repPagamento;
        private RepLogTransacao repLogTransacao;
        private RepBeneficiarioBoleto repBeneficiarioBoleto;
        private RepBeneficiarioCartao repBeneficiarioCartao;
        private RepBeneficiariosBoletoEvento repBeneficiarioBoletoEvento;
        private RepBeneficiariosCartaoEvento repBeneficiarioCartaoEvento;
        private RepCedenteBoleto repCedenteBoleto;
        private RepUsuarioCobranca repUsuarioCobranca;
        private RepRecebivel repRecebivel;
        private RepCartao repCartao;
        private RepBoleto repBoleto;
        private RepCedenteCartao repCedenteCartao;
        private RepAnuidadeCategoriaPrazo repAnuidadeCategoriaPrazo;
        private RepCnab _repCnab;
        private RepNotificacao _repNotificacao;
        private RepAnuidade repAnuidade;
        private RepBeneficiariosBoletoAnuidade repBeneficiarioBoletoAnuidade;
        private RepUsuarioEvento _repUsuarioEvento;
        private RepEvento _repEvento;
        private RepEventoCategoriaPrazo _repEventoCategoriaPrazo;
        private RepInscricao _repInscricao;
        private RepDetalheRemessaItau _repDetalheRemessaItau;
        /// <summary>
        /// A second RepUsuario built on the same context as repUsuario. Both instances are used
        /// below, and lookups by login go through either one depending on the method.
        /// </summary>
        private RepUsuario _repUsuario;
        private RepAnuidadeGerada _repAnuidadeGerada;
        private RepDoacaoLaboratorio _repDoacaoLaboratorio;
        private RepBeneficiarioBoletoAnuidadeGeradaStatus _repBeneficiarioBoletoAnuidadeGeradaStatus;
        private RepBeneficiarioBoletoInscricaoStatus _repBeneficiarioBoletoInscricaoStatus;
        /// <summary>
        /// Another RepBeneficiariosBoletoEvento on the same context as repBeneficiarioBoletoEvento.
        /// GenerateBoletoForInscricao uses this one, and BaixaPagamento uses the other.
        /// </summary>
        private RepBeneficiariosBoletoEvento _repBeneficiariosBoletoEvento;
        private RepUsuarioCreditoUtilizado repUsuarioCreditoUtilizado;

        /// <summary>
        /// Builds every repository on the same context instance. Code below relies on this. For
        /// example, AddPagamentoCartao adds a new BeneficiarioCartao through repBeneficiarioCartao
        /// and then calls SaveChanges through repPagamento.
        /// </summary>
        public CobrancaDomain(SgunEntities context)
        {
            _context = context;
            repUsuario = new RepUsuario(context);
            repAplicacao = new RepAplicacao(context);
            repCobranca = new RepCobranca(context);
            repPagamento = new RepPagamento(context);
            repLogTransacao = new RepLogTransacao(context);
            repBeneficiarioBoleto = new RepBeneficiarioBoleto(context);
            repCedenteBoleto = new RepCedenteBoleto(context);
            repUsuarioCobranca = new RepUsuarioCobranca(context);
            repRecebivel = new RepRecebivel(context);
            repCartao = new RepCartao(context);
            repBoleto = new RepBoleto(context);
            repCedenteCartao = new RepCedenteCartao(context);
            repBeneficiarioCartao = new RepBeneficiarioCartao(context);
            repAnuidadeCategoriaPrazo = new RepAnuidadeCategoriaPrazo(context);
            repBeneficiarioBoletoEvento = new RepBeneficiariosBoletoEvento(context);
            repBeneficiarioCartaoEvento = new RepBeneficiariosCartaoEvento(context);
            _repCnab = new RepCnab(_context);
            _repNotificacao = new RepNotificacao(context);
            repAnuidade = new RepAnuidade(context);
            repBeneficiarioBoletoAnuidade = new RepBeneficiariosBoletoAnuidade(context);
            _repUsuarioEvento = new RepUsuarioEvento(context);
            _repEvento = new RepEvento(context);
            _repInscricao = new RepInscricao(context);
            _repDetalheRemessaItau = new RepDetalheRemessaItau(_context);
            _repUsuario = new RepUsuario(_context);
            _repAnuidadeGerada = new RepAnuidadeGerada(context);
            _repEventoCategoriaPrazo = new RepEventoCategoriaPrazo(context);
            _repDoacaoLaboratorio = new RepDoacaoLaboratorio(context);
            _repBeneficiariosBoletoEvento = new RepBeneficiariosBoletoEvento(context);
            repUsuarioCreditoUtilizado = new RepUsuarioCreditoUtilizado(context);
            _repBeneficiarioBoletoAnuidadeGeradaStatus = new RepBeneficiarioBoletoAnuidadeGeradaStatus(context);
            _repBeneficiarioBoletoInscricaoStatus = new RepBeneficiarioBoletoInscricaoStatus(context);
        }

        #region Cobranca Manual Eletrônico

        /// <summary>
        /// Creates a manual electronic charge. When the event has an active boleto beneficiary, it
        /// also issues the boleto with the given due date and passes hash on to
        /// ProcessarPagamentoBoleto. The ref model is replaced by the saved charge only inside that
        /// branch. For an event with no active beneficiary, the method returns the fresh result
        /// object and leaves model exactly as the caller passed it.
        /// </summary>
        public URetornoProcessoDePagamento SaveCobrancaManualEletronico(ref Cobranca model, DateTime dataVencimento, int eventoId, int usuarioId, int? responsavelId, int appId = 6, string hash = "")
        {
            URetornoProcessoDePagamento ret = new URetornoProcessoDePagamento();

            // The private overload returns null whenever UError holds messages after its work.
            // This branch is therefore taken on any pending error, and the caller only gets a
            // generic message.
            var cobranca = SaveCobrancaManualEletronico(model, usuarioId, responsavelId, appId);
            if (cobranca == null)
            {
                ret.Mensagem = "Não foi possível salvar a Cobrança.";
                return ret;
            }

            var evento = _repEvento.GetEventoById(eventoId);
            // Only the first active BeneficiariosBoletoEvento link is used. Inactive links are
            // ignored even when they are the only ones, and in that case no boleto is issued.
            if (evento.BeneficiariosBoletoEvento.Any(x => x.StatusAtivo))
            {
                var beneficiarioBoleto = evento.BeneficiariosBoletoEvento.FirstOrDefault(x => x.StatusAtivo).BeneficiarioBoleto;

                // The cedente carries only the due date. It is passed by ref to
                // AddRefCedenteBoleto, so the instance used afterwards is whatever that call
                // leaves in the variable.
                CedenteBoleto cedente = new CedenteBoleto()
                {
                    DataVencimento = dataVencimento
                };

                repCedenteBoleto.AddRefCedenteBoleto(ref cedente);

                // ProcessarPagamentoBoleto deactivates any current payment, attaches a new Boleto
                // payment, logs the request and generates the slip. Its result is returned to the
                // caller unless UError then holds errors.
                ret = ProcessarPagamentoBoleto(cobranca.Id, beneficiarioBoleto, cedente, hash);

                if (UError.HasErrors())
                {
                    ret.Mensagem = "Não foi possível salvar a Cobrança.";
                    return ret;
                }

                // A charge whose net value is zero needs no bank payment, so it is settled at
                // once. For example, ValorBruto 100 with ValorDesconto 100 gives status Finalizado
                // and a manual Recebivel with ValorPago 0 and Desconto 100.
                if (cobranca.ValorLiquido == 0)
                {
                    // Set after ProcessarPagamentoBoleto has left the charge in Processando. The
                    // change is tracked by the shared context and reaches the database with
                    // repPagamento.SaveChanges below.
                    cobranca.StatusCobranca = StatusCobranca.Finalizado;

                    var pagToUpdate = repPagamento.GetPagamentoAtivoByCobrancaId(cobranca.Id);
                    // Either creates the receivable or overwrites the fields of the existing one,
                    // so running this twice never leaves two Recebivel rows for the payment.
                    if (pagToUpdate.Recebivel == null)
                    {
                        pagToUpdate.Recebivel = new Recebivel(pagToUpdate)
                        {
                            DataPagamento = DateTime.Now,
                            Desconto = cobranca.ValorDesconto,
                            ValorPago = cobranca.ValorLiquido,
                            TipoBaixa = TipoBaixa.Manual
                        };
                    }
                    else
                    {
                        pagToUpdate.Recebivel.DataPagamento = DateTime.Now;
                        pagToUpdate.Recebivel.Desconto = cobranca.ValorDesconto;
                        pagToUpdate.Recebivel.ValorPago = cobranca.ValorLiquido;
                        pagToUpdate.Recebivel.TipoBaixa = TipoBaixa.Manual;
                    }

                    repPagamento.Update(pagToUpdate);
                    repPagamento.SaveChanges();
                }

                // Only this branch hands the saved charge back through the ref parameter.
                model = cobranca;
            }
            return ret;
        }

        /// <summary>
        /// Creates the charge and, when beneficiarioCartaoId is positive, charges the card through
        /// ProcessarPagamentoCartao. With an id of zero or less, the charge is saved with no
        /// payment attached and the fresh result object is returned unchanged.
        /// </summary>
        public URetornoProcessoDePagamento SaveCobrancaManualEletronico(Cobranca model, Data.Entities.Evento.Evento evento, int usuarioId, int? responsavelId, int beneficiarioCartaoId, CedenteCartao cedenteCartao, string codSeguranca, int appId = 6)
        {
            URetornoProcessoDePagamento ret = new URetornoProcessoDePagamento();

            Cobranca cobranca = SaveCobrancaManualEletronico(model, usuarioId, responsavelId, appId);
            if (cobranca == null)
            {
                ret.Mensagem = "Não foi possível salvar a Cobrança.";
                return ret;
            }

            if (beneficiarioCartaoId > 0)
            {
                var beneficiarioCartao = repBeneficiarioCartao.GetById(beneficiarioCartaoId);
                ret = ProcessarPagamentoCartao(cobranca.Id, codSeguranca, beneficiarioCartao, cedenteCartao);
            }

            return ret;
        }

        /// <summary>
        /// Builds and saves a new charge from the description and the three amounts in model. The
        /// payer's contact data is copied into a new UsuarioCobranca at this moment, so later
        /// profile edits do not alter the charge. Returns null whenever UError holds messages at
        /// the end, including messages recorded before this method ran; otherwise returns the saved
        /// entity.
        /// </summary>
        private Cobranca SaveCobrancaManualEletronico(Cobranca model, int usuarioId, int? responsavelId, int appId = 6)
        {
            UsuarioCobranca usuarioResponsavel = null;

            Usuario user = repUsuario.GetUsuarioWithIncludes(usuarioId);
            Aplicacao aplicacao = repAplicacao.GetAplicacaoWithIncludes(appId);

            // When a responsible party id is given, that party gets the same kind of data copy as
            // the payer and is stored as UsuarioResponsavel. It is loaded before the user and the
            // application are validated.
            if (responsavelId.HasValue)
            {
                var responsavel = repUsuario.GetUsuarioWithIncludes(responsavelId.Value);
                {
                    // Copy rules for the UsuarioCobranca: the number, DDI and DDD come from the
                    // first phone, or are null when there is none. The email is the first one, or
                    // the text "Sem Email". The address is the one flagged DeCobranca. The type is
                    // Associado when an associate link with no DataFim exists, and
                    // CategoriaAssociado comes from that link or else from the open non-associate
                    // link.
                    usuarioResponsavel = new UsuarioCobranca
                    {
                        LoginUsuario = responsavel.Login,
                        Nome = responsavel.Nome,
                        TelefoneNumero = responsavel.Telefones.Any() ? responsavel.Telefones.First().Numero : null,
                        TelefoneDDI = responsavel.Telefones.Any() ? responsavel.Telefones.First().TelefoneDDI : null,
                        TelefoneDDD = responsavel.Telefones.Any() ? responsavel.Telefones.First().TelefoneDDD : null,
                        Email = responsavel.Emails.Count == 0 ? "Sem Email" : responsavel.Emails.FirstOrDefault().Descricao,
                        EnderecoCobranca = responsavel.Enderecos.FirstOrDefault(x => x.DeCobranca).ConvertChilds<EnderecoCobranca>(),
                        TipoAssociacao = responsavel.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? TipoAssociacao.Associado : TipoAssociacao.NaoAssociado,
                        CategoriaAssociado = responsavel.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? responsavel.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue).Associado.Id : responsavel.RelUsuarioNaoAssociado.FirstOrDefault(p => !p.DataFim.HasValue).NaoAssociado.Id
                    };
                }
            }

            // The user is checked before the application, and only the first failure is recorded.
            if (user == null)
            {
                UError.AddMessage("O Id do usuário é inválido.");
            }
            else if (aplicacao == null)
            {
                UError.AddMessage("O Id da aplicação é inválido.");
            }
            else
            {
                // The TransactionScope wraps the insert and its log entry. Complete is called once
                // AddCobranca returns, and leaving the using block after that commits the work.
                using (var transaction = new TransactionScope())
                {

                    // Status and dates are not set here because AddRefCobranca assigns them. The
                    // payer data follows the same copy rules as the responsible party above, and
                    // the coupon code is stored empty.
                    Cobranca novaCobranca = new Cobranca
                    {

                        UsuarioCobranca = new UsuarioCobranca
                        {
                            LoginUsuario = user.Login,
                            Nome = user.Nome,
                            TelefoneNumero = user.Telefones.Any() ? user.Telefones.First().Numero : null,
                            TelefoneDDI = user.Telefones.Any() ? user.Telefones.First().TelefoneDDI : null,
                            TelefoneDDD = user.Telefones.Any() ? user.Telefones.First().TelefoneDDD : null,
                            Email = user.Emails.Count == 0 ? "Sem Email" : user.Emails.FirstOrDefault().Descricao,
                            EnderecoCobranca = user.Enderecos.FirstOrDefault(x => x.DeCobranca).ConvertChilds<EnderecoCobranca>(),
                            TipoAssociacao = user.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? TipoAssociacao.Associado : TipoAssociacao.NaoAssociado,
                            CategoriaAssociado = user.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? user.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue).Associado.Id : user.RelUsuarioNaoAssociado.FirstOrDefault(p => !p.DataFim.HasValue).NaoAssociado.Id
                        },
                        UsuarioResponsavel = usuarioResponsavel,
                        OrigemCobranca = aplicacao.Nome,
                        AplicacaoId = aplicacao.Id,
                        DescricaoCobranca = model.DescricaoCobranca,
                        ValorBruto = model.ValorBruto,
                        ValorDesconto = model.ValorDesconto,
                        ValorLiquido = model.ValorLiquido,
                        CodigoIdentificadorCupomDesconto = ""
                    };


                    // AddCobranca records failures in UError instead of throwing, so the HasErrors
                    // check after the scope decides what this method returns.
                    AddCobranca(ref novaCobranca);

                    model = novaCobranca;
                    transaction.Complete();
                }
            }

            if (UError.HasErrors())
            {
                return null;
            }

            return model;
        }

        /// <summary>
        /// Returns a deferred query for the application's charges that are not deleted, not
        /// Finalizado and not Cancelada. Filtering runs only when the caller enumerates or
        /// materializes the query.
        /// </summary>
        public IQueryable<Cobranca> GetCobrancasManualEletronicoForUpdate(int appId = 6)
        {
            return repCobranca.Where(x => x.AplicacaoId == appId && !x.IsDeleted && x.StatusCobranca != StatusCobranca.Finalizado && x.StatusCobranca != StatusCobranca.Cancelada);
        }
        #endregion

        /// <summary>
        /// Loads the user with its related collections and delegates. A missing user arrives at the
        /// overload below as null and is reported there.
        /// </summary>
        public URetornoProcessoDePagamento SaveNewCobranca(int usuarioId, ref Cobranca cobranca, int beneficiarioBoletoId, bool darBaixaUpload, CedenteBoleto cedenteBoleto, int beneficiarioCartaoId, CedenteCartao cedenteCartao, string codSeguranca, Data.Entities.Evento.Inscricao inscricao = null, int appId = (int)AplicacaoEnum.SistemaGarnezo, bool _test = false)
        {
            var usuario = repUsuario.GetUsuarioWithIncludes(usuarioId);
            return SaveNewCobranca(usuario, ref cobranca, beneficiarioBoletoId, darBaixaUpload, cedenteBoleto, beneficiarioCartaoId, cedenteCartao, codSeguranca, inscricao, appId, _test);
        }

        /// <summary>
        /// Creates a charge for the user inside one TransactionScope. It then attaches a boleto, a
        /// card payment, both or neither, depending on which beneficiary ids are positive. The
        /// billing address is copied from the incoming cobranca.UsuarioCobranca, so the caller must
        /// fill it in; all other contact data comes from usuario. On success the ref cobranca is
        /// replaced by the new entity.
        /// </summary>
        public URetornoProcessoDePagamento SaveNewCobranca(Usuario usuario, ref Cobranca cobranca, int beneficiarioBoletoId, bool darBaixaUpload, CedenteBoleto cedenteBoleto, int beneficiarioCartaoId, CedenteCartao cedenteCartao, string codSeguranca, Data.Entities.Evento.Inscricao inscricao = null, int appId = (int)AplicacaoEnum.SistemaGarnezo, bool _test = false)
        {
            URetornoProcessoDePagamento ret = new URetornoProcessoDePagamento();
            var aplicacao = new Aplicacao();
            // Outside tests, the default appId value is resolved from the request: by referer URL
            // and Basic header credentials. Any other id is looked up directly. In tests the
            // default application is always loaded by id, whatever appId holds.
            if (!_test)
            {
                if (appId == (int)AplicacaoEnum.SistemaGarnezo)
                {
                    string fullUrl = ServiceUtils.GetUrlReferer();
                    // When no Basic credentials can be decoded, a two-element array of nulls is
                    // used. The indexing below then still works, and the lookup receives null for
                    // both user and password.
                    string[] credentialsDecode = ServiceUtils.GetDecodedCredentialsForHeader("Basic") ?? new string[2];
                    aplicacao = repAplicacao.GetAplicacao(fullUrl, credentialsDecode[0], credentialsDecode[1]);
                }
                else
                {
                    aplicacao = repAplicacao.GetAplicacaoById(appId);
                }
            }
            else
            {
                aplicacao = repAplicacao.GetAplicacaoById((int)AplicacaoEnum.SistemaGarnezo);
            }

            // These checks run after the application lookup. Both failures are reported only in
            // ret.Mensagem, without adding anything to UError.
            if (usuario == null)
            {
                ret.Mensagem = string.Format("O Id do usuário é inválido.");
                return ret;
            }
            if (aplicacao == null)
            {
                ret.Mensagem = string.Format("O Id da aplicação é inválido.");
                return ret;
            }

            // Early returns inside this block leave without calling Complete, so disposing the
            // scope rolls back the charge that was already inserted.
            using (var transaction = new TransactionScope())
            {
                Cobranca novaCobranca = new Cobranca
                {

                    UsuarioCobranca = new UsuarioCobranca
                    {
                        LoginUsuario = usuario.Login,
                        Nome = usuario.Nome,
                        TelefoneNumero = usuario.Telefones.Any() ? usuario.Telefones.First().Numero : null,
                        TelefoneDDI = usuario.Telefones.Any() ? usuario.Telefones.First().TelefoneDDI : null,
                        TelefoneDDD = usuario.Telefones.Any() ? usuario.Telefones.First().TelefoneDDD : null,
                        Email = usuario.Emails.Count == 0 ? "Sem Email" : usuario.Emails.FirstOrDefault().Descricao,
                        EnderecoCobranca = cobranca.UsuarioCobranca.EnderecoCobranca.ConvertChilds<EnderecoCobranca>(),
                        TipoAssociacao = usuario.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? TipoAssociacao.Associado : TipoAssociacao.NaoAssociado,
                        CategoriaAssociado = usuario.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? usuario.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue).Associado.Id : usuario.RelUsuarioNaoAssociado.FirstOrDefault(p => !p.DataFim.HasValue).NaoAssociado.Id
                    },
                    OrigemCobranca = aplicacao.Nome,
                    AplicacaoId = aplicacao.Id,
                    DescricaoCobranca = cobranca.DescricaoCobranca,
                    ValorBruto = cobranca.ValorBruto,
                    ValorDesconto = cobranca.ValorDesconto,
                    ValorLiquido = cobranca.ValorLiquido,
                    CodigoIdentificadorCupomDesconto = cobranca.CodigoIdentificadorCupomDesconto,
                    Inativa = false
                };

                AddCobranca(ref novaCobranca);

                //se for boleto
                if (beneficiarioBoletoId > 0)
                {
                    // darBaixaUpload marks the charge as paid immediately, without creating any
                    // payment or receivable. OrigemCobranca becomes "Eventos", which is the value
                    // GenerateRecibo matches to print an event receipt.
                    if (darBaixaUpload)
                    {
                        novaCobranca.StatusCobranca = StatusCobranca.Finalizado;
                        novaCobranca.OrigemCobranca = "Eventos";
                        repCobranca.Update(novaCobranca);
                        repCobranca.SaveChanges();
                        ret.Mensagem = "Upload feito com sucesso.";
                    }
                    else
                    {
                        // The cedente is persisted first so that the Boleto payment created inside
                        // ProcessarPagamentoBoleto can reference it.
                        repCedenteBoleto.AddRefCedenteBoleto(ref cedenteBoleto);
                        var beneficiarioBoleto = repBeneficiarioBoleto.GetBeneficiarioBoletoById(beneficiarioBoletoId);
                        ret = ProcessarPagamentoBoleto(novaCobranca.Id, beneficiarioBoleto, cedenteBoleto);
                        if (UError.HasErrors())
                        {
                            ret.Mensagem = "Não foi possível salvar a Cobrança.";
                            return ret;
                        }
                        else
                        {
                            // Zero-value charges are settled as in the manual electronic flow,
                            // with Observacao "Palestrante" on the receivable, and then the
                            // paid-inscription e-mail is attempted.
                            if (novaCobranca.ValorLiquido == 0)
                            {
                                novaCobranca.StatusCobranca = StatusCobranca.Finalizado;

                                var pagToUpdate = repPagamento.GetPagamentoAtivoByCobrancaId(novaCobranca.Id);
                                if (pagToUpdate.Recebivel == null)
                                {
                                    pagToUpdate.Recebivel = new Recebivel(pagToUpdate)
                                    {
                                        DataPagamento = DateTime.Now,
                                        Desconto = novaCobranca.ValorDesconto,
                                        ValorPago = novaCobranca.ValorLiquido,
                                        TipoBaixa = TipoBaixa.Manual,
                                        Observacao = "Palestrante"
                                    };
                                }
                                else
                                {
                                    pagToUpdate.Recebivel.DataPagamento = DateTime.Now;
                                    pagToUpdate.Recebivel.Desconto = novaCobranca.ValorDesconto;
                                    pagToUpdate.Recebivel.ValorPago = novaCobranca.ValorLiquido;
                                    pagToUpdate.Recebivel.TipoBaixa = TipoBaixa.Manual;
                                    pagToUpdate.Recebivel.Observacao = "Palestrante";
                                }

                                repPagamento.Update(pagToUpdate);
                                repPagamento.SaveChanges();

                                if (inscricao == null)
                                {
                                    // The ref parameter has not been replaced yet, so this lookup
                                    // uses the token of the object the caller passed in.
                                    inscricao = _repInscricao.GetInscricaoByTokenCobranca(cobranca.TokenCobranca);
                                }

                                // Sends only when the charge belongs to AplicacaoEnum.MinhaArea,
                                // is Finalizado and has not sent before. The HasSentEmail flag set
                                // there is only staged.
                                SendEmailToInsricaoPaga(inscricao, usuario, novaCobranca);
                            }
                        }
                    }
                }

                //se for cartao
                if (beneficiarioCartaoId > 0)
                {
                    // When both ids are positive, the card runs after the boleto, and its result
                    // replaces the boleto result in ret.
                    var beneficiarioCartao = repBeneficiarioCartao.GetById(beneficiarioCartaoId);
                    ret = ProcessarPagamentoCartao(novaCobranca.Id, codSeguranca, beneficiarioCartao, cedenteCartao);
                }

                // The caller's variable now points to the saved charge, carrying the Id and status
                // set during this call.
                cobranca = novaCobranca;
                transaction.Complete();
            }

            return ret;
        }

        /// <summary>
        /// Saves edits to a charge that has not yet been paid. When the charge's active payment is
        /// a boleto, it regenerates the boleto with the given beneficiary and cedente. Every exit
        /// before Complete, including the error returns and the catch block, rolls the scope back,
        /// but the outcome is still returned as a UMessage string.
        /// </summary>
        public string UpdateDadosCobranca(Cobranca cobranca, int beneficiarioBoletoId, CedenteBoleto cedenteBoleto)
        {
            using (var transaction = new TransactionScope())
            {
                try
                {
                    if (cobranca == null)
                    {
                        return UMessage.SendMessage("Cobrança não encontrada.", UMessageType.Fault);
                    }

                    var pagamentoAntigo = repPagamento.GetPagamentoAtivoByCobrancaId(cobranca.Id);
                    // A receivable on the active payment means money was already recorded, so
                    // editing is refused before anything is written.
                    if (pagamentoAntigo != null && repRecebivel.HasRecebivelByPagamentoId(pagamentoAntigo.Id))
                    {
                        return UMessage.SendMessage("O pagamento desta cobrança já foi efetuado. Cobrança não poderá ser alterada.", UMessageType.Fault);
                    }

                    //atualiza cobrança
                    UpdateCobranca(cobranca);
                    if (UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }

                    //salva log de alteração da cobrança
                    repLogTransacao.LogCobrancaAdd(cobranca.Id, 0, "Log de alteração de cobrança criado com sucesso");

                    //se for boleto, reinicia processamento
                    if (pagamentoAntigo != null && pagamentoAntigo.OpcaoPagamento == OpcaoPagamento.Boleto)
                    {
                        // Only boleto payments are regenerated; a charge with a card payment, or
                        // with none, keeps its payment as it is. The returned object is not used,
                        // and only UError is checked afterwards.
                        var beneficiarioBoleto = repBeneficiarioBoleto.GetBeneficiarioBoletoById(beneficiarioBoletoId);
                        ProcessarPagamentoBoleto(cobranca.Id, beneficiarioBoleto, cedenteBoleto);
                    }

                    if (UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }

                    transaction.Complete();
                    return UMessage.SendSuccess("Cobrança alterada com sucesso");
                }
                catch (Exception ex)
                {
                    return UMessage.SendMessage("Houve um erro ao tentar atualizar a cobrança: " + ex.Message, UMessageType.Fault);
                }
            }
        }

        /// <summary>
        /// Inserts a new charge with both dates set to now and status Registrado, then logs the
        /// creation. With saveChanges false nothing is written here: the log reads pEntity.Id
        /// before any save and is itself staged, so the caller must save. Failures go to UError and
        /// are never thrown.
        /// </summary>
        public void AddRefCobranca(ref Cobranca pEntity, bool saveChanges = true)
        {
            if (pEntity == null)
            {
                UError.AddMessage("É obrigatório informar a cobrança.");
                return;
            }
            // An invalid payer copy stops the insert; this method adds no message of its own for
            // that case.
            if (repUsuarioCobranca.IsInvalid(pEntity.UsuarioCobranca))
            {
                return;
            }
            try
            {
                pEntity.DataAtualizacao = DateTime.Now;
                pEntity.DataCadastro = DateTime.Now;
                pEntity.StatusCobranca = StatusCobranca.Registrado;
                repCobranca.Add(pEntity);
                if (saveChanges)
                {
                    repCobranca.SaveChanges();
                }

                //salva log de alteração da cobrança
                repLogTransacao.LogCobrancaAdd(pEntity.Id, 0, "Log de Adicionar Cobrança criado com sucesso", saveChanges);
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// Turns the UError state left after AddRefCobranca into a UMessage string. A message
        /// already present in UError before the call also makes this report errors.
        /// </summary>
        public string AddCobranca(ref Cobranca pEntity, bool saveChanges = true)
        {
            this.AddRefCobranca(ref pEntity, saveChanges);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Cobrança adicionada com sucesso");
        }

        /// <summary>
        /// Stages the removal of a charge and its dependents without saving; the callers below save
        /// once after all deletions. A charge whose payment has a receivable cannot be removed.
        /// With a payment but no receivable, removal is allowed only while the charge is not
        /// Finalizado. Logs, remittance details, payment and charge are removed together; with no
        /// payment, only logs and charge.
        /// </summary>
        public void DeleteCobranca(Cobranca cobranca)
        {
            if (cobranca == null)
            {
                UError.AddMessage("Cobrança inválida.");
                return;
            }

            if (cobranca.Pagamento != null)
            {
                if (cobranca.Pagamento.Recebivel != null)
                {
                    UError.AddMessage("Cobrança ja tem um pagamento e não foi finalizada, assim não é possivel exclui-lá.");
                    return;
                }
                // Each child collection is copied with ToList before deleting, so removing
                // entities does not alter the collection being enumerated.
                if (cobranca.StatusCobranca != StatusCobranca.Finalizado)
                {
                    //remove log
                    cobranca.LogTransacao.ToList().ForEach(repLogTransacao.Delete);

                    //remove detalheremessaitau
                    cobranca.Pagamento.DetalheRemessaItau.ToList().ForEach(_repDetalheRemessaItau.Delete);

                    //remove pagamento
                    repPagamento.Delete(cobranca.Pagamento);

                    //remove cobranca
                    repCobranca.Delete(cobranca);
                }
                else
                {
                    UError.AddMessage("Cobrança não pode ser excluida pois já foi finalizada.");
                }
            }
            else
            {
                //remove log
                cobranca.LogTransacao.ToList().ForEach(repLogTransacao.Delete);

                //remove cobranca
                repCobranca.Delete(cobranca);
            }
        }

        /// <summary>
        /// Stamps DataAtualizacao and saves. Several callers rely on this save to write changes
        /// they staged through other repositories, such as the receivable in
        /// ProcessarRecebimentoCartao. An exception is recorded in UError and returned as an error
        /// string.
        /// </summary>
        public string UpdateCobranca(Cobranca pEntity)
        {
            if (pEntity == null)
            {
                UError.AddMessage("É obrigatório informar a cobrança.");
                return UMessage.SendErrors();
            }

            try
            {
                pEntity.DataAtualizacao = DateTime.Now;
                repCobranca.Update(pEntity);
                repCobranca.SaveChanges();
                return UMessage.SendSuccess("Cobrança alterada com sucesso");
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
                return UMessage.SendErrors();
            }
        }

        /// <summary>
        /// An unknown token gives a null charge, which DeleteCobranca reports as invalid. Nothing
        /// is saved while UError holds any message.
        /// </summary>
        public string DeleteCobranca(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return UMessage.SendMessage("É obrigatório informar o Id da cobrança.", UMessageType.Fault);
            }
            try
            {
                var cobranca = repCobranca.GetCobrancaByTokenCobranca(token);
                DeleteCobranca(cobranca);
                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }

                repCobranca.SaveChanges();
                return UMessage.SendSuccess("Cobrança excluída com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Asks the Uol.PagSeguro services to cancel the transaction behind the charge. Boleto and
        /// Cartao derive from Pagamento, so each is found by the payment's Id. The sandbox flag
        /// comes from the boleto's beneficiary, or from the card's beneficiary when no active
        /// boleto exists. Only PagSeguroServiceException becomes UError messages and false; other
        /// exceptions reach the caller.
        /// </summary>
        private bool CancelaTransacaoPagSeguro(Cobranca cobranca)
        {
            try
            {
                var boleto = repBoleto.Where(x => x.Id == cobranca.Pagamento.Id).FirstOrDefault(x => x.Ativo);
                var cartao = repCartao.Where(x => x.Id == cobranca.Pagamento.Id).FirstOrDefault(x => x.Ativo);

                var credential = Uol.PagSeguro.Resources.PagSeguroConfiguration.Credentials(
                        boleto != null
                        ? boleto.BeneficiarioBoleto.IsSandbox
                        : cartao.BeneficiarioCartao.IsSandbox);
                // A session is created with the same credential before the cancel request is sent
                // for cobranca.TransactionCode.
                Uol.PagSeguro.Service.SessionService.CreateSession(credential);
                Uol.PagSeguro.Service.CancelService.RequestCancel(credential, cobranca.TransactionCode);
                return true;
            }
            catch (Uol.PagSeguro.Exception.PagSeguroServiceException ex)
            {
                // The HTTP status is also written to the console.
                Console.WriteLine(ex.StatusCode);
                // An Unauthorized status adds a hint about credentials. The service's own error
                // list is added in every case.
                if (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    UError.AddMessage("Não autorizado: Verifique se as credenciais usadas na chamada para o webservice estão corretas.");
                }

                foreach (var error in ex.Errors)
                {
                    UError.AddMessage(error.Message);
                }

                return false;
            }
        }

        /// <summary>
        /// Appends a notification to the charge and saves it, casting the integer status straight
        /// to StatusPagSeguro. When the charge is not found, UpdateCobranca still runs with null
        /// and adds its own message, so two messages are recorded.
        /// </summary>
        public void SaveNotificationPagSeguro(NotificacaoPagSeguroModel model)
        {
            var cobranca = repCobranca.GetCobrancaById(model.CobrancaId);
            if (cobranca == null)
            {
                UError.AddMessage("Cobrança inválida.");
            }
            else
            {
                // The collection is created when null so the Add below does not fail.
                if (cobranca.NotificacoesPagSeguro == null)
                {
                    cobranca.NotificacoesPagSeguro = new List<NotificacaoPagSeguro>();
                }

                cobranca.NotificacoesPagSeguro.Add(new NotificacaoPagSeguro()
                {
                    NotificationCode = model.NotificationCode,
                    TransactionStatus = (StatusPagSeguro)model.TransactionStatus,
                    DataRecebimento = model.DataRecebimento,
                    ValorRecebido = model.ValorRecebido,
                    ValorDesconto = model.ValorDesconto
                });

                cobranca.DataAtualizacao = DateTime.Now;
            }
            UpdateCobranca(cobranca);
        }

        /// <summary>
        /// Cancels the charge found by token and appends model.Observation after a newline. A
        /// charge with a PagSeguro reference and transaction code is first cancelled remotely,
        /// unless the request comes from a PagSeguro notification. If that remote cancel fails, the
        /// charge is left unchanged and the errors are returned. With IsCredit, the credit usage
        /// recorded against this charge is removed.
        /// </summary>
        public string CancelaCobranca(CancelaCobrancaModel model)
        {

            if (string.IsNullOrWhiteSpace(model.Token))
            {
                return UMessage.SendMessage("É obrigatório informar o Id da cobrança.", UMessageType.Fault);
            }
            try
            {
                var cobranca = repCobranca.GetCobrancaByTokenCobranca(model.Token);

                if (cobranca == null)
                {
                    UError.AddMessage("Cobrança inválida.");
                }
                else
                {
                    // The conditions short-circuit, so CancelaTransacaoPagSeguro is called only
                    // when the other three conditions hold.
                    if (!string.IsNullOrEmpty(cobranca.ReferencePagSeguro) && !model.IsNotificationPagSeguro && !string.IsNullOrEmpty(cobranca.TransactionCode) && !CancelaTransacaoPagSeguro(cobranca))
                    {
                        UError.AddMessage("Não foi possível cancelar a cobrança junto ao Pagseguro. Efetue o cancelamento no Pagseguro e aguarde o cancelamento automático no Sgun");
                        if (UError.HasErrors())
                        {
                            return UMessage.SendErrors();
                        }
                    }

                    cobranca.StatusCobranca = StatusCobranca.Cancelado;
                    // Appending to a null Observacoes gives just the newline and the observation,
                    // since string concatenation treats null as empty.
                    cobranca.Observacoes += "\n" + model.Observation;
                    cobranca.DataAtualizacao = DateTime.Now;

                    // For credit charges, the payment link is cleared and every credit usage row
                    // for this charge is deleted. The user is loaded by the login stored on the
                    // charge, then updated and saved through repUsuario.
                    if (model.IsCredit)
                    {
                        string loginUsuario = cobranca.UsuarioCobranca.LoginUsuario;
                        Usuario user = repUsuario.GetUsuarioByLogin(loginUsuario);

                        cobranca.LinkPagamentoPagSeguro = null;

                        repUsuarioCreditoUtilizado.DeleteCreditoUtilizadoByCobrancaId(cobranca.Id);
                        repUsuario.Update(user);
                        repUsuario.SaveChanges();
                    }
                }

                // Runs even when the charge was not found, which adds a second message. The final
                // SaveChanges runs only when UError is empty.
                UpdateCobranca(cobranca);

                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }

                repCobranca.SaveChanges();
                return UMessage.SendSuccess("Cobrança cancelada com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Removes a charge and everything attached to it without the receivable and Finalizado
        /// checks of DeleteCobranca. That covers logs, remittance details, the receivable if any,
        /// the payment, laboratory donations and credit usage rows. A charge with no payment loses
        /// only its logs. Everything is saved once at the end.
        /// </summary>
        public string DeleteCobrancaSemPagamento(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return UMessage.SendMessage("É obrigatório informar o Id da cobrança.", UMessageType.Fault);
            }
            try
            {
                var cobranca = repCobranca.GetCobrancaByTokenCobranca(token);

                if (cobranca == null)
                {
                    UError.AddMessage("Cobrança inválida.");
                }
                else
                {
                    if (cobranca.Pagamento != null)
                    {
                        cobranca.LogTransacao.ToList().ForEach(repLogTransacao.Delete);
                        cobranca.Pagamento.DetalheRemessaItau.ToList().ForEach(_repDetalheRemessaItau.Delete);
                        if (cobranca.Pagamento.Recebivel != null)
                        {
                            repRecebivel.Delete(cobranca.Pagamento.Recebivel);
                        }
                        repPagamento.Delete(cobranca.Pagamento);
                        // A null or empty donation collection is skipped.
                        if (cobranca.DoacaoLaboratorio != null && cobranca.DoacaoLaboratorio.Any())
                        {
                            cobranca.DoacaoLaboratorio.ToList().ForEach(_repDoacaoLaboratorio.Delete);
                        }

                        // Credit usage rows are removed only in this branch, when the charge had a
                        // payment.
                        repUsuarioCreditoUtilizado.DeleteCreditoUtilizadoByCobrancaId(cobranca.Id);
                        repCobranca.Delete(cobranca);
                    }
                    else
                    {
                        cobranca.LogTransacao.ToList().ForEach(repLogTransacao.Delete);
                        repCobranca.Delete(cobranca);
                    }
                }

                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }

                repCobranca.SaveChanges();
                return UMessage.SendSuccess("Cobrança excluída com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Cancels by token without removing the row: the charge is flagged IsDeleted and set to
        /// Cancelado. An unknown token makes the first assignment throw, and the catch block
        /// returns that as an error message.
        /// </summary>
        public string CancelarCobranca(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return UMessage.SendMessage("É obrigatório informar o Id da cobrança.", UMessageType.Fault);
            }
            try
            {
                var cobranca = repCobranca.GetCobrancaByTokenCobranca(token);

                cobranca.IsDeleted = true;
                cobranca.StatusCobranca = StatusCobranca.Cancelado;
                cobranca.DataAtualizacao = DateTime.Now;
                UpdateCobranca(cobranca);

                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }

                repCobranca.SaveChanges();
                return UMessage.SendSuccess("Cobrança cancelada com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Deletes several charges with one save. An empty array is refused. If deleting any charge
        /// records an error, SaveChanges is skipped for all of them.
        /// </summary>
        public string DeleteCobranca(int[] ids)
        {
            if (ids.Length == 0)
            {
                return UMessage.SendMessage("É obrigatório informar ao menos uma cobrança.", UMessageType.Fault);
            }
            try
            {
                // Entity Framework translates Contains on a local array into an IN filter, so all
                // matching charges load in one query.
                var cobrancas = repCobranca.Where(x => ids.Contains(x.Id)).ToList();
                cobrancas.ForEach(DeleteCobranca);

                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }

                repCobranca.SaveChanges();
                return UMessage.SendSuccess("Cobrança excluída com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// This overload and the next both set Processando and save through UpdateCobranca. This
        /// one uses the instance it is given, while the next reloads the charge by id.
        /// </summary>
        public void UpdateStatusCobranca(Cobranca cobranca)
        {
            cobranca.StatusCobranca = StatusCobranca.Processando;
            UpdateCobranca(cobranca);
        }

        public void UpdateStatusCobranca(int cobrancaId)
        {
            var cobranca = repCobranca.GetCobrancaById(cobrancaId);
            cobranca.StatusCobranca = StatusCobranca.Processando;
            UpdateCobranca(cobranca);
        }

        /// <summary>
        /// Marks the charge of a settled payment as Finalizado and appends the observation when one
        /// is given. The charge is reloaded by pagamento.Cobranca.Id instead of being used through
        /// the navigation property.
        /// </summary>
        public void UpdateStatusCobranca(Pagamento pagamento, string observacao = null)
        {
            var cobranca = repCobranca.First(x => x.Id == pagamento.Cobranca.Id);
            cobranca.DataAtualizacao = DateTime.Now;
            cobranca.StatusCobranca = StatusCobranca.Finalizado;
            if (observacao != null)
            {
                cobranca.Observacoes += "\n" + observacao;
            }
            UpdateCobranca(cobranca);
        }

        //TRANSAÇÃO
        public URetornoProcessoDePagamento ProcessarPagamentoCartao(int cobrancaId, string codSeguranca, BeneficiarioCartao beneficiarioCartao, CedenteCartao cedenteCartao)
        {
            var cobranca = repCobranca.GetCobrancaById(cobrancaId);
            var resposta = new Resposta();
            // AddPagamentoCartao clears UError before validating, so the HasErrors checks below
            // reflect only this payment setup.
            AddPagamentoCartao(cobrancaId, beneficiarioCartao, cedenteCartao);

            Pagamento pagamento = repPagamento.GetPagamentoAtivoByCobrancaId(cobrancaId);
            if (!UError.HasErrors())
            {
                repLogTransacao.LogPagamentoAdd(cobrancaId, 0,
                    "Log de solicitação de Pagamento adicionado com sucesso", OpcaoPagamento.Cartao);
            }

            if (!UError.HasErrors())
            {
                UCielo sdk = new UCielo();

                // The expiry year and month are sent as invariant digits without padding, so month
                // 3 becomes "3". The amount uses ValorLiquido.ToString() under the current
                // culture.
                string anoVencimento = cedenteCartao.DataVencimentoCartao.Year.ToString(CultureInfo.InvariantCulture);
                string mesVencimento = cedenteCartao.DataVencimentoCartao.Month.ToString(CultureInfo.InvariantCulture);
                if (sdk.Validate(anoVencimento, mesVencimento, cedenteCartao.Bandeira.ToString(), cedenteCartao.NumeroCartao, cobranca.ValorLiquido.ToString()))
                {
                    resposta = sdk.FazerPagamento(cobranca, codSeguranca, beneficiarioCartao, cedenteCartao);
                }
                else
                {
                    return new URetornoProcessoDePagamento
                    {
                        HtmlBoleto = String.Empty,
                        Mensagem = "Erro ao efetuar o pagamento, dados do cartão inválidos"
                    };
                }

                if (resposta.PagamentoFeito) //PAGAMENTO FEITO;
                {
                    resposta.Descricao = "Sucesso";

                    // ProcessarRecebimentoCartao writes the receivable and finalizes the charge,
                    // saving through UpdateCobranca. The card token and status set after it are
                    // only staged in the shared context.
                    ProcessarRecebimentoCartao(cobrancaId, string.Empty);

                    var card = repCartao.Single(x => x.Id == pagamento.Id);
                    card.TokenCartao = resposta.Tid;
                    card.StatusTransacao = StatusTransacao.AguardandoProcessamento;

                    var user = _repUsuario.GetUsuarioByLogin(cobranca.UsuarioCobranca.LoginUsuario);

                    // Passing true lets the e-mail helper save when it sends; the helper acts only
                    // for AplicacaoEnum.MinhaArea charges that are Finalizado.
                    SendEmailToInsricaoPaga(cobranca, user, true);
                }
                else
                {
                    // The deactivation and the Expirada status are staged. The log call below is
                    // made without passing a save flag.
                    pagamento.Ativo = false;
                    var cartao = repCartao.Single(x => x.Id == pagamento.Id);

                    cartao.StatusTransacao = StatusTransacao.Expirada;
                    repLogTransacao.LogPagamentoAdd(cobranca.Id, resposta.Codigo, resposta.Descricao,
                        OpcaoPagamento.Cartao);
                }
            }

            return new URetornoProcessoDePagamento
            {
                HtmlBoleto = String.Empty,
                Mensagem = resposta.Descricao
            };
        }

        /// <summary>
        /// Looks up the active payment of the charge and hands it to the main overload, which stops
        /// when that payment already has a receivable.
        /// </summary>
        public URetornoProcessoDePagamento ProcessarPagamentoBoleto(int cobrancaId, BeneficiarioBoleto beneficiarioBoleto, CedenteBoleto cedenteBoleto, string hash = "", bool saveChanges = true)
        {
            var pagamentoAtivo = repPagamento.GetPagamentoAtivoByCobrancaId(cobrancaId);

            return ProcessarPagamentoBoleto(pagamentoAtivo, cobrancaId, beneficiarioBoleto, cedenteBoleto, saveChanges, hash);
        }

        /// <summary>
        /// Takes the charge id from the payment and returns a message, instead of throwing, when
        /// the payment is null. hash keeps its empty default on this path.
        /// </summary>
        public URetornoProcessoDePagamento ProcessarPagamentoBoleto(Pagamento pagamentoAtivo, BeneficiarioBoleto beneficiarioBoleto, CedenteBoleto cedenteBoleto, bool saveChanges = true)
        {
            if (pagamentoAtivo != null)
            {
                return ProcessarPagamentoBoleto(pagamentoAtivo, pagamentoAtivo.Cobranca.Id, beneficiarioBoleto, cedenteBoleto, saveChanges);
            }

            return new URetornoProcessoDePagamento
            {
                Mensagem = "Pagamento não pode ser nulo",
                HtmlBoleto = String.Empty
            };
        }

        /// <summary>
        /// Replaces the boleto of a charge. It stops when the current payment already has a
        /// receivable. Otherwise it deactivates that payment, lets AddPagamentoBoleto remove the
        /// old payment data and attach a new Boleto, logs the request and generates the slip.
        /// CodigoBanco "341" goes through GerarBoletoItau and returns HTML. A PagSeguro beneficiary
        /// returns a payment link. Any other beneficiary keeps the new payment but returns an error
        /// message.
        /// </summary>
        public URetornoProcessoDePagamento ProcessarPagamentoBoleto(Pagamento pagamentoAtivo, int cobrancaId, BeneficiarioBoleto beneficiarioBoleto, CedenteBoleto cedenteBoleto, bool saveChanges = true, string hash = "")
        {
            //remove boleto velho caso exista
            if (pagamentoAtivo != null)
            {
                if (pagamentoAtivo.Recebivel != null)
                {
                    return new URetornoProcessoDePagamento
                    {
                        Mensagem = "O pagamento desta cobrança já foi efetuado. Cobrança não poderá ser alterada.",
                        HtmlBoleto = String.Empty
                    };
                }
                // The deactivation is staged before AddPagamentoBoleto, which then clears UError
                // and deletes the charge's current payment and receivable.
                pagamentoAtivo.Ativo = false;
                repPagamento.Update(pagamentoAtivo);
            }

            AddPagamentoBoleto(cobrancaId, beneficiarioBoleto, cedenteBoleto, saveChanges);


            if (UError.HasErrors())
            {
                return new URetornoProcessoDePagamento
                {
                    Mensagem = "Não foi possível adicionar o pagamento.",
                    HtmlBoleto = String.Empty
                };
            }

            // Logged only after the payment was added without errors; saveChanges decides whether
            // the log is written now or by a later save.
            repLogTransacao.LogPagamentoAdd(cobrancaId, 0, "Log de solicitação de Pagamento adicionado com sucesso", OpcaoPagamento.Boleto, "", saveChanges);

            //ADICIONA BOLETO
            UBoletoNet app = new UBoletoNet();
            string boletoGerado = string.Empty;

            var cobranca = repCobranca.GetCobrancaById(cobrancaId);

            // The bank code is compared as a string. A beneficiary that neither has code "341" nor
            // is flagged IsPagSeguro falls through to the error result.
            if (beneficiarioBoleto.CodigoBanco == "341")
            {
                boletoGerado = app.GerarBoletoItau(cobranca, beneficiarioBoleto, cedenteBoleto);
                repCobranca.SaveChanges();
                return new URetornoProcessoDePagamento() { Mensagem = "Sucesso", HtmlBoleto = boletoGerado };

            }
            else if (beneficiarioBoleto.IsPagSeguro)
            {
                var pagSeguroDomain = new UBoletoPagSeguro();
                // The sandbox flag and hash go to the generator; the charge is then updated and
                // saved after the call.
                var urlBoleto = pagSeguroDomain.GerarBoleto(cobranca, beneficiarioBoleto, beneficiarioBoleto.IsSandbox, hash);
                repCobranca.Update(cobranca);
                repCobranca.SaveChanges();
                return new URetornoProcessoDePagamento() { Mensagem = "", LinkPagamento = urlBoleto };
            }

            return new URetornoProcessoDePagamento() { Mensagem = "Não foi possível gerar o boleto. Entre em contato com o suporte técnico.", HtmlBoleto = string.Empty };
        }

        /// <summary>
        /// Dispatches to the boleto or card flow according to which sub-object is present with the
        /// matching OpcaoPagamento, and the boleto wins when both qualify. A cobrancaId of zero or
        /// less, a null payload, or no matching option returns an empty result.
        /// </summary>
        public URetornoProcessoDePagamento ProcessarPagamento(int cobrancaId, DadosPagamento pagamento, string codSeguranca)
        {
            var retorno = new URetornoProcessoDePagamento();

            if (cobrancaId > 0 && pagamento != null)
            {
                //Quando for boleto
                if (pagamento.Boleto != null && pagamento.Boleto.OpcaoPagamento == OpcaoPagamento.Boleto)
                {
                    retorno = ProcessarPagamentoBoleto(cobrancaId, pagamento.Boleto.BeneficiarioBoleto, pagamento.Boleto.CedenteBoleto);
                }
                //Quando for cartão
                else if (pagamento.Cartao != null && pagamento.Cartao.OpcaoPagamento == OpcaoPagamento.Cartao)
                {
                    retorno = ProcessarPagamentoCartao(cobrancaId, codSeguranca, pagamento.Cartao.BeneficiarioCartao, pagamento.Cartao.CedenteCartao);
                }
            }

            return retorno;
        }

        /// <summary>
        /// Replaces the charge's payment with a new active Cartao payment and sets it to
        /// Processando. New beneficiary and cedente records (Id 0) are inserted and saved first, so
        /// the payment can reference them. Any previous receivable and payment are deleted. Returns
        /// the new payment, or null after recording the validation or exception messages in UError.
        /// </summary>
        public Pagamento AddPagamentoCartao(int cobrancaId, BeneficiarioCartao beneficiarioCartao, CedenteCartao cedenteCartao)
        {
            // Clearing UError here discards any messages left by earlier steps of the same
            // request.
            UError.ClearMessages();
            if (cobrancaId <= 0)
            {
                UError.AddMessage("CobrançaId inválido.");
            }

            if (beneficiarioCartao == null)
            {
                UError.AddMessage("É obrigatório informar o beneficiário do pagamento.");
            }

            if (cedenteCartao == null)
            {
                UError.AddMessage("É obrigatório informar os dados do cedente do cartão.");
            }

            if (!UError.HasErrors())
            {
                try
                {
                    if (beneficiarioCartao.Id == 0)
                    {
                        repBeneficiarioCartao.Add(beneficiarioCartao);
                        repPagamento.SaveChanges();
                    }
                    if (cedenteCartao.Id == 0)
                    {
                        repCedenteCartao.Add(cedenteCartao);
                        repPagamento.SaveChanges();
                    }

                    var cobranca = repCobranca.GetCobrancaById(cobrancaId);

                    var pagamento = new Cartao(cobranca)
                    {
                        Ativo = true,
                        OpcaoPagamento = OpcaoPagamento.Cartao,
                        DataTransacao = DateTime.Now,
                        BeneficiarioCartao = beneficiarioCartao,
                        CedenteCartao = cedenteCartao
                    };

                    if (cobranca.Pagamento != null && cobranca.Pagamento.Recebivel != null)
                    {
                        repRecebivel.Delete(cobranca.Pagamento.Recebivel);
                    }

                    if (cobranca.Pagamento != null)
                    {
                        repPagamento.Delete(cobranca.Pagamento);
                    }

                    cobranca.Pagamento = pagamento;
                    cobranca.StatusCobranca = StatusCobranca.Processando;
                    cobranca.DataAtualizacao = DateTime.Now;

                    repCobranca.Update(cobranca);
                    // UpdateStatusCobranca reloads the charge by id, sets Processando again and
                    // saves. That save is what writes the new payment and the deletions staged
                    // above.
                    UpdateStatusCobranca(cobrancaId);

                    return pagamento;

                }
                catch (Exception ex)
                {
                    UError.AddMessage(ex.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces the charge's payment with a new active Boleto in Processando. Old data is
        /// removed in this order: receivable, then the old Boleto with its DetalheRemessaItau rows,
        /// then the Pagamento. New beneficiary or cedente records are only staged, and nothing is
        /// written unless saveChanges is true.
        /// </summary>
        public string AddPagamentoBoleto(int cobrancaId, BeneficiarioBoleto beneficiarioBoleto, CedenteBoleto cedenteBoleto, bool saveChanges = true, string atendente = null)
        {

            // Clearing UError here means that a caller checking HasErrors right after this call
            // sees only this method's validation and exception messages.
            UError.ClearMessages();
            if (cobrancaId <= 0)
            {
                UError.AddMessage("CobrançaId inválido.");
            }

            if (beneficiarioBoleto == null)
            {
                UError.AddMessage("É obrigatório informar o beneficiário do pagamento.");
            }

            if (cedenteBoleto == null)
            {
                UError.AddMessage("É obrigatório informar os dados de cedente do boleto.");
            }

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            try
            {
                var cobranca = repCobranca.GetCobrancaById(cobrancaId);

                if (cobranca.Pagamento != null)
                {
                    if (cobranca.Pagamento.Recebivel != null)
                    {
                        repRecebivel.Delete(cobranca.Pagamento.Recebivel);
                    }

                    // The old Boleto is loaded separately so that its DetalheRemessaItau rows can
                    // be deleted before it.
                    var pagamentoAntigo = repBoleto.GetBoletoByCobrancaId(cobranca.Id);
                    if (pagamentoAntigo != null)
                    {
                        if (pagamentoAntigo.DetalheRemessaItau != null)
                        {
                            pagamentoAntigo.DetalheRemessaItau.ToList().ForEach(_repDetalheRemessaItau.Delete);
                        }
                        repBoleto.Delete(pagamentoAntigo);
                    }

                    repPagamento.Delete(cobranca.Pagamento);
                }

                var pagamento = new Boleto(cobranca)
                {
                    Ativo = true,
                    OpcaoPagamento = OpcaoPagamento.Boleto,
                    DataTransacao = DateTime.Now
                };

                // New records are staged only; they are inserted by the save below or by a later
                // save from the caller.
                if (beneficiarioBoleto.Id == 0)
                {
                    repBeneficiarioBoleto.Add(beneficiarioBoleto);
                }
                pagamento.BeneficiarioBoleto = beneficiarioBoleto;

                if (cedenteBoleto.Id == 0)
                {
                    repCedenteBoleto.Add(cedenteBoleto);
                }
                pagamento.CedenteBoleto = cedenteBoleto;

                cobranca.StatusCobranca = StatusCobranca.Processando;
                cobranca.DataAtualizacao = DateTime.Now;
                cobranca.Pagamento = pagamento;
                pagamento.Cobranca = cobranca;

                repCobranca.Update(cobranca);

                if (saveChanges)
                {
                    repCobranca.SaveChanges();
                }

                return UMessage.SendSuccess("Pagamento adicionado com sucesso");
            }
            catch (Exception ex)
            {
                // The exception is both recorded in UError, which callers test, and returned as
                // the string.
                UError.AddMessage(ex.Message);
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Same replacement for a charge that is already loaded, except that DetalheRemessaItau
        /// rows are not touched and an exception is only returned in the string, not added to
        /// UError. Calls in this class that pass exactly three arguments bind to the private bool
        /// overload instead, because C# prefers the candidate that needs no default arguments.
        /// </summary>
        public string AddPagamentoBoleto(Cobranca cobranca, BeneficiarioBoleto beneficiarioBoleto, CedenteBoleto cedenteBoleto, bool saveChanges = true)
        {
            UError.ClearMessages();
            if (cobranca == null)
            {
                UError.AddMessage("Cobrança inválida.");
            }

            if (beneficiarioBoleto == null)
            {
                UError.AddMessage("É obrigatório informar o beneficiário do pagamento.");
            }

            if (cedenteBoleto == null)
            {
                UError.AddMessage("É obrigatório informar os dados de cedente do boleto.");
            }

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            try
            {
                var pagamento = new Boleto(cobranca)
                {
                    Ativo = true,
                    OpcaoPagamento = OpcaoPagamento.Boleto,
                    DataTransacao = DateTime.Now
                };

                if (beneficiarioBoleto.Id == 0)
                {
                    repBeneficiarioBoleto.Add(beneficiarioBoleto);
                }
                pagamento.BeneficiarioBoleto = beneficiarioBoleto;

                if (cedenteBoleto.Id == 0)
                {
                    repCedenteBoleto.Add(cedenteBoleto);
                }
                pagamento.CedenteBoleto = cedenteBoleto;
                
                if (cobranca.Pagamento != null && cobranca.Pagamento.Recebivel != null)
                {
                    repRecebivel.Delete(cobranca.Pagamento.Recebivel);
                }

                if (cobranca.Pagamento != null)
                {
                    repPagamento.Delete(cobranca.Pagamento);
                }

                cobranca.Pagamento = pagamento;
                cobranca.StatusCobranca = StatusCobranca.Processando;
                cobranca.DataAtualizacao = DateTime.Now;

                repCobranca.Update(cobranca);

                if (saveChanges)
                {
                    repCobranca.SaveChanges();
                }

                return UMessage.SendSuccess("Pagamento adicionado com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Queues a CNAB 400 return file and processes it unless another file is already in
        /// progress. A file name that is already stored is treated as imported and skipped,
        /// whatever its content. The bytes are saved with status AguardandoProcessamento before
        /// processing starts. A file left waiting is picked up later by ContinuaProcessamentoCnab
        /// or by the chaining at the end of ProcessaCnab.
        /// </summary>
        public string LerArquivoRetornoCnab400Itau(string fileName, FileStream arquivo)
        {
            Cnab cnab = new Cnab();
            try
            {
                if (_repCnab.Where(x => x.Arquivo == fileName).Any())
                {
                    return UMessage.SendSuccess("Arquivo ja foi importado.");
                }
                cnab.Arquivo = fileName;
                // The whole file content is stored on the Cnab row, so processing can resume later
                // from the database alone.
                cnab.Stream = arquivo.GetBytes();
                cnab.Status = CnabStatus.AguardandoProcessamento;

                _repCnab.Add(cnab);
                _repCnab.SaveChanges();

                // This query runs after the new row was saved as AguardandoProcessamento, so it is
                // true only when some other file is EmProcessamento. The new file then stays
                // queued.
                if (_repCnab.Where(x => x.Status == CnabStatus.EmProcessamento).Any())
                {
                    return UMessage.SendSuccess("Processamento esta em aguardo!");
                }

                // Position is reset after GetBytes. ProcessaCnab parses cnab.Stream rather than
                // this stream.
                arquivo.Position = 0;
                ProcessaCnab(cnab);
                return UMessage.SendSuccess("Processamento finalizado com sucesso!");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Resumes queued work. A file left in EmProcessamento is taken first; otherwise the oldest
        /// AguardandoProcessamento file by DataCadastro is taken. ProcessaCnab then chains through
        /// the remaining waiting files.
        /// </summary>
        public void ContinuaProcessamentoCnab()
        {
            var cnabs = _repCnab.Where(x => x.Status != CnabStatus.Processado).OrderBy(x => x.DataCadastro);

            if (cnabs.Any())
            {
                var cnabProcessamento = cnabs.FirstOrDefault(x => x.Status == CnabStatus.EmProcessamento);
                if (cnabProcessamento != null)
                {
                    ProcessaCnab(cnabProcessamento);
                }
                else
                {
                    var cnabAguardando = cnabs.FirstOrDefault(x => x.Status == CnabStatus.AguardandoProcessamento);
                    if (cnabAguardando != null)
                    {
                        ProcessaCnab(cnabAguardando);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a stored return file. Only details with CodigoOcorrencia 6 are handled; each is
        /// matched to a payment, checked, and either settled through AddRetornoRecebivel or
        /// recorded as an error. Results are stored as JSON on the Cnab, the file bytes are dropped
        /// and admins are notified. The next waiting file is then processed by a recursive call, so
        /// a long queue deepens the call stack.
        /// </summary>
        private void ProcessaCnab(Cnab cnab)
        {
            var retorno = new CnabRetornoModel();
            var app = new UBoletoNet();
            // EmProcessamento is saved before any work, so a concurrent
            // LerArquivoRetornoCnab400Itau sees it and only queues its file. A resumed file
            // already in that state is not saved again.
            if (cnab.Status != CnabStatus.EmProcessamento)
            {
                cnab.Status = CnabStatus.EmProcessamento;
                _repCnab.SaveChanges();
            }

            var leituraConteudo = app.LerArquivoRetornoCnab400Itau(new MemoryStream(cnab.Stream));

            foreach (var detalhe in leituraConteudo.Where(x => x.CodigoOcorrencia == 6))
            {
                // Convert.ToInt32 and int.Parse throw on non-numeric text and sit outside the try
                // below. Such a detail ends the run with the Cnab still EmProcessamento, which
                // ContinuaProcessamentoCnab takes first.
                var numCarteira = Convert.ToInt32(detalhe.NumCarteira);
                Pagamento pagto = null;
                // NossoNumero means different things depending on the carteira. When the
                // beneficiary with this Carteira uses CobrancaRegistrada, it is the Pagamento id,
                // and an inactive payment found this way is reactivated and saved. Otherwise it is
                // the Cobranca id, and that charge's active payment is used.
                if (repBeneficiarioBoleto.First(b => b.Carteira == numCarteira) != null && repBeneficiarioBoleto.First(b => b.Carteira == numCarteira).CobrancaRegistrada)
                {
                    pagto = repPagamento.GetPagamentoById(Convert.ToInt32(detalhe.NossoNumero));
                    if (pagto != null && !pagto.Ativo)
                    {
                        pagto.Ativo = true;
                        repPagamento.Update(pagto);
                        repPagamento.SaveChanges();
                    }
                }
                else
                {
                    pagto = repPagamento.GetPagamentoAtivoByCobrancaId(int.Parse(detalhe.NossoNumero));
                }

                // The amount compared with the charge is ValorPago plus TarifaCobranca. For
                // example, 98.50 plus 1.50 gives 100.00, which matches a ValorLiquido of 100.00.
                var valorPago = detalhe.ValorPago + detalhe.TarifaCobranca;

                // The checks run in this order, and the first hit records an error and moves on to
                // the next detail: no payment found, charge already Finalizado, charge Cancelado,
                // or amount different from ValorLiquido.
                if (pagto == null)
                {
                    retorno.CnabErros.Add(new CnabErroModel
                    {
                        NumDocumento = int.Parse(detalhe.NossoNumero),
                        ValorPago = valorPago,
                        ValorLiquido = detalhe.ValorPago,
                        ValorTarifa = detalhe.TarifaCobranca,
                        Nome = detalhe.NomeSacado,
                        ErrorMessage = "Pagamento não foi identificado."
                    });
                    continue;
                }
                else if (pagto.Cobranca.StatusCobranca == StatusCobranca.Finalizado)
                {
                    retorno.CnabErros.Add(new CnabErroModel
                    {
                        NumDocumento = int.Parse(detalhe.NossoNumero),
                        ValorPago = valorPago,
                        ValorLiquido = detalhe.ValorPago,
                        ValorTarifa = detalhe.TarifaCobranca,
                        ValorCobranca = pagto.Cobranca.ValorLiquido,
                        Nome = pagto.Cobranca.UsuarioCobranca.Nome,
                        Tipo = pagto.Cobranca.DescricaoCobranca,
                        Login = pagto.Cobranca.UsuarioCobranca.LoginUsuario,
                        ErrorMessage = "O pagamento foi recebido anteriormente por baixa"
                    });
                    continue;
                }
                else if(pagto.Cobranca.StatusCobranca == StatusCobranca.Cancelado)
                {
                    // For cancelled charges, the error text is JSON carrying the payment id and a
                    // note when ValorBruto differs from ValorTitulo. The full detail is kept in
                    // DetalheRetorno; AddRecebivelParcial and AddRecebivelPagamentos match on that
                    // detail to settle these entries later.
                    var valorDocumentForaPadrao =  ( pagto.Cobranca.ValorBruto != detalhe.ValorTitulo );

                    retorno.CnabErros.Add(new CnabErroModel
                    {
                        NumDocumento = int.Parse(detalhe.NossoNumero),
                        ValorPago = valorPago,
                        ValorLiquido = detalhe.ValorPago,
                        ValorTarifa = detalhe.TarifaCobranca,
                        ValorCobranca = pagto.Cobranca.ValorLiquido,
                        Nome = pagto.Cobranca.UsuarioCobranca.Nome,
                        Tipo = pagto.Cobranca.DescricaoCobranca,
                        Login = pagto.Cobranca.UsuarioCobranca.LoginUsuario,
                        ErrorMessage = JsonConvert.SerializeObject(new
                        {
                            ErrorMessage = "A cobrança está cancelada"+ ( valorDocumentForaPadrao ? " e o valor bruto da cobrança está diferente do valor bruto do pagamento." : "."),
                            PagamentoId = pagto.Id,
                        }),
                        DetalheRetorno = detalhe.ConvertChilds<DetalheRetornoModel>()
                    });
                    continue;
                }
                else if (valorPago != pagto.Cobranca.ValorLiquido)
                {
                    // This is an exact decimal comparison, so a difference of a single cent sends
                    // the detail to the error list.
                    retorno.CnabErros.Add(new CnabErroModel
                    {
                        NumDocumento = int.Parse(detalhe.NossoNumero),
                        ValorPago = valorPago,
                        ValorLiquido = detalhe.ValorPago,
                        ValorTarifa = detalhe.TarifaCobranca,
                        ValorCobranca = pagto.Cobranca.ValorLiquido,
                        Nome = pagto.Cobranca.UsuarioCobranca.Nome,
                        Tipo = pagto.Cobranca.DescricaoCobranca,
                        Login = pagto.Cobranca.UsuarioCobranca.LoginUsuario,
                        ErrorMessage = "O valor pago está diferente do valor líquido da cobrança."
                    });
                    continue;
                }
                else
                {
                    // An exception while settling one detail is recorded against that detail only,
                    // and the loop continues with the next detail.
                    try
                    {
                        AddRetornoRecebivel(detalhe, pagto, ref retorno);
                    }
                    catch (Exception ex)
                    {
                        retorno.CnabErros.Add(new CnabErroModel
                        {
                            NumDocumento = int.Parse(detalhe.NossoNumero),
                            ValorPago = valorPago,
                            ValorLiquido = detalhe.ValorPago,
                            ValorTarifa = detalhe.TarifaCobranca,
                            ValorCobranca = pagto.Cobranca.ValorLiquido,
                            Nome = pagto.Cobranca.UsuarioCobranca.Nome,
                            Tipo = pagto.Cobranca.DescricaoCobranca,
                            Login = pagto.Cobranca.UsuarioCobranca.LoginUsuario,
                            ErrorMessage = ex.Message
                        });
                    }
                }
            }

            // Errors and successes are stored as JSON strings; AddRecebivelParcial later
            // deserializes them, edits them and writes them back.
            cnab.DetalhesErros = JsonConvert.SerializeObject(retorno.CnabErros);
            cnab.DetalhesSucessos = JsonConvert.SerializeObject(retorno.CnabSucessos);
            cnab.Status = CnabStatus.Processado;
            cnab.DataModificado = DateTime.Now;
            // The file bytes are cleared once processing ends, so a processed Cnab cannot be
            // parsed again from the database.
            cnab.Stream = null;

            _repCnab.Update(cnab);
            _repCnab.SaveChanges();

            // Notifies admin users whose Categoria is 1 or 2. The notifications name the file and
            // are saved together after the loop.
            var adminCnabAdmin = repUsuario.Where(x => x.IsAdmin && (x.Categoria == 1 || x.Categoria == 2)).ToList();

            adminCnabAdmin.ForEach(u =>
            {
                _repNotificacao.Add(u, string.Format("O arquivo {0} de Cnab finalizou o processamento.", cnab.Arquivo));
            });

            _repNotificacao.SaveChanges();

            // Continues with the oldest waiting file by DataCadastro, so files queued during this
            // run are handled before the outermost call returns.
            var cnabsAguardandoProcessamento = _repCnab.Where(x => x.Status == CnabStatus.AguardandoProcessamento);

            if (cnabsAguardandoProcessamento.Any())
            {
                var cnab2 = cnabsAguardandoProcessamento.OrderBy(x => x.DataCadastro).First();
                ProcessaCnab(cnab2);
            }
        }

        /// <summary>
        /// Settles a matched payment from a return detail. When the payment already has a
        /// receivable with the same ValorPago (fee included), the detail is treated as already
        /// recorded and is only added to the successes. Otherwise the receivable is created or
        /// overwritten, the receipt logged, the charge finalized and saved, and the inscription
        /// e-mail attempted.
        /// </summary>
        private void AddRetornoRecebivel(DetalheRetorno detalheRetorno, Pagamento pagamento, ref CnabRetornoModel retorno)
        {
            var valorPago = detalheRetorno.ValorPago + detalheRetorno.TarifaCobranca;

            // For example, an existing receivable of 100.00 and a detail totalling 100.00 leave
            // everything as it is, while an existing receivable of 90.00 is overwritten with
            // 100.00.
            var recebivel = (pagamento.Recebivel != null && pagamento.Recebivel.ValorPago == valorPago) ? pagamento.Recebivel : null;

            if (recebivel == null)
            {
                if (pagamento.Recebivel == null)
                {
                    pagamento.Recebivel = new Recebivel(pagamento)
                    {
                        DataPagamento = detalheRetorno.DataCredito,
                        ValorPago = valorPago,
                        ValorTarifa = detalheRetorno.TarifaCobranca,
                        Desconto = CalculaDescontoRecebivel(pagamento.Cobranca.ValorLiquido, valorPago),
                        TipoBaixa = TipoBaixa.Automatico
                    };
                }
                else
                {
                    pagamento.Recebivel.DataPagamento = detalheRetorno.DataCredito;
                    pagamento.Recebivel.ValorPago = valorPago;
                    pagamento.Recebivel.ValorTarifa = detalheRetorno.TarifaCobranca;
                    pagamento.Recebivel.Desconto = CalculaDescontoRecebivel(pagamento.Cobranca.ValorLiquido, valorPago);
                    pagamento.Recebivel.TipoBaixa = TipoBaixa.Automatico;
                }

                repPagamento.Update(pagamento);
                repLogTransacao.LogRecebimentoAdd(pagamento.Cobranca.Id, 0,
                    "Log de Recebimento adicionado com sucesso", OpcaoPagamento.Boleto);
                // UpdateStatusCobranca saves, writing the receivable and log staged above together
                // with the Finalizado status.
                UpdateStatusCobranca(pagamento);
                SendEmailToInsricaoPaga(pagamento);
            }

            retorno.CnabSucessos.Add(new CnabSucessoModel
            {
                NumDocumento = int.Parse(detalheRetorno.NossoNumero),
                ValorPago = detalheRetorno.ValorPago + detalheRetorno.TarifaCobranca,
                ValorLiquido = detalheRetorno.ValorPago,
                ValorTarifa = detalheRetorno.TarifaCobranca,
                ValorCobranca = pagamento.Cobranca.ValorLiquido,
                Nome = pagamento.Cobranca.UsuarioCobranca.Nome,
                Tipo = pagamento.Cobranca.DescricaoCobranca,
                Login = pagamento.Cobranca.UsuarioCobranca.LoginUsuario,
                CorrecaoManual = false
            });
        }

        /// <summary>
        /// Resolves both ids to entities and delegates.
        /// </summary>
        public string AddRecebivelParcial(DetalheRetorno detalheRetorno, int pagamentoId, int cnabId)
        {
            return AddRecebivelParcial(detalheRetorno, repPagamento.GetPagamentoById(pagamentoId), _repCnab.First(x => x.Id == cnabId));
        }

        /// <summary>
        /// Settles by hand a detail that a Cnab run left among its errors, and moves it to the
        /// successes with CorrecaoManual true. With a payment and its charge, the receivable is
        /// written and the charge finalized unless it is already Finalizado. With only the Cnab,
        /// the stored error entry is copied to the successes without touching any payment. Without
        /// a Cnab, an error is recorded.
        /// </summary>
        public string AddRecebivelParcial(DetalheRetorno detalheRetorno, Pagamento pagamento, Cnab cnab)
        {
            string msg = "A baixa do pagamento foi efetuada com sucesso!";
            if (cnab != null && pagamento != null && pagamento.Cobranca != null)
            {

                // A Finalizado charge is not settled a second time, but its detail is still moved
                // to the success list below.
                if (pagamento.Cobranca.StatusCobranca != StatusCobranca.Finalizado) //verifica status
                {
                    var valorPago = detalheRetorno.ValorPago + detalheRetorno.TarifaCobranca;

                    if (pagamento.Recebivel == null)
                    {
                        pagamento.Recebivel = new Recebivel(pagamento)
                        {
                            DataPagamento = detalheRetorno.DataCredito,
                            ValorPago = valorPago,
                            ValorTarifa = detalheRetorno.TarifaCobranca,
                            Desconto = CalculaDescontoRecebivel(pagamento.Cobranca.ValorLiquido, valorPago),
                            TipoBaixa = TipoBaixa.Automatico
                        };
                    }
                    else
                    {
                        pagamento.Recebivel.DataPagamento = detalheRetorno.DataCredito;
                        pagamento.Recebivel.ValorPago = valorPago;
                        pagamento.Recebivel.ValorTarifa = detalheRetorno.TarifaCobranca;
                        pagamento.Recebivel.Desconto = CalculaDescontoRecebivel(pagamento.Cobranca.ValorLiquido, valorPago);
                        pagamento.Recebivel.TipoBaixa = TipoBaixa.Automatico;
                    }

                    repPagamento.Update(pagamento);
                    repLogTransacao.LogRecebimentoAdd(pagamento.Cobranca.Id, 0,
                        "Log de Recebimento adicionado com sucesso", OpcaoPagamento.Boleto);
                    var observacao = "Cobrança Corrigido Manualmente deviso ao erro de Cnab.";
                    // Same finalization as an automatic settlement, with an observation noting the
                    // manual correction appended to the charge.
                    UpdateStatusCobranca(pagamento, observacao);
                    SendEmailToInsricaoPaga(pagamento);
                }


                //cria lista de sucesso e erro
                var listaSucesso = JsonConvert.DeserializeObject<List<CnabSucessoModel>>(cnab.DetalhesSucessos);
                listaSucesso.Add(new CnabSucessoModel
                {
                    NumDocumento = int.Parse(detalheRetorno.NossoNumero),
                    ValorPago = detalheRetorno.ValorPago,
                    ValorLiquido = detalheRetorno.ValorPago - detalheRetorno.TarifaCobranca,
                    ValorTarifa = detalheRetorno.TarifaCobranca,
                    ValorCobranca = pagamento.Cobranca.ValorLiquido,
                    Nome = pagamento.Cobranca.UsuarioCobranca.Nome,
                    Tipo = pagamento.Cobranca.DescricaoCobranca,
                    Login = pagamento.Cobranca.UsuarioCobranca.LoginUsuario,
                    CorrecaoManual = true
                });

                var listaErro = JsonConvert.DeserializeObject<List<CnabErroModel>>(cnab.DetalhesErros);
                // Only error entries that carry a DetalheRetorno, which ProcessaCnab stores for
                // cancelled charges, can match here. When none matches, Remove receives null and
                // the error list stays as it was.
                var erroRemove = listaErro.FirstOrDefault(x => x.DetalheRetorno != null && x.DetalheRetorno.NossoNumero == detalheRetorno.NossoNumero);

                listaErro.Remove(erroRemove);
                cnab.DetalhesErros = JsonConvert.SerializeObject(listaErro);
                cnab.DetalhesSucessos = JsonConvert.SerializeObject(listaSucesso);
                _repCnab.Update(cnab);
                repCobranca.SaveChanges();
            }
            else if (cnab != null)
            {
                var listaSucesso = JsonConvert.DeserializeObject<List<CnabSucessoModel>>(cnab.DetalhesSucessos);
                var listaErro = JsonConvert.DeserializeObject<List<CnabErroModel>>(cnab.DetalhesErros);
                // Here the entry is matched by NumDocumento; its fields are read below, so an
                // entry must exist for the given NossoNumero.
                var erroRemove = listaErro.FirstOrDefault(x => x.NumDocumento == Convert.ToInt32(detalheRetorno.NossoNumero));

                // ValorLiquido is derived from the stored entry; for example, ValorPago 100.00 and
                // ValorTarifa 1.50 give 98.50.
                listaSucesso.Add(new CnabSucessoModel
                {
                    NumDocumento = int.Parse(detalheRetorno.NossoNumero),
                    ValorPago = erroRemove.ValorPago,
                    ValorLiquido = (erroRemove.ValorPago - erroRemove.ValorTarifa),
                    ValorTarifa = erroRemove.ValorTarifa,
                    ValorCobranca = erroRemove.ValorCobranca,
                    Nome = erroRemove.Nome,
                    Tipo = erroRemove.Tipo,
                    Login = erroRemove.Login,
                    CorrecaoManual = true
                });

                listaErro.Remove(erroRemove);
                cnab.DetalhesErros = JsonConvert.SerializeObject(listaErro);
                cnab.DetalhesSucessos = JsonConvert.SerializeObject(listaSucesso);
                _repCnab.Update(cnab);
                repCobranca.SaveChanges();
                msg = "Pagamento corrigido com sucesso.";
            }
            else
            {
                UError.AddMessage("Cnab e/ou pagamento inválidos.");
            }

            if (!UError.HasErrors())
            {
                return UMessage.SendSuccess(msg);
            }
            else
            {
                return UMessage.SendErrors();
            }
        }

        /// <summary>
        /// The discount is the shortfall of the payment against the net charge and is never
        /// negative. For example, 100.00 due and 90.00 paid gives 10.00, while 100.00 due and
        /// 110.00 paid gives 0.
        /// </summary>
        public decimal CalculaDescontoRecebivel(decimal valorLiquidoCobranca, decimal valorPago)
        {
            if (valorLiquidoCobranca >= valorPago)
            {
                return valorLiquidoCobranca - valorPago;
            }

            return decimal.Zero;
        }

        /// <summary>
        /// Records an automatic receivable for a card payment equal to the full ValorLiquido and
        /// dated at the transaction time. It logs the receipt with urlProcessamento and finalizes
        /// the charge through UpdateStatusCobranca, which saves. Returns false when an exception
        /// occurs, for example when the charge has no active payment.
        /// </summary>
        public bool ProcessarRecebimentoCartao(int cobrancaId, string urlProcessamento)
        {
            bool processado = false;
            Pagamento pagamento = repPagamento.GetPagamentoAtivoByCobrancaId(cobrancaId);

            try
            {
                if (pagamento.Recebivel == null)
                {
                    pagamento.Recebivel = new Recebivel(pagamento)
                    {
                        DataPagamento = pagamento.DataTransacao,
                        ValorPago = pagamento.Cobranca.ValorLiquido,
                        TipoBaixa = TipoBaixa.Automatico
                    };
                }
                else
                {
                    pagamento.Recebivel.DataPagamento = pagamento.DataTransacao;
                    pagamento.Recebivel.ValorPago = pagamento.Cobranca.ValorLiquido;
                    pagamento.Recebivel.TipoBaixa = TipoBaixa.Automatico;
                }

                repPagamento.Update(pagamento);
                repLogTransacao.LogRecebimentoAdd(cobrancaId, 0,
                    "Log de Recebimento adicionado com sucesso", OpcaoPagamento.Cartao, urlProcessamento);
                // processado is set before the status update. An error inside UpdateCobranca is
                // recorded in UError, not thrown, so the result stays true.
                processado = true;
                UpdateStatusCobranca(pagamento);

            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }

            return processado;
        }

        /// <summary>
        /// model is first tried as an event id. When no event has that id, it is treated as a year,
        /// and the event becomes one listed in the comma-separated EventosCongressos setting whose
        /// DataInicial falls in that year. The result is the users with an inscription to that
        /// event whose token matches a Finalizado charge carrying the event's description.
        /// </summary>
        public List<Usuario> GetUsuariosWithInscricoesPagas(int model)
        {
            var evento = _repEvento.GetEventoById(model);
            if (evento == null)
            {
                var ids = Business.Utils.UAppSettings.GetSetting("EventosCongressos").Split(',').Select(x => Convert.ToInt32(x)).ToArray();
                evento = _repEvento.First(x => ids.Contains(x.Id) && x.DataInicial.Year == model);
            }

            // Tokens are lowered on both sides so case differences do not break the join. Empty
            // and null inscription tokens are excluded first.
            var inscricoesPagas = _repInscricao.Where(x => x.EventoId == evento.Id && x.TokenCobranca != "" && x.TokenCobranca != null).Join(repCobranca.Where(y => y.StatusCobranca == StatusCobranca.Finalizado && y.DescricaoCobranca == evento.Descricao), i => i.TokenCobranca.ToLower(), c => c.TokenCobranca.ToLower(), (i, c) => i);

            // The inscription query stays composed until ToList, so the join runs inside the user
            // query; Emails is included for the caller.
            var usuariosWithInscricaoPaga =
                repUsuario.Include("Emails").Where(
                    x => x.UsuarioEvento.Any(y => y.LoginUsuario == x.Login && inscricoesPagas.Any(z => z.UsuarioEvento == y))).ToList();
            return usuariosWithInscricaoPaga;
        }

        public List<Usuario> GetAssociadosWithInscricoesPagas(int model)
        {
            // Filters in memory after the users are loaded, keeping those with an associate link
            // that has no DataFim.
            return GetUsuariosWithInscricoesPagas(model).Where(x => x.RelUsuarioAssociado.Any(y => !y.DataFim.HasValue)).ToList();
        }

        /// <summary>
        /// Loads the user by the login stored on the charge and defers to the charge overload.
        /// </summary>
        private void SendEmailToInsricaoPaga(Pagamento pagamento, bool saveChanges = true)
        {
            Usuario user = _repUsuario.GetUsuarioByLogin(pagamento.Cobranca.UsuarioCobranca.LoginUsuario);
            Cobranca cobranca = pagamento.Cobranca;
            SendEmailToInsricaoPaga(cobranca, user, saveChanges);
        }

        /// <summary>
        /// Looks up the inscription by the charge token only for AplicacaoEnum.MinhaArea charges
        /// that are Finalizado and not yet e-mailed. It saves only when saveChanges is true;
        /// otherwise the HasSentEmail change stays staged.
        /// </summary>
        private void SendEmailToInsricaoPaga(Cobranca cobranca, Usuario user, bool saveChanges = true)
        {
            if (cobranca.AplicacaoId == (int)AplicacaoEnum.MinhaArea && cobranca.StatusCobranca == StatusCobranca.Finalizado
                && !cobranca.HasSentEmail)
            {

                Data.Entities.Evento.Inscricao inscricao = _repInscricao.GetInscricaoByTokenCobranca(cobranca.TokenCobranca);

                SendEmailToInsricaoPaga(inscricao, user, cobranca);

                if (saveChanges)
                {
                    repCobranca.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Sends the paid-inscription e-mail to all of the user's addresses, joined with ";".
        /// HasSentEmail is set only when sending reports success, so a failed send is tried again
        /// on a later call. The update is staged, not saved.
        /// </summary>
        private void SendEmailToInsricaoPaga(Data.Entities.Evento.Inscricao inscricao, Usuario user, Cobranca cobranca)
        {
            if (inscricao != null
                && user != null
                && cobranca != null
                && cobranca.AplicacaoId == (int)AplicacaoEnum.MinhaArea
                && cobranca.StatusCobranca == StatusCobranca.Finalizado
                && !cobranca.HasSentEmail)
            {
                if (user.Emails == null || !user.Emails.Any())
                {
                    return;
                }

                EmailUsuario email = new EmailUsuario(string.Join(";", user.Emails.Select(x => x.Descricao).ToArray()), user.Nome);
                if (email.EnviarNotificaçãoInscricaoPaga(inscricao, user))
                {
                    cobranca.HasSentEmail = true;
                    repCobranca.Update(cobranca);
                }
            }
        }



        /// <summary>
        /// Creates or refreshes the charge of an event inscription, and exactly one of the two link
        /// ids must be positive. When the inscription already uses the chosen boleto link and has a
        /// charge, that charge gets a new boleto. Otherwise any existing charge is cancelled and
        /// BaixaPagamento creates a new one with the chosen payment.
        /// </summary>
        public Cobranca SaveInscricaoCobranca(Data.Entities.Evento.Inscricao inscricao, Usuario user, int beneficiarioBoletoEventoId,
            int beneficiarioCartaoEventoId,
            CedenteBoleto cedenteBoleto,
            CedenteCartao cedenteCartao = null,
            string codSeguranca = "0",
            int appId = (int)AplicacaoEnum.MinhaArea)
        {
            if (inscricao == null)
            {
                UError.AddMessage("A Inscrição não pode ser nula.");
                return null;
            }

            // An inscription without a charge yields null here and goes straight to BaixaPagamento
            // once the id check passes.
            var cobranca = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);

            //somente um deve ser diferente de vazio e maior que 0
            if ((beneficiarioBoletoEventoId > 0 && beneficiarioCartaoEventoId > 0) || (beneficiarioBoletoEventoId == 0 && beneficiarioCartaoEventoId == 0))
            {
                UError.AddMessage("Beneficiario Boleto ou Beneficiario Cartão inválidos.");
                return null;
            }

            //Fluxo de pagamento - boleto
            if (inscricao.BeneficiariosBoletoEventoId == beneficiarioBoletoEventoId &&
                cobranca != null)
            {
                // This binds to the private overload, which keeps the old payment as an inactive
                // row and refuses Finalizado or paid charges through UError. The charge is
                // returned even when such a refusal was recorded.
                ProcessarPagamentoBoleto(cobranca, inscricao.BeneficiariosBoletoEvento.BeneficiarioBoleto, cedenteBoleto);
                return cobranca;
            }


            var evento = _repEvento.GetEventoById(inscricao.EventoId);
            if (cobranca != null)
            {
                // The old charge is only staged as Cancelado here; the save in BaixaPagamento
                // writes it together with the new charge.
                cobranca.StatusCobranca = StatusCobranca.Cancelado;
                cobranca.DataAtualizacao = DateTime.Now;
                repCobranca.Update(cobranca);
            }


            return BaixaPagamento(inscricao, user, evento.Descricao, beneficiarioBoletoEventoId, beneficiarioCartaoEventoId, cedenteBoleto, cedenteCartao, codSeguranca, appId);
        }

        /// <summary>
        /// Issues a new boleto payment for a loaded charge, refusing through UError a charge that
        /// is Finalizado or whose payment has a receivable. The old payment is only deactivated,
        /// the new one is added, and the request is logged without saving. The final SaveChanges
        /// writes all of it, and it still runs when the log step was skipped.
        /// </summary>
        private void ProcessarPagamentoBoleto(Cobranca cobranca, BeneficiarioBoleto beneficiarioBoleto, CedenteBoleto cedenteBoleto)
        {
            if (cobranca != null)
            {
                var pagamentoAntigo = cobranca.Pagamento;

                //se já teve recebimento, não deixa atualizar cobrança
                if (cobranca.StatusCobranca == StatusCobranca.Finalizado || (pagamentoAntigo != null && pagamentoAntigo.Recebivel != null))
                {
                    UError.AddMessage("O pagamento desta cobrança já foi efetuado. Cobrança não poderá ser alterada.");
                    return;
                }
                if (pagamentoAntigo != null)
                {
                    pagamentoAntigo.Ativo = false;
                    repPagamento.Update(pagamentoAntigo);
                }

                AddPagamentoBoleto(cobranca, beneficiarioBoleto, cedenteBoleto);

                if (!UError.HasErrors())
                {
                    repLogTransacao.LogPagamentoAdd(cobranca.Id, 0, "Log de solicitação de Pagamento adicionado com sucesso", OpcaoPagamento.Boleto, "", false);
                }

                repPagamento.SaveChanges();
            }
        }

        /// <summary>
        /// Card flow for a loaded charge. It works like the id-based overload, but it does not
        /// clear UError first and it reports invalid card data through UError instead of through a
        /// returned message.
        /// </summary>
        private void ProcessarPagamentoCartao(Cobranca cobranca, string codSeguranca, BeneficiarioCartao beneficiarioCartao, CedenteCartao cedenteCartao)
        {
            AddPagamentoCartao(cobranca, beneficiarioCartao, cedenteCartao);

            Pagamento pagamento = repPagamento.GetPagamentoAtivoByCobrancaId(cobranca.Id);
            if (!UError.HasErrors())
            {
                repLogTransacao.LogPagamentoAdd(cobranca.Id, 0,
                    "Log de solicitação de Pagamento adicionado com sucesso", OpcaoPagamento.Cartao, "", false);

                UCielo sdk = new UCielo();

                string anoVencimento = cedenteCartao.DataVencimentoCartao.Year.ToString(CultureInfo.InvariantCulture);
                string mesVencimento = cedenteCartao.DataVencimentoCartao.Month.ToString(CultureInfo.InvariantCulture);

                if (sdk.Validate(anoVencimento, mesVencimento, cedenteCartao.Bandeira.ToString(), cedenteCartao.NumeroCartao, cobranca.ValorLiquido.ToString()))
                {

                    Resposta resposta = sdk.FazerPagamento(cobranca, codSeguranca, beneficiarioCartao, cedenteCartao);

                    if (resposta.PagamentoFeito) //PAGAMENTO FEITO;
                    {
                        ProcessarRecebimentoCartao(cobranca.Id, string.Empty);

                        var card = repCartao.First(x => x.Id == pagamento.Id);
                        card.TokenCartao = resposta.Tid;
                        card.StatusTransacao = StatusTransacao.AguardandoProcessamento;
                    }
                    else
                    {
                        pagamento.Ativo = false;
                        var cartao = repCartao.Single(x => x.Id == pagamento.Id);

                        cartao.StatusTransacao = StatusTransacao.Expirada;
                        repLogTransacao.LogPagamentoAdd(cobranca.Id, resposta.Codigo, resposta.Descricao, OpcaoPagamento.Cartao, "", true);
                    }
                }
                else
                {
                    UError.AddMessage("Erro ao efetuar o pagamento, dados do cartão inválidos");
                }
            }
        }

        /// <summary>
        /// Attaches a new active Cartao payment to a loaded charge, deletes the previous payment
        /// and its receivable, and sets Processando. New beneficiary and cedente records are
        /// staged, not saved separately; UpdateStatusCobranca saves everything at the end.
        /// Exceptions are recorded in UError and the method returns false.
        /// </summary>
        private bool AddPagamentoCartao(Cobranca cobranca, BeneficiarioCartao beneficiarioCartao, CedenteCartao cedenteCartao)
        {
            try
            {
                if (beneficiarioCartao.Id == 0)
                {
                    repBeneficiarioCartao.Add(beneficiarioCartao);
                }
                if (cedenteCartao.Id == 0)
                {
                    repCedenteCartao.Add(cedenteCartao);
                }

                var pagamento = new Cartao(cobranca)
                {
                    Ativo = true,
                    OpcaoPagamento = OpcaoPagamento.Cartao,
                    DataTransacao = DateTime.Now,
                    BeneficiarioCartao = beneficiarioCartao,
                    CedenteCartao = cedenteCartao
                };

                if (cobranca.Pagamento != null)
                {
                    // The payment is marked deleted first and its receivable afterwards; both
                    // deletes read cobranca.Pagamento before it is reassigned below.
                    repPagamento.Delete(cobranca.Pagamento);
                }

                if (cobranca.Pagamento != null && cobranca.Pagamento.Recebivel != null)
                {
                    repRecebivel.Delete(cobranca.Pagamento.Recebivel);
                }

                cobranca.Pagamento = pagamento;
                cobranca.StatusCobranca = StatusCobranca.Processando;
                cobranca.DataAtualizacao = DateTime.Now;


                repCobranca.Update(cobranca);

                UpdateStatusCobranca(cobranca);

                return true;

            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Creates and saves a new charge for an inscription and attaches the chosen payment. The
        /// event link is looked up by id and event; when none matches, an empty link object is
        /// used. The inscription then stores that object's Id, and a BeneficiarioBoletoId or
        /// BeneficiarioCartaoId of zero skips the payment step. On success the inscription stores
        /// the new token; the method returns null while UError holds messages.
        /// </summary>
        private Cobranca BaixaPagamento(Data.Entities.Evento.Inscricao inscricao, Usuario user, string descricao, int beneficiarioBoletoEventoId, int beneficiarioCartaoEventoId = 0, CedenteBoleto cedenteBoleto = null, CedenteCartao cedenteCartao = null, string codSeguranca = "0", int appId = (int)AplicacaoEnum.MinhaArea)
        {
            Cobranca cobranca = null;
            var beneficiariosBoletoEvento = new Data.Entities.Evento.BeneficiariosBoletoEvento();
            var beneficiariosCartaoEvento = new Data.Entities.Evento.BeneficiariosCartaoEvento();

            if (beneficiarioBoletoEventoId > 0)
            {
                beneficiariosBoletoEvento = repBeneficiarioBoletoEvento.First(
                    x => x.EventoId == inscricao.EventoId && x.Id == beneficiarioBoletoEventoId) ?? new Data.Entities.Evento.BeneficiariosBoletoEvento();
                inscricao.BeneficiariosBoletoEventoId = beneficiariosBoletoEvento.Id;
            }
            else if (beneficiarioCartaoEventoId > 0)
            {
                beneficiariosCartaoEvento = repBeneficiarioCartaoEvento.First(
                        x => x.EventoId == inscricao.EventoId && x.Id == beneficiarioCartaoEventoId) ?? new Data.Entities.Evento.BeneficiariosCartaoEvento();
                inscricao.BeneficiariosCartaoEventoId = beneficiariosCartaoEvento.Id;
            }
            else
            {
                UError.AddMessage("É necessário informar o beneficiário do pagamento.");
            }

            if (!UError.HasErrors())
            {
                var aplicacao = repAplicacao.GetAplicacaoWithIncludes(appId);

                cobranca = new Cobranca
                {
                    DescricaoCobranca = descricao,
                    UsuarioCobranca = repUsuarioCobranca.GetUsuarioCobrancaByUsuario(user),
                    ValorBruto = inscricao.ValorBruto,
                    ValorLiquido = inscricao.ValorLiquido,
                    CodigoIdentificadorCupomDesconto = inscricao.CodigoIdentificadorCupom,
                    OrigemCobranca = aplicacao.Nome,
                    AplicacaoId = aplicacao.Id,
                    DataCadastro = DateTime.Now,
                    DataAtualizacao = DateTime.Now,
                    StatusCobranca = StatusCobranca.Registrado,
                    Inativa = false,
                };

                // Saved immediately so the charge has its Id for the log and the payment. The log
                // is staged with save false and is written by a later save in the payment step.
                repCobranca.Add(cobranca);
                repCobranca.SaveChanges();

                //salva log de alteração da cobrança
                repLogTransacao.LogCobrancaAdd(cobranca.Id, 0, "Log de Adicionar Cobrança criado com sucesso", false);

                // Binds to the private SaveNewCobranca, which dispatches to the private boleto and
                // card flows for loaded charges.
                SaveNewCobranca(cobranca, beneficiariosBoletoEvento.BeneficiarioBoletoId, cedenteBoleto,
                    beneficiariosCartaoEvento.BeneficiarioCartaoId, cedenteCartao, codSeguranca);

                if (!UError.HasErrors())
                {
                    // The inscription keeps the token as its link to the charge, which
                    // GetInscricaoByTokenCobranca and SaveInscricaoCobranca depend on. The update
                    // is only staged.
                    inscricao.TokenCobranca = cobranca.TokenCobranca;
                    _repInscricao.Update(inscricao);
                }
            }

            if (UError.HasErrors())
            {
                return null;
            }

            return cobranca;
        }

        /// <summary>
        /// Adds a new active Boleto for a loaded charge and sets Processando. It does not remove or
        /// deactivate any existing payment and does not save. Returns false after recording an
        /// exception in UError.
        /// </summary>
        private bool AddPagamentoBoleto(Cobranca cobranca, BeneficiarioBoleto beneficiarioBoleto, CedenteBoleto cedenteBoleto)
        {
            try
            {
                var pagamento = new Boleto(cobranca)
                {
                    Ativo = true,
                    OpcaoPagamento = OpcaoPagamento.Boleto,
                    DataTransacao = DateTime.Now
                };

                if (beneficiarioBoleto.Id == 0)
                {
                    repBeneficiarioBoleto.Add(beneficiarioBoleto);
                }
                pagamento.BeneficiarioBoleto = beneficiarioBoleto;

                if (cedenteBoleto.Id == 0)
                {
                    repCedenteBoleto.Add(cedenteBoleto);
                }
                pagamento.CedenteBoleto = cedenteBoleto;
                pagamento.Cobranca = cobranca;


                cobranca.Pagamento = pagamento;

                // The payment is added explicitly, and the callers save the context afterwards.
                repPagamento.Add(pagamento);

                cobranca.StatusCobranca = StatusCobranca.Processando;
                cobranca.DataAtualizacao = DateTime.Now;
                repCobranca.Update(cobranca);

                return true;
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The boleto and card flows both run when both ids are positive, and neither runs when
        /// both are zero or less. Returns the same charge it received.
        /// </summary>
        private Cobranca SaveNewCobranca(Cobranca novaCobranca, int beneficiarioBoletoId, CedenteBoleto cedenteBoleto, int beneficiarioCartaoId, CedenteCartao cedenteCartao, string codSeguranca)
        {
            //se for boleto
            if (beneficiarioBoletoId > 0)
            {
                // The cedente is persisted through AddRefCedenteBoleto first, and the local
                // reference is whatever that call leaves in it.
                repCedenteBoleto.AddRefCedenteBoleto(ref cedenteBoleto);
                var beneficiarioBoleto = repBeneficiarioBoleto.GetBeneficiarioBoletoById(beneficiarioBoletoId);

                ProcessarPagamentoBoleto(novaCobranca, beneficiarioBoleto, cedenteBoleto);
            }

            //se for cartao
            if (beneficiarioCartaoId > 0)
            {
                var beneficiarioCartao = repBeneficiarioCartao.GetById(beneficiarioCartaoId);
                ProcessarPagamentoCartao(novaCobranca, codSeguranca, beneficiarioCartao, cedenteCartao);
            }

            return novaCobranca;
        }

        /// <summary>
        /// Disposes the context and suppresses finalization, because nothing remains for the
        /// finalizer to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the shared context only on the Dispose() path. The finalizer path skips it,
        /// because managed objects may already have been finalized at that point.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    _context.Dispose();
                }
                isDisposed = true;
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, and passes false so the context is not touched.
        /// </summary>
        ~CobrancaDomain()
        {
            Dispose(false);
        }

        /// <summary>
        /// Fills an HTML receipt template for a Finalizado charge by plain text replacement of
        /// placeholder words. The date written is the current date. The amount is the receivable's
        /// ValorPago, shown in figures and in words, and the remaining wording depends on
        /// OrigemCobranca. An origin not listed returns an empty string; a charge that is not
        /// Finalizado returns a fault message.
        /// </summary>
        public string GenerateRecibo(int cobrancaId, string modeloRecibo)
        {
            var cobranca = repCobranca.GetCobrancaById(cobrancaId);
            DateTime dataEvento = DateTime.Now;

            if (cobranca.StatusCobranca == StatusCobranca.Finalizado)
            {
                var cobrancaUsuario = cobranca.UsuarioCobranca;
                var medico = _repUsuario.GetUsuarioByLoginWithIncludes(cobrancaUsuario.LoginUsuario);
                string categoria;
                // The category text comes from the open associate link when one exists, and
                // otherwise from the open non-associate link.
                if (medico.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue))
                {
                    categoria = medico.RelUsuarioAssociado.First(a => !a.DataFim.HasValue).Associado.Tipo;
                }
                else
                {
                    categoria = medico.RelUsuarioNaoAssociado.First(n => !n.DataFim.HasValue).NaoAssociado.Tipo;
                }

                string html = File.ReadAllText(modeloRecibo);

                // Replacements run one after another over the whole text. Text inserted by an
                // earlier replacement that contains a later placeholder word is replaced as well.
                html = html.Replace("DataEvento", dataEvento.Day + " de " + UExtenso.EscreverMes(dataEvento.Month) + " de " + dataEvento.Year);
                html = html.Replace("NomeMedico", cobrancaUsuario.Nome.ToUpper());
                html = html.Replace("CpfMedico", cobrancaUsuario.LoginUsuario);
                // InvariantCulture formats the amount with a dot as decimal separator, for example
                // 150.00 rather than 150,00.
                html = html.Replace("ValorRecebido", cobranca.Pagamento.Recebivel.ValorPago.ToString(CultureInfo.InvariantCulture));
                html = html.Replace("ValorExtenso", UExtenso.EscreverValor(cobranca.Pagamento.Recebivel.ValorPago));
                switch (cobranca.OrigemCobranca)
                {
                    // The event is matched by a Descricao equal to DescricaoCobranca, which is how
                    // BaixaPagamento names event charges.
                    case "Eventos":
                        var eventoCobranca = _repEvento.First(x => x.Descricao.Equals(cobranca.DescricaoCobranca));
                        html = html.Replace("AplicacaoNome", "a  inscrição no Evento " + eventoCobranca.Descricao + ",");
                        html = html.Replace("Periodo", "no período de " + eventoCobranca.DataInicial.Day + " à " + eventoCobranca.DataFinal.Day + " de " + UExtenso.EscreverMes(eventoCobranca.DataInicial.Month) + " de " + eventoCobranca.DataInicial.Year);
                        html = html.Replace("LocalEvento", ", no " + eventoCobranca.LocalEvento.Nome + " - " + eventoCobranca.LocalEvento.EnderecoEvento.Cidade + ", ");
                        html = html.Replace("Introducaoategoria", "na categoria ");
                        html = html.Replace("Categoria", categoria);
                        break;
                    case "Anuidade":
                        html = html.Replace("AplicacaoNome", "ao pagamento da " + cobranca.DescricaoCobranca + ",");
                        html = html.Replace("Periodo", string.Empty);
                        html = html.Replace("LocalEvento", string.Empty);
                        html = html.Replace("Introducaoategoria", " na categoria ");
                        html = html.Replace("Categoria", categoria);
                        break;
                    case "Sistema Garnezo":
                        html = html.Replace("AplicacaoNome", "a  " + cobranca.OrigemCobranca);
                        html = html.Replace("Periodo", string.Empty);
                        html = html.Replace("LocalEvento", string.Empty);
                        html = html.Replace("Introducaoategoria", " na categoria ");
                        html = html.Replace("Categoria", categoria);
                        break;
                    // These origins print only the charge description, with no period, place or
                    // category text.
                    case "Manual Eletrônico":
                        html = html.Replace("AplicacaoNome", "ao  " + cobranca.DescricaoCobranca);
                        html = html.Replace("Periodo", string.Empty);
                        html = html.Replace("LocalEvento", string.Empty);
                        html = html.Replace("Introducaoategoria", string.Empty);
                        html = html.Replace("Categoria", string.Empty);
                        break;
                    case "SGE":
                        html = html.Replace("AplicacaoNome", "ao  " + cobranca.DescricaoCobranca);
                        html = html.Replace("Periodo", string.Empty);
                        html = html.Replace("LocalEvento", string.Empty);
                        html = html.Replace("Introducaoategoria", string.Empty);
                        html = html.Replace("Categoria", string.Empty);
                        break;
                    case "Baile de Gala GARNEZO":
                        html = html.Replace("AplicacaoNome", "ao  " + cobranca.DescricaoCobranca);
                        html = html.Replace("Periodo", string.Empty);
                        html = html.Replace("LocalEvento", string.Empty);
                        html = html.Replace("Introducaoategoria", string.Empty);
                        html = html.Replace("Categoria", string.Empty);
                        break;
                    default:
                        // Unlike GenerateRecibos, an unknown origin returns at once with an empty
                        // string.
                        return string.Empty;
                }

                return html;
            }

            return UMessage.SendMessage("Erro ao gerar recibo. Cobrança não fnalizada.", UMessageType.Fault);
        }

        /// <summary>
        /// Builds one document holding one receipt per charge. The template is loaded as XML, and
        /// the inner XML of its w:body element serves as the per-receipt template. The filled
        /// copies are concatenated and written back into the body. If any charge is not Finalizado,
        /// the whole batch returns a fault message instead.
        /// </summary>
        public string GenerateRecibos(int[] cobrancasIds, string modeloRecibo)
        {
            var html = File.ReadAllText(modeloRecibo);
            var xmlHtml = new XmlDocument();
            // With XmlResolver set to null, loading the template does not resolve external DTDs or
            // entities it references.
            xmlHtml.XmlResolver = null;
            xmlHtml.LoadXml(html);
            var nodelist = xmlHtml.GetElementsByTagName("w:body");
            string htmlBody = string.Empty;

            // When several w:body elements exist, the content of the last one becomes the
            // template.
            foreach (var node in nodelist)
            {
                htmlBody = ((XmlNode)node).InnerXml;
            }

            var htmlTemplate = htmlBody;
            var fullHtml = string.Empty;

            foreach (var id in cobrancasIds)
            {
                var cobranca = repCobranca.GetCobrancaById(id);
                DateTime dataEvento2 = DateTime.Now;
                if (cobranca.StatusCobranca == StatusCobranca.Finalizado)
                {
                    var cobrancaUsuario = cobranca.UsuarioCobranca;
                    var medico = _repUsuario.GetUsuarioByLoginWithIncludes(cobrancaUsuario.LoginUsuario);
                    string categoria;
                    if (medico.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue))
                    {
                        categoria = medico.RelUsuarioAssociado.First(a => !a.DataFim.HasValue).Associado.Tipo;
                    }
                    else
                    {
                        categoria = medico.RelUsuarioNaoAssociado.First(n => !n.DataFim.HasValue).NaoAssociado.Tipo;
                    }
                    
                    // Each charge starts from the untouched template, so replacements made for one
                    // receipt do not carry into the next.
                    htmlBody = htmlTemplate;

                    htmlBody = htmlBody.Replace("DataEvento", dataEvento2.Day + " de " + UExtenso.EscreverMes(dataEvento2.Month) + " de " + dataEvento2.Year);
                    htmlBody = htmlBody.Replace("NomeMedico", cobrancaUsuario.Nome.ToUpper());
                    htmlBody = htmlBody.Replace("CpfMedico", cobrancaUsuario.LoginUsuario);
                    htmlBody = htmlBody.Replace("ValorRecebido", cobranca.Pagamento.Recebivel.ValorPago.ToString(CultureInfo.InvariantCulture));
                    htmlBody = htmlBody.Replace("ValorExtenso", UExtenso.EscreverValor(cobranca.Pagamento.Recebivel.ValorPago));
                    switch (cobranca.OrigemCobranca)
                    {
                        case "Eventos":
                            var eventoCobranca = _repEvento.First(x => x.Descricao.Equals(cobranca.DescricaoCobranca));
                            htmlBody = htmlBody.Replace("AplicacaoNome", "a  inscrição no Evento " + eventoCobranca.Descricao + ",");
                            htmlBody = htmlBody.Replace("Periodo", "no período de " + eventoCobranca.DataInicial.Day + " à " + eventoCobranca.DataFinal.Day + " de " + UExtenso.EscreverMes(eventoCobranca.DataInicial.Month) + " de " + eventoCobranca.DataInicial.Year);
                            htmlBody = htmlBody.Replace("LocalEvento", ", no " + eventoCobranca.LocalEvento.Nome + " - " + eventoCobranca.LocalEvento.EnderecoEvento.Cidade + ", ");
                            htmlBody = htmlBody.Replace("Introducaoategoria", "na categoria ");
                            htmlBody = htmlBody.Replace("Categoria", categoria);
                            break;
                        case "Anuidade":
                            htmlBody = htmlBody.Replace("AplicacaoNome", "ao pagamento da " + cobranca.DescricaoCobranca + ",");
                            htmlBody = htmlBody.Replace("Periodo", string.Empty);
                            htmlBody = htmlBody.Replace("LocalEvento", string.Empty);
                            htmlBody = htmlBody.Replace("Introducaoategoria", " na categoria ");
                            htmlBody = htmlBody.Replace("Categoria", categoria);
                            break;
                        case "Sistema Garnezo":
                            htmlBody = htmlBody.Replace("AplicacaoNome", "a  " + cobranca.OrigemCobranca);
                            htmlBody = htmlBody.Replace("Periodo", string.Empty);
                            htmlBody = htmlBody.Replace("LocalEvento", string.Empty);
                            htmlBody = htmlBody.Replace("Introducaoategoria", " na categoria ");
                            htmlBody = htmlBody.Replace("Categoria", categoria);
                            break;
                        case "Manual Eletrônico":
                            htmlBody = htmlBody.Replace("AplicacaoNome", "ao  " + cobranca.DescricaoCobranca);
                            htmlBody = htmlBody.Replace("Periodo", string.Empty);
                            htmlBody = htmlBody.Replace("LocalEvento", string.Empty);
                            htmlBody = htmlBody.Replace("Introducaoategoria", string.Empty);
                            htmlBody = htmlBody.Replace("Categoria", string.Empty);
                            break;
                        case "Baile de Gala GARNEZO":
                            htmlBody = htmlBody.Replace("AplicacaoNome", "ao  " + cobranca.DescricaoCobranca);
                            htmlBody = htmlBody.Replace("Periodo", string.Empty);
                            htmlBody = htmlBody.Replace("LocalEvento", string.Empty);
                            htmlBody = htmlBody.Replace("Introducaoategoria", string.Empty);
                            htmlBody = htmlBody.Replace("Categoria", string.Empty);
                            break;
                        case "SGE":
                            htmlBody = htmlBody.Replace("AplicacaoNome", "ao  " + cobranca.DescricaoCobranca);
                            htmlBody = htmlBody.Replace("Periodo", string.Empty);
                            htmlBody = htmlBody.Replace("LocalEvento", string.Empty);
                            htmlBody = htmlBody.Replace("Introducaoategoria", string.Empty);
                            htmlBody = htmlBody.Replace("Categoria", string.Empty);
                            break;
                        default:
                            // An unknown origin contributes an empty receipt, and the batch
                            // continues.
                            htmlBody = string.Empty;
                            break;
                    }

                    fullHtml += htmlBody;
                }
                else
                {
                    // The first charge that is not Finalizado ends the batch, and the receipts
                    // built so far are discarded.
                    return UMessage.SendMessage("Erro ao gerar recibo.", UMessageType.Fault);
                }
            }

            // Every w:body element receives the same concatenated receipts.
            foreach (var node in nodelist)
            {
                ((XmlNode)node).InnerXml = fullHtml;
            }

            return xmlHtml.InnerXml;
        }

        /// <summary>
        /// Loads the annuity's deadlines for the category and lets the repository build the
        /// CedenteBoleto from them and the optional net value.
        /// </summary>
        public CedenteBoleto CreateCedenteBoleto(Data.Entities.Anuidade.Anuidade anuidade, int categoriaId, decimal anuidadeValorLiquido = 0)
        {
            var categoriasPrazos = repAnuidadeCategoriaPrazo.GetListAnuidadeCategoriaPrazo(categoriaId, anuidade.Id).ToList();

            var cedenteBoleto = repCedenteBoleto.CreateCedenteBoletoForAnuidade(anuidade, categoriasPrazos, anuidadeValorLiquido);

            return cedenteBoleto;
        }

        /// <summary>
        /// Creates and saves a charge for an inscription's companions, priced at ValorAcompanhante
        /// times their number with no discount; for example, 150.00 times 2 gives 300.00. An
        /// existing UsuarioCobranca for the user is reused when one is found. A boleto or card
        /// payment is then attached; the boleto is only staged here.
        /// </summary>
        public Cobranca CreateCobrancaForAcompanhantes(Data.Entities.Evento.Inscricao inscricao, Usuario user, AddAcompanhantesModel model)
        {
            var evento = inscricao.Evento;

            int quantidadeAcompanhantes = model.Acompanhantes.Count();

            var newCobranca = new Cobranca
            {
                UsuarioCobranca = new UsuarioCobranca(),
                DescricaoCobranca = "Baile de Gala - Acompanhantes",
                OrigemCobranca = evento.Descricao,
                AplicacaoId = (int)AplicacaoEnum.MinhaArea,
                ValorBruto = evento.ValorAcompanhante * quantidadeAcompanhantes,
                ValorDesconto = 0.00M,
                ValorLiquido = evento.ValorAcompanhante * quantidadeAcompanhantes,
                DataAtualizacao = DateTime.Now,
                DataCadastro = DateTime.Now,
                StatusCobranca = StatusCobranca.Registrado,
                Inativa = false
            };

            var usuarioCobranca = repUsuarioCobranca.GetUsuarioCobrancaByUsuario(user);
            // When no stored payer record exists, one is built using empty strings instead of
            // nulls and a blank Endereco when the user has no billing address.
            if (usuarioCobranca == null)
            {
                newCobranca.UsuarioCobranca = new UsuarioCobranca
                {
                    LoginUsuario = user.Login,
                    Nome = user.Nome,
                    TelefoneNumero = user.Telefones != null && user.Telefones.Any() ? user.Telefones.First().Numero : "",
                    TelefoneDDI = user.Telefones != null && user.Telefones.Any() ? user.Telefones.First().TelefoneDDI : "",
                    TelefoneDDD = user.Telefones != null && user.Telefones.Any() ? user.Telefones.First().TelefoneDDD : "",
                    Email = user.Emails != null && user.Emails.Any() ? user.Emails.First().Descricao : "",
                    EnderecoCobranca = (
                        (user.Enderecos == null || !user.Enderecos.Any()) ? (new Endereco()) :
                        (
                            user.Enderecos.FirstOrDefault(x => x.DeCobranca) ?? new Endereco()
                        )
                    ).ConvertChilds<EnderecoCobranca>(),
                    TipoAssociacao = (user.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? TipoAssociacao.Associado : TipoAssociacao.NaoAssociado),
                    CategoriaAssociado = (user.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? user.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue).AssociadoId : user.RelUsuarioNaoAssociado.FirstOrDefault(p => !p.DataFim.HasValue).NaoAssociadoId)
                };
            }

            // An existing stored record wins over the one just built.
            newCobranca.UsuarioCobranca = usuarioCobranca ?? newCobranca.UsuarioCobranca;

            // AddRefCobranca sets status Registrado and both dates again and then saves, so the Id
            // exists before a payment is attached.
            AddRefCobranca(ref newCobranca);

            // Due date choice: daysAfter is 2 for on-site inscriptions and 1 otherwise. The entry
            // taken from the category's Prazo-ordered deadlines is at position max(count,
            // daysAfter) minus daysAfter. With 3 deadlines this is position 2 for daysAfter 1 and
            // position 1 for daysAfter 2. With 1 deadline and daysAfter 2 it is position 0, and
            // with none, ElementAt throws.
            var daysAfter = evento.InscricaoNoLocal ? 2 : 1;
            var hoje = DateTime.Today;

            // ToDictionary throws when two deadlines of this category share the same Prazo.
            var listaDatasValores = evento
                .CategoriaPrazoEvento
                .Where(x => x.TipoAssociacao == inscricao.TipoAssociacao && x.Categoria == inscricao.CategoriaAssociado && (x.Prazo >= hoje))
                .OrderBy(x => x.Prazo)
                .ToDictionary(c => c.Prazo, x => x.Valor);

            // When every deadline has already passed, all of the category's deadlines are used
            // instead.
            if (listaDatasValores == null || listaDatasValores.Count == 0)
            {
                listaDatasValores = evento
                    .CategoriaPrazoEvento
                    .Where(x => x.TipoAssociacao == inscricao.TipoAssociacao && x.Categoria == inscricao.CategoriaAssociado)
                    .OrderBy(x => x.Prazo)
                    .ToDictionary(c => c.Prazo, x => x.Valor);
            }

            int postAdd = Math.Max(listaDatasValores.Count, daysAfter);

            if (model.BeneficiarioBoletoEventoId > 0)
            {
                var cedenteBoleto = new CedenteBoleto()
                {
                    DataVencimento = listaDatasValores.ElementAt(postAdd - daysAfter).Key
                };
                // The event's first active boleto link is used, not
                // model.BeneficiarioBoletoEventoId; that id only selects the boleto path. First
                // throws when the event has no active link.
                var beneficiarioBoleto = evento.BeneficiariosBoletoEvento.First(x => x.StatusAtivo).BeneficiarioBoleto;
                AddPagamentoBoleto(newCobranca, beneficiarioBoleto, cedenteBoleto);
            }
            else if (model.BeneficiarioCartaoEventoId > 0)
            {
                var beneficiarioCartao = evento.BeneficiariosCartaoEvento.First(x => x.StatusAtivo).BeneficiarioCartao;
                // The card data from the model is converted to a CedenteCartao, which is staged as
                // a new record when its Id is 0.
                var cedenteCartao = ServiceUtils.ConvertChilds<CedenteCartao>(model.CedenteCartao);
                AddPagamentoCartao(newCobranca, beneficiarioCartao, cedenteCartao);
            }

            return newCobranca;
        }

        /// <summary>
        /// Creates and saves a donation charge for a laboratory, links it to the donation, and
        /// stages a boleto payment with a fixed due date. An existing stored payer record is reused
        /// when a user whose login is the CNPJ has one; otherwise the record is built from the
        /// donation's contact data.
        /// </summary>
        public Cobranca CreateCobrancaForDoacaoLaboratorio(DoacaoLaboratorio doacao, BeneficiarioBoleto beneficiarioBoleto)
        {
            var cobranca = new Cobranca()
            {
                AplicacaoId = (int)AplicacaoEnum.SistemaGarnezo,
                DescricaoCobranca = "Doação de Laboratório",
                OrigemCobranca = "Sistema Garnezo",
                ValorBruto = doacao.ValorDoacao,
                ValorLiquido = doacao.ValorDoacao
            };

            var uc = repUsuarioCobranca.GetUsuarioCobrancaByUsuario(repUsuario.GetUsuarioByLogin(doacao.Cnpj));
            if (uc == null)
            {
                // The phone is split by position. Substring(1, 2) takes the two characters after
                // the first one, and Substring(4) takes everything from the fifth character,
                // matching a value shaped like "(DD)NUMBER". A shorter value makes Substring
                // throw.
                uc = new UsuarioCobranca()
                {
                    LoginUsuario = doacao.Cnpj,
                    Nome = doacao.Contato,
                    Email = doacao.Email,
                    TipoAssociacao = TipoAssociacao.NaoAssociado,
                    CategoriaAssociado = 4, //Laboratorios
                    TelefoneDDD = doacao.Telefone.Substring(1, 2),
                    TelefoneNumero = doacao.Telefone.Substring(4)
                };
                uc.EnderecoCobranca = new EnderecoCobranca()
                {
                    Cidade = "São Paulo",
                    Estado = "SP"
                };
            }
            cobranca.UsuarioCobranca = uc;

            // AddRefCobranca saves, so cobranca.Id is set before it is copied to the donation.
            this.AddRefCobranca(ref cobranca);
            doacao.Cobranca = cobranca;
            doacao.CobrancaId = cobranca.Id;

            // The due date is a constant and does not depend on the donation.
            var cedenteBoleto = new CedenteBoleto() { DataVencimento = new DateTime(2014, 11, 30) };

            this.AddPagamentoBoleto(cobranca, beneficiarioBoleto, cedenteBoleto);

            return cobranca;
        }

        /// <summary>
        /// Reissues an annuity boleto when a status record exists and its Id differs from the
        /// BeneficiarioBoletoId of the annuity's first active link. The due date is moved to at
        /// least today plus the cobrancaAvulsaDias setting, the boleto is regenerated with the
        /// active beneficiary, and the new beneficiary is recorded. Returns null when nothing is
        /// reissued.
        /// </summary>
        private URetornoProcessoDePagamento GenerateBoletoForAnuidade(Data.Entities.Anuidade.AnuidadeGerada anuidade, Pagamento pag)
        {
            var beneficiarioBoletoAnuidadeGeradaStatus = _repBeneficiarioBoletoAnuidadeGeradaStatus.GetByAnuidadeGerada(anuidade, true);
            if (beneficiarioBoletoAnuidadeGeradaStatus != null && beneficiarioBoletoAnuidadeGeradaStatus.Id > 0)
            {
                var beneficiariosBoletoAnuidade = anuidade.Anuidade.BeneficiariosBoletoAnuidade.FirstOrDefault(x => x.StatusAtivo);
                if (beneficiariosBoletoAnuidade != null && beneficiarioBoletoAnuidadeGeradaStatus.Id != beneficiariosBoletoAnuidade.BeneficiarioBoletoId)
                {
                    // pag must be a Boleto; the cast throws InvalidCastException for a card
                    // payment. Its CedenteBoleto is edited in place; for example, with a setting
                    // of 5, a past due date becomes today plus 5 days.
                    var boleto = ((Boleto)pag).CedenteBoleto;
                    int dias = Convert.ToInt32(UAppSettings.GetSetting("cobrancaAvulsaDias"));
                    if (boleto.DataVencimento.Date < DateTime.Today.AddDays(dias))
                    {
                        boleto.DataVencimento = DateTime.Today.AddDays(dias);
                    }
                    var ret = ProcessarPagamentoBoleto(pag, beneficiariosBoletoAnuidade.BeneficiarioBoleto, boleto);
                    // The new beneficiary is recorded after the regeneration, so the next call
                    // compares against it.
                    _repBeneficiarioBoletoAnuidadeGeradaStatus.BeneficiarioBoletoAnuidadeGeradaStatusSave(anuidade.Id, beneficiariosBoletoAnuidade.BeneficiarioBoletoId);
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Counterpart for inscriptions. When the recorded boleto beneficiary id is positive and
        /// differs from the event's active one, the boleto is regenerated with the active
        /// beneficiary and the existing CedenteBoleto, keeping its due date, and the change is
        /// recorded. Returns null otherwise.
        /// </summary>
        private URetornoProcessoDePagamento GenerateBoletoForInscricao(Data.Entities.Evento.Inscricao inscricao, Pagamento pag)
        {
            var beneficiarioBoletoInscricaoStatus = _repBeneficiarioBoletoInscricaoStatus.GetBeneficiariosBoletoEventoIdByIncricao(inscricao, true);
            if (beneficiarioBoletoInscricaoStatus > 0)
            {
                var beneficiariosBoletoEvento = _repBeneficiariosBoletoEvento.GetAtivoByEventoId(inscricao.EventoId);
                if (beneficiarioBoletoInscricaoStatus != beneficiariosBoletoEvento.BeneficiarioBoletoId)
                {
                    var ret = ProcessarPagamentoBoleto(pag, beneficiariosBoletoEvento.BeneficiarioBoleto, ((Boleto)pag).CedenteBoleto);
                    // Recording the new beneficiary after regenerating means a repeated call finds
                    // them equal and returns null.
                    _repBeneficiarioBoletoInscricaoStatus.BeneficiarioBoletoInscricaoStatusSave(inscricao, beneficiariosBoletoEvento.BeneficiarioBoletoId);
                    return ret;
                }
            }
            return null;
        }


        /// <summary>
        /// For the Cnab with this id, settles every error entry that carries a DetalheRetorno, as
        /// ProcessaCnab stores for cancelled charges. It finds the active payment whose charge Id
        /// equals the entry's NumDocumento and calls AddRecebivelParcial. When the Cnab is not
        /// found, nothing happens.
        /// </summary>
        public void AddRecebivelPagamentos(int p)
        {
            Cnab cnab = _repCnab.Where(x => x.Id == p).FirstOrDefault();

            if (cnab != null)
            {
                var erros = JsonConvert.DeserializeObject<List<CnabErroModel>>(cnab.DetalhesErros);
                // erros is a separate deserialized copy, so the edits AddRecebivelParcial writes
                // to cnab.DetalhesErros do not disturb this loop. Each call reads the updated
                // JSON, so removals from earlier iterations carry over.
                foreach (var item in erros)
                {
                    if (item.DetalheRetorno != null)
                    {
                        // With no active payment, AddRecebivelParcial takes its Cnab-only branch
                        // and moves the entry to the successes by NumDocumento.
                        Pagamento pagamento = repPagamento.Where(x => x.Ativo && x.Cobranca.Id == item.NumDocumento).FirstOrDefault();

                        this.AddRecebivelParcial(item.DetalheRetorno.ConvertChilds<DetalheRetorno>(), pagamento, cnab);
                    }
                }
            }
        }
    }
}
