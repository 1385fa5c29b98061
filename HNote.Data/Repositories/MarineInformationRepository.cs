/*
 * Marine information note repository built on the generic repository: once the base constructor
 * has created the table, it registers itself with the mapper under the model's class name, the key
 * used to fetch a delete repository by note type.
 */
using System.Linq.Expressions;
using SQLite.Net.Async;
using SQLite.Net.Interop;
using SQLiteNetExtensionsAsync.Extensions;
using HNote.Data.Interfaces;
using HNote.Data.Models;


namespace HNote.Data.Repositories
{
    public class MarineInformationRepository : Repository<MarineInformationHNoteModel>, IMarineInformationRepository
    {
        private readonly IRepositoryMapper repositoryMapper;
        public MarineInformationRepository(SQLiteAsyncConnection db, ISQLitePlatform platform, string dbPath, IRepositoryMapper repositoryMapper) : base(db, platform, dbPath)
        {
            

            this.repositoryMapper = repositoryMapper;
            repositoryMapper.RegisterRepository(nameof(MarineInformationHNoteModel), this);
        }
    }
}
