/*
 * Manages coupon records on top of the generic repository: lookups by id or code, filtered query
 * building, validated add and update, single and batch deletion, and generation of random codes
 * that no stored coupon already has. The filter methods return an unexecuted IQueryable, so
 * callers can still add sorting or paging before the database runs it. Writes call IsInvalid
 * first, and both validation messages and caught exception messages go to UError. The public write
 * methods then return a string built by UMessage. GenerateCodigo relies on NextIndex for each
 * character and queries the coupon set again for every candidate code.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using Business.Utils;
using Business.Repositories;
using Data;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using LinqKit;
using TNValidate;

namespace Business
{
    public class RepCupom : GenericRepository<Cupom>
    {
        /// <summary>
        /// Created once per repository with Portuguese messages and reused by every IsInvalid call
        /// on this instance.
        /// </summary>
        Validator Validator;
        public RepCupom(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }


        /// <summary>
        /// Busca o Cupom pelo Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Cupom GetCupomById(int id)
        {
            // Include names four navigation properties so callers can read them after the lookup;
            // SingleOrDefault yields null when no coupon has this id.
            return Include(new[] { "Evento", "ResponsavelCupom", "UsuariosCobranca", "DestinatarioCupom" }).SingleOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Busca o cupom pelo Código CodigoIdentificador
        /// </summary>
        /// <param name="codigoIdentificador"></param>
        /// <returns></returns>
        public Cupom GetCupomByCode(string codigoIdentificador)
        {
            // The code is matched across all events, so SingleOrDefault throws if two coupons in
            // different events share it; use GetCupomByCodigoIdentificador to scope it to one
            // event.
            return Include(new[] { "Evento", "ResponsavelCupom", "UsuariosCobranca", "DestinatarioCupom" }).SingleOrDefault(x => x.CodigoIdentificador == codigoIdentificador);
        }


        /// <summary>
        /// Busca o Cupom pelo Código de CodigoIdentificador
        /// </summary>
        /// <param name="codigoIdentificador"></param>
        /// <param name="eventoId"></param>
        /// <returns></returns>
        public Cupom GetCupomByCodigoIdentificador(string codigoIdentificador, int eventoId)
        {
            // Restricts the code to one event and, unlike the lookups above, requests no related
            // entities.
            return First(x => x.CodigoIdentificador == codigoIdentificador && x.EventoId == eventoId);
        }

        /// <summary>
        /// BuscaCupomPeloNumeroDoLote
        /// </summary>
        /// <param name="lote"></param>
        /// <returns></returns>
        public IQueryable<Cupom> GetCupomByLote(string lote, int eventoId)
        {
            // A batch is a code prefix: with lote "ABC", the codes "ABC001" and "ABCX" in the same
            // event both match.
            return Where(x => x.CodigoIdentificador.StartsWith(lote) && x.EventoId == eventoId);
        }

        /// <summary>
        /// Faz a filtragem dos cupons
        /// </summary>
        /// <returns></returns>
        public IQueryable<Cupom> GetCupomByFilter(CupomFiltro filtro)
        {
            // Each criterion is added only when its value is set, so an empty filter returns every
            // coupon.
            var query = GetAll();

            if (!String.IsNullOrEmpty(filtro.CodigoCupom))
            {
                query = query.Where(x => x.CodigoIdentificador == filtro.CodigoCupom);
            }
            if (!String.IsNullOrEmpty(filtro.LoginUsuario))
            {
                // Keeps coupons that have at least one billing user with this login.
                query = query.Where(x => x.UsuariosCobranca.Any(y => y.LoginUsuario == filtro.LoginUsuario));
            }

            // The date range applies only when the start is at or after the year-2000 cutoff,
            // which leaves out an unset DateTime, and the end is not before the start. An inverted
            // range drops the date filter instead of returning nothing. Both bounds are inclusive
            // and compared with their time of day.
            if(filtro.DataEmissaoInicio >= new DateTime(2000,1,1) && filtro.DataEmissaoFinal >= filtro.DataEmissaoInicio)
            {
                query = query.Where(x => x.DataEmissao >= filtro.DataEmissaoInicio && x.DataEmissao <= filtro.DataEmissaoFinal);
            }

            return query;
        }


        /// <summary>
        /// Busca os cupons de acordo com os Filtros
        /// </summary>
        /// <returns></returns>
        public IQueryable<Cupom> GetAllCupomByFilter(int eventoId, int categoriaId, int responsavelId, string sigla, string palavraChave)
        {

            // Ids of zero or less and blank strings switch off the matching filter.
            var query = GetAll();

            if (eventoId > 0)
                query = query.Where(x => x.EventoId == eventoId);

            if (categoriaId > 0)
                query = query.Where(x => x.CategoriaAssociado == categoriaId);

            if (responsavelId > 0)
                query = query.Where(x => x.ResponsavelCupomId == responsavelId);


            // The sigla is treated as a prefix of the coupon code.
            if (!string.IsNullOrWhiteSpace(sigla))
                query = query.Where(x => x.CodigoIdentificador.StartsWith(sigla));

            #region palavraChave
            if (!string.IsNullOrWhiteSpace(palavraChave))
            {
                string pesquisa = palavraChave.PrepareSearch(true);

                // First pass: the whole phrase must be found by PATINDEX (result above zero) in
                // the event description, the responsible's name, the coupon description or the
                // code.
                var subQuery = from w in query
                               where
                                   SqlFunctions.PatIndex(pesquisa, w.Evento.Descricao) > 0 ||
                                   SqlFunctions.PatIndex(pesquisa, w.ResponsavelCupom.Nome) > 0 ||
                                   SqlFunctions.PatIndex(pesquisa, w.Descricao) > 0 ||
                                   SqlFunctions.PatIndex(pesquisa, w.CodigoIdentificador) > 0
                               select w;

                // For "curso anual" the parts are "curso" and "anual". A coupon the whole phrase
                // missed still counts when each word is found in at least one of the four fields,
                // even if the words are in different fields.
                string[] parts = palavraChave.Split(' ');

                if (parts.Length > 1)
                {
                    parts = parts.Select(x => x.PrepareSearch(true)).ToArray();

                    // Except removes coupons the phrase pass already found, so Concat adds only
                    // the extra word-by-word matches and no duplicates.
                    subQuery = subQuery.Concat(query.Except(subQuery)
                                                    .Where(x => parts.All(p => SqlFunctions.PatIndex(p, x.Evento.Descricao) > 0 ||
                                                                               SqlFunctions.PatIndex(p, x.ResponsavelCupom.Nome) > 0 ||
                                                                               SqlFunctions.PatIndex(p, x.Descricao) > 0 ||
                                                                               SqlFunctions.PatIndex(p, x.CodigoIdentificador) > 0)));
                }

                // Both passes start from query, so the event, category, responsible and sigla
                // filters stay in force.
                query = subQuery;

            }
            #endregion

            return query;
        }

        /// <summary>
        /// Adiciona um novo Cupom
        /// </summary>
        /// <param name="cupom"></param>
        /// <returns></returns>
        public string AddCupom(ref Cupom cupom)
        {
            // Null is checked before IsInvalid because IsInvalid reads the coupon's properties.
            // The same generic message is added both for a null coupon and for an invalid one,
            // alongside the validator's messages.
            if (cupom == null || IsInvalid(cupom))
            {
                UError.AddMessage("É obrigatório informar o cupom.");
                return UMessage.SendErrors();
            }

            // Add and SaveChanges share one try, so a database failure becomes an error message
            // instead of an exception.
            try
            {
                Add(cupom);
                SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Cupom adicionado com sucesso");
        }

        /// <summary>
        /// Altera os dados de um determinado Cupom
        /// </summary>
        /// <param name="cupom"></param>
        /// <returns></returns>
        public string UpdateCupom(Cupom cupom)
        {
            // The Update override below records failures in UError instead of throwing, so the
            // result has to be read from UError afterwards.
            Update(cupom);

            if (UError.HasErrors())
                return UMessage.SendErrors();

            return UMessage.SendSuccess("Evento alterado com sucesso");
        }

        /// <summary>
        /// Atualiza as informações de Cupom
        /// </summary>
        /// <param name="pEntity"></param>
        public override void Update(Cupom pEntity)
        {
            // This override validates before calling the base update and saving. For a null or
            // invalid coupon nothing is saved; the method only adds messages and returns.
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o cupom.");
                return;
            }

            try
            {
                base.Update(pEntity);
                SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }

        /// <summary>
        /// Exclui o Cupom
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string DeleteCupom(int model)
        {
            try
            {


                // The null check covers a lookup that yields no coupon, which is reported as a
                // Fault instead of an Error.
                var cupom = Single(x => x.Id == model);

                if (cupom == null)
                    return UMessage.SendMessage("Cupom não informado", UMessageType.Fault);

                Delete(cupom);
                SaveChanges();

                return UMessage.SendSuccess("Cupom deletado com sucesso");

            }
            catch (Exception e)
            {


                return UMessage.SendMessage(e.Message, UMessageType.Error);
            }

        }


        /// <summary>
        /// Remove uma lista de Cupons
        /// </summary>
        /// <param name="listIds"></param>
        /// <returns></returns>
        public string CupomRemove(IEnumerable<int> listIds)
        {
            try
            {
                // Every coupon whose id is in the list is marked for deletion and all of them are
                // written by a single SaveChanges; an empty list matches nothing.
                var obj = Where(x => listIds.Contains(x.Id));

                obj.ForEach(Delete);

                SaveChanges();

                return UMessage.SendSuccess("Lista de Cupons removida com sucesso");

            }
            catch (Exception e)
            {
                return UMessage.SendMessage(e.Message, UMessageType.Error);
            }
        }
        /// <summary>
        /// Gera um código de cupom aleatório
        /// </summary>
        /// <param name="numCharacteres"></param>
        /// <returns></returns>
        public string GenerateCodigo(int numCharacteres = 20)
        {
            string cupom;
            // Codes use 36 symbols, uppercase letters and then digits, with 20 characters by
            // default.
            string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            cupom = "";
            // Each character comes from the cryptographic generator, which is disposed when the
            // loop ends.
            using (RandomNumberGenerator rnd = RandomNumberGenerator.Create())
            {
                do
                {
                    cupom = "";
                    for (int i = 0; i < numCharacteres; i++)
                        cupom += chars.ElementAt(NextIndex(rnd, chars.Length)).ToString();

                } while (this.Where(x => x.CodigoIdentificador == cupom).Any());
            }

            return cupom;
        }

        /// <summary>
        /// Sorteia um índice entre 0 e max - 1
        /// </summary>
        /// <param name="rnd"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        private static int NextIndex(RandomNumberGenerator rnd, int max)
        {
            // Four random bytes are read as an unsigned 32-bit number and reduced modulo max. For
            // example 1000 % 36 = 28, which selects '2' in the alphabet above. A max of zero would
            // throw DivideByZeroException.
            byte[] buffer = new byte[4];
            rnd.GetBytes(buffer);
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)max);
        }

        /// <summary>
        /// Verifica a validade do cupom
        /// </summary>
        /// <param name="cupom"></param>
        /// <returns>True(está com erro), False (está ok)</returns>
        public override bool IsInvalid(Cupom cupom)
        {
            // Rules: both dates must not be DateTime.MinValue or MaxValue, and the validity date
            // must not be past. Code and description must not be empty, the event id and the
            // registration quantity must not be zero, and TipoControle as an int is checked with
            // Between(1,2).
            Validator.That(cupom.DataEmissao, "DataEmissao").IsNotMinMaxValue();
            Validator.That(cupom.DataValidade, "DataValidade").IsNotMinMaxValue().IsNotAPastDate();
            Validator.That(cupom.CodigoIdentificador, "CodigoIdentificador").Not().IsEmpty("O código que identifica o cupom é obrigatório.");
            Validator.That(cupom.Descricao, "Descricao").Not().IsEmpty("A descrição do cupom é obrigatório.");
            Validator.That(cupom.EventoId, "EventoId").Not().IsZero();
            Validator.That(cupom.QuantidadeInscricoes, "QuantidadeInscricoes").Not().IsZero();
            Validator.That((int)cupom.TipoControle, "TipoControle").Between(1,2);

            if (Validator.HasErrors())
            {
                // Validator results are copied into UError so callers read every problem from one
                // place.
                Validator.ValidatorResults.ToList().ForEach(error => { UError.AddMessage(error.ValidationMessage); });
            }

            // The result reflects every message in UError at this point, not only those added by
            // this call.
            return UError.HasErrors();

        }
    }
}
