/*
 * Common shape shared by each note type: ids, affected item, photos, a type tag, position parts as
 * strings, observation text and a source flag.
 */
using System;
using System.Collections.Generic;

namespace HNote.Data.Interfaces
{
    public interface IHNoteModel
    {
        Guid Id { get; set; }

        Guid HNoteId{ get; set; }

        string Affects { get; set; }

        List<PhotoModel> Photos { get; set; }

        /// <summary>
        /// Each shown model's constructor sets this to its own class name, the same key its
        /// repository registers under.
        /// </summary>
        string HNoteType { get; set; }

        string NmWeek { get; set; }

        string NmYear { get; set; }
        
        string LatDirection { get; set; }

        string LatDegrees { get; set; }

        string LatMinutes { get; set; }

        string LatDecimal { get; set; }

        string LongDirection { get; set; }

        string LongMinutes { get; set; }

        string LongDecimal { get; set; }

        string Observation { get; set; }

        bool NamedSource { get; set; }
        
    }
}
