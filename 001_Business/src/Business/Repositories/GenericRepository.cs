using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using Business.Interfaces;
using Data;

namespace Business.Repositories
{
    /// <summary>
    /// Wraps one SgunEntities context. Disposing the repository disposes that context, even when
    /// other repositories were given the same instance.
    /// </summary>
    public abstract class GenericRepository<T> : IGenericRepository<T>, IDisposable where T : class
    {
        public GenericRepository(SgunEntities context)
        {
            _context = context;
        }

        #region [ HelpersMethod ]

        /// <summary>
        /// Default accepts everything. The base Add never calls it, so subclasses must invoke it
        /// themselves.
        /// </summary>
        public virtual bool IsInvalid(T pEntity) { return false; }

        /// <summary>
        /// Only tracks the entity as Added. Nothing reaches the database until SaveChanges.
        /// </summary>
        public virtual void Add(T pEntity)
        {
            _context.Set<T>().Add(pEntity);
            //Marca o status da entidade como adicionado
            _context.Entry(pEntity).State = EntityState.Added;
        }

        /// <summary>
        /// Adiciona uma coleção de objetos por linha
        /// </summary>
        /// <param name="entities"></param>
        public virtual void AddRange(IEnumerable<T> entities)
        {
            _context.Set<T>().AddRange(entities);
        }


        /// <summary>
        /// A null entity is ignored. Otherwise the row is removed on the next SaveChanges.
        /// </summary>
        public virtual void Delete(T pEntity)
        {
            //Caso a linha não exista não executa nada
            if (pEntity != null)
            {
                _context.Set<T>().Remove(pEntity);
                //Marca o registro para remoção
                _context.Entry(pEntity).State = EntityState.Deleted;
            }
        }

        /// <summary>
        /// Metodo que atualiza a entidade no contexto com os campos alterados
        /// </summary>
        /// <param name="pEntity">Entidade que foi recuperada no contexto do entity</param>
        public virtual void Update(T pEntity)
        {
            // Setting the state attaches a detached entity and marks every scalar property
            // modified.
            _context.Entry(pEntity).State = EntityState.Modified;
        }

        /// <summary>
        /// Metodo que atualiza uma ou mais propriedades
        /// </summary>
        /// <typeparam name="TProp">Propriedade que será atualizada</typeparam>
        /// <param name="pEntity">Entidade que esta atribuido ao contexto</param>
        /// <param name="getProp">Propriedade que será atualizada</param>
        public virtual void Update<TProp>(T pEntity, Expression<Func<T, TProp>> getProp)
        {
            // Flags only the selected property, so only that column is included in the update.
            _context.Entry(pEntity).Property(getProp).IsModified = true;
        }


        /// <summary>
        /// Atualiza uma lista de dados
        /// </summary>
        /// <param name="listEntity">Lista de dados</param>
        /// <param name="action">Ação que irá fazer para cada registro</param>
        public virtual void Update(List<T> listEntity, Action<T> action)
        {
            // Change detection is off while states are set explicitly, so each Entry call does not
            // rescan the context. It is turned back on after the loop.
            _context.Configuration.AutoDetectChangesEnabled = false;

            listEntity.ForEach(x =>
            {
                action(x);
                _context.Entry(x).State = EntityState.Modified;
            });

            _context.Configuration.AutoDetectChangesEnabled = true;
        }

        /// <summary>
        /// Atualiza os campos da entidade passada pelos valores da entidade atualizada
        /// </summary>
        /// <param name="pEntity">Entidade original</param>
        /// <param name="entityUpdated">Entidade atualizada</param>
        public virtual void Update(T pEntity, T entityUpdated)
        {
            // Copies scalar values only. Properties whose value differs become modified;
            // navigation properties are untouched.
            _context.Entry(pEntity).CurrentValues.SetValues(entityUpdated);
        }

        /// <summary>
        /// Descarta as mudanças ocorridas na da entidade, só funciona antes de realizar o SaveChanges
        /// </summary>
        /// <param name="pEntity"></param>
        public virtual void DiscartChanges(T pEntity)
        {
            // Modified becomes Unchanged and keeps the in-memory values. Added is detached.
            // Deleted is reloaded from the database. Any other state is left as is.
            DbEntityEntry entry = _context.Entry(pEntity);

            switch (entry.State)
            {
                case EntityState.Modified:
                    entry.State = EntityState.Unchanged;
                    break;
                case EntityState.Added:
                    entry.State = EntityState.Detached;
                    break;
                case EntityState.Deleted:
                    entry.Reload();
                    break;
            }
        }

        public virtual IQueryable<T> Where(Expression<Func<T, bool>> where)
        {
            return _context.Set<T>().Where(where);
        }

        /// <summary>
        /// Needs at least one property name. An empty array throws IndexOutOfRangeException.
        /// </summary>
        public virtual IQueryable<T> Include(params string[] properties)
        {
            var data = _context.Set<T>().Include(properties[0]);
            for (int i = 1; i < properties.Length; i++)
            {
                data = data.Include(properties[i]);
            }
            return data;
        }

        public virtual IQueryable<T> GetAll()
        {
            return _context.Set<T>();
        }

        /// <summary>
        /// Returns null when nothing matches. Throws when more than one row matches.
        /// </summary>
        public virtual T Single(Expression<Func<T, bool>> where)
        {
            return _context.Set<T>().SingleOrDefault(where);
        }

        public virtual T First(Expression<Func<T, bool>> predicate)
        {
            return _context.Set<T>().FirstOrDefault(predicate);
        }

        public virtual bool Any(Expression<Func<T, bool>> where)
        {
            return _context.Set<T>().Any(@where);
        }

        public virtual void SaveChanges()
        {
            _context.SaveChanges();
        }

        #endregion
        protected SgunEntities _context;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool isDisposed;

        /// <summary>
        /// The context is disposed only on the explicit Dispose path. The finalizer path leaves it
        /// alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    _context.Dispose();
                }
            }
            this.isDisposed = true;
        }

        ~GenericRepository()
        {
            this.Dispose(false);
        }
    }
}
