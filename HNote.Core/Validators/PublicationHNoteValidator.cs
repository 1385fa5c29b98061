using System;
using FluentValidation;
using HNote.Data.Models;

namespace HNote.Core.Validators
{
    public class PublicationHNoteValidator : AbstractValidator<PublicationHNoteModel>
    {
        //WeekNumber represents the current week of the year
        private WeekNumber currentNmWeekNumber;

        public PublicationHNoteValidator()
        {
            // The current week is read inside the rule set lambda, so it is taken once when the
            // validator is constructed; a validator kept across a year or week boundary compares
            // against a stale week.
            RuleSet("publication", () =>
            {
                //set the current week
                currentNmWeekNumber = WeekNumber.GetBELRITIAWeekFromDate(DateTime.Now);

                //validation
                RuleFor(publicationHNote => publicationHNote.Affects).NotEmpty().WithMessage("'Publication' should not be empty.");

                // The upper year in this message is fixed when the rule set is built, not when a
                // model is validated.
                RuleFor(publicationHNote => publicationHNote).Must(NmWeekValidation).WithMessage("'NM Week and NM Year' must be a valid format (Week: 1 - 53, Year: 1700 - " + currentNmWeekNumber.Year + ")");
                // Runs as a separate rule so a bad format reports only the format message;
                // NmWeekValidationFuture passes anything NmWeekValidation already rejects.
                RuleFor(publicationHNote => publicationHNote).Must(NmWeekValidationFuture).WithMessage("'NM Week and NM Year' cannot be in the future, current week is: " + currentNmWeekNumber.Week + " " + currentNmWeekNumber.Year);

                RuleFor(publicationHNote => publicationHNote).Must(LatitudeValidation).WithMessage("'Latitude' can be blank or all fields must have a value and follow the format 00 00 00.");
                RuleFor(publicationHNote => publicationHNote).Must(LongitudeValidation).WithMessage("'Longitude' can be blank or all fields must have a value and follow the format 000 00 00.");

                RuleFor(publicationHNote => publicationHNote.Observation).NotEmpty();
            });
        }

        /// <summary>
        /// The NM Year field is required and defined as a 4 digit numeric field. The NM Week field
        /// is required and defined as a 1 or 2 digit field.  System rule dictates that the NM Week can never be before
        /// week 1 and cannot exceed 53 for any given year.
        /// </summary>
        private bool NmWeekValidation(PublicationHNoteModel model)
        {
            //both text fields required
            if (string.IsNullOrEmpty(model.NmWeek) || string.IsNullOrEmpty(model.NmYear))
            {
                return false;
            }

            //NM year must be a 4 digit year
            if (model.NmYear.Length != 4)
            {
                return false;
            }

            //must be max 53, min 1; Year must be >= 1700
            int week, year;
            if (!Int32.TryParse(model.NmWeek, out week) || !Int32.TryParse(model.NmYear, out year) || week < 1 || week > 53 || year < 1700)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The NM Week field must not be a date in the future.
        /// </summary>
        private bool NmWeekValidationFuture(PublicationHNoteModel model)
        {
            //both text fields required
            if (string.IsNullOrEmpty(model.NmWeek) || string.IsNullOrEmpty(model.NmYear))
            {
                // Returning true here leaves the empty case to NmWeekValidation, so the note gets
                // one message instead of two.
                return true; //deal with empty with the other rule
            }

            //NM year must be a 4 digit year
            if (model.NmYear.Length != 4)
            {
                return true; //deal with length with the other rule
            }

            //must be max 53, min 1; Year must be >= 1700
            int week, year;
            if (!Int32.TryParse(model.NmWeek, out week) || !Int32.TryParse(model.NmYear, out year) || week < 1 || week > 53 || year < 1700)
            {
                return true; //deal with this with the other rule
            }

            /*
             *  must not be a date in the future
             */
            if (Int32.Parse(model.NmYear) > currentNmWeekNumber.Year)
            {
                // Any later year is in the future whatever the week, e.g. week 1 of year 2 when
                // the current year is 1.
                return false;
            }
            else if (Int32.Parse(model.NmYear) == currentNmWeekNumber.Year)
            {
                // Within the current year only a later week counts as future; the current week
                // itself passes.
                if (Int32.Parse(model.NmWeek) > currentNmWeekNumber.Week)
                {
                    return false;
                }
            }

            // Earlier years pass with any week 1 to 53.
            return true;
        }

        /// <summary>
        /// If any one part of latitude is present then we assume they want to validate.
        /// </summary>
        private bool LatitudeValidation(PublicationHNoteModel model)
        {
            //all fields are empty or all fields are set
            if (string.IsNullOrEmpty(model.LatDegrees) && string.IsNullOrEmpty(model.LatMinutes) && string.IsNullOrEmpty(model.LatDecimal)
                && string.IsNullOrEmpty(model.LongDegrees) && string.IsNullOrEmpty(model.LongMinutes) && string.IsNullOrEmpty(model.LongDecimal))
            {
                //assume it is OK
                return true;
            }

            //one of the group has at least one empty, then we fail
            if (string.IsNullOrEmpty(model.LatDegrees) || string.IsNullOrEmpty(model.LatMinutes) || string.IsNullOrEmpty(model.LatDecimal))
            {
                // Latitude and longitude pass together only when all six parts are empty; once any
                // part of either is set, every latitude part is required.
                return false;
            }
            // Degrees and minutes need exactly two characters, so "5" must be entered as "05"; the
            // decimal part needs at least two.
            if (model.LatDegrees.Length != 2 || model.LatMinutes.Length != 2 || model.LatDecimal.Length < 2) //2 decimal places required
            {
                return false;
            }

            //assume from now that the user wants to validate
            //but need to check if valid
            int degrees, minutes;
            if (!Int32.TryParse(model.LatDegrees, out degrees) || !Int32.TryParse(model.LatMinutes, out minutes)
                || degrees < 0 || degrees > 90 || minutes < 0 || minutes > 59 || (degrees == 90 && minutes > 0))
            {
                //outside of bounds
                return false;
            }

            return true;
        }

        private bool LongitudeValidation(PublicationHNoteModel model)
        {
            //all fields are empty or all fields are set
            if (string.IsNullOrEmpty(model.LatDegrees) && string.IsNullOrEmpty(model.LatMinutes) && string.IsNullOrEmpty(model.LatDecimal)
                && string.IsNullOrEmpty(model.LongDegrees) && string.IsNullOrEmpty(model.LongMinutes) && string.IsNullOrEmpty(model.LongDecimal))
            {
                //assume it is OK
                return true;
            }

            //one of the group has at least one empty, then we fail
            if (string.IsNullOrEmpty(model.LongDegrees) || string.IsNullOrEmpty(model.LongMinutes) || string.IsNullOrEmpty(model.LongDecimal))
            {
                // Mirrors LatitudeValidation, so a filled latitude with empty longitude fails here
                // while LatitudeValidation passes.
                return false;
            }
            // Longitude degrees need three characters, e.g. "005" for 5 degrees.
            if (model.LongDegrees.Length != 3 || model.LongMinutes.Length != 2 || model.LongDecimal.Length < 2) //2 decimal places required
            {
                return false;
            }

            //assume from now that the user wants to validate
            //but need to check if valid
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
