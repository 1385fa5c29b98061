/*
 * Generic async CRUD contract for note models, implemented by Repository<T>, whose writes also
 * touch the base note table and whose single-item reads load related rows.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using HNote.Data.Models;
using SQLite.Net.Async;

namespace HNote.Data.Interfaces
{
    public interface IRepository<T> where T : HNoteModel, new()
    {
        Task<List<T>> Get();
        Task<T> Get(Guid id);
        Task<List<T>> Get<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null);
        Task<T> Get(Expression<Func<T, bool>> predicate);
        AsyncTableQuery<T> AsQueryable();

        Task Insert(T entity);
        Task Delete(T entity);
        Task Update(T entity);
    }
}
