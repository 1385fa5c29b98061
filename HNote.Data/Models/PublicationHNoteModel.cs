/*
 * Publication note model that adds a page number; the constructor sets its type tags, and HNoteId
 * links to the base note row, set equal to Id on insert.
 */
using System;
using System.Net.NetworkInformation;
using SQLiteNetExtensions.Attributes;

using HNote.Data.Interfaces;


namespace HNote.Data.Models
{
    public class PublicationHNoteModel : HNoteModel, IHNoteModel
    {
        public PublicationHNoteModel() : base()
        {
            HNoteType = "PublicationHNoteModel";
            AffectedType = "Publication";
        }

        [ForeignKey(typeof(HNoteModel))]
        public Guid HNoteId { get; set; }

        public string PageNumber { get; set; }

    }
}
