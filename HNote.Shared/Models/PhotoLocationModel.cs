/*
 * Holds photo file paths in a list that starts empty, never null.
 */
using System.Collections.Generic;

namespace HNote.Shared.Models
{
    public class PhotoLocationModel
    {
        public List<string> PhotoFileLocations { get; set; } = new List<string>();
    }
}
