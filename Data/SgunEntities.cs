/*
 * EF6 context over the whole schema, with one DbSet per table, two read-only query views and
 * explicit one-to-one mappings. Creating it opens the database connection at once, and each table
 * name matches its class name exactly. Before EF writes on each save, newly added open
 * CargoUsuario rows become their user's current Cargo. In the same pass, every added or modified
 * UsuarioEvento gets its Usuario looked up by login.
 */
using System.Data.Entity;
using System.Linq;
using System.Data.Entity.ModelConfiguration.Conventions;
using Data.Entities;
using Data.Entities.AcaoSocial;
using Data.Entities.Anuidade;
using Data.Entities.Caderno;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using Data.Entities.ManualEletronico;

namespace Data
{
    public class SgunEntities : DbContext
    {
        /// <summary>
        /// Reads the connection string named SgunEntities from configuration, and the name= form
        /// throws if that entry is missing. Opening here keeps one connection open for every query
        /// of this context until it is disposed. A failed open makes construction throw.
        /// </summary>
        public SgunEntities() : base("name=SgunEntities")
        {
            Database.Connection.Open();
        }

        /// <summary>
        /// DbSet property names do not set table names. With pluralization removed below, Faturas
        /// maps to a table Fatura and Logs to Log.
        /// </summary>
        public DbSet<Aplicacao> Aplicacao { get; set; }
        public DbSet<AplicacaoServico> AplicacaoServico { get; set; }
        public DbSet<Associado> Associado { get; set; }
        public DbSet<AssociadoGrupoFatura> AssociadoGrupoFaturas { get; set; }
        public DbSet<AssociadoInscricao> AssociadoInscricoes { get; set; }
        public DbSet<Brinde> Brinde { get; set; }
        public DbSet<Cargo> Cargo { get; set; }
        public DbSet<CargoUsuario> CargoUsuario { get; set; }
        public DbSet<CidadeRegional> CidadeRegional { get; set; }
        public DbSet<Email> Email { get; set; }
        public DbSet<GuSgunAssociacaoGrupoPermissao> GuSgunAssociacaoGrupoPermissao { get; set; }
        public DbSet<GuUsuario> GuUsuario { get; set; }
        public DbSet<GuSgunValeProrrogacao> GuSgunValeProrrogacoes { get; set; }
        public DbSet<SgunPermissaoEspecial> SgunPermissaoEspecial { get; set; }
        public DbSet<SgunTelaSistema> SgunTelaSistema { get; set; }
        public DbSet<Endereco> Endereco { get; set; }
        public DbSet<Faculdade> Faculdade { get; set; }
        public DbSet<Fatura> Faturas { get; set; }
        public DbSet<Formacao> Formacao { get; set; }
        public DbSet<HtmlContent> HtmlContent { get; set; }
        public DbSet<ImportTipoSanguineo> ImportTipoSanguineo { get; set; }
        public DbSet<Aco> Aco { get; set; }
        public DbSet<AcoResultado> AcoResultado { get; set; }
        public DbSet<EDISTeste> EDISTeste { get; set; }
        public DbSet<EstoqueProduto> EstoqueProduto { get; set; }
        public DbSet<RegistroImportacaoEstoque> RegistroImportacaoEstoque { get; set; }
        public DbSet<InstituicaoResidencia> InstituicaoResidencia { get; set; }
        public DbSet<Livro> Livro { get; set; }
        public DbSet<Log> Logs { get; set; }
        public DbSet<UsuarioEmAtendimento> UsuarioEmAtendimento { get; set; }
        public DbSet<UsuarioAtendimentoHistorico> UsuarioAtendimentoHistorico { get; set; }
        public DbSet<AtividadeLog> AtividadeLog { get; set; }
        public DbSet<Notificacao> Notificacao { get; set; }
        public DbSet<ObservacaoLida> ObservacaoLida { get; set; }
        public DbSet<PerfilNavegacao> PerfilNavegacao { get; set; }
        public DbSet<ProdutoBrinde> ProdutoBrinde { get; set; }
        public DbSet<RecuperaSenha> RecuperaSenha { get; set; }
        public DbSet<Regional> Regional { get; set; }
        public DbSet<RelUsuarioAssociado> RelUsuarioAssociado { get; set; }
        public DbSet<RelUsuarioNaoAssociado> RelUsuarioNaoAssociado { get; set; }
        public DbSet<Telefone> Telefone { get; set; }
        public DbSet<Usuario> Usuario { get; set; }
        public DbSet<UsuarioAno> UsuarioAno { get; set; }
        public DbSet<UsuarioCredito> UsuarioCredito { get; set; }
        public DbSet<UsuarioCreditoUtilizado> UsuarioCreditoUtilizado { get; set; }
        public DbSet<UsuarioLiberadoEvento> UsuarioLiberadoEvento { get; set; }
        public DbSet<UsuarioMobile> UsuarioMobile { get; set; }
        public DbSet<UsuarioObservacao> UsuarioObservacao { get; set; }

