/*
 * Repository for port information notes, which registers itself with the mapper under their type
 * name when it is built.
 */
using HNote.Data.Models;
using HNote.Data.Interfaces;
using SQLite.Net.Async;
using SQLite.Net.Interop;

namespace HNote.Data.Repositories
{
    public class PortInformationRepository : Repository<PortInformationHNoteModel>, IPortInformationRepository
    {
        private readonly IRepositoryMapper repositoryMapper;

        public PortInformationRepository(SQLiteAsyncConnection db, ISQLitePlatform platform, string dbPath, IRepositoryMapper repositoryMapper)
            : base(db, platform, dbPath)
        {
            this.repositoryMapper = repositoryMapper;
            // The key must equal the HNoteType of port information notes so CheckStatusRepository
            // can find this instance when deleting. Registering a second instance with the same
            // mapper throws.
            repositoryMapper.RegisterRepository("PortInformationHNoteModel", this);
        }
    }
}
