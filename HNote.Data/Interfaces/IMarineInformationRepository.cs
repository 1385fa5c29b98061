using HNote.Data.Models;

namespace HNote.Data.Interfaces
{
    /// <summary>
    /// Stores marine-life notes.
    /// </summary>
    public interface IMarineInformationRepository : IRepository<MarineInformationHNoteModel>
    {
    }
}
