/*
 * Generic SQLite store for one note type T, whose rows sit beside a shared base HNoteModel table.
 * Reads use the async connection, and the by-id and single-predicate reads also load related rows.
 * Each write opens its own synchronous connection from the stored platform and path, runs in one
 * transaction, and catches SQLite errors into StatusMessage instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite.Net;
using SQLite.Net.Async;
using SQLite.Net.Interop;
using SQLiteNetExtensions.Extensions;
using SQLiteNetExtensionsAsync.Extensions;
using HNote.Data.Interfaces;
using HNote.Data.Models;

namespace HNote.Data.Repositories
{
    /// <summary>
    /// T must be both HNoteModel and IHNoteModel because one object is written to the base table
    /// via typeof(HNoteModel) and also to T's own table.
    /// </summary>
    public class Repository<T> : IDeleteRepository, IRepository<T> where T : HNoteModel, IHNoteModel, new()
    {
        #region [ Setup ]

        /// <summary>
        /// Used only for reads and table creation; writes open short-lived synchronous connections
        /// instead.
        /// </summary>
        private readonly SQLiteAsyncConnection asyncConnection;
        private ISQLitePlatform platform;
        private string dbPath;

        /// <summary>
        /// Cleared at the start of every write and set when a SQLite error is caught; check it
        /// after awaiting a write.
        /// </summary>
        public string StatusMessage { get; set; }

        public Repository(SQLiteAsyncConnection asyncConnection, ISQLitePlatform platform, string dbPath)
        {
            this.asyncConnection = asyncConnection;
            this.platform = platform;
            this.dbPath = dbPath;

            // Wait blocks the constructing thread until T's table exists and rethrows any failure
            // wrapped in an AggregateException.
            asyncConnection.CreateTableAsync<T>().Wait();
        }

      
        #endregion

        #region [ Get ]

        public AsyncTableQuery<T> AsQueryable()
        {
            return asyncConnection.Table<T>();
        }

        public async Task<List<T>> Get()
        {
            return await asyncConnection.Table<T>().ToListAsync();
        }

        /// <summary>
        /// No predicate returns all rows, and no orderBy leaves the order to SQLite; with only a
        /// predicate, TValue can't be inferred, so name it, e.g. Get&lt;object&gt;(n =&gt;
        /// n.HNoteType == "EncHNoteModel").
        /// </summary>
        public async Task<List<T>> Get<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null)
        {
            AsyncTableQuery<T> query = asyncConnection.Table<T>();
            
            if (predicate != null)   
                query = query.Where(predicate);

            if (orderBy != null)
                query = query.OrderBy<TValue>(orderBy);

            return await query.ToListAsync();
        }

        /// <summary>
        /// Recursive lookup by primary key that also loads related rows; returns null when no row
        /// has that id.
        /// </summary>
        public async Task<T> Get(Guid id)
        {
            return await asyncConnection.FindWithChildrenAsync<T>(id, true);
        }

        /// <summary>
        /// Reads every match with its related rows, then keeps the first, or null when none match.
        /// </summary>
        public async Task<T> Get(Expression<Func<T, bool>> predicate)
        {
            return (await asyncConnection.GetAllWithChildrenAsync<T>(predicate, true)).FirstOrDefault();
        }

        #endregion

        #region [ Delete ]

        /// <summary>
        /// Wraps the shared-connection overload in its own connection and transaction; that
        /// overload catches its own SQLite errors, so this catch covers failures outside it, such
        /// as opening the connection.
        /// </summary>
        public void Delete(Guid id)
        {
            try
            {
                using (var conn = new SQLiteConnection(platform, dbPath))
                {
                    conn.RunInTransaction(() =>
                    {
                        Delete(id, conn);
                    });
                }
            }
            catch (SQLiteException ex)
            {
                StatusMessage = string.Format("Failed to delete {0}. Error: {1}", id, ex.Message);
            }
        }

        /// <summary>
        /// Joins a transaction the caller already holds. The typed row is deleted with its children
        /// only when found, but the base row with that id is deleted either way.
        /// </summary>
        public void Delete(Guid id, SQLiteConnection conn)
        {
            StatusMessage = null;
            try
            {
                var item = conn.Find<T>(id);
                if (item != null)
                    conn.Delete(item, true);
                conn.Delete<HNoteModel>(id);
            }
            catch (SQLiteException ex)
            {
                StatusMessage = string.Format("Failed to delete {0}. Error: {1}", id, ex.Message);
            }
        }

        #endregion

        #region [ Save ]

        /// <summary>
        /// Runs on a pool thread; if any step throws, the transaction rolls back the base row, the
        /// typed row, the photos and the status row together.
        /// </summary>
        public async Task Insert(T entity)
        {
            StatusMessage = null;
            await Task.Run(() =>
            {
                try
                {
                    using (var conn = new SQLiteConnection(platform, dbPath))
                    {
                        conn.RunInTransaction(() =>
                        {
                            // Only an empty Guid gets a new id. Id, HNoteId and the timestamp
                            // change on the caller's object even if the transaction later rolls
                            // back.
                            if (entity.Id == Guid.Empty) 
                                entity.Id = Guid.NewGuid();

                            entity.HNoteId = entity.Id; 
                            
                            entity.UtcTimestamp = DateTime.UtcNow;

                            // The same object is written twice, first to the base table and then
                            // to T's table, and its relationship links are saved after that.
                            conn.Insert(entity, typeof(HNoteModel));
                            conn.Insert(entity);
                            conn.UpdateWithChildren(entity);

                            // Photos must not be null: the resulting NullReferenceException is not
                            // a SQLiteException, so it faults the returned task instead of setting
                            // StatusMessage.
                            foreach (var p in entity.Photos)
                            {
                                p.HNote = entity;
                                conn.InsertWithChildren(p, true);
                            }

                            // Each inserted note gets a status row that shares its Id.
                            var hNoteStatusmodel = new HNoteStatusModel();
                            hNoteStatusmodel.Id = entity.Id;
                            hNoteStatusmodel.HNoteId = entity.Id;
                            hNoteStatusmodel.HNote = entity;

                            conn.Insert(hNoteStatusmodel);
                            conn.UpdateWithChildren(hNoteStatusmodel);
                           

                        });


                    }
                }
                catch (SQLiteException ex)
                {
                    StatusMessage = string.Format("Failed to add {0}. Error: {1}", entity.Affects, ex.Message);
                }
            });
        }

        /// <summary>
        /// Rewrites both rows and stores as new only the photos whose Id is 0; the status row is
        /// left untouched.
        /// </summary>
        public async Task Update(T entity)
        {
            StatusMessage = null;
            await Task.Run(() =>
            {
                try
                {
                    using (var conn = new SQLiteConnection(platform, dbPath))
                    {
                        conn.RunInTransaction(() =>
                        {
                            entity.UtcTimestamp = DateTime.UtcNow;

                            conn.Update(entity, typeof(HNoteModel));
                            conn.Update(entity);
                            conn.UpdateWithChildren(entity);
                            
                            var photosToInsert = entity.Photos.Where(p => p.Id == 0);
                            foreach (var p in photosToInsert)
                            {
                                p.HNote = entity;
                                conn.InsertWithChildren(p, true);
                            }
                        });
                    }
                }
                catch (SQLiteException ex)
                {
                    StatusMessage = string.Format("Failed to add {0}. Error: {1}", entity.Affects, ex.Message);
                }
            });
        }

        /// <summary>
        /// Deletes the object as passed, without reloading it by id as Delete(Guid) does.
        /// </summary>
        public async Task Delete(T entity)
        {
            StatusMessage = null;
            await Task.Run(() =>
            {
                try
                {
                    using (var conn = new SQLiteConnection(platform, dbPath))
                    {
                        conn.RunInTransaction(() =>
                        {
                            // Cascades to children and removes the base row too, but leaves the
                            // status row, which was inserted separately.
                            conn.Delete(entity, true);
                            conn.Delete<HNoteModel>(entity.Id);
                        });
                    }
                }
                catch (SQLiteException ex)
                {
                    StatusMessage = string.Format("Failed to add {0}. Error: {1}", entity.Affects, ex.Message);
                }
            });
        }

        #endregion
    }
}
