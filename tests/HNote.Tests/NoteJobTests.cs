/*
 * Drives each note page's view model from a registered launch through AppHarness: fill the fields,
 * execute SubmitCommand, and read the outcome from the harness screen, the outbox message and
 * CheckStatus's draft and submitted lists. The fillers put the same valid week, observation,
 * position and sighting into the sub-view-models. SubmitByEmail turns the mail app on, answers the
 * confirmation in advance and waits for exactly one submitted note. Submits finish asynchronously,
 * so checks poll with AppHarness.Eventually and reload the lists before reading them. Drafts come
 * from answering yes to saving on leaving, and EditModel loads a stored note back by its HNoteId.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using HNote.Data.Models;
using HNote.Shared;
using HNote.Shared.Models;
using Xunit;

namespace HNote.Tests
{
    /// <summary>
    /// The note pages' jobs: create, validate, submit by e-mail, save as a draft on leaving and
    /// edit; each through the view model that the app's start registers.
    /// </summary>
    public class NoteJobTests
    {
        /// <summary>
        /// Week 2 of 2015 is valid and in the past, so the NM week rules pass.
        /// </summary>
        internal static void FillNmWeekAndObservation(NmViewModel nm, SupportingViewModel supporting)
        {
            nm.NmWeek = "2";
            nm.NmYear = "2015";
            supporting.Observation = "This is my observation";
        }

        /// <summary>
        /// The same position the core tests use, with three-digit longitude degrees.
        /// </summary>
        private static void FillPosition(ObjectLocationViewModel location)
        {
            location.LatDegrees = "51";
            location.LatMinutes = "01";
            location.LatDecimal = "3833";
            location.LongDegrees = "003";
            location.LongMinutes = "04";
            location.LongDecimal = "7000";
        }

        private static void FillSighting(MarineInformationViewModel marine)
        {
            marine.Reporting = "Turtles";
            marine.Species = "Leatherback";
            marine.ConfidenceIndicator = "Certain";
            marine.Length = "16";
            // The time has hours and minutes set, since a time of midnight counts as no time
            // given.
            marine.SightingTimestamp = new DateTime(1992, 4, 6, 1, 34, 0);
            FillPosition(marine.ObjectLocationViewModel);
            marine.SupportingViewModel.Observation = "Erratic swimming";
        }

        private static bool Submitted(AppHarness app, int count)
        {
            // The submitted list is reloaded on every call so the check can be polled.
            app.Locator.CheckStatus.GetSubmittedStatus().Wait();
            return app.Locator.CheckStatus.SubmittedHNotes.Count == count;
        }

        /// <summary>
        /// Submits with the mail app on, answers yes, waits for the one note to be stored as
        /// submitted with the given Affects and gives the message the mail app was handed.
        /// </summary>
        internal static string SubmitByEmail(AppHarness app, RelayCommand submitCommand, string affects)
        {
            // UseOutbox gives the folder the mail message lands in.
            string outbox = app.UseOutbox();
            // The answer is queued before the submit so it is there when the confirmation is
            // asked.
            app.Answer("y");
            submitCommand.Execute(null);

            // Exactly one submitted note is expected, so each caller needs a harness with none
            // submitted yet.
            AppHarness.Eventually(() => Submitted(app, 1));
            Assert.Equal(affects, app.Locator.CheckStatus.SubmittedHNotes[0].HNote.Affects);
            return File.ReadAllText(Assert.Single(Directory.GetFiles(outbox)));
        }

        [Fact]
        public async Task ChartNoteStaysADraftWithoutAMailAppAndIsMailedOnceEdited()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var chart = app.Locator.Chart;
                // CreateModel starts a fresh note; prefix, number and suffix end up in Affects as
                // "X,123,Y", as the later check shows.
                chart.CreateModel();
                chart.Prefix = "X";
                chart.Number = "123";
                chart.Suffix = "Y";
                chart.Edition = "4";
                FillNmWeekAndObservation(chart.NmViewModel, chart.SupportingViewModel);
                FillPosition(chart.ObjectLocationViewModel);
                // No outbox is set yet, so the submit finds no mail app.
                app.Answer("y");
                chart.SubmitCommand.Execute(null);

                AppHarness.Eventually(() => app.Screen.Contains("No email service available"));
                // The failed mail leaves the note stored as a draft, with nothing submitted.
                await app.Locator.CheckStatus.GetDraftStatus();
                var draft = Assert.Single(app.Locator.CheckStatus.DraftHNotes);
                Assert.True(Submitted(app, 0));

                // EditModel loads asynchronously, so the test waits for edit mode before
                // submitting.
                chart.EditModel(draft.HNoteId);
                AppHarness.Eventually(() => chart.IsEditMode);
                // The same draft is submitted again, this time with the mail app on.
                string message = SubmitByEmail(app, chart.SubmitCommand, "X,123,Y");
                // The sender's name and vessel come from the registered profile.
                Assert.Contains("Person Name: Ann Mariner\n", message);
                Assert.Contains("Vessel: Cutter\n", message);
                Assert.Contains("Chart Affected: X123Y\nEdition: 4\n", message);
                // Once submitted, the note is no longer a draft.
                await app.Locator.CheckStatus.GetDraftStatus();
                Assert.Empty(app.Locator.CheckStatus.DraftHNotes);
            }
        }

        [Fact]
        public void EncAndPublicationNotesAreMailedAndStored()
        {
            // ENC and publication run in separate launches because SubmitByEmail expects the first
            // and only submitted note.
            using (var app = AppHarness.Launch(registered: true))
            {
                var enc = app.Locator.Enc;
                enc.CreateModel();
                enc.EncAffected = "GB123456";
                FillNmWeekAndObservation(enc.NmViewModel, enc.SupportingViewModel);
                Assert.Contains("ENC Affected: GB123456\n", SubmitByEmail(app, enc.SubmitCommand, "GB123456"));
            }

            using (var app = AppHarness.Launch(registered: true))
            {
                var publication = app.Locator.Publication;
                publication.CreateModel();
                publication.PublicationAffected = "NP100";
                publication.PageNumber = "12";
                FillNmWeekAndObservation(publication.NmViewModel, publication.SupportingViewModel);
                string message = SubmitByEmail(app, publication.SubmitCommand, "NP100");
                // Page number follows the publication on the next line of the message.
                Assert.Contains("Publication Affected: NP100\nPage Affected: 12\n", message);
            }
        }

        [Fact]
        public void ASubmitThatFailsToastsTheErrorAndKeepsThePageOpen()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var locator = app.Locator;
                locator.Chart.CreateModel();
                // Only the chart number is set, the one required part of Affects; every page gets
                // a note that passes validation, so the save fails on the photo alone.
                locator.Chart.Number = "123";
                FillNmWeekAndObservation(locator.Chart.NmViewModel, locator.Chart.SupportingViewModel);
                locator.Enc.CreateModel();
                locator.Enc.EncAffected = "GB123456";
                FillNmWeekAndObservation(locator.Enc.NmViewModel, locator.Enc.SupportingViewModel);
                locator.Publication.CreateModel();
                locator.Publication.PublicationAffected = "NP100";
                FillNmWeekAndObservation(locator.Publication.NmViewModel, locator.Publication.SupportingViewModel);
                locator.PortInformation.CreateModel();
                locator.PortInformation.PortName = "Bristol";
                locator.PortInformation.Country = "UK";
                FillPosition(locator.PortInformation.ObjectLocationViewModel);
                locator.PortInformation.SupportingViewModel.Observation = "Dredged to 10m";
                locator.MarineInformation.CreateModel();
                FillSighting(locator.MarineInformation);
                // Each entry pairs a page's submit with its photo list and its leave-page check.
                var pages = new (RelayCommand Submit, PhotoLocationModel Photos, Func<Task<bool>> ShouldSaveBeforeCancel)[]
                {
                    (locator.Chart.SubmitCommand, locator.Chart.PhotoModel, locator.Chart.ShouldSaveBeforeCancel),
                    (locator.Enc.SubmitCommand, locator.Enc.PhotoModel, locator.Enc.ShouldSaveBeforeCancel),
                    (locator.Publication.SubmitCommand, locator.Publication.PhotoModel, locator.Publication.ShouldSaveBeforeCancel),
                    (locator.PortInformation.SubmitCommand, locator.PortInformation.PhotoModel, locator.PortInformation.ShouldSaveBeforeCancel),
                    (locator.MarineInformation.SubmitCommand, locator.MarineInformation.PhotoModel, locator.MarineInformation.ShouldSaveBeforeCancel)
                };

                foreach (var page in pages)
                {
                    // A picked photo whose file has gone fails the save.
                    page.Photos.PhotoFileLocations.Add(Path.Combine(app.Folder, "gone.jpg"));
                    // Splitting at the prompt gives one piece more than the prompts so far, so a
                    // larger count later shows a new prompt.
                    int asked = app.Screen.Split("Would you like to save the H-Note?").Length;
                    // The answer confirms the submit.
                    app.Answer("y");
                    page.Submit.Execute(null);

                    // Once the submit has ended, leaving the page asks to save again.
                    AppHarness.Eventually(() =>
                    {
                        // The leave check is run again on every poll until a new save prompt shows
                        // on screen.
                        page.ShouldSaveBeforeCancel().Wait();
                        return app.Screen.Split("Would you like to save the H-Note?").Length > asked;
                    });
                }

                // Five failures, one per page, split the screen into six pieces, each naming the
                // missing file.
                Assert.Equal(6, app.Screen.Split("Failed to submit H-Note\nFile does not exist: ").Length);
                // The failed submits go nowhere; the menu opened at launch is still current.
                Assert.Equal("SpringBoardPage", app.CurrentPageKey);
            }
        }

        [Fact]
        public async Task EncNoteIsSavedAsADraftOnLeavingAndEditedLater()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var enc = app.Locator.Enc;
                var manage = app.Locator.CheckStatus;
                enc.CreateModel();
                enc.EncAffected = "GB123456";
                // Opening photos navigates with the page's PhotoLocationModel as its parameter,
                // which the test hands to the photos view model as the page would.
                enc.OpenPhotoCommand.Execute(null);
                var photos = app.Locator.Photos;
                photos.Model = (PhotoLocationModel)app.LastParameter;
                photos.AlignPhoto();
                // The photo is added asynchronously, hence the wait for one chosen photo.
                photos.TakePhotoCommand.Execute(null);
                AppHarness.Eventually(() => photos.ChosenPhotos.Count == 1);
                // Two answers, one for each leave check that follows.
                app.Answer("y", "y");
                Assert.True(await photos.ShouldSaveBeforeCancel());
                Assert.True(await enc.ShouldSaveBeforeCancel());
                Assert.Contains("Would you like to save the H-Note?", app.Screen);
                // SaveOnCancel(true) stores the note as a draft together with its photo.
                await enc.SaveOnCancel(true);

                await manage.GetDraftStatus();
                var draft = Assert.Single(manage.DraftHNotes);
                // A fresh model comes first, so the edit is seen to load Affects from storage
                // rather than keep the old value.
                enc.CreateModel();
                enc.EditModel(draft.HNoteId);
                AppHarness.Eventually(() => enc.IsEditMode && enc.EncAffected == "GB123456");
                // The photo path loaded with the draft must point at a file that exists.
                Assert.True(File.Exists(Assert.Single(enc.PhotoModel.PhotoFileLocations)));
                enc.EncAffected = "GB999999";
                // Saving an edited draft on leaving updates it rather than adding another, as the
                // single draft with the new Affects shows.
                await enc.SaveOnCancel(true);

                await manage.GetDraftStatus();
                Assert.Equal("GB999999", Assert.Single(manage.DraftHNotes).HNote.Affects);
            }
        }

        [Fact]
        public async Task InvalidNotesToastTheirMessagesAndStoreNothing()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var locator = app.Locator;
                locator.Chart.CreateModel();
                // Every page submits its empty model, so each toasts its validation messages.
                locator.Chart.SubmitCommand.Execute(null);
                locator.Enc.CreateModel();
                locator.Enc.SubmitCommand.Execute(null);
                locator.Publication.CreateModel();
                locator.Publication.SubmitCommand.Execute(null);
                locator.PortInformation.CreateModel();
                locator.PortInformation.SubmitCommand.Execute(null);
                locator.MarineInformation.CreateModel();
                locator.MarineInformation.SubmitCommand.Execute(null);

                // The toast opens with a heading and a blank line, then the messages; the chart's
                // first is the missing number.
                Assert.Contains("Validation Errors:\n\n'Chart Number' should not be empty.", app.Screen);
                Assert.Contains("'ENC' should not be empty.", app.Screen);
                Assert.Contains("'Publication' should not be empty.", app.Screen);
                Assert.Contains("'Port Name' should not be empty.", app.Screen);
                Assert.Contains("'Species' should not be empty.", app.Screen);
                // Nothing reached storage: no drafts and no submitted notes.
                await locator.CheckStatus.GetDraftStatus();
                Assert.Empty(locator.CheckStatus.DraftHNotes);
                Assert.True(Submitted(app, 0));
            }
        }

        [Fact]
        public void PortInformationSectionsGoIntoTheMailedNote()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var port = app.Locator.PortInformation;
                port.CreateModel();
                port.PortName = "Bristol";
                port.Country = "UK";
                FillPosition(port.ObjectLocationViewModel);
                port.SupportingViewModel.Observation = "Dredged to 10m";

                // The port page offers four sections in this order, and the first opens the
                // anchorages page.
                var sections = port.Sections.Select(section => section.Name).ToArray();
                Assert.Equal(new[] { "Anchorages", "Berthing", "Supply", "Photos" }, sections);
                port.Sections[0].NavigateToDetailsViewCommand.Execute(null);
                Assert.Equal("AnchoragesPage", app.CurrentPageKey);
                var anchorages = app.Locator.Anchorages;
                // The navigation parameter is the port note itself, handed to the anchorages view
                // model as the page would.
                anchorages.PortInformationModel = (PortInformationHNoteModel)app.LastParameter;
                anchorages.Anchorages = "Good holding in sand";
                // Saving writes the text onto that same port note, so it appears in the mailed
                // message.
                anchorages.SaveAnchoragesCommand.Execute(null);

                string message = SubmitByEmail(app, port.SubmitCommand, "Bristol");
                Assert.Contains("Port Name: Bristol\nCountry Name: UK\n", message);
                Assert.Contains("Anchorages: Good holding in sand\n", message);
            }
        }

        [Fact]
        public void MarineSightingIsMailedWithItsLocalTime()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var marine = app.Locator.MarineInformation;
                marine.CreateModel();
                FillSighting(marine);
                // The stored time is shifted by the offset: 01:34 minus 3:30 crosses midnight to
                // 22:04 on the previous day, as the mailed line shows.
                marine.UtcOffset = new TimeSpan(-3, -30, 0);
                marine.RangeFromVessel = "500m - 1000m";
                // NamedSource adds the privacy line agreeing to be named.
                marine.SupportingViewModel.NamedSource = true;

                string message = SubmitByEmail(app, marine.SubmitCommand, "Leatherback");
                // The chosen range must be one of the offered options.
                Assert.Contains("500m - 1000m", marine.RangeOptions);
                Assert.Contains("Time sighted: 05/04/1992, 22:04 UTC -3:30\n", message);
                Assert.Contains("Range: 500m - 1000m\n", message);
                Assert.Contains("UserPrivacy: I am willing to be named as source of this information.\n", message);
            }
        }
    }
}
