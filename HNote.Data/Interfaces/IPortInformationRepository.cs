using HNote.Data.Models;

namespace HNote.Data.Interfaces
{
    /// <summary>
    /// Stores port information notes.
    /// </summary>
    public interface IPortInformationRepository : IRepository<PortInformationHNoteModel>
    {
    }
}
