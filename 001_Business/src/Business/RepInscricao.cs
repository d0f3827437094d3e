/*
 * Queries and updates event registrations (Inscricao) through the GenericRepository base over a
 * SgunEntities context. Lookup methods return either composable IQueryable filters or materialized
 * entities. Reporting methods flatten attended registrations into EventoPontuacaoCna and
 * Certificado rows, and the score rows feed an Excel export. Write methods mark presence,
 * certificate printing, badge delivery and credential data. They save either through the
 * overridden Update, which commits at once, or by calling base.Update and SaveChanges inside their
 * own try block. Failures come back as UError entries or UMessage strings rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Business.Repositories;
using Data;
using TNValidate;
using TNValidate.ValidateBase;
using Business.Utils;
using Data.Entities.Financeiro;
using Data.Entities;
using System.Data.Entity.SqlServer;
using Data.Entities.Evento;
using System.Transactions;
using System.Data.Entity;
using SgunModels.Models;

namespace Business
{
    public class RepInscricao : GenericRepository<Data.Entities.Evento.Inscricao>
    {
        /// <summary>
        /// Built once per repository in the constructor with Portuguese messages, and used only by
        /// IsInvalid.
        /// </summary>
        private Validator Validator;

        #region constructor
        public RepInscricao(SgunEntities context) :base(context){

            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }
        #endregion

        #region inscricao

        /// <summary>
        /// Busca inscricao pelo login do usuario e id do evento.
        /// </summary>
        public Data.Entities.Evento.Inscricao GetInscricaoByUsuario(string login, int eventoId)
        {
            // Narrows the login query to one event; FirstOrDefault returns null when the user has
            // no registration there and does not fail if there are several.
            return QueryInscricaoByUsuario(login).FirstOrDefault(x => x.EventoId == eventoId);
        }

        /// <summary>
        /// Busca inscricao pelo login do usuario.
        /// </summary>
        public List<Inscricao> GetInscricaoByUsuario(string login)
        {
            return QueryInscricaoByUsuario(login).ToList();
        }

        /// <summary>
        /// Query de busca de inscricao pelo login do usuario.
        /// </summary>
        public IQueryable<Inscricao> QueryInscricaoByUsuario(string login)
        {
            // Matches the login exactly against the registration's UsuarioEvento and returns an
            // unexecuted query, so callers can add filters before it runs.
            return Include("UsuarioEvento").Where(x => x.UsuarioEvento.LoginUsuario == login);
        }

        /// <summary>
        /// Query de busca das inscrições pelo login do usuario.
        /// </summary>
        public IQueryable<Inscricao> QueryInscricaoFinalizadaByUsuario(string login)
        {
            return Include("UsuarioEvento").Where(x => x.UsuarioEvento.LoginUsuario == login);
        }

        /// <summary>
        /// Busca a inscrição pelo id, com usuario, categorias e beneficiarios do evento.
        /// </summary>
        public Data.Entities.Evento.Inscricao GetInscricaoByIdWithInclude(int id)
        {
            // SingleOrDefault returns null for an unknown id and throws if more than one row
            // shares it; the user, deadline category and boleto and card beneficiary paths are
            // requested along with the registration.
            return Include("UsuarioEvento", "Evento.CategoriaPrazoEvento", "Evento.BeneficiariosBoletoEvento", "Evento.BeneficiariosCartaoEvento").SingleOrDefault(x => x.Id == id);
        }
        /// <summary>
        /// Busca a inscrição pelo id.
        /// </summary>
        public Data.Entities.Evento.Inscricao GetInscricaoById(int id)
        {
            return Include("Evento.BeneficiariosBoletoEvento").FirstOrDefault(x => x.Id == id);
        }
        /// <summary>
        /// Busca a inscrição pelo token da cobrança gerada.
        /// </summary>
        /// <param name="token"></param>
        public Data.Entities.Evento.Inscricao GetInscricaoByTokenCobranca(string token)
        {
            // Compares tokens case-insensitively by lowercasing both sides, treating a stored null
            // token as an empty string; SingleOrDefault yields null when no registration carries
            // the token.
            return Include("BeneficiariosBoletoInscricaoStatus").SingleOrDefault(x => (x.TokenCobranca ?? "").ToLower() == token.ToLower());
        }


        /// <summary>
        /// Lista as inscrições de um evento.
        /// </summary>
        public IQueryable<Data.Entities.Evento.Inscricao> GetListInscricaoByEventoId(int eventoId)
        {
            return Where(x => x.EventoId == eventoId);
        }

        /// <summary>
        /// Lista as inscrições pelo código do cupom.
        /// </summary>
        public IQueryable<Data.Entities.Evento.Inscricao> GetListInscricaoByCodigoCupom(string codigoCupom)
        {
            // Exact match on the full coupon code, unlike the prefix match that
            // GetInscricaoByFilter uses for Sigla.
            return Where(x => x.CodigoIdentificadorCupom == codigoCupom);
        }

        /// <summary>
        /// Busca todas inscrições de acordo com o filtro informado.
        /// </summary>
        public IQueryable<Inscricao> GetInscricaoByFilter(InscricaoFiltro filtro, Evento evento)
        {
            // Builds the query step by step; each filter below applies only when its field in
            // filtro is set, so an empty filter returns every registration.
            var list = Include("Evento", "UsuarioEvento");

            if (filtro.EventoId > 0)
            {
                list = list.Where(i => i.EventoId == filtro.EventoId);
            }

            if (!string.IsNullOrEmpty(filtro.Sigla))
            {
                // Sigla is a prefix of the coupon code, so a Sigla of "AB" keeps codes such as
                // "AB123".
                list = list.Where(i => i.CodigoIdentificadorCupom.StartsWith(filtro.Sigla));
            }

            if (filtro.CategoriaId > 0)
            {
                // The category is looked up in the evento passed in, not by query, and
                // registrations match it by association type plus associate category rather than
                // by id.
                var cat = evento.CategoriaPrazoEvento.FirstOrDefault(x => x.Id == filtro.CategoriaId);
                list = list.Where(x => x.TipoAssociacao == cat.TipoAssociacao && x.CategoriaAssociado == cat.Categoria);
            }

            if (!string.IsNullOrWhiteSpace(filtro.PalavraChave))
            {
                bool? busca = null;
                // Lowercasing writes back into filtro, so the caller's keyword changes too; it
                // also lets "Sim" or "NÃO" hit the yes/no cases below.
                filtro.PalavraChave = filtro.PalavraChave.ToLower();

                if (filtro.PalavraChave == "sim")
                {
                    busca = true;
                }
                if (filtro.PalavraChave == "não" || filtro.PalavraChave == "nao")
                {
                    busca = false;
                }

                // A yes/no keyword keeps registrations where presence, certificate printing or
                // being an associate equals it; the last clause first evaluates TipoAssociacao ==
                // Associado and then compares that result with busca.
                if (busca != null)
                {
                    list = list.Where(x => (x.PresencaEvento == busca || x.StatusImpressaoCertificado == busca || x.TipoAssociacao == TipoAssociacaoE.Associado == busca));
                }
                else
                {
                    // Any other keyword goes through SQL PATINDEX, where a result above zero means
                    // the pattern was found: the whole phrase in login, event description or
                    // coupon code, or every single word in either the event description or the
                    // user's name.
                    var pesquisa = filtro.PalavraChave.PrepareSearch(true);
                    var arraySearch = filtro.PalavraChave.Split(' ');
                    for (int i = 0; i < arraySearch.Length; i++)
                    {
                        arraySearch[i] = arraySearch[i].PrepareSearch(true);
                    }

                    list = list.Where(x => (SqlFunctions.PatIndex(pesquisa, x.UsuarioEvento.LoginUsuario) > 0 ||
                                            SqlFunctions.PatIndex(pesquisa, x.Evento.Descricao) > 0 ||
                                            SqlFunctions.PatIndex(pesquisa, x.CodigoIdentificadorCupom) > 0 ||
                                            arraySearch.All(p => SqlFunctions.PatIndex(p, x.Evento.Descricao) > 0 ||
                                                SqlFunctions.PatIndex(p, x.UsuarioEvento.Nome) > 0)));
                }
            }


            if (filtro.Inativa.HasValue)
            {
                // Inativa is nullable; without a value, active and inactive registrations are both
                // returned.
                list = list.Where(x => x.Inativa == filtro.Inativa);
            }

            return list;
        }

        /// <summary>
        /// Listar inscritos no evento para geração da lista com a pontuação cna
        /// </summary>
        public List<EventoPontuacaoCna> GetInscritosEmEventoComPontuacaoCna(int eventoId)
        {

            // Only registrations with confirmed presence count, and the list is materialized
            // before the rows are flattened below.
            var listaInscritos = Where(x => x.EventoId == eventoId && x.PresencaEvento == true).ToList();

            List<EventoPontuacaoCna> listaPontuacao = new List<EventoPontuacaoCna>();


            foreach (var item in listaInscritos)
            {
                // Each attended registration becomes one row combining user, event score and the
                // user's EnderecoEvento address.
                var pontuacao = new EventoPontuacaoCna();

                pontuacao.LoginUsuario = item.UsuarioEvento.LoginUsuario;
                pontuacao.NomeUsuario = item.UsuarioEvento.Nome;
                pontuacao.EventoId = item.EventoId;
                pontuacao.DescricaoEvento = item.Evento.Descricao;
                pontuacao.PontuacaoCNA = item.Evento.PontuacaoCna;
                pontuacao.Logradouro = item.UsuarioEvento.EnderecoEvento.Logradouro;
                pontuacao.Numero = item.UsuarioEvento.EnderecoEvento.Numero;
                pontuacao.Complemento = item.UsuarioEvento.EnderecoEvento.Complemento;
                pontuacao.Bairro = item.UsuarioEvento.EnderecoEvento.Bairro;
                pontuacao.Cep = item.UsuarioEvento.EnderecoEvento.Cep;
                pontuacao.Cidade = item.UsuarioEvento.EnderecoEvento.Cidade;
                pontuacao.Estado = item.UsuarioEvento.EnderecoEvento.Estado;

                listaPontuacao.Add(pontuacao);
            }


            return listaPontuacao;
        }


        #endregion

        /// <summary>
        /// Adiciona uma nova inscricao ao contexto.
        /// </summary>
        /// <param name="pEntity"></param>
        public void AddInscricao(ref Inscricao pEntity)
        {
            // Stamps the creation time and only adds the entity to the context; nothing is written
            // until SaveChanges runs elsewhere.
            pEntity.DataCadastro = DateTime.Now;
            Add(pEntity);
        }

        /// <summary>
        /// Commits at once; any exception is caught and its message added to UError, so callers
        /// must check UError instead of expecting an exception.
        /// </summary>
        public override void Update(Inscricao pEntity)
        {
            try
            {
                base.Update(pEntity);
                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// Marks the change without saving, for callers that group several updates into one later
        /// SaveChanges.
        /// </summary>
        public void UpdateNoSave(Inscricao pEntity)
        {
            base.Update(pEntity);
        }

        #region Metodos Validacao

        /// <summary>
        /// Requires a non-negative ValorBruto and a non-zero UsuarioEventoId, and returns
        /// UError.HasErrors() rather than the validator's own state.
        /// </summary>
        public override bool IsInvalid(Data.Entities.Evento.Inscricao inscricao)
        {
            Validator.That(inscricao.ValorBruto, "ValorBruto").IsGreaterThanOrEqual(0);

            Validator.That(inscricao.UsuarioEventoId, "UsuarioEventoId").Not().IsZero();

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }
            return UError.HasErrors();
        }

        #endregion

        /// <summary>
        /// Each id is loaded and saved on its own, so if one fails the earlier ones stay confirmed
        /// and the error text is returned as a UMessage string instead of being thrown.
        /// </summary>
        public string AtualizaStatusPresenca(List<int> listaInscritos)
        {

            try
            {
                foreach (var item in listaInscritos)
                {
                    var inscricao = GetInscricaoByIdWithInclude(item);

                    inscricao.PresencaEvento = true;

                    base.Update(inscricao);
                    SaveChanges();
                }

            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }

            return UMessage.SendSuccess("Confirmação de Presença dos inscritos selecionados atualizado com sucesso.");
        }

        public string AtualizaStatusImpressaoCertificado(int inscricaoId)
        {
            try
            {
                // The first print date is set only once, so a reprint keeps the original date
                // while the status flag is set to true each time.
                var inscricao = GetInscricaoById(inscricaoId);

                //caso nao seja gravado como, gravo como hoje
                if (!inscricao.PrimeiraImpressaoCertificado.HasValue)
                {
                    inscricao.PrimeiraImpressaoCertificado = DateTime.Today;
                }

                inscricao.StatusImpressaoCertificado = true;

                base.Update(inscricao);
                SaveChanges();
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }

            return UMessage.SendSuccess("Status de impressão do certificado gravado com sucesso.");
        }

        /// <summary>
        /// Exports the attended registrations to an .xls file under path and returns path joined to
        /// the file name with a slash.
        /// </summary>
        public string GerarListaInscritosEmEventoComPontuacaoCna(string path, int eventoId)
        {

            var lista = GetInscritosEmEventoComPontuacaoCna(eventoId);


            var i = new UExcel();
            // The name starts with year, month and day without zero padding, so month 3 day 5
            // gives the year followed by "35"; it ends with the event description, which is empty
            // when nobody attended.
            var nomeArquivo = string.Format("{0}{1}{2}-ListaInscritosPontuacaoCna-{3}.xls", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, lista.Where(x => x.EventoId == eventoId).Select(x => x.DescricaoEvento).FirstOrDefault());

            i.ExportExcel(path, nomeArquivo, lista.ToArray());

            return (path + "/" + nomeArquivo);

        }

        public int[] GetUsuarioAnosParticipados(string usuarioLogin)
        {
            // Yields one year per attended registration with no de-duplication, so two events
            // attended in the same year give that year twice.
            return Where(x => x.UsuarioEvento.LoginUsuario == usuarioLogin && x.PresencaEvento)
                   .Select(x => x.Evento.DataInicial.Year).ToArray();
        }

        public Inscricao UpdateInscricaoParaCredencial(EventoCredencialModel model)
        {
            // Single throws when the id does not exist.
            Inscricao inscricao = Include("Evento.BeneficiariosBoletoEvento").Single(x => x.Id == model.InscricaoId);

            // A null city or state in the model keeps the stored value, while CategoriaResidente
            // is always overwritten.
            inscricao.UsuarioEvento.EnderecoEvento.Cidade = (model.Cidade == null) ? inscricao.UsuarioEvento.EnderecoEvento.Cidade : model.Cidade;
            inscricao.UsuarioEvento.EnderecoEvento.Estado = (model.Estado == null) ? inscricao.UsuarioEvento.EnderecoEvento.Estado : model.Estado;
            inscricao.CaegoriaResidente = model.CategoriaResidente;

            // Uses the overridden Update, which saves at once and reports failures only through
            // UError.
            Update(inscricao);

            return inscricao;
        }

        public Inscricao SalvaEntregaCrachaSge(Inscricao inscricao)
        {
            // Records the delivery moment with the local clock and saves immediately through
            // Update.
            inscricao.EntregaCrachaSge = DateTime.Now;
            Update(inscricao);
            return inscricao;
        }

        public bool UpdateRecebimentoCrachaEmCasa(int inscricaoId, bool receber)
        {
            // Returns false only when the id is not found; a failed save still returns true, since
            // Update reports it through UError.
            var inscricao = Where(x => x.Id == inscricaoId).FirstOrDefault();
            if (inscricao != null)
            {
                inscricao.ReceberCrachaEmCasa = receber;
                Update(inscricao);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists rows for present attendees whose print status equals statusImpressaoCertificado,
        /// which defaults to false, so by default only certificates not yet printed appear; an
        /// empty login means all users of the event.
        /// </summary>
        public List<Certificado> GetListCertificadosByEventoId(int eventoId, string loginUsuario = "", Boolean statusImpressaoCertificado = false)
        {
            List<Inscricao> listaInscritos;

            if (string.IsNullOrEmpty(loginUsuario))
            {
                listaInscritos = Where(x => x.EventoId == eventoId && x.StatusImpressaoCertificado == statusImpressaoCertificado && x.PresencaEvento == true).ToList();
            }
            else
            {
                listaInscritos = Where(x => x .EventoId == eventoId && x.StatusImpressaoCertificado == statusImpressaoCertificado && x.PresencaEvento == true && x.UsuarioEvento.LoginUsuario == loginUsuario).ToList();
            }

            List<Certificado> listaCertificado = new List<Certificado>();


            foreach (var item in listaInscritos)
            {
                var certificado = new Certificado();
                certificado.LoginUsuario = item.UsuarioEvento.LoginUsuario;
                certificado.NomeUsuario = item.UsuarioEvento.Nome;
                certificado.CategoriaAssociado = item.UsuarioEvento.CategoriaAssociado;
                certificado.EventoId = item.EventoId;
                certificado.DataInicioEvento = item.Evento.DataInicial;
                certificado.DataTerminoEvento = item.Evento.DataFinal;
                certificado.DescricaoEvento = item.Evento.Descricao;
                certificado.PontuacaoCNA = item.Evento.PontuacaoCna;

                listaCertificado.Add(certificado);

            }
            return listaCertificado;
        }
        public List<Certificado> GetListCertificadosByListEvento(List<int> listaEventoId, string loginUsuario = "", Boolean statusImpressaoCertificado = false)
        {
            var lista = new List<Certificado>();

            // Concatenates the per-event results in the order given; a repeated id yields its
            // certificates twice.
            foreach (var id in listaEventoId)
            {

                foreach (var cert in GetListCertificadosByEventoId(id, loginUsuario, statusImpressaoCertificado))
                {
                    lista.Add(cert);
                }
            }

            return lista;
        }

        public bool HasInscricaoWithToken(string tokenCobranca)
        {
            // Token comparison is case-insensitive and treats a stored null token as an empty
            // string.
            if (Single(x => (x.TokenCobranca ?? "").ToLower() == tokenCobranca.ToLower()) == null) return false;
            return true;
        }

        public bool ExisteCrm(string crm, int eventoId, string tokenCobranca)
        {
            // True when another registration in the same event already uses this CRM; the current
            // one is excluded by token, with nulls on either side treated as empty strings, so two
            // registrations without a token count as the same one.
            return Any(x => x.EventoId == eventoId && x.UsuarioEvento.Crm == crm && (x.TokenCobranca ?? "") != (tokenCobranca ?? ""));
        }

    }
}
