/*
 * Database row for one photo file, linked to its note.
 */
using System;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace HNote.Data
{
    public class PhotoModel
    {
        /// <summary>
        /// Stays 0 until the row is inserted; PhotoStorage treats 0 as a photo not yet copied.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string FileLocation { get; set; }


        [ForeignKey(typeof(HNoteModel))]
        public Guid HNoteId { get; set; }

        [ManyToOne]
        public HNoteModel HNote { get; set; }
    }
}
