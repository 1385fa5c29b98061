/*
 * Wraps a single note Id for passing as a navigation parameter.
 */
using System;

namespace HNote.Data
{
    public class HNoteNavigationParameter
    {
        public Guid Id { get; set; }
    }
}
