/*
 * Chart note model that adds an edition string, sets its type tags in the constructor and links to
 * the base note row through HNoteId.
 */
using System;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Serialization;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

using HNote.Data.Interfaces;


namespace HNote.Data.Models
{
    public class ChartHNoteModel : HNoteModel, IHNoteModel
    {
        public string Edition { get; set; } = string.Empty;

        public ChartHNoteModel() : base()
        {
            HNoteType = "ChartHNoteModel";
            AffectedType = "Chart";
            Affects = ",,";
        }

        /// <summary>
        /// Repository.Insert sets this equal to Id.
        /// </summary>
        [ForeignKey(typeof(HNoteModel))]
        public Guid HNoteId { get; set; }

    }
}
