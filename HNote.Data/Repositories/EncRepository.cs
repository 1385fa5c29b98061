/*
 * Repository for ENC notes that reuses the generic repository's table creation and CRUD, and
 * registers itself with the mapper under the model's class name so deletes can be looked up by
 * note type.
 */
using System.Linq.Expressions;
using SQLite.Net.Async;
using SQLite.Net.Interop;
using SQLiteNetExtensionsAsync.Extensions;
using HNote.Data.Interfaces;
using HNote.Data.Models;


namespace HNote.Data.Repositories
{
    public class EncRepository : Repository<EncHNoteModel>, IEncRepository
    {
        private readonly IRepositoryMapper repositoryMapper;

        public EncRepository(SQLiteAsyncConnection db, ISQLitePlatform platform, string dbPath, IRepositoryMapper repositoryMapper) : base(db, platform, dbPath)
        {
            
            this.repositoryMapper = repositoryMapper;
            repositoryMapper.RegisterRepository(nameof(EncHNoteModel), this);
        }
    }
}
