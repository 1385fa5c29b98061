/*
 * Database row for one note, with its photos as a cascaded one-to-many relation and its
 * coordinates kept as separate text parts.
 */
using System;
using System.Collections.Generic;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace HNote.Data
{
    public class HNoteModel
    {
        /// <summary>
        /// Sets every text field except HNoteType to empty and Photos to an empty list, so a new
        /// model can be saved or its photos looped over without null checks.
        /// </summary>
        public HNoteModel()
        {
            Affects = string.Empty;
            Photos = new List<PhotoModel>();
            AffectedType = string.Empty;
            NmWeek = string.Empty;
            NmYear = string.Empty;

            LatDirection = string.Empty;
            LatDegrees = string.Empty;
            LatMinutes = string.Empty;
            LatDecimal = string.Empty;

            LongDirection = string.Empty;
            LongDegrees = string.Empty;
            LongMinutes = string.Empty;
            LongDecimal = string.Empty;

            Observation = string.Empty;
        }

        [PrimaryKey, AutoIncrement]
        public Guid Id { get; set; }

        /// <summary>
        /// CheckStatusRepository uses this value as the key to find the type-specific repository
        /// when deleting, so it must match a name registered with RepositoryMapper.
        /// </summary>
        public string HNoteType { get; set; }

        public DateTime UtcTimestamp { get; set; }

        public bool NamedSource { get; set; }

        public string Affects { get; set; }

        /// <summary>
        /// Cascade All makes reads, inserts and deletes done with children cover the photos too.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<PhotoModel> Photos { get; set; }

        public string AffectedType { get; set; }

        public string NmWeek { get; set; }
        public string NmYear { get; set; }

        public string LatDirection { get; set; }
        public string LatDegrees { get; set; }
        public string LatMinutes { get; set; }
        public string LatDecimal { get; set; }

        public string LongDirection { get; set; }
        public string LongDegrees { get; set; }
        public string LongMinutes { get; set; }
        public string LongDecimal { get; set; }

        public string Observation { get; set; }
    }
}
