/*
 * Generic repository contract for T, with write methods, queryable reads, single-entity lookups,
 * an IsInvalid check and an explicit SaveChanges.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Business.Interfaces
{
    public interface IGenericRepository<T>
    {
        void Add(T pEntity);

        void Delete(T pEntity);

        void Update(T pEntity);

        IQueryable<T> Where(Expression<Func<T, bool>> where);

        IQueryable<T> GetAll();

        /// <summary>
        /// Related properties are named by strings, not expressions.
        /// </summary>
        IQueryable<T> Include(params string[] properties);

        T Single(Expression<Func<T, bool>> where);

        T First(Expression<Func<T, bool>> where);

        bool IsInvalid(T pEntity);

        void SaveChanges();
    }
}
