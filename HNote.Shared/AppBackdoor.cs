/*
 * Creates one sample report of each of the five kinds and stores it through the matching
 * repository, all five resolved from SimpleIoc when the object is built. Every method fills a new
 * model with the same fixed notice week, position, observation and named-source flag, and takes
 * from its parameters only the fields that differ by kind. The methods are async void, so each
 * returns to its caller as soon as the insert is pending and cannot be awaited or checked for
 * failure.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using HNote.Data;
using HNote.Data.Interfaces;
using HNote.Data.Models;

namespace HNote.Shared
{
    /// <summary>
    /// Test helper that inserts sample reports of each type straight into the repositories, using
    /// fixed values for everything except the parameters.
    /// </summary>
    public class AppBackdoor
    {
        /// <summary>
        /// One repository per report kind, set once in the constructor; each Create method writes
        /// only through its own.
        /// </summary>
        IChartRepository chartHNoteRepository;
        IEncRepository encHNoteRepository;
        IPublicationRepository publicationHNoteRepository;
        IPortInformationRepository portInformationHNoteRepository;
        IMarineInformationRepository marineInformationHNoteRepository;

        /// <summary>
        /// Repositories are taken from the SimpleIoc container, so they must be registered before
        /// this is constructed.
        /// </summary>
        public AppBackdoor() 
        {
            // The instances are fetched here, once, so a registration changed in the container
            // later does not reach an existing AppBackdoor.
            chartHNoteRepository = SimpleIoc.Default.GetInstance<IChartRepository>();
            encHNoteRepository = SimpleIoc.Default.GetInstance<IEncRepository>();
            publicationHNoteRepository = SimpleIoc.Default.GetInstance<IPublicationRepository>();
            portInformationHNoteRepository = SimpleIoc.Default.GetInstance<IPortInformationRepository>();
            marineInformationHNoteRepository = SimpleIoc.Default.GetInstance<IMarineInformationRepository>();
        }

        /// <summary>
        /// Joins the three chart parts with commas, the stored form that EmailClient strips when it
        /// builds the chart email.
        /// </summary>
        public async void CreateChartHNote(string prefix, string chartNumber, string suffix)
        {
            // A new Guid each call, so repeated calls add separate reports rather than replacing
            // one.
            var chartHNote = new ChartHNoteModel
            {
                Id = Guid.NewGuid(),
                Affects = $"{prefix},{chartNumber},{suffix}",
                Edition = "2",                
                NmWeek = "2",
                NmYear = "2015",
                LatDirection = "N",
                LatDegrees = "51",
                LatMinutes = "01",
                LatDecimal = "3833",
                LongDirection = "W",
                LongDegrees = "003",
                LongMinutes = "04",
                LongDecimal = "7000",
                Observation = "This is my observation",
                NamedSource = true                
            };
            // Because the method is async void, an exception from Insert is not returned in a task
            // to the caller.
            await chartHNoteRepository.Insert(chartHNote);
        }

        /// <summary>
        /// Unlike the chart sample, Affects is stored as passed and no Edition is set, matching the
        /// ENC email, which has no edition line.
        /// </summary>
        public async void CreateEncHNote(string encAffected)
        {
            // All six latitude and longitude parts are filled, so BaseDetailsMessage prints both
            // position lines, e.g. "Object Latitude: N 51 Deg 01 mins 3833".
            var encHNote = new EncHNoteModel
            {
                Id = Guid.NewGuid(),
                Affects = encAffected,              
                NmWeek = "2",
                NmYear = "2015",
                LatDirection = "N",
                LatDegrees = "51",
                LatMinutes = "01",
                LatDecimal = "3833",
                LongDirection = "W",
                LongDegrees = "003",
                LongMinutes = "04",
                LongDecimal = "7000",
                Observation = "This is my observation",
                NamedSource = true                
            };
            // NamedSource is true in every sample, so each email ends with the line saying the
            // user is willing to be named as source.
            await encHNoteRepository.Insert(encHNote);
        }

        /// <summary>
        /// The page number goes into PageNumber, which the publication email prints as its "Page
        /// Affected" line after the publication.
        /// </summary>
        public async void CreatePublicationHNote(string publicationAffected, string pageNumber)
        {
            var publicationHNote = new PublicationHNoteModel
            {
                Id = Guid.NewGuid(),
                Affects = publicationAffected,
                PageNumber = pageNumber,              
                NmWeek = "2",
                NmYear = "2015",
                LatDirection = "N",
                LatDegrees = "51",
                LatMinutes = "01",
                LatDecimal = "3833",
                LongDirection = "W",
                LongDegrees = "003",
                LongMinutes = "04",
                LongDecimal = "7000",
                Observation = "This is my observation",
                NamedSource = true                
            };
            await publicationHNoteRepository.Insert(publicationHNote);
        }

        /// <summary>
        /// Only port name and country come from parameters; the port sections such as Anchorages
        /// and Pilotage are not set here, and EmailClient omits any that are empty.
        /// </summary>
        public async void CreatePortInformationHNote(string portName, string country)
        {
            // NmWeek "2" and NmYear "2015" give the email line "Last updated: Week 2, 2015".
            var portInformationHNote = new PortInformationHNoteModel
            {
                Id = Guid.NewGuid(),
                Affects = portName,
                Country = country,              
                NmWeek = "2",
                NmYear = "2015",
                LatDirection = "N",
                LatDegrees = "51",
                LatMinutes = "01",
                LatDecimal = "3833",
                LongDirection = "W",
                LongDegrees = "003",
                LongMinutes = "04",
                LongDecimal = "7000",
                Observation = "This is my observation",
                NamedSource = true                
            };
            await portInformationHNoteRepository.Insert(portInformationHNote);
        }

        /// <summary>
        /// The sample sighting is 12:34 with a +1h offset, which the marine email shows as 13:34
        /// UTC +1:00.
        /// </summary>
        public async void CreateMarineInformationHNote(string reporting, string species, string confidence)
        {
            // The marine sample sets no NmWeek or NmYear, and BaseDetailsMessage writes its "Last
            // updated" line only when both are non-empty.
            var marineInformationHNote = new MarineInformationHNoteModel
            {
                Id = Guid.NewGuid(),
                Reporting = reporting,
                Affects = species,
                ConfidenceIndicator = confidence,
                NumberObserved = "2",
                Length = "16",
                Behaviour = "Erratic Swimming",
                SightingTimestamp = new DateTime(1992, 04, 06, 12, 34, 00),
                UtcOffset = TimeSpan.FromHours(1),
                VisualMonitoring = true,
                Meteorological = "Cloudy",                
                RangeFromVessel = "0m - 100m",
                BearingFromVessel = "4",                
                LatDirection = "N",
                LatDegrees = "51",
                LatMinutes = "01",
                LatDecimal = "3833",
                LongDirection = "W",
                LongDegrees = "003",
                LongMinutes = "04",
                LongDecimal = "7000",
                Observation = "This is my observation",
                NamedSource = true
            };
            // Stored through the marine repository, separate from the other four kinds.
            await marineInformationHNoteRepository.Insert(marineInformationHNote);
        }
    }
}
