/*
 * Validates chart H-Notes in the "chart" rule set: a chart number inside Affects, plus the shared
 * NM week, position and observation rules.
 */
using FluentValidation;
using HNote.Data.Models;

namespace HNote.Core.Validators
{
    public class ChartHNoteValidator : HNoteValidator<ChartHNoteModel>
    {
        public ChartHNoteValidator()
        {
            RuleSet("chart", () =>
            {
                RuleFor(chartHNote => chartHNote).Must(ChartNumberValidation).WithMessage("'Chart Number' should not be empty.");

                NmWeekPositionAndObservationRules();
            });
        }

        /// <summary>
        /// Affects is stored as "prefix,number,suffix"; the chart number is the middle part.
        /// </summary>
        private bool ChartNumberValidation(ChartHNoteModel model)
        {
            // "ABC,1234," splits into three parts and passes on "1234"; a bare "1234" gives one
            // part and fails.
            var affects = model.Affects.Split(',');
            return affects.Length > 1 && !string.IsNullOrWhiteSpace(affects[1]);
        }
    }
}
