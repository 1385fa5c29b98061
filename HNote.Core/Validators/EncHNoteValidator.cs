/*
 * Validates ENC H-Notes in the "enc" rule set: Affects must not be empty, plus the shared NM week,
 * position and observation rules.
 */
using FluentValidation;
using HNote.Data.Models;

namespace HNote.Core.Validators
{
    public class EncHNoteValidator : HNoteValidator<EncHNoteModel>
    {
        public EncHNoteValidator()
        {
            RuleSet("enc", () =>
            {
                RuleFor(encHNote => encHNote.Affects).NotEmpty().WithMessage("'ENC' should not be empty.");

                NmWeekPositionAndObservationRules();
            });
        }
    }
}
