/*
 * Implements the event business operations over one shared SgunEntities context. It creates events
 * with their payment beneficiaries, price tiers (category and deadline pairs) and discount
 * coupons. It registers users for events and prices those registrations, deletes registrations
 * together with their charges, and builds attendance lists, spreadsheets and PDF certificates. All
 * repositories and the CobrancaDomain are created over that same context, so changes staged
 * through one repository are written by whichever SaveChanges runs next. Problems are collected
 * through UError rather than thrown, and string-returning methods turn that state into a UMessage
 * result. Coupon validation (GetValidCupom) and category resolution (GetLastCategoriaToUsuario)
 * feed the registration paths SaveInscricao, SaveInscricaoSGE and AddInscricaoPEC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Data;
using Data.Entities.Anuidade;
using Data.Entities;
using SgunModels.Models;
using System.IO;
using System.Web;
using Data.Entities.Financeiro;
using Data.Entities.Evento;
using System.Data.Entity;
using Business.Utils;
using System.Collections;
using System.Linq.Expressions;
using System.Data.Entity.SqlServer;
using System.Drawing;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using MigraDoc.Rendering;
using Data.Entities.Global;

namespace Business.Domain
{
  /// <summary>
  /// Event business facade; public methods report failures through UError, and void methods leave
  /// it to the caller to check UError afterwards. Dispose disposes the context passed to the
  /// constructor, so the caller hands ownership of that context to this instance.
  /// </summary>
  public class EventoDomain : IDisposable
  {
    /// <summary>
    /// The single context that every repository built in the constructor wraps; one SaveChanges
    /// writes everything staged on it.
    /// </summary>
    protected SgunEntities _context;
    /// <summary>
    /// Set by Dispose(bool) so the context is disposed at most once.
    /// </summary>
    private bool isDisposed;

    /// <summary>
    /// Repository fields below are created over _context in the constructor and share its change
    /// tracking.
    /// </summary>
    private RepDestinatarioCupom repDestinatarioCupom;
    private RepCupom repCupom;
    private RepEvento repEvento;
    private RepBeneficiariosBoletoEvento repBeneficiariosBoletoEvento;
    private RepBeneficiariosCartaoEvento repBeneficiariosCartaoEvento;
    private RepEventoCategoriaPrazo repEventoCategoriaPrazo;
    private RepLocalEvento repLocalEvento;
    private RepInscricao repInscricao;
    private RepUsuarioEvento repUsuarioEvento;
    private RepAssociados repAssociados;
    private RepNaoAssociados repNaoAssociados;
    private RepBeneficiarioBoletoInscricaoStatus repBeneficiarioBoletoInscricaoStatus;
    private RepBeneficiarioCartaoInscricaoStatus repBeneficiarioCartaoInscricaoStatus;
    private RepUsuario repUsuario;
    private RepEnderecoEvento repEnderecoEvento;
    private RepCobranca repCobranca;
    private RepLogTransacao repLogTransacao;
    private RepPagamento repPagamento;
    private RepRecebivel repRecebivel;
    private RepDetalheRemessaItau repDetalheRemessaItau;
    private RepAnuidade repAnuidade;
    private RepAcompanhante repAcompanhante;
    /// <summary>
    /// Used by other event operations in the same context; not a separate unit of work.
    /// </summary>
    private CobrancaDomain _cobrancaDomain;
    private RepUsuarioCreditoUtilizado repUsuarioCreditoUtilizado;
    private RepLocalEventoMultiplo repLocalEventoMultiplo;
    private RepTrabalho repTrabalho;

    /// <summary>
    /// Builds the repositories and CobrancaDomain over the given context; the context must stay
    /// open for as long as this instance is used.
    /// </summary>
    public EventoDomain(SgunEntities context)
    {
      _context = context;
      repDestinatarioCupom = new RepDestinatarioCupom(context);
      repCupom = new RepCupom(context);
      repEvento = new RepEvento(context);
      repBeneficiariosBoletoEvento = new RepBeneficiariosBoletoEvento(context);
      repBeneficiariosCartaoEvento = new RepBeneficiariosCartaoEvento(context);
      repEventoCategoriaPrazo = new RepEventoCategoriaPrazo(context);
      repLocalEvento = new RepLocalEvento(context);
      repInscricao = new RepInscricao(context);
      repUsuarioEvento = new RepUsuarioEvento(context);
      repBeneficiarioBoletoInscricaoStatus = new RepBeneficiarioBoletoInscricaoStatus(context);
      repBeneficiarioCartaoInscricaoStatus = new RepBeneficiarioCartaoInscricaoStatus(context);
      repUsuario = new RepUsuario(context);
      repEnderecoEvento = new RepEnderecoEvento(context);
      repCobranca = new RepCobranca(_context);
      repLogTransacao = new RepLogTransacao(_context);
      repPagamento = new RepPagamento(_context);
      repDetalheRemessaItau = new RepDetalheRemessaItau(_context);
      repAssociados = new RepAssociados(_context);
      repNaoAssociados = new RepNaoAssociados(_context);
      repRecebivel = new RepRecebivel(_context);
      repAnuidade = new RepAnuidade(_context);
      repUsuarioCreditoUtilizado = new RepUsuarioCreditoUtilizado(context);
      repAcompanhante = new RepAcompanhante(_context);
      _cobrancaDomain = new CobrancaDomain(_context);
      repTrabalho = new RepTrabalho(_context);
    }
  
    #region CREATE

    /// <summary>
    /// Creates an event in a TransactionScope: normalises the navigation collections, saves the
    /// event without its beneficiary links, then adds the boleto link (and optional card link) by
    /// the new event Id. Returns a UMessage string, either success or the accumulated errors.
    /// </summary>
    public string AddEvento(Data.Entities.Evento.Evento pEntity)
    {
      // IsInvalid runs the repository's own validation; a null entity is rejected before it is
      // reached.
      if (pEntity == null || repEvento.IsInvalid(pEntity))
      {
        UError.AddMessage("É obrigatório informar o evento.");
        return UMessage.SendErrors();
      }

      // The event is rejected when this check returns true for the submitted boleto beneficiaries.
      if (repBeneficiariosBoletoEvento.ValidateBeneficiariosBoletoEvento(pEntity.BeneficiariosBoletoEvento))
      {
        UError.AddMessage("Dados do beneficiário do boleto associado ao evento inválidos.");
        return UMessage.SendErrors();
      }

      // Missing location and address are replaced with empty objects so later code and the insert
      // can dereference them.
      if (pEntity.LocalEvento == null)
      {
        pEntity.LocalEvento = new LocalEvento();
      }

      if (pEntity.LocalEvento.EnderecoEvento == null)
      {
        pEntity.LocalEvento.EnderecoEvento = new EnderecoEvento();
      }

      // A null site list becomes empty; otherwise, with multiple sites enabled, the total
      // vacancies are the sum of the sites, e.g. sites with 30 and 50 seats give NumeroVagas 80.
      if(pEntity.EnderecosMultiplos == null)
      {
        pEntity.EnderecosMultiplos = new List<LocalEventoMultiplo>();
      }
      else if (pEntity.MultiplosEnderecos && pEntity.EnderecosMultiplos.Any())
      {
        pEntity.NumeroVagas = pEntity.EnderecosMultiplos.Sum(x => x.NumeroVagas);
      }

      // With the multiple-sites flag off, any submitted sites are dropped so they are not inserted
      // with the event.
      if(!pEntity.MultiplosEnderecos && pEntity.EnderecosMultiplos.Count() > 0)
      {
        pEntity.EnderecosMultiplos = new List<LocalEventoMultiplo>();
      }

      if (pEntity.Materiais == null)
      {
        pEntity.Materiais = new List<Data.Entities.Evento.MaterialEvento>();
      }

      try
      {
        using (TransactionScope transaction = new TransactionScope())
        {
          pEntity.DataCadastro = DateTime.Now;
          pEntity.DataAtualizacao = DateTime.Now;

          // The first beneficiary id, the discount and the instalment count are copied out before
          // the collections are cleared; First throws on an empty boleto list, and the catch turns
          // that into an error message.
          var beneficiarioBoletoEvento = new BeneficiariosBoletoEvento
          {
            BeneficiarioBoletoId = pEntity.BeneficiariosBoletoEvento.First().BeneficiarioBoletoId
          };

          // The card beneficiary is optional; without one, the instalment count defaults to 1 and
          // no card link is written.
          var beneficiarioCartaoEvento = (pEntity.BeneficiariosCartaoEvento != null && pEntity.BeneficiariosCartaoEvento.Any()) ?
            new BeneficiariosCartaoEvento
            {
              BeneficiarioCartaoId = pEntity.BeneficiariosCartaoEvento.First().BeneficiarioCartaoId
            }
            : null;

          var desconto = pEntity.BeneficiariosBoletoEvento.ElementAt(0).Desconto;
          var parcelas = (pEntity.BeneficiariosCartaoEvento != null && pEntity.BeneficiariosCartaoEvento.Any()) ? pEntity.BeneficiariosCartaoEvento.ElementAt(0).Parcelas : 1;

          // Clearing both collections keeps repEvento.Add from inserting them through the object
          // graph; they are written by the dedicated repository calls once the event has an Id.
          pEntity.BeneficiariosBoletoEvento = null;
          pEntity.BeneficiariosCartaoEvento = null;

          repEvento.Add(pEntity);

          // Returning here leaves the scope without Complete, so anything written inside it is
          // rolled back.
          if (UError.HasErrors())
          {
            return UMessage.SendErrors();
          }

          // Relies on repEvento.Add having given pEntity an Id; the links are keyed by that Id.
          beneficiarioBoletoEvento.EventoId = pEntity.Id;
          repBeneficiariosBoletoEvento.AddBeneficiarioBoletoEvento(pEntity.Id, beneficiarioBoletoEvento.BeneficiarioBoletoId, desconto);

          if (beneficiarioCartaoEvento != null)
          {
            beneficiarioCartaoEvento.EventoId = pEntity.Id;
            repBeneficiariosCartaoEvento.AddBeneficiarioCartaoEvento(pEntity.Id, beneficiarioCartaoEvento.BeneficiarioCartaoId, parcelas);
          }

          // Only after Complete does disposing the scope commit; any exception before it rolls
          // back the event and its links.
          transaction.Complete();
        }
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
        return UMessage.SendErrors();
      }

      return UMessage.SendSuccess("Evento adicionado com sucesso");
    }

    /// <summary>
    /// Inserts or updates one price tier. It first fills CategoriaNome from the associate or
    /// non-associate category table by TipoAssociacao. Id 0 means new, and the tier is added
    /// through the event's collection; otherwise the tier is updated directly. Exceptions become
    /// UError messages.
    /// </summary>
    public void EventoCategoriaPrazoAdd(Data.Entities.Evento.Evento evento, Data.Entities.Evento.EventoCategoriaPrazo categoriaPrazo)
    {
      try
      {
        // An invalid tier is skipped silently here; any message comes from IsInvalid.
        if (!repEventoCategoriaPrazo.IsInvalid(categoriaPrazo))
        {
          if (categoriaPrazo.TipoAssociacao == Data.Entities.Evento.TipoAssociacaoE.Associado)
            categoriaPrazo.CategoriaNome = repAssociados.GetAssociadoNameById(categoriaPrazo.Categoria);
          else
            categoriaPrazo.CategoriaNome = repNaoAssociados.GetAssociadoNameById(categoriaPrazo.Categoria);

          if (categoriaPrazo.Id == 0)
          {
            evento.CategoriaPrazoEvento.Add(categoriaPrazo);
            // The event's location is loaded by LocalEventoId and attached before the event update
            // is saved.
            evento.LocalEvento = repLocalEvento.GetById(evento.LocalEventoId);
            repEvento.Update(evento);
            repEvento.SaveChanges();
          }
          else
          {
            repEventoCategoriaPrazo.Update(categoriaPrazo);
            repEventoCategoriaPrazo.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
      }
    }

    /// <summary>
    /// Adiciona uma lista de categorias no evento
    /// </summary>
    /// <param name="evento"></param>
    /// <param name="listCategoriaPrazo"></param>
    /// <returns></returns>
    public string EventoCategoriaPrazoAdd(Data.Entities.Evento.Evento evento, IEnumerable<Data.Entities.Evento.EventoCategoriaPrazo> listCategoriaPrazo)
    {
      // Validates each tier against the tiers already stored for the same event, category and
      // association type before saving it. For every item, the nearest earlier and the nearest
      // later stored tier bound its price, so values rise with later deadlines. A rejection
      // returns at once through SendSuccess, so items already saved stay saved and later items are
      // not processed.
      try
      {
        // Materialised once so the loop works on a stable list.
        var categoriaPrazoForAdd = listCategoriaPrazo.ToList();
        foreach (var item in categoriaPrazoForAdd)
        {
          // Latest stored tier whose deadline is at least one day before the new item's; tiers on
          // the same day are not matched by either query.
          var minValueQuery =
          _context.EventoCategoriaPrazo
          .Where
          (l => l.EventoId == evento.Id && l.Categoria == item.Categoria && l.TipoAssociacao == item.TipoAssociacao && SqlFunctions.DateDiff("DAY", l.Prazo, item.Prazo) > 0)
          .OrderByDescending(l => l.Prazo)
          .FirstOrDefault();

          // Earliest stored tier whose deadline is at least one day after the new item's.
          var maxValueQuery =
          _context.EventoCategoriaPrazo
          .Where
          (l => l.EventoId == evento.Id && l.Categoria == item.Categoria && l.TipoAssociacao == item.TipoAssociacao && SqlFunctions.DateDiff("DAY", l.Prazo, item.Prazo) < 0)
          .OrderBy(l => l.Prazo)
          .FirstOrDefault();

          //Valida o valor a ser cadastrado
          if (minValueQuery != null && minValueQuery.Valor > item.Valor)
          {
            // Example: stored tiers worth 100 (earlier) and 150 (later); a new value of 90 stops
            // here, and 160 stops at the next check.
            return UMessage.SendSuccess("O valor deve ser maior que R$ " + minValueQuery.Valor.ToString("N") + ".");
          }
          else if (maxValueQuery != null && maxValueQuery.Valor < item.Valor)
          {
            return UMessage.SendSuccess("O valor deve ser menor que R$ " + maxValueQuery.Valor.ToString("N") + ".");
          }
          else if (minValueQuery != null && maxValueQuery != null &&
            (maxValueQuery.Valor <= item.Valor || minValueQuery.Valor >= item.Valor))
          {
            // Catches the equal cases when both bounds exist: with 100 and 150, the values 100 and
            // 150 are rejected and 120 is saved. With only one bound, a value equal to it is
            // accepted.
            return UMessage.SendSuccess("O valor deve estar entre R$ " + minValueQuery.Valor.ToString("N") + " e R$ " + maxValueQuery.Valor.ToString("N") + ".");
          }
          else
          {
            // Saved immediately, so later items in the same list are checked against it.
            this.EventoCategoriaPrazoAdd(evento, item);
          }
        }

        if (UError.HasErrors())
        {
          return UMessage.SendErrors();
        }

        return UMessage.SendSuccess("Lista de CategoriaPrazo adicionadas com sucesso");
      }
      catch (Exception ex)
      {
        return UMessage.SendMessage(ex.Message, UMessageType.Error);
      }
    }

    /// <summary>
    /// Adiciona uma lista de Cupons no evento
    /// </summary>
    /// <param name="evento"></param>
    /// <param name="listCupom"></param>
    /// <returns></returns>
    public string CupomAdd(Data.Entities.Evento.Evento evento, IEnumerable<Data.Entities.Evento.Cupom> listCupom)
    {
      try
      {
        // Each coupon is saved by the single-item overload, which catches its own exceptions, so
        // one bad coupon does not stop the rest; its messages surface through UError afterwards.
        foreach (var item in listCupom)
        {
          this.CupomAdd(evento, item);
        }

        if (UError.HasErrors())
        {
          return UMessage.SendErrors();
        }

        return UMessage.SendSuccess("Lista de Cupons adicionados com sucesso");
      }
      catch (Exception ex)
      {
        return UMessage.SendMessage(ex.Message, UMessageType.Error);
      }
    }

    /// <summary>
    /// Returns the users whose logins appear on the coupon's recipient rows, skipping rows with an
    /// empty login; an unknown coupon id gives an empty list.
    /// </summary>
    public List<Data.Entities.Usuario> GetUsuariosCupom(int idCupom)
    {
      var listUsuarios = new List<Usuario>();
      var cupom = repCupom.GetCupomById(idCupom);

      if (cupom == null) { return listUsuarios; }

      var listDestinatarios = cupom.DestinatarioCupom.Where(x => !String.IsNullOrEmpty(x.LoginUsuario)).ToList();

      listDestinatarios.ForEach(x => listUsuarios.Add(repUsuario.Single(u => u.Login == x.LoginUsuario)));

      return listUsuarios;
    }

    /// <summary>
    /// Adiciona um Cupom no Evento.
    /// </summary>
    /// <param name="evento"></param>
    /// <param name="cupom"></param>
    public void CupomAdd(Data.Entities.Evento.Evento evento, Data.Entities.Evento.Cupom cupom)
    {
      // Id 0 inserts the coupon through the event's Cupons collection; any other Id updates the
      // stored coupon. Invalid coupons are skipped without saving.
      try
      {
        if (!repCupom.IsInvalid(cupom))
        {
          if (cupom.Id == 0)
          {
            evento.Cupons.Add(cupom);
            repEvento.Update(evento);
            repEvento.SaveChanges();
          }
          else
          {
            repCupom.Update(cupom);
            repCupom.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
      }
    }

    /// <summary>
    /// Salva informações do cupom (cupomEdit)
    /// </summary>
    /// <param name="cupom"></param>
    public void SaveCupom(Cupom cupom)
    {
      // Edits an existing coupon only while no registration uses its code; six fields are copied
      // (Tipo, GanhaAnuidade, DataValidade, DescontoPorPorcentagem, Patrocinado, Descricao). A
      // coupon Id of 0 or less is reported as invalid.
      try
      {
        if (cupom.Id > 0)
        {
          var cup = repCupom.GetCupomById(cupom.Id);
          // Usage is detected by matching the stored coupon's code against
          // CodigoIdentificadorCupom on registrations.
          var lsinscricaoUsed = repInscricao.Where(x => x.CodigoIdentificadorCupom == cup.CodigoIdentificador);

          if(lsinscricaoUsed.Any())
          {
            UError.AddMessage("Cupom já esta sendo usado e não pode ser alterado.");
          }
          else
          {
            cup.Tipo = cupom.Tipo;
            cup.GanhaAnuidade = cupom.GanhaAnuidade;
            cup.DataValidade = cupom.DataValidade;
            cup.DescontoPorPorcentagem = cupom.DescontoPorPorcentagem;
            cup.Patrocinado = cupom.Patrocinado;
            cup.Descricao = cupom.Descricao;

            repCupom.Update(cup);
            repCupom.SaveChanges();
          }
        }
        else
        {
          UError.AddMessage("Cupom inválido.");
        }
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
      }
    }

    /// <summary>
    /// Salva informações do cupom (cupomEdit)
    /// </summary>
    /// <param name="cupom"></param>
    public void SaveLoteCupom(Cupom cupom)
    {
      try
      {
        // A lot is addressed by its prefix, which must be exactly four characters; the lot's
        // coupons are loaded by prefix and event.
        if (!String.IsNullOrWhiteSpace(cupom.CodigoIdentificador) && cupom.CodigoIdentificador.Length == 4)
        {
          var cuponsList = repCupom.GetCupomByLote(cupom.CodigoIdentificador, cupom.EventoId);
         
          //Filtra os cupons que ainda não foram utilizados nas inscrições.
          if(cuponsList.Any())
          {
            // Registrations are loaded for the event of the first coupon found; the Where below is
            // deferred and runs when Any and ToList enumerate it.
            var inscricoes = repInscricao.GetListInscricaoByEventoId(cuponsList.First().EventoId);

            // Keeps only coupons whose code appears on no registration; with no registrations,
            // every coupon in the lot is kept.
            cuponsList = cuponsList
            .Where(x => inscricoes.All(y => x.CodigoIdentificador != y.CodigoIdentificadorCupom)); 
          }

          if (cuponsList.Any())
          {
            // Only validity date, type and the annuity flag are copied to the unused coupons; all
            // are saved together.
            cuponsList.ToList()
            .ForEach(c =>
            {
              c.DataValidade = cupom.DataValidade;
              c.Tipo = cupom.Tipo;
              c.GanhaAnuidade = cupom.GanhaAnuidade;
              repCupom.Update(c);
            });

            repCupom.SaveChanges();
          }
          else
          {
            UError.AddMessage("Todos os cupons deste lote já estão sendo usados e não podem ser alterados.");
          }
        }
        else
        {
          UError.AddMessage("Cupom inválido.");
        }
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
      }
    }

    /// <summary>
    /// Creates a lot of single-use coupons. The prefix must not start any existing code of the
    /// event, and the model must pass validation. One coupon is created per unit of
    /// QuantidadeInscricoes, each with QuantidadeInscricoes 1 and the model's other settings.
    /// </summary>
    public void GenerateLoteCupom(Cupom model)
    {
      try
      {
        if(repCupom.Any(x => x.EventoId == model.EventoId && x.CodigoIdentificador.StartsWith(model.CodigoIdentificador)))
        {
          UError.AddMessage("Sigla de identificação do lote já cadastrada, tente outra sigla.");
        }
        else if (!repCupom.IsInvalid(model))
        {
          for (int i = 0; i < model.QuantidadeInscricoes; i++)
          {
            // Code is prefix, event id padded to four digits and index padded to four digits:
            // prefix ABCD, event 37 and index 5 give ABCD00370005. Values of 10000 or more simply
            // use more digits.
            String identificador = String.Format("{0}{1:D4}{2:D4}", model.CodigoIdentificador, model.EventoId, i);
            repCupom.Add(new Cupom()
            {
              CodigoIdentificador = identificador,
              Descricao = model.Descricao,
              ResponsavelCupomId = model.ResponsavelCupomId,
              EventoId = model.EventoId,
              CategoriaAssociado = model.CategoriaAssociado,
              DataValidade = model.DataValidade,
              QuantidadeInscricoes = 1,
              Patrocinado = model.Patrocinado,
              Tipo = model.Tipo,
              GanhaAnuidade = model.GanhaAnuidade,
              DataEmissao = DateTime.Now,
              DescontoPorPorcentagem = model.DescontoPorPorcentagem,
              TipoControle = model.TipoControle
            });
          }

          // Saving through repEvento writes the new coupons because both repositories share the
          // context; with a quantity of 0, nothing is added.
          repEvento.SaveChanges();
        }
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
      }
    }

    /// <summary>
    /// Stages a recipient on the coupon without saving; the caller must call SaveChanges. The local
    /// repository shadows the field of the same name and is built over the same context.
    /// </summary>
    public void DestinatarioCupomAdd(Cupom cupom, DestinatarioCupom destinatarioCupom)
    {
      RepDestinatarioCupom repDestinatarioCupom = new RepDestinatarioCupom(_context);
      try
      {
        if (!repDestinatarioCupom.IsInvalid(destinatarioCupom))
        {
          // Id 0 adds the recipient through the coupon's collection; any other Id updates the
          // existing row.
          if (destinatarioCupom.Id == 0)
          {
            cupom.DestinatarioCupom.Add(destinatarioCupom);
            repCupom.Update(cupom);
          }
          else
          {
            repDestinatarioCupom.Update(destinatarioCupom);
          }
        }
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
      }
    }

    /// <summary>
    /// Adiciona uma lista de Destinatários de Cupom no evento
    /// </summary>
    /// <param name="cupom"></param>
    /// <param name="listDestinatarioCupom"></param>
    /// <returns></returns>
    public string DestinatarioCupomAdd(Cupom cupom, IEnumerable<DestinatarioCupom> listDestinatarioCupom)
    {
      // Adds every recipient and saves once at the end, but only when UError is empty.
      try
      {
        foreach (var item in listDestinatarioCupom)
        {
          this.DestinatarioCupomAdd(cupom, item);
        }
        if (UError.HasErrors())
        {
          return UMessage.SendErrors();
        }
        repDestinatarioCupom.SaveChanges();
        return UMessage.SendSuccess("Lista de Destinatários do Cupom adicionados com sucesso");
      }
      catch (Exception)
      {
        // The exception message is not recorded; the result reflects only what is already in
        // UError.
        return UMessage.SendErrors();
      }
    }

    #endregion

    #region UPDATE

    /// <summary>
    /// Replaces an event's beneficiary settings in one TransactionScope. The event and the boleto
    /// beneficiary ids must be non-zero. A card beneficiary id of 0 means the card option is turned
    /// off.
    /// </summary>
    public string UpdateBeneficiariosEvento(int eventoId, int beneficiarioBoletoId, int beneficiarioCartaoId, int parcelas, int desconto)
    {
      if (eventoId == 0 || beneficiarioBoletoId == 0)
      {
        UError.AddMessage("Dados informados inválidos.");
        return UMessage.SendErrors();
      }

      try
      {
        // Loaded before the scope opens; only used to see whether a card link exists.
        var evento = repEvento.GetEventoById(eventoId);
        
        using (TransactionScope transaction = new TransactionScope())
        {
          repBeneficiariosBoletoEvento.BeneficiariosBoletoEventoSave(eventoId, beneficiarioBoletoId, desconto);

          if (beneficiarioCartaoId != 0)
          {
            repBeneficiariosCartaoEvento.BeneficiariosCartaoEventoSave(eventoId, beneficiarioCartaoId, parcelas);
          }
          else
          {
            // Instead of deleting the card link, the current one is marked as no longer current.
            if (evento.BeneficiariosCartaoEvento != null)
            {
              repBeneficiariosCartaoEvento.UpdateStatusAtualParaFalse(eventoId);
            }
          }
          transaction.Complete();
        }

        return UMessage.SendSuccess("Atualização realizada com sucesso.");
      }
      catch (Exception ex)
      {
        return UMessage.SendMessage(ex.Message, UMessageType.Error);
      }
    }
    /// <summary>
    /// Verifica o código passado e adiciona dentro da inscrição se ele existir
    /// </summary>
    /// <param name="inscricao">Inscrição que será linkada com o cupom se ele existir</param>
    /// <param name="codCupom">Código do cupom que será buscado na base de dados se ele existir</param>
    /// <param name="login">Login do usuário que esta inscrevendo</param>
    public void AddCupomNaInscricao(ref Inscricao inscricao, string codCupom, string login)
    {
      // Links a coupon to a registration that has not been saved yet. A coupon that passes
      // GetValidCupom is applied, and a generic coupon also gets a recipient row for this login;
      // those rows are what count its uses. Otherwise the fallback accepts a coupon on which this
      // login is already a recipient.
      var cupom = GetValidCupom(login, inscricao.EventoId, codCupom);

      if (cupom != null)
      {
        inscricao.CodigoIdentificadorCupom = cupom.CodigoIdentificador;
        // Value requires the coupon to carry a percentage; a null percentage throws here.
        inscricao.PorcentagemDescontoCupom = cupom.DescontoPorPorcentagem.Value;
        if (cupom.TipoControle == TipoControleCupom.Generico)
        {
          var destinatarioCupom = new Data.Entities.Evento.DestinatarioCupom { CupomId = cupom.Id, LoginUsuario = inscricao.UsuarioEvento.LoginUsuario };
          // The recipient is staged on the shared context and written by the next SaveChanges;
          // later validations of the same coupon count it.
          repDestinatarioCupom.Add(destinatarioCupom);
        }
      }
      else
      {
        cupom = GetDescontoCupom(login, inscricao.EventoId, codCupom);
        if (cupom != null) 
        {
          inscricao.CodigoIdentificadorCupom = cupom.CodigoIdentificador;
          inscricao.PorcentagemDescontoCupom = cupom.DescontoPorPorcentagem.Value;
        }
      }
    }

    /// <summary>
    /// Looks up the user by id; an unknown id is passed on with an empty login.
    /// </summary>
    public Cupom GetValidCupom(int userId, int eventoId, string codCupom)
    {
      var user = repUsuario.GetUsuarioById(userId);
      return GetValidCupom(user?.Login ?? "", eventoId, codCupom);
    }
    /// <summary>
    /// Retorna o Cupom de está válido para o usuário e evento, caso contrário retorna Null.
    /// </summary>
    /// <param name="userLogin">Login do usuário que esta sendo verificado</param>
    /// <param name="eventoId">Id do evento pertencente a este cupom</param>
    /// <param name="codCupom">Código do cupom que esta sendo verificado</param>
    /// <returns>Retorna o Cupom, caso contrário retorna Null</returns>
    public Cupom GetValidCupom(string userLogin, int eventoId, string codCupom)
    {
      // Applies the coupon rules in order: the coupon must exist for this event, and its
      // DataValidade must not be before today, so it stays usable through its whole expiry day.
      // Tipo true coupons require a paid annuity, and the TipoControle rules come last. Every
      // rejection adds a UError message and returns null.
      var cupomByCod = repCupom.GetCupomByCodigoIdentificador(codCupom, eventoId);

      if (cupomByCod == null || cupomByCod.EventoId != eventoId || cupomByCod.DataValidade.Date < DateTime.Now.Date)
      {
        UError.AddMessage("O Código do Cupom informado não é valido.");
        return null;
      }
      var lastAnnuity    = repAnuidade.GetLastAnuidadeByCurrentYear();
      var user           = repUsuario.GetUsuarioByLogin(userLogin);

      if(user != null)
      {
        // A paid annuity means a received charge for either the latest annuity year or the current
        // calendar year; the flag is set on the loaded user object.
        user.AnuidadePaga =
        user.Anuidades.Any(x => x.Anuidade.AnoAnuidade == lastAnnuity.AnoAnuidade && x.Cobranca.StatusCobranca == StatusCobranca.Recebido) ||
        user.Anuidades.Any(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year        && x.Cobranca.StatusCobranca == StatusCobranca.Recebido);
      }

      // An unknown login skips the annuity check and goes straight to the recipient rules.
      if (user != null && cupomByCod.Tipo == true && !user.AnuidadePaga)
      {
        UError.AddMessage("Esse tipo de cupom é exclusivo para sócio GARNEZO!");
        return null;
      }
      else
      {
        var listDestinatariosCupom = repDestinatarioCupom.GetDestinatarioCupomByCodigoCupom(codCupom).ToList();

        // Personal coupons are valid only for logins already listed as recipients.
        if (cupomByCod.TipoControle == TipoControleCupom.Pessoal)
        {
          if (listDestinatariosCupom.Any(x => x.LoginUsuario == userLogin))
          {
            return cupomByCod;
          }
          else
          {
            UError.AddMessage("O Usuário informado não está relacionado nos destinatários deste cupom.");
          }
        }
        else if (cupomByCod.TipoControle == TipoControleCupom.Generico)
        {
          // Generic coupons stay usable while recipients are fewer than QuantidadeInscricoes: with
          // a quantity of 1, no recipients pass, and after one registration adds a recipient the
          // count of 1 is rejected.
          if (cupomByCod.QuantidadeInscricoes > listDestinatariosCupom.Count)
          {
            return cupomByCod;
          }
          else
          {
            UError.AddMessage("Este cupom não pode ser utilizado, pois já foi utilizado por um usuário.");
          }
        }
      }
      
      // Reached for rejected personal or generic coupons, and for any other TipoControle value,
      // which returns null without a message.
      return null;
    }

    /// <summary>
    /// Accepts a coupon on which the login is already a recipient, without the expiry or annuity
    /// checks; returns null otherwise.
    /// </summary>
    public Cupom GetDescontoCupom(string userLogin, int eventoId, string codCupom)
    {
      var cupomByCod = repCupom.GetCupomByCodigoIdentificador(codCupom, eventoId);
      var listDestinatariosCupom = repDestinatarioCupom.GetDestinatarioCupomByCodigoCupom(codCupom).ToList();

      if (cupomByCod != null && listDestinatariosCupom.Any(x => x.LoginUsuario == userLogin) && cupomByCod.EventoId == eventoId)
      {
          return cupomByCod;
      }


      return null;
    }

    /// <summary>
    /// Resolves the user from the registration's login and uses the registration's loaded event.
    /// </summary>
    public EventoCategoriaPrazo GetLastCategoriaToUsuario(Data.Entities.Evento.Inscricao inscricao, bool anuidadePaga = false)
    {
      var user = repUsuario.GetUsuarioByLogin(inscricao.UsuarioEvento.LoginUsuario);
      return GetLastCategoriaToUsuario(user, inscricao.Evento, anuidadePaga);
    }
    /// <summary>
    /// Loads user and event by id and resolves with default flags.
    /// </summary>
    public EventoCategoriaPrazo GetLastCategoriaToUsuario(int userId, int eventoId)
    {
      var user = repUsuario.GetUsuarioById(userId);
      var evt = repEvento.GetEventoById(eventoId);
      return GetLastCategoriaToUsuario(user, evt);
    }
    /// <summary>
    /// Picks the price tier the user is entitled to for the event: the tier with the latest
    /// deadline in the resolved category, or null when none matches. Associates who lack a paid
    /// annuity, or whose category requires a document that is not in analysis, are moved to a
    /// non-associate category. Users with neither an active associate nor an active non-associate
    /// link get null.
    /// </summary>
    public EventoCategoriaPrazo GetLastCategoriaToUsuario(Usuario user, Data.Entities.Evento.Evento evento,
      bool anuidadePaga = false,bool isPalestranteOrVisitante = false, int? categoriaInscricao = null)
    {
      List<EventoCategoriaPrazo> categoriaPrazoEvento = new List<EventoCategoriaPrazo>();
      var lastAnuity = repAnuidade.GetLastAnuidadeByCurrentYear();
      // The active link is the one with no DataFim.
      Data.Entities.RelUsuarioAssociado socio = user.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null);
      int catId = 0;
      var curYear = DateTime.Now.Year;      
      var liberacaoEvento = false;

      // A year-level release for the current year counts like a release for this specific event.
      var usuarioAno = user.UsuarioAnos.FirstOrDefault(u => u.Ano == curYear);
      if(usuarioAno != null)
        liberacaoEvento = usuarioAno.LiberacaoEventos;

      // Speaker or visitor registrations skip all entitlement rules and use the requested
      // non-associate category; categoriaInscricao must then have a value.
      if (isPalestranteOrVisitante)
      {
        categoriaPrazoEvento = evento.CategoriaPrazoEvento.Where(x => x.Categoria == categoriaInscricao.Value && x.TipoAssociacao == TipoAssociacaoE.NaoAssociado).ToList();
        // Sorting by deadline and taking the last gives the final tier, not the one currently
        // open.
        return categoriaPrazoEvento.OrderBy(x => x.Prazo).LastOrDefault();
      }

      var userLiberadoEvento = (user?.EventosLiberados?.Any(x => x.EventoId == evento.Id && x.UsuarioId == user.Id)).Value || liberacaoEvento;

      if (socio != null)
      {
        catId = socio.AssociadoId;
        // The downgrade applies only when the caller has not passed anuidadePaga. It needs either
        // no received charge for the latest annuity year or the current year, or a category that
        // requires a document while validation is not in Analise.
        if (!anuidadePaga &&
          (!(user.Anuidades.Any(x => x.Anuidade.AnoAnuidade == lastAnuity.AnoAnuidade && x.Cobranca.StatusCobranca == StatusCobranca.Recebido) ||
             user.Anuidades.Any(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year      && x.Cobranca.StatusCobranca == StatusCobranca.Recebido)) ||
           (repAssociados.Any(x => x.Id == socio.AssociadoId && x.RequerDocumento) &&
            socio.ValidacaoGarnezo != ValidacaoGarnezo.Analise)))
        {
          // Downgrade mapping: associate 1 goes to non-associate 7, and 2 to 5 go to 13. Category
          // 17 goes to 2 if released, else 7. Categories 18 to 21 go to 3 if released, else 13.
          // Any other id keeps its number and is looked up as non-associate.
          if (catId == 1)
          {
            catId = 7;
          }
          else if (catId < 6)
          {
            catId = 13;
          }
          //sócio residente junior 1, 2, 3
          else if (catId == 17 && userLiberadoEvento)
          {
            catId = 2;
          }
          else if (catId == 17 && !userLiberadoEvento)
          {
            catId = 7;
          }
          //sócio residente senior
          else if (catId > 17 && catId <= 21 && userLiberadoEvento)
          {
            catId = 3;
          }
          else if (catId > 17 && catId <= 21 && !userLiberadoEvento)
          {
            catId = 13;
          }

          // The downgraded category is matched among non-associate tiers.
          categoriaPrazoEvento = evento.CategoriaPrazoEvento.Where(x => x.Categoria == catId && x.TipoAssociacao == TipoAssociacaoE.NaoAssociado).ToList();
        }
        else
        {
          // Users not downgraded keep their own associate category.
          categoriaPrazoEvento = evento.CategoriaPrazoEvento.Where(x => x.Categoria == catId && x.TipoAssociacao == TipoAssociacaoE.Associado).ToList();
        }
      }
      else
      {
        // Without an active associate link, the active non-associate link decides.
        Data.Entities.RelUsuarioNaoAssociado nsocio = user.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null);
        if (nsocio != null)
        {
          catId = nsocio.NaoAssociadoId;
          var socioFebrasgo  = false;

          // Categories 2 and 3 are checked through repUsuario; the result decides whether they
          // keep their category below.
          if(catId == 2 || catId == 3)
          {
            socioFebrasgo = repUsuario.IsAdimplenteFebrasgoByLogin(user.Login);
          }

          // Categories other than 2 and 3 that need no document, or whose validation is in
          // Analise, use their own non-associate tiers.
          if (nsocio.NaoAssociadoId != 2 && nsocio.NaoAssociadoId != 3 &&
            (!repNaoAssociados.Any(x => x.Id == nsocio.NaoAssociadoId && x.RequerDocumento) ||
             nsocio.ValidacaoGarnezo == ValidacaoGarnezo.Analise))
          {
            categoriaPrazoEvento = evento.CategoriaPrazoEvento.Where(x => x.Categoria == catId && x.TipoAssociacao == TipoAssociacaoE.NaoAssociado).ToList();
          }
          else if (repNaoAssociados.Any(x => x.Id == nsocio.NaoAssociadoId && x.RequerDocumento && (nsocio.NaoAssociadoId != 2 && nsocio.NaoAssociadoId != 3)))
          {
            // Categories other than 2 and 3 that require a document and are not in Analise also
            // use their own tiers, returning the final one directly.
            return evento.CategoriaPrazoEvento.Where(x => x.Categoria == catId && x.TipoAssociacao == TipoAssociacaoE.NaoAssociado).OrderBy(x => x.Prazo).ToList().LastOrDefault();
          }
          else
          {
            // Categories 2 and 3 failing the repUsuario check and not released are moved: 2 to 7
            // and 3 to 13.
            if (!socioFebrasgo && catId == 2 && !userLiberadoEvento)
            {
              catId = 7;
            }
            else if (!socioFebrasgo && catId == 3 && !userLiberadoEvento)
            {
              catId = 13;
            }

            categoriaPrazoEvento = evento.CategoriaPrazoEvento.Where(x => x.Categoria == catId && x.TipoAssociacao == TipoAssociacaoE.NaoAssociado).ToList();
          }
        }
      }
      // Empty when no link was found or the category has no tiers, which yields null.
      return categoriaPrazoEvento.OrderBy(x => x.Prazo).LastOrDefault();
    }

    /// <summary>
    /// Saves a registration inside a TransactionScope: fills missing navigations, validates, and
    /// adds it with or without a coupon. It then creates or fetches the charge, applies the user's
    /// credits, and records beneficiary statuses. With saveChanges false, the additions are only
    /// staged and the caller must save. Returns the new Id through SendSuccess, or the errors.
    /// </summary>
    public string SaveInscricao(Data.Entities.Evento.Inscricao inscricao, bool saveChanges = true, UnitOfWork unit = null)
    {
      if (inscricao == null)
      {
        UError.AddMessage("É obrigatório informar a inscrição.");
      }
      else
      {
        // Missing navigations are loaded by their foreign keys before validation, so callers may
        // pass only ids.
        if (inscricao.UsuarioEvento == null)
        {
          inscricao.UsuarioEvento = repUsuarioEvento.GetUsuarioEventoById(inscricao.UsuarioEventoId);
        }
        if (inscricao.Evento == null)
        {
          inscricao.Evento = repEvento.GetEventoById(inscricao.EventoId);
        }
        if (inscricao.UsuarioEvento == null || repUsuarioEvento.IsInvalid(inscricao.UsuarioEvento))
        {
          UError.AddMessage("É obrigatório informar o Usuário do evento.");
        }
        if (inscricao.Evento == null || repEvento.IsInvalid(inscricao.Evento))
        {
          UError.AddMessage("É obrigatório informar o Usuário do evento.");
        }
        if (!UError.HasErrors())
        {
          try
          {
            // Every early return inside the scope skips Complete and rolls back what was written.
            using (TransactionScope transaction = new TransactionScope())
            {
              inscricao.DataCadastro = DateTime.Now;

              // Without a coupon code, the registration is added as is.
              if (String.IsNullOrEmpty(inscricao.CodigoIdentificadorCupom))
              {
                repInscricao.AddInscricao(ref inscricao);
                if(saveChanges)
                  repInscricao.SaveChanges();;
              }
              else
              {
                var cupom = repCupom.GetCupomByCodigoIdentificador(inscricao.CodigoIdentificadorCupom, inscricao.EventoId);
                if (cupom == null)
                {
                  UError.AddMessage("Cupom informado não existe.");
                  return UMessage.SendErrors();
                }

                // A personal coupon is added only when the user is a listed recipient; otherwise
                // an error is recorded and nothing is added.
                if (cupom.TipoControle == TipoControleCupom.Pessoal)
                {
                  if (cupom.DestinatarioCupom.Any(x => x.LoginUsuario == inscricao.UsuarioEvento.LoginUsuario))
                  {
                    inscricao.DataCadastro = DateTime.Now;
                    repInscricao.AddInscricao(ref inscricao);
                    if (saveChanges)
                      repInscricao.SaveChanges(); ;
                  }
                  else
                  {
                    UError.AddMessage("O login do usuário informado não está relacionado nos destinatários cadastrados do cupom. Este código de cupom não poderá ser utilizado.");
                  }
                }
                else
                {
                  // Other coupons go through AddCupomNaInscricao, which stores the code and
                  // percentage and, for generic coupons, stages a recipient row.
                  AddCupomNaInscricao(ref inscricao, cupom.CodigoIdentificador, inscricao.UsuarioEvento.LoginUsuario);
                  repInscricao.AddInscricao(ref inscricao);
                  if (saveChanges)
                    repInscricao.SaveChanges(); ;
                }
              }

              // A 100% discount creates no charge; below that, a charge is fetched or created for
              // the registration.
              if(inscricao.PorcentagemDescontoCupom < 100)
              {
                var user = repUsuario.GetUsuarioByLogin(inscricao.UsuarioEvento.LoginUsuario);
                var Cobranca = new Business.Financeiro.GerenciadorFinanceiro(unit).Para(inscricao, user).GetOrCreateCobranca();

                // Credits are applied only to charges not yet received.
                if (Cobranca.StatusCobranca != StatusCobranca.Recebido)
                {
                  UtilizarCreditosUsuario(inscricao, Cobranca);
                }
              }

              if (UError.HasErrors())
              {
                return UMessage.SendErrors();
              }

              //beneficiario boleto
              if (inscricao.BeneficiariosBoletoEventoId.HasValue)
              {
                // Beneficiary statuses are written after the registration so its Id is available.
                repBeneficiarioBoletoInscricaoStatus.BeneficiarioBoletoInscricaoStatusSave(inscricao, inscricao.BeneficiariosBoletoEventoId.Value, saveChanges);
              }
              if (inscricao.BeneficiariosCartaoEventoId.HasValue)
              {
                repBeneficiarioCartaoInscricaoStatus.BeneficiarioCartaoInscricaoStatusSave(inscricao.Id, inscricao.BeneficiariosCartaoEventoId.Value);
              }

              if (UError.HasErrors())
              {
                return UMessage.SendErrors();
              }

              // Commits registration, charge changes and statuses together.
              transaction.Complete();
            }
          }
          catch (Exception ex)
          {
            UError.AddMessage(ex.Message);
          }
        }
      }
      // Also covers validation errors found before the scope and exceptions caught inside it.
      if (UError.HasErrors())
      {
        return UMessage.SendErrors();
      }
      return UMessage.SendSuccess(inscricao.Id);
    }

    /// <summary>
    /// Opens a payment session with the Uol.PagSeguro library and returns its id. The
    /// PagSeguroSandBox setting chooses the environment and the matching credentials. Service
    /// errors are copied into UError and returned as an error message; other exceptions propagate.
    /// </summary>
    public string CreateSessionPagSeguro()
    {
      bool sandbox = Convert.ToBoolean(UAppSettings.GetSetting("PagSeguroSandBox"));
      Uol.PagSeguro.Resources.EnvironmentConfiguration.ChangeEnvironment(sandbox);
      try
      {
        var credentials = Uol.PagSeguro.Resources.PagSeguroConfiguration.Credentials(sandbox);
        // make request
        return Uol.PagSeguro.Service.SessionService.CreateSession(credentials).id.ToString();
      }
      catch (Uol.PagSeguro.Exception.PagSeguroServiceException ex)
      {
        foreach (var error in ex.Errors) { UError.AddMessage(error.Message); }
        return UMessage.SendErrors();
      }
    }

    /// <summary>
    /// Spends the user's credits on a registration's charge. The price comes from the
    /// registration's tier: the first tier whose deadline is today or later, else the latest one.
    /// The discounted price is debited from the user's credits, and the amount actually used lowers
    /// ValorLiquido on both registration and charge. Both are saved even when no credit was used.
    /// </summary>
    private void UtilizarCreditosUsuario(Inscricao inscricao, Cobranca cobranca)
    {
      // The local named repUsuario is a new UnitOfWork, not the repository field; credits are
      // updated through its UsuarioDomain.
      var repUsuario = new UnitOfWork();
      var eventoCategoriaPrazo = inscricao.Evento.CategoriaPrazoEvento
                                               .Where(x => x.TipoAssociacao == inscricao.TipoAssociacao
                                                        && x.Categoria == inscricao.CategoriaAssociado)
                                               .OrderBy(x => x.Prazo);
      var today = DateTime.Today;
      // Tiers are ascending by deadline, so this is the tier currently open.
      var lastEvento = eventoCategoriaPrazo.FirstOrDefault(x => x.Prazo >= today);

      // After every deadline has passed, the latest tier is used; with no tier at all, the Valor
      // read below throws.
      if (lastEvento == null)
      {
        lastEvento = eventoCategoriaPrazo.OrderByDescending(x => x.Prazo).FirstOrDefault();
      }


      var valorCategoria         = lastEvento.Valor;
      // The price after the coupon's percentage, e.g. 300 with 20% gives 240; this is the amount
      // requested from credits.
      var valorDoDesconto     = CalculaCategoriaPorPorcentagemDesconto(valorCategoria, inscricao.PorcentagemDescontoCupom);
      // Returns the credit amount actually debited against this charge.
      var creditosUtilizados      = repUsuario.GetUsuarioDomain().UpdateCreditos(inscricao.UsuarioEvento.LoginUsuario, valorDoDesconto, TipoCredito.Debito, cobranca.Id);

      if(creditosUtilizados > 0)
      {
        // Partial cover: with ValorLiquido 240 and 100 credits used, both values drop to 140.
        if(valorDoDesconto > creditosUtilizados)
        {
          inscricao.ValorLiquido -= creditosUtilizados;
          cobranca.ValorLiquido  -= creditosUtilizados;
        }
        else
        {
          // Credits covering the whole discounted price zero both net values.
          inscricao.ValorLiquido = 0;
          cobranca.ValorLiquido  = 0;
        }

        inscricao.ValorCredito  = creditosUtilizados;
        cobranca.ValorCredito   = creditosUtilizados;
      }

      // Saved regardless of credit use, so callers get the registration and charge written.
      repInscricao.Update(inscricao);
      repInscricao.SaveChanges();
      repCobranca.Update(cobranca);
      repCobranca.SaveChanges();
    }

    /// <summary>
    /// Applies a percentage discount: 250 with 20 gives 250 minus 2.5 times 20, which is 200. A
    /// discount of 100 gives 0, and above 100 the result is negative.
    /// </summary>
    public decimal CalculaCategoriaPorPorcentagemDesconto(decimal valorCategoria, decimal porcentagemDesconto)
    {
      var valor = valorCategoria - (valorCategoria / 100) * porcentagemDesconto; 
      return valor;
    }

    /// <summary>
    /// Updates a registration and its beneficiary statuses in a TransactionScope. Validation is a
    /// chain, so only the first failing check is reported. This method does not call SaveChanges
    /// itself.
    /// </summary>
    public string UpdateInscricao(Data.Entities.Evento.Inscricao pEntity)
    {
      using (TransactionScope transaction = new TransactionScope())
      {
        if (pEntity == null || repInscricao.IsInvalid(pEntity))
        {
          UError.AddMessage("É obrigatório informar a inscrição.");
        }
        else if (pEntity.UsuarioEvento == null || repUsuarioEvento.IsInvalid(pEntity.UsuarioEvento))
        {
          UError.AddMessage("É obrigatório informar o Usuário do evento.");
        }
        else if (pEntity.Evento == null || repEvento.IsInvalid(pEntity.Evento))
        {
          UError.AddMessage("É obrigatório informar o evento.");
        }

        if (UError.HasErrors())
        {
          return UMessage.SendErrors();
        }

        repInscricao.Update(pEntity);
        if (pEntity.BeneficiariosBoletoEventoId.HasValue)
        {
          repBeneficiarioBoletoInscricaoStatus.BeneficiarioBoletoInscricaoStatusSave(pEntity, pEntity.BeneficiariosBoletoEventoId.Value);
        }
        if (pEntity.BeneficiariosCartaoEventoId.HasValue)
        {
          repBeneficiarioCartaoInscricaoStatus.BeneficiarioCartaoInscricaoStatusSave(pEntity.Id, pEntity.BeneficiariosCartaoEventoId.Value);
        }

        if (UError.HasErrors())
        {
          return UMessage.SendErrors();
        }

        transaction.Complete();
      }

      return UMessage.SendSuccess("Inscrição alterada com sucesso");
    }

    #endregion

    #region DELETE
    /// <summary>
    /// Deletes a registration with its charge chain. Without a charge, only the registration is
    /// deleted. A received charge without a coupon leaves everything in place with no message.
    /// Otherwise the coupon recipient, logs, payment details, receivable, payment and charge are
    /// removed, skipping the charge chain when it is already Excluido, and one SaveChanges writes
    /// all of it.
    /// </summary>
    public void DeleteInscricao(int inscricaoId)
    {
      try
      {
        var inscricao = repInscricao.GetInscricaoByIdWithInclude(inscricaoId);
        var cobranca = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);


        // repCobranca.SaveChanges writes the registration deletion as well, through the shared
        // context.
        if(cobranca == null)
        {
          repInscricao.Delete(inscricao);
          repCobranca.SaveChanges();
          return;
        }

        if(String.IsNullOrWhiteSpace(inscricao.CodigoIdentificadorCupom) && cobranca.StatusCobranca == StatusCobranca.Recebido)
        {
          return;
        }

        if (!string.IsNullOrWhiteSpace(inscricao.CodigoIdentificadorCupom))
        {
          // Removing the user's recipient row frees one use of a generic coupon; First throws when
          // no row matches, and the catch records the message.
          var destinatarioCupom = repDestinatarioCupom.First(x => x.Cupom.CodigoIdentificador == inscricao.CodigoIdentificadorCupom && x.LoginUsuario == cobranca.UsuarioCobranca.LoginUsuario);
          repDestinatarioCupom.Delete(destinatarioCupom);
        }

        if(cobranca.StatusCobranca != StatusCobranca.Excluido)
        {
          // Transaction logs are removed here only when a payment exists.
          if (cobranca.Pagamento != null)
          {
            cobranca.LogTransacao.ToList().ForEach(repLogTransacao.Delete);
            cobranca.Pagamento.DetalheRemessaItau.ToList().ForEach(repDetalheRemessaItau.Delete);
            if (cobranca.Pagamento.Recebivel != null)
            {
              repRecebivel.Delete(cobranca.Pagamento.Recebivel);
            }

            repPagamento.Delete(cobranca.Pagamento);
          }

          repCobranca.Delete(cobranca);
        }

        // Dependents are marked for deletion before the charge and the registration; everything is
        // written by the one SaveChanges.
        repInscricao.Delete(inscricao);
        repCobranca.SaveChanges();
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
      }
    }

    /// <summary>
    /// Deletes the registration but keeps its charge, marked Excluido with the given observations.
    /// The coupon recipient, logs, payment chain, boleto status rows, the registration and its
    /// UsuarioEvento are removed. Returns true when UError is empty, which also counts messages
    /// left from earlier calls.
    /// </summary>
    public bool DeleteInscricaoAndCancelCobranca(int inscricaoId, String observaoes)
    {
      try
      {
        var inscricao = repInscricao.GetInscricaoByIdWithInclude(inscricaoId);
        var cobranca = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);
        var usuarioEvento = inscricao.UsuarioEvento;

        if (cobranca == null)
        {
          repInscricao.Delete(inscricao);
          repCobranca.SaveChanges();
          return !UError.HasErrors();
        }

        
        // The charge row stays as a record of the cancellation.
        cobranca.StatusCobranca = StatusCobranca.Excluido;
        cobranca.Observacoes = observaoes;
        repCobranca.Update(cobranca);
        if (!String.IsNullOrEmpty(inscricao.CodigoIdentificadorCupom))
        {
          var destinatarioCupom = repDestinatarioCupom.First(x => x.Cupom.CodigoIdentificador == inscricao.CodigoIdentificadorCupom && x.LoginUsuario == cobranca.UsuarioCobranca.LoginUsuario);
          repDestinatarioCupom.Delete(destinatarioCupom);
        }


        // Logs are removed whether or not a payment exists.
        cobranca.LogTransacao.ToList().ForEach(repLogTransacao.Delete);
        if (cobranca.Pagamento != null)
        {
          cobranca.Pagamento.DetalheRemessaItau.ToList().ForEach(repDetalheRemessaItau.Delete);
          if (cobranca.Pagamento.Recebivel != null)
          {
            repRecebivel.Delete(cobranca.Pagamento.Recebivel);
          }

          repPagamento.Delete(cobranca.Pagamento);
        }
        // Boleto status rows are removed before the registration they belong to.
        inscricao.BeneficiariosBoletoInscricaoStatus.ToList().ForEach(repBeneficiarioBoletoInscricaoStatus.Delete);
        repInscricao.Delete(inscricao);
        // The UsuarioEvento snapshot is deleted with the registration.
        repUsuarioEvento.Delete(usuarioEvento);
        repCobranca.SaveChanges();
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
      }
      return !UError.HasErrors();
    }

    /// <summary>
    /// Deletes an unpaid registration with its charge chain, credit usage, boleto statuses and
    /// UsuarioEvento. A received charge is refused with a message unless the charge carries a
    /// coupon code.
    /// </summary>
    public void DeleteInscricaoNaoPaga(int inscricaoId)
    {
      try
      {
        var inscricao = repInscricao.GetInscricaoByIdWithInclude(inscricaoId);
        var cobranca = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);
        var usuarioEvento = inscricao.UsuarioEvento;

        if (cobranca == null)
        {
          repInscricao.Delete(inscricao);
          repCobranca.SaveChanges();
          return;
        }

        // The coupon test reads CodigoIdentificadorCupomDesconto on the charge, not the
        // registration's code.
        if (cobranca.StatusCobranca == StatusCobranca.Recebido && String.IsNullOrEmpty(cobranca.CodigoIdentificadorCupomDesconto))
        {
          UError.AddMessage("Esta inscrição já foi paga e não pode ser deletada.");
          return;
        }

        if (!String.IsNullOrEmpty(inscricao.CodigoIdentificadorCupom))
        {
          var destinatarioCupom = repDestinatarioCupom.First(x => x.Cupom.CodigoIdentificador == inscricao.CodigoIdentificadorCupom && x.LoginUsuario == cobranca.UsuarioCobranca.LoginUsuario);
          repDestinatarioCupom.Delete(destinatarioCupom);
        }

        if (cobranca.StatusCobranca != StatusCobranca.Excluido)
        {
          cobranca.LogTransacao.ToList().ForEach(repLogTransacao.Delete);
          if (cobranca.Pagamento != null)
          {
            cobranca.Pagamento.DetalheRemessaItau.ToList().ForEach(repDetalheRemessaItau.Delete);
            if (cobranca.Pagamento.Recebivel != null)
            {
              repRecebivel.Delete(cobranca.Pagamento.Recebivel);
            }
            repPagamento.Delete(cobranca.Pagamento);
          }

          // The credit-usage rows tied to this charge are removed along with the charge.
          repUsuarioCreditoUtilizado.DeleteCreditoUtilizadoByCobrancaId(cobranca.Id);
          repCobranca.Delete(cobranca);
        }
        // These run even when the charge was already Excluido.
        inscricao.BeneficiariosBoletoInscricaoStatus.ToList().ForEach(repBeneficiarioBoletoInscricaoStatus.Delete);
        repInscricao.Delete(inscricao);
        repUsuarioEvento.Delete(usuarioEvento);
        repCobranca.SaveChanges();
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
      }
    }
    #endregion

    #region MISC
    /// <summary>
    /// Marks one registration as attended; an unknown id ends in the catch with its message in
    /// UError.
    /// </summary>
    public void ConfirmarPresenaByInscricaoId(int inscricaoId)
    {

      try
      {
        var inscricao = repInscricao.GetInscricaoById(inscricaoId);
        inscricao.PresencaEvento = true;
        repInscricao.SaveChanges();
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
      }
    }

    /// <summary>
    /// Confirms attendance for a batch only when every registration qualifies: it exists, is not
    /// already confirmed, and has a received charge. One failing id aborts the whole batch before
    /// anything is changed; e.g. with three ids and an unpaid second one, none is confirmed.
    /// </summary>
    public void ConfirmarPresenaByListInscricaoId(List<int> idsInscricoes)
    {
      List<Data.Entities.Evento.Inscricao> ins = new List<Data.Entities.Evento.Inscricao>();
      try
      {
        foreach (var id in idsInscricoes)
        {
          var inscricao = repInscricao.GetInscricaoById(id);
          var cobranca  = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);

          // Any failing condition gives the same single message.
          if (inscricao == null || inscricao.PresencaEvento || String.IsNullOrWhiteSpace(inscricao.TokenCobranca) || cobranca == null || cobranca.StatusCobranca != StatusCobranca.Recebido)
          {
            UError.AddMessage("Só é possível confirmar presença para inscrições que foram pagas e que ainda não tiveram sua presença confirmada.");
            return;
          }

          ins.Add(inscricao);
        }

        // Every registration was checked first; each change is then saved.
        foreach (var inscricao in ins)
        {
          inscricao.PresencaEvento = true;
          repInscricao.SaveChanges();
        }
      }
      catch (Exception ex)
      {
        UError.AddMessage(ex.Message);
      }
    }

    /// <summary>
    /// Replaces a registration's companions: existing companions whose charge is not received are
    /// deleted, those tied to received charges are kept, and every given companion is added under
    /// cobrancaId. Saves once at the end.
    /// </summary>
    public string SaveAcompanhantes(Data.Entities.Evento.Inscricao inscricao, List<AcompanhanteModel> acompanhantes, int cobrancaId)
    {
      //Remove a lista de acompanhantes para não criar acompanhantes duplicados caso haja alteração
      repAcompanhante.Where(x => x.InscricaoId == inscricao.Id).ToList().ForEach(x =>
      {
        // The charge is looked up per companion, so each companion's payment state is judged on
        // its own.
        if (repCobranca.GetCobrancaById(x.CobrancaId).StatusCobranca != StatusCobranca.Recebido)
        {
          repAcompanhante.Delete(x);
        }
      });

      repInscricao.Update(inscricao);
      // New companions are linked by InscricaoId and the given charge id.
      acompanhantes.ForEach(x => inscricao.Acompanhantes.Add(new Acompanhante { InscricaoId = inscricao.Id, Nome = x.Nome, CobrancaId = cobrancaId }));
      repInscricao.Update(inscricao);
      repInscricao.SaveChanges();
      return UMessage.SendSuccess("Acompanhantes adicionados com sucesso.");
    }

    /// <summary>
    /// Writes an attendance spreadsheet with one row per registration of the event: event
    /// description and dates, registrant name, login as document, and the user's category and
    /// association type. Returns the path joined to the file name with a slash.
    /// </summary>
    public string GerarListaPresenca(string path, int eventoId)
    {
      var inscricoes = repInscricao.GetListInscricaoByEventoId(eventoId).ToList();
      List<ListaPresencaEvento> listaPresenca = new List<ListaPresencaEvento>();
      ListaPresencaEvento presenca;

      foreach (var inscricao in inscricoes)
      {
        presenca                      = new ListaPresencaEvento();
        presenca.DescricaoEvento      = inscricao.Evento.Descricao;
        presenca.DataInicialEvento    = inscricao.Evento.DataInicial;
        presenca.DataFinalEvento      = inscricao.Evento.DataFinal;
        presenca.NomeInscrito         = inscricao.UsuarioEvento.Nome;
        presenca.Documento            = inscricao.UsuarioEvento.LoginUsuario;

        string categoriaUser = string.Empty;
        string tipoAssociacao = string.Empty;

        // Leaves both values empty when the user has no active link.
        PopulaCategoriaAssociacao(inscricao.UsuarioEvento.LoginUsuario, ref categoriaUser, ref tipoAssociacao);

        presenca.TipoAssociacao = tipoAssociacao;
        presenca.CategoriaAssociado = categoriaUser;

        listaPresenca.Add(presenca);
      }

      UExcel excel = new UExcel();
      // Year, month and day are written without zero padding, e.g. month 3 and day 5 give 35 after
      // the year, followed by the event description; with no registrations the description part is
      // empty.
      var exportedFile = string.Format("{0}{1}{2}-ListaPresenca-{3}.xls", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, inscricoes.FirstOrDefault(x => x.EventoId == eventoId)?.Evento.Descricao);

      excel.ExportExcel(path, exportedFile, listaPresenca.ToArray());

      // The returned location uses the same path that was given for writing.
      return string.Format("{0}/{1}", path, exportedFile);
    }

    /// <summary>
    /// Fills the user's category name and association label from the active links. Associate links
    /// are read first and non-associate links second, so an active non-associate link overwrites an
    /// associate result. With no active link, both ref values keep what the caller passed.
    /// </summary>
    public void PopulaCategoriaAssociacao(string loginUsuario, ref string categoriaUser, ref string tipoAssociacao)
    {
      var user = repUsuario.GetUsuarioByLoginWithIncludes(loginUsuario);

      // Uses the Tipo of the linked category as the category name.
      if (user.RelUsuarioAssociado.Count > 0)
      {
        // Associado
        var vinculoAssociado = user.RelUsuarioAssociado.FirstOrDefault(p => p.DataFim == null);

        if (vinculoAssociado != null)
        {
          categoriaUser = vinculoAssociado.Associado.Tipo;
          tipoAssociacao = "Sócio";
        }
      }

      // Runs independently of the associate block above.
      if (user.RelUsuarioNaoAssociado.Count > 0)
      {
        // Não Associado

        var vinculoNaoAssociado = user.RelUsuarioNaoAssociado.FirstOrDefault(p => p.DataFim == null);

        if (vinculoNaoAssociado != null)
        {
          categoriaUser = vinculoNaoAssociado.NaoAssociado.Tipo;
          tipoAssociacao = "Não Sócio";
        }
      }
    }

    /// <summary>
    /// Updates a location and its address. The address update is staged after SaveChanges, so it
    /// reaches the database only with the next SaveChanges on this context.
    /// </summary>
    public string LocalEventoUpdate(Data.Entities.Evento.LocalEvento localEvento)
    {
      try
      {
        repLocalEvento.Update(localEvento);
        repLocalEvento.SaveChanges();
        repEnderecoEvento.Update(localEvento.EnderecoEvento);
        return UMessage.SendSuccess("Local do evento alterado com sucesso");
      }
      catch (Exception ex)
      {
        return UMessage.SendMessage(ex.Message, UMessageType.Error);
      }
    }
    /// <summary>
    /// Updates an event's sites from the model. An event without sites that receives exactly one
    /// site copies it into the main location. Otherwise sites are matched by Id and updated, or
    /// added when new, and the flag is set. Sites not in the model are left untouched. The first
    /// site is then mirrored into the main location and vacancies are recomputed before one save.
    /// </summary>
    public string LocaisMultiplosEventoUpdate(LocalEventoMultiploUpdateModel model)
    {
      try
      {
        var evento = repEvento.GetEventoById(model.EventoId);

        // Single-site case: the main location and NumeroVagas take the one submitted site's
        // values.
        if (evento.EnderecosMultiplos.Count() == 0 && model.Locais.Count() == 1)
        {
          evento.LocalEvento.Nome = (model.Locais[0]).Nome;
          evento.NumeroVagas = model.Locais[0].NumeroVagas;
          evento.LocalEvento.TelefoneContato = (model.Locais[0]).TelefoneContato;
          evento.LocalEvento.EnderecoEvento.Bairro = (model.Locais[0]).EnderecoEvento.Bairro;
          evento.LocalEvento.EnderecoEvento.Cep = (model.Locais[0]).EnderecoEvento.Cep;
          evento.LocalEvento.EnderecoEvento.Cidade = (model.Locais[0]).EnderecoEvento.Cidade;
          evento.LocalEvento.EnderecoEvento.Complemento = (model.Locais[0]).EnderecoEvento.Complemento;
          evento.LocalEvento.EnderecoEvento.Estado = (model.Locais[0]).EnderecoEvento.Estado;
          evento.LocalEvento.EnderecoEvento.Logradouro = (model.Locais[0]).EnderecoEvento.Logradouro;
          evento.LocalEvento.EnderecoEvento.Numero = (model.Locais[0]).EnderecoEvento.Numero;
          evento.LocalEvento.EnderecoEvento.Pais = (model.Locais[0]).EnderecoEvento.Pais;
        }
        else if (evento.EnderecosMultiplos.Count() > 0 || model.Locais.Count() > 1)
        {
          // Each submitted site is either an update of an existing site or an addition.
          foreach (var localEvento in model.Locais)
          {
            // Only a non-zero Id on an event that already has sites is treated as an update; an Id
            // that matches no site is ignored.
            if (evento.EnderecosMultiplos.Count() > 0 && localEvento.Id != 0)
            {
              var m = evento.EnderecosMultiplos.Where(x => x.Id == localEvento.Id).FirstOrDefault();
              if (m != null)
              {
                m.Nome                      = (localEvento).Nome;
                m.NumeroVagas               =  localEvento.NumeroVagas;
                m.TelefoneContato           = (localEvento).TelefoneContato;
                m.EnderecoEvento.Bairro   = (localEvento).EnderecoEvento.Bairro;
                m.EnderecoEvento.Cep      = (localEvento).EnderecoEvento.Cep;
                m.EnderecoEvento.Cidade   = (localEvento).EnderecoEvento.Cidade;
                m.EnderecoEvento.Complemento = (localEvento).EnderecoEvento.Complemento;
                m.EnderecoEvento.Estado = (localEvento).EnderecoEvento.Estado;
                m.EnderecoEvento.Logradouro = (localEvento).EnderecoEvento.Logradouro;
                m.EnderecoEvento.Numero = (localEvento).EnderecoEvento.Numero;
                m.EnderecoEvento.Pais = (localEvento).EnderecoEvento.Pais;
              }
            }
            else
            {
              // Sites with Id 0, or any site when the event had none, are added with a new
              // address.
              evento.EnderecosMultiplos.Add(
                new Data.Entities.Evento.LocalEventoMultiplo
                {
                  Nome = (localEvento).Nome,
                  TelefoneContato = (localEvento).TelefoneContato,
                  NumeroVagas = localEvento.NumeroVagas,
                  EnderecoEvento = new Data.Entities.Evento.EnderecoEvento
                  {
                    Bairro    = (localEvento).EnderecoEvento.Bairro,
                    Cep       = (localEvento).EnderecoEvento.Cep,
                    Cidade    = (localEvento).EnderecoEvento.Cidade,
                    Complemento = (localEvento).EnderecoEvento.Complemento,
                    Estado = (localEvento).EnderecoEvento.Estado,
                    Logradouro = (localEvento).EnderecoEvento.Logradouro,
                    Numero = (localEvento).EnderecoEvento.Numero,
                    Pais = (localEvento).EnderecoEvento.Pais
                  }
                });
              // Adding any site turns the multiple-sites flag on.
              evento.MultiplosEnderecos = true;
            }
          }
        }
        // The main location always mirrors the first site, so it stays filled when sites are in
        // use.
        var firstLocalEvent = evento.EnderecosMultiplos.FirstOrDefault();

        if(firstLocalEvent != null)
        {
          evento.LocalEvento.Nome = firstLocalEvent.Nome;
          evento.LocalEvento.TelefoneContato = firstLocalEvent.TelefoneContato;
          evento.LocalEvento.EnderecoEvento.Bairro = firstLocalEvent.EnderecoEvento.Bairro;
          evento.LocalEvento.EnderecoEvento.Cep = firstLocalEvent.EnderecoEvento.Cep;
          evento.LocalEvento.EnderecoEvento.Cidade = firstLocalEvent.EnderecoEvento.Cidade;
          evento.LocalEvento.EnderecoEvento.Complemento = firstLocalEvent.EnderecoEvento.Complemento;
          evento.LocalEvento.EnderecoEvento.Estado = firstLocalEvent.EnderecoEvento.Estado;
          evento.LocalEvento.EnderecoEvento.Logradouro = firstLocalEvent.EnderecoEvento.Logradouro;
          evento.LocalEvento.EnderecoEvento.Numero = firstLocalEvent.EnderecoEvento.Numero;
          evento.LocalEvento.EnderecoEvento.Pais = firstLocalEvent.EnderecoEvento.Pais;
        }

        // Vacancies are the sum over the event's sites, e.g. 40 and 60 give 100; with no sites,
        // the submitted sites are summed, which is 0 for an empty model.
        if(evento.EnderecosMultiplos == null || evento.EnderecosMultiplos.Count == 0)
        {
          evento.NumeroVagas = model.Locais.Select(x => x.NumeroVagas).Sum();
        }
        else
        {
          evento.NumeroVagas = evento.EnderecosMultiplos.Select(x => x.NumeroVagas).Sum();
        }

        repEvento.Update(evento);
        repEvento.SaveChanges();

        return UMessage.SendSuccess("Local do evento alterado com sucesso");
      }
      catch (Exception ex)
      {
        return UMessage.SendMessage(ex.Message, UMessageType.Error);
      }
    }


    /// <summary>
    /// Renders a certificate PDF and returns its public URL, or null. Event and user come from the
    /// ids, with the event falling back to the work's event. The newest certificate template of the
    /// event is used. The page is sized to the background image, the template text has placeholders
    /// filled in, and the text is drawn over the image. For a registered user, first print and
    /// print flags are then recorded.
    /// </summary>
    public string GenerateCertificado(Business.Utils.Certificado certificado)
    {
      // The work is loaded only when TrabalhoId is positive; the event then falls back to it when
      // EventoId is 0.
      var trabalho = certificado.TrabalhoId > 0 ? repTrabalho.First(x => x.Id == certificado.TrabalhoId) : null; 
      var evento  = certificado.EventoId  > 0 ? repEvento.GetEventoById(certificado.EventoId) : trabalho.Evento;
      var usuario = certificado.UsuarioId > 0 ? repUsuario.GetUsuarioById(certificado.UsuarioId) : null;

      // Takes the template with the highest Id belonging to the event; no template means no
      // certificate.
      var model = evento.ModelosCertificado != null && evento.ModelosCertificado.Any() ?  
              evento.ModelosCertificado.OrderByDescending(x => x.Id).First( x => x.EventoId == evento.Id) :
              null;

      if(model == null)
      {
        return null;
      }

      // Needs either both event and user, or a work certificate with a work id.
      if (evento != null && usuario != null || certificado.IsTrabalho && certificado.TrabalhoId > 0)
      {
        // The registration is matched by the user's login and the certificate's EventoId; it is
        // null for work certificates without a user.
        var inscricao = usuario != null ? repInscricao.First(x => x.UsuarioEvento.LoginUsuario == usuario.Login && x.EventoId == certificado.EventoId) : null;
        // certificado.Modelo arrives as a base folder and becomes the full path to the CNA or the
        // regular background image.
        certificado.Modelo = certificado.IsCna ? string.Format("{0}{1}", certificado.Modelo, model.PathImagemCertificadoCna)
                                               : string.Format("{0}{1}", certificado.Modelo, model.PathImagemCertificado    );
        // The image's pixel size sets the page and text widths.
        var image = Image.FromFile(certificado.Modelo);

        PdfSharp.Pdf.PdfDocument pdfDocument = new PdfSharp.Pdf.PdfDocument();
        PdfSharp.Pdf.PdfPage bkg = pdfDocument.AddPage();
        XGraphics bkgGraph = XGraphics.FromPdfPage(bkg);

        // Aqui é que entra o charset correto!
        //bkgGraph.MUH = PdfSharp.Pdf.PdfFontEncoding.Unicode;
        //bkgGraph.MFEH = PdfSharp.Pdf.PdfFontEmbedding.Always;

        bkg.Width = XUnit.FromMillimeter((image.Width * 0.2645833333333));
        // 0.2645833333333 is millimetres per pixel at 96 DPI (25.4 / 96), e.g. a 1123 px wide
        // image gives a page about 297.1 mm wide.
        bkg.Height = XUnit.FromMillimeter(image.Height * 0.2645833333333);

        // Aqui começa a mágica
        MigraDoc.DocumentObjectModel.Document backgroundDoc = new MigraDoc.DocumentObjectModel.Document();
        // The first section holds only the background image; a second section holds the text.
        MigraDoc.DocumentObjectModel.Section sceneryBackground = backgroundDoc.AddSection();
        MigraDoc.DocumentObjectModel.Style parStyle = backgroundDoc.Styles["Normal"];
        // These settings on the Normal style apply to every paragraph of the document.
        parStyle.Font.Size = 16;

        parStyle.Font.Name = "Century Gothic";

        // Imagem de fundo
        MigraDoc.DocumentObjectModel.Paragraph backgroundImagePar = sceneryBackground.AddParagraph();
        // The image is added as a paragraph so it can be rendered on its own at the page origin.
        backgroundImagePar.AddImage(certificado.Modelo);
        var nomeLocalEvento = evento.LocalEvento.Nome;
        var cidadeEvento = evento.LocalEvento.EnderecoEvento.Cidade;
        var estadoEvento = evento.LocalEvento.EnderecoEvento.Estado;

        // For multi-site events, the registrant's own site replaces the main location in the text.
        if(evento.MultiplosEnderecos && inscricao != null && inscricao.LocalEventoMultiplo != null)
        {
          nomeLocalEvento = inscricao.LocalEventoMultiplo.Nome;
          cidadeEvento    = inscricao.LocalEventoMultiplo.EnderecoEvento.Cidade;
          estadoEvento    = inscricao.LocalEventoMultiplo.EnderecoEvento.Estado;
        }

        // background doc
        var template = HttpUtility.UrlDecode(certificado.IsTrabalho ? model.TextoTrabalho : model.Texto);
        // Placeholders are replaced by plain, case-sensitive string replacement, so the word is
        // replaced wherever it appears in the decoded template.
        template = template.Replace("nomeEvento"        , evento.Descricao);
        template = template.Replace("diaInicio"         , evento.DataInicial.Day.ToString());
        template = template.Replace("diaFim"            , evento.DataFinal.Day.ToString());
        template = template.Replace("mesEvento"         , UExtenso.EscreverMes(evento.DataInicial.Month));
        template = template.Replace("anoEvento"         , evento.DataInicial.Year.ToString());
        template = template.Replace("localEvento"       , nomeLocalEvento);
        template = template.Replace("cidadeEvento"      , cidadeEvento);
        template = template.Replace("estadoEvento"      , estadoEvento);

        // Work certificates put the authors in nomeUsuario and also fill sigla and tema.
        if (certificado.IsTrabalho && certificado.TrabalhoId > 0)
        {
          template = template.Replace("nomeUsuario"       , trabalho.Autores);
          template = template.Replace("sigla"             , trabalho.Sigla);
          template = template.Replace("tema"              , trabalho.Tema);

          // A differing principal author and authors string switches the verb to the plural form.
          if(trabalho.AutorPrincipal != trabalho.Autores)
          {
            template = template.Replace("participou"        , "participaram");
          }
        }
        else
        {
          template = template.Replace("nomeUsuario"       , usuario.Nome);
          // Category 16 registrations get the speaker wording; only the capitalised word is
          // matched.
          if (inscricao != null && inscricao.CategoriaAssociado == 16)
          {
            template = template.Replace("Participou"        , "Participou como Palestrante");
          }
        }

        // Background text
        MigraDoc.DocumentObjectModel.Section sceneryBackgroundContent = backgroundDoc.AddSection();
        // The template is inserted as HTML into the text section.
        sceneryBackgroundContent.AddHtml(template);

        // Render
        MigraDoc.Rendering.DocumentRenderer docRenderer = new MigraDoc.Rendering.DocumentRenderer(backgroundDoc);
        // Must run before RenderObject so the layout is computed.
        docRenderer.PrepareDocument();
        // Draws the background at the top-left corner across the full page width.
        docRenderer.RenderObject(bkgGraph, XUnit.FromMillimeter(0), XUnit.FromMillimeter(0), XUnit.FromMillimeter(image.Width * 0.2645833333333), backgroundImagePar);

        // Text starts at half the image height in millimetres plus the template's Topo offset,
        // e.g. 794 px tall gives about 105.0 mm plus Topo.
        double topCorrection = (image.Height / 2 * 0.2645833333333) + model.Topo;

        // Every paragraph is centred and rendered at that same offset.
        foreach (MigraDoc.DocumentObjectModel.Paragraph p in sceneryBackgroundContent.Elements)
        {
          p.Format.Alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Center;
          docRenderer.RenderObject(bkgGraph, XUnit.FromMillimeter(0), XUnit.FromMillimeter(topCorrection), XUnit.FromMillimeter(image.Width * 0.2645833333333), p);
        }

        // The name is keyed by event id and login, or the work's sigla, so a new render replaces
        // the previous file.
        var filename = "Certificado -" + evento.Id + "-" + (usuario != null ? usuario.Login : trabalho.Sigla) + ".pdf";

        // An existing file with the same name is deleted before saving.
        if (File.Exists(UAppSettings.GetSetting("PathPdf") + filename))
        {
          File.Delete(UAppSettings.GetSetting("PathPdf") + filename);
        }

        pdfDocument.Save(UAppSettings.GetSetting("PathPdf") + filename);

        // The URL is built from UrlPath plus the fixed folder, matching the file written under
        // PathPdf.
        var path = string.Format("{0}{1}{2}", UAppSettings.GetSetting("UrlPath"), "/Arquivos/PDF/", filename);

        // Print tracking stops changing once a CNA print has been recorded; the first print date
        // is set only once.
        if(inscricao != null && inscricao.StatusImpressaoCertificadoCna == false)
        {
          if (!inscricao.PrimeiraImpressaoCertificado.HasValue)
          {
            inscricao.PrimeiraImpressaoCertificado = DateTime.Today;
          }

          inscricao.StatusImpressaoCertificado = true;
          inscricao.StatusImpressaoCertificadoCna = certificado.IsCna;

          repInscricao.Update(inscricao);
          repInscricao.SaveChanges();
        }

        return path;
      }

      return null;
    }


    /// <summary>
    /// Marks attendance from a comma-separated list of user Guids. Each Guid finds a user and the
    /// user's registration for the event; unmatched entries are skipped. A single save runs at the
    /// end, so a malformed Guid throws before anything is saved and the error message is returned.
    /// </summary>
    public string UpdatePresencas(int eventoId, string guids)
    {

      try
      {
        // Split on commas only; surrounding spaces stay part of each entry.
        var guidsList = guids.Split(',');

        if (guidsList.Any())
        {
          foreach (var guidString in guidsList)
          {
            var guid    = new System.Guid(guidString);
            var usuario = repUsuario.Single(x => x.Guid == guid);

            if(usuario != null)
            {
              var inscricao = repInscricao.GetInscricaoByUsuario(usuario.Login, eventoId);

              if (inscricao != null)
              {
                inscricao.PresencaEvento = true;
              }
            }
          }

          // One save writes every attendance flag set in the loop.
          repInscricao.SaveChanges();
        }
        else
        {
          return UMessage.SendSuccess("Usuáriosnão encontrados.");
        }
      }
      catch (Exception ex)
      {
        return UMessage.SendMessage(ex.Message, UMessageType.Error);
      }

      return UMessage.SendSuccess("Importação efetuada com sucesso.");
    }

    /// <summary>
    /// Exports the price of each category used by events starting this calendar year. Tiers are
    /// joined to the associate and non-associate tables by association type and id, and grouped per
    /// category across all those events. Each row carries type, category id and name, and the value
    /// of the tier with the latest deadline. Rows are ordered by type id, then name. The file is
    /// written under localPath and the URL is built from hostPath.
    /// </summary>
    public string ExportCategoriasEventoExcel(string localPath, string hostPath)
    {
      var curYear = DateTime.Now.Year;

      // Grouping by the matched category merges tiers of different events, so the exported value
      // is the one with the latest deadline among them.
      var associados        =  repEventoCategoriaPrazo.Where(x => x.Evento.DataInicial.Year == curYear)
                               .GroupJoin(
                                repAssociados.GetAll(),
                                c => new { TipoAssociacao = c.TipoAssociacao, Categoria = c.Categoria },
                                a => new { TipoAssociacao = TipoAssociacaoE.Associado, Categoria = a.Id },
                                (c, a) => new { a = a.FirstOrDefault(), c = c }
                                ).GroupJoin(
                                  repNaoAssociados.GetAll(),
                                  n => new { TipoAssociacao = n.c.TipoAssociacao, Categoria = n.c.Categoria },
                                  a => new { TipoAssociacao = TipoAssociacaoE.NaoAssociado, Categoria = a.Id },
                                  (n, x) => new { a = n.a, n = x.FirstOrDefault(), c = n.c }
                                  )
                                .GroupBy(x => new { a = x.a, n = x.n, Categoria = x.c.Categoria })
                                .Select(x => new
                                {
                                  TipoId       = x.Key.a != null ? (int)TipoAssociacaoE.Associado    : (int)TipoAssociacaoE.NaoAssociado,
                                  Tipo         = x.Key.a != null ? "Associado"                       : "Não Associado",
                                  CategoriaId  = x.Key.a != null ? x.Key.a.Id                        : x.Key.n.Id     ,
                                  Categoria    = x.Key.a != null ? x.Key.a.Tipo                      : x.Key.n.Tipo   ,
                                  Valor        = x.OrderByDescending(y => y.c.Prazo).FirstOrDefault().c.Valor,
                                }).OrderBy(x => x.TipoId).ThenBy(x => x.Categoria).ToList();

      UExcel excel = new UExcel();
      // Same unpadded year, month and day prefix as the attendance list.
      var exportedFile = string.Format("{0}{1}{2}-CategoriasEvento.xls", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);

      excel.ExportExcel(localPath, exportedFile, associados.ToArray());

      // Written to localPath but returned under hostPath.
      return string.Format("{0}/{1}", hostPath, exportedFile);
    }

    public string ExportTodasCategoriasExcel(string localPath, string hostPath)
    {
      // Lists every associate and non-associate category with type id, label, id and name, in
      // table order with associates first.
      var assoc = repAssociados.GetAll().Select(x => new { TipoAssociacao = (int)TipoAssociacaoE.Associado, Id = x.Id, Tipo = x.Tipo }).Concat(
                  repNaoAssociados.GetAll().Select(x => new { TipoAssociacao = (int)TipoAssociacaoE.NaoAssociado,  Id = x.Id, Tipo = x.Tipo }))
                  .Select(x => new
                  {
                    TipoId       = x.TipoAssociacao,
                    Tipo         = x.TipoAssociacao == (int)TipoAssociacaoE.Associado ? "Associado" : "Não Associado",
                    CategoriaId  = x.Id,
                    Categoria    = x.Tipo,
                  }).ToList();

      UExcel excel = new UExcel();
      var exportedFile = string.Format("{0}{1}{2}-Categorias.xls", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);

      excel.ExportExcel(localPath, exportedFile, assoc.ToArray());

      return string.Format("{0}/{1}", hostPath, exportedFile);
    }

    /// <summary>
    /// Creates or updates a user's registration for the event with the requested category. A
    /// registration already linked to a received charge is refused with a message; otherwise the
    /// existing registration is updated in place. Without a registration, a new one is staged.
    /// After saving, the registration gets InscricaoSGEId, using -1 when sgeId is not positive.
    /// </summary>
    public Data.Entities.Evento.Inscricao SaveInscricaoSGE(Usuario user, int eventoId, TipoAssociacaoE tipoAssociacaoInscricao, int categoriaInscricao, int sgeId, string codCupom = "", string observacoes = "", string atendente = "", bool anuidadePaga = false, int tipoPagamento = 0, int categoriaResidente = 0)
    {
      //Se já está inscrito, e não foi pago, então atualiza a inscricao
      var inscricao = repInscricao.First(x => x.EventoId == eventoId && x.UsuarioEvento.LoginUsuario == user.Login);

      // The existing registration is reused so a user has one registration per event.
      if(inscricao != null)
      {
        var cobranca = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);

        if (cobranca != null)
        {
          if (cobranca.StatusCobranca == StatusCobranca.Recebido)
          {
            UError.AddMessage("O usuário informado já tem uma inscrição paga para este evento.");
          }
          else
          {
            // Updated in place; the local variable keeps the existing registration, so the id
            // stamp below still applies.
            UpdateInscricaoNoLocal(inscricao, tipoAssociacaoInscricao, categoriaInscricao, codCupom, observacoes, atendente, anuidadePaga, (Data.Entities.Financeiro.OpcaoPagamento)tipoPagamento);
          }
        }
        else
        {
          UpdateInscricaoNoLocal(inscricao, tipoAssociacaoInscricao, categoriaInscricao, codCupom, observacoes, atendente, anuidadePaga, (Data.Entities.Financeiro.OpcaoPagamento)tipoPagamento);
        }
      }
      else
      {
        // Null when the category is missing for the event or staging failed; no id is stamped
        // then.
        inscricao = AddInscricaoNoLocal(user, categoriaInscricao, tipoAssociacaoInscricao, eventoId, codCupom, observacoes, atendente, anuidadePaga, (Data.Entities.Financeiro.OpcaoPagamento)tipoPagamento, categoriaResidente);
      }

      // Writes the staged UsuarioEvento and registration, or the update.
      repEvento.SaveChanges();

      if (inscricao != null)
      {
        // A non-positive sgeId is stored as -1.
        inscricao.InscricaoSGEId = sgeId > 0 ? sgeId : -1;
        repInscricao.Update(inscricao);
        repEvento.SaveChanges();
      }

      return inscricao;
    }

    private Cupom AddCupomNaIncricaoSGE(Data.Entities.Evento.Inscricao inscricao, string codCupom)
    {
      // A blank code leaves the registration untouched and returns null.
      if (!string.IsNullOrWhiteSpace(codCupom))
      {

        var cupom = GetValidCupom(inscricao.UsuarioEvento.LoginUsuario, inscricao.EventoId, codCupom);

        if (cupom != null)
        {
          inscricao.CodigoIdentificadorCupom    = cupom.CodigoIdentificador;
          inscricao.PorcentagemDescontoCupom    = cupom.DescontoPorPorcentagem.Value;
          return cupom;
        }
        else
        {
          // An invalid code is kept on the registration with a suffix, and the net value is
          // zeroed.
          inscricao.CodigoIdentificadorCupom  = codCupom + " - Código inválido";
          inscricao.ValorLiquido              = 0;
        }
      }

      return null;
    }

    /// <summary>
    /// Stages a new registration and its UsuarioEvento snapshot at the requested category's
    /// final-tier price; the caller saves. It also compares the request with the tier the user is
    /// entitled to and flags mismatches through IsInvalid instead of refusing them. Returns the
    /// staged registration, or null when a tier is missing or staging throws.
    /// </summary>
    private Data.Entities.Evento.Inscricao AddInscricaoNoLocal(Usuario user, int categoriaInscricao, TipoAssociacaoE TipoAssociacao, int eventoId
      , string codCupom = "", string observacao = "", string atendente = "", bool anuidadePaga = false, OpcaoPagamento tipoPagamento = OpcaoPagamento.NaoDefinido, int categoriaResidente = 0)
    {
      var usuarioEvento = new UsuarioEvento();
      var evento        = repEvento.GetEventoById(eventoId);
      // The requested price is the tier with the latest deadline for that category and type.
      var eventCategoriaPreco  = repEventoCategoriaPrazo.Where(x => x.EventoId == eventoId && x.Categoria == categoriaInscricao && x.TipoAssociacao == TipoAssociacao)
                                                        .OrderByDescending(x => x.Prazo).FirstOrDefault();

      // Non-associate categories 16, 17 and 19 take the speaker-or-visitor path in
      // GetLastCategoriaToUsuario.
      var isPalestranteOrVisitante = TipoAssociacao == TipoAssociacaoE.NaoAssociado && (categoriaInscricao == 16 || categoriaInscricao == 17 || categoriaInscricao == 19);
      // The entitled tier is only compared; pricing uses the requested tier.
      var lastCategoria = GetLastCategoriaToUsuario(user, evento, anuidadePaga, isPalestranteOrVisitante , categoriaInscricao);

      if (eventCategoriaPreco == null || lastCategoria == null)
      {
        UError.AddMessage("Não existe essa categoria cadastrada para este evento.");
      }
      else
      {
        usuarioEvento.Nome              = user.Nome;
        usuarioEvento.NomeCracha        = user.NomeCracha;
        usuarioEvento.LoginUsuario      = user.Login;
        usuarioEvento.Crm               = user.Crm;
        usuarioEvento.CrmUf             = user.CrmUf;

        // The commercial phone is copied, or an empty phone when none exists.
        var userEvTel                   = (user.Telefones != null && user.Telefones.Any()) ? user.Telefones.FirstOrDefault(x => x.Tipo == (Int32)TipoTelefone.Comercial) ?? new Telefone() : new Telefone();
        usuarioEvento.TelefoneDDI       = (String.IsNullOrEmpty(userEvTel.TelefoneDDI) ? 0 : Convert.ToInt32(userEvTel.TelefoneDDI));
        // A null DDD converts to 0; non-numeric text throws.
        usuarioEvento.TelefoneDDD       = Convert.ToInt32(userEvTel.TelefoneDDD);
        usuarioEvento.TelefoneNumero    = userEvTel.Numero;
        usuarioEvento.TipoAssociacao    = lastCategoria.TipoAssociacao;
        usuarioEvento.CategoriaAssociado = lastCategoria.Categoria;
        // The billing address is converted into an event address.
        var userEvEnd = (user.Enderecos != null && user.Enderecos.Any()) ? user.Enderecos.FirstOrDefault(x => x.DeCobranca == true) ?? new Endereco() : new Endereco();
        usuarioEvento.EnderecoEvento = userEvEnd.ConvertChilds<EnderecoEvento>();
        // The Id is reset to 0 so the copy is inserted as a new address instead of pointing at the
        // user's row.
        usuarioEvento.EnderecoEvento.Id = 0;
        usuarioEvento.Email             = user.Emails != null && user.Emails.Any() ? user.Emails.First().Descricao : "";
        //Adiciona a inscricao
        Data.Entities.Evento.Inscricao inscricao = new Data.Entities.Evento.Inscricao()
        {
          IsInvalid         = UError.HasErrors() || ((lastCategoria.TipoAssociacao != TipoAssociacaoE.NaoAssociado || lastCategoria.Categoria != (int)(TipoAssociacaoNaoAssociado.Normal)) && (lastCategoria.TipoAssociacao != eventCategoriaPreco.TipoAssociacao || lastCategoria.Categoria != eventCategoriaPreco.Categoria)),
          Evento            = evento,
          EventoId          = eventoId,
          CategoriaAssociado = eventCategoriaPreco.Categoria,
          TipoAssociacao    = eventCategoriaPreco.TipoAssociacao,
          UsuarioEvento     = usuarioEvento,
          FormaPagamento    = tipoPagamento,
          ValorBruto        = eventCategoriaPreco.Valor,
          ValorLiquido      = eventCategoriaPreco.Valor,
          DataCadastro      = DateTime.Now,
          Atendente         = atendente,
          Observacao        = observacao,
          CaegoriaResidente = categoriaResidente
        };

        // IsInvalid is true when errors were pending, or when the entitled tier is not
        // non-associate Normal and differs from the requested one. E.g. entitled associate 5
        // requesting associate 5 is valid, but requesting non-associate 7 is flagged.
        if(!UError.HasErrors())
        {
          AddCupomNaIncricaoSGE(inscricao, codCupom);
          // Coupon errors mark the registration invalid instead of blocking it.
          inscricao.IsInvalid = inscricao.IsInvalid || UError.HasErrors();
          // Clears every UError message, including ones from before this call, so the staging
          // below proceeds.
          UError.ClearMessages();

          try
          {
            // Staged on the shared context only; SaveInscricaoSGE saves afterwards.
            repUsuarioEvento.Add(usuarioEvento);
            repInscricao.Add(inscricao);

            if (inscricao.BeneficiariosBoletoEventoId.HasValue)
            {
              repBeneficiarioBoletoInscricaoStatus.BeneficiarioBoletoInscricaoStatusSave(inscricao, inscricao.BeneficiariosBoletoEventoId.Value, true);
            }
            if (inscricao.BeneficiariosCartaoEventoId.HasValue)
            {
              repBeneficiarioCartaoInscricaoStatus.BeneficiarioCartaoInscricaoStatusSave(inscricao.Id, inscricao.BeneficiariosCartaoEventoId.Value);
            }

            return inscricao;
          }
          catch (Exception ex)
          {
            UError.AddMessage(ex.Message);
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Re-prices an existing registration to the requested category's final tier, resets both
    /// values, and reapplies the coupon. The IsInvalid flag uses the same entitlement rule as new
    /// registrations. The registration is updated in place and the method returns null, so callers
    /// keep their own reference.
    /// </summary>
    private Data.Entities.Evento.Inscricao UpdateInscricaoNoLocal(Data.Entities.Evento.Inscricao inscricao, TipoAssociacaoE tipoAssociacaoInscricao, int categoriaInscricao,
      string codCupom = "", string observacoes = "", string atendente = "", bool anuidadePaga = false, OpcaoPagamento tipoPagamento = OpcaoPagamento.NaoDefinido)
    {
      // Uses the tiers already loaded on the registration's event.
      var eventCategoriaPreco  = inscricao.Evento.CategoriaPrazoEvento.Where(x => x.Categoria == categoriaInscricao && x.TipoAssociacao == tipoAssociacaoInscricao)
                                                                         .OrderByDescending(x => x.Prazo).FirstOrDefault();


      var lastCategoria = GetLastCategoriaToUsuario(inscricao, anuidadePaga);

      if (lastCategoria == null || eventCategoriaPreco == null)
      {
        UError.AddMessage("Evento com categorias nulas.");
      }
      else
      {
        // ValorLiquido is reset to the full price before the coupon is reapplied.
        inscricao.CategoriaAssociado = eventCategoriaPreco.Categoria;
        inscricao.TipoAssociacao    = eventCategoriaPreco.TipoAssociacao;
        inscricao.FormaPagamento    = tipoPagamento;
        inscricao.ValorBruto        = eventCategoriaPreco.Valor;
        inscricao.ValorLiquido      = eventCategoriaPreco.Valor;
        inscricao.Observacao        = observacoes;
        inscricao.Atendente         = atendente;

        if(!UError.HasErrors())
        {
          AddCupomNaIncricaoSGE(inscricao, codCupom);
          var user = repUsuario.GetUsuarioByLogin(inscricao.UsuarioEvento.LoginUsuario);

          // Same rule as for new registrations, compared against the tier the user is entitled to
          // now.
          inscricao.IsInvalid = UError.HasErrors() || ((lastCategoria.TipoAssociacao != TipoAssociacaoE.NaoAssociado || lastCategoria.Categoria != (int)(TipoAssociacaoNaoAssociado.Normal)) && (lastCategoria.TipoAssociacao != eventCategoriaPreco.TipoAssociacao || lastCategoria.Categoria != eventCategoriaPreco.Categoria));
          UError.ClearMessages();

          repInscricao.Update(inscricao);
        }
      }

      return null;
    }

    /// <summary>
    /// Creates and saves a registration priced at the tier the user is entitled to, with the
    /// event's first boleto beneficiary link. The coupon goes through AddCupomNaInscricao, which
    /// also stages a recipient for generic coupons. Returns the saved registration, or null when no
    /// tier exists or saving throws.
    /// </summary>
    public Data.Entities.Evento.Inscricao AddInscricaoPEC(Usuario user, int eventoId, string codCupom = "")
    {
      var usuarioEvento   = new UsuarioEvento();
      var evento          = repEvento.GetEventoById(eventoId);
      // Here the entitled tier is also the price, so no mismatch flag is computed.
      var lastCategoria   = GetLastCategoriaToUsuario(user, evento);

      if (lastCategoria == null)
      {
        UError.AddMessage("Não existe essa categoria cadastrada para este evento.");
      }
      else
      {
        usuarioEvento.Nome              = user.Nome;
        usuarioEvento.NomeCracha        = user.NomeCracha;
        usuarioEvento.LoginUsuario      = user.Login;
        usuarioEvento.Crm               = user.Crm;
        usuarioEvento.CrmUf             = user.CrmUf;

        var userEvTel                   = (user.Telefones != null && user.Telefones.Any()) ? user.Telefones.FirstOrDefault(x => x.Tipo == (Int32)TipoTelefone.Comercial) ?? new Telefone() : new Telefone();
        // An empty DDI defaults to 55 here, unlike the 0 used for local registrations.
        var userEvTelDDi                = String.IsNullOrEmpty(userEvTel.TelefoneDDI) ? "55" : userEvTel.TelefoneDDI;
        usuarioEvento.TelefoneDDI       = Convert.ToInt32(userEvTelDDi);
        usuarioEvento.TelefoneDDD       = Convert.ToInt32(userEvTel.TelefoneDDD);
        usuarioEvento.TelefoneNumero    = userEvTel.Numero;
        usuarioEvento.TipoAssociacao    = lastCategoria.TipoAssociacao;
        usuarioEvento.CategoriaAssociado = lastCategoria.Categoria;
        var userEvEnd = (user.Enderecos != null && user.Enderecos.Any()) ? user.Enderecos.FirstOrDefault(x => x.DeCobranca == true) ?? new Endereco() : new Endereco();
        usuarioEvento.EnderecoEvento = userEvEnd.ConvertChilds<EnderecoEvento>();
        usuarioEvento.EnderecoEvento.Id = 0;
        usuarioEvento.Email             = user.Emails != null && user.Emails.Any() ? user.Emails.First().Descricao : "";

        // First on the event's boleto links runs outside the try, so an event without one throws
        // to the caller.
        Data.Entities.Evento.Inscricao inscricao = new Data.Entities.Evento.Inscricao()
        {
          Evento              = evento,
          EventoId            = eventoId,
          CategoriaAssociado  = lastCategoria.Categoria,
          TipoAssociacao      = lastCategoria.TipoAssociacao,
          UsuarioEvento       = usuarioEvento,
          ValorBruto          = lastCategoria.Valor,
          ValorLiquido        = lastCategoria.Valor,
          DataCadastro        = DateTime.Now,
          BeneficiariosBoletoEventoId = evento.BeneficiariosBoletoEvento.First().Id,
        };

        if(!UError.HasErrors())
        {
          // Called before the inserts so the coupon code and percentage are saved with the
          // registration.
          AddCupomNaInscricao(ref inscricao, codCupom, user.Login);
          try
          {
            repUsuarioEvento.Add(usuarioEvento);
            repInscricao.Add(inscricao);

            if (inscricao.BeneficiariosBoletoEventoId.HasValue)
            {
              repBeneficiarioBoletoInscricaoStatus.BeneficiarioBoletoInscricaoStatusSave(inscricao, inscricao.BeneficiariosBoletoEventoId.Value, true);
            }
            if (inscricao.BeneficiariosCartaoEventoId.HasValue)
            {
              repBeneficiarioCartaoInscricaoStatus.BeneficiarioCartaoInscricaoStatusSave(inscricao.Id, inscricao.BeneficiariosCartaoEventoId.Value);
            }

            // One save writes the UsuarioEvento, the registration, the statuses and any staged
            // coupon recipient.
            repInscricao.SaveChanges();

            return inscricao;
          }
          catch (Exception ex)
          {
            UError.AddMessage(ex.Message);
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Resolves the active associate and non-associate links and decides from them.
    /// </summary>
    public bool IsAnuidadePaga(Usuario user, int eventoId)
    {
      var associado   = user.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null);
      var nassociado  = user.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null);

      return IsAnuidadePaga(user, eventoId, associado, nassociado);
    }

    /// <summary>
    /// Decides whether the user counts as paid for the event. Associates in categories 6 or 7 count
    /// as paid. Other associates need an annuity for the latest annuity year or the calendar year
    /// whose charge has a payment with a receivable. Non-associates in category 4 or 10 to 13 count
    /// as paid only when released for this event or for the year, and other non-associates count as
    /// paid. A user with no active link is not paid.
    /// </summary>
    public bool IsAnuidadePaga(Usuario user, int eventoId, RelUsuarioAssociado associado, RelUsuarioNaoAssociado nassociado)
    {
      // Category ids checked against the associate link.
      var excludedTypesId = new int[] { 6, 7 };
      var currentYear   = repAnuidade.GetLastAnuidadeByCurrentYear().AnoAnuidade;
      var _anuidadePaga = false;

      if (associado != null)
      {
        //Sócios remidos não pagam anuidade.
        if (excludedTypesId.Contains(associado.AssociadoId))
        {
          _anuidadePaga = true;
        }
        else
        {
          // Payment is judged by a recorded receivable, not by charge status.
          _anuidadePaga = user.Anuidades.Any(x => x.Anuidade.AnoAnuidade == currentYear && x.Cobranca.Pagamento != null && x.Cobranca.Pagamento.Recebivel != null)
                       || user.Anuidades.Any(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year && x.Cobranca.Pagamento != null && x.Cobranca.Pagamento.Recebivel != null);
        }
      }
      else if(nassociado != null)
      {
        int ano               = DateTime.Now.Year;
        // The year release comes from the current calendar year's UsuarioAnos entry.
        var liberacaoEvento   = user.UsuarioAnos.FirstOrDefault(u => u.Ano == ano)    != null ? user.UsuarioAnos.FirstOrDefault(u => u.Ano == ano).LiberacaoEventos : false;

        //Não associado não sócio (febrasgo) estudante...
        if (nassociado.NaoAssociadoId == 4 || 
            (nassociado.NaoAssociadoId > 9 && nassociado.NaoAssociadoId < 14) )
        {
          // An eventoId of 0 or less never counts as released.
          _anuidadePaga = eventoId > 0 &&
                          (user.EventosLiberados.Any(x => x.EventoId == eventoId)
                           || liberacaoEvento);
        }
        //Não associado remido profissional.
        else
        {
          _anuidadePaga = true;
        }
      }

      return _anuidadePaga;
    }
    #endregion

    /// <summary>
    /// Disposes the context and suppresses the finalizer, since nothing is left for it to release.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The context is disposed only on an explicit Dispose; the finalizer path passes false and
    /// leaves managed objects alone.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!isDisposed)
      {
        if (disposing)
        {
          _context.Dispose();
        }
      }

      isDisposed = true;
    }

    /// <summary>
    /// Finalizer that runs the non-disposing path if Dispose was never called.
    /// </summary>
    ~EventoDomain()
    {
      Dispose(false);
    }
  }
}
