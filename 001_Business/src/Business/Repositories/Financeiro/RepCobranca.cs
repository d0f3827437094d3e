/*
 * Queries, filters and validates billing charges (Cobranca) through Entity Framework on top of a
 * generic repository bound to one shared context. Token lookups lower-case both sides so the match
 * ignores case. Two overloads of GetCobrancaByFilter compose deferred IQueryable filters: one
 * takes a typed CobrancaFiltro, and the other takes a screen model of strings that a simple search
 * or an advanced search translates into query conditions. Nothing runs against the database until
 * the caller enumerates the returned query. Validation methods push messages into UError and
 * report through UError.HasErrors().
 */
using System;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities;
using Data.Entities.Financeiro;
using TNValidate;
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using SgunModels.Models;

namespace Business
{
    public class RepCobranca : GenericRepository<Cobranca>
    {
        /// <summary>
        /// Validator shared by this repository, created in Portuguese by the constructor; IsInvalid
        /// replaces it on every call so results from an earlier validation are not carried over.
        /// </summary>
        Validator validador;

        public RepCobranca(SgunEntities context)
            : base(context)
        {
            validador = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public Cobranca GetCobrancaByTokenCobranca(string token)
        {
            // Lower-cases the token in memory to match the ToLower applied to the column in the
            // query; a null token is passed through unchanged.
            token = token != null ? token.ToLower() : token;
            // Eager-loads the payment and its receivable so callers can read them without further
            // lazy loads.
            return Include("Pagamento.Recebivel").Single(x => x.TokenCobranca.ToLower() == token);

        }

        public int GetStatusCobranca(string token)
        {
            token = token != null ? token.ToLower() : token;
            // The null check below handles the case where the repository's Single yields null for
            // an unknown token.
            var statusPagamento = Single(x => x.TokenCobranca.ToLower() == token);
            // Zero is returned when no charge carries the token, otherwise the numeric value of
            // its status.
            var status = 0;
            if (statusPagamento != null)
            {
                status = (int)statusPagamento.StatusCobranca;
            }
            return status;
        }

        public bool HasCobrancaPagaByTokenCobranca(string token)
        {
            token = token != null ? token.ToLower() : token;
            // Both the status and the token must match, so an existing but unpaid charge gives
            // false.
            return Any(x => (int)x.StatusCobranca == (int)StatusCobranca.Paga && x.TokenCobranca.ToLower() == token);
        }

        public void UpdateDescricaoCobranca(string descricao, string novaDescricao)
        {
            // The {0} and {1} placeholders are sent as SQL parameters, not spliced into the text.
            // Every row whose description equals the old text is renamed, not a single charge. A
            // null argument becomes an empty string, so a null old description matches rows
            // holding an empty string, not rows where the column is NULL.
            _context.Database.ExecuteSqlCommand("Update Cobranca Set DescricaoCobranca = {0}  Where DescricaoCobranca = {1}", novaDescricao ?? string.Empty, descricao ?? string.Empty);
        }

        public bool HasCobrancaByTokenCobranca(string token)
        {
            token = token != null ? token.ToLower() : token;
            var cobranca = Single(x => x.TokenCobranca.ToLower() == token);
            // True when the lookup returned a charge for the case-insensitive token.
            return cobranca == null ? false : true;
        }

        public Cobranca GetCobrancaById(int id)
        {
            // Same eager loading as the token lookup, keyed by primary key instead.
            return Include("Pagamento.Recebivel").Single(x => x.Id == id);
        }

        public Data.Entities.Financeiro.Cobranca GetCobrancaByRefPagSeguro(string reference)
        {
            // Drops the first three characters and parses the rest as the charge Id, so "XYZ42"
            // gives Id 42. A reference shorter than three characters throws
            // ArgumentOutOfRangeException, and a non-numeric remainder throws FormatException.
            int id = Convert.ToInt32(reference.Substring(3));
            // FirstOrDefault returns null when no charge has that Id.
            return Include("Pagamento.Recebivel").FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Narrows a charge query to one regional. The city names are read into memory first, and
        /// the array then becomes an IN list inside the SQL.
        /// </summary>
        private IQueryable<Cobranca> FiltraPorRegional(IQueryable<Cobranca> queryCobrancas, int regional)
        {
            var repCidadeRegional = new RepCidadeRegional(_context);
            // ToArray runs this query at once against the same context, before the returned charge
            // query is executed.
            var cidades = repCidadeRegional.Where(x => x.RegionalId == regional).Select(x => x.Cidade).ToArray();
            // A charge passes when its billing city belongs to the regional or its billing state
            // is anything other than "SP", so charges from other states pass whatever the
            // regional. In either case only users of type Associado are kept.
            return queryCobrancas.Where(c => (cidades.Contains(c.UsuarioCobranca.EnderecoCobranca.Cidade) || !c.UsuarioCobranca.EnderecoCobranca.Estado.Equals("SP"))
                && c.UsuarioCobranca.TipoAssociacao == Data.Entities.Financeiro.TipoAssociacao.Associado);
        }

        /// <summary>
        /// Starts from every charge with payment, receivable and user eager-loaded, then ANDs one
        /// condition per filled-in field. Zero, null, empty text, DateTime.MinValue and enum values
        /// outside the listed ones all mean "do not filter on this field".
        /// </summary>
        public IQueryable<Cobranca> GetCobrancaByFilter(CobrancaFiltro filtro)
        {

            IQueryable<Cobranca> queryCobrancas = this.Include(new string[] { "Pagamento.Recebivel", "UsuarioCobranca" });

            if (filtro.CobrancaId > 0)
            {
                queryCobrancas = queryCobrancas.Where(c => c.Id == filtro.CobrancaId);
            }

            if (filtro.UsuarioCobrancaId > 0)
            {
                queryCobrancas = queryCobrancas.Where(c => c.UsuarioCobrancaId == filtro.UsuarioCobrancaId);
            }

            if (filtro.Regional > 0)
            {
                queryCobrancas = FiltraPorRegional(queryCobrancas, filtro.Regional);
            }

            // Name search: a charge matches when the prepared search text is found by PATINDEX in
            // the user's login or name.
            if (!string.IsNullOrEmpty(filtro.LoginUsuario))
            {
                IQueryable<Data.Entities.Financeiro.Cobranca> queryCobrancaFiltroNome = queryCobrancas;

                if (!string.IsNullOrEmpty(filtro.LoginUsuario))
                {
                    // PrepareSearch output is used directly as the PATINDEX pattern, so any
                    // wildcard characters it produces or leaves are honoured by SQL Server.
                    string searchNormalized = filtro.LoginUsuario.PrepareSearch();

                    queryCobrancaFiltroNome = queryCobrancas.Where(x => SqlFunctions.PatIndex(searchNormalized, x.UsuarioCobranca.LoginUsuario) > 0
                        || SqlFunctions.PatIndex(searchNormalized, x.UsuarioCobranca.Nome) > 0);

                    // With more than one word, charges missed by the whole-phrase search are also
                    // accepted when every word matches the login or the name. For "Ana Silva", a
                    // user named "Silva, Ana" fails the phrase but passes the per-word test.
                    var arraySearch = filtro.LoginUsuario.Split(' ');
                    if (arraySearch.Length > 1)
                    {
                        arraySearch = arraySearch.Select(x => x.PrepareSearch()).ToArray();
                        // Except removes rows already matched by the phrase before Concat appends
                        // the word matches, so no charge appears twice in the result.
                        queryCobrancaFiltroNome = queryCobrancaFiltroNome.Concat(queryCobrancas.Except(queryCobrancaFiltroNome).Where(x =>
                            arraySearch.All(p => SqlFunctions.PatIndex(p, x.UsuarioCobranca.LoginUsuario) > 0 || SqlFunctions.PatIndex(p, x.UsuarioCobranca.Nome) > 0)));
                    }
                }

                queryCobrancas = queryCobrancaFiltroNome;
            }

            // Only Associado and Avulso filter by user type; any other value leaves all types. The
            // category filter is applied only inside this branch.
            if (filtro.TipoAssociacao == TipoAssociacao.Associado || filtro.TipoAssociacao == TipoAssociacao.Avulso)
            {
                queryCobrancas = queryCobrancas.Where(c => (int)c.UsuarioCobranca.TipoAssociacao == (int)filtro.TipoAssociacao);
                if (filtro.CategoriaAssociado > 0)
                {
                    queryCobrancas = queryCobrancas.Where(c => c.UsuarioCobranca.CategoriaAssociado == filtro.CategoriaAssociado);
                }
            }

            // Only these four statuses narrow the query; any other StatusCobranca value returns
            // charges of every status.
            if (filtro.StatusCobranca.Equals(StatusCobranca.Paga) || filtro.StatusCobranca.Equals(StatusCobranca.Estornada)
                || filtro.StatusCobranca.Equals(StatusCobranca.Aberta) || filtro.StatusCobranca.Equals(StatusCobranca.Vencida))
            {
                queryCobrancas = queryCobrancas.Where(c => (int)c.StatusCobranca == (int)filtro.StatusCobranca);
            }

            if (!string.IsNullOrEmpty(filtro.CodigoIdentificadorCupom))
            {
                // Substring match on the coupon code, not equality.
                queryCobrancas = queryCobrancas.Where(c => c.CodigoIdentificadorCupomDesconto.Contains(filtro.CodigoIdentificadorCupom));
            }

            if (!string.IsNullOrEmpty(filtro.DescricaoCobranca))
            {
                queryCobrancas = queryCobrancas.Where(c => c.DescricaoCobranca.Contains(filtro.DescricaoCobranca));
            }

            if (filtro.AplicacaoId > 0)
            {
                queryCobrancas = queryCobrancas.Where(c => c.AplicacaoId == filtro.AplicacaoId);
            }

            // Applies only when both ends are set. Both bounds compare full DateTime values
            // inclusively, so a final date at midnight excludes charges created later that same
            // day.
            if (!filtro.DataCadastroInicial.Equals(DateTime.MinValue))
            {
                if (!filtro.DataCadastroFinal.Equals(DateTime.MinValue))
                {
                    queryCobrancas = queryCobrancas.Where(c => c.DataCadastro >= filtro.DataCadastroInicial && c.DataCadastro <= filtro.DataCadastroFinal);
                }
            }

            if (!string.IsNullOrWhiteSpace(filtro.Token))
            {
                // Case-insensitive substring match on the token; charges with a null or empty
                // token are excluded.
                queryCobrancas = queryCobrancas.Where(c => c.TokenCobranca.ToLower().Contains(filtro.Token.ToLower()) && c.TokenCobranca != "" && c.TokenCobranca != null);
            }

            // Only Boleto and Cartao narrow by payment option; any other value keeps every option.
            if (filtro.OpcaoPagamento == OpcaoPagamento.Boleto || filtro.OpcaoPagamento == OpcaoPagamento.Cartao)
            {
                queryCobrancas = queryCobrancas.Where(c => (int)c.Pagamento.OpcaoPagamento == (int)filtro.OpcaoPagamento);
            }

            if (!string.IsNullOrEmpty(filtro.AgenciaBeneficiarioBoleto))
            {
                // Boleto is an extension over the charge query that takes the context and a
                // predicate on boleto data; here it matches on a substring of the beneficiary's
                // agency.
                queryCobrancas = queryCobrancas.Boleto(_context, x => x.BeneficiarioBoleto.Agencia.Contains(filtro.AgenciaBeneficiarioBoleto));
            }

            if (!string.IsNullOrEmpty(filtro.ContaCorrenteBeneficiarioBoleto))
            {
                queryCobrancas = queryCobrancas.Boleto(_context, x => x.BeneficiarioBoleto.ContaCorrente.Contains(filtro.ContaCorrenteBeneficiarioBoleto));
            }

            if (filtro.NumeroAfiliacaoBeneficiarioCartao > 0)
            {
                // Cartao works like Boleto but with a predicate over card data, here an exact
                // affiliation number.
                queryCobrancas = queryCobrancas.Cartao(_context, x => x.BeneficiarioCartao.NumeroAfiliacao == filtro.NumeroAfiliacaoBeneficiarioCartao);
            }

            // The due-date range needs both dates and a payment option above zero. The option
            // decides which date is compared: the boleto due date, the card transaction date, or
            // the payment's transaction date for any other option.
            if (!filtro.DataVencimentoInicial.Equals(DateTime.MinValue))
            {
                if (!filtro.DataVencimentoFinal.Equals(DateTime.MinValue) && filtro.OpcaoPagamento > 0)
                {
                    if (filtro.OpcaoPagamento == OpcaoPagamento.Boleto)
                    {
                        queryCobrancas = queryCobrancas.Boleto(_context, x => (x.CedenteBoleto.DataVencimento >= filtro.DataVencimentoInicial && x.CedenteBoleto.DataVencimento <= filtro.DataVencimentoFinal));
                    }
                    else if (filtro.OpcaoPagamento == OpcaoPagamento.Cartao)
                    {
                        queryCobrancas = queryCobrancas.Cartao(_context, x => (x.DataTransacao >= filtro.DataVencimentoInicial && x.DataTransacao <= filtro.DataVencimentoFinal));
                    }
                    else
                    {
                        // This branch is reached when the option is above zero but neither Boleto
                        // nor Cartao.
                        queryCobrancas = queryCobrancas.Where(c => (c.Pagamento.DataTransacao >= filtro.DataVencimentoInicial && c.Pagamento.DataTransacao <= filtro.DataVencimentoFinal));
                    }
                }
            }
            return queryCobrancas;
        }


        /// <summary>
        /// Returns true when the charge is invalid, the reverse of a "valid" flag. Dereferences
        /// UsuarioCobranca and its EnderecoCobranca, so both must be loaded and non-null or a
        /// NullReferenceException is thrown.
        /// </summary>
        public override bool IsInvalid(Cobranca cobranca)
        {
            validador = new Validator(ValidationLanguageEnum.Portuguese);
            // DataCadastro must be neither DateTime.MinValue nor MaxValue.
            validador.That(cobranca.DataCadastro, "DataCadastro").IsNotMinMaxValue();

            validador.That(cobranca.AplicacaoId, "AplicacaoId").Not().IsZero();
            validador.That(cobranca.DescricaoCobranca, "DescricaoCobranca").Not().IsEmpty("A descrição da cobrança é obrigatório.");
            // Zero is an accepted gross value here, while the update check below rejects zero.
            validador.That(cobranca.ValorBruto, "ValorBruto").IsGreaterThanOrEqual(decimal.Zero);

            validador.That(cobranca.UsuarioCobrancaId, "UsuarioCobrancaId").Not().IsZero();
            validador.That(cobranca.UsuarioCobranca.CategoriaAssociado, "CategoriaAssociado").Not().IsZero();
            // A billing address whose Id is still zero fails, so a new, unsaved address does not
            // pass.
            validador.That(cobranca.UsuarioCobranca.EnderecoCobranca.Id, "EnderecoUsuarioCobranca").Not().IsZero();

            if (validador.HasErrors())
            {
                // Copies every validator message into UError, whose state decides the return
                // value.
                validador.ValidatorResults.ToList().ForEach(delegate(ValidatorResult error)
                {
                    UError.AddMessage(error.ValidationMessage);
                });
            }
            return UError.HasErrors();
        }

        public bool ValidateUpdateDadosCobranca(Cobranca cobranca)
        {
            // A null charge records a message and returns false without running the field checks.
            if (cobranca == null)
            {
                UError.AddMessage("Cobrança não pode ser null");
                return false;
            }

            // Local validator, built without a language argument, which hides the shared field for
            // the rest of this method.
            Validator validador = new Validator();

            validador.That(cobranca.Id, "Id").Not().IsZero("O ID da cobrança é inválido.");
            validador.That(cobranca.DescricaoCobranca, "DescricaoCobranca").Not().IsEmpty("O preenchimento do campo \"Descricao\" é obrigatório");
            // Unlike IsInvalid, a zero gross value is rejected here.
            validador.That(cobranca.ValorBruto, "ValorBruto").Not().IsZero("O preenchimento do campo \"Valor Bruto\" é obrigatório");

            if (validador.HasErrors())
            {
                validador.ValidatorResults.ToList().ForEach(delegate(ValidatorResult error)
                {
                    UError.AddMessage(error.ValidationMessage);
                });
            }
            // Returns UError.HasErrors(), so true means at least one error was recorded.
            return UError.HasErrors();
        }

        public IQueryable<Cobranca> GetCobrancaByUsuario(string login)
        {
            // Exact login comparison; deleted charges are not excluded here.
            return this.Where(x => x.UsuarioCobranca.LoginUsuario == login);
        }


        /// <summary>
        /// Picks the advanced search when the model flag is set, otherwise the single-box simple
        /// search.
        /// </summary>
        public IQueryable<Cobranca> GetCobrancaByFilter(BuscaAvancadaCobrancaFiltroModel filtro)
        {
            if (filtro.IsBuscaAvancada)
            {
                return GetCobrancaBuscaAvancada(filtro);
            }
            else
            {
                return GetCobrancaBuscaSimples(filtro);
            }
        }
          
        private IQueryable<Cobranca> GetCobrancaBuscaSimples(BuscaAvancadaCobrancaFiltroModel filtro)
        {
            // If the text is not an enum name, Enum.TryParse writes the enum's default (numeric
            // zero) value over this Servico initial value.
            var tipoBusca = EnumGlobalModel.TipoBuscaCobranca.Servico;
            Enum.TryParse(filtro.TipoBuscaCobranca, out tipoBusca);
            var buscaCobrancaId = 0;
            // A non-numeric search leaves the id at 0, which the IdCobranca branch turns into an
            // empty result.
            Int32.TryParse(filtro.Busca, out buscaCobrancaId);
            // With a blank search the method skips the switch and returns every charge not marked
            // deleted.
            if (!string.IsNullOrWhiteSpace(filtro.Busca))
            {
                switch (tipoBusca)
                {
                    case EnumGlobalModel.TipoBuscaCobranca.Nome:
                        // Name, coupon and id searches go through the typed CobrancaFiltro
                        // overload, which applies its own includes and filters instead of the
                        // IsDeleted check used by the Servico branch.
                        return GetCobrancaByFilter(new CobrancaFiltro { LoginUsuario = filtro.Busca});

                    case EnumGlobalModel.TipoBuscaCobranca.CupomDesconto:
                        return GetCobrancaByFilter(new CobrancaFiltro { CodigoIdentificadorCupom = filtro.Busca });

                    case EnumGlobalModel.TipoBuscaCobranca.IdCobranca:
                        if (buscaCobrancaId <= 0)
                        {
                            // A non-positive or non-numeric id yields an in-memory empty query
                            // instead of a database query.
                            return Enumerable.Empty<Cobranca>().AsQueryable();
                        }
                        return GetCobrancaByFilter(new CobrancaFiltro { CobrancaId = buscaCobrancaId });

                    case EnumGlobalModel.TipoBuscaCobranca.Servico:
                        // Free-text search over non-deleted charges: a numeric text can match the
                        // charge Id or the payment Id, and any text can match coupon or login by
                        // pattern, or the name when every word matches.
                        var queryCobranca = Where(x => !x.IsDeleted);
                        var repBoleto = new RepBoleto(_context);
                        if (!string.IsNullOrEmpty(filtro.Busca))
                        {
                            int cod = 0;
                            // When the text is not a number, cod stays 0 and the Id comparisons
                            // only match rows whose Id is 0.
                            int.TryParse(filtro.Busca, out cod);
                            var searchNormalized = filtro.Busca.PrepareSearch();
                            var arraySearch = filtro.Busca.Split(' ');
                            // Each word is prepared on its own so the All test below checks each
                            // word separately against the user's name, in any order.
                            for (int i = 0; i < arraySearch.Length; i++)
                            {
                                arraySearch[i] = arraySearch[i].PrepareSearch();
                            }
                            queryCobranca = queryCobranca.Where(x => cod == x.Id || x.Pagamento.Id == cod
                                                                 || SqlFunctions.PatIndex(searchNormalized, x.CodigoIdentificadorCupomDesconto) > 0
                                                                 || SqlFunctions.PatIndex(searchNormalized, x.UsuarioCobranca.LoginUsuario) > 0
                                                                 || arraySearch.All(p => SqlFunctions.PatIndex(p, x.UsuarioCobranca.Nome) > 0));

                        }
                        return queryCobranca;

                    default:
                        // Any other search type passes an empty filter object, so only the
                        // conditions its default values trigger are applied.
                        return GetCobrancaByFilter(new CobrancaFiltro());
                }
            }
            return Where(x => !x.IsDeleted);
        }

        /// <summary>
        /// Maps the advanced-search model onto a CobrancaFiltro and builds the query in this
        /// method, over non-deleted charges. Dates use day-level comparisons, and description and
        /// application use exact values.
        /// </summary>
        private IQueryable<Cobranca> GetCobrancaBuscaAvancada(BuscaAvancadaCobrancaFiltroModel filtro)  
        {
            int buscaInt;
            var queryCobranca = Where(x => !x.IsDeleted);
            var filtroCobranca = new CobrancaFiltro();
            var statusCobranca = EnumGlobalModel.TipoBuscaCobranca.Servico;
            if (!string.IsNullOrWhiteSpace(filtro.StatusCobranca))
            {
                // Enum.Parse throws ArgumentException when the text is not a StatusCobranca name;
                // blank text leaves the filter's default status.
                filtroCobranca.StatusCobranca = (StatusCobranca)Enum.Parse(typeof(StatusCobranca), filtro.StatusCobranca);
            }
            // Description is later compared with equality, not substring, unlike the typed
            // overload.
            filtroCobranca.DescricaoCobranca = filtro.TipoCobranca;
            if (!string.IsNullOrWhiteSpace(filtro.OpcaoPagamento))
            {
                filtroCobranca.OpcaoPagamento = (OpcaoPagamento)Enum.Parse(typeof(OpcaoPagamento), filtro.OpcaoPagamento);
            }
            filtroCobranca.AplicacaoId = filtro.AplicacaoId;
            filtroCobranca.DataVencimentoInicial = filtro.DataVencimentoInicial;
            filtroCobranca.DataVencimentoFinal = filtro.DataVencimentoFinal;
            filtroCobranca.DataCadastroInicial = filtro.DataCadastroInicial;
            filtroCobranca.DataCadastroFinal = filtro.DataCadastroFinal;
            filtroCobranca.DataPagamentoInicial = filtro.DataPagamentoInicial;
            filtroCobranca.DataPagamentoFinal = filtro.DataPagamentoFinal;
            // A blank association becomes Servico with category 0, which later skips the user-type
            // and category filters.
            if (string.IsNullOrWhiteSpace(filtro.Associacao))
            {
                filtroCobranca.TipoAssociacao = TipoAssociacao.Servico;
                filtroCobranca.CategoriaAssociado = 0;
            }
            else
            {
                filtroCobranca.TipoAssociacao = (TipoAssociacao)Enum.Parse(typeof(TipoAssociacao), filtro.Associacao);
                // The model's TipoAssociacao text carries the numeric category; Convert.ToInt32
                // throws FormatException on non-numeric text.
                filtroCobranca.CategoriaAssociado = string.IsNullOrWhiteSpace(filtro.TipoAssociacao) ? 0 : Convert.ToInt32(filtro.TipoAssociacao);
            }
            filtroCobranca.Regional = filtro.Regional;
            if (filtroCobranca.Regional > 0)
            {
                // The regional filter is applied straight away, so the charges it keeps are the
                // base for every later condition.
                queryCobranca = FiltraPorRegional(queryCobranca, filtroCobranca.Regional);
            }
            // The search-type text is parsed here into this variable even though its name suggests
            // a status.
            Enum.TryParse(filtro.TipoBuscaCobranca, out statusCobranca);
            Int32.TryParse(filtro.Busca, out buscaInt);
            Guid buscaGuid;
            Guid.TryParse(filtro.Busca, out buscaGuid);
            if (!string.IsNullOrWhiteSpace(filtro.Busca))
            {
                switch (statusCobranca)
                {
                    case EnumGlobalModel.TipoBuscaCobranca.Nome:
                        // Unlike the simple search, a name search here is a plain substring match
                        // on the login only.
                        queryCobranca = queryCobranca.Where(c => c.UsuarioCobranca.LoginUsuario.Contains(filtro.Busca));
                        break;
                    case EnumGlobalModel.TipoBuscaCobranca.CupomDesconto:
                        queryCobranca = queryCobranca.Where(c => c.CodigoIdentificadorCupomDesconto.Contains(filtro.Busca));
                        break;
                    case EnumGlobalModel.TipoBuscaCobranca.IdCobranca:
                        // A non-numeric search leaves buscaInt at 0, matching only a charge with
                        // Id 0.
                        queryCobranca = queryCobranca.Where(c => c.Id == buscaInt);
                        break;
                    case EnumGlobalModel.TipoBuscaCobranca.Servico:
                        IQueryable<Data.Entities.Financeiro.Cobranca> queryCobrancaFiltroNome = queryCobranca;     

                        if (!string.IsNullOrEmpty(filtro.Busca))
                        {
                            string searchNormalized = filtro.Busca.PrepareSearch();
                            var arraySearch = filtro.Busca.Split(' ');
                            for (int i = 0; i < arraySearch.Length; i++)
                            {
                                arraySearch[i] = arraySearch[i].PrepareSearch();
                            }
                            int cod = 0;
                            int.TryParse(filtro.Busca, out cod);
                            // Same combined condition as the simple search's Servico branch: Id,
                            // payment Id, coupon, login, or all name words.
                            queryCobrancaFiltroNome = queryCobrancaFiltroNome.Where(x => cod == x.Id || x.Pagamento.Id == cod
                                                                 || SqlFunctions.PatIndex(searchNormalized, x.CodigoIdentificadorCupomDesconto) > 0
                                                                 || SqlFunctions.PatIndex(searchNormalized, x.UsuarioCobranca.LoginUsuario) > 0
                                                                 || arraySearch.All(p => SqlFunctions.PatIndex(p, x.UsuarioCobranca.Nome) > 0));
                        }

                        queryCobranca = queryCobrancaFiltroNome;
                        break;
                    // Unrecognised search types leave the query without a text condition.
                    default:
                        break;
                }
            } 

            if (filtro.Inativa.HasValue)
            {
                // The Inativa flag filters only when the model provides a value, so either true or
                // false is matched exactly.
                queryCobranca = queryCobranca.Where(x => x.Inativa == filtro.Inativa);
            }
            if (filtroCobranca.UsuarioCobrancaId > 0)
            {
                queryCobranca = queryCobranca.Where(c => c.UsuarioCobrancaId == filtroCobranca.UsuarioCobrancaId);
            }
            if (filtroCobranca.TipoAssociacao == TipoAssociacao.Associado || filtroCobranca.TipoAssociacao == TipoAssociacao.Avulso)
            {
                queryCobranca = queryCobranca.Where(c => (int)c.UsuarioCobranca.TipoAssociacao == (int)filtroCobranca.TipoAssociacao);
                if (filtroCobranca.CategoriaAssociado > 0)
                {
                    queryCobranca = queryCobranca.Where(c => c.UsuarioCobranca.CategoriaAssociado == filtroCobranca.CategoriaAssociado);
                }
            }
            if (filtroCobranca.StatusCobranca.Equals(StatusCobranca.Paga) || filtroCobranca.StatusCobranca.Equals(StatusCobranca.Estornada)
                || filtroCobranca.StatusCobranca.Equals(StatusCobranca.Aberta) || filtroCobranca.StatusCobranca.Equals(StatusCobranca.Vencida))
            {
                queryCobranca = queryCobranca.Where(c => (int)c.StatusCobranca == (int)filtroCobranca.StatusCobranca);
            }
            if (!string.IsNullOrEmpty(filtroCobranca.DescricaoCobranca))
            {
                queryCobranca = queryCobranca.Where(c => c.DescricaoCobranca == filtroCobranca.DescricaoCobranca);
            }
            // Application Id above 1 filters by that Id, while 0 and 1 filter by the charge's
            // origin text instead. Negative values apply no filter.
            if (filtroCobranca.AplicacaoId > 1)
            {
                queryCobranca = queryCobranca.Where(c => c.AplicacaoId == filtroCobranca.AplicacaoId);
            }
            else if (filtroCobranca.AplicacaoId == 0)
            {
                queryCobranca = queryCobranca.Where(c => c.OrigemCobranca == "Anuidade");
            }
            else if (filtroCobranca.AplicacaoId == 1)
            {
                queryCobranca = queryCobranca.Where(c => c.OrigemCobranca == "Sistema Garnezo");
            }

            if (!filtroCobranca.DataCadastroInicial.Equals(DateTime.MinValue))
            {
                if (!filtroCobranca.DataCadastroFinal.Equals(DateTime.MinValue))
                {
                    // DateDiff by "day" compares calendar days in SQL Server, so both ends are
                    // inclusive whatever the time of day. A charge created at 18:00 on the final
                    // day gives a difference of 0 and passes.
                    queryCobranca = queryCobranca.Where(x => SqlFunctions.DateDiff("day", filtroCobranca.DataCadastroInicial, x.DataCadastro) >= 0
                    && SqlFunctions.DateDiff("day", filtroCobranca.DataCadastroFinal, x.DataCadastro) <= 0);
                }
            }
            if (!filtroCobranca.DataPagamentoInicial.Equals(DateTime.MinValue))
            {
                if (!filtroCobranca.DataPagamentoFinal.Equals(DateTime.MinValue))
                {
                    // Needs a payment and compares the receivable's payment date at day level;
                    // charges without a payment are excluded.
                    queryCobranca = queryCobranca.Where(x => x.Pagamento != null && x.Pagamento.Cobranca != null
                    && SqlFunctions.DateDiff("day", filtroCobranca.DataPagamentoInicial, x.Pagamento.Recebivel.DataPagamento) >= 0
                    && SqlFunctions.DateDiff("day", filtroCobranca.DataPagamentoFinal, x.Pagamento.Recebivel.DataPagamento) <= 0);
                }
            }

            // Every option except Nenhum narrows the query, unlike the typed overload, which only
            // reacts to Boleto and Cartao.
            if (!filtroCobranca.OpcaoPagamento.Equals(OpcaoPagamento.Nenhum))
            {
                queryCobranca = queryCobranca.Where(c => (int)c.Pagamento.OpcaoPagamento == (int)filtroCobranca.OpcaoPagamento);
            }
            if (filtroCobranca.NumeroAfiliacaoBeneficiarioCartao > 0)
            {
                queryCobranca = queryCobranca.Cartao(_context, x => x.BeneficiarioCartao.NumeroAfiliacao == filtroCobranca.NumeroAfiliacaoBeneficiarioCartao);
            }
            if (!filtroCobranca.DataVencimentoInicial.Equals(DateTime.MinValue))
            {
                // As in the typed overload, the due-date range needs both dates and a payment
                // option, and the option picks which date is compared.
                if (!filtroCobranca.DataVencimentoFinal.Equals(DateTime.MinValue) && filtroCobranca.OpcaoPagamento > 0)
                {
                    if (filtroCobranca.OpcaoPagamento == OpcaoPagamento.Boleto)
                    {
                        queryCobranca = queryCobranca.Boleto(_context, x => SqlFunctions.DateDiff("day", filtroCobranca.DataVencimentoInicial, x.CedenteBoleto.DataVencimento) >= 0
                            && SqlFunctions.DateDiff("day", filtroCobranca.DataVencimentoFinal, x.CedenteBoleto.DataVencimento) <= 0);
                    }
                    else if (filtroCobranca.OpcaoPagamento == OpcaoPagamento.Cartao)
                    {
                        // For cards the payment transaction date is used directly on the charge
                        // query instead of going through the Cartao extension.
                        queryCobranca = queryCobranca.Where(c => c.Pagamento != null && c.Pagamento.OpcaoPagamento == OpcaoPagamento.Cartao
                            && SqlFunctions.DateDiff("day", filtroCobranca.DataVencimentoInicial, c.Pagamento.DataTransacao) >= 0
                            && SqlFunctions.DateDiff("day", filtroCobranca.DataVencimentoFinal, c.Pagamento.DataTransacao) <= 0);
                    }
                    else
                    {
                        queryCobranca = queryCobranca.Where(c => c.Pagamento != null
                            && SqlFunctions.DateDiff("day", filtroCobranca.DataVencimentoInicial, c.Pagamento.DataTransacao) >= 0
                            && SqlFunctions.DateDiff("day", filtroCobranca.DataVencimentoFinal, c.Pagamento.DataTransacao) <= 0);
                    }
                }
            }
            return queryCobranca;
        }
        public bool ValidateNewCobranca(CobrancaNovaModel model)
        {
            return true;
        }

        public CobrancaUsuarioModel GetDadosCobrancaByIdAndLoginUsuario(int cobrancaId, string loginUsuario)
        {
            // The projection runs in SQL. ValorPago falls back to 0 when there is no payment or
            // receivable, and FirstOrDefault returns null when no charge matches both the Id and
            // the login. The status is converted to the model enum by numeric value.
            return Where(x => x.Id == cobrancaId && x.UsuarioCobranca.LoginUsuario == loginUsuario)
                .Select(y => new CobrancaUsuarioModel
                {
                    LoginUsuario = y.UsuarioCobranca.LoginUsuario,
                    NomeUsuario = y.UsuarioCobranca.Nome,
                    ValorBruto = y.ValorBruto,
                    ValorPago = y.Pagamento != null && y.Pagamento.Recebivel != null ? y.Pagamento.Recebivel.ValorPago : 0,
                    ValorCredito = y.ValorCredito,
                    Descricao = y.DescricaoCobranca,
                    StatusCobranca = (EnumGlobalModel.StatusCobranca)y.StatusCobranca
                }).FirstOrDefault();
        }
    }
}
