/*
 * Repository for chart notes that registers itself with the repository mapper when it is built.
 */
using HNote.Data.Models;
using HNote.Data.Interfaces;
using SQLite.Net.Async;
using SQLite.Net.Interop;

namespace HNote.Data.Repositories
{
    public class ChartRepository : Repository<ChartHNoteModel>, IChartRepository
    {
        private readonly IRepositoryMapper repositoryMapper;

        public ChartRepository(SQLiteAsyncConnection db, ISQLitePlatform platform, string dbPath, IRepositoryMapper repositoryMapper)
            : base(db, platform, dbPath)
        {
            this.repositoryMapper = repositoryMapper;
            // The key must equal the HNoteType of chart notes, because CheckStatusRepository looks
            // this instance up by that value when deleting a chart note.
            repositoryMapper.RegisterRepository("ChartHNoteModel", this);
        }
    }

}
