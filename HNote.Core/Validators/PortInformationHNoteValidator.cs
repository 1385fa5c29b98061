/*
 * Checks a port note under the "portInformation" rule set. Port name, country and observation must
 * be non-empty, and latitude and longitude are always required. The coordinate predicates parse
 * separate degree, minute and decimal text parts with the same bounds as the marine note checks,
 * and they share no state.
 */
using System;
using FluentValidation;
using HNote.Data.Models;

namespace HNote.Core.Validators
{
    public class PortInformationHNoteValidator : AbstractValidator<PortInformationHNoteModel>
    {
        //WeekNumber represents the current week of the year
        private WeekNumber currentNmWeekNumber;

        /// <summary>
        /// RuleSet runs its body straight away, so the rules, and the week stored in the field, are
        /// set once when the validator is constructed.
        /// </summary>
        public PortInformationHNoteValidator()
        {
            RuleSet("portInformation", () =>
            {
                //set the current week
                currentNmWeekNumber = WeekNumber.GetBELRITIAWeekFromDate(DateTime.Now);

                //validation
                RuleFor(portInformationHNote => portInformationHNote.Affects).NotEmpty().WithMessage("'Port Name' should not be empty.");

                // Country has no custom message, so FluentValidation's default not-empty message
                // is used.
                RuleFor(portInformationHNote => portInformationHNote.Country).NotEmpty();
                RuleFor(portInformationHNote => portInformationHNote).Must(LatitudeValidation).WithMessage("'Latitude' all fields must have a value and follow the format 00 00 00.");
                RuleFor(portInformationHNote => portInformationHNote).Must(LongitudeValidation).WithMessage("'Longitude' all fields must have a value and follow the format 000 00 00.");
                RuleFor(portInformationHNote => portInformationHNote.Observation).NotEmpty();
            });
        }

        /// <summary>
        /// All three parts are required. Degrees must be exactly two characters and minutes two, so
        /// five degrees must be entered as '05'.
        /// </summary>
        private bool LatitudeValidation(PortInformationHNoteModel model)
        {
            //one of the group has at least one empty, then we fail
            if (string.IsNullOrEmpty(model.LatDegrees) || string.IsNullOrEmpty(model.LatMinutes) || string.IsNullOrEmpty(model.LatDecimal))
            {
                return false;
            }

            if (model.LatDegrees.Length != 2 || model.LatMinutes.Length != 2 || model.LatDecimal.Length < 2) //2 decimal places required
            {
                return false;
            }

            int degrees, minutes;
            // Degrees 0–90 and minutes 0–59 pass, and 90 allows only 00 minutes. The decimal part
            // is checked for length only, never parsed.
            if (!Int32.TryParse(model.LatDegrees, out degrees) || !Int32.TryParse(model.LatMinutes, out minutes)
                || degrees < 0 || degrees > 90 || minutes < 0 || minutes > 59 || (degrees == 90 && minutes > 0))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Longitude degrees need three characters, so 45 must be entered as '045'.
        /// </summary>
        private bool LongitudeValidation(PortInformationHNoteModel model)
        {
            //one of the group has at least one empty, then we fail
            if (string.IsNullOrEmpty(model.LongDegrees) || string.IsNullOrEmpty(model.LongMinutes) || string.IsNullOrEmpty(model.LongDecimal))
            {
                return false;
            }

            if (model.LongDegrees.Length != 3 || model.LongMinutes.Length != 2 || model.LongDecimal.Length < 2) //2 decimal places required
            {
                return false;
            }

            int degrees, minutes;
            // Bounds are 0–180 degrees and 0–59 minutes, with 180 allowing only 00 minutes: '180
            // 00' passes and '180 30' fails.
            if (!Int32.TryParse(model.LongDegrees, out degrees) || !Int32.TryParse(model.LongMinutes, out minutes)
                || degrees < 0 || degrees > 180 || minutes < 0 || minutes > 59 || (degrees == 180 && minutes > 0))
            {
                return false;
            }

            return true;
        }
    }
}
