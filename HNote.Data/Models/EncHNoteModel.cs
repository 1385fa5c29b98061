/*
 * ENC note model that sets its type tags and keys HNoteId to the base note row, which inserts set
 * equal to Id.
 */
using System;
using SQLiteNetExtensions.Attributes;

using HNote.Data.Interfaces;

namespace HNote.Data.Models
{
    public class EncHNoteModel : HNoteModel, IHNoteModel
    {
        public EncHNoteModel() : base()
        {
            HNoteType = "EncHNoteModel";
            AffectedType = "ENC";
        }

        [ForeignKey(typeof(HNoteModel))]
        public Guid HNoteId { get; set; }

    }
}