        public DbSet<Doacao> Doacao { get; set; }
        public DbSet<DoacaoLaboratorio> DoacaoLaboratorio { get; set; }

        public DbSet<Anuidade> Anuidade { get; set; }
        public DbSet<AnuidadeCategoriaPrazo> AnuidadeCategoriaPrazo { get; set; }
        public DbSet<AnuidadeGerada> AnuidadeGerada { get; set; }
        public DbSet<BeneficiarioBoletoAnuidadeGeradaStatus> BeneficiarioBoletoAnuidadeGeradaStatus { get; set; }
        public DbSet<BeneficiarioCartaoAnuidadeGeradaStatus> BeneficiarioCartaoAnuidadeGeradaStatus { get; set; }
        public DbSet<BeneficiariosBoletoAnuidade> BeneficiariosBoletoAnuidade { get; set; }
        public DbSet<BeneficiariosCartaoAnuidade> BeneficiariosCartaoAnuidade { get; set; }
        public DbSet<ImportaAnuidade> ImportaAnuidade { get; set; }
        public DbSet<RepasseFebrasgoXml> RepasseFebrasgoXml { get; set; }

        public DbSet<EmpresaCaderno> EmpresaCaderno { get; set; }
        public DbSet<ProtocoloCaderno> ProtocoloCaderno { get; set; }

        public DbSet<Acompanhante> Acompanhante { get; set; }
        public DbSet<ApcAtividadesInscricao> ApcAtividadesInscricao { get; set; }
        public DbSet<BeneficiarioBoletoInscricaoStatus> BeneficiarioBoletoInscricaoStatus { get; set; }
        public DbSet<BeneficiarioCartaoInscricaoStatus> BeneficiarioCartaoInscricaoStatus { get; set; }
        public DbSet<BeneficiariosBoletoEvento> BeneficiariosBoletoEvento { get; set; }
        public DbSet<BeneficiariosCartaoEvento> BeneficiariosCartaoEvento { get; set; }
        public DbSet<Cupom> Cupom { get; set; }
        public DbSet<DestinatarioCupom> DestinatarioCupom { get; set; }
        public DbSet<SgunCupomNegociado> SgunCupomNegociado { get; set; }
        public DbSet<EnderecoEvento> EnderecoEvento { get; set; }
        public DbSet<Evento> Evento { get; set; }
        public DbSet<EventoCategoriaPrazo> EventoCategoriaPrazo { get; set; }
        public DbSet<Inscricao> Inscricao { get; set; }
        public DbSet<LocalEvento> LocalEvento { get; set; }
        public DbSet<LocalEventoMultiplo> LocalEventoMultiplo { get; set; }
        public DbSet<ModeloCertificado> ModeloCertificado { get; set; }
        public DbSet<NaoAssociado> NaoAssociado { get; set; }
        public DbSet<Trabalho> Trabalho { get; set; }
        public DbSet<UsuarioEvento> UsuarioEvento { get; set; }

        public DbSet<Boleto> Boleto { get; set; }
        public DbSet<Cartao> Cartao { get; set; }
        public DbSet<CedenteBoleto> CedenteBoleto { get; set; }
        public DbSet<CedenteCartao> CedenteCartao { get; set; }
        public DbSet<Cnab> Cnab { get; set; }
        public DbSet<Cobranca> Cobranca { get; set; }
        public DbSet<CobrancaErroSchedule> CobrancaErroSchedule { get; set; }
        public DbSet<DetalheRemessaItau> DetalheRemessaItau { get; set; }
        public DbSet<EnderecoCobranca> EnderecoCobranca { get; set; }
        public DbSet<LogTransacao> LogTransacao { get; set; }
        public DbSet<Pagamento> Pagamento { get; set; }
        public DbSet<Recebivel> Recebivel { get; set; }
        public DbSet<UsuarioCobranca> UsuarioCobranca { get; set; }

        public DbSet<BeneficiarioBoleto> BeneficiarioBoleto { get; set; }
        public DbSet<BeneficiarioCartao> BeneficiarioCartao { get; set; }

