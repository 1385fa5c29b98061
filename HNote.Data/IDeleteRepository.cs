/*
 * Deletes a note by id, optionally inside a caller-supplied SQLite connection.
 */
using System;
using SQLite.Net;


namespace HNote.Data
{
    public interface IDeleteRepository
    {
        void Delete(Guid id);
        void Delete(Guid id, SQLiteConnection conn);

    }
}
