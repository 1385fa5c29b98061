/*
 * Maps note type names to delete repositories; each shown repository registers itself when
 * constructed.
 */
using SQLite.Net;
using HNote.Data;
using HNote.Data.Interfaces;
using HNote.Data.Models;

namespace HNote.Data
{
    public interface IRepositoryMapper
    {
        void RegisterRepository(string hNoteType, IDeleteRepository repository);
        IDeleteRepository GetRepository(string hNoteType);
    }
}
