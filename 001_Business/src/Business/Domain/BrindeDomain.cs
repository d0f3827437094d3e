/*
 * Decides whether a user may receive a gift product and records the handout. Both check methods
 * run one raw SQL query on the shared context. For one user it returns, as strings, the open
 * association link, the latest fee charge with status 3 for the given year, and any existing gift
 * of that product. Which of those columns are null or empty picks the status string. AddBrinde
 * then stores a Brinde row through a repository on the same context. Disposing the domain disposes
 * that context.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Data;
using Data.Entities;

namespace Business.Domain
{
    public class BrindeDomain : IDisposable
    {
        protected SgunEntities _context;
        private bool isDisposed;

        public RepBrinde repBrinde { get; set; }

        public RepInscricao repIncricao { get; set; }

        public RepUsuario repUsuario { get; set; }

        /// <summary>
        /// All three repositories wrap the given context, so the raw queries and AddBrinde's
        /// SaveChanges work on the same connection state.
        /// </summary>
        public BrindeDomain(SgunEntities context)
        {
            this._context = context;
            this.repBrinde = new RepBrinde(context);
            this.repIncricao = new RepInscricao(context);
            this.repUsuario = new RepUsuario(context);
        }

        public string VerificaBrindeCpf(int usuarioId, string anoAnuidade, int produtoBrindeId)
        {
            string status = "";

            // Each subquery is cast to varchar(max), so a missing row maps to a null string
            // property on BrindeDireito. A null anoAnuidade is sent as an empty string, so the fee
            // match looks only for the bare 'Anuidade ' prefix text.
            BrindeDireito valida = _context.Database.SqlQuery<BrindeDireito>(@"Select Cast(u.Login as varchar(max))                
                ,Cast((Select a.Id From RelUsuarioAssociado as a 
                Where a.DataFim is null and a.UsuarioId = u.Id) as varchar(max)) as Associado
                ,Cast((Select top 1 c.Id From Cobranca as c, UsuarioCobranca as uc
                Where uc.Id = c.UsuarioCobrancaId and uc.LoginUsuario = u.Login
                and c.StatusCobranca = 3 and c.DescricaoCobranca = 'Anuidade ' + @anoAnuidade
                Order By c.Id Desc) as varchar(max)) as Anuidade
                ,Cast((Select top 1 b.Id From Brinde as b
                Where u.Id = b.UsuarioId and b.ProdutoBrindeId = @produtoBrindeId) as varchar(max)) as Brinde                
                from Usuario as u
                Where 
                u.Id = @usuarioId",
                new SqlParameter("@anoAnuidade", anoAnuidade ?? ""),
                new SqlParameter("@produtoBrindeId", produtoBrindeId),
                new SqlParameter("@usuarioId", usuarioId))
                .FirstOrDefault();

            // An empty year skips the membership check. For example, year "2023" with Associado
            // "12", Anuidade "80" and Brinde null gives "liberado". The same with Brinde "5" gives
            // "entregue". With Anuidade null it gives "encaminhar".
            if ((string.IsNullOrEmpty(anoAnuidade) || (!string.IsNullOrEmpty(valida.Associado) && !string.IsNullOrEmpty(valida.Anuidade))) && string.IsNullOrEmpty(valida.Brinde))
                status = "liberado";
            else if ((string.IsNullOrEmpty(anoAnuidade) || (!string.IsNullOrEmpty(valida.Associado) && !string.IsNullOrEmpty(valida.Anuidade))) && !string.IsNullOrEmpty(valida.Brinde))
                status = "entregue";
            else
                status = "encaminhar";

            return status;
        }

        /// <summary>
        /// Same check as VerificaBrindeCpf, but the user is reached from the registration:
        /// Inscricao to UsuarioEvento to Usuario by login. usuarioId is not passed to the query.
        /// </summary>
        public string VerificaBrinde(int inscricaoId, string anoAnuidade, int produtoBrindeId, int usuarioId)
        {
            string status = "";
            BrindeDireito valida = _context.Database.SqlQuery<BrindeDireito>(@"Select Cast(u.Login as varchar(max))                
                ,Cast((Select a.Id From RelUsuarioAssociado as a 
                Where a.DataFim is null and a.UsuarioId = u.Id) as varchar(max)) as Associado
                ,Cast((Select top 1 c.Id From Cobranca as c, UsuarioCobranca as uc
                Where uc.Id = c.UsuarioCobrancaId and uc.LoginUsuario = u.Login
                and c.StatusCobranca = 3 and c.DescricaoCobranca = 'Anuidade ' + @anoAnuidade
                Order By c.Id Desc) as varchar(max)) as Anuidade
                ,Cast((Select top 1 b.Id From Brinde as b
                Where u.Id = b.UsuarioId and b.ProdutoBrindeId = @produtoBrindeId) as varchar(max)) as Brinde                
                from Usuario as u, UsuarioEvento as ue, Inscricao as i
                Where 
                i.Id = @inscricaoId and ue.LoginUsuario = u.Login and ue.Id = i.UsuarioEventoId",
                new SqlParameter("@anoAnuidade", anoAnuidade ?? ""),
                new SqlParameter("@produtoBrindeId", produtoBrindeId),
                new SqlParameter("@inscricaoId", inscricaoId))
                .FirstOrDefault();

            // Any usuarioId of zero or less forces "encaminhar", even when the membership and gift
            // columns would allow release.
            if ((string.IsNullOrEmpty(anoAnuidade) || (!string.IsNullOrEmpty(valida.Associado) && !string.IsNullOrEmpty(valida.Anuidade))) && (string.IsNullOrEmpty(valida.Brinde) && usuarioId > 0))
                status = "liberado";
            else if ((string.IsNullOrEmpty(anoAnuidade) || (!string.IsNullOrEmpty(valida.Associado) && !string.IsNullOrEmpty(valida.Anuidade))) && (!string.IsNullOrEmpty(valida.Brinde) && usuarioId > 0))
                status = "entregue";
            else
                status = "encaminhar";

            return status;
        }

        /// <summary>
        /// Inserts and saves at once without calling either check method, so duplicates are not
        /// prevented here.
        /// </summary>
        public void AddBrinde(int usuarioId, int produtoBrindeId)
        {
            Brinde add = new Brinde()
            {
                UsuarioId = usuarioId,
                ProdutoBrindeId = produtoBrindeId
            };

            this.repBrinde.Add(add);
            this.repBrinde.SaveChanges();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag makes repeated calls no-ops. On the finalizer path, disposing is false, so the
        /// managed context is not touched.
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
        /// Reached only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~BrindeDomain()
        {
            Dispose(false);
        }
    }
}
