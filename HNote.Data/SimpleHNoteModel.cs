/*
 * Note row whose photo paths are serialized into one text column instead of a related table.
 */
using System.Collections.Generic;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace HNote.Data
{
    public class SimpleHNoteModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [TextBlob("photoLocationsBlobbed")]
        public List<string> PhotoFileLocations { get; set; }
    }
}
