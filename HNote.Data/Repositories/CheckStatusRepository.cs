/*
 * Stores and reads note status rows together with their notes and photos in SQLite. Each write
 * runs on a worker thread, opens its own synchronous connection to dbPath and does its steps in
 * one transaction. Reads use the shared async connection and load children recursively. Deleting
 * relies on the repository mapper to find the repository for the note's type. SQLite errors are
 * not thrown but are reported through StatusMessage, which each write clears first, so callers
 * check it after awaiting.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using HNote.Data.Interfaces;
using SQLite.Net;
using SQLite.Net.Async;
using SQLite.Net.Interop;
using SQLiteNetExtensions.Extensions;
using SQLiteNetExtensionsAsync.Extensions;
using System.Linq;
using HNote.Data.Models;

namespace HNote.Data.Repositories
{
    public class CheckStatusRepository : ICheckStatusRepository
    {
        /// <summary>
        /// Null after a write that succeeded; holds error text after a write that hit a
        /// SQLiteException.
        /// </summary>
        public string StatusMessage { get; set; }
        private readonly SQLiteAsyncConnection asyncConnection;
        private readonly IRepositoryMapper repositoryMapper;

        private ISQLitePlatform platform;
        private string dbPath;

        public CheckStatusRepository(SQLiteAsyncConnection asyncConnection, ISQLitePlatform platform, string dbPath, IRepositoryMapper repositoryMapper)
        {
            this.asyncConnection = asyncConnection;
            // Blocks the constructor until all three tables exist, so every later method can rely
            // on them.
            this.asyncConnection.CreateTableAsync<PhotoModel>().Wait();
            this.asyncConnection.CreateTableAsync<HNoteModel>().Wait();
            this.asyncConnection.CreateTableAsync<HNoteStatusModel>().Wait();
            this.platform = platform;
            this.dbPath = dbPath;
            this.repositoryMapper = repositoryMapper;
        }

        public async Task InsertHNoteStatusAsync(HNoteStatusModel hNoteStatusmodel)
        {
            StatusMessage = null;
            await Task.Run(() =>
            {
                try
                {
                    using (SQLiteConnection conn = new SQLiteConnection(platform, dbPath))
                    {
                        // Runs the steps as one transaction, so an exception part-way rolls back
                        // the earlier inserts.
                        conn.RunInTransaction(() =>
                        {
                            conn.Insert(hNoteStatusmodel.HNote, typeof(HNoteModel));
                            // Copies the note's key into the foreign key before the status row is
                            // written, so the stored status points at its note.
                            hNoteStatusmodel.HNoteId = hNoteStatusmodel.HNote.Id;
                            conn.Insert(hNoteStatusmodel.HNote);
                            conn.Insert(hNoteStatusmodel);
                            // Saves the relationship between the status and its note once both
                            // rows exist.
                            conn.UpdateWithChildren(hNoteStatusmodel);
                        });
                    }
                }
                catch (SQLiteException ex)
                {
                    // Only SQLiteException is caught here; any other exception still fails the
                    // returned task.
                    StatusMessage = string.Format("Failed to add {0}. Error: {1}",
                        hNoteStatusmodel.HNote.Affects, ex.Message);
                }
            });
        }

        public async Task UpdateHNoteStatusAsync(HNoteStatusModel hNoteStatusmodel)
        {
            StatusMessage = null;
            await Task.Run(() =>
            {
                try
                {
                    using (SQLiteConnection conn = new SQLiteConnection(platform, dbPath))
                    {
                        conn.RunInTransaction(() =>
                        {
                            // Writes the status row and its relationship to the note.
                            conn.UpdateWithChildren(hNoteStatusmodel);

                            conn.GetWithChildren<HNoteStatusModel>(hNoteStatusmodel.Id, recursive: true);
                        });
                    }
                }
                catch (SQLiteException ex)
                {
                    StatusMessage = string.Format("Failed to add {0}. Error: {1}",
                        hNoteStatusmodel.HNote.Affects, ex.Message);
                }
            });
        }

        public async Task DeleteHNoteStatusAsync(HNoteStatusModel hNoteStatusmodel)
        {
            StatusMessage = null;
            await Task.Run(() =>
            {
                try
                {
                    using (SQLiteConnection conn = new SQLiteConnection(platform, dbPath))
                    {
                        conn.RunInTransaction(() =>
                        {
                            // Deletes dependents before what they refer to: the photos first, then
                            // the status, then the type-specific row, and the note itself last.
                            foreach (var p in hNoteStatusmodel.HNote.Photos)
                                conn.Delete(p);

                            conn.Delete(hNoteStatusmodel);

                            // The note's HNoteType picks the repository; a note of type
                            // ChartHNoteModel, for example, maps to the ChartRepository registered
                            // under that name.
                            IDeleteRepository repository = repositoryMapper.GetRepository(hNoteStatusmodel.HNote.HNoteType);

                            if (repository == null)
                            {
                                // This is not a SQLiteException, so it rolls back the deletes
                                // above, is not caught below, and fails the returned task.
                                throw new Exception("Failed to lookup repository");
                            }

                            // Passes this connection so that the type-specific delete joins the
                            // same transaction.
                            repository.Delete(hNoteStatusmodel.HNote.Id, conn);

                            conn.Delete(hNoteStatusmodel.HNote);

                            conn.GetAllWithChildren<HNoteStatusModel>(recursive: true);
                            conn.GetAllWithChildren<HNoteModel>(recursive: true);

                            conn.GetAllWithChildren<ChartHNoteModel>(recursive: true);

                            conn.GetAllWithChildren<PhotoModel>(recursive: true);
                        });
                    }
                }
                catch (SQLiteException ex)
                {
                    StatusMessage = string.Format("Failed to add {0}. Error: {1}",
                        hNoteStatusmodel.HNote.Affects, ex.Message);
                }
            });
        }

        /// <summary>
        /// Plain table query that does not load children.
        /// </summary>
        public AsyncTableQuery<HNoteStatusModel> AsQueryable()
        {
            return asyncConnection.Table<HNoteStatusModel>();
        }

        public async Task<List<HNoteStatusModel>> GetAll()
        {
            return await asyncConnection.GetAllWithChildrenAsync<HNoteStatusModel>(recursive: true);
        }

        public async Task<List<HNoteStatusModel>> GetAll(Expression<Func<HNoteStatusModel, bool>> filter)
        {
            return await asyncConnection.GetAllWithChildrenAsync<HNoteStatusModel>(filter, recursive: true);
        }

        /// <summary>
        /// Unlike GetAll, rows come back without their note or photos loaded. Either argument may
        /// be null; with both null, every row is returned unsorted.
        /// </summary>
        public async Task<List<HNoteStatusModel>> Get<TValue>(
            Expression<Func<HNoteStatusModel, bool>> predicate = null,
            Expression<Func<HNoteStatusModel, TValue>> orderBy = null)
        {
            AsyncTableQuery<HNoteStatusModel> query = asyncConnection.Table<HNoteStatusModel>();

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

        public async Task<HNoteStatusModel> Get(Guid id)
        {
            // Loads the status with its note and, recursively, the note's photos.
            return await asyncConnection.FindWithChildrenAsync<HNoteStatusModel>(id, recursive: true);
        }

        public async Task<HNoteStatusModel> Get(Expression<Func<HNoteStatusModel, bool>> predicate)
        {
            // Loads every match with its children before taking the first one; returns null when
            // nothing matches.
            var matches = await asyncConnection.GetAllWithChildrenAsync<HNoteStatusModel>(predicate, recursive: true);
            return matches.FirstOrDefault();
        }
    }
}
