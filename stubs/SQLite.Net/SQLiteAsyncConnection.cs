// Replaces the SQLite.Net-PCL package (namespace SQLite.Net.Async). A working replacement written
// for this project: each operation opens its own SQLiteConnection on the file, on a pool thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite.Net.Interop;

namespace SQLite.Net.Async
{
    /// <summary>
    /// An asynchronous connection to the database file at the given path.
    /// </summary>
    public class SQLiteAsyncConnection
    {
        private readonly ISQLitePlatform platform;
        private readonly string databasePath;

        public SQLiteAsyncConnection(ISQLitePlatform platform, string databasePath)
        {
            this.platform = platform;
            this.databasePath = databasePath;
        }

        /// <summary>
        /// Creates T's table unless it exists.
        /// </summary>
        public Task CreateTableAsync<T>()
        {
            return RunAsync(conn =>
            {
                conn.CreateTable(typeof(T));
                return 0;
            });
        }

        public AsyncTableQuery<T> Table<T>() where T : class
        {
            return new AsyncTableQuery<T>(this, rows => rows);
        }

        /// <summary>
        /// Runs the work on a new synchronous connection on a pool thread.
        /// </summary>
        internal Task<TResult> RunAsync<TResult>(Func<SQLiteConnection, TResult> work)
        {
            return Task.Run(() =>
            {
                using (var conn = new SQLiteConnection(platform, databasePath))
                {
                    return work(conn);
                }
            });
        }
    }

    /// <summary>
    /// A query over T's table. The filters and orderings are compiled and applied to the table's rows
    /// once they are read.
    /// </summary>
    public class AsyncTableQuery<T> where T : class
    {
        private readonly SQLiteAsyncConnection connection;
        private readonly Func<IEnumerable<T>, IEnumerable<T>> shape;

        internal AsyncTableQuery(SQLiteAsyncConnection connection, Func<IEnumerable<T>, IEnumerable<T>> shape)
        {
            this.connection = connection;
            this.shape = shape;
        }

        public AsyncTableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            Func<T, bool> predicate = predExpr.Compile();
            return new AsyncTableQuery<T>(connection, rows => shape(rows).Where(predicate));
        }

        public AsyncTableQuery<T> OrderBy<TValue>(Expression<Func<T, TValue>> orderExpr)
        {
            Func<T, TValue> key = orderExpr.Compile();
            return new AsyncTableQuery<T>(connection, rows => shape(rows).OrderBy(key));
        }

        public Task<List<T>> ToListAsync()
        {
            return connection.RunAsync(conn => shape(conn.Query(typeof(T)).Cast<T>()).ToList());
        }
    }
}
