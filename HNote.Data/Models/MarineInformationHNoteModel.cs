/*
 * Describes a marine species sighting note that the generic repository stores as two rows: a
 * shared HNoteModel row and a row in this type's own table, joined by HNoteId, which Insert sets
 * equal to Id. Sighting details are free-text strings, so counts, lengths, range and bearing get
 * no numeric checks.
 */
using System;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

using HNote.Data.Interfaces;

namespace HNote.Data.Models
{
    public class MarineInformationHNoteModel : HNoteModel, IHNoteModel
    {
        /// <summary>
        /// MinValue marks a sighting time that has not been set.
        /// </summary>
        public DateTime SightingTimestamp { get; set; } = DateTime.MinValue;
        public MarineInformationHNoteModel() : base()
        {
            // Must stay equal to nameof(MarineInformationHNoteModel), the key
            // MarineInformationRepository registers with the mapper.
            HNoteType = "MarineInformationHNoteModel";
            AffectedType = "Species";
        }

        [ForeignKey(typeof(HNoteModel))]
        public Guid HNoteId { get; set; }

        public string Reporting { get; set; }
        public string ConfidenceIndicator { get; set; }
        public string NumberObserved { get; set; }
        public string Length { get; set; } 

        public string Behaviour { get; set; }
        
        /// <summary>
        /// Stores the sighting time's offset from UTC.
        /// </summary>
        public TimeSpan UtcOffset { get; set; }
        public bool VisualMonitoring { get; set; }

        public string Meteorological { get; set; }
        public string RangeFromVessel { get; set; }
        public string BearingFromVessel { get; set; }

    }
}
