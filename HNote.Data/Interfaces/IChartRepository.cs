using HNote.Data.Models;

namespace HNote.Data.Interfaces
{
    /// <summary>
    /// Stores chart notes.
    /// </summary>
    public interface IChartRepository : IRepository<ChartHNoteModel>
    {
    }
}
