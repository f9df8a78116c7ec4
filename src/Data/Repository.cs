/*
 * Implements IRepository<T> as a thin async wrapper over one sqlite-net connection, where each
 * method builds or runs a query on the table mapped to T.
 */
using SQLite;
using System.Linq.Expressions;
namespace LanvaTix.Data
{
    public class Repository<T> : IRepository<T> where T : class, new()
    {
        private SQLiteAsyncConnection db;

        public Repository(SQLiteAsyncConnection db)
        {
            this.db = db;
        }

        public async Task<int> GetCount()
        {
            return await AsQueryable().CountAsync();
        }

        public AsyncTableQuery<T> AsQueryable()
        {
            return db.Table<T>();
        }

        public async Task<List<T>> Get()
        {
            return await db.Table<T>().ToListAsync();
        }

        /// <summary>
        /// Either argument may be null. With both null the whole table is returned; a predicate
        /// adds a WHERE, and orderBy sorts ascending.
        /// </summary>
        public async Task<List<T>> Get<TValue>(
            Expression<Func<T, bool>> predicate = null,
            Expression<Func<T, TValue>> orderBy = null)
        {
            var query = db.Table<T>();
            // This enables me to make a single routine which can be used for most read accesses. If something outside
            // this range of parameters is neeed, another will be made.
            // Usage: see InventoryRepo
            if (predicate != null)
            {
                query = query.Where(predicate);
            }
            if (orderBy != null)
            {
                query = query.OrderBy(orderBy);
            }
            return await query.ToListAsync();
        }

        /// <summary>
        /// Finds the row by primary key; sqlite-net returns null rather than throwing when none
        /// exists.
        /// </summary>
        public async Task<T> Get(int id)
        {
            return await db.FindAsync<T>(id);
        }

        /// <summary>
        /// Returns the first row matching the predicate, or null.
        /// </summary>
        public async Task<T> Get(Expression<Func<T, bool>> predicate)
        {
            return await db.FindAsync<T>(predicate);
        }

        /// <summary>
        /// Insert, Update and Delete return the number of rows affected as reported by sqlite-net.
        /// </summary>
        public async Task<int> Insert(T entity)
        {
            return await db.InsertAsync(entity);
        }

        public async Task<int> Update(T entity)
        {
            return await db.UpdateAsync(entity);
        }

        public async Task<int> Delete(T entity)
        {
            return await db.DeleteAsync(entity);
        }
    }
}
