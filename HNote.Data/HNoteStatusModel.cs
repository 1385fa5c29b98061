/*
 * Status row that refers to one note through HNoteId and loads that note when read with children.
 */
using System;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace HNote.Data
{
    public class HNoteStatusModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public Status HNoteStatus { get; set; }

        [ForeignKey(typeof(HNoteModel))]
        public Guid HNoteId { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All)]
        public HNoteModel HNote { get; set; }
    }
}
