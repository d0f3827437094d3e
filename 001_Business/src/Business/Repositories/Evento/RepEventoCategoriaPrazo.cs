/*
 * Keeps an event's category and deadline price tiers: it queries them by event, turns one
 * category's tiers into a bank slip's due date and discount instructions, updates or deletes them,
 * and validates them. The public PopulaCedenteBoleto filters the event's loaded tiers by
 * association type and category and sorts them by deadline. It then hands them to the private
 * overload, which does the arithmetic. Update, removal and validation report outcomes as UMessage
 * strings or UError messages, and failures from SaveChanges are caught there.
 */
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities.Evento;
using System.Collections.Generic;
using System.Linq;
using TNValidate;
using Data.Entities.Financeiro;
using System;
using LinqKit;

namespace Business
{
    public class RepEventoCategoriaPrazo : GenericRepository<EventoCategoriaPrazo>
    {
        /// <summary>
        /// Created once in the constructor and reused by every IsInvalid call on this repository.
        /// </summary>
        private Validator Validator;

        public RepEventoCategoriaPrazo(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(TNValidate.ValidationLanguageEnum.Portuguese);
        }

        /// <summary>
        /// Both lookups return IQueryable, so callers can keep composing filters before the query
        /// is run.
        /// </summary>
        public IQueryable<EventoCategoriaPrazo> GetListEventoCategoriaPrazoByEventoId(int eventoId)
        {
            return Where(x => x.EventoId == eventoId);
        }

        public IQueryable<EventoCategoriaPrazo> GetListCategoriaPrazo(int eventoId, TipoAssociacaoE tipoAssociacao)
        {
            return GetAll().Where(e => e.EventoId == eventoId && e.TipoAssociacao == tipoAssociacao);
        }

        public CedenteBoleto PopulaCedenteBoleto(Data.Entities.Evento.Evento evento, int categoriaAssociado, TipoAssociacaoE tipoAssociacao)
        {
            // Ascending order by Prazo is what the private overload relies on: it treats the last
            // element as the full price and the earlier ones as discounted tiers.
            var lista = evento.CategoriaPrazoEvento.Where(x => x.TipoAssociacao == tipoAssociacao && x.Categoria == categoriaAssociado)
                .OrderBy(x => x.Prazo).ToList();

            return PopulaCedenteBoleto(lista, evento.InscricaoNoLocal);
        }
        
