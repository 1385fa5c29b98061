/*
 * Checks a marine sighting note under the "marineInformation" rule set, so these rules run only
 * when a caller asks for that set. Simple field rules compare values against the "Select" text or
 * against emptiness. Whole-model predicates handle length, time, coordinates and bearing.
 * Coordinates arrive as separate text parts for degrees, minutes and decimal, and each predicate
 * parses them itself with no state shared between calls.
 */
using System;
using FluentValidation;
using HNote.Data.Models;

namespace HNote.Core.Validators
{
    public class MarineInformationHNoteValidator : AbstractValidator<MarineInformationHNoteModel>
    {
        public MarineInformationHNoteValidator()
        {
            RuleSet("marineInformation", () =>
            {
                // Only the exact text "Select" fails here; an empty or null value passes this
                // rule.
                RuleFor(hnote => hnote.Reporting).NotEqual("Select").WithMessage("'Reporting' cannot be the default option.");

                //errors are displayed in the order of this validation
                RuleFor(hnote => hnote.Affects).NotEmpty().WithMessage("'Species' should not be empty.");
                RuleFor(hnote => hnote).Must(LengthValidation).WithMessage("'Length' should be between 1 and 9999.");
                RuleFor(hnote => hnote.ConfidenceIndicator).NotEqual("Select").WithMessage("'Confidence' cannot be the default option.");
                // DateTime.MinValue is the default of a DateTime that was never set, so an unset
                // date fails here.
                RuleFor(hnote => hnote.SightingTimestamp).NotEqual(DateTime.MinValue).WithMessage("'Date' should not be empty.");
                RuleFor(hnote => hnote).Must(TimeEmptyValidation).WithMessage("'Time' should not be empty.");
                RuleFor(hnote => hnote).Must(TimeValidation).WithMessage("'Time' cannot be set in the future.");
                RuleFor(hnote => hnote).Must(LatitudeValidation).WithMessage("'Latitude' all fields must have a value and follow the format 00 00 00.");
                RuleFor(hnote => hnote).Must(LongitudeValidation).WithMessage("'Longitude' all fields must have a value and follow the format 000 00 00.");
                RuleFor(hnote => hnote).Must(BearingValidation).WithMessage("'Bearing' should be between 0 and 360.");
                RuleFor(hnote => hnote.Observation).NotEmpty();
            });
        }

        /// <summary>
        /// A time of exactly 00:00:00 counts as no time entered, so a sighting at midnight fails
        /// while 00:00:01 passes. An unset date also fails here, so it gets both the date and the
        /// time error.
        /// </summary>
        private bool TimeEmptyValidation(MarineInformationHNoteModel model)
        {
            DateTime d = model.SightingTimestamp;
            if (d.Hour == 0 && d.Minute == 0 && d.Second == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// DateTime comparison uses ticks only and ignores Kind, so the timestamp is compared as if
        /// it were UTC.
        /// </summary>
        private bool TimeValidation(MarineInformationHNoteModel model)
        {
            if (model.SightingTimestamp > DateTime.UtcNow)
            {
                return false;
            }

            return true;
        }

        private bool BearingValidation(MarineInformationHNoteModel model)
        {
            //bearing can be empty
            if (string.IsNullOrEmpty(model.BearingFromVessel))
            {
                return true;
            }

            int i;
            // Non-numeric text and numbers outside 0 to 360 fail.
            if (!Int32.TryParse(model.BearingFromVessel, out i) || i < 0 || i > 360)
            {
                // Both ends are inclusive: '0' and '360' pass, while '361' and '-1' fail.
                return false;
            }
            return true;
        }

        /// <summary>
        /// With the 1 to 9999 bounds, '0' fails and '9999' passes. TryParse also accepts
        /// surrounding spaces and a sign, so ' 12' passes.
        /// </summary>
        private bool LengthValidation(MarineInformationHNoteModel model)
        {
            int i;
            // Empty or non-numeric text fails, and so does a number outside 1 to 9999.
            if (!Int32.TryParse(model.Length, out i))
            {
                return false;
            }
            if (i < 1 || i > 9999)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Degrees must be exactly two characters and minutes two, and the decimal part needs at
        /// least two characters but is checked for length only, never parsed. Degrees 0–90 and
        /// minutes 0–59 pass, except that 90 allows only 00 minutes: '90 00 00' passes and '90 01
        /// 00' fails.
        /// </summary>
        private bool LatitudeValidation(MarineInformationHNoteModel model)
        {
            //one of the group has at least one empty, then we fail
            if (string.IsNullOrEmpty(model.LatDegrees) || string.IsNullOrEmpty(model.LatMinutes) || string.IsNullOrEmpty(model.LatDecimal))
            {
                return false;
            }
            if (model.LatDegrees.Length != 2 || model.LatMinutes.Length != 2 || model.LatDecimal.Length < 2) //2 decimal places
            {
                return false;
            }

            int degrees, minutes;
            if (!Int32.TryParse(model.LatDegrees, out degrees) || !Int32.TryParse(model.LatMinutes, out minutes)
                || degrees < 0 || degrees > 90 || minutes < 0 || minutes > 59 || (degrees == 90 && minutes > 0))
            {
                //outside of bounds
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same scheme as latitude, but with three-character degrees up to 180. For example, '045'
        /// parses to 45 and passes, while '180 01' fails.
        /// </summary>
        private bool LongitudeValidation(MarineInformationHNoteModel model)
        {
            //one of the group has at least one empty, then we fail
            if (string.IsNullOrEmpty(model.LongDegrees) || string.IsNullOrEmpty(model.LongMinutes) || string.IsNullOrEmpty(model.LongDecimal))
            {
                return false;
            }
            if (model.LongDegrees.Length != 3 || model.LongMinutes.Length != 2 || model.LongDecimal.Length < 2) //2 decimal places
            {
                return false;
            }

            int degrees, minutes;
            if (!Int32.TryParse(model.LongDegrees, out degrees) || !Int32.TryParse(model.LongMinutes, out minutes)
                || degrees < 0 || degrees > 180 || minutes < 0 || minutes > 59 || (degrees == 180 && minutes > 0))
            {
                //outside of bounds
                return false;
            }

            return true;
        }
    }
}
