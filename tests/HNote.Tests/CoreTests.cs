/*
 * Tests the core helpers and the FluentValidation validators directly, without launching the app:
 * NM week numbering, splitting a decimal angle into position fields, and the rule sets of each
 * note type and of the user details. Sample fills the shared HNoteModel fields with valid values,
 * so each test changes only the field under test. Messages runs one named rule set and returns the
 * error messages in the order they were raised, so a test can compare the whole array.
 */
using System;
using System.Linq;
using FluentValidation;
using HNote.Core;
using HNote.Core.Validators;
using HNote.Data;
using HNote.Data.Models;
using Xunit;

namespace HNote.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Wording of the position rules for notes whose position may be left blank; the marine
        /// rules use a stricter wording without "can be blank or".
        /// </summary>
        private const string LatitudeMessage = "'Latitude' can be blank or all fields must have a value and follow the format 00 00 00.";
        private const string LongitudeMessage = "'Longitude' can be blank or all fields must have a value and follow the format 000 00 00.";

        /// <summary>
        /// Fills a note as AppBackdoor's samples are filled: NM week 2 of 2015, a position and an
        /// observation.
        /// </summary>
        private static T Sample<T>(T note) where T : HNoteModel
        {
            note.NmWeek = "2";
            note.NmYear = "2015";
            note.LatDegrees = "51";
            note.LatMinutes = "01";
            note.LatDecimal = "3833";
            note.LongDegrees = "003";
            note.LongMinutes = "04";
            note.LongDecimal = "7000";
            note.Observation = "This is my observation";
            // The same instance is returned so Sample can wrap an object initializer inline.
            return note;
        }

        private static string[] Messages<T>(IValidator<T> validator, T model, string ruleSet)
        {
            // ruleSet selects which named rule sets run; a semicolon-separated list such as
            // "common;vessel" runs several at once.
            return validator.Validate(model, ruleSet: ruleSet).Errors.Select(e => e.ErrorMessage).ToArray();
        }

        [Fact]
        public void NmWeeksAreIsoWeeksOfTheirOwnYear()
        {
            // ISO weeks belong to the year that holds their Thursday, so an early-January day late
            // in the week falls in the last week of the previous year, and a Monday at the end of
            // December can open week 1 of the next year.
            var newYearsDay = WeekNumber.GetBELRITIAWeekFromDate(new DateTime(2027, 1, 1));
            var lastMonday = WeekNumber.GetBELRITIAWeekFromDate(new DateTime(2024, 12, 30));

            Assert.Equal((53, 2026), (newYearsDay.Week, newYearsDay.Year));
            Assert.Equal((1, 2025), (lastMonday.Week, lastMonday.Year));
        }

        [Fact]
        public void GeoAngleSplitsEachHemisphereIntoPositionFields()
        {
            // The flag is true for the latitude and false for the longitude: degrees pad to two
            // digits with true and to three with false. Worked through: 0.023055 × 60 = 1.3833
            // minutes gives "01" and "3833", and 0.078333 × 60 = 4.69998 minutes rounds to "04"
            // and "7000".
            var north = GeoAngle.FromDouble(51.023055, true);
            var west = GeoAngle.FromDouble(-3.078333, false);
            // 0.99999999 × 60 = 59.9999994 minutes rounds to 60.0000, which must carry into the
            // degrees as 34 00 0000 rather than 33 60 0000.
            var carried = GeoAngle.FromDouble(-33.99999999, true);

            Assert.Equal((false, "51", "01", "3833"), (north.IsNegative, north.Degrees, north.Minutes, north.DecimalMinutes));
            Assert.Equal((true, "003", "04", "7000"), (west.IsNegative, west.Degrees, west.Minutes, west.DecimalMinutes));
            Assert.Equal(("34", "00", "0000"), (carried.Degrees, carried.Minutes, carried.DecimalMinutes));
        }

        [Fact]
        public void ChartNoteNeedsTheMiddlePartOfAffects()
        {
            var validator = new ChartHNoteValidator();

            // Affects joins prefix, number and suffix with commas. Only the number is required, so
            // an empty middle part gives the single chart-number message.
            Assert.Empty(Messages(validator, Sample(new ChartHNoteModel { Affects = "X,123,Y" }), "chart"));
            Assert.Equal(new[] { "'Chart Number' should not be empty." }, Messages(validator, Sample(new ChartHNoteModel { Affects = "X,,Y" }), "chart"));
        }

        [Fact]
        public void NmWeekIsRequiredInFormatAndNotInTheFuture()
        {
            var validator = new EncHNoteValidator();
            // Expected messages are built from the current week, so the test holds on whatever day
            // it runs.
            var current = WeekNumber.GetBELRITIAWeekFromDate(DateTime.Now);
            var future = Sample(new EncHNoteModel { Affects = "GB123456" });
            // Week 1 of next year always lies after the current week.
            future.NmWeek = "1";
            future.NmYear = (current.Year + 1).ToString();
            var week53 = Sample(new EncHNoteModel { Affects = "GB123456" });
            // The format allows weeks 1 to 53, so week 53 passes.
            week53.NmWeek = "53";
            var shortYear = Sample(new EncHNoteModel { Affects = "GB123456" });
            // A three-digit year is outside the format rule's range of 1700 to the current year.
            shortYear.NmYear = "201";
            var letterWeek = Sample(new EncHNoteModel { Affects = "GB123456" });
            // A week with a letter, and one with more digits than int.MaxValue (2,147,483,647),
            // must give the format message rather than throw.
            letterWeek.NmWeek = "1a";
            var longWeek = Sample(new PublicationHNoteModel { Affects = "NP100" });
            longWeek.NmWeek = "99999999999";
            // Week and year are checked together, so a bad week or a bad year gives this one
            // combined message.
            var format = new[] { "'NM Week and NM Year' must be a valid format (Week: 1 - 53, Year: 1700 - " + current.Year + ")" };

            Assert.Equal(new[] { "'NM Week and NM Year' cannot be in the future, current week is: " + current.Week + " " + current.Year }, Messages(validator, future, "enc"));
            Assert.Empty(Messages(validator, week53, "enc"));
            Assert.Equal(format, Messages(validator, shortYear, "enc"));
            Assert.Equal(format, Messages(validator, letterWeek, "enc"));
            Assert.Equal(format, Messages(new PublicationHNoteValidator(), longWeek, "publication"));
            // With Affects missing, the missing-ENC message must be among the messages.
            Assert.Contains("'ENC' should not be empty.", Messages(validator, Sample(new EncHNoteModel()), "enc"));
        }

        [Fact]
        public void PositionIsBlankOrCompleteExceptForPorts()
        {
            var publications = new PublicationHNoteValidator();
            var blank = Sample(new PublicationHNoteModel { Affects = "NP100" });
            // Clearing all six fields leaves the position blank, which the publication rules
            // accept.
            blank.LatDegrees = blank.LatMinutes = blank.LatDecimal = blank.LongDegrees = blank.LongMinutes = blank.LongDecimal = string.Empty;
            var halfEntered = Sample(new PublicationHNoteModel { Affects = "NP100" });
            // One empty longitude field leaves the longitude incomplete, so only the longitude
            // rule fails while the latitude stays valid.
            halfEntered.LongDegrees = string.Empty;
            var port = new PortInformationHNoteModel { Affects = "Bristol", Country = "UK", Observation = "Dredged" };

            Assert.Empty(Messages(publications, blank, "publication"));
            Assert.Empty(Messages(publications, Sample(new PublicationHNoteModel { Affects = "NP100" }), "publication"));
            Assert.Equal(new[] { LongitudeMessage }, Messages(publications, halfEntered, "publication"));
            // A port note with no position gives two messages, so for ports the position is
            // required rather than optional; adding the sample position clears both.
            Assert.Equal(2, Messages(new PortInformationHNoteValidator(), port, "portInformation").Length);
            Assert.Empty(Messages(new PortInformationHNoteValidator(), Sample(port), "portInformation"));

            // Letters where digits belong fail the position rules instead of throwing.
            var letters = Sample(new PublicationHNoteModel { Affects = "NP100" });
            // The port note gets the same letters and must again give two messages.
            letters.LatMinutes = port.LatMinutes = "x1";
            letters.LongDegrees = port.LongDegrees = "00x";
            var chart = Sample(new ChartHNoteModel { Affects = "X,123,Y" });
            // A letter in the chart's latitude degrees fails only the latitude rule.
            chart.LatDegrees = "5x";
            Assert.Equal(new[] { LatitudeMessage, LongitudeMessage }, Messages(publications, letters, "publication"));
            Assert.Equal(2, Messages(new PortInformationHNoteValidator(), port, "portInformation").Length);
            Assert.Equal(new[] { LatitudeMessage }, Messages(new ChartHNoteValidator(), chart, "chart"));
        }

        [Fact]
        public void VesselAndLandDetailsNeedTheirOwnFields()
        {
            var validator = new UserDetailsValidator();
            // Name, e-mail, vessel name and IMO number together satisfy the common and vessel rule
            // sets.
            var vessel = new UserDetailsModel { Name = "Ann", Email = "ann@example.org", OnVessel = true, VesselName = "Cutter", ImoNumber = "9074729" };

            Assert.Empty(Messages(validator, vessel, "common;vessel"));
            // The land rule set asks for occupation and home country instead, in that order.
            Assert.Equal(new[] { "'Occupation' must not be empty.", "'Home Country' must not be empty." }, Messages(validator, vessel, "common;land"));
            // A bare word is not accepted as an e-mail address and gives exactly one message.
            vessel.Email = "ann";
            Assert.Single(Messages(validator, vessel, "common;vessel"));
        }

        [Fact]
        public void MarineSightingNeedsItsOptionsAndATime()
        {
            var validator = new MarineInformationHNoteValidator();
            var sighting = Sample(new MarineInformationHNoteModel
            {
                Reporting = "Turtles",
                Affects = "Leatherback",
                ConfidenceIndicator = "Certain",
                Length = "16",
                SightingTimestamp = new DateTime(1992, 4, 6, 12, 34, 0),
                BearingFromVessel = "4"
            });

            Assert.Empty(Messages(validator, sighting, "marineInformation"));
            // "Select" counts as the default option and is rejected.
            sighting.Reporting = "Select";
            // Keeping only the date sets the time to midnight, which the rule treats as no time
            // given.
            sighting.SightingTimestamp = sighting.SightingTimestamp.Date;
            // Letters in latitude degrees and longitude minutes fail both position rules in the
            // marine wording, which has no blank option.
            sighting.LatDegrees = "5x";
            sighting.LongMinutes = "x4";
            Assert.Equal(new[]
            {
                "'Reporting' cannot be the default option.",
                "'Time' should not be empty.",
                "'Latitude' all fields must have a value and follow the format 00 00 00.",
                "'Longitude' all fields must have a value and follow the format 000 00 00."
            }, Messages(validator, sighting, "marineInformation"));
        }
    }
}
