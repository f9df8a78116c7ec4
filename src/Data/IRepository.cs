/*
 * Declares the generic async CRUD and query operations over a sqlite-net table that Repository<T>
 * implements; T needs a parameterless constructor so rows can be materialized.
 */
using LanvaTix.Models;
using SQLite;
using System.Linq.Expressions;
namespace LanvaTix.Data
{
    public interface IRepository<T> where T : class, new()
    {
        AsyncTableQuery<T> AsQueryable();

        Task<List<T>> Get();

        Task<List<T>> Get<TValue>(
            Expression<Func<T, bool>> predicate = null,
            Expression<Func<T, TValue>> orderBy = null);

        Task<T> Get(int id);
        Task<T> Get(Expression<Func<T, bool>> predicate);
        Task<int> Insert(T entity);
        Task<int> Update(T entity);
        Task<int> Delete(T entity);
    }
}
