using HNote.Data.Models;

namespace HNote.Data.Interfaces
{
    /// <summary>
    /// Stores ENC notes.
    /// </summary>
    public interface IEncRepository : IRepository<EncHNoteModel>
    {
    }
}