        public DbSet<ArquivoManualEletronico> ArquivoManualEletronico { get; set; }
        public DbSet<Credenciado> Credenciado { get; set; }
        public DbSet<DetalhePedido> DetalhePedido { get; set; }
        public DbSet<Expositor> Expositor { get; set; }
        public DbSet<Montadora> Montadora { get; set; }
        public DbSet<Pedido> Pedido { get; set; }
        public DbSet<Produto> Produto { get; set; }
        public DbSet<TipoCredencial> TipoCredencial { get; set; }
        public DbSet<WorkflowManualEletronico> WorkflowManualEletronico { get; set; }

        /// <summary>
        /// Same rows as Set&lt;Associado&gt;(), typed as IQueryable so callers can filter but get
        /// no Add or Remove through this property.
        /// </summary>
        public IQueryable<Associado> Associados
        {
            get { return Set<Associado>(); }
        }

        /// <summary>
        /// Same read-only view, for NaoAssociado.
        /// </summary>
        public IQueryable<NaoAssociado> NaoAssociados
        {
            get { return Set<NaoAssociado>(); }
        }

        /// <summary>
        /// EF builds the model once per context type and reuses it, so changes here take effect
        /// only on a new build.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, EF would pluralize table names in English, such as Usuarios for
            // Usuario. With it removed, each table carries its class name.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // One-to-one: every Pagamento needs a Cobranca, and a Cobranca has at most one
            // Pagamento. The link lives in a CobrancaId column of the Pagamento table, with no
            // matching property on the class.
            modelBuilder.Entity<Pagamento>().HasRequired(p => p.Cobranca).WithOptional(c => c.Pagamento).Map(m => m.MapKey("CobrancaId"));
            // Same shape one level down: a Recebivel requires its Pagamento, held in a PagamentoId
            // column of the Recebivel table.
            modelBuilder.Entity<Recebivel>().HasRequired(r => r.Pagamento).WithOptional(p => p.Recebivel).Map(m => m.MapKey("PagamentoId"));
            // CargoUsuario has no navigation back to the user, so the foreign key UsuarioId is
            // named here. A CargoUsuario cannot exist without its user.
            modelBuilder.Entity<Usuario>().HasMany(u => u.Cargos).WithRequired().HasForeignKey(c => c.UsuarioId);
        }

        // One value under two names, as the code writes only one of them: Usuario.Cargo is the user's position of
        // Usuario.Cargos with no end (UpdateCargoUsuario adds CargoUsuario rows), UsuarioEvento.Usuario the user whose
        // Login the registration holds (the registrations set LoginUsuario).
        public override int SaveChanges()
        {
            // ToList takes a snapshot, because the loop sets navigations and runs queries that
            // would change the tracker while it is being enumerated. Only entries that are Added
            // or Modified at this point are visited.
            foreach (var entry in ChangeTracker.Entries().Where(e => e.State == EntityState.Added || e.State == EntityState.Modified).ToList())
            {
                // Only a newly added position with no DataFim counts as current. Editing an
                // existing row, or adding one with an end date, leaves Usuario.Cargo as it was.
                // Find checks tracked entities first, then the database, and a missing user makes
                // the assignment throw, so the user must exist or be tracked. Example: adding a
                // CargoUsuario with UsuarioId 7 and a null DataFim sets user 7's Cargo to it. If
                // two such rows for one user are added in the same save, the last one visited
                // wins.
                if (entry.Entity is CargoUsuario cargo && entry.State == EntityState.Added && cargo.DataFim == null)
                    Usuario.Find(cargo.UsuarioId).Cargo = cargo;
                // Runs for every added or modified registration, so its Usuario tracks the current
                // LoginUsuario. Local holds tracked users, including ones added but not yet saved,
                // so it is searched first, and the database query runs only when Local has no
                // match. With no match in either place, Usuario becomes null. Local compares
                // logins with C# string equality, while the query uses the column's collation, so
                // matching rules may differ.
                if (entry.Entity is UsuarioEvento usuarioEvento)
                    usuarioEvento.Usuario = Usuario.Local.FirstOrDefault(u => u.Login == usuarioEvento.LoginUsuario) ?? Usuario.FirstOrDefault(u => u.Login == usuarioEvento.LoginUsuario);
            }
            // Runs after the navigations are set, so EF writes the relationships they imply in
            // this same save.
            return base.SaveChanges();
        }
    }
}
