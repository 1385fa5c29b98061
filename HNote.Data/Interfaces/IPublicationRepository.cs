using HNote.Data.Models;

namespace HNote.Data.Interfaces
{
    /// <summary>
    /// Stores publication notes.
    /// </summary>
    public interface IPublicationRepository : IRepository<PublicationHNoteModel>
    {
    }
}
