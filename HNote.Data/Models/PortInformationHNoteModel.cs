/*
 * Describes a port information note with thirteen text sections. The generic repository saves it
 * as a shared HNoteModel row plus a row in this type's own table, joined through HNoteId, which
 * Insert copies from Id. The constructor fixes the type tag and sets AffectedType to Port.
 */
using System;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Serialization;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

using HNote.Data.Interfaces;


namespace HNote.Data.Models
{
    /// <summary>
    /// Port information note. Every text field defaults to empty rather than null.
    /// </summary>
    public class PortInformationHNoteModel : HNoteModel, IHNoteModel
    {
        
        public string Country { get; set; } = string.Empty;

        public string Anchorages { get; set; } = string.Empty;

        public string Pilotage { get; set; } = string.Empty;

        public string Directions { get; set; } = string.Empty;

        public string Tug { get; set; } = string.Empty;

        public string Wharves { get; set; } = string.Empty;

        public string CargoHandling { get; set; } = string.Empty;

        public string RepairAndRescue { get; set; } = string.Empty;

        public string Supply { get; set; } = string.Empty;

        public string Services { get; set; } = string.Empty;

        public string Communications { get; set; } = string.Empty;

        public string PortAuthority { get; set; } = string.Empty;

        public string View { get; set; } = string.Empty;

        /// <summary>
        /// PortInformationRepository registers with the mapper under this HNoteType, so deletes
        /// are routed to it.
        /// </summary>
        public PortInformationHNoteModel() : base()
        {
            HNoteType = "PortInformationHNoteModel";
            AffectedType = "Port";
        }

        /// <summary>
        /// Insert sets this to Id, so both rows share one key, and a delete by that Id removes the
        /// subtype row and then the base row.
        /// </summary>
        [ForeignKey(typeof(HNoteModel))]
        public Guid HNoteId { get; set; }

    }
}
