// Replaces the SQLite.Net-PCL package (SQLite.Net.SQLiteConnection). A working replacement written
// for this project: reads and writes rows over Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    /// <summary>
    /// A synchronous connection to the database file at the given path. Values always go into SQL as
    /// parameters; engine errors surface as SQLiteException.
    /// </summary>
    public class SQLiteConnection : IDisposable
    {
        private readonly SqliteConnection connection;
        private SqliteTransaction transaction;

        public SQLiteConnection(ISQLitePlatform platform, string databasePath)
        {
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString());
            Run(() =>
            {
                connection.Open();
                return 0;
            });
        }

        /// <summary>
        /// Inserts the row of the object's own type.
        /// </summary>
        public int Insert(object obj)
        {
            return Insert(obj, obj.GetType());
        }

        /// <summary>
        /// Inserts the row of objType's table, with that type's columns (for example the HNoteModel row
        /// of a chart note). Fills an AutoIncrement key.
        /// </summary>
        public int Insert(object obj, Type objType)
        {
            TableMapping map = TableMapping.For(objType);
            if (map.KeyIsAutoGuid && (Guid)map.PrimaryKey.GetValue(obj) == Guid.Empty)
                map.PrimaryKey.SetValue(obj, Guid.NewGuid());

            var columns = map.Columns.Where(c => !(map.KeyIsRowId && c == map.PrimaryKey)).ToArray();
            string sql = "INSERT INTO " + TableMapping.Quote(map.TableName)
                + " (" + string.Join(", ", columns.Select(c => TableMapping.Quote(c.Name))) + ")"
                + " VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            int count = Execute(sql, columns.Select(c => c.GetValue(obj)).ToArray());

            if (map.KeyIsRowId)
            {
                using (SqliteCommand command = Command("SELECT last_insert_rowid()"))
                {
                    map.PrimaryKey.SetValue(obj, Convert.ToInt32(Run(() => command.ExecuteScalar())));
                }
            }
            return count;
        }

        /// <summary>
        /// Updates the row of the object's own type, found by its primary key.
        /// </summary>
        public int Update(object obj)
        {
            return Update(obj, obj.GetType());
        }

        /// <summary>
        /// Updates the row of objType's table, with that type's columns.
        /// </summary>
        public int Update(object obj, Type objType)
        {
            TableMapping map = TableMapping.For(objType);
            var columns = map.Columns.Where(c => c != map.Key).ToArray();
            string sql = "UPDATE " + TableMapping.Quote(map.TableName)
                + " SET " + string.Join(", ", columns.Select((c, i) => TableMapping.Quote(c.Name) + " = @p" + i))
                + " WHERE " + TableMapping.Quote(map.Key.Name) + " = @p" + columns.Length;
            return Execute(sql, columns.Append(map.Key).Select(c => c.GetValue(obj)).ToArray());
        }

        /// <summary>
        /// Deletes the row of the object's own type, found by its primary key.
        /// </summary>
        public int Delete(object objectToDelete)
        {
            TableMapping map = TableMapping.For(objectToDelete.GetType());
            return Execute("DELETE FROM " + TableMapping.Quote(map.TableName) + " WHERE " + TableMapping.Quote(map.Key.Name) + " = @p0",
                map.Key.GetValue(objectToDelete));
        }

        /// <summary>
        /// Deletes the row of T's table with the given key.
        /// </summary>
        public int Delete<T>(object primaryKey)
        {
            TableMapping map = TableMapping.For(typeof(T));
            return Execute("DELETE FROM " + TableMapping.Quote(map.TableName) + " WHERE " + TableMapping.Quote(map.Key.Name) + " = @p0", primaryKey);
        }

        /// <summary>
        /// Reads the row with the given key, or null when there is none.
        /// </summary>
        public T Find<T>(object pk) where T : class
        {
            return (T)Find(typeof(T), pk);
        }

        /// <summary>
        /// Reads the row with the given key; throws InvalidOperationException when there is none.
        /// </summary>
        public T Get<T>(object pk) where T : class
        {
            return (T)Find(typeof(T), pk) ?? throw new InvalidOperationException(
                string.Format("No {0} row has the key {1}.", typeof(T).Name, pk));
        }

        /// <summary>
        /// Runs the action in a transaction: commits, or rolls back and rethrows.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            // Disposing a transaction that was not committed rolls it back.
            using (SqliteTransaction tx = Run(() => connection.BeginTransaction()))
            {
                transaction = tx;
                try
                {
                    action();
                    Run(() =>
                    {
                        tx.Commit();
                        return 0;
                    });
                }
                finally
                {
                    transaction = null;
                }
            }
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        internal void CreateTable(Type type)
        {
            Execute(TableMapping.For(type).CreateTableSql());
        }

        /// <summary>
        /// Reads the row of type's table with the given key, or null.
        /// </summary>
        internal object Find(Type type, object pk)
        {
            return Query(type, TableMapping.For(type).Key.Name, pk).FirstOrDefault();
        }

        /// <summary>
        /// Reads the rows of type's table, all of them or those whose column equals the value.
        /// </summary>
        internal List<object> Query(Type type, string column = null, object value = null)
        {
            TableMapping map = TableMapping.For(type);
            string sql = "SELECT * FROM " + TableMapping.Quote(map.TableName)
                + (column == null ? "" : " WHERE " + TableMapping.Quote(column) + " = @p0");
            return Run(() =>
            {
                var rows = new List<object>();
                using (SqliteCommand command = column == null ? Command(sql) : Command(sql, value))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object row = Activator.CreateInstance(type);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var property = map.Columns.FirstOrDefault(c => c.Name == reader.GetName(i));
                            property?.SetValue(row, TableMapping.FromDb(reader.GetValue(i), property.PropertyType));
                        }
                        rows.Add(row);
                    }
                }
                return rows;
            });
        }

        private int Execute(string sql, params object[] values)
        {
            return Run(() =>
            {
                using (SqliteCommand command = Command(sql, values))
                {
                    return command.ExecuteNonQuery();
                }
            });
        }

        private SqliteCommand Command(string sql, params object[] values)
        {
            SqliteCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, TableMapping.ToDb(values[i]));
            return command;
        }

        /// <summary>
        /// Runs engine work, turning the engine's errors into SQLiteException.
        /// </summary>
        private static TResult Run<TResult>(Func<TResult> work)
        {
            try
            {
                return work();
            }
            catch (SqliteException ex)
            {
                throw new SQLiteException(ex.Message, ex);
            }
        }
    }
}
