/*
 * Async access to note status rows: insert, update, delete, and lookups by id, by filter, or by
 * optional predicate with ordering, plus a raw table query for further composition.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using  System.Linq.Expressions;
using SQLite.Net.Async;
using HNote.Data.Models;

namespace HNote.Data.Interfaces
{
    public interface ICheckStatusRepository
    {
        Task InsertHNoteStatusAsync(HNoteStatusModel hNoteStatusmodel);
        Task UpdateHNoteStatusAsync(HNoteStatusModel hNoteStatusmodel);
        Task DeleteHNoteStatusAsync(HNoteStatusModel hNoteStatusmodel);

        Task<List<HNoteStatusModel>> GetAll();
        Task<List<HNoteStatusModel>> GetAll(Expression<Func<HNoteStatusModel, bool>> filter);
        /// <summary>
        /// Repository.Insert gives each status row its note's Id, so a note's Id finds its status
        /// here.
        /// </summary>
        Task<HNoteStatusModel> Get(Guid id);
        Task<List<HNoteStatusModel>> Get<TValue>(Expression<Func<HNoteStatusModel, bool>> predicate = null, Expression<Func<HNoteStatusModel, TValue>> orderBy = null);
        Task<HNoteStatusModel> Get(Expression<Func<HNoteStatusModel, bool>> predicate);
        
        AsyncTableQuery<HNoteStatusModel> AsQueryable();



    }
}