        /// <summary>
        /// Builds the slip from tiers sorted by deadline, so the tier count decides both the due
        /// date and how many discount lines are filled.
        /// </summary>
        private CedenteBoleto PopulaCedenteBoleto(List<EventoCategoriaPrazo> listaCategoriaPrazo, bool inscricaoNoLocal) 
        {
            CedenteBoleto cedenteBoleto = new CedenteBoleto();

            // When on-site registration is enabled the due date moves back one tier. Example with
            // three tiers: on site gives index 3 - 2 = 1, the second deadline; otherwise index 3 -
            // 1 = 2, the last deadline.
            int diasDesconto = inscricaoNoLocal ? 2 : 1;
            // Math.Max keeps the index from going negative when there are fewer tiers than
            // diasDesconto. With one tier and on-site registration, qtd becomes 2, the index is 0,
            // and the two-tier branch writes a zero-discount line for that single tier.
            int qtdCategoriPrazo = Math.Max(listaCategoriaPrazo.Count, diasDesconto);

            cedenteBoleto.DataVencimento = listaCategoriaPrazo[qtdCategoriPrazo - diasDesconto].Prazo;
            // The full price is the value of the latest tier, and each instruction's discount is
            // this value minus that tier's value.
            var valorBoleto = listaCategoriaPrazo.Last().Valor;

            // Instructions depend only on the tier count: each tier except the last gets one line,
            // up to four lines. Counts above five match no branch, so the instruction fields keep
            // what the new CedenteBoleto holds.
            if (qtdCategoriPrazo == 1)
            {
                cedenteBoleto.Instrucao1 = string.Empty;
                cedenteBoleto.Instrucao2 = string.Empty;
                cedenteBoleto.Instrucao3 = string.Empty;
                cedenteBoleto.Instrucao4 = string.Empty;
            }

            if (qtdCategoriPrazo == 2)
            {
                // Example: tiers worth 100 and 150 give "Até <first deadline>, Desc. de R$ 50 -
                // Cobrar R$ 100". The amounts use the current culture's N format and the date uses
                // its short date pattern.
                cedenteBoleto.Instrucao1 = string
                        .Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", listaCategoriaPrazo[0].Prazo.ToShortDateString(), (valorBoleto - listaCategoriaPrazo[0].Valor).ToString("N"), listaCategoriaPrazo[0].Valor.ToString("N"));
                cedenteBoleto.Instrucao2 = string.Empty;
                cedenteBoleto.Instrucao3 = string.Empty;
                cedenteBoleto.Instrucao4 = string.Empty;
            }

            if (qtdCategoriPrazo == 3)
            {
                cedenteBoleto.Instrucao1 = string
                        .Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", listaCategoriaPrazo[0].Prazo.ToShortDateString(), (valorBoleto - listaCategoriaPrazo[0].Valor).ToString("N"), listaCategoriaPrazo[0].Valor.ToString("N"));
                cedenteBoleto.Instrucao2 = string
                        .Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", listaCategoriaPrazo[1].Prazo.ToShortDateString(), (valorBoleto - listaCategoriaPrazo[1].Valor).ToString("N"), listaCategoriaPrazo[1].Valor.ToString("N"));
                cedenteBoleto.Instrucao3 = string.Empty;
                cedenteBoleto.Instrucao4 = string.Empty;
            }

            if (qtdCategoriPrazo == 4)
            {
                cedenteBoleto.Instrucao1 = string
                        .Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", listaCategoriaPrazo[0].Prazo.ToShortDateString(), (valorBoleto - listaCategoriaPrazo[0].Valor).ToString("N"), listaCategoriaPrazo[0].Valor.ToString("N"));
                cedenteBoleto.Instrucao2 = string
                        .Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", listaCategoriaPrazo[1].Prazo.ToShortDateString(), (valorBoleto - listaCategoriaPrazo[1].Valor).ToString("N"), listaCategoriaPrazo[1].Valor.ToString("N"));
                cedenteBoleto.Instrucao3 = string
                        .Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", listaCategoriaPrazo[2].Prazo.ToShortDateString(), (valorBoleto - listaCategoriaPrazo[2].Valor).ToString("N"), listaCategoriaPrazo[2].Valor.ToString("N"));
                cedenteBoleto.Instrucao4 = string.Empty;
            }

            if (qtdCategoriPrazo == 5)
            {
                cedenteBoleto.Instrucao1 = string
                        .Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", listaCategoriaPrazo[0].Prazo.ToShortDateString(), (valorBoleto - listaCategoriaPrazo[0].Valor).ToString("N"), listaCategoriaPrazo[0].Valor.ToString("N"));
                cedenteBoleto.Instrucao2 = string
                        .Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", listaCategoriaPrazo[1].Prazo.ToShortDateString(), (valorBoleto - listaCategoriaPrazo[1].Valor).ToString("N"), listaCategoriaPrazo[1].Valor.ToString("N"));
                cedenteBoleto.Instrucao3 = string
                        .Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", listaCategoriaPrazo[2].Prazo.ToShortDateString(), (valorBoleto - listaCategoriaPrazo[2].Valor).ToString("N"), listaCategoriaPrazo[2].Valor.ToString("N"));
                cedenteBoleto.Instrucao4 = string
                        .Format("Até {0}, Desc. de R$ {1} - Cobrar R$ {2}.", listaCategoriaPrazo[3].Prazo.ToShortDateString(), (valorBoleto - listaCategoriaPrazo[3].Valor).ToString("N"), listaCategoriaPrazo[3].Valor.ToString("N"));
            }
            return cedenteBoleto;
        }

        public string UpdateEventoCategoriaPrazo(EventoCategoriaPrazo pEntity)
        {
            // A null entity is reported as an error string rather than thrown, and any exception
            // from Update or SaveChanges becomes an error string carrying its message.
            if (pEntity == null)
            {
                return UMessage.SendMessage("É obrigatório informar o EventoCategoriaPrazo.", UMessageType.Error);
            }
            try
            {
               
                Update(pEntity);
                SaveChanges();
                return UMessage.SendSuccess("Categoria/Prazo do Evento alterado com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// A null list makes Any throw, and the catch turns that into an error message.
        /// </summary>
        public string EventoCategoriaPrazoRemove(IEnumerable<int> listIds)
        {
            try
            {
                // An empty id list gets a success-typed message and nothing is deleted.
                if (!listIds.Any())
                {
                    return UMessage.SendSuccess("Não foi informado Categoria/Prazo para ser Removido. Operação não executada.");
                }
                // Each entity whose id is in the list is deleted, and one SaveChanges commits the
                // deletions. Ids with no matching row are ignored.
                Where(x => listIds.Contains(x.Id)).ForEach(Delete);
                SaveChanges();
                return UMessage.SendSuccess("Lista de CategoriaPrazo removida com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Categoria and EventoId must be non-zero, and Prazo must pass IsNotMinMaxValue. Validator
        /// messages are copied into UError, and the result is read from UError.HasErrors() rather
        /// than from the validator.
        /// </summary>
        public override bool IsInvalid(Data.Entities.Evento.EventoCategoriaPrazo eventoCategoriaPrazo)
        {
            Validator.That(eventoCategoriaPrazo.Categoria, "Categoria")
              .Not().IsZero();

            Validator.That(eventoCategoriaPrazo.EventoId, "EventoId")
              .Not().IsZero();

            Validator.That(eventoCategoriaPrazo.Prazo, "Prazo")
              .IsNotMinMaxValue();

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }
    }
}
