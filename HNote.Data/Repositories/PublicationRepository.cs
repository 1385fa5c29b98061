/*
 * Publication note repository built on the generic repository; it registers under
 * nameof(PublicationHNoteModel), which equals the HNoteType that model's constructor sets, so a
 * note's type tag finds this repository.
 */
using System.Linq.Expressions;
using SQLite.Net.Async;
using SQLite.Net.Interop;
using SQLiteNetExtensionsAsync.Extensions;
using HNote.Data.Interfaces;
using HNote.Data.Models;

namespace HNote.Data.Repositories
{
    public class PublicationRepository : Repository<PublicationHNoteModel>, IPublicationRepository
    {
        private readonly IRepositoryMapper repositoryMapper;
        public PublicationRepository(SQLiteAsyncConnection db, ISQLitePlatform platform, string dbPath, IRepositoryMapper repositoryMapper) : base(db, platform, dbPath)
        {
            
                this.repositoryMapper = repositoryMapper;
                repositoryMapper.RegisterRepository(nameof(PublicationHNoteModel), this);
        }
    }
}
