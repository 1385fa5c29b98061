using System;
using FluentValidation;
using HNote.Data;

namespace HNote.Core.Validators
{
    /// <summary>
    /// The rules that chart and ENC notes share with the publication note, whose fields they have:
    /// the NM week and year, a position that is blank or complete, and the observation, with the
    /// same messages.
    /// </summary>
    public abstract class HNoteValidator<T> : AbstractValidator<T> where T : HNoteModel
    {
        //WeekNumber represents the current week of the year
        private WeekNumber currentNmWeekNumber;

        /// <summary>
        /// Adds the shared rules to the rule set being built. The current week is taken then, as
        /// the publication note does.
        /// </summary>
        protected void NmWeekPositionAndObservationRules()
        {
            //set the current week
            currentNmWeekNumber = WeekNumber.GetBELRITIAWeekFromDate(DateTime.Now);

            RuleFor(hNote => hNote).Must(NmWeekValidation).WithMessage("'NM Week and NM Year' must be a valid format (Week: 1 - 53, Year: 1700 - " + currentNmWeekNumber.Year + ")");
            RuleFor(hNote => hNote).Must(NmWeekValidationFuture).WithMessage("'NM Week and NM Year' cannot be in the future, current week is: " + currentNmWeekNumber.Week + " " + currentNmWeekNumber.Year);

            RuleFor(hNote => hNote).Must(LatitudeValidation).WithMessage("'Latitude' can be blank or all fields must have a value and follow the format 00 00 00.");
            RuleFor(hNote => hNote).Must(LongitudeValidation).WithMessage("'Longitude' can be blank or all fields must have a value and follow the format 000 00 00.");

            RuleFor(hNote => hNote.Observation).NotEmpty();
        }

        /// <summary>
        /// Both fields are required: a 4 digit year from 1700 and a week from 1 to 53.
        /// </summary>
        private bool NmWeekValidation(T model)
        {
            if (string.IsNullOrEmpty(model.NmWeek) || string.IsNullOrEmpty(model.NmYear) || model.NmYear.Length != 4)
            {
                return false;
            }

            int week, year;
            return Int32.TryParse(model.NmWeek, out week) && Int32.TryParse(model.NmYear, out year) && week >= 1 && week <= 53 && year >= 1700;
        }

        /// <summary>
        /// The NM week must not be later than the current week; a bad format is left to
        /// NmWeekValidation, so the note gets one message instead of two.
        /// </summary>
        private bool NmWeekValidationFuture(T model)
        {
            if (!NmWeekValidation(model))
            {
                return true;
            }

            int year = Int32.Parse(model.NmYear);
            return year < currentNmWeekNumber.Year
                || (year == currentNmWeekNumber.Year && Int32.Parse(model.NmWeek) <= currentNmWeekNumber.Week);
        }

        private bool LatitudeValidation(T model)
        {
            return PositionBlank(model) || PositionPartsValidation(model.LatDegrees, model.LatMinutes, model.LatDecimal, 2, 90);
        }

        private bool LongitudeValidation(T model)
        {
            return PositionBlank(model) || PositionPartsValidation(model.LongDegrees, model.LongMinutes, model.LongDecimal, 3, 180);
        }

        /// <summary>
        /// Latitude and longitude pass together only when all six parts are empty.
        /// </summary>
        private static bool PositionBlank(T model)
        {
            return string.IsNullOrEmpty(model.LatDegrees) && string.IsNullOrEmpty(model.LatMinutes) && string.IsNullOrEmpty(model.LatDecimal)
                && string.IsNullOrEmpty(model.LongDegrees) && string.IsNullOrEmpty(model.LongMinutes) && string.IsNullOrEmpty(model.LongDecimal);
        }

        /// <summary>
        /// Every part set, degrees of the given length, two digits of minutes, at least two
        /// decimal places, and within bounds.
        /// </summary>
        private static bool PositionPartsValidation(string degrees, string minutes, string decimalMinutes, int degreesLength, int maxDegrees)
        {
            if (string.IsNullOrEmpty(degrees) || string.IsNullOrEmpty(minutes) || string.IsNullOrEmpty(decimalMinutes))
            {
                return false;
            }

            if (degrees.Length != degreesLength || minutes.Length != 2 || decimalMinutes.Length < 2)
            {
                return false;
            }

            int degreesValue, minutesValue;
            return Int32.TryParse(degrees, out degreesValue) && Int32.TryParse(minutes, out minutesValue) && degreesValue >= 0 && minutesValue >= 0
                && minutesValue <= 59 && (degreesValue < maxDegrees || (degreesValue == maxDegrees && minutesValue == 0));
        }
    }
}
